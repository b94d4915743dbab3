/*
 * Adds an in-place random shuffle to any IList, drawing each swap index from Unity's random
 * generator; lists of zero or one item stay unchanged.
 */
using System.Collections.Generic;

namespace Games
{
    public static class ListExtensions
    {
        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // The int overload of Range excludes its upper bound, so j runs 0..i and an item
                // may keep its place; for i = 2, j is 0, 1 or 2.
                int j = UnityEngine.Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }
    }
}

/*
 * Exposes the line objects assigned in the Inspector by returning the array itself, not a copy.
 */
using UnityEngine;

namespace Games.NumberPittan
{
    public class NumberPittanKaizenLinesCollection : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] lines;

        public GameObject[] GetLines()
        {
            return lines;
        }
    }
}

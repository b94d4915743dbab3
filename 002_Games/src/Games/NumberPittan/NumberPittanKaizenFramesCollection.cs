/*
 * Exposes the frame objects assigned in the Inspector by returning the array itself, not a copy.
 */
using UnityEngine;

namespace Games.NumberPittan
{
    public class NumberPittanKaizenFramesCollection : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] frames;

        public GameObject[] GetFrames()
        {
            return frames;
        }
    }
}

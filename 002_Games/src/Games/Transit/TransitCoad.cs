/*
 * Component holding an integer X and Y pair.
 */
using UnityEngine;

namespace Games.Transit
{
    public class TransitCoad : MonoBehaviour
    {
        public int X;
        public int Y;
    }
}

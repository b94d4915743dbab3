/*
 * Holds a cube size, limited to 2 through 6 in the Inspector.
 */
using UnityEngine;

namespace Games.MakeCube {
    public class CubeSize : MonoBehaviour {
        [Range(2, 6)]
        public int size = 2;
    }
}

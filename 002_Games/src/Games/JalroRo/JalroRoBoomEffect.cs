/*
 * Removes the explosion effect about 0.6 seconds after it appears.
 */
using UnityEngine;

namespace Games.JalroRo
{
    public class JalroRoBoomEffect : MonoBehaviour
    {
        void Update()
        {
            Destroy(gameObject, 0.6f);
        }
    }
}

/*
 * Destroys its own game object 0.6 seconds after starting, so each spawned effect removes itself.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Games.BalloonsBombs
{
    public class BoomEffect : MonoBehaviour
    {
        void Start()
        {
            Destroy(gameObject, 0.6f);
        }
    }


}

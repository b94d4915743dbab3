/*
 * Relays animation events to callbacks that other code registers: one for a sound effect and one
 * for the end of the blade cut. Each is called only if it has been set.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Games.DanmenKaizen
{
    public class DanmenBladeAnimatorCallback : MonoBehaviour
    {
        [SerializeField]
        private Animator animator = null;
        private UnityAction onBladeCutDone = null;
        private UnityAction onPlaySE = null;
        public void SetOnPlaySE(UnityAction onPlaySE)
        {
            // Replaces any earlier callback; only one is kept per hook.
            this.onPlaySE = onPlaySE;
        }
        public void SetOnAnimationEnded(UnityAction bladeCutDone)
        {
            this.onBladeCutDone = bladeCutDone;
        }
        public Animator GetAnimator()
        {
            return animator;
        }
        /// <summary>
        /// These public methods are the targets the animation events call. They do nothing while no
        /// callback is registered.
        /// </summary>
        public void OnPlaySE()
        {
            if (onPlaySE != null)
            {
                onPlaySE();
            }
        }
        public void OnBladeCutDone()
        {
            if (onBladeCutDone != null)
            {
                onBladeCutDone();
            }
        }
    }
}

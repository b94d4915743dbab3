using UnityEngine;
using UnityEngine.Events;

namespace Games.SixSight
{
    /// <summary>
    /// An animation (the camera's shutter, the smoke) whose last frame reports to the controller:
    /// the clip's animation event calls OnAnimationEnded.
    /// </summary>
    public class SixSightAnimatorCallback : MonoBehaviour
    {
        [SerializeField]
        private Animator animator = null;
        private UnityAction onAnimationEnded = null;

        public void SetOnAnimationEnded(UnityAction onAnimationEnded)
        {
            this.onAnimationEnded = onAnimationEnded;
        }

        public Animator GetAnimator()
        {
            return animator;
        }

        public void OnAnimationEnded()
        {
            if (onAnimationEnded != null)
            {
                onAnimationEnded();
            }
        }
    }
}

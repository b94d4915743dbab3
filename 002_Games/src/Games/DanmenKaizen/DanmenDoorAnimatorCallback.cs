using UnityEngine;
using UnityEngine.Events;

namespace Games.DanmenKaizen
{
    /// <summary>
    /// The door's animation events: the ends of its "Open" and "Close" animations and its slide sound
    /// call the actions that the controller sets.
    /// </summary>
    public class DanmenDoorAnimatorCallback : MonoBehaviour
    {
        [SerializeField]
        private Animator animator = null;
        private UnityAction onDoorOpened = null;
        private UnityAction onDoorClosed = null;
        private UnityAction onPlaySE = null;
        public void SetOnAnimationEnded(UnityAction doorOpened, UnityAction doorClosed, UnityAction playSE)
        {
            this.onDoorOpened = doorOpened;
            this.onDoorClosed = doorClosed;
            this.onPlaySE = playSE;
        }
        public Animator GetAnimator()
        {
            return animator;
        }
        public void OnDoorOpened()
        {
            if (onDoorOpened != null)
            {
                onDoorOpened();
            }
        }
        public void OnDoorClosed()
        {
            if (onDoorClosed != null)
            {
                onDoorClosed();
            }
        }
        public void OnPlaySE()
        {
            if (onPlaySE != null)
            {
                onPlaySE();
            }
        }
    }
}

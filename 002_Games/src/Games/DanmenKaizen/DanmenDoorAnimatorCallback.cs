using UnityEngine;
using UnityEngine.Events;

namespace Games.DanmenKaizen
{
    /// <summary>
    /// The door's animation events: the ends of its "Open" and "Close" animations call the actions
    /// that the controller sets.
    /// </summary>
    public class DanmenDoorAnimatorCallback : MonoBehaviour
    {
        [SerializeField]
        private Animator animator = null;
        private UnityAction onDoorOpened = null;
        private UnityAction onDoorClosed = null;
        public void SetOnAnimationEnded(UnityAction doorOpened, UnityAction doorClosed, UnityAction playSE)
        {
            this.onDoorOpened = doorOpened;
            this.onDoorClosed = doorClosed;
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
    }
}

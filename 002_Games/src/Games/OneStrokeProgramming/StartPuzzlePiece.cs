/*
 * Drives a start piece's Animator through Play, Idle and Reset triggers. A flag records whether
 * Play was sent, so the idle and reset calls act only once after each play.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


namespace Games.OneStrokeProgramming
{
    public class StartPuzzlePiece : BasePuzzlePiece
    {
        [SerializeField]
        private Animator animator;

        private bool isIdle = true;
        public bool IsIdle { get { return isIdle; } }

        public void SetTriggerToPlay() {
            this.animator.SetTrigger("Play");
            this.isIdle = false;
        }

        public void SetTriggerToIdle() {
            if(this.isIdle == true) {
                return;
            }

            this.isIdle = true;
            // Clears any still-pending Reset trigger so only Idle is consumed; Reset below does
            // the reverse.
            this.animator.ResetTrigger("Reset");
            this.animator.SetTrigger("Idle");
        }

        public void Reset() {
            if(this.isIdle == true) {
                return;
            }

            this.isIdle = true;
            this.animator.ResetTrigger("Idle");
            this.animator.SetTrigger("Reset");
        }
    }
}

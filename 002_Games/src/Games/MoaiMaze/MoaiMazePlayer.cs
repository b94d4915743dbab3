/*
 * Moves one maze piece tile by tile and plays its walk animation and sounds. A move sets a trigger
 * chosen by direction index (0 right, 1 down, 2 left, anything else up). It then starts an iTween
 * tween and blocks further moves through IsMoving until the tween's completion callback clears it.
 * The tile and direction are recorded when the move starts, not when it ends, so the goal check on
 * completion sees the destination. SetController must run before any move finishes, because the
 * completion handler calls the controller.
 */
using System.Collections;
using UnityEngine;

namespace Games.MoaiMaze
{
    public class MoaiMazePlayer : MonoBehaviour
    {
        /// <summary>
        /// Assigned only through SetController and used in CompleteHandler for the goal check and
        /// the advance to the next question.
        /// </summary>
        private MoaiMazeController mainController = null;
        [SerializeField] public RectTransform Rect = null;
        [SerializeField] private Animator animation = null;
        [SerializeField] private Canvas canvas = null;
        private int currentTile = 0;
        private float playerSpeed = 0.2f;
        private int currentDir = 1;
        public bool IsMoving = false;
        /// <summary>
        /// Holds the last trigger that was set, so it can be reset before a new one is set and a
        /// stale trigger cannot fire afterwards.
        /// </summary>
        private string animName = string.Empty;

        public void SetController(MoaiMazeController controller)
        {
            mainController = controller;
        }

        public void SetTilePosNum(Vector2 pos, int tileNum)
        {
            Rect.anchoredPosition = pos;
            currentTile = tileNum;
        }

        /// <summary>
        /// Resets the facing to down (1) and sets the tween duration in seconds for later moves; it
        /// does not move the piece.
        /// </summary>
        public void Init(int tileNum, int sortingOrder, float speed)
        {
            currentDir = 1;
            currentTile = tileNum;
            canvas.sortingOrder = sortingOrder;
            playerSpeed = speed;
        }

        public int CurrentTile()
        {
            return currentTile;
        }

        /// <summary>
        /// A second call while a tween is still running is dropped, so a held input cannot stack
        /// moves.
        /// </summary>
        public void MovePlayerOnly(int nextDir, int nextTile, Vector3 nextPos)
        {
            if (IsMoving)
                return;
            IsMoving = true;
            animation.ResetTrigger(animName);
            switch (nextDir)
            {
                case 0:
                    animName = "rightWalk";
                    break;
                case 1:
                    animName = "downWalk";
                    break;
                case 2:
                    animName = "leftWalk";
                    break;
                default:
                    animName = "upWalk";
                    break;
            }

            animation.SetTrigger(animName);
            // iTween calls the private CompleteHandler by name on this object when the tween ends,
            // so renaming that method stops IsMoving from ever clearing.
            iTween.MoveTo(this.gameObject, iTween.Hash("position", nextPos, "time", playerSpeed, "oncompletetarget", this.gameObject, "oncomplete", "CompleteHandler", "easetype", iTween.EaseType.linear));
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MOAIMAZE_WALK, false);
            currentTile = nextTile;
            currentDir = nextDir;
        }

        /// <summary>
        /// Matches MovePlayerOnly apart from easeInOutBack, which overshoots slightly past the
        /// target and settles back, and the push sound.
        /// </summary>
        public void MoveMoai(int nextDir, int nextTile, Vector3 nextPos)
        {
            if (IsMoving)
                return;
            IsMoving = true;
            animation.ResetTrigger(animName);
            switch (nextDir)
            {
                case 0:
                    animName = "rightWalk";
                    break;
                case 1:
                    animName = "downWalk";
                    break;
                case 2:
                    animName = "leftWalk";
                    break;
                default:
                    animName = "upWalk";
                    break;
            }

            animation.SetTrigger(animName);
            iTween.MoveTo(this.gameObject, iTween.Hash("position", nextPos, "time", playerSpeed, "oncompletetarget", this.gameObject, "oncomplete", "CompleteHandler", "easetype", iTween.EaseType.easeInOutBack));
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MOAIMAZE_PUSH, false);

            currentTile = nextTile;
            currentDir = nextDir;
        }

        /// <summary>
        /// The trigger is set again only when the direction changes, so repeated calls with the
        /// same direction do not restart the animation.
        /// </summary>
        public void ChangeDir(int nextDir)
        {
            if (nextDir != currentDir)
            {
                animation.ResetTrigger(animName);
                switch (nextDir)
                {
                    case 0:
                        animName = "rightWalk";
                        break;
                    case 1:
                        animName = "downWalk";
                        break;
                    case 2:
                        animName = "leftWalk";
                        break;
                    default:
                        animName = "upWalk";
                        break;
                }

                animation.SetTrigger(animName);
            }

            currentDir = nextDir;
        }

        /// <summary>
        /// Must be started as a coroutine. It faces down and then hops twice, 0.3 up and 0.3 back
        /// down, each half taking 0.2 s, for about 0.8 s in total.
        /// </summary>
        public IEnumerator GoalAnimation()
        {
            ChangeDir(1);
            for (int i = 0; i < 2; i++)
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MOAIMAZE_WALK, false);
                iTween.MoveBy(this.gameObject, iTween.Hash("y", 0.3f, "time", 0.2f, "easetype", iTween.EaseType.easeOutCubic));
                yield return new WaitForSeconds(0.2f);
                iTween.MoveBy(this.gameObject, iTween.Hash("y", -0.3f, "time", 0.2f, "easetype", iTween.EaseType.easeInCubic));
                yield return new WaitForSeconds(0.2f);
            }
        }

        #region private method

        /// <summary>
        /// Runs at the end of every MovePlayerOnly or MoveMoai tween, clearing the move lock and
        /// then reporting a goal if currentTile matches it.
        /// </summary>
        private void CompleteHandler()
        {
            IsMoving = false;
            if (mainController.CheckGoal(currentTile) == true)
                mainController.NextChangedQuestion();
        }

        #endregion
    }
}

/*
 * Animates the player's steps in the wind maze and reports arrival to the controller. MovePlayer
 * starts a one-second tween only in the wind's direction. IsMoving stays true until the tween
 * calls CompleteHandler, which then asks the controller whether the goal is reached.
 */
using UnityEngine;
using System.Collections;

namespace Games.WindMaze
{
    public class WindMazePlayer : MonoBehaviour
    {
        private WindMazeController mainController;

        [SerializeField] public RectTransform Rect;

        private Position currentPos;
        public bool IsMoving;

        private float playerSpeed = 1f;

        public void SetController(WindMazeController controller)
        {
            mainController = controller;
        }

        public void Init(Position pos)
        {
            currentPos = pos;
        }

        public void MovePlayer(WindMazeTile toTile)
        {
            if (IsMoving)
            {
                return;
            }

            Debug.Log("Move Player");

            // Wind from the left allows only a larger column, and wind from the right only a
            // smaller one; a target in the same column never moves the player. For example, at
            // column 2 with wind from the left, column 3 moves the player and columns 1 and 2 do
            // not.
            if ((mainController.IsWindFromleft() && toTile.pos.GetX() > currentPos.GetX()) || (!mainController.IsWindFromleft() && toTile.pos.GetX() < currentPos.GetX()))
            {
                IsMoving = true;
                iTween.MoveTo(gameObject, iTween.Hash("position", toTile.transform.localPosition, "time", playerSpeed, "oncompletetarget", gameObject, "oncomplete", "CompleteHandler", "easetype", iTween.EaseType.easeOutCubic));
                currentPos = toTile.pos;
            }
        }

        /// <summary>
        /// Two hops, each rising 0.3 and falling back with halves of 0.2 seconds, for 0.8 seconds
        /// in all.
        /// </summary>
        public IEnumerator GoalAnimation()
        {
            for (int i = 0; i < 2f; i++)
            {
                iTween.MoveBy(this.gameObject, iTween.Hash("y", 0.3, "time", 0.2, "easetype", iTween.EaseType.easeOutCubic));
                yield return new WaitForSeconds(0.2f);
                iTween.MoveBy(this.gameObject, iTween.Hash("y", -0.3, "time", 0.2, "easetype", iTween.EaseType.easeInCubic));
                yield return new WaitForSeconds(0.2f);
            }
        }

        private void CompleteHandler()
        {
            IsMoving = false;
            if (mainController.CheckGoal(currentPos))
            {
                mainController.NextChangedQuestion();
            }
        }
    }
}

using UnityEngine;

namespace Games.RotateDoorMaze
{
    /// <summary>
    /// The player's moves. PlayerID is the number of the tile it stands on, NumI the direction of a
    /// move (0 up, 1 right, 2 down, 3 left). A move first pushes the doors around it round; on the
    /// goal tile the next question follows.
    /// </summary>
    public class RotateDoorMazePlayer : MonoBehaviour
    {
        [SerializeField]
        private RotateDoorMazeController mainController;

        public int PlayerID;
        public int NumI = -1;

        private bool isMoving;

        /// <summary>
        /// After a board is loaded, finds again which doors are around the player.
        /// </summary>
        public void CheckMove()
        {
            isMoving = false;
            NumI = -1;
            foreach (GameObject door in mainController.NowDoor)
            {
                door.GetComponent<RotateDoorMazeDoor>().CheckRange();
            }
        }

        /// <summary>
        /// Called by the buttons. The player can't move off the board or onto a tile with a box.
        /// </summary>
        public void Move(int i)
        {
            int n = mainController.NumMaze;
            int row = PlayerID / n, col = PlayerID % n;
            if (isMoving || (i == 0 && row == 0) || (i == 1 && col == n - 1) || (i == 2 && row == n - 1) || (i == 3 && col == 0))
            {
                return;
            }
            int next = PlayerID + (i == 0 ? -n : i == 1 ? 1 : i == 2 ? n : -1);
            GameObject tile = mainController.NowMaze[next];
            if (tile.name == "box")
            {
                return;
            }

            NumI = i;
            foreach (GameObject door in mainController.NowDoor)
            {
                door.GetComponent<RotateDoorMazeDoor>().CheckRange();
            }
            PlayerID = next;
            isMoving = true;
            iTween.MoveTo(gameObject, iTween.Hash("position", tile.transform.localPosition, "islocal", true, "time", 0.3f, "oncomplete", "CompleteHandler"));
        }

        private void CompleteHandler()
        {
            isMoving = false;
            if (PlayerID == mainController.GoalArrayNum)
            {
                mainController.NextChangedQuestion();
            }
        }
    }
}

using UnityEngine;

namespace Games.RotateDoorMaze
{
    /// <summary>
    /// プレイヤーの移動。PlayerID は今いるタイルの番号、NumI は動く向き（0:上 1:右 2:下 3:左）。
    /// 動く前に周りの門を押して回し、ゴールのタイルに着いたら次の問題へ進む。
    /// </summary>
    public class RotateDoorMazePlayer : MonoBehaviour
    {
        [SerializeField]
        private RotateDoorMazeController mainController;

        public int PlayerID;
        public int NumI = -1;

        private bool isMoving;

        /// <summary>
        /// 盤面を読み込んだ後、どの門がプレイヤーの周りにあるかを調べ直す。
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
        /// ボタンから呼ばれる。盤面の外と箱のあるタイルには動けない。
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

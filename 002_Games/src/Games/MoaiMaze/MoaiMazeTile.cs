/*
 * Configures one maze cell from a short text code and answers wall queries for it. Each character
 * turns on a wall, shows the goal, or tells the controller that this tile holds the goal, the
 * start or the moai. SetTileNum must run before SetItem, since those reports pass tileNum.
 */
using UnityEngine;

namespace Games.MoaiMaze
{
    public class MoaiMazeTile : MonoBehaviour
    {
        private MoaiMazeController mainController = null;
        /// <summary>
        /// Four flags, one for each of the characters '|', '_', 'l' and 't', in that order.
        /// wallObjDir needs at least as many entries.
        /// </summary>
        [SerializeField] private bool[] wallDir = new bool[] { true, true, true, true };
        [SerializeField] private GameObject[] wallObjDir = null;
        [SerializeField] private GameObject goal = null;
        private int tileNum = 0;
        [SerializeField] public RectTransform Rect = null;
        [SerializeField] public Canvas canvas = null;

        public void SetController(MoaiMazeController controller)
        {
            mainController = controller;
        }

        public void SetItem(string info)
        {
            // Lowercasing lets upper-case letters match. '|' and '_' are unaffected.
            info = info.ToLower();
            var chars = info.ToCharArray();
            var charLength = chars.Length;
            // Every wall is cleared first, so reusing a tile for a new layout keeps none of the
            // old walls.
            for (var i = 0; i < wallDir.Length; i++)
            {
                wallDir[i] = false;
                wallObjDir[i].SetActive(false);
            }

            goal.SetActive(false);
            // Unknown characters are ignored. A repeated 'g', 's' or 'o' reports the same tile to
            // the controller again.
            for (var i = 0; i < charLength; i++)
            {
                switch (chars[i])
                {
                    case '|':
                        wallObjDir[0].SetActive(true);
                        wallDir[0] = true;
                        break;
                    case '_':
                        wallObjDir[1].SetActive(true);
                        wallDir[1] = true;
                        break;
                    case 'l':
                        wallObjDir[2].SetActive(true);
                        wallDir[2] = true;
                        break;
                    case 't':
                        wallObjDir[3].SetActive(true);
                        wallDir[3] = true;
                        break;
                    case 'g':
                        goal.SetActive(true);
                        mainController.SetGoalTile(tileNum);
                        break;
                    case 's':
                        mainController.SetPlayerTile(tileNum);
                        break;
                    case 'o':
                        mainController.SetMoaiTile(tileNum);
                        break;
                }
            }
        }

        public void SetTileNum(int posNum)
        {
            tileNum = posNum;
        }

        /// <summary>
        /// Only tiles that hold a '|' or '_' wall change order. For example, 10 sets this canvas to
        /// 10 and passes 9 to the controller.
        /// </summary>
        public void SetSortingOrder(string info, int wallSortingOrder)
        {
            if (info.Contains("|") == false &&
                info.Contains("_") == false)
                return;
            canvas.sortingOrder = wallSortingOrder;
            mainController.SetWallSortingOrder(wallSortingOrder - 1);
        }

        /// <summary>
        /// Reads the flag at that index with no range check, so an index outside the array throws.
        /// </summary>
        public bool CheckWall(int dir)
        {
            return wallDir[dir];
        }
    }
}

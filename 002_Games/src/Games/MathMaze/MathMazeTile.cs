/*
 * Represents one maze cell. It parses the cell's board string into four wall flags, an optional
 * goal or start marker and an operator-and-number code, and shows that code as text. The
 * controller reads walls through CheckWall and the code through GetCode and GetCodeValue. The tile
 * is marked used and counts visits as the player steps on and off, so Undo can restore the score
 * and the text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Games.MathMaze
{
    public class MathMazeTile : MonoBehaviour
    {
        private MathMazeController mainController;
        [SerializeField] private GameObject[] wallObjDir;
        [SerializeField] private GameObject goal;
        [SerializeField] public Text tileText;
        private int tileNum;

        /// <summary>
        /// The serialized default is all walls, but SetItem clears all four before applying the
        /// markers.
        /// </summary>
        [SerializeField] private bool[] wallDir = new bool[4]{ true, true, true, true };
        [SerializeField] public RectTransform Rect;
        /// <summary>
        /// Collects the operator characters, 'g' and digits in order. SetItem appends without
        /// resetting it, and MakeMazeTile calls SetItem once on each new tile.
        /// </summary>
        private string code = string.Empty;
        [SerializeField] public Canvas canvas;
        private bool isUsed;
        /// <summary>
        /// Incremented by every Move onto this tile and decremented by every Undo off it.
        /// </summary>
        private int howManyTimesPlayerWalked;

        //0:right 1:top 2:left 3:bot

        public void SetController(MathMazeController controller)
        {
            mainController = controller;
        }

        public void SetItem(string info)
        {
            // Lowercasing makes uppercase markers read the same as lowercase ones.
            info = info.ToLower();
            var tags = info.ToCharArray();
            var tagNum = tags.Length;

            for (var i = 0; i < wallDir.Length; i++)
            {
                wallDir[i] = false;
                wallObjDir[i].SetActive(false);
            }
            goal.SetActive(false);

            // Each marker sets both the flag and the wall object at one index: '|' is 0, '_' is 1,
            // 'l' is 2 and 't' is 3.
            for (var i = 0; i < tagNum; i++)
            {
                switch (tags[i])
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
                        // Reports tileNum, so SetTileNum must have run first.
                        mainController.SetGoalTile(tileNum);
                        code += 'g';
                        break;

                    case 's':
                        mainController.SetPlayerTile(tileNum);
                        break;

                    case '*':
                    case '+':
                    case '-':
                        // オペレータなら
                        code += tags[i].ToString();
                        break;
                        
                }

                // 数字なら
                // 座標記号だけじゃなければ
                if (Char.IsDigit(tags[i]) && tags[0] != 0)
                {
                    code += tags[i].ToString();
                }

            }

            // An operator tile that is not yet used shows its code. A goal tile shows the digits
            // after 'g', so "g12" shows "12". Plain tiles leave the text unchanged.
            if (code.Length > 0 && code[0] != 'g' && code[0] != 's' && !IsUsed())
            {
                tileText.text = code;
            }
            else if (code.Length > 0 && code[0] == 'g')
            {
                tileText.text = code.Substring(1);
            }
        }

        public void SetTileNum(int posNum)
        {
            tileNum = posNum;
        }


        public void SetSortingOrder(string info, int wallSortingOrder)
        {

            // Only tiles whose raw data holds '|' or '_' take a sorting order; each one then
            // lowers the controller's counter by one for the next.
            if (!info.Contains("|") && !info.Contains("_"))
            {
                return;
            }
            canvas.sortingOrder = wallSortingOrder;
            mainController.SetWallSortingOrder(wallSortingOrder - 1);
        }

        public bool CheckWall(int dir)
        {
            return wallDir[dir];
        }

        public string GetCode()
        {
            return code;
        }

        public int GetCodeValue()
        {
            // Joins every digit in code and skips the operator, so "-5" gives 5 and a code with no
            // digits gives 0; AddPlayerScore applies the sign through the operator.
            string value = string.Empty;
            for (var i = 0; i < code.Length; i++)
            {
                if (Char.IsDigit(code[i]))
                {
                    value += code[i];
                }
            }
            return (value == string.Empty) ? 0 : int.Parse(value);
        }

        public bool IsUsed()
        {
            return isUsed;
        }

        public void Undo()
        {
            // Restores the text that SetItem showed and that Move cleared: the code itself, or the
            // digits after 'g' on the goal tile.
            if (code.Length == 0 || code[0] != 'g')
            {
                tileText.text = code;
            }
            else
            {
                tileText.text = code.Substring(1);
            }
            isUsed = false;
        }

        public void Used(bool used)
        {
            isUsed = used;
        }

        public int GetHowManyTimesPlayerWalked()
        {
            return howManyTimesPlayerWalked;
        }

        public void PlayerWalked()
        {
            howManyTimesPlayerWalked++;
        }

        public void PlayerUndo()
        {
            howManyTimesPlayerWalked--;
        }
    }
}

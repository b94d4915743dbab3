/*
 * Builds a square board from the question's "array" and judges it once the player has filled every
 * hole with a maru or batu piece. Cell code 0 is an empty hole wired to a FourIsInvalidDrop, 1 is
 * a fixed batu and 2 is a fixed maru. checkArray holds the codes, which the drops update through
 * ChangeCellInfo, and objArray holds the matching cell objects. When CheckAllFilled finds no 0
 * left, CheckAns scans rows, columns and diagonals for four equal codes in a line, swaps those
 * cells to broken sprites, and submits the answer as correct only when no such line was found.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.FourIsInvalid
{

    public class FourIsInvalidController : IGameController
    {
        [SerializeField] RectTransform boardRect = null;
        [SerializeField] GridLayoutGroup boardLayout = null;
        [SerializeField] RectTransform DragPiecesRect = null;

        [SerializeField] GameObject boardHolePrefab = null;
        [SerializeField] GameObject boardMaruPrefab = null;
        [SerializeField] GameObject boardBatuPrefab = null;
        [SerializeField] GameObject playerMaruPrefab = null;
        [SerializeField] GameObject playerBatuPrefab = null;

        [SerializeField] Sprite brokenMaruSprite = null;
        [SerializeField] Sprite brokenBatuSprite = null;

        /// <summary>
        /// Cells per side, taken from the number of rows in the question array.
        /// </summary>
        int boardSize;
        int[,] checkArray;
        GameObject[,] objArray;

        /// <summary>
        /// Set once an answer is being submitted; FourIsInvalidDrop reads it to ignore clicks that
        /// would clear a hole.
        /// </summary>
        public bool isAnswering = false;


        public override void LoadQuestion(Dictionary<string, System.Object> question)
        {
            // Order matters here. The flag is cleared so holes accept clicks again, the old cells
            // are removed, and base.LoadQuestion runs before SetBoard reads nextQuestion.
            isAnswering = false;
            DestroyPreviousObjects();
            base.LoadQuestion(question);

            SetBoard();
            if (isFirstQuestion)
            {
                // Drag pieces are made only for the first question. They return to their start
                // after every drag, so later questions reuse them.
                SetPlayerPieces();
            }
        }

        void DestroyPreviousObjects()
        {
            foreach (Transform child in boardRect.transform)
            {
                // Destroy is deferred to the end of the frame, so the old cells are still children
                // while SetBoard adds the new ones.
                Destroy(child.gameObject);
            }
        }

        void SetBoard()
        {
            // The array must be a List<object> of rows. Its row count sets both dimensions, so
            // each row needs at least that many entries or row[j] throws.
            IList<System.Object> board = nextQuestion["array"] as List<object>;
            boardSize = board.Count;
            int[,] infoArray = new int[boardSize, boardSize];
            checkArray = new int[boardSize, boardSize];
            objArray = new GameObject[boardSize, boardSize];

            for (int i = 0; i < boardSize; i++)
            {
                IList<System.Object> row = board[i] as List<object>;
                int rowCellInfo = -1;

                for (int j = 0; j < boardSize; j++)
                {
                    rowCellInfo = System.Convert.ToInt32(row[j]);
                    // Negative entries are skipped and keep the default 0, so they become holes.
                    if (rowCellInfo >= 0)
                    {
                        infoArray[i, j] = rowCellInfo;
                    }
                }
            }

            boardLayout.constraintCount = boardSize;
            // Cells split the board evenly; for example, a 500 by 500 board with 5 cells per side
            // gives 100 by 100 cells.
            boardLayout.cellSize = boardRect.sizeDelta / boardSize;

            // instantiate board
            for (int i = 0; i < infoArray.GetLength(0); i++)
            {
                for (int j = 0; j < infoArray.GetLength(1); j++)
                {
                    int cellInfo = infoArray[i, j];
                    GameObject cell = null;

                    // Codes other than 0, 1 and 2 create no cell and leave checkArray and objArray
                    // at their defaults.
                    switch (cellInfo)
                    {
                        case 0:
                            cell = Instantiate(boardHolePrefab);
                            FourIsInvalidDrop d = cell.GetComponent<FourIsInvalidDrop>();
                            // Each hole stores its row, its column and the controller, so a drop
                            // can write back into checkArray.
                            d.SetIndex(i, j);
                            d.SetMainController(this);
                            break;
                        case 1:
                            cell = Instantiate(boardBatuPrefab);
                            break;
                        case 2:
                            cell = Instantiate(boardMaruPrefab);
                            break;
                        default:
                            break;
                    }

                    if (cell != null)
                    {
                        cell.transform.SetParent(boardRect.transform, false);
                        this.checkArray[i, j] = cellInfo;
                        this.objArray[i, j] = cell;
                    }
                }
            }
        }

        void SetPlayerPieces()
        {
            Transform maruPiece = Instantiate(playerMaruPrefab).transform;
            Transform batuPiece = Instantiate(playerBatuPrefab).transform;

            maruPiece.SetParent(DragPiecesRect, false);
            // Both pieces are sized like one board cell. Maru (code 2) sits a quarter of the
            // tray's height above its centre, and batu (code 1) sits the same distance below.
            maruPiece.GetComponent<RectTransform>().sizeDelta = boardLayout.cellSize;
            maruPiece.GetComponent<FourIsInvalidDrag>().SetInfo(2);
            maruPiece.localPosition = new Vector3(0, DragPiecesRect.sizeDelta.y / 4, 0);

            batuPiece.SetParent(DragPiecesRect, false);
            batuPiece.GetComponent<RectTransform>().sizeDelta = boardLayout.cellSize;
            batuPiece.GetComponent<FourIsInvalidDrag>().SetInfo(1);
            batuPiece.localPosition = new Vector3(0, -DragPiecesRect.sizeDelta.y / 4, 0);
        }

        public void ChangeCellInfo(int[] index, int info)
        {
            // index is the {row, column} pair the FourIsInvalidDrop got from SetIndex. info is 0
            // for a cleared hole, or the dropped piece's code.
            checkArray[index[0], index[1]] = info;
        }

        public bool CheckAllFilled()
        {
            // Returns false at the first 0 found, so every cell must hold 1 or 2 before CheckAns
            // is reached.
            for(int i = 0; i < checkArray.GetLength(0); i++)
            {
                for(int j = 0; j < checkArray.GetLength(1); j++)
                {
                    if (checkArray[i, j] == 0) return false;
                }
            }
            return true;
        }


        public void CheckAns()
        {
            // Each scan collects the cell objects of the current run in checkList and its code in
            // checkInfo. Whenever the run reaches four, those cells get broken sprites and
            // isAnsCorrect is set, which in the end submits the answer as wrong. A line of five
            // equal codes triggers MissAnimation at four and again at five, repainting all five.
            int checkInfo = 0;
            bool isAnsCorrect = false;
            List<GameObject> checkList = new List<GameObject>();
            
            // Check rows
            for (int r = 0; r < boardSize; r++)
            {
                // Don't change order of conditions
                for (int c = 0; c < boardSize; c++)
                {
                    // Column 0 seeds the run; it has to be tested first so checkInfo is set before
                    // any comparison.
                    if (c == 0)
                    {
                        checkInfo = checkArray[r, c];
                        checkList.Add(objArray[r, c]);
                        continue;
                    }
                    else if (checkInfo == checkArray[r, c])
                    {
                        checkList.Add(objArray[r, c]);
                        if (checkList.Count >= 4)
                        {
                            isAnsCorrect = true;
                            MissAnimation(checkList, checkInfo);
                        }
                            
                        continue;
                    }else if(boardSize == 5 && c == 1 && checkArray[r, 0] != checkArray[r, 1])
                    {
                        // On a 5-wide board a run of four can also start at column 1, so when the
                        // first two cells differ the run restarts there. For example, row
                        // 2,1,1,1,1 drops cell 0, keeps cell 1 and reaches four at column 4.
                        checkInfo = checkArray[r, 1];
                        checkList.RemoveAt(0);
                        checkList.Add(objArray[r, 1]);
                        continue;
                    }
                    else
                    {
                        // Any other mismatch ends the row. On a 4-wide board all four cells must
                        // therefore match, and on a 5-wide board a run broken after column 1 is
                        // not counted; for example, 1,1,2,2,2 stops at column 2.
                        break;
                    }
                }
                // Cleared after every row so that runs never carry over to the next one.
                checkList.Clear();
            }


            // Check columns
            for (int r = 0; r < boardSize; r++)
            {
                // Don't change order of conditions
                for (int c = 0; c < boardSize; c++)
                {
                    if (c == 0)
                    {
                        // The same scan with the indices swapped: r picks the column and c walks
                        // down its rows.
                        checkInfo = checkArray[c, r];
                        checkList.Add(objArray[c, r]);
                        continue;
                    }
                    else if (checkInfo == checkArray[c, r])
                    {
                        checkList.Add(objArray[c, r]);
                        if (checkList.Count >= 4)
                        {
                            isAnsCorrect = true;
                            MissAnimation(checkList, checkInfo);
                        }
                        continue;
                    }
                    else if (boardSize == 5 && c == 1 && checkArray[0, r] != checkArray[1, r])
                    {
                        checkInfo = checkArray[1, r];
                        checkList.RemoveAt(0);
                        checkList.Add(objArray[1, r]);
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                checkList.Clear();
            }



            // Check diagonal LtoR
            for (int i = 0; i < boardSize; i++)
            {
                // Don't change order of conditions
                if (i == 0)
                {
                    // Main diagonal from top left to bottom right, with the same restart at the
                    // second cell on a 5-wide board.
                    checkInfo = checkArray[i, i];
                    checkList.Add(objArray[i, i]);
                    continue;
                }
                else if (checkInfo == checkArray[i, i])
                {
                    checkList.Add(objArray[i, i]);
                    if (checkList.Count >= 4)
                    {
                        isAnsCorrect = true;
                        MissAnimation(checkList, checkInfo);
                    }
                    continue;
                }
                else if (boardSize == 5 && i == 1 && checkArray[0, 0] != checkArray[1, 1])
                {
                    checkInfo = checkArray[1, 1];
                    checkList.RemoveAt(0);
                    checkList.Add(objArray[1, 1]);
                    continue;
                }
                else
                {
                    break;
                }
                
            }
            checkList.Clear();


            // Check diagonal RtoL
            for (int i = 0; i < boardSize; i++)
            {
                // Don't change order of conditions
                if (i == 0)
                {
                    // The other diagonal, from top right to bottom left; on a 5-wide board the
                    // restart cell is (1, 3).
                    checkInfo = checkArray[i, boardSize - 1 - i];
                    checkList.Add(objArray[i, boardSize - 1 - i]);
                    continue;
                }
                else if (checkInfo == checkArray[i, boardSize - 1 - i])
                {
                    checkList.Add(objArray[i, boardSize - 1 - i]);
                    if (checkList.Count >= 4)
                    {
                        isAnsCorrect = true;
                        MissAnimation(checkList, checkInfo);
                    }
                    continue;
                }
                else if (boardSize == 5 && i == 1 && checkArray[0, 4] != checkArray[1, 3])
                {
                    checkInfo = checkArray[1, 3];
                    checkList.RemoveAt(0);
                    checkList.Add(objArray[1, 3]);
                    continue;
                }
                else
                {
                    break;
                }
            }
            checkList.Clear();



            // On a 5-wide board, four more diagonals have exactly four cells each. These loops
            // never break, but because there are only four cells, a run reaches four only when all
            // of them match.
            if(boardSize == 5)
            {

                // check minor diagonal that starts from top/left
                for (int i = 0; i < 4; i++)
                {
                    if (i == 0)
                    {
                        // Covers cells (0,1), (1,2), (2,3), (3,4).
                        checkInfo = checkArray[0, 1];
                        checkList.Add(objArray[0, 1]);
                        continue;
                    }

                    if (checkInfo == checkArray[i, i + 1])
                    {
                        checkList.Add(objArray[i, i + 1]);
                        if (checkList.Count >= 4)
                        {
                            isAnsCorrect = true;
                            MissAnimation(checkList, checkInfo);
                        }
                        continue;
                    }

                }
                checkList.Clear();


                // check minor diagonal that starts from top/right
                for (int i = 0; i < 4; i++)
                {
                    if (i == 0)
                    {
                        // Covers cells (1,0), (2,1), (3,2), (4,3).
                        checkInfo = checkArray[1, 0];
                        checkList.Add(objArray[1, 0]);
                        continue;
                    }

                    if (checkInfo == checkArray[i + 1, i])
                    {
                        checkList.Add(objArray[i + 1, i]);
                        if (checkList.Count >= 4)
                        {
                            isAnsCorrect = true;
                            MissAnimation(checkList, checkInfo);
                        }
                        continue;
                    }
                    
                }
                checkList.Clear();

                // check minor diagonal that starts from bottom/left
                for (int i = 0; i < 4; i++)
                {
                    if (i == 0)
                    {
                        // Covers cells (3,0), (2,1), (1,2), (0,3).
                        checkInfo = checkArray[3, 0];
                        checkList.Add(objArray[3, 0]);
                        continue;
                    }

                    if (checkInfo == checkArray[3 - i, i])
                    {
                        checkList.Add(objArray[3 - i, i]);
                        if (checkList.Count >= 4)
                        {
                            isAnsCorrect = true;
                            MissAnimation(checkList, checkInfo);
                        }
                        continue;
                    }
                    
                }
                checkList.Clear();


                // check minor diagonal that starts from bottom/right
                for (int i = 0; i < 4; i++)
                {
                    if (i == 0)
                    {
                        // Covers cells (4,1), (3,2), (2,3), (1,4).
                        checkInfo = checkArray[4, 1];
                        checkList.Add(objArray[4, 1]);
                        continue;
                    }

                    if (checkInfo == checkArray[4 - i, i + 1])
                    {
                        checkList.Add(objArray[4 - i, i + 1]);
                        if (checkList.Count >= 4)
                        {
                            isAnsCorrect = true;
                            MissAnimation(checkList, checkInfo);
                        }
                        continue;
                    }
                    
                }
                checkList.Clear();

            }   // end of if

            // A run found means the answer is submitted as wrong; no run means it is submitted as
            // correct.
            if (!isAnsCorrect)
            {
                NextChangedQuestion(true);
            }
            else
            {
                NextChangedQuestion(false); 
            }

        }   // end of CheckAns()


        public void MissAnimation(List<GameObject> checkList, int checkInfo)
        {
            Sprite missSprite = null;
            // Code 1 takes the broken batu sprite; any other code takes the broken maru sprite.
            if(checkInfo == 1)
            {
                missSprite = brokenBatuSprite;
            }else
            {
                missSprite = brokenMaruSprite;
            }

            foreach(GameObject piece in checkList)
            {
                // Each cell object in the run needs an Image on its root object.
                piece.GetComponent<Image>().sprite = missSprite;
            }
        }

        public void NextChangedQuestion(bool isCorrect)
        {
            StartCoroutine(SubmitAns(isCorrect));
        }

        IEnumerator SubmitAns(bool isAnsCorrect)
        {
            // isAnswering is set first so that FourIsInvalidDrop clicks cannot clear holes while
            // the result is sent; no name is passed with the answer.
            isAnswering = true;
            OnClickAnswer();
            yield return SubmitAnswer(isAnsCorrect, null);
        }
    }
}

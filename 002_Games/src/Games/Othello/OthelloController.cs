/*
 * Runs a one-player Othello puzzle. Each question gives a square board as a flat list plus a
 * number of black pieces to place, and the player succeeds if no white piece is left after the
 * last placement. Loading clears the previous grid, picks the grid object for the board size,
 * builds one cell handler per square and copies the codes into an array indexed [x, y]. Each
 * placement flips enclosed white runs in all eight directions and decrements the remaining count.
 * Once the count reaches zero, the controller marks itself answering and submits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.Othello
{
    public class OthelloController : IGameController
    {
        /// <summary>
        /// Cells set this on a pointer-down preview and clear it on pointer-up, so a second cell
        /// cannot raise a preview while one is shown.
        /// </summary>
        public bool IsSelecting = false;


        [SerializeField]
        private GameObject board3;

        [SerializeField]
        private GameObject board4;

        [SerializeField]
        private GameObject board5;

        [SerializeField]
        private GameObject board6;


        [SerializeField]
        private GameObject gridBackground;
        
        [SerializeField]
        private Text pieceCount;

        [SerializeField]
        private GameObject othelloCell;

        // プレイヤーが置くことができるピースの数
        private int pieceCnt;

        // ボード情報
        // 0 : 空白 , 1 : 黒 , 2 : 白
        private int[,] board;

        private int boardSize;

        // ターゲット
        private GameObject targetGrid;

        private OthelloCellHandler[,] cells;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            DestroyAllElement();
            SetBoard();
        }

        /// <summary>
        /// On the first load targetGrid is still null, so there is nothing to clear; later it is
        /// the grid used by the previous question.
        /// </summary>
        private void DestroyAllElement()
        {
            if(targetGrid == null || targetGrid.transform.childCount == 0)
            {
                return;
            }

            ObjectCreator.DestroyAllChild(targetGrid.gameObject);
        }

        private void SetBoard()
        {
            // A count of 9, 16, 25 or 36 picks the 3 to 6 grid. Any other count matches no case
            // and leaves targetGrid and boardSize as they were.
            IList<object> tmpBoard = nextQuestion["board"] as List<object>;
            switch (tmpBoard.Count)
            {
                case 3 * 3:
                    this.targetGrid = this.board3;
                    this.boardSize = 3;
                    break;
                case 4 * 4:
                    this.targetGrid = this.board4;
                    this.boardSize = 4;
                    break;
                case 5 * 5:
                    this.targetGrid = this.board5;
                    this.boardSize = 5;
                    break;
                case 6 * 6:
                    this.targetGrid = this.board6;
                    this.boardSize = 6;
                    break;
                default:
                    break;
            }

            targetGrid.SetActive(true);
            ObjectCreator.CreateInObject(targetGrid, gridBackground);

            board = new int[boardSize, boardSize];
            for(int y = 0; y < boardSize; y++)
            {
                for(int x = 0; x < boardSize; x++)
                {
                    // The index equals boardSize * y + x, a row-major layout. On a 4 by 4 board, x
                    // 2 and y 1 read element 3 + 1 + 2 = 6.
                    board[x, y] = Convert.ToInt16(tmpBoard[(boardSize - 1) * y + y + x]);
                }
            }

            cells = new OthelloCellHandler[boardSize, boardSize];
            for(int i = 0; i < tmpBoard.Count; i++)
            {
                // i % boardSize is the column and i / boardSize the row, so element 6 of a 4 by 4
                // list becomes cell (2, 1), matching the array fill above.
                SetQuestionElement(Convert.ToInt16(tmpBoard[i]), i % boardSize, i / boardSize);
            }
            
            pieceCnt = Convert.ToInt16(nextQuestion["count"]);
            pieceCount.text = pieceCnt.ToString();
        }

        private void SetQuestionElement(int pieceNum, int x, int y)
        {
            OthelloCellHandler cell = ObjectCreator.CreateInObject(targetGrid, othelloCell).GetComponent<OthelloCellHandler>();
            cells[x, y] = cell;
            cell.gameObject.name = x.ToString() + " , " + y.ToString();
            cell.PosX = x;
            cell.PosY = y;
            cell.Controller = this;
            cell.SetPiece(pieceNum);
        }

        /// <summary>
        /// A move needs no submission in progress, at least one piece left and an empty in-bounds
        /// cell. Flipping is not required, so a move that turns nothing is still allowed.
        /// </summary>
        public bool CanPut(int x, int y)
        {
            return !answering && pieceCnt > 0 && CheckCell(x, y, 0);
        }

        // ボード上のセルの状態を取得
        public bool CheckCell(int x, int y, int cellType)
        {
            return 0 <= x && x < this.boardSize && 0 <= y && y < this.boardSize && board[x ,y] == cellType;
        }

        /// <summary>
        /// CountPiece starts one step away from (x, y) and never reads it, so flipping before
        /// marking the placed cell black gives the same result.
        /// </summary>
        public void PutPiece(int x, int y)
        {
            TurnPiece(x, y, 1, 0);
            TurnPiece(x, y, -1, 0);
            TurnPiece(x, y, 0, -1);
            TurnPiece(x, y, 0, 1);
            TurnPiece(x, y, 1, -1);
            TurnPiece(x, y, 1, 1);
            TurnPiece(x, y, -1, -1);
            TurnPiece(x, y, -1, 1);
            board[x, y] = 1;
            pieceCnt--;

            StartCoroutine(ChangePieceCountAnimation());
            StartCoroutine(CheckAnswer());
        }

        public void TurnPiece(int x, int y, int dx, int dy)
        {
            int cnt = CountPiece(x, y, dx, dy);
            for (int s = 1; s <= cnt; s++)
            {
                int tx = x + dx * s;
                int ty = y + dy * s;
                board[tx, ty] = 1;
                StartCoroutine(cells[tx, ty].TurnCell());
            }
        }

        /// <summary>
        /// Counts consecutive white cells from the neighbour in direction (dx, dy). It returns that
        /// count only if the run ends on a black cell on the board. Going right from an empty cell,
        /// white, white, black gives 2; white, white followed by an empty cell or the edge gives 0.
        /// </summary>
        public int CountPiece(int x, int y, int dx, int dy)
        {
            int index = 0;
            int nextX = x + dx;
            int nextY = y + dy;

            while (CheckCell(nextX, nextY, 2))
            {
                nextX += dx;
                nextY += dy;
                index++;
            }
            if (CheckCell(nextX, nextY, 1))
            {
                return index;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Squashes the counter label to zero height, swaps in the new count while it is flat, then
        /// springs it back, about 0.4 s in all.
        /// </summary>
        private IEnumerator ChangePieceCountAnimation()
        {
            iTween.ScaleTo(
                pieceCount.gameObject,
                iTween.Hash(
                    "y", 0f,
                    "time", 0.2f,
                    "easetype", iTween.EaseType.easeInBack
                )
            );
            yield return new WaitForSeconds(0.2f);

            pieceCount.text = pieceCnt.ToString();

            iTween.ScaleTo(
                pieceCount.gameObject,
                iTween.Hash(
                    "y", 1f,
                    "time", 0.2f,
                    "easetype", iTween.EaseType.easeOutBack
                )
            );
            yield return new WaitForSeconds(0.2f);
        }

        /// <summary>
        /// Runs after every placement but acts only when no pieces remain. Setting answering stops
        /// CanPut from allowing further moves, and a wrong result waits 0.2 s before submitting.
        /// </summary>
        private IEnumerator CheckAnswer()
        {
            if (pieceCnt > 0) { yield break; }

            OnClickAnswer();
            this.answering = true;
            bool correct = FindWhite();
            if(correct == false)
            {
                yield return new WaitForSeconds(0.2f);
            }

            yield return SubmitAnswer(correct, null);
        }

        /// <summary>
        /// Returns true only when no board cell holds 2, that is, when no white piece remains.
        /// </summary>
        private bool FindWhite() {
            int target;

            foreach(int piece in this.board) {
                target = piece;

                if(target == 2) {
                    return false;
                }
            }
            return true;
        }

    }
}

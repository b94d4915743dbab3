/*
 * Builds a square maze of arithmetic tiles from the question's board strings and moves the player
 * across it one tile per button press. LoadQuestion flattens the comma-separated rows into one
 * cell list, closes the outer edge with wall markers, spawns one MathMazeTile per cell under a
 * grid layout, then places the player on the start tile once the frame ends. Each Move asks the
 * tiles about walls, tweens the player, pushes an undo record and applies the tile's operator to
 * the running score once per tile. Undo pops both histories together. The player's tween callback
 * calls CheckGoal, and a match submits a correct answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Const;


namespace Games.MathMaze
{
    public class MathMazeController : IGameController
    {
        [SerializeField] private GameObject tileObj;
        [SerializeField] private GameObject maze;
        [SerializeField] private GridLayoutGroup mazeLayout;
        [SerializeField] private MathMazePlayer playerController;
        [SerializeField] private MathMazeUndo playerUndoController;
        [SerializeField] private Transform playerTransform;

        /// <summary>
        /// Both arrays are indexed by the cell's position in the flattened board and are rebuilt on
        /// every question.
        /// </summary>
        private MathMazeTile[] tileController;
        private GameObject[] tile;
        /// <summary>
        /// Width of the square board in UI units; cellSize is this divided by the column count.
        /// </summary>
        private float mazeSize = 660f;

        private float cellSize;
        private int maxColSize;
        private int mazeNum;
        private int playerTile;
        private int goalTile;

        private int playerNextTile;
        /// <summary>
        /// Set by the first Move or Undo of a press and cleared by ReleaseButton, so a sound effect
        /// plays once per press rather than on every repeated call.
        /// </summary>
        private bool isPressing;

        /// <summary>
        /// Stacks tile canvases: LoadQuestion counts the cells holding '|' or '_', then the count
        /// drops by one as each of those tiles takes its order, and the player sits one above the
        /// highest.
        /// </summary>
        private int wallSortingOrder = 0;
        private int playerSortingOrder = 0;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            DestroyPreviousObjects();
            wallSortingOrder = 0;
            playerSortingOrder = 0;

            // Each board entry is one comma-separated row; the cells are appended in reading
            // order.
            IList<object> boardData = nextQuestion["board"] as List<object>;
            IList<string> planeData = new List<string>();
            for (int j = 0; j < boardData.Count; j++)
            {
                string[] splitText = boardData[j].ToString().Split(',');
                for (int i = 0; i < splitText.Length; i++)
                {
                    if (splitText[i].Contains("|") || splitText[i].Contains("_"))
                    {
                        wallSortingOrder++;
                    }
                    // Reassigned for every cell, so after the loop it is the wall count plus one.
                    playerSortingOrder = wallSortingOrder + 1;
                    planeData.Add(splitText[i]);
                }
            }
            mazeNum = planeData.Count;
            var editedData = new string[mazeNum];

            for (int i = 0; i < mazeNum; i++)
            {
                editedData[i] = planeData[i].ToString();
            }

            // The board is treated as square. For example, 25 cells give 5 columns and a cellSize
            // of 660 / 5 = 132, and a count that is not a perfect square is truncated, so 30 cells
            // also give 5 columns.
            maxColSize = (int)Math.Sqrt(mazeNum);
            cellSize = mazeSize / maxColSize;
            // Edge markers go only into editedData. planeData keeps the raw strings, so the
            // sorting orders below depend on the board's own walls and not on these added edges.
            MakeEdgeWall(editedData);
            MakeMazeTile(cellSize, mazeNum, maxColSize, maze, editedData, planeData);
      
            StartCoroutine(SetPlayerTransform());
        }

        private void MakeMazeTile(float cellSize, int mazeNum, int maxColSize, GameObject maze, string[] editedData, IList<string> planeData)
        {
            mazeLayout.constraintCount = maxColSize;
            mazeLayout.cellSize = new  Vector2(cellSize,cellSize);

            tile = new GameObject[mazeNum];
            tileController = new MathMazeTile[mazeNum];
            for (int i = 0; i < mazeNum; i++)
            {
                tile[i] = Instantiate(tileObj, Vector3.zero, Quaternion.identity);
                tile[i].transform.SetParent(maze.transform, false);

                tileController[i] = tile[i].GetComponent<MathMazeTile>();
                // The controller and the tile number must be set before SetItem, because SetItem
                // reports the 's' and 'g' tiles back through SetPlayerTile and SetGoalTile using
                // the tile number.
                tileController[i].SetController(this);
                tileController[i].SetTileNum(i);
                tileController[i].SetItem(editedData[i]);
                // Each wall tile takes the current wallSortingOrder and lowers it by one, so three
                // such tiles get 3, 2 and 1 in board order, and the player (4) draws above them
                // all.
                tileController[i].SetSortingOrder(planeData[i], wallSortingOrder);
            }
        }
        public void SetPlayerTile(int tileNum)
        {
            playerTile = tileNum;
        }
        public void SetGoalTile(int goalNum)
        {
            goalTile = goalNum;
        }
        
        public void SetWallSortingOrder(int so)
        {
            wallSortingOrder = so;
        }

        private void DestroyPreviousObjects()
        {
            playerController.gameObject.SetActive(false);
            playerUndoController.way.Clear();
            // Unity defers Destroy until the end of the frame, so the children keep their indices
            // while this loop walks them.
            for (int i = 0; i < maze.transform.childCount; i++)
            {
                Destroy(maze.transform.GetChild(i).gameObject);
            }
        }

        private void MakeEdgeWall(string[] wallarray)
        {
            // For a 3x3 board, cells 0, 1 and 2 get 't', cells 0, 3 and 6 get 'l', cells 2, 5 and
            // 8 get '|', and cells 8, 7 and 6 get '_'. These walls close the outer edge, so a step
            // that NextTile would wrap into the next row (such as +1 from cell 2 to cell 3) is
            // blocked.
            for (int i = 0; i < maxColSize; i++)
            {
                wallarray[i] += "t";
                wallarray[i * maxColSize] += "l";
                wallarray[(i * maxColSize) + maxColSize - 1] += "|";
                wallarray[(maxColSize * maxColSize) - (i + 1)] += "_";
            }
        }

        private IEnumerator SetPlayerTransform()
        {
            // Waits until the end of the frame so the tile positions read below are taken after
            // the grid layout has placed the new tiles.
            yield return new WaitForEndOfFrame();

            isPressing = false;
            playerController.SetController(this);
            playerController.Init(playerTile, playerSortingOrder);

            // playerTile was set by the tile holding 's' during SetItem.
            var playerPos = tileController[playerTile].Rect.anchoredPosition;

            // Seeds the undo stack with the start tile; Undo never pops below this record.
            playerUndoController.Init(playerPos, playerTile);

            SetRect(playerController.Rect, cellSize, playerPos);
            playerTransform.SetAsLastSibling();
            playerController.gameObject.SetActive(true);
        }

        private void SetRect(RectTransform rect, float size, Vector2 pos)
        {
            rect.sizeDelta = new Vector2(size, size);
            rect.anchoredPosition = pos;
        }

        /// <summary>
        /// A wall between two tiles may be recorded on either tile, so a step is blocked if the
        /// current tile has a wall facing dir or the next tile has one facing back. A direction and
        /// its opposite differ by 2 (0 and 2, 1 and 3).
        /// </summary>
        private bool CheckingBlock(int dir, int currentTile ,int nextTile)
        {
            bool blocked = false;
            int nextWall;
            if (dir < 2)
            {
                nextWall = dir + 2;
            }
            else
            {
                nextWall = dir - 2;
            }
            if (tileController[currentTile].CheckWall(dir))
            {
                blocked = true;
            }
            else
            {
                blocked = tileController[nextTile].CheckWall(nextWall);
            }
            return blocked;
        }
        /// <summary>
        /// Directions 0 and 2 move one index forward or back, and 1 and 3 move one row forward or
        /// back. A result outside 0..mazeNum-1 keeps currentTile. A wrap from one row into the next
        /// is not checked here; the edge walls stop it.
        /// </summary>
        private int NextTile(int dir, int currentTile)
        {
            int nextTile = currentTile;
            switch (dir)
            {
                case 0:
                    nextTile = currentTile + 1;
                    break;
                case 1:
                    nextTile = currentTile + maxColSize;
                    break;
                case 2:
                    nextTile = currentTile - 1;
                    break;
                case 3:
                    nextTile = currentTile - maxColSize;
                    break;
            }
            if (0 > nextTile || nextTile >= mazeNum)
            {
                nextTile = currentTile;
            }
            return nextTile;
        }

        public void Move(int dir)
        {
            if (playerController.IsMoving)
            {
                return;
            }

            if (!isPressing)
            {
                Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_MEIROBUTTON);
            }
            isPressing = true;

            playerTile = playerController.CurrentTile();
            playerNextTile = NextTile(dir, playerTile);
            Vector3 nextPos = tileController[playerNextTile].Rect.anchoredPosition;
            // A blocked step only turns the player; nothing is recorded or scored.
            if (CheckingBlock(dir, playerTile, playerNextTile))
            {
                playerController.ChangeDir(dir);
                return;
            }
            else
            {
                // MovePlayer updates the player's current tile before the tween ends, so
                // WriteWayRecords records the destination tile.
                playerController.MovePlayer(dir, playerNextTile, nextPos);

                WriteWayRecords();
            }

            MathMazeTile playerNextTileController = tileController[playerNextTile];
            var code = playerNextTileController.GetCode();
            // A plain tile passes op '0', which AddPlayerScore ignores. The path still gains an
            // entry, so it keeps one entry per move in step with the undo records.
            if (code == "0" || code.Length == 0)
            {
                if (playerNextTileController.IsUsed() == false)
                {
                    playerController.AddPlayerScore('0', 0);
                }
                playerController.AddPath('0', 0);
            }
            else
            {
                // The score changes only on the first visit. For example, a score of 2 becomes 5
                // on a '+3' tile, and a second visit leaves it at 5. A goal tile's code starts
                // with 'g', which AddPlayerScore ignores.
                if (playerNextTileController.IsUsed() == false)
                {
                    playerController.AddPlayerScore(code[0], playerNextTileController.GetCodeValue());
                }
                playerController.AddPath(code[0], playerNextTileController.GetCodeValue());
            }
            // The goal tile is never marked used, so its number stays visible.
            if (playerNextTile != goalTile)
            {
                playerNextTileController.tileText.text = null;
                playerNextTileController.Used(true);
            }
            playerController.UpdateScoreText();
            playerNextTileController.PlayerWalked();
        }

        private void WriteWayRecords()
        {
            int currentTile = playerController.CurrentTile();
            playerUndoController.AddCurrentTile(tileController[currentTile].Rect.anchoredPosition,currentTile);
        }

        public void Undo()
        {
            // The last undo record is the tile the player stands on. Init guarantees the start
            // record, and the Count <= 1 check keeps it from being popped.
            int currentTile = playerUndoController.TileNum();
            if (playerUndoController.way.Count <= 1 || playerController.IsMoving)
            {
                return;
            }
            if (!isPressing)
            {
                Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_BACK_PROMENU);
            }
            isPressing = true;

            // The score is reverted only when this is the tile's single remaining visit, which is
            // the move that first applied its value; for example, 12 after '*2' returns to 6. The
            // tile's text and used flag are restored as well.
            if (tileController[currentTile].GetHowManyTimesPlayerWalked() == 1)
            {
                playerController.RemovePlayerScore(tileController[currentTile].IsUsed());
                playerController.UpdateScoreText();
                tileController[currentTile].Undo();
            }
            // The path entry and the undo record are popped together, so the two stay the same
            // length apart from the start record.
            playerController.RemovePath();
            playerUndoController.Undo();
            tileController[currentTile].PlayerUndo();


            // The player jumps to the previous record without a tween, so IsMoving stays false.
            Vector2 playerPos = playerUndoController.Pos();
            playerController.Rect.anchoredPosition = playerPos;
            playerController.SetTilePosNum(playerPos, playerUndoController.TileNum());
        }

        public void ReleaseButton()
        {
            isPressing = false;
        }

        public bool CheckGoal(int currentTile)
        {
            // The goal counts only when the player stands on the goal tile and the score equals
            // the digits in its code; code "g12" needs a score of 12.
            return currentTile == goalTile && tileController[goalTile].GetCodeValue() == playerController.GetCurrentScore();
        }

        public void NextChangedQuestion()
        {
            // The hop animation and the answer submission run as separate coroutines at the same
            // time.
            StartCoroutine(playerController.GoalAnimation());

            StartCoroutine(SubmitAns(true));
        }

        private IEnumerator SubmitAns(bool isAnsCorrect)
        {
            this.OnClickAnswer();
            yield return SubmitAnswer(isAnsCorrect, null);
        }
    }
}

/*
 * Drives a piece on a grid maze. Each directional input asks the controller whether that side is
 * blocked. A blocked side makes the piece bump in place with a punch tween. Otherwise the piece
 * steps to the neighbouring tile index and tweens there. Tiles are numbered row by row, so
 * sideways steps change the index by 1 and vertical steps by maxCol. Each step is written into a
 * history of Turn entries, and Back pops that history to undo moves, with the controller restoring
 * floors and tsurara state. TrackingTile must run before ResetPlayer, and Move does nothing until
 * ResetPlayer has created the history.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.TsuraraMaze
{
    public class TsuraraMazePlayer : MonoBehaviour
    {
        [SerializeField]
        TsuraraMazeController mainController;

        [SerializeField]
        LongPressButton[] directionalButtons;

        /// <summary>
        /// History of positions, oldest first. Index 0 is the start entry written by ResetPlayer,
        /// and CompleteHandler fills in the last entry after each step. The list is null until
        /// ResetPlayer runs.
        /// </summary>
        private IList<Turn> turns;

        /// <summary>
        /// Set for the duration of a step, and also from outside through PlayerMoving. While set,
        /// both Move and Back are rejected.
        /// </summary>
        private bool isMoving;
        /// <summary>
        /// True only while Back rewinds, so Move drops input during that window.
        /// </summary>
        private bool isBack;

        /// <summary>
        /// hasMoved, dir and isPunch carry the result of the latest Move into CompleteHandler and
        /// CheckTile. isPunch is true when the step hit a block and the piece only shook in place.
        /// </summary>
        private bool hasMoved;
        private int dir;
        private bool isPunch;

        /// <summary>
        /// Set from outside through IsAnim. While it is true, Back is ignored.
        /// </summary>
        private bool isAnim;

        /// <summary>
        /// The grid size, goal tile and goal floor are supplied by TrackingTile. maxCol is the
        /// stride between rows in the tile index.
        /// </summary>
        private int maxCol;
        private int maxRow;
        private int goalTile;
        /// <summary>
        /// Holds the tile from before the current step, so GetCurrentTile can restore it when a
        /// step would leave the grid.
        /// </summary>
        private int previousTile;

        int currentTile;

        int currentFloorNum;
        int goalFloorNum;

        /// <summary>
        /// Tween time in seconds for both the step and the bump. CompleteHandler fires 0.1 s in,
        /// before the tween has finished.
        /// </summary>
        private readonly float moveSpeed = .2f;

        /// <summary>
        /// Set from outside through OnStair. While it is true, CheckTile skips CheckedStair, and
        /// the flag clears on the next step that is not a bump.
        /// </summary>
        bool isOnStair;

        /// <summary>
        /// Maps input i to a block side, a tile step and a facing. Input 0 checks side 1, subtracts
        /// maxCol and faces -90. Input 1 checks side 3, adds 1 and faces 180. Input 2 checks side
        /// 2, adds maxCol and faces 90. Any other value checks side 0, subtracts 1 and faces 0.
        /// </summary>
        public void Move(int i)
        {
            if (isMoving || isBack || turns == null || turns.Count == 0) return;

            isMoving = true;
            hasMoved = false;
            dir = i;

            // Saved before GetCurrentTile so that a step off the grid falls back to this same
            // tile.
            previousTile = currentTile;

            Vector3 mylocalpos = transform.localPosition;

            if (i == 0)
            {
                // A blocked side only shakes the piece. The tile and the history stay unchanged,
                // and mylocalpos keeps the current position.
                if (mainController.CheckingBlock(1, currentTile, currentFloorNum))
                {
                    iTween.PunchPosition(gameObject, iTween.Hash("amount", new Vector3(-.5f, 0, 0), "time", moveSpeed));
                    isPunch = true;
                }
                else
                {
                    GetCurrentTile(1);
                    mylocalpos = mainController.TakePosition(currentTile, currentFloorNum);
                    iTween.MoveTo(gameObject, iTween.Hash("position", mylocalpos, "time", moveSpeed, "easetype", "easeOutCubic"));
                    hasMoved = true;
                    isPunch = false;
                }
                // The facing turns toward the input even when the step was blocked.
                transform.localEulerAngles = new Vector3(0, 0, -90);
            }
            else if (i == 1)
            {
                if (mainController.CheckingBlock(3, currentTile, currentFloorNum))
                {
                    iTween.PunchPosition(gameObject, iTween.Hash("amount", new Vector3(-.5f, 0, 0), "time", moveSpeed));
                    isPunch = true;
                }
                else
                {
                    GetCurrentTile(2);
                    mylocalpos = mainController.TakePosition(currentTile, currentFloorNum);
                    iTween.MoveTo(gameObject, iTween.Hash("position", mylocalpos, "time", moveSpeed, "easetype", "easeOutCubic"));
                    hasMoved = true;
                    isPunch = false;
                }
                transform.localEulerAngles = new Vector3(0, 0, 180);
            }
            else if (i == 2)
            {
                if (mainController.CheckingBlock(2, currentTile, currentFloorNum))
                {
                    iTween.PunchPosition(gameObject, iTween.Hash("amount", new Vector3(-.5f, 0, 0), "time", moveSpeed));
                    isPunch = true;
                }
                else
                {
                    GetCurrentTile(3);
                    mylocalpos = mainController.TakePosition(currentTile, currentFloorNum);
                    iTween.MoveTo(gameObject, iTween.Hash("position", mylocalpos, "time", moveSpeed, "easetype", "easeOutCubic"));
                    hasMoved = true;
                    isPunch = false;
                }
                transform.localEulerAngles = new Vector3(0, 0, 90);
            }
            else
            {
                if (mainController.CheckingBlock(0, currentTile, currentFloorNum))
                {
                    iTween.PunchPosition(gameObject, iTween.Hash("amount", new Vector3(-.5f, 0, 0), "time", moveSpeed));
                    isPunch = true;
                }
                else
                {
                    GetCurrentTile(0);
                    mylocalpos = mainController.TakePosition(currentTile, currentFloorNum);
                    iTween.MoveTo(gameObject, iTween.Hash("position", mylocalpos, "time", moveSpeed, "easetype", "easeOutCubic"));
                    hasMoved = true;
                    isPunch = false;
                }
                transform.localEulerAngles = new Vector3(0, 0, 0);
            }

            // A new history entry opens only if the last one holds a distinct position; otherwise
            // the last entry is reused. Example: a step reverted by GetCurrentTile leaves history
            // [A, A], and the next step overwrites the second A.
            if (hasMoved == true)
            {
                if (turns.Count == 1 || Vector3.Distance(turns[turns.Count - 1].position, turns[turns.Count - 2].position) > 0.1f)
                {
                    turns.Add(new Turn());
                }
            }

            // The coroutine receives the target position because the tween is still running when
            // the history is written.
            StartCoroutine(CompleteHandler(mylocalpos));
        }

        /// <summary>
        /// Waits 0.1 s (moveSpeed minus 0.1) and then writes the step into the last history entry.
        /// It runs the tile effects next and releases isMoving only after that, so a new input
        /// cannot interleave with this bookkeeping.
        /// </summary>
        IEnumerator CompleteHandler(Vector3 position)
        {
            yield return new WaitForSeconds(moveSpeed - .1f);

            if (hasMoved)
            {
                turns[turns.Count - 1].position = position;
                turns[turns.Count - 1].rotation = dir;
                turns[turns.Count - 1].tileNum = currentTile;
                turns[turns.Count - 1].floorNum = currentFloorNum;
            }

            CheckTile();
            isMoving = false;
        }

        /// <summary>
        /// Applies one step to currentTile: 0 subtracts 1, 1 subtracts maxCol, 2 adds 1 and 3 adds
        /// maxCol. At an edge it restores previousTile instead. Example with maxCol 5: tile 7 with
        /// dir 1 becomes 2, while tile 3 with dir 1 stays 3.
        /// </summary>
        public void GetCurrentTile(int dir)
        {
            switch (dir)
            {
                case 0:
                    if (currentTile <= 0) { currentTile = previousTile; return; }

                    currentTile--;
                    break;

                case 1:
                    if (currentTile <= maxCol - 1) { currentTile = previousTile; return; }
                    currentTile = currentTile - maxCol;
                    break;

                case 2:
                    if (currentTile >= ((maxRow * maxCol) - 1)) { currentTile = previousTile; return; }

                    currentTile++;
                    break;

                case 3:

                    if (currentTile >= maxCol * maxRow) { currentTile = previousTile; return; }

                    currentTile = currentTile + maxCol;
                    

                    break;
            }
        }

        /// <summary>
        /// Runs after every step or bump. On floor 0 it triggers the controller's tsurara drop
        /// check, then it handles stairs, then it tests for the goal. When all four sides are
        /// blocked, every directional button is disabled until Back resets them.
        /// </summary>
        public void CheckTile()
        {
            if (currentFloorNum == 0)
            {
                mainController.CheckedDropTsurara(currentTile, currentFloorNum);
            }

            if(isOnStair == false)
            {
               mainController.CheckedStair(currentTile, currentFloorNum);
            }
            else if(isPunch == false)
            {
                isOnStair = false;
            }


            // The goal needs both the tile and the floor to match, and reaching it skips the
            // blocked-sides test.
            if (currentTile == goalTile && currentFloorNum == goalFloorNum)
            {
                mainController.NextChangedQuestion();
                return;
            }
            else if (mainController.CheckingBlock(0, currentTile, currentFloorNum)
                && mainController.CheckingBlock(1, currentTile, currentFloorNum)

                && mainController.CheckingBlock(2, currentTile, currentFloorNum)
                && mainController.CheckingBlock(3, currentTile, currentFloorNum))
            {
                for (int i = 0; i < directionalButtons.Length; i++)
                {
                    directionalButtons[i].Disable();
                }
            }
        }

        /// <summary>
        /// Undoes one visible move. It teleports the piece to the second-to-last entry and asks the
        /// controller to restore the floor and any tsurara changed by the undone step. It then
        /// removes the undone entry.
        /// </summary>
        public void Back()
        {
            Debug.Log("turns.Count: " + turns.Count);

            if (isMoving || isAnim || turns.Count < 2) return;

            for (int i = 0; i < directionalButtons.Length; i++)
            {
                directionalButtons[i].Reset();
            }

            isBack = true;

            // Entries left by reverted steps repeat the prior position, so dropping them makes
            // each Back undo a real move. Fewer than two remaining entries means there is nothing
            // to undo.
            while (Vector3.Distance(turns[turns.Count - 1].position, turns[turns.Count - 2].position) < 0.1f)
            {
                turns.Remove(turns[turns.Count - 1]);
                if (turns.Count < 2)
                {
                    isBack = false;
                    return;
                }
            }

            var previousTurn = turns[turns.Count - 2];

            transform.localPosition = previousTurn.position;
            currentTile = previousTurn.tileNum;

            // Floor changes go through RestoreFloor; currentFloorNum is not written here.
            if(previousTurn.floorNum != currentFloorNum)
            {
                mainController.RestoreFloor(previousTurn.tileNum, previousTurn.floorNum);
            }

            var currentTurn = turns[turns.Count - 1];
            // The tsurara flags are read from the entry being undone, because they were recorded
            // on the step that caused them.
            if (currentTurn.isTsurara)
            {
                mainController.RestoreTsurara(currentTurn.tileNum, currentTurn.floorNum, currentTurn.tsuraraBlock);
            }

            turns.Remove(turns[turns.Count - 1]);

            isBack = false;
        }

        /// <summary>
        /// Both setters write onto the newest history entry, which Back reads when it undoes that
        /// step.
        /// </summary>
        public void SetTurnTsuraraBlock(bool trigger)
        {
            turns[turns.Count - 1].tsuraraBlock = trigger;
        }

        public void SetTurnTsurara()
        {
            turns[turns.Count - 1].isTsurara = mainController.CheckIsTsurara(currentTile, currentFloorNum);
        }

        public void OnStair(bool trigger)
        {
            isOnStair = trigger;
        }

        public void IsAnim(bool trigger)
        {
            isAnim = trigger;
        }

        public void SwitchFloor(int floorint)
        {
            currentFloorNum = floorint;
        }

        public void PlayerMoving(bool isMove)
        {
            isMoving = isMove;
        }

        /// <summary>
        /// Must run before ResetPlayer, because the first history entry copies currentTile and
        /// currentFloorNum.
        /// </summary>
        public void TrackingTile(int goal, int player, int row, int col, int goalfloor, int playerfloor)
        {
            currentTile = player;

            maxCol = col;

            maxRow = row;

            goalTile = goal;

            goalFloorNum = goalfloor;

            currentFloorNum = playerfloor;
        }

        /// <summary>
        /// Starts a fresh history with one entry for the current position. Back needs at least two
        /// entries, so nothing can be undone until a step has been recorded.
        /// </summary>
        public void ResetPlayer()
        {
            Turn firstTurn = new Turn();
            firstTurn.position = transform.localPosition;
            firstTurn.rotation = 1;
            firstTurn.tileNum = currentTile;
            firstTurn.floorNum = currentFloorNum;

            turns = new List<Turn>();
            turns.Add(firstTurn);
        }

        /// <summary>
        /// One history entry: where the piece stood after a step, plus the tsurara flags that Back
        /// passes to RestoreTsurara.
        /// </summary>
        private class Turn
        {
            public Vector3 position;
            public int rotation;
            public int tileNum;
            public int floorNum;

            public bool isTsurara;
            public bool tsuraraBlock;
        }
    }
}

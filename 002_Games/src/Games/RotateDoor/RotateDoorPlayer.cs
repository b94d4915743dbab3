/*
 * Moves a player piece across a square grid of numbered tiles, one step per call, and lets the
 * last steps be undone. Tiles are numbered row by row, so with maxColSize 3 the grid runs 0..8 and
 * tile 4 is the centre. Move checks the grid edge itself, then asks the RotateDoorController
 * whether a door blocks the step and whether the goal is reached, and tweens the piece with
 * iTween. The tween's completion clears isMoving, so the next input is accepted only after it.
 * SetPlayerSetting and ResetTurns must run before the first Move, because each successful step
 * appends to the turns list that ResetTurns creates and ClickUndo pops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.RotateDoor
{
    public class RotateDoorPlayer : MonoBehaviour
    {
        /*================================== SerializeField Variables ==================================*/
        [SerializeField] private RotateDoorController mainControllerScript;

        /*================================== Private Variables ==================================*/
        private readonly float moveSpeed = 0.30f;
        /// <summary>
        /// True from the start of a step until iTween calls CompleteHandler. Move and ClickUndo
        /// ignore input while it is set, as they also do while isRotating or the controller's
        /// isShakingDoor is set.
        /// </summary>
        private bool isMoving;

        /*================================== Public Variables ==================================*/
        public bool isRotating = false;

        private readonly iTween.EaseType moveEasetype = iTween.EaseType.easeOutCubic;

        /// <summary>
        /// Set by Move when a step would leave the grid. In the left and right branches it also
        /// makes Move skip the step after their edge scan.
        /// </summary>
        private bool boundaryTile;
        public int maxColSize;
        public int goalTile;
        private int previousTile;
        /// <summary>
        /// Tile index, row * maxColSize + column. Move changes it before the door check and
        /// restores previousTile when the step is refused, so after Move it holds either the tile
        /// the piece is heading to or the tile it stays on.
        /// </summary>
        public int currentTile;

        public Animator playerAnim;
        public Animator goalAnim;

        /// <summary>
        /// Undo history. Entry 0 is the state saved by ResetTurns. Each later entry holds the tile
        /// and position from before one step, plus the controller's rotation state at that time.
        /// </summary>
        private IList<Turn> turns;

        /*================================== Public Functions ==================================*/

        public void SetPlayerSetting(int _goal, int _player, int _col)
        {
            goalTile = _goal;
            currentTile = _player;
            maxColSize = _col;
        }

        /// <summary>
        /// Direction i is 0 = up, 1 = right, 2 = down, 3 = left. Any other value does nothing.
        /// </summary>
        public void Move(int i)
        {
            // A step started mid-tween or mid-rotation would leave the tile index out of step with
            // the piece on screen.
            if (isMoving || isRotating || mainControllerScript.isShakingDoor)
            {
                return;
            }
            isMoving = true;
            boundaryTile = false;
            // Saved so a refused step can restore the tile and so iTweenMove can record where the
            // step began.
            previousTile = currentTile;

            if (i == 0)
            {
                // Tiles 0..maxColSize-1 form the top row. With 3 columns, tile 4 moves up to 1,
                // while tile 2 cannot move up.
                if (currentTile >= maxColSize)
                {
                    currentTile -= maxColSize;
                    bool isDoorBlock = mainControllerScript.CheckDoorBlock(0, previousTile, currentTile);
                    bool isFacingDoor = mainControllerScript.CheckForDoorExisted(currentTile, 3); //3 = Door's play down movement
                    ReachGoalCheck(isFacingDoor); // this is for check player facing door
                    if (isDoorBlock == false)
                        iTweenMove();
                    else // hit the door
                    {
                        // A blocked step keeps the old tile and plays a shake instead. No turn is
                        // recorded for it, so undo skips bumps.
                        currentTile = previousTile;
                        iTweenShake();
                    }
                }
                else // at out of boundary
                {
                    currentTile = previousTile;
                    boundaryTile = true;
                    // No tween starts at the edge, so nothing else would clear the flag.
                    isMoving = false;
                }
            }
            else if (i == 1)
            {
                // Scans each row for its rightmost tile, a*n + n-1; with n = 3 these are 2, 5 and
                // 8. The row count is also taken from maxColSize, so the grid is treated as
                // square.
                for (int a = 0; a < maxColSize; a++)
                {
                    if (currentTile == (a * maxColSize) + maxColSize - 1)
                    {
                        currentTile = previousTile;
                        boundaryTile = true;
                        isMoving = false;
                        break;
                    }
                }
                if (boundaryTile == false)
                {
                    currentTile += 1;
                    bool isDoorBlock = mainControllerScript.CheckDoorBlock(1, previousTile, currentTile);
                    bool isFacingDoor = mainControllerScript.CheckForDoorExisted(previousTile, 2); //2 = Door's play right movement
                    ReachGoalCheck(isFacingDoor); // this is for check player facing door
                    if (isDoorBlock == false)
                        iTweenMove();
                    else // hit the door
                    {
                        currentTile = previousTile;
                        iTweenShake();
                    }
                }
            }
            else if (i == 2)
            {
                // Tiles up to n*(n-1)-1 have a row below them. With n = 3 that is 0..5, so 6, 7
                // and 8 form the bottom edge.
                if (currentTile <= (maxColSize * (maxColSize - 1)) - 1)
                {
                    currentTile += maxColSize;
                    bool isDoorBlock = mainControllerScript.CheckDoorBlock(2, previousTile, currentTile);
                    bool isFacingDoor = mainControllerScript.CheckForDoorExisted(previousTile, 3); //3 = Door's play down movement
                    ReachGoalCheck(isFacingDoor); // this is for check player facing door
                    if (isDoorBlock == false)
                        iTweenMove();
                    else // hit the door
                    {
                        currentTile = previousTile;
                        iTweenShake();
                    }
                }
                else // at out of boundary
                {
                    currentTile = previousTile;
                    boundaryTile = true;
                    isMoving = false;
                }
            }
            else if (i == 3)
            {
                // Leftmost tiles are a*n, which gives 0, 3 and 6 when n = 3.
                for (int a = 0; a < maxColSize; a++)
                {
                    if (currentTile == (a * maxColSize))
                    {
                        currentTile = previousTile;
                        boundaryTile = true;
                        isMoving = false;
                        break;
                    }
                }
                if (boundaryTile == false)
                {
                    currentTile -= 1;
                    bool isDoorBlock = mainControllerScript.CheckDoorBlock(3, previousTile, currentTile);
                    bool isFacingDoor = mainControllerScript.CheckForDoorExisted(currentTile, 2); //2 = Door's play right movement
                    ReachGoalCheck(isFacingDoor); // this is for check player facing door
                    if (isDoorBlock == false)
                        iTweenMove();
                    else // hit the door
                    {
                        currentTile = previousTile;
                        iTweenShake();
                    }
                }
            }
            else
                isMoving = false;
        }

        private void iTweenShake()
        {
            // iTween calls CompleteHandler by name through Unity messaging when the shake ends, so
            // that method must keep its name.
            iTween.ShakePosition(gameObject, iTween.Hash("amount", new Vector3(10, 10, 10), "time", moveSpeed, "oncomplete", "CompleteHandler"));
        }

        private void iTweenMove()
        {
            Vector3 vec = mainControllerScript.TakeTilePosition(currentTile);
            iTween.MoveTo(gameObject,
                iTween.Hash("position", vec, "time", moveSpeed, "easetype", moveEasetype, "oncomplete", "CompleteHandler"));
            playerAnim.Play("WalkingAnim");

            // The transform still holds the start position here, because MoveTo only begins the
            // tween. Together with tileNum = previousTile, this entry lets ClickUndo put the piece
            // back where the step began.
            turns.Add(new Turn());
            turns[turns.Count - 1].position = gameObject.transform.position;
            turns[turns.Count - 1].tileNum = previousTile;
            turns[turns.Count - 1].isRotatingClockwise = mainControllerScript.isClockwiseRotation;
            turns[turns.Count - 1].mainStickDoorDir = mainControllerScript.mainStickDoorDir;
        }

        bool ReachGoalCheck(bool _isFacingDoor)
        {
            // The goal counts only when the step lands on goalTile and the controller reports no
            // door facing the piece. The clear animation then plays and the controller advances.
            if (currentTile == goalTile && _isFacingDoor == false)
            {
                playerAnim.Play("PlayerClear");
                mainControllerScript.NextChangedQuestion();
                return true;
            }
            return false;
        }

        public void ResetTurns()
        {
            // The starting entry holds the current tile and position. ClickUndo never removes it,
            // because it stops at one entry.
            Turn newTurn = new Turn();
            newTurn.position = gameObject.transform.position;
            newTurn.tileNum = currentTile;

            turns = new List<Turn>();
            turns.Add(newTurn);
        }

        public void ClickUndo()
        {
            // With only the ResetTurns entry left there is nothing to undo.
            if (turns.Count <= 1)
                return;
            if (isMoving || isRotating || mainControllerScript.isShakingDoor)
                return;

            // Puts the piece straight back at the recorded start of the last step, with no tween.
            gameObject.transform.position = turns[turns.Count - 1].position;
            currentTile = turns[turns.Count - 1].tileNum;

            // undo rotation
            if (turns[turns.Count - 1].isRotatingClockwise == 0)
                mainControllerScript.PerformRotation(true, turns[turns.Count - 1].mainStickDoorDir, false);
            else if (turns[turns.Count - 1].isRotatingClockwise == 1)
                mainControllerScript.PerformRotation(false, turns[turns.Count - 1].mainStickDoorDir, false);

            // Only the last entry is removed. With three entries, two undos return to the
            // ResetTurns state and a third does nothing.
            turns.Remove(turns[turns.Count - 1]);
        }

        /*================================== Private Functions ==================================*/
        private void CompleteHandler()
        {
            // Called by iTween at the end of both moves and shakes; this is the only place that
            // clears isMoving after a tween.
            isMoving = false;
        }
    }

    /// <summary>
    /// One undo record. isRotatingClockwise is copied from the controller; ClickUndo reverses a
    /// rotation only for 0 or 1, and any other value leaves the doors as they are.
    /// </summary>
    public class Turn
    {
        public Vector3 position;
        public int tileNum;
        public int isRotatingClockwise;
        public int mainStickDoorDir;
    }
}

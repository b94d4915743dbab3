/*
 * Moves the player token one tile at a time through the maze built by ArrowMazeController and
 * keeps an undo history. Move checks the side of the current tile with CheckingBlock, and either
 * bumps with a crash sound or tweens to the neighbour's position from TakePosition.
 * CompleteHandler then records the step in turns and calls CheckTile, which reports the goal or
 * locks the direction buttons at a dead end, and Back steps to the previous recorded entry. The
 * controller calls TrackingTile and later ResetPlayer; Move ignores input until turns exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LOLSDK.MiniJSON;

namespace Games.ArrowMaze
{
    public class ArrowMazePlayer : MonoBehaviour
    {
        [SerializeField]
        ArrowMazeController mainController;
        [SerializeField]
        GameObject[] playerAllMovement;
        [SerializeField]
        Animator playerMovementAnim;
        [SerializeField]
        LongPressButton[] directionalButtons;
        [SerializeField]
        Animator undoAnimator;

        /// <summary>
        /// Tween time for one step in seconds; CompleteHandler fires 0.1 s before the tween ends.
        /// </summary>
        readonly float moveSpeed = 0.2f;
        readonly iTween.EaseType moveEasetype = iTween.EaseType.easeOutCubic;
        /// <summary>
        /// Each holds [row, col].
        /// </summary>
        int[] goalTile = new int[2];
        int[] previousTile = new int[2];
        int[] currentTile = new int[2];

        /// <summary>
        /// One undo entry: where the player stood, the facing passed to PlayerSpriteActive, and the
        /// tile.
        /// </summary>
        private class Turn
        {
            public Vector3 position ;
            public int rotation;
            public int tileRow;
            public int tileCol;
        }

        /// <summary>
        /// turns[0] is the start position from ResetPlayer; each later entry is a tile reached by a
        /// move.
        /// </summary>
        IList<Turn> turns;

        /// <summary>
        /// isMoving blocks new moves while a step runs and during the pop-in; isBack blocks them
        /// during an undo.
        /// </summary>
        bool isMoving;
        bool isBack;
        bool hasMoved;
        int dir;
        bool boundaryTile;
        bool reachGoal;
        int maxCol;
        int maxRow;

        /// <summary>
        /// i selects 0 up, 1 right, 2 down and anything else left, which map to the controller's
        /// side indexes 1, 3, 2 and 0.
        /// </summary>
        public void Move(int i)
        {
            if (isMoving || isBack || turns == null || turns.Count == 0)
            {
                return;
            }
            isMoving = true;
            hasMoved = false;
            dir = i;
            boundaryTile = false;
            // previousTile is kept so GetCurrentTile can put a coordinate back.
            previousTile[0] = currentTile[0];
            previousTile[1] = currentTile[1];
            Vector3 position = transform.localPosition;
            switch (i)
            {
                case 0:
                    PlayerSpriteActive(0);
                    // A closed side only plays the crash sound and punches the sprite; currentTile
                    // is unchanged and hasMoved stays false.
                    if (mainController.CheckingBlock(1, currentTile[0], currentTile[1]))
                    {
                        PlayStopSE();
                        iTween.PunchPosition(gameObject, iTween.Hash("amount", new Vector3(0, 1, 0), "time", moveSpeed));
                    }
                    else
                    {
                        PlayMoveSE();
                        GetCurrentTile(0);
                        position = mainController.TakePosition(currentTile[0], currentTile[1]);
                        iTween.MoveTo(gameObject, iTween.Hash("position", position, "time", moveSpeed, "easetype", moveEasetype));
                        hasMoved = true;
                    }
                    break;
                case 1:
                    PlayerSpriteActive(1);
                    if (mainController.CheckingBlock(3, currentTile[0], currentTile[1]))
                    {
                        PlayStopSE();
                        iTween.PunchPosition(gameObject, iTween.Hash("amount", new Vector3(1, 0, 0), "time", moveSpeed));
                    }
                    else
                    {
                        PlayMoveSE();
                        GetCurrentTile(1);
                        position = mainController.TakePosition(currentTile[0], currentTile[1]);
                        iTween.MoveTo(gameObject, iTween.Hash("position", position, "time", moveSpeed, "easetype", moveEasetype));
                        hasMoved = true;
                    }
                    break;
                case 2:
                    PlayerSpriteActive(2);
                    if (mainController.CheckingBlock(2, currentTile[0], currentTile[1]))
                    {
                        PlayStopSE();
                        iTween.PunchPosition(gameObject, iTween.Hash("amount", new Vector3(0, -1, 0), "time", moveSpeed));
                    }
                    else
                    {
                        PlayMoveSE();
                        GetCurrentTile(2);
                        position = mainController.TakePosition(currentTile[0], currentTile[1]);
                        iTween.MoveTo(gameObject, iTween.Hash("position", position, "time", moveSpeed, "easetype", moveEasetype));
                        hasMoved = true;
                    }
                    break;
                default:
                    PlayerSpriteActive(3);
                    if (mainController.CheckingBlock(0, currentTile[0], currentTile[1]))
                    {
                        PlayStopSE();
                        iTween.PunchPosition(gameObject, iTween.Hash("amount", new Vector3(-1, 0, 0), "time", moveSpeed));
                    }
                    else
                    {
                        PlayMoveSE();
                        GetCurrentTile(3);
                        position = mainController.TakePosition(currentTile[0], currentTile[1]);
                        iTween.MoveTo(gameObject, iTween.Hash("position", position, "time", moveSpeed, "easetype", moveEasetype));
                        hasMoved = true;
                    }
                    break;
            }
            if (hasMoved)
            {
                // A new entry is added after the start entry alone, or when the last entry lies
                // more than 0.1 from the one before; otherwise CompleteHandler overwrites the last
                // entry. For example, [start] becomes [start, T1], and the next move adds T2
                // because T1 now lies a tile away from start.
                if (turns.Count == 1 || Vector3.Distance(turns[turns.Count - 1].position, turns[turns.Count - 2].position) > 0.1)
                {
                    turns.Add(new Turn());
                }
            }
            // Runs after a bump too, so CheckTile and the release of isMoving follow every Move
            // that passed the guard.
            StartCoroutine(CompleteHandler(position));
        }

        void PlayMoveSE()
        {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_CAR_BOON);
        }

        void PlayStopSE()
        {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MAZE_CRASH);
        }

        /// <summary>
        /// Waits 0.1 s, fills the newest entry with the reached position, direction and tile, then
        /// checks the tile and releases the move lock. Because isMoving stays true until then,
        /// hasMoved, dir and currentTile still belong to this move.
        /// </summary>
        IEnumerator CompleteHandler(Vector3 position)
        {
            yield return new WaitForSeconds(moveSpeed - 0.1f);
            if (hasMoved)
            {
                turns[turns.Count - 1].position = position;
                turns[turns.Count - 1].rotation = dir;
                turns[turns.Count - 1].tileRow = currentTile[0];
                turns[turns.Count - 1].tileCol = currentTile[1];
            }
            CheckTile(currentTile[0], currentTile[1]);
            isMoving = false;
        }

        /// <summary>
        /// Steps currentTile one tile in dir (0 up, 1 right, 2 down, 3 left); Move calls it only
        /// after CheckingBlock has reported that side open.
        /// </summary>
        public void GetCurrentTile(int dir)
        {
            switch (dir)
            {
                case 0:
                    
                    if (currentTile[0] < 0)
                    {
                        currentTile[0] = previousTile[0];
                        boundaryTile = true;
                    }
                    else
                    {
                        currentTile[0]--;
                    }
                    break;
                case 1:
                    if(currentTile[1] > maxCol)
                    {
                        currentTile[1] = previousTile[1];
                        boundaryTile = true;
                    }
                    else
                    {
                        currentTile[1]++;
                    }
                    break;
                case 2:
                    if(currentTile[0] > maxRow)
                    {
                        currentTile[0] = previousTile[0];
                        boundaryTile = true;
                    }
                    else
                    {
                        currentTile[0]++;
                    }
                    break;
                case 3:
                    if(currentTile[1] < 0)
                    {
                        currentTile[1] = previousTile[1];
                        boundaryTile = true;
                    }
                    else
                    {
                        currentTile[1]--;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// On the goal tile it asks the controller to finish the question. Otherwise, if all four
        /// sides of the current tile are closed, the player can only leave by undoing, so the
        /// direction buttons are disabled and the undo animator is switched on.
        /// </summary>
        public void CheckTile(int row, int col)
        {
            if(row == goalTile[0] && col == goalTile[1])
            {
                mainController.NextChangedQuestion();
            }
            else if ( mainController.CheckingBlock(0, currentTile[0], currentTile[1])
                && mainController.CheckingBlock(1, currentTile[0], currentTile[1])
                && mainController.CheckingBlock(2, currentTile[0], currentTile[1])
                && mainController.CheckingBlock(3, currentTile[0], currentTile[1]))
            {
                for (int i = 0; i < directionalButtons.Length; i++)
                {
                    directionalButtons[i].Disable();
                }
                undoAnimator.enabled = true;
            }
        }

        /// <summary>
        /// Undoes the last move. Trailing entries within 0.1 of the one before are dropped first;
        /// then the player jumps to the second-to-last entry, takes its facing and tile, and the
        /// last entry is removed. With [start, A, B] and the player on B, one call moves to A and
        /// leaves [start, A]; with a single entry it does nothing.
        /// </summary>
        public void Back()
        {
            Debug.Log("turns.Count: " + turns.Count);
            if (isMoving || turns.Count < 2)
            {
                return;
            }
            // Buttons disabled at a dead end are re-enabled and the undo hint is stopped.
            for(int i = 0; i < directionalButtons.Length; i++)
            {
                directionalButtons[i].Reset();
            }
            undoAnimator.enabled = false;
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_BACK_PROMENU);
            isBack = true;
            while (Vector3.Distance(turns[turns.Count - 1].position, turns[turns.Count - 2].position) < 0.1)
            {
                turns.Remove(turns[turns.Count - 1]);
                if (turns.Count < 2)
                {
                    isBack = false;
                    return;
                }
            }
            Turn lastTurn = turns[turns.Count - 2];
            transform.localPosition = lastTurn.position;
            PlayerSpriteActive(lastTurn.rotation);
            currentTile[0] = lastTurn.tileRow;
            currentTile[1] = lastTurn.tileCol;
            turns.Remove(turns[turns.Count - 1]);
            isBack = false;
        }

        /// <summary>
        /// Shows only the sprite for move (0 up, 1 right, 2 down, 3 left) and plays its animation.
        /// </summary>
        public void PlayerSpriteActive(int move)
        {
            PlayerSpriteInactive();
            playerAllMovement[move].gameObject.SetActive(true);
            switch (move)
            {
                case 0:
                    playerMovementAnim.Play("PlayerMUp");
                    break;
                case 1:
                    playerMovementAnim.Play("PlayerMRight");
                    break;
                case 2:
                    playerMovementAnim.Play("PlayerMDown");
                    break;
                case 3:
                    playerMovementAnim.Play("PlayerMLeft");
                    break;
                default:
                    break;
            }
        }

        public void PlayerSpriteInactive()
        {
            for (int i = 0; i < 4; i++)
            {
                playerAllMovement[i].gameObject.SetActive(false);
            }
        }

        public void PlayerStartAnim()
        {
            PlayerSpriteActive(1);
        }

        public void PlayerMoving(bool isMove)
        {
            isMoving = isMove;
        }

        /// <summary>
        /// row and col are the controller's row and column counts.
        /// </summary>
        public void TrackingTile(int goalrow, int goalcol, int playerrow, int playercol, int row, int col)
        {
            currentTile[0] = playerrow;
            currentTile[1] = playercol;
            maxCol = col;
            maxRow = row;
            goalTile[0] = goalrow;
            goalTile[1] = goalcol;
        }

        /// <summary>
        /// Starts a new undo history holding only the current position facing right (1), matching
        /// PlayerStartAnim, and stops the undo hint.
        /// </summary>
        public void ResetPlayer()
        {
            Turn turn = new Turn();
            turn.position = transform.localPosition;
            turn.rotation = 1;
            turn.tileRow = currentTile[0];
            turn.tileCol = currentTile[1];
            turns = new List<Turn>();
            turns.Add(turn);
            undoAnimator.enabled = false;
        }
    }
}

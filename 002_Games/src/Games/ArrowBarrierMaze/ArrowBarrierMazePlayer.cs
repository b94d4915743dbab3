/*
 * Moves a player token one tile at a time across a row-major grid of maxCol columns, keeps an undo
 * history, and updates the four direction cursors from the key letters the player holds.
 * TrackingTile must run first to set the start tile, column count and goal, and ResetTurns must
 * seed turns before any move or undo. LongPressMove asks mainController whether that side is
 * blocked, records a Turn, starts the MovePlayer coroutine and updates currentTile at once. When
 * the glide ends, MovePlayer calls CheckKey and then either advances the question on the goal tile
 * or clears isMoving. UndoBack pops the history and re-applies a key through PlayerHitNewKey with
 * undo set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;

namespace Games.ArrowBarrierMaze
{
    public class ArrowBarrierMazePlayer : MonoBehaviour
    {
        /// <summary>
        /// Cursor buttons in the same order as isKey in PlayerHitNewKey: 0 for 'a', 1 for 'w', 2
        /// for 's', 3 for 'd'.
        /// </summary>
        [SerializeField] private LongPressButton[] allCursor;
        [SerializeField] private ArrowBarrierMazeController mainController;
        /// <summary>
        /// Index 0 is shown on a 'b' or 'g' key and index 1 otherwise; indexes 2 to 5 are the
        /// indicators for 'd', 'w', 'a' and 's'.
        /// </summary>
        [SerializeField] public GameObject[] playersHeadDir;
        public float            PlayerSpeed;

        private Animator playerAnim;


        /// <summary>
        /// True for the whole of a move and left true after reaching the goal, so LongPressMove and
        /// UndoBack ignore input until it is cleared.
        /// </summary>
        public bool isMoving;
        /// <summary>
        /// Stays true while a button is held, so repeated moves from one press play the button
        /// sound only once; OnRelease clears it.
        /// </summary>
        private bool isPressing;
        private iTween.EaseType easeType = iTween.EaseType.linear;
        private int dir;
        private bool boundaryTile;
        public bool reachGoal;

        private int maxCol;
        private int goalTile;
        private int previousTile;
        public int currentTile;
        public string currentKey;
        private string previousKey;
        private bool setNewKey;

        /// <summary>
        /// World units moved per tile step.
        /// </summary>
        public float movementDistance;

        /// <summary>
        /// Undo history: entry 0 is the base snapshot from ResetTurns, and each move appends the
        /// state from before that move.
        /// </summary>
        public IList<Turn> turns;

        private void Start()
        {
            setNewKey = false;
            playerAnim = GetComponent<Animator>();
        }

        //arahKey : a,d,s,w, collisionDir : j,k,l,i

        public void PlayerHitNewKey(bool undo)
        {
            // Refreshes cursors and indicators from currentKey, which must be non-null. A 'b'
            // resets every cursor, shows head 0 and returns before any cursor is disabled. A 'g'
            // does the same reset but marks the end, so the cursors not named by a letter are
            // disabled. Each a/w/s/d letter keeps its cursor active; the rest are disabled, at
            // once on undo or at the end, otherwise with a pulse. Example: key "aw" resets cursors
            // 0 and 1 and pulses 2 and 3 off.
            previousKey = currentKey;
            char[] containerKey = currentKey.ToCharArray();

            bool[] isKey = { false, false, false, false };
            bool isEnd = false;

            // Hides every direction indicator first, so only the letters of the new key show.
            for (int i = 2; i < playersHeadDir.Length; i++)
            {
                playersHeadDir[i].SetActive(false);
            }

            for (int i = 0; i < containerKey.Length; i++){

                if (containerKey[i] == 'b' || containerKey[i] == 'g')
                {
                    for (int j = 0; j < allCursor.Length; j++)
                    {
                        allCursor[j].Reset();
                    }

                    playersHeadDir[0].SetActive(true);
                    playersHeadDir[1].SetActive(false);
                    if (containerKey[i] == 'b') return;
                    isEnd = true;
                }
                else {
                    playersHeadDir[0].SetActive(false);
                    playersHeadDir[1].SetActive(true);
                }

                if (containerKey[i] == 'a') {
                    isKey[0] = true;
                    playersHeadDir[4].SetActive(true);
                }
                if (containerKey[i] == 'w') { isKey[1] = true; playersHeadDir[3].SetActive(true); }
                if (containerKey[i] == 's') { isKey[2] = true; playersHeadDir[5].SetActive(true); }
                if (containerKey[i] == 'd') { isKey[3] = true; playersHeadDir[2].SetActive(true); }

            }
            
            for(int i = 0; i <4; i++)
            {
                if (isKey[i])
                {
                    allCursor[i].Reset();
                    continue;
                }

                // Undo and the goal skip the pulse, so the cursors change without animation.
                if (undo || isEnd)
                {
                    allCursor[i].Disable();
                }
                else
                {
                    StartCoroutine(DisableButton(allCursor[i]));
                }
            }

            // The cursor sound is for a normal pickup; the goal sound plays whenever a 'g' was
            // read, even on undo.
            if (!isEnd && !undo)
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MUSHROOM_CURSOR, false);
            }
            else if (isEnd)
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MUSHROOM_GOAL, false);
            }
        }

        /// <summary>
        /// Disables the button, scales it to 1.1 over 0.2 s, then scales it back to normal size.
        /// </summary>
        IEnumerator DisableButton(LongPressButton button)
        {
            button.Disable();
            iTween.ScaleTo(button.gameObject, new Vector3(1.1f, 1.1f, 1f), 0.2f);
            yield return new WaitForSeconds(0.2f);
            iTween.ScaleTo(button.gameObject, Vector3.one, 0.2f);
        }

        

        public void ResetTurns(GameObject player)
        {
            // Seeds the history with one base entry holding key "b"; UndoBack never removes it
            // because it needs more than one entry.
            Turn turn = new Turn();
            turn.position = player.transform.position;
            turn.currentTile = currentTile;
            turn.currentKey = "b";
            turns = new List<Turn>();

            turns.Add(turn);
        }

        public void OnRelease()
        {
            isPressing = false;
        }

        public void LongPressMove(int i) // 0: Up, 1: Right, 2: Down, 3: Left
        {
            // Presses during a glide are ignored.
            if (isMoving) return;

            isMoving = true;
            dir = i;
            // The button sound plays only on the first step of a press.
            if (!isPressing)
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MEIROBUTTON, false);
            }
            isPressing = true;

            boundaryTile = false;

            // Kept so that a move off the edge can put currentTile back.
            previousTile = currentTile;

            if (i == 0) // UP
            {
                // CheckingBlock codes used here are 1 up, 3 right, 2 down and 0 left; a blocked
                // side clears isMoving and returns without recording a Turn.
                if(mainController.CheckingBlock(1, currentTile))
                {
                    isMoving = false;
                    return;
                }

                // Snapshot from before the move, so UndoBack can return here; a null key is stored
                // as "b", so undo treats it like the start state.
                turns.Add(new Turn());
                turns[turns.Count - 1].position = gameObject.transform.position;
                turns[turns.Count - 1].currentTile = currentTile;
                turns[turns.Count - 1].currentKey = currentKey;
                if (currentKey == null)
                {
                    turns[turns.Count - 1].currentKey = "b";
                }

                playerAnim.SetTrigger("is_moving_updown");

                // The coroutine runs to its first yield before this returns, so the currentTile
                // set below is already in place when MovePlayer compares it with goalTile.
                StartCoroutine(MovePlayer(new Vector3(0, movementDistance, 0)));

                // The top row (tiles 0 to maxCol-1) keeps its index, and any other tile moves one
                // row up. With maxCol 5, tile 7 becomes 2 and tile 2 stays 2.
                if (currentTile < maxCol)
                {
                    currentTile = previousTile;
                    boundaryTile = true;
                }
                else
                {
                    currentTile -= maxCol;
                }
            }
            

            if (i == 1) // RIGHT
            {
                if (mainController.CheckingBlock(3, currentTile))
                {
                    isMoving = false;
                    return;
                }

                turns.Add(new Turn());
                turns[turns.Count - 1].position = gameObject.transform.position;
                turns[turns.Count - 1].currentTile = currentTile;
                turns[turns.Count - 1].currentKey = currentKey;
                if (currentKey == null)
                {
                    turns[turns.Count - 1].currentKey = "b";
                }

                playerAnim.SetTrigger("is_moving_right");

                StartCoroutine(MovePlayer(new Vector3(movementDistance, 0, 0)));

                // The right edge is the last column of each row, and the loop checks maxCol rows,
                // so the grid is taken as square. With maxCol 5 it tests 4, 9, 14, 19 and 24, and
                // tile 7 becomes 8.
                for (int n = 0; n < maxCol; n++)
                {
                    if (currentTile == (( n * maxCol) + maxCol - 1))
                    {
                        currentTile = previousTile;
                        boundaryTile = true;
                        break;
                    }
                }

                if (!boundaryTile)
                {
                    currentTile++;
                }
            }

            if (i == 2) // DOWN
            {
                if (mainController.CheckingBlock(2, currentTile))
                {
                    isMoving = false;
                    return;
                }

                turns.Add(new Turn());
                turns[turns.Count - 1].position = gameObject.transform.position;
                turns[turns.Count - 1].currentTile = currentTile;
                turns[turns.Count - 1].currentKey = currentKey;
                if (currentKey == null)
                {
                    turns[turns.Count - 1].currentKey = "b";
                }

                playerAnim.SetTrigger("is_moving_updown");

                StartCoroutine(MovePlayer(new Vector3(0, -movementDistance, 0)));

                // With maxCol 5 the bound is 20, so tile 20 and the rest of the bottom row
                // count as the edge.
                if (currentTile >= (maxCol * (maxCol - 1)))
                {
                    currentTile = previousTile;
                    boundaryTile = true;
                }
                else
                {
                    currentTile += maxCol;
                }
                
            }

            if (i == 3) // LEFT
            {
                if (mainController.CheckingBlock(0, currentTile))
                {
                    isMoving = false;
                    return;
                }

                turns.Add(new Turn());
                turns[turns.Count - 1].position = gameObject.transform.position;
                turns[turns.Count - 1].currentTile = currentTile;
                turns[turns.Count - 1].currentKey = currentKey;
                if (currentKey == null)
                {
                    turns[turns.Count - 1].currentKey = "b";
                }

                playerAnim.SetTrigger("is_moving_left");

                StartCoroutine(MovePlayer(new Vector3(-movementDistance, 0, 0)));

                // The left edge is the first column: with maxCol 5, tiles 0, 5, 10, 15 and 20 stay
                // put, and tile 7 becomes 6.
                for (int n = 0; n < maxCol; n++)
                {
                    if (currentTile == (n * maxCol))
                    {
                        currentTile = previousTile;
                        boundaryTile = true;
                        break;
                    }
                }

                if (!boundaryTile)
                {
                    currentTile--;
                }
            }
        }

        public void UndoBack()
        {
            // The base entry is kept, and undo waits until a glide ends.
            if (turns.Count <= 1 || isMoving) return;

            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_BACK_PROMENU, false);
            // Jumps without animation to the position and tile saved before the last move.
            gameObject.transform.position = turns[turns.Count - 1].position;
            currentTile = turns[turns.Count - 1].currentTile;

            // A "b" snapshot means no key was held: refreshing with "b" re-enables every cursor,
            // and then currentKey goes back to null.
            if (turns[turns.Count - 1].currentKey == "b")
            {
                currentKey = turns[turns.Count - 1].currentKey;
                PlayerHitNewKey(true);
                currentKey = null;
            } else if (turns[turns.Count - 2].currentKey != null)
            {
                // Otherwise the key from the entry before the popped one is re-applied with undo
                // set, so cursors switch off with no pulse.
                currentKey = turns[turns.Count - 2].currentKey;
                PlayerHitNewKey(true);
            }
            // Remove matches by reference, and each Turn is its own instance, so this drops the
            // last entry.
            turns.Remove(turns[turns.Count - 1]);
        }


        IEnumerator MovePlayer(Vector3 amount)
        {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MUSHROOM_WALK, false);

            Vector3 destination = this.transform.position + amount;

            while (this.transform.position != destination)
            {
                // MoveTowards steps at most 0.3 units per frame and lands exactly on the
                // destination, so the equality test ends the loop.
                this.transform.position = Vector3.MoveTowards(this.transform.position, destination, 0.3f);
                yield return null;
            }
            
            // CheckKey runs only after arrival, so a key is taken on the tile reached.
            mainController.CheckKey();

            // On the goal, isMoving stays true, which locks input while the next question is set
            // up.
            if (currentTile == goalTile)
            {
                mainController.NextChangedQuestion();
            }
            else
            {
                isMoving = false;
            }
        }

        public void TrackingTile(int goal ,int player, int col)
        {
            // Must be called before moving; col is the column count used by every edge test.
            currentTile = player;
            maxCol = col;
            goalTile = goal;
        }
    }

    /// <summary>
    /// Snapshot of the player taken before each move and restored by UndoBack.
    /// </summary>
    public class Turn
    {
        public Vector3 position;
        public int currentTile;
        public string currentKey;
        public GameObject hitCheckPointCollider;
    }
}

/*
 * Moves the maze player one tile per arrow press. LongPressMove asks the controller whether the
 * current tile has a wall on the chosen side, updates the row-major tile index (row * column count
 * + column), checks for the goal, then slides the object with iTween. When the slide ends,
 * CompleteHandler lets the controller look for a stair on the new tile; the controller calls back
 * into PlayerHitNewKey, which can start a floor change. The controller must call TrackingTile
 * first so the index, column count and goal tile are set. isMoving and the controller's animating
 * flag stop a second move from starting while one is still running.
 */
using UnityEngine;

namespace Games.KaidanMaze
{
    public class KaidanMazePlayer : MonoBehaviour
    {
        // Object
        [SerializeField] private LongPressButton[] allCursor;

        // Reference Controller
        [SerializeField] private KaidanMazeController mainController;

        // Data Manipulation
        [SerializeField] private float PlayerSpeed;
        public Animator playerAnim;
        /// <summary>
        /// Row-major index of the player's tile on the current floor. It is changed before the
        /// slide starts, so during the tween it already names the destination tile.
        /// </summary>
        public int currentTile;
        /// <summary>
        /// Raw layout string of the tile just reached, written by the controller's
        /// CheckStairCaseKey just before it calls PlayerHitNewKey.
        /// </summary>
        public string currentKey;
        /// <summary>
        /// World units per one-tile step, assigned by the controller's LoadQuestion from its
        /// stepDistance.
        /// </summary>
        public float movementDistance;

        private iTween.EaseType easeType = iTween.EaseType.linear;
        /// <summary>
        /// True from the start of a move until CompleteHandler runs. It is cleared at once when the
        /// side is blocked, and stays true after the goal is reached because no tween is started
        /// then.
        /// </summary>
        public bool isMoving;
        private bool boundaryTile;
        private Vector3 destination;
        /// <summary>
        /// Column count of the floor; tile indexes run from 0 to maxCol * maxCol - 1.
        /// </summary>
        private int maxCol;
        private int goalTile;
        private int previousTile;

        /// <summary>
        /// Scans every letter of the tile's string. 'b' or 'g' calls Reset on every button in
        /// allCursor, and each 'u' or 'd' asks the controller to change floor, so the letter passed
        /// on decides between up and down.
        /// </summary>
        public void PlayerHitNewKey()
        {
            var keys = currentKey.ToCharArray();
            for (var i = 0; i < keys.Length; i++)
            {
                if (keys[i] == 'b' || keys[i] == 'g')
                {
                    for (var j = 0; j < allCursor.Length; j++)
                    {
                        allCursor[j].Reset();
                    }
                }

                if (keys[i] == 'u' || keys[i] == 'd')
                {
                    mainController.PlayerHitStair(keys[i]);
                }
            }
        }

        /// <summary>
        /// i selects the arrow: 0 up, 1 right, 2 down, 3 left. Each branch queries the matching
        /// blockDirection index of the tile: 1 top, 3 right, 2 bottom, 0 left.
        /// </summary>
        public void LongPressMove(int i)
        {
            // isMoving is set right away, so a second press that arrives before the slide finishes
            // is refused.
            if (isMoving || mainController.animating) return;
            isMoving = true;

            boundaryTile = false;
            // using previous tile to fallback current tile if the player is go to invalid tile
            previousTile = currentTile;

            // i = 0 || up arrow || row = -1
            if (i == 0)
            {
                destination = new Vector3(0f, movementDistance, 0f);

                if (mainController.CheckingBlock(1, currentTile))
                {
                    isMoving = false;
                }
                else
                {
                    // Indexes below maxCol form the top row. An upward step from them keeps the
                    // index and sets boundaryTile; any other tile moves up by subtracting maxCol.
                    if (currentTile < maxCol)
                    {
                        currentTile = previousTile;
                        boundaryTile = true;
                    }
                    else
                    {
                        // if the player reach boundary, we fallback to the current tile
                        currentTile = currentTile - maxCol;
                    }

                    // The goal is tested on the new index before any slide starts. On a hit the
                    // controller plays the clear sequence, and this returns with isMoving still
                    // true, so no later press is accepted.
                    if (ReachGoalCheck())
                    {
                        return;
                    }

                    mainController.Busy();
                    Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MEIROBUTTON, false);
                    playerAnim.Play("back_anim");
                    // iTween calls CompleteHandler by name on this object when the slide ends, so
                    // renaming that method quietly breaks the end of every move.
                    iTween.MoveBy(gameObject, iTween.Hash("amount", destination,
                        "time", PlayerSpeed, "oncomplete", "CompleteHandler", "easetype", easeType));
                }
            }

            // i = 1 || right arrow || col = 1
            if (i == 1)
            {
                destination = new Vector3(movementDistance, 0f, 0f);

                if (mainController.CheckingBlock(3, currentTile))
                {
                    isMoving = false;
                }
                else
                {
                    // Rightmost column indexes are j * maxCol + maxCol - 1. With maxCol 3 these
                    // are 2, 5 and 8, where a right step keeps the index; on other tiles it adds
                    // one.
                    for (var j = 0; j < maxCol; j++)
                    {
                        if (!(currentTile == j * maxCol + (maxCol - 1))) continue;
                        currentTile = previousTile;
                        boundaryTile = true;
                        break;
                    }


                    if (!boundaryTile)
                    {
                        currentTile = currentTile + 1;
                    }

                    if (ReachGoalCheck())
                    {
                        return;
                    }

                    mainController.Busy();
                    Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MEIROBUTTON, false);
                    playerAnim.Play("right_anim");
                    iTween.MoveBy(gameObject, iTween.Hash("amount", destination,
                        "time", PlayerSpeed, "oncomplete", "CompleteHandler", "easetype", easeType));
                }
            }

            // i = 2 || down arrow || row = 1
            if (i == 2)
            {
                destination = new Vector3(0f, -movementDistance, 0f);

                if (mainController.CheckingBlock(2, currentTile))
                {
                    isMoving = false;
                }
                else
                {
                    // A step down adds maxCol, e.g. tile 5 becomes 9 on a 4-column floor. Indexes
                    // above maxCol * (maxCol - 1) are treated as the bottom edge and keep their
                    // value.
                    if (currentTile > maxCol * (maxCol - 1))
                    {
                        currentTile = previousTile;
                        boundaryTile = true;
                    }

                    else
                    {
                        // if the player reach boundary, we fallback to the current tile
                        currentTile = currentTile + maxCol;
                    }

                    if (ReachGoalCheck())
                    {
                        return;
                    }

                    mainController.Busy();
                    Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MEIROBUTTON, false);
                    playerAnim.Play("front_anim");
                    iTween.MoveBy(gameObject, iTween.Hash("amount", destination,
                        "time", PlayerSpeed, "oncomplete", "CompleteHandler", "easetype", easeType));
                }
            }

            // i = 3 || left arrow || col = -1
            if (i == 3)
            {
                destination = new Vector3(-movementDistance, 0f, 0f);

                if (mainController.CheckingBlock(0, currentTile))
                {
                    isMoving = false;
                }
                else
                {
                    // Leftmost column indexes are multiples of maxCol, e.g. 0, 3 and 6 for maxCol
                    // 3, where a left step keeps the index; on other tiles it subtracts one.
                    for (var j = 0; j < maxCol; j++)
                    {
                        if (!(currentTile == j * maxCol)) continue;
                        currentTile = previousTile;
                        boundaryTile = true;
                        break;
                    }

                    if (!boundaryTile)
                    {
                        currentTile = currentTile - 1;
                    }

                    if (ReachGoalCheck())
                    {
                        return;
                    }

                    mainController.Busy();
                    Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MEIROBUTTON, false);
                    playerAnim.Play("left_anim");
                    iTween.MoveBy(gameObject, iTween.Hash("amount", destination,
                        "time", PlayerSpeed, "oncomplete", "CompleteHandler", "easetype", easeType));
                }
            }
        }

        /// <summary>
        /// Both the tile index and the controller's current floor must match, because the same
        /// index exists on every floor.
        /// </summary>
        private bool ReachGoalCheck()
        {
            if (currentTile == goalTile && mainController.currentFloorIndex == mainController.floorOfGoal)
            {
                mainController.NextChangedQuestion();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs at the end of each slide. The stair check comes before isMoving is cleared. If it
        /// starts a floor change, the controller's animating flag keeps input blocked until that
        /// animation finishes.
        /// </summary>
        private void CompleteHandler()
        {
            mainController.CheckStairCaseKey();

            isMoving = false;
            mainController.Free();
        }

        /// <summary>
        /// The controller calls this after building each floor. maxCol therefore ends up as the
        /// last built floor's column count, and the tile numbers are whatever the controller last
        /// recorded.
        /// </summary>
        public void TrackingTile(int goal, int player, int col)
        {
            currentTile = player;
            maxCol = col;
            goalTile = goal;
        }
    }
}

/*
 * Builds a square arrow maze from a question and gives control to the player object. LoadQuestion
 * reads two per-tile string lists and picks the 3x3 to 6x6 tile set from their length. It places
 * the player and goal on the tiles marked 'b' and 'g', records which tiles carry a direction, and
 * gives every tile its arrow and barrier strings, adding barriers around the outer edge. After
 * loading, CheckingBlock asks a tile whether a direction is blocked, CheckKey applies a tile's
 * direction to the player, and NextChangedQuestion plays the goal hop and submits a correct
 * answer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.ArrowBarrierMaze {
    public class ArrowBarrierMazeController : IGameController
    {
        [SerializeField] GameObject[] allMaze;
        [SerializeField] ArrowBarrierMazeTileController[] maze3x3;
        [SerializeField] ArrowBarrierMazeTileController[] maze4x4;
        [SerializeField] ArrowBarrierMazeTileController[] maze5x5;
        [SerializeField] ArrowBarrierMazeTileController[] maze6x6;
        [SerializeField] GameObject goal;
        [SerializeField] ArrowBarrierMazePlayer player;
        [SerializeField] LongPressButton[] allCursors;

        /// <summary>
        /// Holds one step length per grid size, indexed by activeMaze. Each value times its column
        /// count is about 6.67 (2.22 * 3, 1.67 * 4, 1.335 * 5, 1.11 * 6), so every grid spans
        /// roughly the same width.
        /// </summary>
        float[] stepDistance = { 2.22f, 1.67f, 1.335f, 1.11f };

        int maxColSize;
        /// <summary>
        /// Ranges from 0 to 3 for the 3x3 to 6x6 grids; it selects the tile array in every dispatch
        /// switch and the entry in stepDistance and allMaze.
        /// </summary>
        int activeMaze;
        int goalTileNum;
        int playerTileNum;

        /// <summary>
        /// Per-tile direction strings, and flags for whether each tile holds any character other
        /// than '.', both indexed by tile number.
        /// </summary>
        string[] dirArray;
        bool[] keyArray;
        bool checkKey;
        GridLayoutGroup targetGridLayout;

        /// <summary>
        /// On a tile that has a direction, copies the tile's whole string into the player's current
        /// key and into the last recorded turn, so player.turns must not be empty.
        /// </summary>
        public void CheckKey() {
            if (keyArray[player.currentTile] == true) {
                player.currentKey = player.turns[player.turns.Count - 1].currentKey = dirArray[player.currentTile];
                player.PlayerHitNewKey(false);
            }
        }

        public override void LoadQuestion(Dictionary<string, object> question) {
            // The cursors and the player's turns are reset before the base load and before any new
            // maze data is read.
            for (int i = 0; i < allCursors.Length; i++) {
                allCursors[i].Reset();
            }
            player.ResetTurns(player.gameObject);
            base.LoadQuestion(question);
            // The question's maze entry holds two lists of equal length: index 0 holds the
            // direction strings and index 1 the barrier strings.
            var mazes = (IList)question["maze"];
            var mazeDir = (IList)mazes[0];
            var mazeBarriers = (IList)mazes[1];
            DestroyPreviousObjects();
            int numMaze = mazeDir.Count;
            // The tile count decides the grid: 9, 16, 25 or 36 tiles give 3 to 6 columns; any
            // other count leaves the previous question's grid settings in place.
            switch (numMaze) {
                case 9:
                    maxColSize = 3;
                    activeMaze = 0;
                    break;
                case 16:
                    maxColSize = 4;
                    activeMaze = 1;
                    break;
                case 25:
                    maxColSize = 5;
                    activeMaze = 2;
                    break;
                case 36:
                    maxColSize = 6;
                    activeMaze = 3;
                    break;
                default:
                    break;
            }
            player.isMoving = false;
            player.movementDistance = stepDistance[activeMaze];
            player.playersHeadDir[0].SetActive(true);
            player.playersHeadDir[1].SetActive(false);
            allMaze[activeMaze].SetActive(true);
            // The layout is read before the tile loop because placing the player and goal sizes
            // them to its cell size.
            targetGridLayout = allMaze[activeMaze].GetComponent<GridLayoutGroup>();
            keyArray = new bool[numMaze];
            dirArray = new string[numMaze];
            for(int i = 0; i < numMaze; i++) {
                keyArray[i] = false;
            }
            for (int i = 0; i < numMaze; i++) {
                string direction = (string)mazeDir[i];
                dirArray[i] = direction;
                char[] tmp = direction.ToCharArray();
                for (int j = 0; j < tmp.Length; j++) {
                    // Any character other than '.' marks the tile as a key tile. A 'b' also places
                    // the player there and a 'g' places the goal, both of which
                    // DestroyPreviousObjects had hidden.
                    if (tmp[j]!= '.') {
                        if (tmp[j] == 'b') {
                            setPlayerTranform(i);
                        }
                        if (tmp[j] == 'g') {
                            setGoalTranform(i);
                        }
                        keyArray[i] = true;
                    }
                }
                SendDirectiontoTile(direction, i);
            }
            string[] barrier = new string[numMaze];
            for (int i = 0; i < numMaze; i++) {
                barrier[i] = (string)mazeBarriers[i];
            }
            GiveEdgeBarriertoTile(barrier, numMaze);
            // Called after the loop so the player receives the final goal and start tiles.
            player.TrackingTile(goalTileNum, playerTileNum, maxColSize);
            checkKey = true;
        }

        /// <summary>
        /// Hides the player, the goal and all four grids; only the grid for the new size is shown
        /// again.
        /// </summary>
        void DestroyPreviousObjects() {
            player.gameObject.SetActive(false);
            player.currentKey = null;
            goal.SetActive(false);
            for (int i = 0; i < 4; i++) {
                allMaze[i].SetActive(false);
            }
        }

        /// <summary>
        /// Appends an edge marker to each border tile of the row-major grid: 'i' to the first row,
        /// 'j' to the first column, 'l' to the last column and 'k' to the last row. On a 3x3 grid,
        /// tiles 0, 1 and 2 get 'i'; 0, 3 and 6 get 'j'; 2, 5 and 8 get 'l'; and 8, 7 and 6 get
        /// 'k', so corner 0 ends with both 'i' and 'j'. The passed array is changed in place.
        /// </summary>
        void GiveEdgeBarriertoTile(string[] barrierarray, int numMaze) {
            for (int i = 0; i < maxColSize; i++) {
                barrierarray[i] = barrierarray[i] + "i";
                barrierarray[i * maxColSize] = barrierarray[i * maxColSize] + "j";
                barrierarray[i * maxColSize + maxColSize - 1] = barrierarray[i * maxColSize + maxColSize - 1] + "l";
                barrierarray[maxColSize * maxColSize - (i + 1)] = barrierarray[maxColSize * maxColSize - (i + 1)] + "k";
            }
            for(int i = 0; i < numMaze; i++) {
                SendBarriertoTile(barrierarray[i], i);
            }
        }

        void SendBarriertoTile(string direction, int tileNum) {
            switch (activeMaze) {
                case 0:
                    maze3x3[tileNum].SetBarDirection(direction);
                    break;
                case 1:
                    maze4x4[tileNum].SetBarDirection(direction);
                    break;
                case 2:
                    maze5x5[tileNum].SetBarDirection(direction);
                    break;
                case 3:
                    maze6x6[tileNum].SetBarDirection(direction);
                    break;
                default:
                    break;
            }
        }

        void SendDirectiontoTile(string direction, int tileNum) {
            switch (activeMaze) {
                case 0:
                    maze3x3[tileNum].SetArrowDirection(direction);
                    break;
                case 1:
                    maze4x4[tileNum].SetArrowDirection(direction);
                    break;
                case 2:
                    maze5x5[tileNum].SetArrowDirection(direction);
                    break;
                case 3:
                    maze6x6[tileNum].SetArrowDirection(direction);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sizes the goal to one grid cell and moves it to the tile's world position before showing
        /// it.
        /// </summary>
        void setGoalTranform(int tileNum) {
            goal.GetComponent<RectTransform>().sizeDelta = new Vector2(targetGridLayout.cellSize.x, targetGridLayout.cellSize.y);
            goalTileNum = tileNum;
            switch (activeMaze) {
                case 0:
                    goal.transform.position = maze3x3[tileNum].transform.position;
                    break;
                case 1:
                    goal.transform.position = maze4x4[tileNum].transform.position;
                    break;
                case 2:
                    goal.transform.position = maze5x5[tileNum].transform.position;
                    break;
                case 3:
                    goal.transform.position = maze6x6[tileNum].transform.position;
                    break;
                default:
                    break;
            }
            goal.SetActive(true);
        }

        /// <summary>
        /// Sizes the player to one grid cell, puts it on the start tile and shows it.
        /// </summary>
        void setPlayerTranform(int tileNum) {
            playerTileNum = tileNum;
            player.GetComponent<RectTransform>().sizeDelta = new Vector2(targetGridLayout.cellSize.x, targetGridLayout.cellSize.y);
            switch (activeMaze) {
                case 0:
                    player.transform.position = maze3x3[tileNum].transform.position;
                    break;
                case 1:
                    player.transform.position = maze4x4[tileNum].transform.position;
                    break;
                case 2:
                    player.transform.position = maze5x5[tileNum].transform.position;
                    break;
                case 3:
                    player.transform.position = maze6x6[tileNum].transform.position;
                    break;
                default:
                    break;
            }
            player.gameObject.SetActive(true);
        }

        /// <summary>
        /// Starts the goal hop and the submission together, so the answer is submitted while the
        /// hop plays.
        /// </summary>
        public void NextChangedQuestion() {
            StartCoroutine(GoalAnimation(player.gameObject));
            StartCoroutine(SubmitAns(true));
        }

        IEnumerator SubmitAns(bool isAnsCorrect) {
            OnClickAnswer();
			yield return SubmitAnswer(isAnsCorrect, null);
        }

        /// <summary>
        /// Plays two hops of 0.3 units up and back, each leg taking 0.2 seconds, about 0.8 seconds
        /// in all.
        /// </summary>
        IEnumerator GoalAnimation(GameObject go) {
            for(int i =0;i<2;i++) {
                iTween.MoveBy(go, iTween.Hash("y", 0.3f, "time", 0.2f, "easetype", iTween.EaseType.easeOutCubic));
                yield return new WaitForSeconds(0.2f);
                iTween.MoveBy(go, iTween.Hash("y", -0.3f, "time", 0.2f, "easetype", iTween.EaseType.easeInCubic));
                yield return new WaitForSeconds(0.2f);               
                yield return new WaitForFixedUpdate();
            }
        }

        /// <summary>
        /// Asks the tile in the active grid whether direction dir is blocked; returns false if
        /// activeMaze matches no grid.
        /// </summary>
        public bool CheckingBlock(int dir, int tile) {
            switch (activeMaze) {
                case 0:
                    return maze3x3[tile].ArrowBlock(dir);
                case 1:
                    return maze4x4[tile].ArrowBlock(dir);
                case 2:
                    return maze5x5[tile].ArrowBlock(dir);
                case 3:
                    return maze6x6[tile].ArrowBlock(dir);
                default:
                    break;
            }
            return false;
        }

    }
}

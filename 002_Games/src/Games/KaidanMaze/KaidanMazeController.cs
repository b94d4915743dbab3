using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.KaidanMaze
{
    /// <summary>
    /// Builds every floor of a stair maze from question data and keeps per-floor tile, stair and
    /// wall state. Tile indices run row-major, so on an N×N floor tile t sits at row t / N and
    /// column t % N.
    /// </summary>
    public class KaidanMazeController : IGameController
    {
        // Object
        [SerializeField] private GameObject goal;
        [SerializeField] private KaidanMazePlayer player;
        [SerializeField] private Transform allMazeParentObject;
        [SerializeField] private GameObject[] allMaze;
        [SerializeField] private GameObject map;

        [SerializeField] private Animator kaidanAnimator;

        // Data Manipulation
        public int maxColSize;
        public int currentFloorIndex;
        public int floorOfGoal;
        public bool animating;

        /// <summary>
        /// Tile index of the goal on floorOfGoal. It is set only when some tile string contains
        /// 'g'.
        /// </summary>
        private int goalTileNum;

        private GameObject goalInstantiation;
        private GameObject goalOpen;
        private float stepDistance;
        private GameObject[] allFloors;
        /// <summary>
        /// One IList per floor, each holding one string per tile that carries the markers for that
        /// tile.
        /// </summary>
        private IList[] numFloors; //number of floor
        private int floorNumCount; // this shows how many maze at the same time
        private int activeMaze;
        private float sizeOfPlayer;
        private float sizeOfGoal;
        private float mapPositionX;
        private int playerTileNum;

        // important //
        private string[,] stairArray;
        private bool[,] stairCaseKeyArray;
        private GameObject[,] currentMazeAllTiles;

        #region Initial Functions

        /// <summary>
        /// Runs after every finished move. When the tile the player landed on was marked as a stair
        /// during loading, its string is handed over so the player can react to 'u' or 'd'.
        /// </summary>
        public void CheckStairCaseKey()
        {
            if (stairCaseKeyArray[currentFloorIndex, player.currentTile] == true)
            {
                player.currentKey = stairArray[currentFloorIndex, player.currentTile];
                player.PlayerHitNewKey();
            }
        }

        /// <summary>
        /// Tears down the previous maze, then builds all floors before it shows the start floor and
        /// sets the player's step length. SetUpMap runs last because mapPositionX comes from the
        /// last floor that was built.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            // This has to run before floorNumCount and allFloors are replaced, because it destroys
            // the floors of the previous question using the old count.
            DestroyPreviousObjects();

            base.SetBackgroundColor(new Color32(46, 61, 75, 255));


            var maze = (IList)question["maze"];
            numFloors = new IList[maze.Count];
            allFloors = new GameObject[maze.Count];


            floorNumCount = maze.Count;
            var maxTileCount = 0;

            for (var i = 0; i < floorNumCount; i++)
            {
                // the element of maze is the floor data // and the leght of data is the total num of tile to build maze map // 4-block, 9-block, 16-block, 25-block, 36-block

                numFloors[i] = (IList)maze[i];
                // The arrays are created after this loop, and the floor with the most tiles sets
                // their second dimension.
                maxTileCount = Mathf.Max(maxTileCount, numFloors[i].Count);
            }

            currentMazeAllTiles = new GameObject[allFloors.Length, maxTileCount];
            stairArray = new string[allFloors.Length, maxTileCount];
            stairCaseKeyArray = new bool[allFloors.Length, maxTileCount];

            for (var i = 0; i < floorNumCount; i++)
            {
                // Each call overwrites maxColSize, stepDistance and the other size fields. After
                // the loop they hold the values for the last floor.
                InstantiateMazeFloor(i, numFloors[i].Count);
            }

            // currentFloorIndex was set to the floor holding the 'p' or 's' tile while the floors
            // were being built.
            allFloors[currentFloorIndex].SetActive(true);
            player.isMoving = false;
            player.movementDistance = stepDistance;

            SetUpMap();
        }

        IEnumerator Screenshot()
        {
            yield return new WaitForSeconds(.4f);
            player.gameObject.SetActive(false);

            PlayerHitStair('u');
        }

        /// <summary>
        /// Shows one map entry per floor and moves each to mapPositionX. Child 0 and child 2 mark
        /// the current floor and child 1 marks every other floor; ChangeStairMap keeps this same
        /// pattern.
        /// </summary>
        private void SetUpMap()
        {
            for (var i = 0; i < floorNumCount; i++)
            {
                map.transform.GetChild(i).gameObject.SetActive(true);
                map.transform.GetChild(i).localPosition =
                    new Vector3(mapPositionX, map.transform.GetChild(i).localPosition.y,
                        map.transform.GetChild(i).localPosition.z);
                if (i == currentFloorIndex)
                {
                    map.transform.GetChild(i).GetChild(0).gameObject.SetActive(true);
                    map.transform.GetChild(i).GetChild(2).gameObject.SetActive(true);
                }
                else
                {
                    map.transform.GetChild(i).GetChild(1).gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Sets the layout values for a square floor of 4, 9, 16, 25 or 36 tiles. For example, 16
        /// tiles gives maxColSize 4 and uses prefab allMaze[2]. Any other count leaves the values
        /// from the floor before.
        /// </summary>
        private void InstantiateMazeFloor(int floorIndex, int _tileMazeCount)
        {
            // check the maze size
            switch (_tileMazeCount)
            {
                case 4:
                {
                    // here I change the size of player, and instantiate the maze
                    maxColSize = 2;
                    activeMaze = 0;
                    sizeOfPlayer = 2.2f;
                    sizeOfGoal = 3.5f;
                    mapPositionX = 350;
                    stepDistance = 2.2f;
                }
                    break;
                case 9:
                {
                    maxColSize = 3;
                    activeMaze = 1;
                    sizeOfPlayer = 2f;
                    sizeOfGoal = 2f;
                    mapPositionX = 410;
                    stepDistance = 1.9f;
                }
                    break;
                case 16:
                {
                    maxColSize = 4;
                    activeMaze = 2;
                    sizeOfPlayer = 2f;
                    sizeOfGoal = 1.5f;
                    mapPositionX = 490;
                    stepDistance = 1.75f;
                }
                    break;
                case 25:
                {
                    maxColSize = 5;
                    activeMaze = 3;
                    sizeOfPlayer = 1.5f;
                    sizeOfGoal = 1.5f;
                    mapPositionX = 490;
                    stepDistance = 1.4f;
                }
                    break;
                case 36:
                {
                    maxColSize = 6;
                    activeMaze = 4;
                    sizeOfPlayer = 1.2f;
                    sizeOfGoal = 1.5f;
                    mapPositionX = 490;
                    stepDistance = 1.17f;
                }
                    break;
            }

            allFloors[floorIndex] = Instantiate(allMaze[activeMaze]);
            allFloors[floorIndex].transform.SetParent(allMazeParentObject);
            // The local position and scale are copied from the prefab because SetParent keeps the
            // world transform by default.
            allFloors[floorIndex].transform.localPosition = allMaze[activeMaze].transform.localPosition;
            allFloors[floorIndex].transform.localScale = allMaze[activeMaze].transform.localScale;

            // The list starts with each tile's own string, so the later edge markers are appended
            // after the original markers.
            var barrierForTiles = new string[_tileMazeCount];

            for (var i = 0; i < _tileMazeCount; i++)
            {
                barrierForTiles[i] = (string)numFloors[floorIndex][i];
            }

            for (var i = 0; i < _tileMazeCount; i++)
            {
                // initialize
                stairCaseKeyArray[floorIndex, i] = false;
            }


            // initialize the array of tiles by break down the maze structure
            GetAllTilesRef(floorIndex);

            for (var i = 0; i < _tileMazeCount; i++)
            {
                var dirsInTile = (string)numFloors[floorIndex][i];
                stairArray[floorIndex, i] = dirsInTile;
                var characterArr = dirsInTile.ToCharArray();
                for (var j = 0; j < characterArr.Length; j++)
                {
                    if (characterArr[j] != '.')
                    {
                        if (characterArr[j] == 'p' || characterArr[j] == 's')
                        {
                            // this is player
                            //if this is player, save the index of setting up player for refer by others
                            //and set up other of it
                            currentFloorIndex = floorIndex;
                            SetPlayerTranform(floorIndex, i, sizeOfPlayer);
                        }
                        else if (characterArr[j] == 'g')
                        {
                            // this is goal
                            floorOfGoal = floorIndex;
                            SetGoalTranform(floorIndex, i, sizeOfGoal);
                        }

                        if (characterArr[j] == 'u' || characterArr[j] == 'd')
                        {
                            // this is stair
                            // you can move up or down to another floor using stair
                            stairCaseKeyArray[floorIndex, i] = true;
                        }

                        // hint: our RL rule is left = index+1 //right = index-1
                        if (characterArr[j] == '|')
                        {
                            // this is vertical barrier
                            barrierForTiles[i] += 'l';
                            // A '|' on tile i puts a wall on its right side and a matching left
                            // wall on tile i+1. If the data puts '|' on the last tile, i+1 runs
                            // off the array.
                            barrierForTiles[i + 1] += 'j';
                        }

                        if (characterArr[j] == '_')
                        {
                            // this is horizontal barrier
                            barrierForTiles[i] += 'k';
                            // A '_' blocks the way down from tile i and the way up from tile
                            // i+maxColSize. For example, on a 3×3 floor, tile 4 links to tile 7. A
                            // '_' in the bottom row would index past the end of the array.
                            barrierForTiles[i + maxColSize] += 'i';
                        }
                    }
                }
            }

            // this is important after looping each tile, it's necessary to give barrier to tiles
            GiveEdgeBarriertoTile(floorIndex, barrierForTiles, _tileMazeCount);
            // This runs once per floor, so if a later floor has no 'p' or 'g' it passes the stored
            // tile numbers again, together with that floor's column count.
            player.TrackingTile(goalTileNum, playerTileNum, maxColSize);
        }

        private void SetPlayerTranform(int _floorIndex, int _tileNum, float _sizeOfPlayer)
        {
            playerTileNum = _tileNum;
            var pTransform = player.transform;
            pTransform.localScale = new Vector3(_sizeOfPlayer, _sizeOfPlayer, _sizeOfPlayer);
            // The player is placed using world position, so the tile objects must already hold
            // their final placement under the instantiated floor.
            pTransform.position = currentMazeAllTiles[_floorIndex,_tileNum].transform.position;
            player.gameObject.SetActive(true);
        }

        private void SetGoalTranform(int _floorIndex, int _tileNum, float _sizeOfGoal)
        {
            // The goal becomes a child of the goal's floor, so it is shown and hidden together
            // with that floor. Child 1 of the goal prefab is the open state that is shown on
            // clear.
            goalInstantiation = Instantiate(goal, currentMazeAllTiles[_floorIndex, _tileNum].transform.position, Quaternion.identity);
            goalInstantiation.transform.SetParent(allFloors[floorOfGoal].transform);
            goalInstantiation.transform.localScale = new Vector3(_sizeOfGoal, _sizeOfGoal, _sizeOfGoal);
            goalTileNum = _tileNum;
            goalOpen = goalInstantiation.transform.GetChild(1).gameObject;
            goalInstantiation.transform.position = currentMazeAllTiles[_floorIndex, _tileNum].transform.position;
            goalInstantiation.SetActive(true);
        }
        #endregion

        #region Stair and Map Change

        /// <summary>
        /// Blocks input, through animating and Busy, until the floor swap and the wait after it
        /// have finished. LongPressMove ignores input while animating is true.
        /// </summary>
        public void PlayerHitStair(char dir)
        {
            animating = true;

            Busy();
            kaidanAnimator.Play("UpDownAnim");
            StartCoroutine(WaitAnimToChangeStair(dir));
        }

        /// <summary>
        /// The 0.3 s wait lets the animation cover the view before the floors are swapped.
        /// ChangeStairMap(0) must run before the index changes so it turns off the old floor's
        /// marker, and ChangeStairMap(1) runs after to light the new one. No bound check is made,
        /// so a 'u' on the top floor or a 'd' on floor 0 goes out of range.
        /// </summary>
        IEnumerator WaitAnimToChangeStair(char dir)
        {
            if (dir == 'u')
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_KAIDAN_UP, false);
                yield return new WaitForSeconds(0.3f);
                ChangeStairMap(0);

                allFloors[currentFloorIndex].SetActive(false);
                currentFloorIndex++;
                allFloors[currentFloorIndex].SetActive(true);
                ChangeStairMap(1);
            }
            else
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_KAIDAN_DOWN, false);
                yield return new WaitForSeconds(0.3f);
                ChangeStairMap(0);

                allFloors[currentFloorIndex].SetActive(false);
                currentFloorIndex--;
                allFloors[currentFloorIndex].SetActive(true);
                ChangeStairMap(1);
            }

            yield return new WaitForSeconds(0.5f);
            Free();
            animating = false;
        }

        /// <summary>
        /// 0 marks the floor at currentFloorIndex as not current and 1 marks it as current. It uses
        /// the same child layout as SetUpMap.
        /// </summary>
        private void ChangeStairMap(int index)
        {
            if (index == 0)
            {
                map.transform.GetChild(currentFloorIndex).GetChild(0).gameObject.SetActive(false);
                map.transform.GetChild(currentFloorIndex).GetChild(1).gameObject.SetActive(true);
                map.transform.GetChild(currentFloorIndex).GetChild(2).gameObject.SetActive(false);
            }
            else
            {
                map.transform.GetChild(currentFloorIndex).GetChild(0).gameObject.SetActive(true);
                map.transform.GetChild(currentFloorIndex).GetChild(1).gameObject.SetActive(false);
                map.transform.GetChild(currentFloorIndex).GetChild(2).gameObject.SetActive(true);
            }
        }
        #endregion

        #region All Tiles & Barrier
        /// <summary>
        /// Get All Tile Object to static in each floor
        /// </summary>
        /// <param name="_floorIndex">Floor Index</param>
        private void GetAllTilesRef(int _floorIndex)
        {
            var counter = 0;
            foreach (Transform t in allFloors[_floorIndex].transform.GetChild(0))
            {
                currentMazeAllTiles[_floorIndex, counter] = t.gameObject;
                counter++;
            }
        }

        /// <summary>
        /// This Method should  be called after Maze Layout has read from JSON or something
        ///
        /// Every single tile can send instruction to other tile around to add barrier
        /// so, tile'd direction should pass another tile who want to get information about their neighbors
        /// </summary>
        /// <param name="_floorIndex">Maze floor</param>
        /// <param name="_barrierArray">barriers edge coming from break down the Maze layout</param>
        /// <param name="_tileCountOfMaze">count of tile in a maze</param>
        private void GiveEdgeBarriertoTile(int _floorIndex, string[] _barrierArray, int _tileCountOfMaze)
        {
            for (var i = 0; i < maxColSize; i++)
            {
                // top
                _barrierArray[i] = _barrierArray[i] + "i";
                // left
                _barrierArray[i * maxColSize] = _barrierArray[i * maxColSize] + "j";
                // right
                _barrierArray[(i * maxColSize) + (maxColSize - 1)] = _barrierArray[(i * maxColSize) + (maxColSize - 1)] + "l";
                // bottom
                _barrierArray[(maxColSize * maxColSize) - (i + 1)] = _barrierArray[(maxColSize * maxColSize) - (i + 1)] + "k";
            }

            // Every tile must receive its block flags before any walls are drawn, because wall
            // selection reads the neighbours' flags through CheckingBlockWithFloorIndex.
            for (var i = 0; i < _tileCountOfMaze; i++)
            {
                SendBarriertoTile(_floorIndex, _barrierArray[i], i);
            }

            for (var i = 0; i < _tileCountOfMaze; i++)
            {
                // to set up correct wall by reading what the direction come from edge
                SetUpCorrectWallForTiles(_floorIndex, _barrierArray[i], i);
            }
        }

        /// <summary>
        /// Using GetComponet to access other script, so finally we can send instruction to tile prefab.
        /// - "Instruction" is what wall the tile should set acc where it is in a maze.
        ///
        /// Wait, why you utilize GetComponet instead of make method external in KaidanMazeTileController in their prefab?
        /// - truth is, I was tried, but messy. so I fallback to refer the script on prefabs through GetComponet.
        /// - Plus, "NO MATTER WHAT THIS WAY IS EASY TO READ" so someone want to extend, that's one of the reason
        /// </summary>
        /// <param name="_floorIndex">Floor Index to locate correctly maze floor</param>
        /// <param name="_direction">Gine String to work until achieving the goal of this method</param>
        /// <param name="_tileNum">the index of tile in this maze</param>
        private void SetUpCorrectWallForTiles(int _floorIndex, string _direction, int _tileNum)
        {
            currentMazeAllTiles[_floorIndex, _tileNum]
                .GetComponent<KaidanMazeTileController>()
                .GenerateCorrectWallForTiles(_direction, _tileNum, _floorIndex);
        }

        /// <summary>
        /// Using GetComponet to access other script, so finally we can send instruction to tile prefab.
        /// - "Instruction" is what wall the tile should set acc where it is in a maze.
        ///
        /// Wait, why you utilize GetComponet instead of make method external in KaidanMazeTileController in their prefab?
        /// - truth is, I was tried, but messy. so I fallback to refer the script on prefabs through GetComponet.
        /// - Plus, "NO MATTER WHAT THIS WAY IS EASY TO READ" so someone want to extend, that's one of the reason
        /// </summary>
        /// <param name="_floorIndex">Floor Index to locate correctly maze floor</param>
        /// <param name="_direction">Gine String to work until achieving the goal of this method</param>
        /// <param name="_tileNum">the index of tile in this maze</param>
        void SendBarriertoTile(int _floorIndex, string _direction, int _tileNum)
        {
            currentMazeAllTiles[_floorIndex, _tileNum]
                .GetComponent<KaidanMazeTileController>()
                .SetBarDirection(_direction, _tileNum, _floorIndex);
        }

        /// <summary>
        /// The dir index follows blockDirection: 0 is left, 1 is top, 2 is bottom and 3 is right.
        /// </summary>
        public bool CheckingBlockWithFloorIndex(int _dir, int _tile, int _floorIndex)
        {
            return currentMazeAllTiles[_floorIndex, _tile]
                .GetComponent<KaidanMazeTileController>()
                .ArrowBlock(_dir);
        }

        /// <summary>
        /// Give the information if the player pass the current tile
        ///
        /// hint: this current floor is crucial,
        /// because any method wants to known which tiles barriered with respect to their current floor index.
        /// </summary>
        /// <param name="_dir">Check the specific direction for current tile such as this direction is available?</param>
        /// <param name="_tile">tile index</param>
        /// <returns></returns>
        public bool CheckingBlock(int _dir, int _tile)
        {
            return currentMazeAllTiles[currentFloorIndex, _tile]
                .GetComponent<KaidanMazeTileController>()
                .ArrowBlock(_dir);
        }
        #endregion

        #region Destroy Previous Maze
        /// <summary>
        /// Uses floorNumCount from the previous question. On the first load it is 0, so nothing is
        /// destroyed.
        /// </summary>
        private void DestroyPreviousObjects()
        {
            player.gameObject.SetActive(false);
            for (var i = 0; i < floorNumCount; i++)
            {
                Destroy(allFloors[i]);
                for (var j = 0; j < map.transform.GetChild(i).childCount; j++)
                {
                    map.transform.GetChild(i).GetChild(j).gameObject.SetActive(false);
                }
            }
        }
        #endregion

        #region Win Goal

        /// <summary>
        /// Reaching the goal plays the clear feedback and submits a correct answer.
        /// </summary>
        public void NextChangedQuestion()
        {
            GoalAnimation();
            StartCoroutine(SubmitAns(true));
        }

        void GoalAnimation()
        {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_NAKIGOE_FUSEN, false);
            goalOpen.SetActive(true);
            player.playerAnim.Play("clear_anim");
        }

        IEnumerator SubmitAns(bool isAnsCorrect)
        {
            OnClickAnswer();
            yield return SubmitAnswer(isAnsCorrect, null);
        }
        #endregion
    }
}

/*
 * Builds a 3D water maze from the question's "stage" grid and switches its water level up and
 * down. LoadQuestion clears the previous maze, creates a "Maze" root with a hidden "Water" child
 * and resets the tracking lists. MakeMaze then parses the grid, places the player and instantiates
 * the prefabs, and CameraSetup frames the result from the size MakeMaze stored in masuCount.
 * MakeMaze records the parts that react to water in raftsToMove, barriersToMove, ladderSlopes,
 * bridgeWalls and crystals. ChangeWater, which the player calls on touching a crystal, flips
 * isUpwater and animates or toggles every recorded part, and WaitAndTurnOff hides the water after
 * it drains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System.Linq;
using Const;
using DG.Tweening;
using Facebook.Unity;

namespace Games.WaterMaze
{
    public class WaterMazeController : IGameController
    {
        [SerializeField]
        private GameObject ground;
        [SerializeField]
        private GameObject wall;
        [SerializeField]
        private GameObject water;
        [SerializeField]
        private GameObject stone;
        [SerializeField]
        private GameObject glass;
        [SerializeField]
        private GameObject goal;
        [SerializeField]
        private GameObject gem;
        [SerializeField]
        private GameObject barrier;
        [SerializeField]
        private GameObject[] rafts = null;
        [SerializeField]
        private GameObject[] bridges = null;
        [SerializeField]
        private GameObject ladder;
        [SerializeField]
        private WaterMazePlayer player;
        [SerializeField]
        private Camera gameCamera;
        [SerializeField]
        private Material crystalOff;
        [SerializeField]
        private Material crystalOn;

        /// <summary>
        /// Grid width, set by MakeMaze from the first dimension of the parsed stage; CameraSetup
        /// reads it, so it must run after MakeMaze.
        /// </summary>
        private int masuCount;
        /// <summary>
        /// Root of every object built for the current stage, so destroying it on the next load
        /// removes the whole maze at once.
        /// </summary>
        private Transform mazeParent;
        /// <summary>
        /// Holds the water tiles and glass as a child of mazeParent; it is active only while the
        /// water is up or still draining.
        /// </summary>
        private Transform waterParent;
        /// <summary>
        /// Current water state, set to false on each load; ChangeWater flips it before acting on
        /// it.
        /// </summary>
        private bool isUpwater;
        /// <summary>
        /// White at 40% alpha, used to fade broken-bridge rafts while the water is down.
        /// </summary>
        private Color transparent = new Color(1f, 1f, 1f, 0.4f);
        /// <summary>
        /// These lists are filled by MakeMaze and read by ChangeWater and WaitAndTurnOff.
        /// LoadQuestion rebuilds them empty on each load, so they refer only to parts of the
        /// current maze.
        /// </summary>
        private List<GameObject> raftsToMove;
        private List<Transform> barriersToMove;
        private List<GameObject> ladderSlopes;
        private List<GameObject> bridgeWalls;
        private List<MeshRenderer> crystals;

        /// <summary>
        /// The previous maze is destroyed before the base call. The player stays hidden while the
        /// new maze is built and placed, and is shown again only after the camera is set.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            if (mazeParent != null)
            {
                Destroy(mazeParent.gameObject);
            }

            base.LoadQuestion(question);

            player.gameObject.SetActive(false);
            isUpwater = false;

            GameObject maze = new GameObject("Maze");
            maze.transform.parent = this.transform;
            mazeParent = maze.transform;
            // This local hides the water prefab field only inside this method; MakeMaze still
            // instantiates the prefab field.
            GameObject water = new GameObject("Water");
            water.transform.parent = mazeParent;
            waterParent = water.transform;
            // Drained state: the water sits low and is flattened to a tenth of its height. These
            // are the same values ChangeWater tweens back to when lowering.
            waterParent.transform.localPosition = new Vector3(0f, -0.27f, 0f);
            waterParent.transform.localScale = new Vector3(1f, 0.1f, 1f);
            waterParent.gameObject.SetActive(false);

            // The lists must be new before MakeMaze runs, because MakeMaze adds to them.
            raftsToMove = new List<GameObject>();
            barriersToMove = new List<Transform>();
            ladderSlopes = new List<GameObject>();
            bridgeWalls = new List<GameObject>();
            crystals = new List<MeshRenderer>();

            MakeMaze();
            // Must follow MakeMaze, which sets masuCount.
            CameraSetup();

            player.gameObject.SetActive(true);
        }

        /// <summary>
        /// Picks a camera position and orthographic size for grid sizes 15, 13, 11 and 9, and gives
        /// any other size the smallest framing. It then centers and scales the ground under the
        /// grid.
        /// </summary>
        private void CameraSetup()
        {
            if (masuCount == 15)
            {
                gameCamera.transform.localPosition = new Vector3(7.6f, 21f, -16.9f);
                gameCamera.orthographicSize = 9f;
            }
            else if (masuCount == 13)
            {
                gameCamera.transform.localPosition = new Vector3(6.5f, 21f, -15.98f);
                gameCamera.orthographicSize = 8f;
            }
            else if (masuCount == 11)
            {
                gameCamera.transform.localPosition = new Vector3(5.2f, 21f, -15.21f);
                gameCamera.orthographicSize = 7f;
            }
            else if (masuCount == 9)
            {
                gameCamera.transform.localPosition = new Vector3(4f, 21f, -14.46f);
                gameCamera.orthographicSize = 6f;
            }
            else
            {
                gameCamera.transform.localPosition = new Vector3(3.2f, 21f, -13.64f);
                gameCamera.orthographicSize = 5f;
            }

            // Integer division is used here. For masuCount 9, x is 9/2 = 4 and z is 9/-2 + 0.11 =
            // -4 + 0.11 = -3.89, since C# truncates toward zero; the scale becomes 9 by 9.
            ground.transform.localPosition = new Vector3((float)(masuCount / 2), -0.8f, (masuCount / -2) + 0.11f);
            ground.transform.localScale = new Vector3(masuCount, 0.01f, masuCount);
        }

        //stageデータを取得し、迷路データ作成メソッドを呼び出すメソッド
        private void MakeMaze()
        {
            // Cell (i, j) sits at x = i and z = -j. z drops by one per cell and is reset to 0
            // after each pass of the inner loop, while x grows by one per outer step.
            float x = 0f;
            float z = 0f;

            // maze[i, j] holds the entry at position i of stage row j, so i walks along a row and
            // j walks down the rows.
            string[,] maze = JsonStageReader(nextQuestion["stage"] as List<object>);
            masuCount = maze.GetLength(0);

            // The start position follows the grid size; for a 9 by 9 grid the player goes to x
            // 6.5, z -8.
            player.transform.position = new Vector3(maze.GetLength(0) - 2.5f, -0.65f, -1 * maze.GetLength(1) + 1f);
            player.transform.localEulerAngles = Vector3.zero;

            for (int i = 0; i < maze.GetLength(0); i++)
            {
                for (int j = 0; j < maze.GetLength(1); j++)
                {
                    string cell = maze[i, j];

                    // Every cell that is not a solid block (X, XB, G, S) gets a water tile, plus
                    // barriers on any side that lies on the grid border. Cells in the last row
                    // also get glass on their outer edge.
                    if (cell != "X" && cell != "XB" && cell != "G" && cell != "S")
                    {
                        // Border barriers sit 0.49 from the cell center, on the side that faces
                        // out of the grid.
                        if (i == 0)
                        {
                            GameObject wallF = Instantiate(barrier, mazeParent);
                            wallF.transform.localPosition = new Vector3(x - 0.49f, 0f, z);
                        }
                        else if (i == maze.GetLength(0) - 1)
                        {
                            GameObject wallB = Instantiate(barrier, mazeParent);
                            wallB.transform.localPosition = new Vector3(x + 0.49f, 0f, z);
                        }
                        if (j == 0)
                        {
                            GameObject wallL = Instantiate(barrier, mazeParent);
                            wallL.transform.localPosition = new Vector3(x, 0f, z + 0.49f);
                            wallL.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
                        }

                        if (j == maze.GetLength(1) - 1)
                        {
                            GameObject wallR = Instantiate(barrier, mazeParent);
                            wallR.transform.localPosition = new Vector3(x, 0f, z - 0.49f);
                            wallR.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
                            
                            GameObject glassObj = Instantiate(glass, waterParent);
                            glassObj.transform.localPosition = new Vector3(x, 0f, z - 0.49f);
                        }

                        GameObject waterObj = Instantiate(water, waterParent);
                        waterObj.transform.localPosition = new Vector3(x, 0f, z);
                    }

                    // "0" and "1" are single-cell bridges, and "1" takes the raft prefab as a
                    // broken bridge. "2" and "3" extend toward a neighbouring "b" or "B" cell, and
                    // a "B" neighbour makes the bridge broken.
                    if (cell == "0" || cell == "1" || cell == "2" || cell == "3")
                    {
                        bool isBrokenBridge = false;
                        bool isWideRaft = false;
                        GameObject road;
                        if (cell == "0" || cell == "1")
                        {
                            isBrokenBridge = cell == "1";
                            // The prefab index depends on the previous cell in the same row: index
                            // 0 if it is X, index 3 otherwise.
                            if (i != 0 && maze[i - 1, j] == "X")
                            {
                                // rafts and bridges are indexed in parallel: rafts are used for
                                // broken bridges and bridges for whole ones.
                                road = Instantiate(isBrokenBridge ? rafts[0] : bridges[0], new Vector3(x, 0f, z), Quaternion.identity, mazeParent);
                                isWideRaft = true;
                            }
                            else
                            {
                                road = Instantiate(isBrokenBridge ? rafts[3] : bridges[3], new Vector3(x, 0f, z), Quaternion.identity, mazeParent);
                            }
                        }
                        else
                        {
                            // The index is 1 for "2" and 2 for "3" when the b/B neighbour is in
                            // the same row, and 4 or 5 when it is in the previous or next row. The
                            // piece is shifted toward that neighbour by 0.5 for "2" and 1 for "3";
                            // for example, a "3" at x 4 with b at i - 1 is placed at x 3.
                            if (i != 0 && (maze[i - 1, j] == "b" || maze[i - 1, j] == "B"))
                            {
                                isBrokenBridge = maze[i - 1, j] == "B";
                                isWideRaft = true;
                                road = Instantiate(isBrokenBridge ? rafts[(cell == "3" ? (isWideRaft ? 2 : 5) : (isWideRaft ? 1 : 4))] : bridges[(cell == "3" ? (isWideRaft ? 2 : 5) : (isWideRaft ? 1 : 4))], new Vector3(cell == "3" ? x - 1f : x - 0.5f, 0f, z), Quaternion.identity, mazeParent);
                            }
                            else if (i != maze.GetLength(0) - 1 && (maze[i + 1, j] == "b" || maze[i + 1, j] == "B"))
                            {
                                isBrokenBridge = maze[i + 1, j] == "B";
                                isWideRaft = true;
                                road = Instantiate(isBrokenBridge ? rafts[(cell == "3" ? (isWideRaft ? 2 : 5) : (isWideRaft ? 1 : 4))] : bridges[(cell == "3" ? (isWideRaft ? 2 : 5) : (isWideRaft ? 1 : 4))], new Vector3(cell == "3" ? x + 1f : x + 0.5f, 0f, z), Quaternion.identity, mazeParent);
                            }
                            else if (j != 0 && (maze[i, j - 1] == "b" || maze[i, j - 1] == "B"))
                            {
                                // The neighbour in the previous row lies at higher z, because z
                                // falls as j grows, so the offset is positive.
                                isBrokenBridge = maze[i, j - 1] == "B";
                                road = Instantiate(isBrokenBridge ? rafts[(cell == "3" ? (isWideRaft ? 2 : 5) : (isWideRaft ? 1 : 4))] : bridges[(cell == "3" ? (isWideRaft ? 2 : 5) : (isWideRaft ? 1 : 4))], new Vector3(x, 0f, cell == "3" ? z + 1f : z + 0.5f), Quaternion.identity, mazeParent);
                            }
                            else
                            {
                                // In the remaining case the b/B neighbour is taken to be in the
                                // next row, at lower z.
                                isBrokenBridge = maze[i, j + 1] == "B";
                                road = Instantiate(isBrokenBridge ? rafts[(cell == "3" ? (isWideRaft ? 2 : 5) : (isWideRaft ? 1 : 4))] : bridges[(cell == "3" ? (isWideRaft ? 2 : 5) : (isWideRaft ? 1 : 4))], new Vector3(x, 0f, cell == "3" ? z - 1f: z - 0.5f), Quaternion.identity, mazeParent);
                            }
                        }

                        // A broken bridge starts in the drained state: its wall child is hidden,
                        // its sprite is faded, and its raft child is recorded so ChangeWater can
                        // float it up.
                        if (isBrokenBridge)
                        {
                            GameObject wall = road.transform.GetChild(0).gameObject;
                            bridgeWalls.Add(wall);
                            wall.SetActive(false);
                            road.GetComponentInChildren<SpriteRenderer>().color = transparent;
                            raftsToMove.Add(road.transform.GetChild(1).gameObject);
                        }
                    }
                    else if (cell == "L")
                    {
                        // The ladder turns toward the first neighbouring X found, checking the
                        // previous position in the row, then the next one, then the previous row.
                        // If none of these is X it faces 270 degrees, and its first child gets its
                        // own rotation and a zero position.
                        GameObject ld = Instantiate(ladder, new Vector3(x, 0f, z), Quaternion.identity, mazeParent);
                        if (i != 0 && maze[i - 1, j] == "X")
                        {
                            ld.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                        }
                        else if (i != maze.GetLength(0) - 1 && maze[i + 1, j] == "X")
                        {
                            ld.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
                        }
                        else if (j != 0 && maze[i, j - 1] == "X")
                        {
                            ld.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
                        }
                        else
                        {
                            ld.transform.localEulerAngles = new Vector3(0f, 270f, 0f);
                            ld.transform.GetChild(0).localEulerAngles = new Vector3(320f, 90f, 0f);
                            ld.transform.GetChild(0).localPosition = Vector3.zero;
                        }

                        // This local hides the barrier prefab field within this branch. The
                        // ladder's barrier child stays hidden and its slope child stays visible
                        // until the water rises.
                        Transform barrier = ld.transform.GetChild(1);
                        barriersToMove.Add(barrier);
                        barrier.gameObject.SetActive(false);
                        ladderSlopes.Add(ld.transform.GetChild(2).gameObject);
                    }
                    else if (cell != " " && cell != "b" && cell != "B")
                    {
                        // Every cell reaching this branch, other than empty " " and the b/B bridge
                        // targets, becomes a wall block. S, G and XB blocks also get a stone, goal
                        // or gem on top.
                        GameObject block = Instantiate(wall, new Vector3(x, 0f, z), Quaternion.identity, mazeParent);
                        if (cell == "S")
                        {
                            GameObject st = Instantiate(stone, block.transform);
                            st.transform.localPosition = new Vector3(0f, 1f, 0f);
                        }
                        else if (cell == "G")
                        {
                            GameObject goalObj = Instantiate(goal, block.transform);
                            goalObj.transform.localPosition = new Vector3(0f, 1f, 0f);
                        }
                        else if (cell == "XB")
                        {
                            // The local gem hides the field, so the prefab is reached through
                            // this.gem. The gem's renderer is recorded so ChangeWater can swap its
                            // material.
                            GameObject gem = Instantiate(this.gem, block.transform);
                            gem.transform.localPosition = new Vector3(0f, 1f, 0f);
                            crystals.Add(gem.GetComponentInChildren<MeshRenderer>());
                        }

                        // A barrier goes on each side of the block that faces an empty " " cell or
                        // the grid border. Checking the border first keeps the neighbour index
                        // inside the array.
                        if (i == 0 || maze[i - 1, j] == " ")
                        {
                            GameObject barrierObj = Instantiate(barrier, block.transform);
                            barrierObj.transform.localPosition = new Vector3(-0.5f, 1f, 0f);
                        }

                        if (i == maze.GetLength(0) - 1 || maze[i + 1, j] == " ")
                        {
                            GameObject barrierObj = Instantiate(barrier, block.transform);
                            barrierObj.transform.localPosition = new Vector3(0.5f, 1f, 0f);
                        }

                        if (j == 0 || maze[i, j - 1] == " ")
                        {
                            GameObject barrierObj = Instantiate(barrier, block.transform);
                            barrierObj.transform.localPosition = new Vector3(0f, 1f, 0.5f);
                            barrierObj.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
                        }

                        if (j == maze.GetLength(1) - 1 || maze[i, j + 1] == " ")
                        {
                            GameObject barrierObj = Instantiate(barrier, block.transform);
                            barrierObj.transform.localPosition = new Vector3(0f, 1f, -0.5f);
                            barrierObj.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
                        }
                    }

                    z--;
                }

                z = 0;
                x++;
            }
        }

        /// <summary>
        /// Toggles between raised and drained water over 0.7 seconds. Raising activates the water
        /// before the tween so it rises visibly; draining leaves it active and hides it later
        /// through WaitAndTurnOff.
        /// </summary>
        public void ChangeWater()
        {
            isUpwater = !isUpwater;
            if (isUpwater)
            {
                waterParent.gameObject.SetActive(true);
            }

            float time = 0.7f;

            Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_JUNBAN_SINK_FLOOR);
            // Raised water sits at y -0.1 at full height; drained water returns to the load values
            // of -0.27 and a tenth of its height.
            iTween.MoveTo(waterParent.gameObject, iTween.Hash("y", isUpwater ? -0.1f : -0.27f, "time", time));
            iTween.ScaleTo(waterParent.gameObject, iTween.Hash("y", isUpwater ? 1f : 0.1f, "time", time));
            // When the water rises, rafts float up in 0.4 seconds with easeOutExpo and turn opaque
            // at once. When it drains they sink over 1.7 seconds with easeOutQuart, and only
            // WaitAndTurnOff fades them again.
            for (int i = 0; i < raftsToMove.Count; i++)
            {
                iTween.MoveTo(raftsToMove[i], iTween.Hash(
                "y", isUpwater ? 0.73f : -0.4f,
                "z", isUpwater ? -0.16f : 0f,
                "islocal", true,
                "easetype", isUpwater ? iTween.EaseType.easeOutExpo : iTween.EaseType.easeOutQuart,
                "time", time + (isUpwater ? -0.3f : 1f)
                ));
                if (isUpwater)
                {
                    raftsToMove[i].GetComponentInChildren<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
                }
            }
            // With the water up, ladder barriers show at local height 1 and slopes hide; with the
            // water down, barriers hide and slopes show. Bridge walls show only while the water is
            // up, and crystals take the on or off material.
            for (int i = 0; i < barriersToMove.Count; i++)
            {
                barriersToMove[i].gameObject.SetActive(isUpwater);
                barriersToMove[i].localPosition = new Vector3(-0.5f, isUpwater ? 1 : 0f, 0f);
            }
            for (int i = 0; i < ladderSlopes.Count; i++)
            {
                ladderSlopes[i].SetActive(!isUpwater);
            }

            for (int i = 0; i < bridgeWalls.Count; i++)
            {
                bridgeWalls[i].SetActive(isUpwater);
            }

            for (int i = 0; i < crystals.Count; i++)
            {
                crystals[i].material = isUpwater ? crystalOn : crystalOff;
            }

            if (!isUpwater)
            {
                StartCoroutine(WaitAndTurnOff(time));
            }
        }

        /// <summary>
        /// Waits 0.2 seconds less than the drain time, so with 0.7 the water is hidden after 0.5
        /// seconds, then fades every raft back to transparent.
        /// </summary>
        private IEnumerator WaitAndTurnOff(float time)
        {
            yield return new WaitForSeconds(time - 0.2f);
            waterParent.gameObject.SetActive(false);

            for (int i = 0; i < raftsToMove.Count; i++)
            {
                raftsToMove[i].GetComponentInChildren<SpriteRenderer>().color = transparent;
            }
        }

        /// <summary>
        /// The player starts this on touching the goal; it submits the stage as answered correctly
        /// through the base class.
        /// </summary>
        public IEnumerator LoadNextMeiro()
        {
            base.OnClickAnswer();
            yield return base.SubmitAnswer(true, null);
        }

        /// <summary>
        /// Builds a square array sized by the row count and indexed [position in row, row]. For
        /// example, rows ["X","0"] and ["G"," "] give [0,0] "X", [1,0] "0", [0,1] "G" and [1,1] "
        /// ". Entries go through Convert.ToString, so non-string values become text.
        /// </summary>
        private string[,] JsonStageReader(List<object> stageList)
        {
            string[,] mazeArray = new string[stageList.Count, stageList.Count];

            for (int index = 0; index < stageList.Count; index++)
            {
                List<object> stageRow = stageList[index] as List<object>;
                for (int _index = 0; _index < stageRow.Count; _index++)
                {
                    mazeArray[_index, index] = Convert.ToString(stageRow[_index]);
                }
            }

            return mazeArray;
        }
    }
}

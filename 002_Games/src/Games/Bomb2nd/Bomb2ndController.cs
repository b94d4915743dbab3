/*
 * Builds a 20 by 20 maze level from a CSV layout resource named by the question and fits the
 * camera to it. LoadQuestion resets the player and clears the previous level's tagged objects.
 * Generate then places floor tiles, walls, the player start, the goal and items cell by cell while
 * counting tiles. CameraSetup turns that count into camera settings and resets it. LoadNextMeiro
 * reports a finished maze as a correct answer.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
namespace Games.Bomb2nd {
    public class Bomb2ndController : IGameController
    {
        [SerializeField] GameObject[] prefabs;
        [SerializeField] Bomb2ndPlayer player;
        [SerializeField] Camera bomb2ndCamera;
        private TextAsset layoutDataFile;
        /// <summary>
        /// Number of floor tiles placed by the last Generate. It is only meaningful between
        /// Generate and CameraSetup, which sets it back to zero.
        /// </summary>
        int masuCount = 0;
       
		public override void LoadQuestion(System.Collections.Generic.Dictionary<string, object> question)
		{
            base.LoadQuestion(question);
            player.Init();
            layoutDataFile = (TextAsset)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "Bomb2nd/" + nextQuestion["name"]);
            // Seeds UnityEngine.Random with the millisecond part of the current time, a value from
            // 0 to 999.
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            // Destroy takes effect at the end of the frame, so the old level's objects still exist
            // while Generate runs in this same call.
            DestroyLevel();
            Generate();
            CameraSetup();


        }
        private void CameraSetup()
        {
            MazeCameraController cameraController = new MazeCameraController();
            // Takes the square root of the tile count and truncates it. Example: 100 tiles give
            // 10, and 90 tiles give 9.
            float mass = Mathf.Sqrt((float)masuCount);
            bomb2ndCamera.fieldOfView = cameraController.GetCameraView((int)mass);
            bomb2ndCamera.transform.position = cameraController.GetCameraPos((int)mass, bomb2ndCamera);
            bomb2ndCamera.transform.rotation = Quaternion.Euler(cameraController.GetCameraRotation());
            // Resetting the count lets the next Generate count from zero.
            masuCount = 0;
        }
        private void Generate()
        {
            // Row i sits at z = 10 − i and column j at x = −9 + j, so the grid covers x from −9 to
            // 10 and z from −9 to 10.
            int y = 10;
            int x = -9;
            // Cells are read as temp[j, i], with j running along x and i down the rows. Every cell
            // needs at least one character for the Substring calls below.
            string[,] temp = CSVReader.SplitCsvGrid(layoutDataFile.text);

            GameObject mass = prefabs[3];

            player.UnFinished();
            player.Init();
            GameObject p = null;
            GameObject g = null;
            // prefabs[6] is placed once per Generate at (0, 2, 0), outside the cell loop.
            Instantiate(prefabs[6], new Vector3(0, 2, 0), Quaternion.identity);
            for (int i = 0; i < 20; i++)
            {
                for (int j = 0; j < 20; j++)
                {
                    // A floor tile is placed one unit toward −z from the cell, except in the last
                    // row, the last column and cells whose whole text is "1". Each tile is counted
                    // for the camera.
                    if(i != 19 && j != 19 && temp[j,i]!="1") 
                    {
                        g = Instantiate(mass, new Vector3(x, 2.5f, y - 1), Quaternion.identity);
                        masuCount++;
                    }
                    // The first character picks the wall: "_" places prefabs[0] at z − 1, "|"
                    // places prefabs[1] at the cell, and "L" places both. The second character, if
                    // any, can only mark the start, the goal or an item.
                    string obj = temp[j,i].Substring(0, 1);
                    string objR = string.Empty;
                    if (temp[j, i].Length > 1)
                    {
                        objR = temp[j, i].Substring(1, 1);
                    }
                    if (obj == "_")
                    {
                        Instantiate(prefabs[0], new Vector3(x, 2.5f, y - 1), Quaternion.identity);
                    }
                    else if (obj == "|")
                    {
                        Instantiate(prefabs[1], new Vector3(x, 2.5f, y), Quaternion.identity);
                    }
                    else if(obj=="L")
                    {
                        Instantiate(prefabs[0], new Vector3(x, 2.5f, y - 1), Quaternion.identity);
                        Instantiate(prefabs[1], new Vector3(x, 2.5f, y), Quaternion.identity);
                    }

                    // Moves the object named Player to the start cell and keeps the most recently
                    // placed floor tile as p, which is then passed to player.ResetTurns.
                    if (obj == "P" || objR == "P")
                    {
                        GameObject.Find("Player").transform.position = new Vector3(x, 2.5f, y);
                        p = g;
                    }
                    else if (obj == "G" || objR == "G")
                    {
                        // The start takes precedence, so a cell marked with both P and G gets no
                        // goal.
                        Instantiate(prefabs[2], new Vector3(x, 2.535f, y), Quaternion.Euler(90, 0, 0));
                    }


                    // Items are checked separately from P and G, so a cell can hold the start or
                    // goal plus one item. If both A and a appear, A wins.
                    if (obj == "A" || objR == "A")
                    {
                        GameObject itemA = Instantiate(prefabs[4], new Vector3(x, 2.8f, y), Quaternion.identity);
                        itemA.name = "A";
                    }
                    else if (obj == "a" || objR == "a")
                    {
                        GameObject itemLowerA = Instantiate(prefabs[5], new Vector3(x, 2.45f, y), Quaternion.Euler(0, 220, 330));
                        itemLowerA.name ="a";
                        // The lower-case item's grandchild renderer has its material tinted to RGB
                        // 0.3.
                        itemLowerA.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().material.color = new Color(0.3f, 0.3f, 0.3f);
                    }
                    x++;
                }
                // After each row, z steps down by one and x returns to −9.
                y--;
                x = -9;
            }
            player.ResetTurns(p);
        }


        public IEnumerator LoadNextMeiro()
		{
            // Marks the answer as clicked, then waits for the base SubmitAnswer with a correct
            // result.
            OnClickAnswer();
            yield return SubmitAnswer(true);
            yield break;
		}

        //配置したオブジェクトを消去する
        void DestroyLevel()
        {
            // Each tag is cleared separately, so an object with none of these tags stays in the
            // scene.
            GameObject[] walls = GameObject.FindGameObjectsWithTag("wall");
            for (int i = 0; i < walls.Length; i++)
            {
                Destroy(walls[i]);
            }

            GameObject[] gs = GameObject.FindGameObjectsWithTag("ground");
            for (int i = 0; i < gs.Length; i++)
            {
                Destroy(gs[i]);
            }

            GameObject[] keys = GameObject.FindGameObjectsWithTag("key");
            for (int i = 0; i < keys.Length; i++)
            {
                Destroy(keys[i]);
            }

            GameObject[] goals = GameObject.FindGameObjectsWithTag("Finish");
            for (int i = 0; i < goals.Length; i++)
            {
                Destroy(goals[i]);
            }

            GameObject[] openeds = GameObject.FindGameObjectsWithTag("opened");
            for (int i = 0; i < openeds.Length; i++)
            {
                Destroy(openeds[i]);
            }

            GameObject[] particles = GameObject.FindGameObjectsWithTag("particle");
            for (int i = 0; i < particles.Length; i++)
            {
                Destroy(particles[i]);
            }

            GameObject[] doors = GameObject.FindGameObjectsWithTag("door");
            for (int i = 0; i < doors.Length; i++)
            {
                Destroy(doors[i]);
            }
        }
		
    }
}

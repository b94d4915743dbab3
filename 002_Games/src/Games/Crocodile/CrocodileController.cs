/*
 * Builds a 20 by 20 crocodile maze level from a CSV layout chosen by the current question, then
 * frames the camera on it. LoadQuestion clears the old ground and wall objects and lets Generate
 * walk the grid cell by cell, spawning floor, walls, goal, crocodiles and their ray segments. It
 * then hands the floor tile count to CameraSetup. Generate and CameraSetup share masuCount, so
 * CameraSetup must run after Generate, and it resets the count for the next level. The player
 * object reaches the base controller through the LoadNextMeiro message when it gets to the goal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Games.Crocodile
{
    public class CrocodileController : IGameController
    {
        /// <summary>
        /// Number of floor tiles spawned by Generate; CameraSetup treats its square root as the
        /// maze side length.
        /// </summary>
        private int masuCount;

        [SerializeField] private GameObject[] prefabs;

        [SerializeField] private GameObject player;

        [SerializeField] private Camera CrocodileCamera;

        private TextAsset layoutDataFile;

        /// <summary>
        /// Order matters: DestroyLevel runs before Generate so old tiles go, and Generate runs
        /// before CameraSetup because the camera is sized from the tile count Generate accumulates.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            // The layout is a text resource in the Crocodile assets folder, named by the
            // question's "name" entry.
            layoutDataFile = (TextAsset)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "Crocodile/" + this.nextQuestion["name"]);
            string[,] grid = CSVReader.SplitCsvGrid(layoutDataFile.text);
            // Reseeds Unity's random generator from the current millisecond, so the seed is one of
            // 1000 values.
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            // Unity defers Destroy to the end of the frame, so the previous level's objects still
            // exist while the new ones are spawned.
            DestroyLevel();
            Generate();
            CameraSetup();
        }

        private void CameraSetup()
        {
            MazeCameraController mazeCamera = new MazeCameraController();
            // With every cell of the 19 by 19 playable area open, 361 tiles give 19; 350 tiles
            // give 18.7, which the int casts truncate to 18.
            float sideLength = Mathf.Sqrt(masuCount);
            CrocodileCamera.fieldOfView = mazeCamera.GetCameraView((int)sideLength);
            CrocodileCamera.transform.position = mazeCamera.GetCameraPos((int)sideLength, CrocodileCamera);
            CrocodileCamera.transform.rotation = Quaternion.Euler(mazeCamera.GetCameraRotation());
            // Cleared here so the next Generate counts from zero.
            masuCount = 0;
        }

        private void Generate()
        {
            // Grid row i maps to world z = 10 - i and column j to x = j - 9, so cell [0,0] sits at
            // (-9, 10) and [18,18] at (9, -8).
            int z = 10;
            int x = -9;
            var grid = CSVReader.SplitCsvGrid(layoutDataFile.text);
            GameObject groundPrefab = prefabs[6];
            // Clears the player's finished flag so it can move and trigger again on the new level.
            this.player.SendMessage("UnFinished");
            UnityEngine.Object.Instantiate(prefabs[3], new Vector3(0f, 2f, 0f), Quaternion.identity);
            for (int i = 0; i < 20; i++)
            {
                for (int j = 0; j < 20; j++)
                {
                    // Row 19 and column 19 never get floor, and cells reading exactly "1" are left
                    // empty; floor sits one unit below the cell's z.
                    if (i != 19 && j != 19 && grid[j, i] != "1")
                    {
                        UnityEngine.Object.Instantiate(groundPrefab, new Vector3(x, 2.5f, z - 1), Quaternion.identity);
                        masuCount++;
                    }
                    // Each cell must hold at least one character, since Substring(0, 1) throws on
                    // an empty string. The first character names a wall and the optional second
                    // marks an object, so "LP" is a corner wall with the player on it.
                    string key = grid[j, i].Substring(0, 1);
                    string key2 = string.Empty;
                    if (grid[j, i].Length > 1)
                    {
                        key2 = grid[j, i].Substring(1, 1);
                    }
                    // "_" walls sit at z - 1 like the floor, while "|" walls sit on the cell's own
                    // z; "L" places both.
                    if (key == "_")
                    {
                        UnityEngine.Object.Instantiate(prefabs[0], new Vector3(x, 2.5f, z - 1), Quaternion.identity);
                    }
                    else if (key == "|")
                    {
                        UnityEngine.Object.Instantiate(prefabs[1], new Vector3(x, 2.5f, z), Quaternion.identity);
                    }
                    else if (key == "L")
                    {
                        UnityEngine.Object.Instantiate(prefabs[0], new Vector3(x, 2.5f, z - 1), Quaternion.identity);
                        UnityEngine.Object.Instantiate(prefabs[1], new Vector3(x, 2.5f, z), Quaternion.identity);
                    }
                    // P and G are exclusive per cell. Among N, E, S and W, only the first match in
                    // that order spawns a crocodile.
                    if (key == "P" || key2 == "P")
                    {
                        GameObject.Find("Player").transform.position = new Vector3(x, 2.5f, z);
                    }
                    else if (key == "G" || key2 == "G")
                    {
                        UnityEngine.Object.Instantiate(prefabs[5], new Vector3(x, 2.535f, z), Quaternion.Euler(90f, 0f, 0f));
                    }
                    if (key == "N" || key2 == "N")
                    {
                        GameObject crocodile = UnityEngine.Object.Instantiate(prefabs[2], new Vector3(x, 2.5f, z), Quaternion.Euler(0f, -90f, 0f));
                        // North ray: k steps from z + 1 up to 9, reading row 10 - k, and stops
                        // before the first cell whose key is L or _. Setting k to 10 ends the
                        // loop.
                        for (int k = z + 1; k < 10; k++)
                        {
                            if (grid[j, -k + 10].Substring(0, 1) == "L" || grid[j, -k + 10].Substring(0, 1) == "_")
                            {
                                k = 10;
                                continue;
                            }
                            GameObject ray = UnityEngine.Object.Instantiate(prefabs[4], new Vector3(x, 2.5f, k), Quaternion.identity);
                            ray.transform.parent = crocodile.transform;
                        }
                    }
                    else if (key == "E" || key2 == "E")
                    {
                        GameObject crocodile = UnityEngine.Object.Instantiate(prefabs[2], new Vector3(x, 2.5f, z), Quaternion.Euler(0f, 0f, 0f));
                        // East ray: the same scan along x, reading column l + 9 and stopping
                        // before an L or | cell.
                        for (int l = x + 1; l < 10; l++)
                        {
                            if (grid[l + 9, i].Substring(0, 1) == "L" || grid[l + 9, i].Substring(0, 1) == "|")
                            {
                                l = 10;
                                continue;
                            }
                            GameObject ray = UnityEngine.Object.Instantiate(prefabs[4], new Vector3(l, 2.5f, z), Quaternion.identity);
                            ray.transform.parent = crocodile.transform;
                        }
                    }
                    else if (key == "S" || key2 == "S")
                    {
                        GameObject crocodile = UnityEngine.Object.Instantiate(prefabs[2], new Vector3(x, 2.5f, z), Quaternion.Euler(0f, 90f, 0f));
                        // Unlike north and east, the blocking cell still gets one last segment
                        // before the loop ends. Example: a crocodile at z = 3 with an _ cell in
                        // row 8 (z = 2) gets a single segment at z = 2.
                        for (int rayZ = z - 1; rayZ > -10; rayZ--)
                        {
                            if (grid[j, -rayZ + 10].Substring(0, 1) == "L" || grid[j, -rayZ + 10].Substring(0, 1) == "_")
                            {
                                GameObject lastRay = UnityEngine.Object.Instantiate(prefabs[4], new Vector3(x, 2.5f, rayZ), Quaternion.identity);
                                lastRay.transform.parent = crocodile.transform;
                                rayZ = -10;
                                continue;
                            }
                            GameObject ray = UnityEngine.Object.Instantiate(prefabs[4], new Vector3(x, 2.5f, rayZ), Quaternion.identity);
                            ray.transform.parent = crocodile.transform;
                        }
                    }
                    else if (key == "W" || key2 == "W")
                    {
                        UnityEngine.GameObject crocodile = UnityEngine.Object.Instantiate(prefabs[2], new Vector3(x, 2.5f, z), Quaternion.Euler(0f, 180f, 0f));
                        // West ray mirrors the south one along x, reading column rayX + 9 and
                        // keeping the segment on the L or | cell.
                        for (int rayX = x - 1; rayX > -10; rayX--)
                        {
                            if (grid[rayX + 9, i].Substring(0, 1) == "L" || grid[rayX + 9, i].Substring(0, 1) == "|")
                            {
                                GameObject lastRay = UnityEngine.Object.Instantiate(prefabs[4], new Vector3(rayX, 2.5f, z), Quaternion.identity);
                                lastRay.transform.parent = crocodile.transform;
                                rayX = -10;
                                continue;
                            }
                            GameObject ray = UnityEngine.Object.Instantiate(prefabs[4], new Vector3(rayX, 2.5f, z), Quaternion.identity);
                            ray.transform.parent = crocodile.transform;
                        }
                    }
                    // x and z track the loop counters; x restarts at -9 on each new row.
                    x++;
                }
                z--;
                x = -9;
            }
        }

        /// <summary>
        /// Reports a correct answer with no answer text; the player sends this message when it
        /// reaches the goal with no key left.
        /// </summary>
        public IEnumerator LoadNextMeiro()
        {
            OnClickAnswer();
            yield return SubmitAnswer(true, null);
        }

        /// <summary>
        /// Both calls go to the base controller, Restart first and then Free.
        /// </summary>
        public void RestartLevel()
        {
            Restart();
            Free();
        }

        /// <summary>
        /// Removes every object in the scene tagged ground or wall.
        /// </summary>
        private void DestroyLevel()
        {
            GameObject[] array = GameObject.FindGameObjectsWithTag("ground");
            for (int i = 0; i < array.Length; i++)
            {
                Destroy(array[i]);
            }
            GameObject[] array2 = GameObject.FindGameObjectsWithTag("wall");
            for (int j = 0; j < array2.Length; j++)
            {
                Destroy(array2[j]);
            }
        }
    }
}

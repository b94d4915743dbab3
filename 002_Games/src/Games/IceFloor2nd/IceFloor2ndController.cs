/*
 * Builds the second ice-floor maze from a CSV named by the question, parenting every spawned piece
 * to this controller, then sizes the camera from the number of cells counted. DestroyLevel,
 * Generate and CameraSetup must run in that order because CameraSetup reads and then resets
 * masuCount. Blank, P and exactly G cells get a floor tile and count, X cells get prefab 0 and
 * count, and Y cells get prefab 4.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Games.IceFloor2nd
{
	public class IceFloor2ndController : IGameController
	{
        [SerializeField]
        GameObject[] prefabs;

        [SerializeField]
        GameObject player;

        [SerializeField]
        Camera iceFloor2ndCamera;

        private TextAsset layoutDataFile;
        private int masuCount = 0;

        public override void LoadQuestion(Dictionary<string,object> question)
        {
            base.LoadQuestion(question);
            layoutDataFile = (TextAsset)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "IceFloor2nd/" + question["name"]);
                    
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            DestroyLevel();
            Generate();
            CameraSetup();
        }

        // カメラの位置を設定
        void CameraSetup()
        {
            MazeCameraController mcController = new MazeCameraController();
            // Floor tiles and X cells both count, so 100 counted cells give a width of 10 for the
            // camera helper.
            float roomWidth = Mathf.Sqrt(masuCount);
            Debug.Log(roomWidth);

            iceFloor2ndCamera.fieldOfView = mcController.GetCameraView((int)roomWidth);
            iceFloor2ndCamera.transform.position = mcController.GetCameraPos((int)roomWidth,iceFloor2ndCamera);
            iceFloor2ndCamera.transform.rotation = Quaternion.Euler(mcController.GetCameraRotation());
            // Reset so the next layout is counted from zero.
            masuCount = 0;
        }

        void Generate()
		{
            int z = 10;
            int x = -9;
            string[,] dategrid = CSVReader.SplitCsvGrid(layoutDataFile.text);
            player.SendMessage("UnFinished");
            // Prefab 1 goes once at the origin, before any cell is read.
            Instantiate(prefabs[1], new Vector3(0, 2f, 0), Quaternion.identity).transform.SetParent(transform);

            for (int i = 0; i < 20; i++)
            {
                for (int j = 0; j < 20; j++)
                {
                    // Along the last row each of the 20 columns also gets prefab 4, offset 1.5
                    // units toward -x and -z; at i 19 z is -9, so these sit at z -10.5.
                    if (i == 19)
                    {
                        Instantiate(prefabs[4], new Vector3(x - 1 - 0.5f, 2.35f, z - 1 - 0.5f), Quaternion.identity).transform.SetParent(transform);
                    }

                    string dateType = dategrid[j, i].Substring(0, 1);
                    // Blank and P match on the first character, but the goal only when the whole
                    // cell is G, so a cell such as GX gets neither tile nor goal.
                    if (dateType == " " || dateType == "P" || dategrid[j,i] == "G")
                    {
                        Instantiate(prefabs[5], new Vector3(x - 1, 2.75f, z), Quaternion.identity).transform.SetParent(transform);
                        masuCount++;
                    }
                    if (dateType == "X")
                    {
                        Instantiate(prefabs[0], new Vector3(x - 0.5f, 2.35f, z - 0.5f), Quaternion.identity).transform.SetParent(transform);
                        masuCount++;
                    }
                    if (dateType == "Y")
                    {
                        Instantiate(prefabs[4], new Vector3(x - 0.5f, 2.35f, z - 1 - 0.5f), Quaternion.identity).transform.SetParent(transform);
                    }
                    if (dateType == "P")
                    {
                        // The player stands on its tile: both use x - 1, so column 0 puts them at
                        // x -10.
                        GameObject.Find("Player").transform.position = new Vector3(x - 1, 2.9f, z);
                    }
                    if (dategrid[j, i] == "G")
                    {
                        Instantiate(prefabs[2], new Vector3(x - 1, 3.05f, z), Quaternion.Euler(90, 0, 0)).transform.SetParent(transform);
                    }
                    x++;
                }
                z--;
                x = -9;
            }
        }

        public IEnumerator LoadNextMeiro()
        {
            this.OnClickAnswer();
            yield return SubmitAnswer(true,null);
        }

        void DestroyLevel()
        {
            GameObject[] groundObjects = GameObject.FindGameObjectsWithTag("ground");
            for (int i = 0; i < groundObjects.Length; i++)
            {
                Destroy(groundObjects[i]);
            }
            GameObject[] wallObjects = GameObject.FindGameObjectsWithTag("wall");
            for (int i = 0; i < wallObjects.Length; i++)
            {
                Destroy(wallObjects[i]);
            }
        }
    }
}

/*
 * Builds an ice-floor maze from a CSV layout named by the question and aims the camera at it.
 * LoadQuestion runs DestroyLevel, Generate and CameraSetup in that order, because Generate counts
 * open cells into masuCount and CameraSetup reads that count, then zeroes it for the next load.
 * IcePlayer sends LoadNextMeiro to its gameController when it reaches a Finish trigger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Games.IceFloor
{
	public class IceFloorController : IGameController
	{
        [SerializeField]
        GameObject[] prefabs;

        [SerializeField]
        GameObject player;

        [SerializeField]
        Camera iceFloorCamera;

        private TextAsset layoutDataFile;
        private int masuCount = 0;

        public override void LoadQuestion(Dictionary<string,object> question)
		{
			base.LoadQuestion(question);
			// If no TextAsset exists at this path, Resources.Load returns null and Generate fails
			// when it reads the layout's text.
			layoutDataFile = (TextAsset)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "IceFloor/" +  question["name"]);
					
			UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            DestroyLevel();
            Generate();
            CameraSetup();
		}

        void CameraSetup()
        {
            MazeCameraController mcController = new MazeCameraController();
            // The counted area is treated as square: 81 counted cells give a width of 9, while 80
            // give 8.94, which the int cast below truncates to 8.
            float roomWidth = Mathf.Sqrt(masuCount);

            iceFloorCamera.fieldOfView = mcController.GetCameraView((int)roomWidth);
            iceFloorCamera.transform.position = mcController.GetCameraPos((int)roomWidth,iceFloorCamera);
            iceFloorCamera.transform.rotation = Quaternion.Euler(mcController.GetCameraRotation());
            masuCount = 0;
        }

        void Generate()
		{
            // Row i maps to z = 10 - i and column j to x = -9 + j, so cell (j 0, i 0) sits at (-9,
            // 10) and cell (19, 19) at (10, -9).
            int z = 10;
            int x = -9;
            string[,] dategrid = CSVReader.SplitCsvGrid(layoutDataFile.text);
            GameObject transparentBox = prefabs[4];
            player.SendMessage("UnFinished");
            Instantiate(prefabs[2], new Vector3(0, 2f, 0), Quaternion.identity);
            for (int i = 0; i < 20; i++)
            {
                for (int j = 0; j < 20; j++)
                {
                    // A cell counts toward masuCount only if it lies outside the last row and
                    // column and its text is not exactly 1; each counted cell gets a transparent
                    // box one unit toward -z.
                    if(i != 19 && j != 19 && dategrid[j,i] != "1") {  // 左端は含まれないことに注意
                        Instantiate(transparentBox, new Vector3(x, 2.5f, z - 1), Quaternion.identity);
                        masuCount++;
                    }

                    string dateType = dategrid[j, i].Substring(0, 1);
                    string posture = string.Empty;
                    if (dategrid[j, i].Length > 1)
                    {
                        posture = dategrid[j, i].Substring(1, 1);
                    }
                    if (dateType == "_")
                    {
                        Instantiate(prefabs[0], new Vector3(x, 2.5f, z - 1), Quaternion.identity);
                    }
                    else if (dateType == "|")
                    {
                        Instantiate(prefabs[1], new Vector3(x, 2.5f, z), Quaternion.identity);
                    }
                    else if (dateType =="L")
                    {
                        Instantiate(prefabs[0], new Vector3(x, 2.5f, z - 1), Quaternion.identity);
                        Instantiate(prefabs[1], new Vector3(x, 2.5f, z), Quaternion.identity);
                    }
                    // P or G may be either character, so a cell like LP builds both wall pieces
                    // and places the player; when P and G both appear, only the player is placed.
                    if (dateType == "P" || posture == "P")
                    {
                        GameObject.Find("Player").transform.position = new Vector3(x,2.5f, z);
                    }
                    else if (dateType == "G"  || posture == "G")
                    {
                        Instantiate(prefabs[3], new Vector3(x, 2.535f, z), Quaternion.Euler(90, 0, 0));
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

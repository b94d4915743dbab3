/*
 * Builds each maze level of the in-order game from a CSV layout loaded from Resources under the
 * question's name, places the player on the start cell and hands it the grid of lily pads.
 * LoadQuestion tears down the previous level, sets camera height and field of view from the level
 * number, then calls Generate. Generate fills a 13 by 13 array indexed [column, row] whose entries
 * are pads or null, and the player moves within that array. Reaching the goal makes the player run
 * LoadNextMeiro.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Const;

namespace Games.InOrder
{
	public class InOrderController : IGameController
	{
        [SerializeField]
        private GameObject[] prefabs;
        [SerializeField]
        private InOrderPlayer player;
        [SerializeField]
        private Camera gameCamera;

        /// <summary>
        /// Null entries are gaps; index 0 in either dimension is never filled, so those entries
        /// stay null.
        /// </summary>
        private GameObject[,] mazePieces;

		public override void LoadQuestion(Dictionary<string, object> question )
		{
            base.LoadQuestion(question);
            TextAsset layoutData = (TextAsset)Resources.Load(DirPath.GAMEASSETS_DIR_PATH + "InOrder/" + nextQuestion["name"]);
            string[,] grid = CSVReader.SplitCsvGrid(layoutData.text);
            if(mazePieces != null)
            {
                DestroyLevel();
            }
            Vector3 camPos = gameCamera.transform.position;
            int level = System.Convert.ToInt16(nextQuestion["level"]);
            // Level 10 or below uses height 36.5 and field of view 10, levels 11 to 49 use 37.5
            // and 12, and level 50 or more uses 37.5 and 15.
            if(level <= 10)
            {
                gameCamera.transform.position = new Vector3(camPos.x, 36.5f, camPos.z);
                gameCamera.fieldOfView = 10;
            }
            else if(level < 50)
            {
                gameCamera.transform.position = new Vector3(camPos.x, 37.5f, camPos.z);
                gameCamera.fieldOfView = 12;
            }
            else
            {
                gameCamera.transform.position = new Vector3(camPos.x, 37.5f, camPos.z);
                gameCamera.fieldOfView = 15;
            }
            Generate(layoutData);
		}

        private void Generate(TextAsset layoutDataFile)
        {
            float z = 9.25f;
            float x = -7.5f;
            string[,] grid = CSVReader.SplitCsvGrid(layoutDataFile.text);
            mazePieces = new GameObject[13, 13];

            GameObject obj = prefabs[9];
            GameObject goal = null;

            int startY = 0;
            int startX = 0;

            // Cells at indices 1 to 12 are read along with neighbours at i+1 and j+1, so the CSV
            // grid must reach index 13 in both dimensions.
            for (int j = 1; j < 13; j++)
            {
                for (int i = 1; i < 13; i++)
                {
                    string character = grid[i, j];
                    GameObject block = null;
                    if (character != " ")
                    {
                        int walls = 0;
                        if (grid[i - 1, j] != " ")
                            walls++;
                        if (grid[i, j - 1] != " ")
                            walls++;
                        if (grid[i + 1, j] != " ")
                            walls++;
                        if (grid[i, j + 1] != " ")
                            walls++;
                        // Every non-space cell gets a pad; x starts at -7.5 and rises by 1 per
                        // column and z starts at 9.25 and drops by 1 per row, so cell i=2, j=1
                        // sits at x -6.5, z 9.25.
                        block = Instantiate(prefabs[10], new Vector3(x, 4.1f, z), Quaternion.identity, this.transform);
                        float angleIntensity = Random.Range(0, 360);
                        // Each pad prefab needs a child named Boole_5, which gets a random yaw.
                        block.transform.Find("Boole_5").eulerAngles = new Vector3(0, angleIntensity, 0);

                        // "S" marks the start, "G" the goal and "X" a plain pad; any other
                        // character is read as an integer that picks both the key prefab and the
                        // key's order.
                        if (character == "S")
                        {
                            player.transform.position = new Vector3(x, 4.2f, z);
                            goal = block;
                            startY = j;
                            startX = i;
                        }
                        else if (character == "G")
                        {
                            GameObject goalObject = Instantiate(prefabs[11], new Vector3(x, 4.3f, z), Quaternion.Euler(0, 0, 0), block.transform);
                            block.name = "Goal";
                        }
                        else if (character != "X")
                        {
                            // A cell "3" spawns prefabs[3] on the pad and names it "Key-3"; the
                            // player later parses the number after the dash.
                            GameObject keyObject = Instantiate(prefabs[System.Convert.ToInt16(character)], new Vector3(x, 4.3f, z), Quaternion.Euler(0, 135, 0), block.transform);
                            block.name = "Key-" + character;
                        }
                    }
                    mazePieces[i, j] = block;
                    x += 1;
                }
                z -= 1;
                x = -7.5f;
            }

            // Start indices are passed as (row, column), so the player's [Y, X] lookups land on
            // this array's [column, row] entries.
            player.SetPlayer(mazePieces, startY, startX);
        }

        /// <summary>
        /// Run by the player on reaching the goal; calls OnClickAnswer, then waits on
        /// SubmitAnswer(true, null) from the base controller.
        /// </summary>
        public IEnumerator LoadNextMeiro()
        {
            this.OnClickAnswer();
            yield return this.SubmitAnswer(true, null);
        }

        private void DestroyLevel()
        {
            for (int j = 0; j < 13; j++)
            {
                for (int i = 0; i < 13; i++)
                {
                    Destroy(mazePieces[i, j]);
                }
            }
        }
	}
}

/*
 * Builds a rotating-door maze board from a question and reports a solved board. LoadQuestion reads
 * two string lists, one entry per maze tile and one per door. It picks the prefab grid whose size
 * matches the tile count, numbers its tiles, places the player, goal and boxes, and sets each
 * door's sprite, type and starting rotation. Doors sit between tiles, so an n by n maze has (n-1)
 * by (n-1) doors. Boxes made for one question are kept in boxObjects and destroyed when the next
 * question loads, and NextChangedQuestion submits a correct answer through the base controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace Games.RotateDoorMaze
{
    public class RotateDoorMazeController : IGameController
    {
        [SerializeField]
        public GameObject goal;

        [SerializeField]
        private GameObject player, box, canvasObject;

        [SerializeField]
        private Sprite[] doorSprites;

        /// <summary>
        /// One prefab maze grid per board size, at index n-3 for an n by n board; only the grid in
        /// use is active. Its children, in hierarchy order, become tiles 0..n*n-1.
        /// </summary>
        [SerializeField]
        private GameObject[] rMazes;

        /// <summary>
        /// Door grids matched to rMazes by index; child l becomes door l.
        /// </summary>
        [SerializeField]
        private GameObject[] rDoors;

        /// <summary>
        /// Tiles per side of the current board, 3 to 8.
        /// </summary>
        public int NumMaze;

        public GameObject[] NowDoor;
        public GameObject[] NowMaze;

        public int GoalArrayNum;
        public int ArrayCount;

        /// <summary>
        /// Doors per side, which is NumMaze - 1 for every handled size.
        /// </summary>
        private int numDoor;

        private List<GameObject> boxObjects;
        /// <summary>
        /// False until the first LoadQuestion, when boxObjects is still unset. After that, each
        /// load destroys the previous question's boxes before making a new list.
        /// </summary>
        private bool fristPlay = false;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            if (fristPlay)
            {
                for (int k = 0; k < boxObjects.Count; k++)
                {
                    Destroy(boxObjects[k]);
                }
                boxObjects.Clear();
            }
            if (!fristPlay)
            {
                fristPlay = true;
            }
            boxObjects = new List<GameObject>();

            // Assign board
            IList maze = (IList)question["maze"];
            // Each entry of both lists is read as a string. maze needs one entry per tile and door
            // needs one per door, each in index order.
            IList door = (IList)question["door"];

            string[] jsonData = new string[maze.Count];
            string[] jsonData2 = new string[door.Count];

            // The tile count selects the board: 9, 16, 25, 36, 49 or 64 tiles give sides 3 to 8.
            // Only these six sizes have a case.
            ArrayCount = jsonData.Length;

            // All grids are hidden first, so only the size chosen below shows.
            for (int i = 0; i < rMazes.Length; i++)
            {
                rMazes[i].SetActive(false);
            }
            for (int i = 0; i < rDoors.Length; i++)
            {
                rDoors[i].SetActive(false);
            }
            switch (ArrayCount)
            {
                // Worked case: 9 tiles give a 3 by 3 maze and a 2 by 2 set of 4 doors, both taken
                // from the first grids.
                case 9:
                    NumMaze = 3;
                    numDoor = 2;
                    rDoors[0].SetActive(true);
                    rMazes[0].SetActive(true);
                    NowDoor = new GameObject[numDoor * numDoor];
                    NowMaze = new GameObject[NumMaze * NumMaze];
                    // Goal and player scales shrink as the board grows, from 0.5 and 0.7 here down
                    // to 0.2 and 0.3 at 8 by 8.
                    goal.transform.localScale = (Vector3.one * 0.5f);
                    player.transform.localScale = (Vector3.one * 0.7f);
                    for (int l = 0; l < (numDoor * numDoor); l++)
                    {
                        NowDoor[l] = rDoors[0].transform.GetChild(l).gameObject;
                    }
                    for (int j = 0; j < (NumMaze * NumMaze); j++)
                    {
                        NowMaze[j] = rMazes[0].transform.GetChild(j).gameObject;
                    }
                    break;
                case 16:
                    NumMaze = 4;
                    numDoor = 3;
                    rDoors[1].SetActive(true);
                    rMazes[1].SetActive(true);
                    NowDoor = new GameObject[numDoor * numDoor];
                    NowMaze = new GameObject[NumMaze * NumMaze];
                    goal.transform.localScale = (Vector3.one * 0.4f);
                    player.transform.localScale = (Vector3.one * 0.6f);
                    for (int l = 0; l < (numDoor * numDoor); l++)
                    {
                        NowDoor[l] = rDoors[1].transform.GetChild(l).gameObject;
                    }
                    for (int j = 0; j < (NumMaze * NumMaze); j++)
                    {
                        NowMaze[j] = rMazes[1].transform.GetChild(j).gameObject;
                    }
                    break;
                case 25:
                    NumMaze = 5;
                    numDoor = 4;
                    rDoors[2].SetActive(true);
                    rMazes[2].SetActive(true);
                    NowDoor = new GameObject[numDoor * numDoor];
                    NowMaze = new GameObject[NumMaze * NumMaze];
                    goal.transform.localScale = (Vector3.one * 0.3f);
                    player.transform.localScale = (Vector3.one * 0.5f);
                    for (int l = 0; l < (numDoor * numDoor); l++)
                    {
                        NowDoor[l] = rDoors[2].transform.GetChild(l).gameObject;
                    }
                    for (int j = 0; j < (NumMaze * NumMaze); j++)
                    {
                        NowMaze[j] = rMazes[2].transform.GetChild(j).gameObject;
                    }
                    break;
                case 36:
                    NumMaze = 6;
                    numDoor = 5;
                    rDoors[3].SetActive(true);
                    rMazes[3].SetActive(true);
                    NowDoor = new GameObject[numDoor * numDoor];
                    NowMaze = new GameObject[NumMaze * NumMaze];
                    goal.transform.localScale = (Vector3.one * 0.3f);
                    player.transform.localScale = (Vector3.one * 0.5f);
                    for (int l = 0; l < (numDoor * numDoor); l++)
                    {
                        NowDoor[l] = rDoors[3].transform.GetChild(l).gameObject;
                    }
                    for (int j = 0; j < (NumMaze * NumMaze); j++)
                    {
                        NowMaze[j] = rMazes[3].transform.GetChild(j).gameObject;
                    }
                    break;
                case 49:
                    NumMaze = 7;
                    numDoor = 6;
                    rDoors[4].SetActive(true);
                    rMazes[4].SetActive(true);
                    NowDoor = new GameObject[numDoor * numDoor];
                    NowMaze = new GameObject[NumMaze * NumMaze];
                    goal.transform.localScale = (Vector3.one * 0.3f);
                    player.transform.localScale = (Vector3.one * 0.4f);
                    for (int l = 0; l < (numDoor * numDoor); l++)
                    {
                        NowDoor[l] = rDoors[4].transform.GetChild(l).gameObject;
                    }
                    for (int j = 0; j < (NumMaze * NumMaze); j++)
                    {
                        NowMaze[j] = rMazes[4].transform.GetChild(j).gameObject;
                    }
                    break;
                case 64:
                    NumMaze = 8;
                    numDoor = 7;
                    rDoors[5].SetActive(true);
                    rMazes[5].SetActive(true);
                    NowDoor = new GameObject[numDoor * numDoor];
                    NowMaze = new GameObject[NumMaze * NumMaze];
                    goal.transform.localScale = (Vector3.one * 0.2f);
                    player.transform.localScale = (Vector3.one * 0.3f);
                    for (int l = 0; l < (numDoor * numDoor); l++)
                    {
                        NowDoor[l] = rDoors[5].transform.GetChild(l).gameObject;
                    }
                    for (int j = 0; j < (NumMaze * NumMaze); j++)
                    {
                        NowMaze[j] = rMazes[5].transform.GetChild(j).gameObject;
                    }
                    break;
            }

            // Each tile's Id is its index, the same row-major numbering the maze strings use.
            for (int i = 0; i < (NumMaze * NumMaze); i++)
            {
                NowMaze[i].GetComponent<RotateDoorMazeTile>().Id = i;
                // A box of an earlier question no longer stands on the tile.
                NowMaze[i].name = "tile" + i;

                // The string is scanned character by character, so one tile entry may carry
                // several marks; '.' means nothing is there.
                string currentRow = (string)maze[i];
                jsonData[i] = currentRow;

                char[] rowCharArray = currentRow.ToCharArray();
                for (int j = 0; j < rowCharArray.Length; j++)
                {
                    if (rowCharArray[j] != '.')
                    {
                        if (rowCharArray[j] == 'P')
                        {
                            // The player's tile index is set together with its position, so the
                            // game state matches the picture.
                            player.GetComponent<RotateDoorMazePlayer>().PlayerID = i;
                            player.transform.localPosition = NowMaze[i].transform.localPosition;
                        }
                        else if (rowCharArray[j] == 'G')
                        {
                            // GoalArrayNum records the goal's tile index.
                            GoalArrayNum = i;
                            goal.transform.localPosition = NowMaze[i].transform.localPosition;
                        }
                        else if (rowCharArray[j] == '口')
                        {
                            // The tile's name marks the box. The box object is only its picture:
                            // it is made under canvasObject at half scale and placed at the tile's
                            // local position.
                            NowMaze[i].name = "box";
                            GameObject tempBox = Instantiate(box, transform.position, Quaternion.identity);
                            boxObjects.Add(tempBox);
                            tempBox.transform.parent = canvasObject.transform;
                            tempBox.transform.localScale = Vector3.one / 2.0f;
                            tempBox.transform.localPosition = NowMaze[i].transform.localPosition;
                        }
                    }
                }
            }

            // Assign blocks
            for (int i = 0; i < (numDoor * numDoor); i++)
            {
                string currentRow = (string)door[i];
                jsonData2[i] = currentRow;

                // The first character is the door type and picks both the sprite and Type; '.'
                // hides the door image instead.
                switch (currentRow[0])
                {
                    case 'T':
                        NowDoor[i].gameObject.GetComponent<Image>().sprite = doorSprites[0];
                        NowDoor[i].gameObject.GetComponent<Image>().enabled = true;
                        NowDoor[i].gameObject.name = "T";
                        NowDoor[i].gameObject.GetComponent<RotateDoorMazeDoor>().Type = "T";
                        break;
                    case 'L':
                        NowDoor[i].gameObject.GetComponent<Image>().sprite = doorSprites[1];
                        NowDoor[i].gameObject.GetComponent<Image>().enabled = true;
                        NowDoor[i].gameObject.name = "L";
                        NowDoor[i].gameObject.GetComponent<RotateDoorMazeDoor>().Type = "L";
                        break;
                    case 'I':
                        NowDoor[i].gameObject.GetComponent<Image>().sprite = doorSprites[2];
                        NowDoor[i].gameObject.GetComponent<Image>().enabled = true;
                        NowDoor[i].gameObject.name = "I";
                        NowDoor[i].gameObject.GetComponent<RotateDoorMazeDoor>().Type = "I";
                        break;
                    case '.':
                        NowDoor[i].gameObject.GetComponent<Image>().enabled = false;
                        NowDoor[i].gameObject.name = ".";
                        break;
                }
                // Entry length encodes the starting angle. Three characters turn the door 90
                // degrees. Four characters with '1' or '2' second turn it 180 or 270, and any
                // other length resets it to 0. A four-character entry with another second
                // character keeps the previous rotation and R. R is set alongside the transform,
                // so the door's turning logic starts from the angle shown.
                if (currentRow.Length == 3)
                {
                    NowDoor[i].gameObject.transform.rotation = Quaternion.Euler(0, 0, 90);
                    NowDoor[i].gameObject.GetComponent<RotateDoorMazeDoor>().R = NowDoor[i].gameObject.GetComponent<RotateDoorMazeDoor>().R90;
                }
                else if (currentRow.Length == 4)
                {
                    if (currentRow[1] == '1')
                    {
                        NowDoor[i].gameObject.transform.rotation = Quaternion.Euler(0, 0, 180);
                        NowDoor[i].gameObject.GetComponent<RotateDoorMazeDoor>().R = NowDoor[i].gameObject.GetComponent<RotateDoorMazeDoor>().R180;
                    }
                    if (currentRow[1] == '2')
                    {
                        NowDoor[i].gameObject.transform.rotation = Quaternion.Euler(0, 0, 270);
                        NowDoor[i].gameObject.GetComponent<RotateDoorMazeDoor>().R = NowDoor[i].gameObject.GetComponent<RotateDoorMazeDoor>().R270;
                    }
                }
                else
                {
                    NowDoor[i].gameObject.transform.rotation = Quaternion.Euler(0, 0, 0);
                    NowDoor[i].gameObject.GetComponent<RotateDoorMazeDoor>().R = NowDoor[i].gameObject.GetComponent<RotateDoorMazeDoor>().R0;
                }
            }

            // Runs last, once the player tile, boxes and doors of this question are in place.
            player.GetComponent<RotateDoorMazePlayer>().CheckMove();
        }

        public void NextChangedQuestion()
        {
            // Always submits the answer as correct.
            StartCoroutine(SubmitAns(true));
        }

        IEnumerator SubmitAns(bool isAnsCorrect)
        {
            // The base class handles the answer click first. The coroutine then waits on
            // SubmitAnswer until it finishes.
            base.OnClickAnswer();
            yield return SubmitAnswer(isAnsCorrect);
        }

    }
}

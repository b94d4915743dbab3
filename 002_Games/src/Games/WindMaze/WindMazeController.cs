/*
 * Runs a 2D UI maze in which the player can move only with the wind. LoadQuestion reads "maze" as
 * rows of comma-separated single characters and "path" as links between tiles, and builds one
 * WindMazeTile per cell in a GridLayoutGroup. After one frame, once the layout has placed the
 * tiles, it draws the links and places the player. Move checks a click against the current tile
 * and lets WindMazePlayer animate the step. Landing on a wind-change tile flips the wind, and
 * reaching goalPos submits a correct answer.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;

namespace Games.WindMaze
{
    public class WindMazeController : IGameController
    {
        [SerializeField] private WindMazePlayer playerController;
        [SerializeField] private GameObject tileObj;
        [SerializeField] private GameObject maze;
        [SerializeField] private GridLayoutGroup mazeLayout;
        [SerializeField] private Transform playerTransform;
        /// <summary>
        /// Total maze area in UI units, divided among the columns and rows to get the cell size.
        /// </summary>
        [SerializeField] private const float mazeSizeX = 900;
        [SerializeField] private const float mazeSizeY = 660;
        [SerializeField] private Image leftWindImage;
        [SerializeField] private Image rightWindImage;
        [SerializeField] private LineRenderer linePrefab;

        /// <summary>
        /// Both are keyed by (column, row): tile holds the instantiated objects and tileController
        /// holds their WindMazeTile components.
        /// </summary>
        private Dictionary<Position, WindMazeTile> tileController;
        private Dictionary<Position, GameObject> tile;
        private int maxX;
        private int maxY;
        private float cellSizeX;
        private float cellSizeY;

        /// <summary>
        /// Set through SetPlayerPos and SetGoalPos; playerPos must be set before SetPlayerTransform
        /// reads it.
        /// </summary>
        private Position playerPos;
        private Position playerNextPos;
        private Position goalPos;
        private bool isWindFromLeft;
        private List<LineRenderer> lines;

        /// <summary>
        /// DestroyPreviousObjects hides the player and clears the old tiles, and the layout is
        /// enabled again so the new tiles get arranged.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            DestroyPreviousObjects();

            mazeLayout.enabled = true;

            List<object> mazeData = nextQuestion["maze"] as List<object>;

            maxY = mazeData.Count;
            // The column count is taken from the first row only.
            maxX = mazeData[0].ToString().Split(',').Length;

            tileController = new Dictionary<Position, WindMazeTile>();
            tile = new Dictionary<Position, GameObject>();
            lines = new List<LineRenderer>();
            Dictionary<Position, char> mazeDataInChar = new Dictionary<Position, char>();

            for (int i = 0; i < maxY; i++)
            {
                string[] row = mazeData[i].ToString().Split(',');
                for (int j = 0; j < maxX; j++)
                {
                    // Convert.ToChar requires each comma-separated entry to be exactly one
                    // character.
                    mazeDataInChar.Add(new Position(j, i), Convert.ToChar(row[j]));
                }
            }

            List<object> pathData = nextQuestion["path"] as List<object>;
            List<string> paths = new List<string>();
            for (int i = 0; i < pathData.Count; i++)
            {
                paths.Add(pathData[i].ToString());
            }

            // For example, 6 columns and 4 rows give cells of 150 by 165.
            cellSizeX = mazeSizeX / (float)maxX;
            cellSizeY = mazeSizeY / (float)maxY;

            MakeMazeTile(mazeDataInChar);
            isWindFromLeft = true;
            SetWind();
            // Both coroutines wait until the end of the frame, so the grid has positioned the
            // tiles before the lines and the player read their positions.
            StartCoroutine(WaitThenMakePaths(paths));
            StartCoroutine(SetPlayerTransform());
        }

        IEnumerator WaitThenMakePaths(List<string> pathData)
        {
            yield return new WaitForEndOfFrame();
            // The layout is switched off before the lines are parented under it.
            mazeLayout.enabled = false;
            MakePath(pathData);
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so childCount stays fixed while this loop
        /// runs.
        /// </summary>
        private void DestroyPreviousObjects()
        {
            playerController.gameObject.SetActive(false);
            for (int i = 0; i < maze.transform.childCount; i++)
            {
                Destroy(maze.transform.GetChild(i).gameObject);
            }
        }

        private void MakeMazeTile(Dictionary<Position, char> mazeDataInChar)
        {
            mazeLayout.constraintCount = maxX;
            mazeLayout.cellSize = new Vector2(cellSizeX, cellSizeY);

            for (int i = 0; i < maxY; i++)
            {
                for (int j = 0; j < maxX; j++)
                {
                    Position pos = new Position(j, i);
                    tile.Add(pos, Instantiate(tileObj, Vector3.zero, Quaternion.identity));
                    tile[pos].transform.SetParent(maze.transform, false);
                    tileController.Add(pos, tile[pos].GetComponent<WindMazeTile>());
                    tileController[pos].SetController(this);
                    tileController[pos].SetTilePos(pos);
                    tileController[pos].SetItem(mazeDataInChar[pos]);
                }
            }
        }

        /// <summary>
        /// Each path string links two tiles by single-digit coordinates: characters 0 and 1 are the
        /// origin's column and row, characters 3 and 4 are the target's, and character 2 is
        /// skipped. Each link is stored on both tiles, and a line is drawn between their world
        /// positions.
        /// </summary>
        private void MakePath(List<string> pathData)
        {
            foreach (var path in pathData)
            {
                Position originTilePos = new Position(int.Parse(path[0].ToString()), int.Parse(path[1].ToString()));
                Position toTilePos = new Position(int.Parse(path[3].ToString()), int.Parse(path[4].ToString()));

                WindMazeTile originTile = tileController[originTilePos];
                WindMazeTile toTile = tileController[toTilePos];

                originTile.paths.Add(toTilePos);
                toTile.paths.Add(originTilePos);
                
                LineRenderer line = Instantiate(linePrefab);
                line.gameObject.transform.SetParent(mazeLayout.transform);
                line.SetPosition(0, originTile.gameObject.transform.position);
                line.SetPosition(1, toTile.gameObject.transform.position);
                lines.Add(line);
            }
        }

        public void SetPlayerPos(Position pos)
        {
            playerPos = pos;
        }

        public void SetGoalPos(Position pos)
        {
            goalPos = pos;
        }

        private void SetRect(RectTransform rect, float cellSizeX, float cellSizeY, Vector2 vecPos)
        {
            rect.sizeDelta = new Vector2(cellSizeX, cellSizeY);
            rect.anchoredPosition = vecPos;
        }

        /// <summary>
        /// Sizes the player to one cell and places it at its start tile's anchored position;
        /// SetAsLastSibling draws it above the tiles.
        /// </summary>
        private IEnumerator SetPlayerTransform()
        {
            yield return new WaitForEndOfFrame();
            playerController.SetController(this);
            playerController.Init(playerPos);
            Vector2 playerRectPos = tileController[playerPos].Rect.anchoredPosition;
            SetRect(playerController.Rect, cellSizeX, cellSizeY, playerRectPos);
            playerTransform.SetAsLastSibling();
            playerController.gameObject.SetActive(true);
        }

        /// <summary>
        /// The step is tried only if no move is running and the current tile allows the target.
        /// MovePlayer can still refuse because of the wind, which shows as IsMoving staying false,
        /// and then playerPos is left unchanged. On success playerPos changes at once, before the
        /// animation ends.
        /// </summary>
        public void Move(WindMazeTile toTile)
        {
            if (!playerController.IsMoving && tileController[playerPos].IsMovable(toTile))
            {
                playerController.MovePlayer(toTile);
                if (!playerController.IsMoving)
                {
                    return;
                }
                playerPos = toTile.pos;
                if (toTile.IsWindChangeButton())
                {
                    ChangeWindDirection();
                }
                Debug.Log("now: " + playerPos.GetX() + ", " + playerPos.GetY());
            }
        }

        public void ChangeWindDirection()
        {
            if (isWindFromLeft)
            {
                isWindFromLeft = false;
            }
            else
            {
                isWindFromLeft = true;
            }
            SetWind();
        }

        public void SetWind()
        {
            leftWindImage.enabled = false;
            rightWindImage.enabled = false;
            if (isWindFromLeft)
            {
                leftWindImage.enabled = true;
            }
            else
            {
                rightWindImage.enabled = true;
            }
        }

        public bool IsWindFromleft()
        {
            return isWindFromLeft;
        }

        public bool CheckGoal(Position player)
        {
            return (playerPos.Equals(goalPos));
        }

        /// <summary>
        /// The goal hop and the answer submission start together rather than one after the other.
        /// </summary>
        public void NextChangedQuestion()
        {
            StartCoroutine(playerController.GoalAnimation());
            StartCoroutine(SubmitAns(true));
        }

        IEnumerator SubmitAns(bool isAnsCorrect)
        {
            base.OnClickAnswer();
            yield return base.SubmitAnswer(isAnsCorrect, null);
        }
    }
}

/*
 * Builds and runs one arrow-maze puzzle on a UI grid. LoadQuestion reads question["maze"] as a
 * list of rows of direction strings and clears the old grid. GameMazeConstruct then lays out tiles
 * with arrow cells between them while the GridLayoutGroup is on, and WaitAndSet freezes that
 * layout one frame later and places the player and goal. Tiles in allTiles and their objects in
 * squares share one row-major order, so CheckingBlock and TakePosition can turn (row, col) into
 * row * column count + col for ArrowMazePlayer. The first game plays a thief intro before the
 * player and goal pop in; later questions pop them in straight away, and reaching the goal leads
 * to NextChangedQuestion, which shows the caught image and submits a correct answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Games.ArrowMaze
{
    public class ArrowMazeController : IGameController
    {
        /// <summary>
        /// Prefabs made per grid cell: greenTile for maze tiles, arrow for the link between two
        /// neighbouring tiles, and empty for the filler cells at an odd grid row and odd grid
        /// column.
        /// </summary>
        [SerializeField]
        GameObject greenTile;
        [SerializeField]
        GameObject arrow;
        [SerializeField]
        GameObject empty;
        [SerializeField]
        GridLayoutGroup tileArea;
        [SerializeField]
        GameObject goal;
        /// <summary>
        /// Indexes used here: 0 and 1 alternate in ThiefAnimation, 2 is the caught image shown by
        /// GoalAnimation, and 3 is shown when the goal pops in.
        /// </summary>
        [SerializeField]
        GameObject[] goalImage;
        [SerializeField]
        GameObject player;
        /// <summary>
        /// Intro object with an Animator, played by StartAnimation and hidden once the intro ends.
        /// </summary>
        [SerializeField]
        GameObject thiefAnimation;

        /// <summary>
        /// Each holds [row, col] of the goal or player tile, worked out by SetPlayerGoalTranform
        /// and passed to ArrowMazePlayer.TrackingTile.
        /// </summary>
        private int[] goalTileNum = new int[2];
        private int[] playerTileNum = new int[2];
        /// <summary>
        /// Per-tile data parsed from one maze string: the letters s and g mark the player start and
        /// the goal, and l, u, d and r open the exit on that side.
        /// </summary>
        private class Tile
        {
            public string direction;
            public bool isPlayer;
            public bool isGoal;
            public int row;
            public int col;
            /// <summary>
            /// Indexed 0 left, 1 up, 2 down, 3 right, as set in CheckPlayerGoalTile. Every side
            /// starts closed and only letters in the tile's own string open it, so an edge opened
            /// from one tile stays closed from the other and acts as a one-way arrow.
            /// </summary>
            public bool[] blockDirection = new bool[] { true, true, true, true };

            /// <summary>
            /// True when side dir is closed; ArrowMazePlayer asks this through CheckingBlock before
            /// every step.
            /// </summary>
            public bool ArrowBlock(int dir)
            {
                return blockDirection[dir];
            }
        }
        /// <summary>
        /// maxColSize is the column count (the length of one row) and maxMazeRow is the row count.
        /// </summary>
        private int maxColSize;
        private int maxMazeRow;
        /// <summary>
        /// Width in layout units that the whole grid is fitted into; see the cell size sum in
        /// GameMazeConstruct.
        /// </summary>
        private float mazeDivision = 780;
        private float pgWidth;
        private float cellSize;
        /// <summary>
        /// True until the intro in StartAnimation has finished; while it is true, LoadQuestion
        /// leaves the pop-in animations to StartAnimation.
        /// </summary>
        private bool firstAnim = true;
        /// <summary>
        /// Handle to the live ThiefAnimation loop, kept so GoalPreStartAnim can stop it before
        /// starting another.
        /// </summary>
        private Coroutine thiefRoutine;

        /// <summary>
        /// allTiles holds only real tiles and squares holds their GameObjects, both in row-major
        /// order; arrows holds the link cells.
        /// </summary>
        IList<Tile> allTiles;
        GameObject obj;
        List<GameObject> squares = new List<GameObject>();
        List<GameObject> arrows = new List<GameObject>();

        public override void OnStartedGame()
        {
            base.OnStartedGame();
            StartCoroutine(StartAnimation());
        }

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            // Column count is taken from the first row only, so every row must have the same
            // number of strings.
            IList layout = question["maze"] as IList;
            IList oneLine = layout[0] as IList;
            // CleanUp must run before the new grid is built, since it destroys every child of
            // tileArea.
            CleanUp();
            maxMazeRow = layout.Count;
            maxColSize = oneLine.Count;
            arrows = new List<GameObject>();
            squares = new List<GameObject>();
            allTiles = new List<Tile>();
            // The layout group is on only while new cells are being added, so it can position
            // them; WaitAndSet turns it off again.
            tileArea.enabled = true;
            GameMazeConstruct(tileArea, question["maze"] as List<object>);
            // WaitAndSet needs a frame to pass so the layout has placed the new cells before their
            // positions are read.
            StartCoroutine(WaitAndSet());
            // On the first question StartAnimation still has to play the intro, and it starts
            // these animations itself afterwards.
            if (!firstAnim)
            {
                StartCoroutine(PlayerPreStartAnim());
                StartCoroutine(GoalPreStartAnim());
            }
        }

        /// <summary>
        /// Shrinks arrow cells to 80 %, then waits until the end of the frame so the
        /// GridLayoutGroup has placed every cell. It then disables the group so cell positions stay
        /// fixed, and puts the player and goal on their tiles.
        /// </summary>
        IEnumerator WaitAndSet()
        {
            for (int i = 0; i < arrows.Count; i++)
            {
                arrows[i].transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            }
            yield return new WaitForEndOfFrame();
            tileArea.enabled = false;
            SetPlayerGoalTranform();
        }

        /// <summary>
        /// Validates a maze layout and throws an Exception on a bad one, after copying the strings
        /// into the flat array line in row-major order. The first pass checks each side whose
        /// hasDirection flag is still unset: that side must lie on the grid border, or the
        /// neighbour on that side must carry the opposite letter, else MISSING LINK is thrown. The
        /// second pass throws when a letter points off the grid, or when two tiles point at each
        /// other across one edge, so no edge is marked from both sides.
        /// </summary>
        private void JsonCheck(List<object> layout)
        {
            string[] line = new string[maxColSize * maxMazeRow];
            int setLine = 0;
            // Indexed 0 r, 1 l, 2 u, 3 d, which is a different order from Tile.blockDirection.
            bool[] hasDirection = new bool[4];
            bool borderCheck = false;
            for (int i = 0; i < maxMazeRow; i++)
            {
                IList oneLine = layout[i] as IList;
                for (int j = 0; j < maxColSize; j++)
                {
                    line[setLine] = (string)oneLine[j];
                    setLine++;
                }
            }
            for (int i = 0; i < (maxColSize * maxMazeRow); i++)
            {
                borderCheck = false;
                char[] character = line[i].ToCharArray();
                Debug.Log(i);
                for (int g = 0; g < character.Length; g++)
                {
                    if (character[g] == 'r')
                    {
                        hasDirection[0] = true;
                    }
                    if (character[g] == 'l')
                    {
                        hasDirection[1] = true;
                    }
                    if (character[g] == 'u')
                    {
                        hasDirection[2] = true;
                    }
                    if (character[g] == 'd')
                    {
                        hasDirection[3] = true;
                    }
                }
                if (!hasDirection[0] && i > 0)
                {
                    borderCheck = true;
                    // A missing r is allowed on the last column, at indexes rowSize * maxColSize -
                    // 1; with 4 columns and 3 rows those are 3, 7 and 11.
                    for (int rowSize = 1; rowSize <= maxMazeRow; rowSize++)
                    {
                        if (i == (rowSize * maxColSize - 1))
                        {
                            hasDirection[0] = true;
                            borderCheck = false;
                            Debug.Log("border");
                            break;
                        }
                    }
                    if (borderCheck)
                    {
                        // Away from the border, the tile to the right must point back with l.
                        char[] nextCharacter = line[i + 1].ToCharArray();
                        for (int check = 0; check < nextCharacter.Length; check++)
                        {
                            if (nextCharacter[check] == 'l')
                            {
                                hasDirection[0] = true;
                                borderCheck = false;
                                Debug.Log("link0true");
                                break;
                            }
                        }
                        if (borderCheck)
                        {
                            throw new Exception("BAD JSON! MISSING LINK!");
                        }
                    }
                }
                if (!hasDirection[1] && i < (maxColSize * maxMazeRow))
                {
                    borderCheck = true;
                    // A missing l is allowed on the first column, at indexes rowSize * maxColSize,
                    // which are 0, 4 and 8 for 4 columns and 3 rows.
                    for (int rowSize = 0; rowSize < maxMazeRow; rowSize++)
                    {
                        if (i == (rowSize * maxColSize))
                        {
                            hasDirection[1] = true;
                            borderCheck = false;
                            Debug.Log("border");
                            break;
                        }
                    }
                    if (borderCheck)
                    {
                        // Away from the border, the tile to the left must carry r.
                        char[] preCharacter = line[i - 1].ToCharArray();
                        for (int check = 0; check < preCharacter.Length; check++)
                        {
                            if (preCharacter[check] == 'r')
                            {
                                hasDirection[1] = true;
                                borderCheck = false;
                                Debug.Log("link1true");
                                break;
                            }
                        }
                        if (borderCheck)
                        {
                            throw new Exception("BAD JSON! MISSING LINK!");
                        }
                    }
                }
                if (!hasDirection[2] && i > maxColSize)
                {
                    borderCheck = true;
                    // A missing u is allowed on the first row, at indexes below maxColSize.
                    for (int colSize = 0; colSize < maxColSize; colSize++)
                    {
                        if (i == colSize)
                        {
                            hasDirection[2] = true;
                            borderCheck = false;
                            Debug.Log("border");
                            break;
                        }
                    }
                    if (borderCheck)
                    {
                        // Away from the border, the tile one row up, maxColSize entries back, must
                        // carry d.
                        char[] previousCharacter = line[i - maxColSize].ToCharArray();
                        for (int check = 0; check < previousCharacter.Length; check++)
                        {
                            if (previousCharacter[check] == 'd')
                            {
                                hasDirection[2] = true;
                                borderCheck = false;
                                Debug.Log("link2true");
                                break;
                            }
                        }
                        if (borderCheck)
                        {
                            throw new Exception("BAD JSON! MISSING LINK!");
                        }
                    }
                }
                if (!hasDirection[3] && i < (maxColSize * (maxMazeRow - 1)))
                {
                    borderCheck = true;
                    // A missing d is allowed on the last row; with 4 columns and 3 rows that is
                    // indexes 8 to 11.
                    for (int colSize = 1; colSize <= maxColSize; colSize++)
                    {
                        if (i == (maxColSize * maxMazeRow - colSize))
                        {
                            hasDirection[3] = true;
                            borderCheck = false;
                            Debug.Log("border");
                            break;
                        }
                    }
                    if (borderCheck)
                    {
                        // Away from the border, the tile one row down must carry u.
                        char[] forwardCharacter = line[i + maxColSize].ToCharArray();
                        for (int check = 0; check < forwardCharacter.Length; check++)
                        {
                            Debug.Log(forwardCharacter[check]);
                            if (forwardCharacter[check] == 'u')
                            {
                                hasDirection[3] = true;
                                borderCheck = false;
                                Debug.Log("link3true");
                                break;
                            }
                        }
                        if (borderCheck)
                        {
                            throw new Exception("BAD JSON! MISSING LINK!");
                        }
                    }
                }
            }
            // Second pass: the letters actually present on each tile.
            for (int i = 0; i < maxColSize * maxMazeRow; i++)
            {
                foreach (char j in line[i].ToCharArray())
                {
                    switch (j)
                    {
                        case 'r':
                            // The very last tile has no line[i + 1], so the neighbour check is
                            // skipped for it.
                            if (i < (maxColSize * maxMazeRow - 1))
                            {
                                char[] forwardCharacter = line[i + 1].ToCharArray();
                                for(int k = 0; k < forwardCharacter.Length; k++)
                                {
                                    if (forwardCharacter[k] == 'l')
                                    {
                                        throw new Exception("BAD JSON!");
                                    }
                                }
                            }
                            if (BorderTileCheck(i, 'r'))
                            {
                                throw new Exception("BAD JSON!");
                            }
                            break;
                        case 'l':
                            if (BorderTileCheck(i, 'l'))
                            {
                                throw new Exception("BAD JSON!");
                            }
                            break;
                        case 'u':
                            if (BorderTileCheck(i, 'u'))
                            {
                                throw new Exception("BAD JSON!");
                            }
                            break;
                        case 'd':
                            // Only tiles above the last row have a tile below them at i +
                            // maxColSize.
                            if (i < (maxColSize * (maxMazeRow - 1)))
                            {
                                char[] forwardCharacter = line[i + maxColSize].ToCharArray();
                                for (int k = 0; k < forwardCharacter.Length; k++)
                                {
                                    if (forwardCharacter[k] == 'u')
                                    {
                                        throw new Exception("BAD JSON!");
                                    }
                                }
                            }
                            if (BorderTileCheck(i, 'd'))
                            {
                                throw new Exception("BAD JSON!");
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when flat index num lies on the edge that dir points at, so a letter there
        /// would lead off the grid. With 3 rows and 4 columns, r matches 3, 7 and 11, l matches 0,
        /// 4 and 8, u matches 0 to 3, and d matches 8 to 11. Any other dir gives false.
        /// </summary>
        private bool BorderTileCheck(int num, char dir)
        {
            bool returnBool = false;
            switch (dir)
            {
                case 'r':
                    for(int rowNum = 1; rowNum <= maxMazeRow; rowNum++)
                    {
                        if (num == (rowNum * maxColSize - 1))
                        {
                            returnBool = true;
                        }
                    }
                    break;
                case 'l':
                    for (int rowNum = 0; rowNum < maxMazeRow; rowNum++)
                    {
                        if (num == (rowNum * maxColSize))
                        {
                            returnBool = true;
                        }
                    }
                    break;
                case 'u':
                    for (int colNum = 0; colNum < maxColSize; colNum++)
                    {
                        if(num == colNum)
                        {
                            returnBool = true;
                        }
                    }
                    break;
                case 'd':
                    for (int colNum = 1; colNum <= maxColSize; colNum++)
                    {
                        if (num == (maxColSize * maxMazeRow) - colNum)
                        {
                            returnBool = true;
                        }
                    }
                    break;
                default:
                    returnBool = false;
                    break;
            }
            return returnBool;
        }

        /// <summary>
        /// Instantiates a grid of (2 * columns - 1) by (2 * rows - 1) cells in row-major order into
        /// the layout group. An even grid row and even grid column hold a tile, an even row and odd
        /// column hold a horizontal arrow, an odd row and even column hold a vertical arrow, and
        /// odd/odd cells hold empty filler. Here colSize holds the number of rows and rowSize the
        /// number of columns.
        /// </summary>
        private void GameMazeConstruct(GridLayoutGroup layoutTileGroup, List<object> layout)
        {
            int colSize = layout.Count;
            IList oneLine = layout[0] as IList;
            int rowSize = oneLine.Count;
            int colLocate = 0;
            int rowLocate = 0;
            // tilePosRow and tilePosCol pick the maze string that an arrow reads; tilerow counts
            // the column of the next tile.
            int tilePosCol = 0;
            int tilePosRow = 0;
            string checker = string.Empty;
            int tilerow = 0;

            // Cell size is chosen so the grid spans exactly mazeDivision: 2n - 1 cells that
            // overlap by 0.1 cell at each of the 2n - 2 gaps give a width of cellSize * (1.8n -
            // 0.8). With 5 columns this is 780 / 8.2 ≈ 95.1, and 9 * 95.1 - 8 * 9.51 ≈ 780.
            cellSize = mazeDivision / ((rowSize * 1.8f) - 0.8f);
            layoutTileGroup.constraintCount = rowSize * 2 - 1;
            layoutTileGroup.cellSize = new Vector2(cellSize, cellSize);
            layoutTileGroup.spacing = new Vector2(-0.1f * cellSize, -0.1f * cellSize);
            // Runs once per grid cell; with 3 rows and 4 columns that is 7 * 5 = 35 cells.
            for (int i = 0; i < ((rowSize * 2 - 1) * (colSize * 2 - 1)); i++)
            {
                // checker is read for every cell but only the arrow branches use it; tiles read
                // their string through CheckPlayerGoalTile.
                oneLine = layout[tilePosRow] as IList;
                checker = (string)oneLine[tilePosCol];
                if (rowLocate % 2 == 0)
                {   //rowLocate로 풀 생성 시, 행이 짝수일 때
                    if (colLocate % 2 == 0)
                    {   //colLocate로 풀 생성 시, 열이 짝수일 때
                        obj = Instantiate(greenTile);
                        // A tile is added to allTiles and squares in the same step, so both keep
                        // the same index.
                        allTiles.Add(new Tile());
                        CheckPlayerGoalTile(oneLine as List<object>, tilePosRow, tilerow);
                        squares.Add(obj);
                        // tilerow wraps to 0 after the last column, which gives the column of the
                        // next tile.
                        if (tilerow >= rowSize - 1)
                        {
                            tilerow = 0;
                        }
                        else               
                        {
                            tilerow++;
                        }
                    }
                    else
                    {   //colLocate로 풀 생성 시, 열이 홀수일 때
                        obj = Instantiate(arrow);
                        // A horizontal arrow takes its direction from the tile on its left.
                        obj.transform.localEulerAngles = new Vector3(0, 0, CheckArrow(checker, 1));
                        arrows.Add(obj);
                        // Horizontal arrows exist only for columns 0 to rowSize - 2, so the index
                        // wraps after the second-to-last column.
                        if (tilePosCol >= rowSize - 2)
                        {
                            tilePosCol = 0;
                        }
                        else
                        {
                            tilePosCol++;
                        }
                    }
                }
                else
                {   //rowLocate로 풀 생성 시, 행이 홀수일 때
                    if (colLocate % 2 == 0)
                    {   //colLocate로 풀 생성 시, 열이 짝수일 때
                        obj = Instantiate(arrow);
                        // A vertical arrow takes its direction from the tile above it.
                        obj.transform.localEulerAngles = new Vector3(0, 0, CheckArrow(checker, 2));
                        arrows.Add(obj);
                        // After the last vertical arrow of a band, tilePosRow moves to the next
                        // maze row, so the next even grid row reads that row.
                        if (tilePosCol >= rowSize - 1)
                        {
                            tilePosCol = 0;
                            tilePosRow++;
                        }
                        else
                        {
                            tilePosCol++;
                        }
                    }
                    else
                    {   //colLocate로 풀 생성 시, 열이 홀수일 때
                        obj = Instantiate(empty);
                    }
                }
                // Advances the grid column and wraps to a new grid row after 2 * columns - 1
                // cells.
                colLocate++;
                if(colLocate >= (rowSize * 2 - 1))
                {
                    rowLocate++;
                    colLocate = 0;
                }
                // SetParent keeps the world transform by default, so scale and position are reset
                // to sit correctly under the layout group.
                obj.transform.SetParent(layoutTileGroup.transform);
                obj.transform.localScale = new Vector3(1f, 1f, 1f);
                obj.transform.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// Returns the z rotation of an arrow cell from one tile's string. Key 1 (horizontal) gives
        /// 0 if the string has r and 180 otherwise, so "rd" gives 0 and "ul" gives 180. Key 2
        /// (vertical) gives -90 if the string has d and 90 otherwise. An empty string or any other
        /// key gives 0.
        /// </summary>
        private int CheckArrow(string arrDir, int key)
        {
            char[] check = arrDir.ToCharArray();
            int angle = 0;
            switch (key)
            {
                case 1:
                    for (int i = 0; i < check.Length; i++)
                    {
                        if (check[i] == 'r')
                        {
                            angle = 0;
                            break;
                        }
                        else
                        {
                            angle = 180;
                        }
                    }
                        break;
                case 2:
                    for (int i = 0; i < check.Length; i++)
                    {
                        if (check[i] == 'd')
                        {
                            angle = -90;
                            break;
                        }
                        else
                        {
                            angle = 90;
                        }
                    }
                    break;
                default:
                    break;
            }
            return angle;
        }

        /// <summary>
        /// Fills in the Tile just added to allTiles from dirList[col] and stores its row and
        /// column. It flags s as the player start and g as the goal, and opens one side for each l,
        /// u, d and r; other characters are ignored.
        /// </summary>
        private void CheckPlayerGoalTile(List<object> dirList, int row, int col)
        {
            allTiles[allTiles.Count - 1].direction = (string)dirList[col];
            allTiles[allTiles.Count - 1].row = row;
            allTiles[allTiles.Count - 1].col = col;
            foreach (char j in allTiles[allTiles.Count - 1].direction.ToCharArray())
            {
                switch (j)
                {
                    case 's':
                        allTiles[allTiles.Count - 1].isPlayer = true;
                        break;
                    case 'g':
                        allTiles[allTiles.Count - 1].isGoal = true;
                        break;
                    case 'l':
                        allTiles[allTiles.Count - 1].blockDirection[0] = false;
                        break;
                    case 'u':
                        allTiles[allTiles.Count - 1].blockDirection[1] = false;
                        break;
                    case 'd':
                        allTiles[allTiles.Count - 1].blockDirection[2] = false;
                        break;
                    case 'r':
                        allTiles[allTiles.Count - 1].blockDirection[3] = false;
                        break;
                    default:
                        break;
                }
            }
        }

        IEnumerator SubmitAns(bool isAnsCorrect)
        {
            OnClickAnswer();
            yield return SubmitAnswer(isAnsCorrect);
        }

        /// <summary>
        /// Plays the thief intro only on the first call: the background animation starts from its
        /// beginning, the siren plays at 0.85 s, and the intro is hidden 2 s later. After that, and
        /// straight away on later calls, the player and goal pop in.
        /// </summary>
        IEnumerator StartAnimation()
        {
            if (firstAnim)
            {
                thiefAnimation.GetComponent<Animator>().Play("Background", -1, 0f);
                yield return new WaitForSeconds(0.85f);
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_POLICE_SIREN);
                yield return new WaitForSeconds(2);
                thiefAnimation.gameObject.SetActive(false);
                firstAnim = false;
            }
            StartCoroutine(PlayerPreStartAnim());
            StartCoroutine(GoalPreStartAnim());
        }

        /// <summary>
        /// Plays the siren and swaps the goal images and the player for the caught image
        /// goalImage[2].
        /// </summary>
        IEnumerator GoalAnimation(GameObject go)
        {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_POLICE_SIREN);
            goalImage[3].gameObject.SetActive(false);
            goalImage[0].gameObject.SetActive(false);
            goalImage[1].gameObject.SetActive(false);
            player.gameObject.SetActive(false);
            goalImage[2].gameObject.SetActive(true);
            yield return new WaitForSeconds(1);
        }

        /// <summary>
        /// Called by ArrowMazePlayer.CheckTile when the player reaches the goal tile; the caught
        /// animation and the correct-answer submission run side by side.
        /// </summary>
        public void NextChangedQuestion()
        {
            StartCoroutine(GoalAnimation(player));
            StartCoroutine(SubmitAns(true));
        }

        /// <summary>
        /// Sizes the player and goal from cellSize, moves them onto the squares of the start and
        /// goal tiles, and works out their (row, col). Both start at scale 0 so the pop-in
        /// animations can grow them, and PlayerMoving(true) locks input until PlayerPreStartAnim
        /// unlocks it.
        /// </summary>
        void SetPlayerGoalTranform()
        {
            int rowNum = 0;
            int colNum = 0;
            player.transform.localScale = new Vector3(0, 0, 0);
            goal.transform.localScale = new Vector3(0, 0, 0);
            // Sizes are given per 100 units of cell, so a cell of 95.1 gives a player of about 127
            // by 101.
            player.GetComponent<RectTransform>().sizeDelta = new Vector2(133.57f * cellSize / 100f, 106.41f * cellSize / 100f);
            goal.GetComponent<RectTransform>().sizeDelta = new Vector2(117.94f * cellSize / 100f, 117.94f * cellSize / 100f);
            // Row and column are counted tile by tile up to the first player tile; with 4 columns,
            // a player at index 6 stops at row 1, column 2.
            for (int i = 0; i < allTiles.Count; i++)
            {
                if (allTiles[i].isPlayer)
                {
                    player.transform.localPosition = squares[i].transform.localPosition;
                    break;
                }
                else
                {
                    if(colNum >= (maxColSize - 1))
                    {
                        colNum = 0;
                        rowNum++;
                    }
                    else
                    {
                        colNum++;
                    }
                }
            }
            playerTileNum[0] = rowNum;
            playerTileNum[1] = colNum;
            rowNum = 0;
            colNum = 0;
            // Same count for the first goal tile.
            for (int i = 0; i < allTiles.Count; i++)
            {
                if (allTiles[i].isGoal)
                {
                    goal.transform.localPosition = squares[i].transform.localPosition;
                    break;
                }
                else
                {
                    if (colNum >= (maxColSize - 1))
                    {
                        colNum = 0;
                        rowNum++;
                    }
                    else
                    {
                        colNum++;
                    }
                }
            }
            goalTileNum[0] = rowNum;
            goalTileNum[1] = colNum;
            player.GetComponent<ArrowMazePlayer>().PlayerMoving(true);
            player.gameObject.SetActive(true);
            // Hands the start tile, goal tile and grid size to the player, whose moves then go
            // through CheckingBlock and TakePosition.
            player.GetComponent<ArrowMazePlayer>().TrackingTile(goalTileNum[0], goalTileNum[1], playerTileNum[0], playerTileNum[1], maxMazeRow, maxColSize);
            player.gameObject.SetActive(true);
            goal.gameObject.SetActive(true);
            player.GetComponent<ArrowMazePlayer>().PlayerStartAnim();
        }

        /// <summary>
        /// Waits for the end of the frame, then over 0.2 s grows the player from scale 0 to 1 while
        /// tweening its local y by pgWidth * 2. Once that is done, ResetPlayer records the settled
        /// position as the first undo entry and input is unlocked.
        /// </summary>
        public IEnumerator PlayerPreStartAnim()
        {
            yield return new WaitForEndOfFrame();
            iTween.MoveTo(player.gameObject, iTween.Hash("position", new Vector3(player.transform.localPosition.x, player.transform.localPosition.y + (pgWidth * 2), 0), "islocal", true, "time", 0.2f));
            iTween.ScaleTo(player.gameObject, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.2f));
            yield return new WaitForSeconds(0.2f);
            player.GetComponent<ArrowMazePlayer>().ResetPlayer();
            player.GetComponent<ArrowMazePlayer>().PlayerMoving(false);
        }

        /// <summary>
        /// Shows goalImage[3] and pops the goal in the same way as the player. It then restarts the
        /// thief loop, stopping any earlier loop first so only one runs.
        /// </summary>
        public IEnumerator GoalPreStartAnim()
        {
            yield return new WaitForEndOfFrame();
            goalImage[3].gameObject.SetActive(true);
            iTween.MoveTo(goal.gameObject, iTween.Hash("position", new Vector3(goal.transform.localPosition.x, goal.transform.localPosition.y + (pgWidth * 2), 0), "islocal", true, "time", 0.2f));
            iTween.ScaleTo(goal.gameObject, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.2f));
            if (thiefRoutine != null)
            {
                StopCoroutine(thiefRoutine);
            }
            thiefRoutine = StartCoroutine(ThiefAnimation());
        }

        /// <summary>
        /// Finds the tile at (row, col) through the row-major index row * maxColSize + col and
        /// reports whether side dir (0 left, 1 up, 2 down, 3 right) is closed; with 4 columns, (2,
        /// 1) is tile 9.
        /// </summary>
        public bool CheckingBlock(int dir, int row, int col)
        {
            int result = (row * maxColSize) + col;
            return allTiles[result].ArrowBlock(dir);
        }

        /// <summary>
        /// Local position of the square at (row, col), indexed like CheckingBlock; it is only
        /// meaningful after WaitAndSet has frozen the layout.
        /// </summary>
        public Vector3 TakePosition(int row, int col)
        {
            int result = (row * maxColSize) + col;
            return squares[result].transform.localPosition;
        }

        /// <summary>
        /// Swaps goalImage[1] for goalImage[0] after 0.5 s and back after another 0.5 s, then
        /// starts a fresh copy of itself and stores it in thiefRoutine. The loop runs until the
        /// handle held there is stopped.
        /// </summary>
        public IEnumerator ThiefAnimation()
        {
            yield return new WaitForSeconds(0.5f);
            goalImage[1].gameObject.SetActive(false);
            goalImage[0].gameObject.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            goalImage[0].gameObject.SetActive(false);
            goalImage[1].gameObject.SetActive(true);
            thiefRoutine = StartCoroutine(ThiefAnimation());
        }

        /// <summary>
        /// Hides the caught image, the player and the goal, and destroys every child of tileArea,
        /// which are the cells made by GameMazeConstruct.
        /// </summary>
        void CleanUp()
        {
            goalImage[2].gameObject.SetActive(false);
            player.gameObject.SetActive(false);
            goal.gameObject.SetActive(false);
            foreach (Transform children in tileArea.transform)
            {
                Destroy(children.gameObject);
            }
        }
    }
}

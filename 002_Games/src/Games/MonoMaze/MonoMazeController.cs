/*
 * Builds a maze board from a list of row strings and runs the path-drawing game on it.
 * LoadQuestion clears the previous board, sizes the tiles and the board, and fills a cell-type
 * table and the GridItem grid from each character. It then instantiates one node per cell and the
 * horizontal and vertical trail segments between neighbours. Each touch on a node arrives through
 * SelectNode, which starts a path on a start/goal node, extends it by one orthogonal step when the
 * colour fits a repeating red, red, blue cycle, shows a miss for a wrong colour, or undoes the
 * last step when the current node is tapped again. GameChecker holds the path as three parallel
 * lists that RecordGrid appends to and CancelNode trims together, and reaching another start/goal
 * node plays the goal animation and submits a correct answer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

namespace Games.MonoMaze
{
    public class MonoMazeController : IGameController
    {
        [Space]

        [Header("Game Objects")]
        [SerializeField] private GameObject GameBoard;
        /// <summary>
        /// Parent of the cell objects; its GridLayoutGroup places the cells, and its children are
        /// destroyed at the start of each load.
        /// </summary>
        [SerializeField] private GameObject Nodes;
        /// <summary>
        /// Prefab for one non-blank cell; child 0 carries the NodeBehavior touch handler and child
        /// 2 carries the Animator that SelectNode drives.
        /// </summary>
        [SerializeField] private GameObject Node;
        /// <summary>
        /// Parents of the horizontal and vertical trail segments, each laid out by its own
        /// GridLayoutGroup in CreateLines.
        /// </summary>
        [SerializeField] private GameObject HLines;
        [SerializeField] private GameObject VLines;
        /// <summary>
        /// Segment prefabs cloned by NodeTrails; child 1 holds the Animator driven by the ConnectTo
        /// integer, and CreateLines hides children 0 and 1 next to blank cells.
        /// </summary>
        [SerializeField] private GameObject HLine;
        [SerializeField] private GameObject VLine;

        /// <summary>
        /// Cell objects indexed [column, row]. Blank cells hold a placeholder named "empty", so
        /// every slot is filled and the grid layout lines up. NodeBehavior searches this array to
        /// turn a touched object back into coordinates.
        /// </summary>
        [HideInInspector] public GameObject[,] ArrNodes;

        /// <summary>
        /// Keyed by "x-y" strings from GetKey4CellTypeTable and holding only non-blank cells, so a
        /// missing key marks a blank position.
        /// </summary>
        private Dictionary<string, CellType> cellTypeTable;
        private GameObject[] cellTypeObjects;
        private bool[] hasAlreadyVisited;

        /// <summary>
        /// Side length of a cell in layout units, set from the smaller board dimension by
        /// SetTileSize; it stays 0 for sizes outside 3 to 7 because InitializeStates resets it
        /// first.
        /// </summary>
        private float tileSideSize = 0;
        private int maxCol;
        private int maxRow;

        private Vector3 constMazeCenterPosition = new Vector3(0, 0, 0);
        /// <summary>
        /// Start/goal nodes, collected as they are created so TurnOffEndNodes can stop their
        /// warm-up animation once a path begins.
        /// </summary>
        private List<GameObject> EndNodes = new List<GameObject>();
        private bool onMovingAnimation = false;
        private int defaultCellSize = 200;

        public GridItem gridItem;
        public NodeTrails nodeTrails;
        public GameChecker gameChecker;

        /// <summary>
        /// Expects question["maze"] to be a list of row strings with one character per cell; a
        /// space leaves the cell blank, and any character ToCellType does not know makes it throw.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            IList mazeTable = (IList)question["maze"];

            // Clears the previous board and path state before anything new is built, so stale
            // nodes and table keys cannot mix with this maze.
            InitializeStates();

            // These locals shadow the fields of the same names. The width is the longest row, so
            // for rows "r.b" and "rb" maxCol is 3 and the missing cell at (2, 1) stays blank.
            int maxRow = mazeTable.Count;
            int maxCol = 0;
            string table_str;

            for (int i = 0; i < maxRow; i++)
            {
                table_str = (string)mazeTable[i];
                char[] table_row = table_str.ToCharArray();
                maxCol = (maxCol < table_row.Length) ? table_row.Length : maxCol;
            }

            // Copied into the fields because CreateMazeObject and HasAlreadyVisited read the field
            // values.
            this.maxCol = maxCol;
            this.maxRow = maxRow;

            SetTileSize(maxCol, maxRow);
            AdjustBoardSize(maxCol, maxRow);
            // Must run before the table loop below, which writes into the GridItem created here,
            // and before CreateLines, which uses the NodeTrails segments.
            InitializeNodeArray(maxCol, maxRow);

            for (int y = 0; y < maxRow; y++)
            {
                table_str = (string)mazeTable[y];
                char[] table_row = table_str.ToCharArray();
                for (int x = 0; x < table_row.Length; x++)
                {
                    Add2CellTypeTable(x, y, table_row[x]);
                }
            }

            // Nodes come before lines because CreateLines reads the "empty" names of the
            // placeholders to decide which segments to hide.
            CreateMazeObject();
            CreateLines(maxCol, maxRow);
        }

        //
        //　新ゲーム前に配列を準備
        //
        private void InitializeNodeArray(int maxCol, int maxRow)
        {
            ArrNodes = new GameObject[maxCol, maxRow];
            gridItem = new GridItem(maxCol, maxRow);
            // Instantiates every trail segment right away: one fewer column of horizontal segments
            // and one fewer row of vertical segments than there are cells.
            nodeTrails = new NodeTrails(maxCol, maxRow, HLine, VLine, HLines, VLines);
        }

        //
        //　新しいゲームの前に状態を初期化
        //
        private void InitializeStates()
        {
            // A fresh GameChecker empties the recorded path, so the first touch on the new board
            // goes through the start-only branch of SelectNode.
            gameChecker = new GameChecker();
            cellTypeTable = new Dictionary<string, CellType>();

            tileSideSize = 0;

            onMovingAnimation = false;

            DestroyNodesandLines();

            EndNodes.Clear();
        }

        /// <summary>
        /// Sets a fixed board size for each supported column-by-row pair, such as 844 by 736 for a
        /// 3 by 3 maze; any other pair leaves the board at its current size.
        /// </summary>
        private void AdjustBoardSize(int maxCol, int maxRow)
        {
            RectTransform boardRect = GameBoard.GetComponent<RectTransform>();

            if (maxCol == 3 && maxRow == 3)
            {
                boardRect.sizeDelta = new Vector2(844f, 736f);
            }
            else if (maxCol == 4 && maxRow == 3)
            {
                boardRect.sizeDelta = new Vector2(900f, 736f);
            }
            else if (maxCol == 4 && maxRow == 4)
            {
                boardRect.sizeDelta = new Vector2(948f, 774f);
            }
            else if (maxCol == 5 && maxRow == 4)
            {
                boardRect.sizeDelta = new Vector2(948f, 774f);
            }
            else if (maxCol == 5 && maxRow == 5)
            {
                boardRect.sizeDelta = new Vector2(890f, 820f);
            }
            else if (maxCol == 6 && maxRow == 5)
            {
                boardRect.sizeDelta = new Vector2(966f, 830f);
            }
            else if (maxCol == 6 && maxRow == 6)
            {
                boardRect.sizeDelta = new Vector2(1034f, 900f);
            }
            else if (maxCol == 7 && maxRow == 6)
            {
                boardRect.sizeDelta = new Vector2(1034f, 900f);
            }
            else if (maxCol == 7 && maxRow == 7)
            {
                boardRect.sizeDelta = new Vector2(980f, 880f);
            }
            else if (maxCol == 8 && maxRow == 7)
            {
                boardRect.sizeDelta = new Vector2(1034f, 900f);
            }
        }

        /// <summary>
        /// Maps a maze character to a cell colour. 's', 'g' and 'R' give a red start/goal; 'G' and
        /// 'B' give a blue one; '.' and 'r' give plain red; '*' and 'b' give plain blue. The match
        /// is case-sensitive, so 'S' throws.
        /// </summary>
        private CellType ToCellType(char cellSym)
        {
            switch (cellSym)
            {
                case 's': return CellType.StartGoalRed;
                case 'g': return CellType.StartGoalRed;
                case 'G': return CellType.StartGoalBlue;
                case '.': return CellType.Red;

                case '*': return CellType.Blue;
                
                case 'r': return CellType.Red;
                case 'b': return CellType.Blue;

                case 'R': return CellType.StartGoalRed;
                case 'B': return CellType.StartGoalBlue;
            }

            throw new NotImplementedException("Unknown character: " + cellSym);
        }

        /// <summary>
        /// Blanks get no table entry and keep the enum's default value in gridItem.cellType.
        /// Dictionary.Add would throw on a repeated key, but each position is visited once per
        /// load.
        /// </summary>
        private void Add2CellTypeTable(int posx, int posy, char cellSym)
        {
            if (cellSym == ' ') return;

            CellType cell = ToCellType(cellSym);

            string key = GetKey4CellTypeTable(posx, posy);

            cellTypeTable.Add(key, cell);

            gridItem.cellType[posx, posy] = cell;
        }

        private string GetKey4CellTypeTable(int posx, int posy)
        {
            // Builds keys like "3-1" for column 3, row 1; the dash keeps (1, 23) and (12, 3)
            // apart.
            return string.Empty + posx + "-" + posy;
        }

        /// <summary>
        /// Picks the smaller of the two dimensions. An 8 by 7 maze gives 7 and a side of 200 - 76 =
        /// 124; a 5 by 4 maze gives 4 and a side of 190.
        /// </summary>
        private void SetTileSize(int maxCol, int maxRow)
        {
            int max = maxCol < maxRow ? maxCol : maxRow;

            if (max == 3)
            {
                tileSideSize = defaultCellSize;
            }
            else if (max == 4)
            {
                tileSideSize = defaultCellSize - 10;
            }
            else if (max == 5)
            {
                tileSideSize = defaultCellSize - 38;
            }
            else if (max == 6)
            {
                tileSideSize = defaultCellSize - 54;
            }
            else if (max == 7)
            {
                tileSideSize = defaultCellSize - 76;
            }
        }

        //
        //　ノードを生成してCellを初期化
        //
        private void CreateMazeObject()
        {
            GameObject goMainGrid = Nodes;

            // Sized for one entry per cell; HasAlreadyVisited indexes its array as x + y * maxCol.
            cellTypeObjects = new GameObject[maxCol * maxRow];
            hasAlreadyVisited = new bool[maxCol * maxRow];

            GridLayoutGroup mainGrid = goMainGrid.GetComponent<GridLayoutGroup>();

            mainGrid.cellSize = new Vector2(tileSideSize, tileSideSize);
            // constraintCount is set to the column count, so children added in the row-by-row
            // order of the loops below land at their (x, y) slots.
            mainGrid.constraintCount = maxCol;

            CellType cell;
            for (int posy = 0; posy < maxRow; posy++)
            {
                for (int posx = 0; posx < maxCol; posx++)
                {
                    if (!this.TryGetCellTypeValue(posx, posy, out cell))
                    {
                        // A blank cell still needs a RectTransform object so the layout keeps its
                        // slot. The "empty" name is what CreateLines tests to hide the
                        // neighbouring segments.
                        ArrNodes[posx, posy] = new GameObject();
                        ArrNodes[posx, posy].name = "empty";
                        ArrNodes[posx, posy].transform.localPosition = Vector3.zero;
                        ArrNodes[posx, posy].AddComponent<RectTransform>();
                    }
                    else
                    {
                        ArrNodes[posx, posy] = this.CreateCellTypeObject(gridItem.cellType[posx, posy], posx, posy);
                    }

                    ArrNodes[posx, posy].transform.SetParent(goMainGrid.transform);
                }
            }

            // Keeps the node grid under the board; resetting scale and position then centres it at
            // constMazeCenterPosition, the origin.
            goMainGrid.transform.SetParent(GameBoard.transform);

            goMainGrid.transform.localScale = Vector3.one;
            goMainGrid.transform.localPosition = constMazeCenterPosition;
        }

        private void CreateLines(int maxCol, int maxRow)
        {
            // Horizontal segments sit between columns, so their grid has maxCol - 1 per row.
            // Vertical segments sit between rows and keep maxCol per row.
            GridLayoutGroup HGrid = HLines.GetComponent<GridLayoutGroup>();
            HGrid.cellSize = new Vector2(tileSideSize, tileSideSize);
            HGrid.constraintCount = maxCol - 1;
            GridLayoutGroup VGrid = VLines.GetComponent<GridLayoutGroup>();
            VGrid.cellSize = new Vector2(tileSideSize, tileSideSize);
            VGrid.constraintCount = maxCol;

            // 端っこに罫線を引かない
            for (int i = 0; i < ArrNodes.GetLength(1); i++)
            {
                for (int j = 0; j < ArrNodes.GetLength(0); j++)
                {
                    // For a blank cell at (j, i), hides both children of hTrails[j-1, i],
                    // hTrails[j, i], vTrails[j, i-1] and vTrails[j, i]. Sides on the board edge
                    // have no segment and are skipped.
                    if (ArrNodes[j, i].name == "empty")
                    {
                        if (j != 0)
                        {
                            nodeTrails.hTrails[j - 1, i].transform.GetChild(0).gameObject.SetActive(false);
                            nodeTrails.hTrails[j - 1, i].transform.GetChild(1).gameObject.SetActive(false);
                        }
                        if (j != ArrNodes.GetLength(0) - 1)
                        {
                            nodeTrails.hTrails[j, i].transform.GetChild(0).gameObject.SetActive(false);
                            nodeTrails.hTrails[j, i].transform.GetChild(1).gameObject.SetActive(false);
                        }
                        if (i != 0)
                        {
                            nodeTrails.vTrails[j, i - 1].transform.GetChild(0).gameObject.SetActive(false);
                            nodeTrails.vTrails[j, i - 1].transform.GetChild(1).gameObject.SetActive(false);
                        }
                        if (i != ArrNodes.GetLength(1) - 1)
                        {
                            nodeTrails.vTrails[j, i].transform.GetChild(0).gameObject.SetActive(false);
                            nodeTrails.vTrails[j, i].transform.GetChild(1).gameObject.SetActive(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Destroy only takes effect after the current frame, so childCount stays constant while
        /// each loop walks all the children.
        /// </summary>
        private void DestroyNodesandLines()
        {
            if (Nodes.transform.childCount > 0)
            {
                for (int i = 0; i < Nodes.transform.childCount; i++)
                {
                    Destroy(Nodes.transform.GetChild(i).gameObject);
                }
            }
            if (HLines.transform.childCount > 0)
            {
                for (int i = 0; i < HLines.transform.childCount; i++)
                {
                    Destroy(HLines.transform.GetChild(i).gameObject);
                }
            }
            if (VLines.transform.childCount > 0)
            {
                for (int i = 0; i < VLines.transform.childCount; i++)
                {
                    Destroy(VLines.transform.GetChild(i).gameObject);
                }
            }
        }

        //
        //　指定のセルの種類を取得
        //
        private bool TryGetCellTypeValue(int posx, int posy, out CellType val)
        {
            string key = GetKey4CellTypeTable(posx, posy);

            return cellTypeTable.TryGetValue(key, out val);
        }

        /// <summary>
        /// Reads the flat array at x + y * maxCol; for example, (2, 1) on a 4-column board is index
        /// 6. A missing array or an index past its end counts as not visited.
        /// </summary>
        private bool HasAlreadyVisited(int posx, int posy)
        {
            int index = posx + posy * maxCol;

            if (hasAlreadyVisited == null)
            {
                return false;
            }
            else if (hasAlreadyVisited.Length <= index)
            {
                return false;
            }

            return hasAlreadyVisited[index];
        }

        /// <summary>
        /// Instantiating with worldPositionStays false keeps the prefab's local layout under Nodes.
        /// The touch handler on child 0 gets a reference back to this controller so it can call
        /// SelectNode, and start/goal nodes are also listed in EndNodes.
        /// </summary>
        private GameObject CreateCellTypeObject(CellType cell, int posx, int posy)
        {
            GameObject go = null;
            go = Instantiate(Node, Nodes.transform, false);

            GameObject childGo = go.transform.GetChild(0).gameObject;

            go.GetComponent<NodeBlockController>().ChangeColors(cell);

            if (cell == CellType.StartGoalBlue || cell == CellType.StartGoalRed)
            {
                EndNodes.Add(go);
            }

            childGo.GetComponent<NodeBehavior>().GameController = gameObject.GetComponent<MonoMazeController>();

            return go;
        }

        /// <summary>
        /// Handles one touch at column x, row y. The branches are tried in order: no path yet, then
        /// an adjacent step, then a tap on the current node. Any other touch does nothing,
        /// including a tap on an adjacent node already in the path.
        /// </summary>
        public void SelectNode(int x, int y)
        {
            //ゲームがスタートしていないときはSTART、GOAL以外は反応しない
            if (gameChecker.cellSeq.Count < 1)
            {
                // Only a start/goal node can begin a path. Starting one stops the warm-up
                // animation on every start/goal node and records this node as the first entry.
                if (IsEndNode(x, y))
                {
                    TurnOffEndNodes();
                    ArrNodes[x, y].transform.GetChild(2).gameObject.GetComponent<Animator>().SetBool("Activated", true);
                    RecordGrid(x, y);
                    return;
                }
                else
                {
                    return;
                }
            }

            if(IsAdjacentToLast(x, y))
            {
                if (!HasPassed(x, y))
                {
                    // A step is recorded only when the colour fits the cycle. A wrong colour plays
                    // the miss animations but leaves the path at the previous node, so the player
                    // can try another neighbour.
                    if (IsFollowingPattern(x, y))
                    {
                        ArrNodes[x, y].transform.GetChild(2).gameObject.GetComponent<Animator>().SetBool("Activated", true);
                        // Must run before RecordGrid, while lastNodePos still holds the previous
                        // node.
                        nodeTrails.LightTrail(
                            new Vector2(gameChecker.lastNodePos[0], gameChecker.lastNodePos[1]),
                            new Vector2(x, y), true);
                        RecordGrid(x, y);
                        // The starting node is already marked visited, so this can only fire on a
                        // different start/goal node.
                        if (IsEndNode(x, y))
                        {
                            Finish();
                        }
                    }
                    else
                    {
                        ArrNodes[x, y].transform.GetChild(2).gameObject.GetComponent<Animator>().SetBool("Wrong", true);
                        nodeTrails.MissTrail(
                            new Vector2(gameChecker.lastNodePos[0], gameChecker.lastNodePos[1]),
                            new Vector2(x, y));
                    }
                    return;
                }
                else
                {

                    return;
                }
            }
            // Undo the last step. CancelNode runs first so that lastNodePos already points at the
            // previous node when the segment between the two is switched off. Undoing the only
            // node empties the path and returns to the start-only branch.
            if (IsCurrentNode(x, y))
            {
                CancelNode(x, y);
                ArrNodes[x, y].transform.GetChild(2).gameObject.GetComponent<Animator>().SetBool("Activated", false);
                nodeTrails.LightTrail(
                    new Vector2(x, y),
                    new Vector2(gameChecker.lastNodePos[0], gameChecker.lastNodePos[1]), false);
                return;
            }

            return;
        }

        /// <summary>
        /// Reads gridItem.hasVisited, which RecordGrid sets and CancelNode clears.
        /// </summary>
        private bool HasPassed(int x, int y)
        {
            //このノードが過去に通ったかどうか判定
            if (gridItem.hasVisited[x, y])
            {
                return true;
            }
            return false;
        }

        private bool IsCurrentNode(int x, int y)
        {
            //　現在のノードかどうか
            Vector2 thisNodePos = new Vector2(x, y);
            Vector2 lastnodePos = new Vector2(gameChecker.lastNodePos[0], gameChecker.lastNodePos[1]);

            if (thisNodePos == lastnodePos)
            {
                return true;
            }
            return false;
        }

        private void CancelNode(int x, int y)
        {
            //　一つ前のノードに戻る

            //このノードが通っていないことにする
            gridItem.hasVisited[x, y] = false;

            // Reads the second-to-last entry before the removal below. With a single entry there
            // is no previous node, and the position falls back to (0, 0).
            if (gameChecker.nodePosSeq.Count > 1)
            {
                //今のノードの位置を一つ前のノードの位置にうわがき
                gameChecker.lastNodePos[0] = gameChecker.nodePosSeq[gameChecker.nodePosSeq.Count - 2][0];
                gameChecker.lastNodePos[1] = gameChecker.nodePosSeq[gameChecker.nodePosSeq.Count - 2][1];
            }
            else
            {
                gameChecker.lastNodePos[0] = 0;
                gameChecker.lastNodePos[1] = 0;
            }

            //ノードとセルの記録から最後のノードとセルを削除
            gameChecker.nodePosSeq.RemoveAt(gameChecker.nodePosSeq.Count - 1);

            // Tested after the removal, so when only the first node remains, cellTypeNow becomes
            // CellType.Start instead of that node's colour.
            if (gameChecker.nodePosSeq.Count > 1)
            {
                gameChecker.cellTypeNow = gridItem.cellType[gameChecker.lastNodePos[0], gameChecker.lastNodePos[1]];
            }
            else
            {
                gameChecker.cellTypeNow = CellType.Start;
            }
            // cellSeq and nodeSeq are trimmed too, so they stay the same length as nodePosSeq.
            gameChecker.cellSeq.RemoveAt(gameChecker.cellSeq.Count - 1);
            gameChecker.nodeSeq.RemoveAt(gameChecker.nodeSeq.Count - 1);
        }

        private void TurnOffEndNodes()
        {
            //全部のノードのボケアニメを終了
            for (int i = 0; i < EndNodes.Count; i++)
            {
                EndNodes[i].transform.GetChild(2).GetComponent<Animator>().SetBool("Warmup", false);
            }
        }

        private bool IsEndNode(int x, int y)
        {
            //スタート・ゴールのノードかどうかの判定
            if (gridItem.cellType[x, y] == CellType.StartGoalRed || gridItem.cellType[x, y] == CellType.StartGoalBlue)
            {
                return true;
            }
            return false;
        }

        private bool IsAdjacentToLast(int x, int y)
        {
            //　直近のノードとの位置関係　隣接してたらOK
            Vector2 thisNodePos = new Vector2(x, y);
            Vector2 lastnodePos = new Vector2(gameChecker.lastNodePos[0], gameChecker.lastNodePos[1]);
            Vector2 distVec = thisNodePos - lastnodePos;

            // Accepts only a difference of exactly one unit along one axis. Last (2, 3) and touch
            // (2, 4) give (0, 1), which is Vector2.up; diagonals, jumps and the current node
            // itself (difference zero) fail.
            if (distVec == Vector2.right || distVec == Vector2.up || distVec == Vector2.left || distVec == Vector2.down)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks a period-three pattern whose colour A is set by the path itself, with history
        /// length mod 3 choosing the rule. After A the next must be A; after A A it must be the
        /// other colour B; after A A B it must be A again. An empty history accepts any colour.
        /// </summary>
        private bool IsFollowingPattern2(int x, int y)
        {
            //red 0 blue 1

            List<int> history = new List<int>();

            if (gameChecker.cellSeq.Count != 0)
            {
                for (int i = 0; i < gameChecker.cellSeq.Count; i++)
                {
                    if (gameChecker.cellSeq[i] == CellType.StartGoalRed || gameChecker.cellSeq[i] == CellType.Red)
                    {
                        history.Add(0);
                    }
                    else if (gameChecker.cellSeq[i] == CellType.StartGoalBlue || gameChecker.cellSeq[i] == CellType.Blue)
                    {
                        history.Add(1);
                    }
                }
            }

            int next;
            if (gridItem.cellType[x, y] == CellType.StartGoalRed || gridItem.cellType[x, y] == CellType.Red)
            {
                next = 0;
            }
            else if (gridItem.cellType[x, y] == CellType.StartGoalBlue || gridItem.cellType[x, y] == CellType.Blue)
            {
                next = 1;
            }
            else
            {
                next = 0;
            }

            switch (history.Count % 3)
            {
                case 0:
                    if (history.Count == 0)
                    {
                        return true;
                    }
                    else if (history[history.Count - 3] == history[history.Count - 2] && history[history.Count - 2] != history[history.Count - 1] && history[history.Count - 1] != next)
                    {
                        return true;
                    }
                    return false;
                case 1:
                    if (history[history.Count - 1] == next)
                    {
                        return true;
                    }
                    return false;
                case 2:
                    if (history[history.Count - 2] == history[history.Count - 1] && history[history.Count - 1] != next)
                    {
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Enforces the fixed cycle red, red, blue. With one recorded cell the next must be red
        /// whatever the first was. With two, [red, red] needs blue and [blue, red] needs red. So a
        /// path from a red start runs R R B R R B, and one from a blue start runs B R R B R R.
        /// </summary>
        private bool IsFollowingPattern(int x, int y)
        {
            //red 0 blue 1

            List<int> history = new List<int>();

            // Each recorded cell becomes 0 for red or 1 for blue, start/goal cells counting as
            // their colour; any other type adds nothing.
            if (gameChecker.cellSeq.Count != 0)
            {
                for (int i = 0; i < gameChecker.cellSeq.Count; i++)
                {
                    if (gameChecker.cellSeq[i] == CellType.StartGoalRed || gameChecker.cellSeq[i] == CellType.Red)
                    {
                        history.Add(0);
                    }
                    else if (gameChecker.cellSeq[i] == CellType.StartGoalBlue || gameChecker.cellSeq[i] == CellType.Blue)
                    {
                        history.Add(1);
                    }
                }
            }

            // A target of any cell type other than the four colours counts as red.
            int next;
            if (gridItem.cellType[x, y] == CellType.StartGoalRed || gridItem.cellType[x, y] == CellType.Red)
            {
                next = 0;
            }
            else if (gridItem.cellType[x, y] == CellType.StartGoalBlue || gridItem.cellType[x, y] == CellType.Blue)
            {
                next = 1;
            }
            else
            {
                next = 0;
            }

            switch (history.Count)
            {
                case 0:
                    return true;
                case 1:
                    if (next == 0 && history[history.Count - 1] == 1 || next == 0 && history[history.Count - 1] == 0)
                    {
                        return true;
                    }
                    return false;
                case 2:
                    if (next == 1 && history[history.Count - 1] == 0 && history[history.Count - 2] == 0 || next == 0 && history[history.Count - 1] == 0 && history[history.Count - 2] == 1)
                    {
                        return true;
                    }
                    return false;
                default:
                    // From three cells on, only the last three matter, and they must be a rotation
                    // of the cycle. For example, history 0, 0, 1, 0, 0 ends in 1, 0, 0 and accepts
                    // only blue.
                    if (next == 0 && history[history.Count - 1] == 1 && history[history.Count - 2] == 0 && history[history.Count - 3] == 0
                        || next == 0 && history[history.Count - 1] == 0 && history[history.Count - 2] == 1 && history[history.Count - 3] == 0
                        || next == 1 && history[history.Count - 1] == 0 && history[history.Count - 2] == 0 && history[history.Count - 3] == 1)
                    {
                        return true;
                    }
                    return false;
            }
        }

        private void RecordGrid(int x, int y)
        {
            //　現在ノードの諸々を記録する
            //　通ったかどうかと、現在のノード座標
            gridItem.hasVisited[x, y] = true;
            gameChecker.lastNodePos[0] = x;
            gameChecker.lastNodePos[1] = y;

            //達したノードの模様を記録する
            gameChecker.cellTypeNow = gridItem.cellType[x, y];
            gameChecker.cellSeq.Add(gridItem.cellType[x, y]);

            //記録するノードをnodeSeqに追加
            gameChecker.nodeSeq.Add(ArrNodes[x, y]);
            // A new two-element array is appended and filled in place, giving one position per
            // step in the same order as cellSeq and nodeSeq; CancelNode relies on that order.
            gameChecker.nodePosSeq.Add(new int[2]);
            gameChecker.nodePosSeq[gameChecker.nodePosSeq.Count - 1][0] = x;
            gameChecker.nodePosSeq[gameChecker.nodePosSeq.Count - 1][1] = y;
        }

        /// <summary>
        /// Plays the goal animation on every node in the path, then submits the answer from a
        /// coroutine; the call here always passes true.
        /// </summary>
        private void Finish()
        {
            //イェーイアニメーションをする
            for (int i = 0; i < gameChecker.nodeSeq.Count; i++)
            {
                gameChecker.nodeSeq[i].transform.GetChild(2).gameObject.GetComponent<Animator>().SetBool("ReachedGoal", true);
            }
            StartCoroutine(SubmitAns(true));
        }

        /// <summary>
        /// Calls OnClickAnswer first, then yields whatever SubmitAnswer returns.
        /// </summary>
        IEnumerator SubmitAns(bool isAnsCorrect)
        {
            this.OnClickAnswer();
            yield return SubmitAnswer(isAnsCorrect, null);
        }

        /// <summary>
        /// Per-cell data indexed [column, row]: the colour from the maze text and whether the cell
        /// is on the current path.
        /// </summary>
        [HideInInspector]
        public class GridItem
        {
            public CellType[,] cellType;
            public bool[,] hasVisited;

            public GridItem(int x, int y)
            {
                cellType = new CellType[x, y];
                hasVisited = new bool[x, y];
            }
        }

        /// <summary>
        /// Segment hTrails[j, i] joins cells (j, i) and (j + 1, i), and vTrails[j, i] joins (j, i)
        /// and (j, i + 1). A 4 by 3 board has 3 by 3 horizontal and 4 by 2 vertical segments.
        /// </summary>
        public class NodeTrails
        {
            public GameObject[,] hTrails;
            public GameObject[,] vTrails;

            public NodeTrails(int x, int y, GameObject HLine, GameObject VLine, GameObject HLines, GameObject VLines)
            {
                hTrails = new GameObject[x - 1, y];
                vTrails = new GameObject[x, y - 1];

                // 罫線を初期化

                for (int i = 0; i < hTrails.GetLength(1); i++)
                {
                    // Created row by row, so the segments enter their parent in the same order as
                    // the row-by-row fill of the grid layout.
                    for (int j = 0; j < hTrails.GetLength(0); j++)
                    {
                        hTrails[j, i] = Instantiate(HLine, HLines.transform, false);
                    }
                }
                for (int i = 0; i < vTrails.GetLength(1); i++)
                {
                    for (int j = 0; j < vTrails.GetLength(0); j++)
                    {
                        vTrails[j, i] = Instantiate(VLine, VLines.transform, false);
                    }
                }
            }

            /// <summary>
            /// Same x means a vertical segment at the smaller y; same y means a horizontal one at
            /// the smaller x. Switching on sets ConnectTo to 2 toward larger y and 1 toward smaller
            /// y, but 1 toward larger x and 2 toward smaller x; switching off sets 0. For example,
            /// (2, 1) to (2, 2) sets 2 on vTrails[2, 1].
            /// </summary>
            public void LightTrail(Vector2 from, Vector2 to, bool on)
            {
                // 縦罫線
                if (from.x - to.x == 0)
                {
                    int X = (int)from.x;
                    int Y = ((int)from.y > (int)to.y) ? (int)Mathf.Abs(to.y) : (int)Mathf.Abs(from.y);

                    if (on)
                    {
                        if (from.y - to.y == -1)
                        {
                            vTrails[X, Y].transform.GetChild(1).gameObject.GetComponent<Animator>().SetInteger("ConnectTo", 2);
                        }
                        else if (from.y - to.y == 1)
                        {
                            vTrails[X, Y].transform.GetChild(1).gameObject.GetComponent<Animator>().SetInteger("ConnectTo", 1);
                        }
                    }
                    else
                    {
                        vTrails[X, Y].transform.GetChild(1).gameObject.GetComponent<Animator>().SetInteger("ConnectTo", 0);
                    }
                }

                // 横罫線
                else if (from.y - to.y == 0)
                {
                    int X = ((int)from.x > (int)to.x) ? (int)Mathf.Abs(to.x) : (int)Mathf.Abs(from.x);
                    int Y = (int)Mathf.Abs(from.y);

                    if (on)
                    {
                        if (from.x - to.x == -1)
                        {
                            hTrails[X, Y].transform.GetChild(1).gameObject.GetComponent<Animator>().SetInteger("ConnectTo", 1);
                        }
                        else if (from.x - to.x == 1)
                        {
                            hTrails[X, Y].transform.GetChild(1).gameObject.GetComponent<Animator>().SetInteger("ConnectTo", 2);
                        }
                    }
                    else
                    {
                        hTrails[X, Y].transform.GetChild(1).gameObject.GetComponent<Animator>().SetInteger("ConnectTo", 0);
                    }
                }
            }

            /// <summary>
            /// Uses the same indexing as LightTrail with the miss values: vertically 4 toward
            /// larger y and 3 toward smaller y, horizontally 3 toward larger x and 4 toward smaller
            /// x.
            /// </summary>
            public void MissTrail(Vector2 from, Vector2 to)
            {
                // 縦罫線
                if (from.x - to.x == 0)
                {
                    int X = (int)from.x;
                    int Y = ((int)from.y > (int)to.y) ? (int)Mathf.Abs(to.y) : (int)Mathf.Abs(from.y);

                    if (from.y - to.y == -1)
                    {
                        vTrails[X, Y].transform.GetChild(1).gameObject.GetComponent<Animator>().SetInteger("ConnectTo", 4);
                    }
                    else if (from.y - to.y == 1)
                    {
                        vTrails[X, Y].transform.GetChild(1).gameObject.GetComponent<Animator>().SetInteger("ConnectTo", 3);
                    }
                }

                // 横罫線
                else if (from.y - to.y == 0)
                {
                    int X = ((int)from.x > (int)to.x) ? (int)Mathf.Abs(to.x) : (int)Mathf.Abs(from.x);
                    int Y = (int)Mathf.Abs(from.y);

                    if (from.x - to.x == -1)
                    {
                        hTrails[X, Y].transform.GetChild(1).gameObject.GetComponent<Animator>().SetInteger("ConnectTo", 3);
                    }
                    else if (from.x - to.x == 1)
                    {
                        hTrails[X, Y].transform.GetChild(1).gameObject.GetComponent<Animator>().SetInteger("ConnectTo", 4);
                    }
                }
            }
        }
        /// <summary>
        /// Path state for one game, replaced on each load. nodePosSeq, cellSeq and nodeSeq hold one
        /// entry per recorded step in order, and lastNodePos matches the last entry of nodePosSeq
        /// while the path is non-empty.
        /// </summary>
        public class GameChecker
        {
            public bool hasStarted;

            //今採点した時点のCellの属性
            public CellType cellTypeNow;

            //今触っているるノードの座標
            public int[] lastNodePos = new int[2];

            //移動したcellの属性リスト
            public List<CellType> cellSeq = new List<CellType>();

            //移動したNodeオブジェクトのリスト
            public List<GameObject> nodeSeq = new List<GameObject>();

            //移動したNodeのArrNodes配列上の位置
            public List<int[]> nodePosSeq = new List<int[]>();
        }
    }

}

/*
 * Builds a grid of mark nodes and the lines between them from the current question. The player
 * switches lines on by dragging across neighbouring nodes, or toggles a single line by clicking
 * it. Init reads sizes and marks from mainController.currentQuestion, lays out the nodes, wires
 * each node to its four neighbours and each line to its two end nodes, and only then enables
 * touch. During a drag, a temporary LineRenderer follows the pointer from the nearest node, and
 * LineDraw activates grid lines as the pointer reaches adjacent nodes. Both OnEndDrag and
 * OnPointerClick call Judgement; on success they lock input and start mainController.SeikaiJudge,
 * which reads isSeikai.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Games.ConnectMark
{
    /// <summary>
    /// ConnectMark Canvasコントローラークラス
    /// </summary>
    public class ConnectMarkCanvasController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        /// <summary>
        /// Gate for every pointer handler: false until Init has built the grid, and false again
        /// once Judgement has passed.
        /// </summary>
        public bool isTouchable;
        /// <summary>
        /// Set by OnBeginDrag and cleared by OnEndDrag; it blocks a second drag start and makes
        /// OnPointerClick return early while a drag is under way.
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// Position of node (0, 0), the top-left node; Init derives it so the columns are centred
        /// on x = 0 and the rows are centred 50 units below y = 0.
        /// </summary>
        public Vector2 zeroPoint;
        /// <summary>
        /// Distance between neighbouring nodes, the same along both axes, chosen in Init so the
        /// grid fits drawRectSize.
        /// </summary>
        private float nodeInterval;
        // 描画領域のサイズ。原点は真ん中.
        private Vector2 drawRectSize = new Vector2(600f, 400f);
        /// <summary>
        /// Last pointer position converted into the parent RectTransform's local space; the
        /// distance queries compare it with nodeVectors.
        /// </summary>
        private Vector2 localPos;

        /// <summary>
        /// Indexed [row, column]; row 0 is drawn at the top because y falls as the row index grows.
        /// </summary>
        private GameObject[,] nodeMatrix;
        /// <summary>
        /// horizontalLineMatrix[r, c] joins node (r, c) to (r, c + 1), so it has one column fewer
        /// than the node grid.
        /// </summary>
        private GameObject[,] horizontalLineMatrix;
        /// <summary>
        /// verticalLineMatrix[r, c] joins node (r, c) to (r + 1, c), so it has one row fewer than
        /// the node grid.
        /// </summary>
        private GameObject[,] verticalLineMatrix;

        /// <summary>
        /// Node positions stored as jagged rows with the same layout as nodeMatrix, so the LINQ
        /// queries can work row by row.
        /// </summary>
        private Vector2[][] nodeVectors;
        /// <summary>
        /// Pointer-to-node distances, rebuilt on every drag event; LineDraw reads the copy built
        /// just before it is started.
        /// </summary>
        private float[][] distanceMatrix;

        /// <summary>
        /// Number of rows, taken from the row count of the question's mark list.
        /// </summary>
        private int tateSize;
        /// <summary>
        /// Number of columns, taken from the length of the question's first row.
        /// </summary>
        private int yokoSize;

        // メインコントローラ.
        [SerializeField]
        private ConnectMarkController  mainController;

        /// <summary>
        /// Cached from Camera.main in Init and used for the raycast in OnPointerClick.
        /// </summary>
        private Camera camera;

        /// <summary>
        /// Set to true when Judgement passes; ConnectMarkController.SeikaiJudge reads it when
        /// submitting.
        /// </summary>
        public bool isSeikai;

        /// <summary>
        /// Rubber-band line from the current anchor node to the pointer; it is recreated whenever
        /// the anchor moves and destroyed when the drag ends.
        /// </summary>
        private LineRenderer tempLineRenderer;
        /// <summary>
        /// Row, column and position of the anchor node from which the current stroke segment
        /// starts.
        /// </summary>
        private int lineBeginRow;
        private int lineBeginColumn;
        private Vector2 lineBeginPoint;

        /// <summary>
        /// Raised for the duration of LineDraw's body; OnDrag returns early while it is set.
        /// </summary>
        private bool isLineProcessing;
        /// <summary>
        /// Snap radius: LineDraw treats a node as reached only when the pointer is closer to it
        /// than this distance.
        /// </summary>
        private float tieDistance;

        /// <summary>
        /// Input stays off until Init has built the grid. Multi-touch is disabled so that a single
        /// pointer drives each drag, and OnDestroy turns it back on.
        /// </summary>
        void Awake()
        {
            isTouchable = false;
            localPos = Vector2.zero;
            tateSize = 0;
            yokoSize = 0;
            Input.multiTouchEnabled = false;
        }

        void OnDestroy()
        {
            Input.multiTouchEnabled = true;
        }

        /// <summary>
        /// The anchor is the node nearest the pointer, with no distance limit, so a drag begun
        /// anywhere on the panel starts from the closest node.
        /// </summary>
        public void OnBeginDrag(PointerEventData e)
        {
            if (isTouchable == false || isDragging == true)
            {
                return;
            }

            // Converts the screen position into the parent RectTransform's local space so it can
            // be compared with nodeVectors.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                transform.parent.GetComponent<RectTransform>(),
                e.position,
                Camera.main,
                out localPos);

            distanceMatrix = nodeVectors.Select(p => p.Select(q => Vector2.Distance(localPos, q)).ToArray()).ToArray();

            // Aggregate keeps the row whose smallest distance is lowest, and taking that row's Min
            // gives the overall nearest distance.
            var minDistance = distanceMatrix.Aggregate((a, b) => a.Min() < b.Min() ? a : b).Min();

            // Array.IndexOf on the outer array compares row references, so it returns the matching
            // row's index; the column is the position of the distance within that row.
            var nodeAddress = distanceMatrix.Where(p => p.Contains(minDistance))
                .Select(p => new { row = Array.IndexOf(distanceMatrix, p), column = Array.IndexOf(p, minDistance) })
                .SingleOrDefault();

            lineBeginPoint = (Vector2)nodeMatrix[nodeAddress.row, nodeAddress.column].transform.localPosition;
            lineBeginRow = nodeAddress.row;
            lineBeginColumn = nodeAddress.column;

            // 自動的に線が敷かれるようにする.
            tempLineRenderer = ((GameObject)Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectMark/Prefabs/Line"))).GetComponent<LineRenderer>();
            tempLineRenderer.gameObject.transform.SetParent(gameObject.transform.parent.transform,false);
            tempLineRenderer.gameObject.transform.localPosition = new Vector3(0f, 0f, -1f);
            tempLineRenderer.SetPosition(0, lineBeginPoint);

            isDragging = true;
            
        }

        /// <summary>
        /// Ignored unless a drag has begun and no LineDraw is running. Each move refreshes the
        /// pointer position and the distances, then runs one LineDraw step.
        /// </summary>
        public void OnDrag(PointerEventData e)
        {
            if (isDragging == false || isLineProcessing == true || isTouchable == false)
            {
                return;
            }

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                transform.parent.GetComponent<RectTransform>(),
                e.position,
                Camera.main,
                out localPos);

            distanceMatrix = nodeVectors.Select(p => p.Select(q => Vector2.Distance(localPos, q)).ToArray()).ToArray();

            // LineDraw does all its work before its only yield, so the whole step runs inside this
            // StartCoroutine call, before OnDrag returns.
            StartCoroutine(LineDraw());
        }

        /// <summary>
        /// Ends the stroke: the rubber-band line is removed, while the grid lines activated during
        /// the drag stay on and are judged.
        /// </summary>
        public void OnEndDrag(PointerEventData e)
        {
            if (isTouchable == false || isDragging == false)
            {
                return;
            }


            isDragging = false;

            if (tempLineRenderer != null)
            {
                Destroy(tempLineRenderer.gameObject);
            }

            // On success, input is locked so no further toggle can change the answer, and
            // SeikaiJudge runs as a coroutine owned by the main controller.
            if (Judgement() == true)
            {
                isSeikai = true;
                isTouchable = false;
                this.mainController.StartCoroutine(this.mainController.SeikaiJudge());
            }
        }

        /// <summary>
        /// Stretches the rubber band to the pointer. When the pointer comes within tieDistance of a
        /// node exactly one step up, down, left or right of the anchor, it activates the grid line
        /// between them and makes that node the new anchor.
        /// </summary>
        private IEnumerator LineDraw()
        {
            isLineProcessing = true;
            tempLineRenderer.SetPosition(1, localPos);

            // Same nearest-node search as in OnBeginDrag, using the distances that OnDrag has just
            // computed.
            var minDistance = distanceMatrix.Aggregate((a, b) => a.Min() < b.Min() ? a : b).Min();
           
            if(minDistance < tieDistance)
            {
                var nodeAddress = distanceMatrix.Where(p => p.Contains(minDistance))
                    .Select(p => new { row = Array.IndexOf(distanceMatrix, p), column = Array.IndexOf(p, minDistance) })
                    .SingleOrDefault();

                var nearLinkDestination = (Vector2)nodeMatrix[nodeAddress.row, nodeAddress.column].transform.localPosition;

                // vec is the (row, column) step from the anchor to the nearest node.
                int[] vec = new int[2] { nodeAddress.row - lineBeginRow, nodeAddress.column - lineBeginColumn };

                // Because adjacency is checked as well, a zero column step here means a move
                // between rows, that is, along a vertical line.
                var isVertical = (vec[1] == 0);

                // True when neither step is negative: a move to a higher row index (lower on
                // screen) or to a higher column.
                var isRightOrUp = !(vec[0] < 0 || vec[1] < 0);

                // 上下左右に1つだけ動いてているか.
                var isAdjacent = Math.Max(Math.Abs(vec[0]), Math.Abs(vec[1])) == 1 && vec[0] * vec[1] == 0;

                // Example: from anchor (2, 3), nearest node (2, 4) gives vec (0, 1), which is
                // adjacent and horizontal. Nearest node (3, 4) gives (1, 1), which is rejected as
                // diagonal. The anchor itself gives (0, 0), which fails both tests.
                if (lineBeginPoint != nearLinkDestination && isAdjacent)
                {
                    if (isVertical)
                    {
                        if (isRightOrUp)
                        {
                            // setActive(true) does nothing on a line that is already on, so
                            // dragging back over a line never switches it off; only a click does
                            // that.
                            verticalLineMatrix[lineBeginRow, lineBeginColumn].GetComponent<ConnectMarkLineController>().setActive(true);
                        }
                        else
                        {
                            // For a backward step, the line is indexed by the node moved to.
                            // Example: vec (-1, 0) from (2, 3) activates verticalLineMatrix[1, 3],
                            // which joins (1, 3) and (2, 3).
                            verticalLineMatrix[lineBeginRow - 1, lineBeginColumn].GetComponent<ConnectMarkLineController>().setActive(true);
                        }
                    }
                    else
                    {
                        if (isRightOrUp)
                        {
                            horizontalLineMatrix[lineBeginRow, lineBeginColumn].GetComponent<ConnectMarkLineController>().setActive(true);
                        }
                        else
                        {
                            // Example: vec (0, -1) from (2, 3) activates horizontalLineMatrix[2,
                            // 2], which joins (2, 2) and (2, 3).
                            horizontalLineMatrix[lineBeginRow, lineBeginColumn - 1].GetComponent<ConnectMarkLineController>().setActive(true);
                        }
                    }

                    
                    // The reached node becomes the new anchor, so one stroke can chain through
                    // several nodes.
                    lineBeginPoint = nearLinkDestination;
                    lineBeginRow = nodeAddress.row;
                    lineBeginColumn = nodeAddress.column;

                    // Instead of moving the start point, the rubber band is destroyed and rebuilt
                    // at the new anchor, with the same parent and depth as in OnBeginDrag.
                    Destroy(tempLineRenderer.gameObject);
                    tempLineRenderer = ((GameObject)Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectMark/Prefabs/Line"))).GetComponent<LineRenderer>();
                    tempLineRenderer.gameObject.transform.SetParent(
                        this.gameObject.transform.parent.transform, false);

                    tempLineRenderer.gameObject.transform.localPosition =
                        new Vector3(0f, 0f, -1f);
                    tempLineRenderer.SetPosition(0, nodeMatrix[nodeAddress.row, nodeAddress.column].transform.localPosition);
                    tempLineRenderer.SetPosition(1, localPos);
                }

            }

            isLineProcessing = false;
            yield return null;
        }

        /// <summary>
        /// Toggles one line under the pointer with a physics raycast; it is ignored while a drag is
        /// in progress.
        /// </summary>
        public void OnPointerClick(PointerEventData e)
        {
            if (this.isTouchable == false || this.isDragging == true)
            {
                return;
            }

            Ray ray = this.camera.ScreenPointToRay(e.position);
            RaycastHit hit = new RaycastHit();

            if (Physics.Raycast(ray, out hit))
            {
                // The collider that is hit is the LineCollider child that Init attaches to each
                // line, so its parent carries the line controller; OnLineClick flips that line on
                // or off.
                hit.transform.parent.gameObject.GetComponent<ConnectMarkLineController>().OnLineClick();

                // The board is judged after every toggle, just as at the end of a drag.
                if (Judgement() == true)
                {
                    this.isSeikai = true;
                    this.isTouchable = false;
                    this.mainController.StartCoroutine(this.mainController.SeikaiJudge());
                }
            }
        }

        /// <summary>
        /// ConnectMarkController.LoadQuestion calls this after setting currentQuestion and
        /// destroying the previous grid's tagged objects. It creates the nodes, then the neighbour
        /// links, then both sets of lines, and enables touch only at the end.
        /// </summary>
        public void Init()
        {
            this.isTouchable = false;
            this.isDragging = false;
            this.localPos = Vector2.zero;

            tateSize = mainController.currentQuestion.tateSize;
            yokoSize = mainController.currentQuestion.yokoSize;

            // The spacing is the smaller of the two fits. Example: 5 columns and 4 rows give 600 /
            // 4.5 ≈ 133.3 and 400 / 3.5 ≈ 114.3, so nodeInterval ≈ 114.3.
            nodeInterval = new float[2] { drawRectSize.x / (yokoSize - 0.5f), drawRectSize.y / (tateSize - 0.5f) }.Min();
            // Continuing the example, zeroPoint ≈ (-228.6, 171.4 - 50) = (-228.6, 121.4).
            zeroPoint = new Vector2(-nodeInterval * (yokoSize - 1) / 2f, nodeInterval * (tateSize - 1) / 2f - (50f));

            nodeMatrix = new GameObject[tateSize, yokoSize];
            horizontalLineMatrix = new GameObject[tateSize, yokoSize - 1];
            verticalLineMatrix = new GameObject[tateSize - 1, yokoSize];
            nodeVectors = new Vector2[tateSize][];

            // Capped at 50 and kept below half the spacing, so the snap zones of two neighbouring
            // nodes never overlap. Example: a spacing of 114.3 gives min(50, 55.6) = 50; a spacing
            // of 80 gives 38.5.
            tieDistance = Math.Min(50f, nodeInterval / 2f - 1.5f);

            for (int i = 0; i < tateSize; i++)
            {
                nodeVectors[i] = new Vector2[yokoSize];

                for (int j = 0; j < yokoSize; j++)
                {
                    // ノードの座標.
                    var vec = new Vector2(
                        zeroPoint.x + (nodeInterval * j),
                        zeroPoint.y - (nodeInterval * i)
                    );

                    // x grows with the column index j and y falls with the row index i.
                    GameObject node = (GameObject)Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectMark/Prefabs/Node"), vec, Quaternion.identity);
                    node.transform.SetParent(gameObject.transform,false);
                    node.name = "Node" + i + "-" + j;

                    nodeMatrix[i, j] = node;
                    nodeVectors[i][j] = vec;

                    // A mark of 0 is a blank node, which setMarkNumber hides; any other value
                    // selects a sprite.
                    var mark = mainController.currentQuestion.mark[i][j];

                    ConnectMarkNodeController nodeController = node.GetComponent<ConnectMarkNodeController>();
                    nodeController.setMarkNumber(mark);
                    // The tag lets ConnectMarkController.LoadQuestion find and destroy the nodes
                    // before the next question is built.
                    nodeController.tag = "cmNode";
                }
            }

            // Neighbour slots: 0 is the row above, 1 the column to the right, 2 the row below and
            // 3 the column to the left. Slots on the edge of the grid stay null.
            // ConnectMarkLineController.setActive and Judgement use the same numbering.
            for (int i = 0; i < tateSize; i++)
            {
                for (int j = 0; j < yokoSize; j++)
                {
                    ConnectMarkNodeController nodeController = nodeMatrix[i, j].GetComponent<ConnectMarkNodeController>();
                    nodeController.nearestNode = new GameObject[4];

                    if (i != 0)
                    {
                        nodeController.nearestNode[0] = nodeMatrix[i - 1, j];
                    }

                    if (j != yokoSize - 1)
                    {
                        nodeController.nearestNode[1] = nodeMatrix[i, j + 1];
                    }

                    if (i != tateSize - 1)
                    {
                        nodeController.nearestNode[2] = nodeMatrix[i + 1, j];
                    }

                    if (j != 0)
                    {
                        nodeController.nearestNode[3] = nodeMatrix[i, j - 1];
                    }
                }
            }


            // One horizontal line is created for each pair of column neighbours in every row.
            for (int i = 0; i < tateSize; i++)
            {
                for (int j = 0; j < yokoSize - 1; j++)
                {
                    GameObject line = (GameObject)Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectMark/Prefabs/Line"));
                    LineRenderer lr = line.GetComponent<LineRenderer>();

                    ConnectMarkLineController lineController = line.GetComponent<ConnectMarkLineController>();

                    line.name = "Line" + i + j + "-" + i + (j + 1);

                    horizontalLineMatrix[i, j] = line;

                    // The line is drawn between the two node positions; the line object itself is
                    // only parented and set to z = 1, behind the rubber band.
                    lr.SetPosition(0, nodeVectors[i][j]);
                    lr.SetPosition(1, nodeVectors[i][j + 1]);

                    lr.tag = "cmLine";

                    
                    line.transform.SetParent(this.gameObject.transform.parent.transform, false);
                    line.transform.localPosition = new Vector3(0f, 0f, 1f);

                    lineController.isVertical = false;
                    // connectedNode has to be assigned before setActive is called, because
                    // setActive notifies both end nodes.
                    lineController.connectedNode = new GameObject[] { nodeMatrix[i, j], nodeMatrix[i, j + 1] };

                    // Awake leaves a new line active, so this call takes the change branch: it
                    // greys the line, shifts it 0.1 back in z and clears isConnected on both
                    // nodes.
                    lineController.setActive(false);

                    // The clickable box sits at the midpoint between the two nodes, as a child of
                    // the line, and spans the full spacing along the line and 20 units across it.
                    var col = ((GameObject)Instantiate(Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectMark/Prefabs/LineCollider"),
                        (nodeVectors[i][j] + nodeVectors[i][j + 1]) / 2,
                        Quaternion.identity)).GetComponent<BoxCollider>();

                    col.transform.SetParent(line.transform, false);
                    col.size = new Vector3(nodeInterval, 20f, 1f);
                    col.enabled = true;

                    col.gameObject.GetComponent<Rigidbody>().WakeUp();


                }
            }

            // 縦ラインの配線
            for (int i = 0; i < tateSize - 1; i++)
            {
                // Built the same way as the horizontal lines, but between each node and the node
                // in the next row; the collider is 20 wide and nodeInterval tall.
                for (int j = 0; j < yokoSize; j++)
                {
                    GameObject line = (GameObject)Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectMark/Prefabs/Line"));
                    LineRenderer lr = line.GetComponent<LineRenderer>();
                    ConnectMarkLineController lineController = line.GetComponent<ConnectMarkLineController>();

                    line.name = "Line" + i + j + "-" + (i + 1) + j;

                    verticalLineMatrix[i, j] = line;

                    lr.SetPosition(0, nodeVectors[i][j]);
                    lr.SetPosition(1, nodeVectors[i + 1][j]);

                    lr.tag = "cmLine";

                    line.transform.SetParent(this.gameObject.transform.parent.transform, false);
                    line.transform.localPosition = new Vector3(0f, 0f, 1f);

                    lineController.isVertical = true;
                    lineController.connectedNode = new GameObject[] { nodeMatrix[i, j], nodeMatrix[i + 1, j] };

                    lineController.setActive(false);

                    var col = ((GameObject)Instantiate(Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectMark/Prefabs/LineCollider"),
                        (nodeVectors[i][j] + nodeVectors[i + 1][j]) / 2,
                        Quaternion.identity)).GetComponent<BoxCollider>();

                    col.transform.SetParent(line.transform, false);
                    col.size = new Vector3(20f, nodeInterval, 1f);
                    col.enabled = true;

                    col.gameObject.GetComponent<Rigidbody>().WakeUp();

                }
            }

            // Touch is enabled only after every node and line exists.
            camera = Camera.main;
            this.isTouchable = true;
        }


        /// <summary>
        /// 正解か不正解か判定する.
        /// </summary>
        /// <returns>正誤判定</returns>
        private bool Judgement()
        {
            // 問題が正しく作れてるのかをまず判定.
            var numberOfUnknownNode = new int[6, 5];

            // Tallies the nodes into numberOfUnknownNode by [original mark, number of connected
            // sides]; the table's [6, 5] shape limits marks to 0–5 and connections to 0–4.
            for (int i = 0; i < tateSize; i++)
            {
                for (int j = 0; j < yokoSize; j++)
                {
                    ConnectMarkNodeController node = nodeMatrix[i, j].GetComponent<ConnectMarkNodeController>();

                    // Marks copied onto blank nodes by an earlier judgement are cleared first.
                    node.markNumber = mainController.currentQuestion.mark[i][j];
                    var numberOfOrigin = node.markNumber;

                    var numberOfInactiveNode = 0;

                    for (int k = 0; k < 4; k++)
                    {
                        if (node.isConnected[k] == true)
                        {
                            numberOfInactiveNode++;
                        }
                    }

                    // Example: a node with mark 2 that has lines on its left and right adds one to
                    // [2, 2].
                    numberOfUnknownNode[numberOfOrigin, numberOfInactiveNode]++;
                }
            }

            // 小文字の判定
            if (numberOfUnknownNode[0, 1] != 0 || numberOfUnknownNode[0, 3] != 0 || numberOfUnknownNode[0, 4] != 0)
            {
                // Reached when a blank node has 1, 3 or 4 connected sides; a blank node is
                // accepted only with 0 or 2.
                Debug.Log("there is lowercase node which have 1 or 3 or 4 hands");
                return false;
            }

            // 大文字の判定
            for (int i = 1; i < 6; i++)
            {
                // 3本以上の線はありえない
                if (numberOfUnknownNode[i, 3] != 0 || numberOfUnknownNode[i, 4] != 0)
                {
                    // A marked node may have at most two connected sides.
                    Debug.Log("there is uppercase node which have 3 or 4 hands");
                    return false;
                }
                // 各種類のやつの配置
                if (numberOfUnknownNode[i, 0] != 0 || numberOfUnknownNode[i, 1] != 0 || numberOfUnknownNode[i, 2] != 0)
                {
                    // 点のわからないものがはえてない.
                    if (numberOfUnknownNode[i, 0] != 0)
                    {
                        // Every node that carries a mark present on the board must have at least
                        // one line.
                        Debug.Log("there is mark group which have inactive uppercase node");
                        return false;
                    }

                    // すべての種類の出っぱてる先っぽが2つあるか.
                    if (numberOfUnknownNode[i, 1] != 2)
                    {
                        // Each mark present needs exactly two nodes with a single connection, the
                        // two ends of its path; together with the checks above, its other nodes
                        // have two connections.
                        Debug.Log("there is mark group which do not have 2 1-hand uppercase nodes");
                        return false;
                    }
                }
            }

            // ドットを埋められるかどうか
            var countFail = 10000;

            // countFail starts at 10000 only so that the loop runs at least once. Each pass copies
            // marks along the lines into blank nodes, and the loop ends after a pass that leaves
            // no connected blank unresolved.
            while (countFail > 0)
            {
                countFail = 0;
                var countFilled = 0;

                for (int i = 0; i < tateSize; i++)
                {
                    for (int j = 0; j < yokoSize; j++)
                    {
                        ConnectMarkNodeController originNode = nodeMatrix[i, j].GetComponent<ConnectMarkNodeController>();

                        // Marked nodes, including blank nodes filled earlier in this pass or a
                        // previous one, must not be connected to a node that holds a different
                        // mark.
                        if (originNode.markNumber != 0)
                        {
                            // すでに確定しているノードを跨いでいないか.
                            for (int k = 0; k < 4; k++)
                            {
                                if (originNode.isConnected[k] == true)
                                {
                                    ConnectMarkNodeController linkedNode = originNode.nearestNode[k].GetComponent<ConnectMarkNodeController>();
                                    if (linkedNode.markNumber != 0 && originNode.markNumber != linkedNode.markNumber)
                                    {
                                        Debug.Log("mark conflict!!");
                                        return false;
                                    }
                                }
                            }
                        }

                        /*
                         * markNumberが0であり、ノードが紐で連結されている場合に
                         * もし、隣り合うノードのmarkNumberが0でなければ、隣り合うノードの数字をコピー.
                         * 隣接するマスがすべて0だったらcountFail++.
                         * */

                        if (originNode.isActive == true && originNode.markNumber == 0)
                        {
                            // The tally above guarantees that an active blank node has exactly two
                            // connected sides, so the two slots hold both neighbours' marks.
                            int[] linkedNodes = new int[2];
                            var index = 0;

                            for (int k = 0; k < 4; k++)
                            {
                                if (originNode.isConnected[k] == true)
                                {
                                    ConnectMarkNodeController linkedNode = originNode.nearestNode[k].GetComponent<ConnectMarkNodeController>();
                                    linkedNodes[index] = linkedNode.markNumber;
                                    index++;
                                }
                            }

                            // Neither neighbour is known yet, so this node is counted as
                            // unresolved and retried on the next pass.
                            if (linkedNodes[0] == 0 && linkedNodes[1] == 0)
                            {
                                countFail++;
                            }
                            else if (linkedNodes[0] != 0 && linkedNodes[1] != 0)
                            {
                                // Both neighbours are known: equal marks are copied into this
                                // node, while different marks mean two paths meet here.
                                if (linkedNodes[0] == linkedNodes[1])
                                {
                                    // This writes markNumber on the node itself, until the next
                                    // Judgement resets it. setMarkNumber is not called, so the
                                    // sprite is unchanged.
                                    originNode.markNumber = linkedNodes[0];
                                    countFilled++;
                                }
                                else
                                {
                                    Debug.Log("mark conflict!!");
                                    return false;
                                }
                            }
                            else
                            {
                                // Only one neighbour is known, so its mark is copied. Writes
                                // happen in place, so later nodes in the same scan see them.
                                // Example: a connected row A, blank, blank, A, scanned left to
                                // right, fills both blanks in one pass.
                                if (linkedNodes[0] != 0)
                                {
                                    originNode.markNumber = linkedNodes[0];
                                }
                                else
                                {
                                    originNode.markNumber = linkedNodes[1];
                                }
                                countFilled++;
                            }
                        }
                    }
                }

                // 埋められないドットが残っている.
                if (countFail > 0 && countFilled == 0)
                {
                    // A pass that filled nothing while blanks stayed unresolved cannot make
                    // progress, as with a closed ring of blank nodes that carries no mark.
                    Debug.Log("there is dot group which cannot be filled");
                    return false;
                }
            }

            // Reached once a pass finds no unresolved blank, so every connected path has been
            // checked against its marks.
            return true;
        }
    }
}

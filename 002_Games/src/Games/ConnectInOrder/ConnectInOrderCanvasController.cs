/*
 * Builds the puzzle board from the controller's answer array and handles play on it. Init lays out
 * a grid of nodes, one line object for each pair of side-by-side nodes and a box collider for each
 * line, then enables dragging. A drag starts at the nearest node and draws a temporary line to the
 * pointer. Each time the pointer comes within tieDistance of a neighbour directly up, down, left
 * or right, the grid line between them is switched on and the drag carries on from that node. A
 * click raycasts onto a line collider and toggles that line. After each drag or click, Judgement
 * checks the board and, on success, sets isSeikai and starts the controller's SeikaiJudge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Games.ConnectInOrder
{
    public class ConnectInOrderCanvasController : MonoBehaviour, IBeginDragHandler,
                                            IDragHandler, IEndDragHandler, IPointerClickHandler
    {

        //自分に割り当てられている状態
        //ドラッグ中じゃない 不干渉
        //ドラッグ中             始点から終点まで経路塗る
        //クリック               クリックした経路の有効フラグを反転させる
        private bool isDraggable;                   // ドラッグ可能状態のフラグ
        /// <summary>
        /// Set by OnDrag, not OnBeginDrag, and cleared in OnEndDrag; while true, OnBeginDrag does
        /// nothing and OnPointerClick ignores clicks.
        /// </summary>
        private bool isDragging;                    // ドラッグ中のフラグ
        /// <summary>
        /// Local position of node (0,0), the top-left node; Init computes it so the grid is centred
        /// horizontally and sits 50 units below vertical centre.
        /// </summary>
        public Vector2 zeroPoint;                 // ノードのポイント(0,0)
        /// <summary>
        /// Spacing between neighbouring nodes, the same along both axes; set by Init.
        /// </summary>
        private float nodeInterval;                // ノード間の距離
        private Vector2 localPos;                 // ローカルポジション座標
        /// <summary>
        /// Indexed [row, column]; row 0 is the top row because Init gives higher rows smaller y.
        /// </summary>
        private GameObject[,] nodeMatrix;           // ノード配列
        /// <summary>
        /// Indexed [group, order] for nodes with a nonzero order, so Judgement can fetch node k of
        /// a group directly; both indexes must stay below 10.
        /// </summary>
        private GameObject[,] nodeWithOrderMatrix;  // 順番のノードの配列
        /// <summary>
        /// Entry [row, column] is the line between nodes (row, column) and (row, column + 1), so
        /// there is one column fewer than the grid.
        /// </summary>
        private GameObject[,] horizontalLineMatrix; // 横線の配列
        /// <summary>
        /// Entry [row, column] is the line between nodes (row, column) and (row + 1, column), so
        /// there is one row fewer than the grid.
        /// </summary>
        private GameObject[,] verticalLineMatrix;   // 縦線の配列
        /// <summary>
        /// The same positions as nodeMatrix, held as jagged arrays so LINQ can build rows of
        /// distances from them.
        /// </summary>
        private Vector2[][] nodeVectors;          // ノードのポイント配列
        private Vector2 drawRectSize = new Vector2(600.0f, 400.0f);  // パズルを描く領域
        /// <summary>
        /// The pointer must be closer than this to a node before LineDraw snaps to it.
        /// </summary>
        private float tieDistance = 50.0f;          // 引力が働く距離
        /// <summary>
        /// Rebuilt from localPos on every begin-drag and drag event; entry [row][column] is the
        /// distance to that node, and LineDraw reads it.
        /// </summary>
        private float[][] distanceMatrix;    // 現在の座標からの距離行列
        private int tateSize;   // 行
        private int yokoSize;   // 列

        [SerializeField] private ConnectInOrderController mainController;

        private Camera camera;
        public bool isSeikai;

        private int maxNumOfGroup = 10;       //同時に存在できるグループの数
        private int maxNumOfOrder = 10;       //各グループの最終上限順
        private LineRenderer tempLineRenderer;//ドラッグ中に引く線
        /// <summary>
        /// Grid cell of the node the temporary line starts from; LineDraw compares the nearest node
        /// with it to choose which grid line to switch on.
        /// </summary>
        private int lineBeginRow;//線の開始地点のrow
        private int lineBeginColumn;//線の開始地点のcolumn
        private Vector2 lineBeginPoint;//線の開始地点
        /// <summary>
        /// Set and cleared around LineDraw's body; OnDrag does not start LineDraw while it is true.
        /// </summary>
        private bool isLineProcessing;
        /// <summary>
        /// Recorded in OnBeginDrag; OnDrag and OnEndDrag ignore events from any other pointer.
        /// </summary>
        private int nowPointerId;//何本目の指か
        /// <summary>
        /// Highest group number in the answer plus one, set by Init; it sizes Judgement's
        /// start-node array and bounds its group loop.
        /// </summary>
        private int numOfGroup;//グループの数
        /// <summary>
        /// Largest order number anywhere on the board, set by Init; Judgement treats nodes with
        /// this order as end points and walks each group from order 1 up to it.
        /// </summary>
        private int endNum;

        //初期化処理 Awake()
        private void Awake()
        {
            // Input stays off until Init has built a board.
            isDraggable = false;
            localPos = Vector2.zero;
            tateSize = 0;
            yokoSize = 0;
        }

        public void OnBeginDrag(PointerEventData e)
        {
            // Ignored before Init finishes and once OnDrag has marked a drag under way, so only
            // one drag runs at a time.
            if (isDraggable && !isDragging)
            {
                nowPointerId = e.pointerId;
                //マウスポインタの座標をローカル座標に変換する
                RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponent<RectTransform>(), e.position, Camera.main, out localPos);
                //クリック位置から見たすべてのノードまでの距離を格納
                distanceMatrix = nodeVectors.Select(p => p.Select(q => Vector2.Distance(localPos, q)).ToArray()).ToArray();
                //を格納した2次元配列の中の最小値
                var minDistance = distanceMatrix.Aggregate((a, b) => (a.Min() < b.Min() ? a : b)).Min();
                //最小値の位置にあるインデックスから行列が分かる
                var r = distanceMatrix.Where(p => p.Contains(minDistance)).Select(p => new { row = Array.IndexOf(distanceMatrix, p), column = Array.IndexOf(p, minDistance) }).SingleOrDefault();
                // The nearest node is found in three steps. Aggregate keeps the row whose smallest
                // distance is lowest, and Min takes that value. The row holding that exact value
                // is then looked up: its index in distanceMatrix gives the row, and the value's
                // index within the row gives the column.
                lineBeginPoint = nodeMatrix[r.row, r.column].transform.localPosition;
                lineBeginRow = r.row;
                lineBeginColumn = r.column;
                // A new temporary line is made from the Line prefab and put under the panel's
                // parent at z -1, in front of the grid lines at z +1. Point 0 is pinned to the
                // start node, and LineDraw moves point 1 with the pointer.
                tempLineRenderer = ((GameObject)Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectInOrder/Prefabs/Line"))).GetComponent<LineRenderer>();
                tempLineRenderer.gameObject.transform.SetParent(gameObject.transform.parent.transform, false);  //階層・位置調整
                tempLineRenderer.gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
                tempLineRenderer.SetPosition(0, lineBeginPoint);
            }
        }

        public void OnDrag(PointerEventData e)
        {
            if (e.pointerId == nowPointerId)
            {
                isDragging = true;
                // localPos and distanceMatrix are refreshed for the current pointer before
                // LineDraw reads them; a drag event that arrives while LineDraw is running is
                // dropped.
                if (!isLineProcessing && isDraggable)
                {
                    //マウスポインタの座標をローカル座標に変換する s
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponent<RectTransform>(), e.position, Camera.main, out localPos);
                    distanceMatrix = nodeVectors.Select(p => p.Select(q => Vector2.Distance(localPos, q)).ToArray()).ToArray();
                    StartCoroutine(LineDraw());
                }
            }
        }

        public void OnEndDrag(PointerEventData e)
        {
            if (e.pointerId == nowPointerId)
            {
                // Only the temporary line is removed; grid lines switched on during the drag stay
                // on.
                if (tempLineRenderer != null)
                {
                    Destroy(tempLineRenderer.gameObject);
                }
                // The board is judged after every drag, so a drag that completes the last path
                // ends the question straight away.
                if (Judgement())
                {
                    isSeikai = true;
                    mainController.StartCoroutine(mainController.SeikaiJudge());
                }
                // Cleared last, so clicks stay ignored until the drag has fully ended.
                isDragging = false;
            }
        }

        /// <summary>
        /// The coroutine body runs synchronously up to its only yield, so the whole step happens
        /// inside the OnDrag call that started it.
        /// </summary>
        private IEnumerator LineDraw()
        {
            isLineProcessing = true;
            // Point 1 follows the pointer even when no node is near.
            tempLineRenderer.SetPosition(1, localPos);      //線を引く
            //すべてのノードまでの距離の最小値
            var minDistance = distanceMatrix.Aggregate((a, b) => (a.Min() < b.Min() ? a : b)).Min();

            // Example: with the pointer 30 units from a node, 30 < 50 and the step is checked; at
            // 60 units nothing snaps and only the temporary line moves.
            if (minDistance < tieDistance)
            {
                var r = distanceMatrix.Where(p => p.Contains(minDistance)).Select(p => new { row = Array.IndexOf(distanceMatrix, p), column = Array.IndexOf(p, minDistance) }).SingleOrDefault();

                Vector2 nowPoint = nodeMatrix[r.row, r.column].transform.localPosition;
                var rowColumnDiff = new int[] { r.row - lineBeginRow, r.column - lineBeginColumn };

                // A zero column difference means a move along a column; once the unit-step test
                // below passes, every other case is a move along a row.
                var isVerticalLine = (rowColumnDiff[1] == 0);
                var isDiffPossitive = (rowColumnDiff[0] >= 0) && (rowColumnDiff[1] >= 0);
                // Example traces from start (2,3). To (2,4) the difference is {0,1}: not vertical,
                // positive and one step, so horizontalLineMatrix[2,3] switches on. To (1,3) it is
                // {-1,0}: vertical and negative, so verticalLineMatrix[1,3] switches on. To the
                // diagonal (3,4) the product of the two parts is 1, and to (2,5) the larger part
                // is 2, so neither switches a line on and the start stays at (2,3).
                var isNearestDiff = (Math.Max(Math.Abs(rowColumnDiff[0]), Math.Abs(rowColumnDiff[1])) == 1) && (rowColumnDiff[0] * rowColumnDiff[1] == 0);

                //最も近い場所が1つ前の場所から真上・真下・真横にあって、移動したなら
                if (lineBeginPoint != nowPoint && isNearestDiff)
                {
                    // Dragging only ever switches lines on, and a line already on is left as it
                    // is; lines are switched off only by clicks or the reset button.
                    if (isVerticalLine)
                    {
                        // A step down or right uses the start cell as the index. A step up or left
                        // uses the cell above or to the left, because each line is stored under
                        // its upper or left node.
                        if (isDiffPossitive)
                        {
                            //rowDiff == 1
                            verticalLineMatrix[lineBeginRow, lineBeginColumn].GetComponent<ConnectInOrderLineController>().setActive(true);
                        }
                        else
                        {
                            //一つ上
                            verticalLineMatrix[lineBeginRow - 1, lineBeginColumn].GetComponent<ConnectInOrderLineController>().setActive(true);
                        }
                    }
                    else
                    {
                        if (isDiffPossitive)
                        {
                            //colDiff == 1
                            horizontalLineMatrix[lineBeginRow, lineBeginColumn].GetComponent<ConnectInOrderLineController>().setActive(true);
                        }
                        else
                        {
                            //一つ左
                            horizontalLineMatrix[lineBeginRow, lineBeginColumn - 1].GetComponent<ConnectInOrderLineController>().setActive(true);
                        }
                    }

                    // The node just reached becomes the new start, and the temporary line is
                    // rebuilt from it, so one drag can chain through many nodes and switch on one
                    // line per step.
                    lineBeginPoint = nowPoint;
                    lineBeginRow = r.row;
                    lineBeginColumn = r.column;
                    Destroy(tempLineRenderer.gameObject);
                    tempLineRenderer = ((GameObject)Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectInOrder/Prefabs/Line"))).GetComponent<LineRenderer>();
                    tempLineRenderer.gameObject.transform.SetParent(gameObject.transform.parent.transform, false);  //階層・位置調整
                    tempLineRenderer.gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
                    tempLineRenderer.SetPosition(0, nodeMatrix[r.row, r.column].transform.localPosition);
                    tempLineRenderer.SetPosition(1, localPos);      //線を引く
                }
            }
            isLineProcessing = false;
            yield return null;
        }

        public void OnPointerClick(PointerEventData e)
        {
            if (!isDragging)
            {
                // The click is resolved with a 3D physics raycast from the main camera. The hit
                // object's parent is taken to be the line object, since Init puts each
                // LineCollider under its line, and that line is toggled.
                Ray ray = camera.ScreenPointToRay(e.position);
                RaycastHit hit = new RaycastHit();
                if (Physics.Raycast(ray, out hit))
                {
                    hit.transform.parent.gameObject.GetComponent<ConnectInOrderLineController>().OnLineClick();
                    // As after a drag, the board is judged after each toggle; here the coroutine
                    // is started by name on the controller.
                    if (Judgement())
                    {
                        isSeikai = true;
                        mainController.StartCoroutine("SeikaiJudge");
                    }
                }
            }
        }

        public void ResetButtonClick()
        {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_HAJIMEKARA, false);
            // Every object tagged Line is switched off, and through setActive this also clears the
            // matching side flags on both end nodes.
            foreach (GameObject i in GameObject.FindGameObjectsWithTag("Line"))
            {
                i.GetComponent<ConnectInOrderLineController>().setActive(false);
            }
        }

        /// <summary>
        /// Must run after mainController.nowAnswerArray is filled (LoadQuestion calls it). It
        /// rebuilds every array and object of the board from that data and turns dragging back on
        /// only at the end.
        /// </summary>
        public void Init()
        {
            isDraggable = false;
            isDragging = false;
            localPos = Vector2.zero;
            tateSize = mainController.nowAnswerArray.Length;      //行数
            yokoSize = mainController.nowAnswerArray[0].Length;    //列数
            //pivotで指定した中心点から描くパネル上の幅で見たときの座標間の距離
            nodeInterval = new float[] { drawRectSize.x / (yokoSize - 0.5f), drawRectSize.y / (tateSize - 0.5f) }.Min();
            // Example for 4 rows and 5 columns: nodeInterval is min(600/4.5, 400/3.5) = 114.29, so
            // zeroPoint is (-228.57, 121.43) and the grid spans x from -228.57 to 228.57.
            zeroPoint = new Vector2(-nodeInterval * (yokoSize - 1) / 2.0f, nodeInterval * (tateSize - 1) / 2.0f - 50);
            nodeMatrix = new GameObject[tateSize, yokoSize];
            nodeWithOrderMatrix = new GameObject[maxNumOfGroup, maxNumOfOrder];
            horizontalLineMatrix = new GameObject[tateSize, yokoSize - 1];
            verticalLineMatrix = new GameObject[tateSize - 1, yokoSize];
            nodeVectors = new Vector2[tateSize][];
            numOfGroup = 0;
            endNum = 0;

            for (int i = 0; i < tateSize; i++)
            {
                nodeVectors[i] = new Vector2[yokoSize];
                for (int j = 0; j < yokoSize; j++)
                {
                    //ノードの生成
                    var pos = new Vector2(zeroPoint.x + nodeInterval * j, zeroPoint.y - nodeInterval * i);
                    // Instantiate puts the node at pos, and SetParent with worldPositionStays
                    // false keeps those values as its local position, so nodeMatrix positions and
                    // nodeVectors agree.
                    GameObject node = (GameObject)Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectInOrder/Prefabs/Node"), pos, Quaternion.identity);
                    node.transform.SetParent(gameObject.transform, false);
                    node.name = "Node" + i + '-' + j;
                    nodeMatrix[i, j] = node;
                    nodeVectors[i][j] = pos;

                    // Each answer cell is read as [group, order]. Order 0 marks a cell with no
                    // number; it is made invisible and left out of nodeWithOrderMatrix.
                    int group = mainController.nowAnswerArray[i][j][0];
                    int order = mainController.nowAnswerArray[i][j][1];
                    var node_ctr = node.GetComponent<ConnectInOrderNodeController>();
                    node_ctr.groupNumber = group;
                    node_ctr.setOrderNumber(order);
                    node_ctr.tag = "Node";
                    if (order == 0) node.GetComponent<Image>().color = Color.clear;
                    if (order != 0) nodeWithOrderMatrix[group, order] = node;

                    // Example: cells with groups 0, 1 and 2 and orders up to 5 give numOfGroup 3
                    // and endNum 5.
                    if ((group + 1) > numOfGroup) numOfGroup = group + 1;
                    if (order > endNum) endNum = order;
                }
            }

            //初期化：各ノードの隣の4つのノードを求める
            for (int i = 0; i < tateSize; i++)
            {
                for (int j = 0; j < yokoSize; j++)
                {
                    var node_ctr = nodeMatrix[i, j].GetComponent<ConnectInOrderNodeController>();
                    // Index 0 is up, 1 right, 2 down and 3 left, and directions off the edge stay
                    // null; isConnected uses the same indexes when the line controllers set it.
                    node_ctr.nearestNode = new GameObject[4];
                    if (i > 0) node_ctr.nearestNode[0] = nodeMatrix[i - 1, j];              //上
                    if (j < yokoSize - 1) node_ctr.nearestNode[1] = nodeMatrix[i, j + 1];   //右
                    if (i < tateSize - 1) node_ctr.nearestNode[2] = nodeMatrix[i + 1, j];   //下
                    if (j > 0) node_ctr.nearestNode[3] = nodeMatrix[i, j - 1];              //左
                }
            }

            //横線作り
            for (int i = 0; i < tateSize; i++)
            {
                for (int j = 0; j < yokoSize - 1; j++)
                {
                    GameObject line = (GameObject)Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectInOrder/Prefabs/Line"));
                    LineRenderer line_renderer = line.GetComponent<LineRenderer>();
                    ConnectInOrderLineController line_ctr = line.GetComponent<ConnectInOrderLineController>();
                    // The name joins row and column digits; for row 1, column 2 it gives
                    // "Line12-13".
                    line.name = "Line" + i + j + '-' + i + (j + 1);
                    horizontalLineMatrix[i, j] = line;
                    line_renderer.SetPosition(0, nodeVectors[i][j]);
                    line_renderer.SetPosition(1, nodeVectors[i][j + 1]);
                    line_renderer.tag = "Line";
                    line.transform.SetParent(gameObject.transform.parent.transform, false); //階層・位置調整
                    line.transform.localPosition = new Vector3(0.0f, 0.0f, +1.0f);
                    line_ctr.isVertical = false;
                    // The left node is listed first; setActive relies on this order to set
                    // direction 1 on it and direction 3 on the right node.
                    line_ctr.connectedNode = new GameObject[] { nodeMatrix[i, j], nodeMatrix[i, j + 1] };
                    // Each line starts active from its own Awake, so this call really does switch
                    // it off, recolouring it and clearing both end nodes' flags.
                    line_ctr.setActive(false);

                    //ColliderのGameObjectを生成(作成して生成すると生成した位置にずれる)
                    BoxCollider li_col = ((GameObject)Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectInOrder/Prefabs/LineCollider"), (nodeVectors[i][j] + nodeVectors[i][j + 1]) / 2.0f, Quaternion.identity)).GetComponent<BoxCollider>();
                    //ローカル座標調整
                    li_col.transform.SetParent(line.transform, false);
                    //Colliderのサイズ調整
                    li_col.size = new Vector3(nodeInterval, 10.0f, 25.0f);
                    //とりあえずColliderを有効にしてとく
                    li_col.enabled = true;
                    //RigidBodyを起動
                    li_col.gameObject.GetComponent<Rigidbody>().WakeUp();
                }
            }

            //縦線作り
            for (int i = 0; i < tateSize - 1; i++)
            {
                for (int j = 0; j < yokoSize; j++)
                {
                    GameObject line = (GameObject)Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectInOrder/Prefabs/Line"));
                    LineRenderer line_renderer = line.GetComponent<LineRenderer>();
                    ConnectInOrderLineController line_ctr = line.GetComponent<ConnectInOrderLineController>();
                    line.name = "Line" + i + j + '-' + (i + 1) + j;
                    verticalLineMatrix[i, j] = line;
                    line_renderer.SetPosition(0, nodeVectors[i][j]);
                    line_renderer.SetPosition(1, nodeVectors[i + 1][j]);
                    line_renderer.tag = "Line";
                    line.transform.SetParent(gameObject.transform.parent.transform, false); //階層・位置調整
                    line.transform.localPosition = new Vector3(0.0f, 0.0f, +1.0f);
                    line_ctr.isVertical = true;
                    // The upper node is listed first, so setActive sets direction 2 on it and
                    // direction 0 on the lower node.
                    line_ctr.connectedNode = new GameObject[] { nodeMatrix[i, j], nodeMatrix[i + 1, j] };
                    line_ctr.setActive(false);

                    //ColliderのGameObjectを生成
                    BoxCollider li_col = ((GameObject)Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "ConnectInOrder/Prefabs/LineCollider"), (nodeVectors[i][j] + nodeVectors[i + 1][j]) / 2.0f, Quaternion.identity)).GetComponent<BoxCollider>();
                    //ローカル座標調整
                    li_col.transform.SetParent(line.transform, false);
                    //コライダーのサイズ調整
                    li_col.size = new Vector3(10.0f, nodeInterval, 25.0f);
                    //とりあえずコライダーを有効 
                    li_col.enabled = true;
                    //RigidBodyを起動
                    li_col.gameObject.GetComponent<Rigidbody>().WakeUp();
                }
            }

            //カメラ(タグ)を自動で探す
            this.camera = Camera.main;
            // Dragging is turned on only after the whole board exists.
            isDraggable = true;
        }

        /// <summary>
        /// Works in two passes and returns false at the first failure. First, each node's count of
        /// connected lines must fit its role. Then each group is walked line by line from order 1
        /// to endNum, to check that consecutive numbers are joined without touching another
        /// numbered node.
        /// </summary>
        private bool Judgement()
        {
            GameObject[] startNode = new GameObject[numOfGroup];

            //ノードの配線数チェック
            for (int i = 0; i < tateSize; i++)
            {
                for (int j = 0; j < yokoSize; j++)
                {
                    var node = nodeMatrix[i, j].GetComponent<ConnectInOrderNodeController>();
                    int order = node.orderNumber;
                    int connectedNumber = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        if (node.isConnected[k]) connectedNumber++;
                    }
                    //順番ノード以外
                    if (order == 0)
                    {
                        // A cell with no number is either unused (0 lines) or passed through (2
                        // lines); 1, 3 or 4 lines fail.
                        if (connectedNumber != 2 && connectedNumber != 0)
                        {
                            //順番ノード以外が配線数-2
                            Debug.Log("there is node which do not have order number and have " + connectedNumber + " hands");
                            return false;
                        }
                    }
                    //始点ノード
                    else if (order == 1)
                    {
                        startNode[node.groupNumber] = nodeMatrix[i, j];
                        if (connectedNumber != 1)
                        {
                            //始点が配線数-1
                            Debug.Log("there is starting node which have " + connectedNumber + " hands");
                            return false;
                        }
                    }
                    //終点ノード
                    else if (order == endNum)
                    {
                        // endNum is the largest order on the whole board, so only nodes carrying
                        // that number count as end points; numbered nodes between them need
                        // exactly two lines.
                        if (connectedNumber != 1)
                        {
                            //終点が配線数-1
                            Debug.Log("there is end node which have " + connectedNumber + " hands");
                            return false;
                        }
                    }
                    //上記に当てはまらない
                    else
                    {
                        if (connectedNumber != 2)
                        {
                            //それ以外はgroup数-2
                            Debug.Log("there is node which have order number and have " + connectedNumber + " hands");
                            return false;
                        }
                    }
                }
            }

            //グループ数分ループ
            for (int group = 0; group < numOfGroup; group++)
            {
                // prevKey holds the direction of the last step. It is reset only once per group,
                // so each segment's walk starts out knowing the direction the previous segment
                // arrived from.
                int prevKey = -1;
                // The segments are (1,2), (2,3) up to (endNum-1, endNum); with endNum 4, each
                // group gets three walks.
                for (int orderOfNode = 1; orderOfNode < endNum; orderOfNode++)
                {
                    GameObject nowNode = nodeWithOrderMatrix[group, orderOfNode];
                    GameObject nextNode = nodeWithOrderMatrix[group, orderOfNode + 1];
                    bool linkFlag = false;
                    //開始点からスタート
                    GameObject posNode = nowNode;
                    // s only builds the visited-path text for the debug log.
                    string s = nowNode.ToString();
                    while (!linkFlag)
                    {
                        for (int positionKey = 0; positionKey < 4; positionKey++)
                        {
                            ConnectInOrderNodeController posNode_ctr = posNode.GetComponent<ConnectInOrderNodeController>();
                            //posNodeがつながっている
                            if (posNode_ctr.isConnected[positionKey])
                            {
                                //上記以外で元来た道じゃない
                                if (positionKey != ((prevKey + 2) % 4) || (prevKey == -1))
                                {
                                    GameObject node = posNode_ctr.nearestNode[positionKey];
                                    ConnectInOrderNodeController node_ctr = node.GetComponent<ConnectInOrderNodeController>();
                                    if (node == nextNode)
                                    {
                                        linkFlag = true;
                                        prevKey = positionKey;
                                        s += ", " + nextNode.ToString();
                                        Debug.Log(orderOfNode + " and " + (orderOfNode + 1) + " of group" + group + " is connected");
                                        Debug.Log("went through " + s);
                                        break;
                                    }
                                    else
                                    {
                                        // Cells with group -1 are passed through: the walk moves
                                        // there, records the direction, and positionKey = -1 makes
                                        // the scan restart at 0 after the loop increment.
                                        if (node_ctr.groupNumber == -1)
                                        {
                                            //残りのかどこかにnextNodeがある
                                            posNode = node;
                                            s = s + ", " + posNode.ToString();
                                            prevKey = positionKey;
                                            positionKey = -1;   //移動先のノードで最初から探す
                                        }
                                        else
                                        {
                                            // Reaching any other numbered node before nextNode
                                            // fails: in its own group the numbers are out of
                                            // order, and in another group two paths are joined.
                                            if (node_ctr.groupNumber == group)
                                            {
                                                Debug.Log("NOT CONNECTED IN ORDER");
                                            }
                                            else
                                            {
                                                Debug.Log("DIFFERENT GROUP IS CONNECTED");
                                            }
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Every node's line count fits its role, and every group's numbers are linked in
            // order.
            return true;
        }
    }
}

/*
 * Runs a puzzle where the player fills in the links of a grid of 3D-indexed nodes, either by
 * tapping a link or by dragging a line across neighbouring nodes. A question dictionary becomes a
 * LevelData whose "line" array holds seven ints per link: two node indices and a state.
 * EnumLoadLevel reads that array into the nodes' connections. It counts how many answer links
 * remain, measures the shape's bounding box, and spawns a matching 3D preview block. The click and
 * drag handlers toggle links through the shared connections dictionary and keep remainingLines
 * current; when it reaches zero the answer is submitted. In live editing, edits are instead
 * written back to JSON and reloaded through the same load path.
 */
using DG.Tweening;
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LitJson;
using Games.InGameEditor;

namespace Games.Pittan3D
{
    /// <summary>
    /// Keeps per-level state across the input handlers: connections, usedNodes, remainingLines,
    /// computedSize and the tutorial fields are rebuilt on each load and read by every click or
    /// drag.
    /// </summary>
    public class Pittan3DController : IGameController
    {
        #region Variables
        /// <summary>
        /// Screen-space shift added to pointer positions before each raycast and in
        /// GetMousePosition, so hit tests and the drawn line use the same shifted point.
        /// </summary>
        [SerializeField]
        private Vector2 inputPositionOffset;
        [SerializeField]
        private Pittan3DNode[] nodes;
        [SerializeField]
        private Transform rootConnections;
        [SerializeField]
        private Transform nodesLayout;
        /// <summary>
        /// Current level; GetLevelData copies every field except line from this instance, so a
        /// level must have been set before it is called.
        /// </summary>
        private LevelData levelData;
        [SerializeField]
        private CanvasGroup gameCanvasGroup;
        [SerializeField]
        private CanvasGroup previewCanvasGroup;
        [SerializeField]
        private Canvas gameCanvas;
        [SerializeField]
        private Camera gameCamera;
        /// <summary>
        /// Number of answer links not yet in their correct state. Loading adds one per answer link,
        /// each toggle moves it by one, and zero ends the question.
        /// </summary>
        [SerializeField]
        private int remainingLines;
        [SerializeField]
        private Color currentLevelColor;
        /// <summary>
        /// Picked by sortingnum / 20 on load, so sorting numbers 0 to 19 use entry 0, 20 to 39
        /// entry 1, and so on; the array must cover the highest sorting number used.
        /// </summary>
        [SerializeField]
        public Color[] levelColors;
        [SerializeField]
        private Pittan3DDraggableLine draggableLine;

        /// <summary>
        /// Node the drag line is currently anchored to; it moves to each new node the pointer
        /// crosses.
        /// </summary>
        private Pittan3DNode draggedNode;

        [SerializeField]
        private Transform root3DBlock;
        [SerializeField]
        private GameObject preview3DBlock;
        [SerializeField]
        private GameObject previewPlatform;
        [SerializeField]
        private Transform[] previewCubes;

        [SerializeField]
        private GameObject[] prefabBlockList;
        /// <summary>
        /// Each quaternion is read as four packed floats for the preview surface, x and y as
        /// texture tiling and z and w as texture offset, indexed in parallel with prefabBlockList.
        /// </summary>
        [SerializeField]
        private Quaternion[] blocksTilingAndOffset;
        [SerializeField]
        private Material previewSurfaceMaterial;
        [SerializeField]
        private Material[] previewCubesMaterial;
        [SerializeField]
        private Animator tapTutorialAnimator;
        /// <summary>
        /// Maps a node index to its node, filled once by Init; EnumLoadLevel looks up both ends of
        /// every link here.
        /// </summary>
        [SerializeField]
        private Dictionary<Vector3, Pittan3DNode> dictNodes = new Dictionary<Vector3, Pittan3DNode>();
        /// <summary>
        /// Nodes touched by the level's links, added once per link end, so a node shared by several
        /// links appears several times.
        /// </summary>
        [SerializeField]
        private List<Pittan3DNode> usedNodes = new List<Pittan3DNode>();
        /// <summary>
        /// Keyed by a connection's A-to-B identifier; looking up a connection's B-to-A identifier
        /// returns the mirror connection owned by the node at the other end.
        /// </summary>
        [SerializeField]
        private Dictionary<string, Pittan3DNodeConnection> connections = new Dictionary<string, Pittan3DNodeConnection>();
        #endregion
        /// <summary>
        /// Set the first time the tap tutorial is shown and not cleared by any code here, so the
        /// tutorial appears at most once per controller.
        /// </summary>
        private bool isTapTutorialShown;
        private bool isInitialized;
        #region Responsive Variables
        /// <summary>
        /// These three arrays are indexed by the size bucket 0 to 3 from the shape-size switch, so
        /// each needs at least four entries; the view dropdown's editor view uses their last entry.
        /// </summary>
        [SerializeField]
        private float[] adjustmentScale;
        [SerializeField]
        private float[] adjustmentY;
        [SerializeField]
        private Vector2[] adjustmentBlockingSize;

        [SerializeField]
        private RectTransform[] blockingAdjustmentTargets;
        [SerializeField]
        private Transform[] scaleAdjustmentTargets;
        [SerializeField]
        private Transform[] yaxisAdjustmentTargets;
        /// <summary>
        /// One list of node indices per size bucket; nodes at these indices ignore taps and drags
        /// for shapes of that bucket.
        /// </summary>
        [Serializable]
        public class NodeIndexBlackList
        {
            public Vector3[] nodeIndexes;
        }
        [SerializeField]
        private NodeIndexBlackList[] nodeIndexBlackList;
        #endregion
        /// <summary>
        /// Link where the tap tutorial is currently pointing, or null when none is shown.
        /// </summary>
        [SerializeField]
        private Pittan3DNodeConnection tutorialIncorrectConnection;
        /// <summary>
        /// Bounding box of the loaded links in absolute index units; -1 in a component means no
        /// link has set it yet.
        /// </summary>
        private Vector3 minShapeSize;
        private Vector3 maxShapeSize;
        /// <summary>
        /// maxShapeSize minus minShapeSize, used to pick the size bucket for scaling and for the
        /// blacklist.
        /// </summary>
        private Vector3 computedSize;

        #region IEC
        [SerializeField]
        private InGameLevelEditor inGameLevelEditor;

        /// <summary>
        /// Writes the current level into the JSON field and then reloads from that field, so every
        /// editor change takes the same path through EnumLoadLevel as a normal load; the write must
        /// come first.
        /// </summary>
        public void SyncJsonAndGridLayout()
        {
            inGameLevelEditor.SetInputFieldValue("JsonValue", JsonUtility.ToJson(GetLevelData()));
            ConvertFromJsonToGridLayout();
        }
        #endregion
        /// <summary>
        /// Rebuilds the connections dictionary from fresh node connections, all set to Empty, and
        /// shows the game canvas.
        /// </summary>
        public void ResetConnections()
        {
            connections.Clear();
            for (int i = 0; i < nodes.Length; i++)
            {
                Pittan3DNode node = nodes[i];
                // Recreates this node's connection objects under rootConnections before they are
                // read back.
                node.CreateNodeConnections(rootConnections);
                node.GetConnections().ForEach(conn =>
                {
                    if (conn != null)
                    {
                        conn.InitNodeConnection(ConnectionStates.Empty);

                        // Only the first direction met for a pair is stored under its own key
                        // here.
                        if (!connections.ContainsKey(conn.GetAtoBIdentifier()))
                        {
                            connections.Add(conn.GetAtoBIdentifier(), conn);
                            // A connection is activated only when its mirror has not been stored
                            // yet, so of each A-to-B and B-to-A pair only the first one met is
                            // switched on.
                            if (!connections.ContainsKey(conn.GetBtoAIdentifier()))
                            {
                                conn.gameObject.SetActive(true);
                            }
                        }
                    }
                });
            }
            SetCanvasGroupsVisible(true);
        }

        /// <summary>
        /// Serialises the grid's non-empty links into a new LevelData line array, seven ints per
        /// link from ToIntArray, and returns it after storing it in levelData.
        /// </summary>
        public object GetLevelData()
        {
            List<int> lineData = new List<int>();
            List<string> doublesChecker = new List<string>();
            foreach (Pittan3DNode node in nodes)
            {
                node.GetConnections().ForEach(conn =>
                {
                    if (conn != null)
                    {
                        if (conn.GetCurrentConnectionState() != ConnectionStates.Empty)
                        {
                            // Both directions of a link live on different nodes, so a link is
                            // skipped if either of its identifiers was already recorded; this way
                            // each pair is written once.
                            if (doublesChecker.Where(val => val == conn.GetAtoBIdentifier() || val == conn.GetBtoAIdentifier()).FirstOrDefault() != null)
                            {
                                return;
                            }
                            doublesChecker.Add(conn.GetAtoBIdentifier());
                            doublesChecker.Add(conn.GetBtoAIdentifier());

                            lineData.AddRange(conn.ToIntArray());
                        }
                    }
                });
            }
            // Every other field is carried over from the current levelData; only line is replaced.
            levelData = new LevelData(levelData.sortingnum, levelData.id, levelData.name, levelData.level, levelData.subtitle, levelData.is_hint, levelData.is_touch_hint, levelData.is_new_json, levelData.is_rotating, levelData.block, lineData.ToArray());
            return levelData;
        }

        /// <summary>
        /// Parses the JSON field with MiniJSON and loads it as a question; it skips when the field
        /// holds no text.
        /// </summary>
        public void ConvertFromJsonToGridLayout()
        {
            string json = inGameLevelEditor.GetInputFieldValue("JsonValue");
            if (json != string.Empty)
            {
                StartCoroutine(EnumLoadLevel(Json.Deserialize(json) as Dictionary<string, object>));
            }
        }

        /// <summary>
        /// Runs its body once per controller; later calls return at once.
        /// </summary>
        private void Init()
        {

            if (isInitialized)
            {
                return;
            }

            // isInitialized is false here, so this always sets it to true.
            isInitialized = !isInitialized;

            // Dictionary.Add throws on a repeated key, so every node needs a distinct index.
            dictNodes.Clear();
            foreach (Pittan3DNode n in nodes)
            {
                dictNodes.Add(n.GetNodeIndex(), n);
            }

            // Single touch keeps each drag to one pointer; OnDestroy restores both settings.
            Input.multiTouchEnabled = false;
            if (Application.isEditor)
            {
                Application.runInBackground = true;
            }
        }

        private void OnDestroy()
        {
            Input.multiTouchEnabled = true;
            if (Application.isEditor)
            {
                Application.runInBackground = false;
            }
        }

        /// <summary>
        /// When the level allows it, the preview platform turns about its Y axis at 25 degrees per
        /// second.
        /// </summary>
        protected new void FixedUpdate()
        {
            if (levelData.is_rotating)
            {
                previewPlatform.transform.Rotate(new Vector3(0, Time.deltaTime * 25, 0));
            }
        }

        /// <summary>
        /// In live editing this builds the editor controls and fills the JSON field from the
        /// current grid instead of loading the question; otherwise it starts the normal load.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
            {
                Init();
                ResetConnections();
                tapTutorialAnimator.gameObject.SetActive(false);
                tutorialIncorrectConnection = null;

                // Level Input
                inGameLevelEditor.AddInputField("LevelValue", "Sorting Number (例：0 〜 99)", InputField.ContentType.IntegerNumber, InputField.LineType.SingleLine, new Vector2(350f, 40f), (val) =>
                {
                    // A non-numeric entry parses as 0, which TryParse writes over the initial 10;
                    // the result sets both level and sortingnum.
                    int sortingNumber = 10;
                    int.TryParse(inGameLevelEditor.GetInputFieldValue("LevelValue"), out sortingNumber);
                    levelData.level = levelData.sortingnum = sortingNumber;
                    SyncJsonAndGridLayout();
                });

                // Block Dropdown
                inGameLevelEditor.AddDropDown("PreviewValue", new string[] { "1", "2-1", "3-1", "3-2", "4-1", "4-2", "4-3", "4-4", "4-5", "4-6", "4-7", "4-8", "5-1", "5-2", "5-3", "5-4", "5-5", "5-6", "5-7", "5-8", "5-9", "5-10", "5-11", "5-12", "5-13", "5-14", "5-15", "5-17", "5-18", "5-19", "5-20", "5-21", "5-22", "5-23", "5-24", "5-25", "5-26", "5-27", "5-28", "5-29" }, (index) =>
                {
                    // The dropdown text becomes the block name, which SpawnPreview matches against
                    // prefab names.
                    levelData.block = inGameLevelEditor.GetDropDownValue("PreviewValue");
                    SyncJsonAndGridLayout();
                });

                // Rotate Toggle
                inGameLevelEditor.AddToggle("IsRotatingValue", "is_rotating", true, new Vector2(350f, 40f), (isOn) =>
                {
                    levelData.is_rotating = inGameLevelEditor.GetToggleValue("IsRotatingValue");
                    SyncJsonAndGridLayout();
                });

                // Json input
                inGameLevelEditor.AddInputField("JsonValue", string.Empty, InputField.ContentType.Standard, InputField.LineType.MultiLineNewline, new Vector2(400f, 200f), (val) =>
                {

                });

                // Change canvas scale/adjustment view
                inGameLevelEditor.AddDropDown("ViewValue", new string[] { "Editor View", "Game View" }, (val) =>
                {
                    // Index 0 (editor view) applies the last, largest entry of the scale and Y
                    // arrays; any other index sizes the view from the loaded shape, like a normal
                    // game load.
                    if (val == 0)
                    {
                        // apply max
                        foreach (Transform scaleTarget in scaleAdjustmentTargets)
                        {
                            scaleTarget.localScale = new Vector3(adjustmentScale[adjustmentScale.Length - 1], adjustmentScale[adjustmentScale.Length - 1], adjustmentScale[adjustmentScale.Length - 1]);
                        }

                        foreach (Transform yAxisTarget in yaxisAdjustmentTargets)
                        {
                            yAxisTarget.localPosition = new Vector3(yAxisTarget.localPosition.x, adjustmentY[adjustmentY.Length - 1], yAxisTarget.localPosition.z);
                        }
                    }
                    else
                    {
                        // Recomputed from the stored bounding box because the editor load path
                        // skips AdjustScaleAndY.
                        computedSize = maxShapeSize - minShapeSize;
                        AdjustScaleAndY(computedSize);
                    }
                });

                // Apply Json button
                inGameLevelEditor.AddButton("Apply Json", "Apply Json", () =>
                {
                    ConvertFromJsonToGridLayout();
                });

                // Reset button
                inGameLevelEditor.AddButton("Reset", "Reset", () =>
                {
                    // Clears every link to Empty and then shows the emptied grid as JSON.
                    ResetConnections();
                    inGameLevelEditor.SetInputFieldValue("JsonValue", JsonUtility.ToJson(GetLevelData()));
                });

                inGameLevelEditor.SetInputFieldValue("JsonValue", JsonUtility.ToJson(GetLevelData()));
            }
            else
            {
                StartCoroutine(EnumLoadLevel(question));
            }
        }

        /// <summary>
        /// Loads a question dictionary into the grid. It resets all links, rebuilds the connections
        /// dictionary and then applies each seven-int group of the "line" array. While doing so it
        /// counts answer links into remainingLines and grows the shape bounding box. Finally it
        /// colours the used nodes, spawns the preview and sizes the view. It yields once at the
        /// end.
        /// </summary>
        private IEnumerator EnumLoadLevel(Dictionary<string, object> questions)
        {
            Init();
            // ResetConnections shows the canvas, so it is hidden again right after until loading
            // is done.
            ResetConnections();
            tapTutorialAnimator.gameObject.SetActive(false);
            tutorialIncorrectConnection = null;
            remainingLines = 0;
            SetCanvasGroupsVisible(false);
            // Cleared after ResetConnections filled it, because the loop below rebuilds it from
            // the connections created in this pass.
            connections.Clear();
            usedNodes.Clear();
            List<object> lines = questions["line"] as List<object>;
            // is_new_json counts as true whenever the key exists, whatever its value; a missing
            // is_rotating defaults to true. A missing "line" or other required key throws.
            levelData = new LevelData(Convert.ToInt32(questions["sortingnum"]), Convert.ToInt32(questions["id"]), Convert.ToString(questions["name"]), Convert.ToInt32(questions["level"]), Convert.ToString(questions["subtitle"]), Convert.ToBoolean(questions["is_hint"]), Convert.ToBoolean(questions["is_touch_hint"]), questions.ContainsKey("is_new_json") ? true : false, questions.ContainsKey("is_rotating") ? Convert.ToBoolean(questions["is_rotating"]) : true, Convert.ToString(questions["block"]), lines.ConvertAll<int>(Convert.ToInt32).ToArray());
            // Example: sortingnum 45 gives 45 / 20 = 2 in integer division, so levelColors[2].
            currentLevelColor = levelColors[levelData.sortingnum / 20];
            for (int i = 0; i < nodes.Length; i++)
            {
                Pittan3DNode node = nodes[i];
                node.CreateNodeConnections(rootConnections);
                node.GetConnections().ForEach(conn =>
                {
                    // Only keys not already present are added, so the first connection met for an
                    // identifier is the one stored.
                    if (conn != null && !connections.ContainsKey(conn.GetAtoBIdentifier()))
                    {
                        connections.Add(conn.GetAtoBIdentifier(), conn);
                    }
                });
                // Every node is hidden first; only nodes used by a link are coloured again after
                // the loop.
                node.UpdateNodeColor(Color.clear, true);
            }

            List<string> doublesChecker = new List<string>();
            // -1 marks each bounds component as unset; the values stored later are absolute, so
            // they are never -1.
            minShapeSize = maxShapeSize = new Vector3(-1, -1, -1);
            // Each link takes seven ints: first node x, y, z, second node x, y, z, then the
            // connection state. i steps by 7 and norder counts the links.
            for (int i = 0, norder = 0; i < levelData.line.Length; i += 7, norder++)
            {
                bool isNewJson = levelData.is_new_json;

                // Data without is_new_json has its z indices shifted by -1 to match the node grid;
                // new data is used as is.
                Vector3 jsonNormalizer = Vector3.zero;
                if (!isNewJson)
                    jsonNormalizer = new Vector3(0, 0, -1);

                Vector3 connection1NodeIndex = new Vector3(levelData.line[i], levelData.line[i + 1], levelData.line[i + 2]);
                Vector3 connection2NodeIndex = new Vector3(levelData.line[i + 3], levelData.line[i + 4], levelData.line[i + 5]);
                connection1NodeIndex += jsonNormalizer;
                connection2NodeIndex += jsonNormalizer;
                ConnectionStates connectionState = (ConnectionStates)(levelData.line[i + 6]);
                Pittan3DNode node1 = null;
                Pittan3DNode node2 = null;

                {
                    // Both ends are put in a fixed order: the pair is swapped when the second end
                    // is lower in y, higher in z, or, at equal y and z, lower in x. Example:
                    // (1,0,0) then (0,0,0) gives delta (-1,0,0), so node1 becomes (0,0,0).
                    var delta = connection2NodeIndex - connection1NodeIndex;
                    if (delta.y < 0 || delta.z > 0 || (delta.y == 0 && delta.z == 0 && delta.x < 0))
                    {
                        Vector3 temp = connection1NodeIndex;
                        connection1NodeIndex = connection2NodeIndex;
                        connection2NodeIndex = temp;
                    }
                }

                // The dictionary indexer throws KeyNotFoundException for an index with no node, so
                // every link must name existing nodes.
                node1 = dictNodes[connection1NodeIndex];
                node2 = dictNodes[connection2NodeIndex];

                if (node1 == null)
                {
                    continue;
                }

                // Each end records the link to the other with the given state; the returned
                // connections are the ones stored below.
                var connection1 = node1.SetNodeConnection(connection2NodeIndex, connectionState, rootConnections);
                Pittan3DNodeConnection connection2 = node2.SetNodeConnection(connection1NodeIndex, connectionState, rootConnections);

                if (connection1 == null)
                {
                    continue;
                }

                // While editing, a link repeated in the data in either direction is applied to the
                // nodes but not counted or stored a second time.
                if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
                {
                    if (doublesChecker.Where(val => val == connection1.GetAtoBIdentifier() || val == connection1.GetBtoAIdentifier()).FirstOrDefault() != null)
                    {
                        continue;
                    }
                    doublesChecker.Add(connection1.GetAtoBIdentifier());
                    doublesChecker.Add(connection1.GetBtoAIdentifier());
                }

                // The loaded connections replace the dictionary entries only while the stored
                // entry is still Empty, so the first state loaded for a link wins.
                if (connections[connection1.GetAtoBIdentifier()].GetCurrentConnectionState() == ConnectionStates.Empty)
                {
                    connections[connection1.GetAtoBIdentifier()] = connection1;
                    connections[connection2.GetAtoBIdentifier()] = connection2;
                }

                // Each link that belongs to the answer adds one line the player still has to set.
                if (node1.GetNodeConnection(connection2NodeIndex).IsConnectionAnswer())
                {
                    remainingLines++;
                }

                usedNodes.Add(node1);
                usedNodes.Add(node2);

                // For x and y the larger index feeds the maximum and the smaller the minimum. For
                // z this is reversed, so when z indices run negative the absolute values still
                // order the same way. Example: z of 0 and -2 give cz1 = 2 and cz2 = 0.
                int cx1 = (int)Mathf.Abs(connection1NodeIndex.x > connection2NodeIndex.x ? connection1NodeIndex.x : connection2NodeIndex.x);
                int cy1 = (int)Mathf.Abs(connection1NodeIndex.y > connection2NodeIndex.y ? connection1NodeIndex.y : connection2NodeIndex.y);
                int cz1 = (int)Mathf.Abs(connection1NodeIndex.z < connection2NodeIndex.z ? connection1NodeIndex.z : connection2NodeIndex.z);

                int cx2 = (int)Mathf.Abs(connection1NodeIndex.x < connection2NodeIndex.x ? connection1NodeIndex.x : connection2NodeIndex.x);
                int cy2 = (int)Mathf.Abs(connection1NodeIndex.y < connection2NodeIndex.y ? connection1NodeIndex.y : connection2NodeIndex.y);
                int cz2 = (int)Mathf.Abs(connection1NodeIndex.z > connection2NodeIndex.z ? connection1NodeIndex.z : connection2NodeIndex.z);

                // Each component either takes the first value or widens the box; the max checks
                // below do the same with cx1, cy1, cz1.
                if (minShapeSize.x == -1)
                {
                    minShapeSize.x = cx2;
                }
                else if (minShapeSize.x > cx2)
                {
                    minShapeSize.x = cx2;
                }

                if (minShapeSize.y == -1)
                {
                    minShapeSize.y = cy2;
                }
                else if (minShapeSize.y > cy2)
                {
                    minShapeSize.y = cy2;
                }

                if (minShapeSize.z == -1)
                {
                    minShapeSize.z = cz2;
                }
                else if (minShapeSize.z > cz2)
                {
                    minShapeSize.z = cz2;
                }

                if (maxShapeSize.x == -1)
                {
                    maxShapeSize.x = cx1;
                }
                else if (maxShapeSize.x < cx1)
                {
                    maxShapeSize.x = cx1;
                }

                if (maxShapeSize.y == -1)
                {
                    maxShapeSize.y = cy1;
                }
                else if (maxShapeSize.y < cy1)
                {
                    maxShapeSize.y = cy1;
                }

                if (maxShapeSize.z == -1)
                {
                    maxShapeSize.z = cz1;
                }
                else if (maxShapeSize.z < cz1)
                {
                    maxShapeSize.z = cz1;
                }
            }
            // Colours every used node with the level colour; repeats in usedNodes only repaint the
            // same node.
            foreach (Pittan3DNode node in usedNodes)
            {
                node.UpdateNodeColor(currentLevelColor, false);
            }

            // These materials are shared assets, so the colour change affects every renderer that
            // uses them.
            foreach (Material cubMat in previewCubesMaterial)
            {
                cubMat.color = currentLevelColor;
            }

            SpawnPreview(levelData.block);

            // With no links, both bounds stay at -1 and the size is zero, which falls in bucket 0.
            computedSize = maxShapeSize - minShapeSize;

            // Editor sessions keep the scale chosen in the view dropdown.
            if (inGameLevelEditor == null || !inGameLevelEditor.IsLiveEditing())
            {
                AdjustScaleAndY(computedSize);
            }

            SetCanvasGroupsVisible(true);
            // Moved last among its siblings so the nodes draw above the connections and the other
            // canvas children.
            nodesLayout.SetAsLastSibling();

            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
            {
                inGameLevelEditor.SetInputFieldValue("JsonValue", JsonUtility.ToJson(GetLevelData()));
            }
            yield return null;
        }

        /// <summary>
        /// Resizes the side and top/bottom blocker rects with the same size buckets as
        /// AdjustScaleAndY.
        /// </summary>
        private void AdjustBlockerSize(Vector3 size)
        {
            int sizeIndex = blockingAdjustmentTargets.Length - 1;
            // The bucket measure is the x plus y extent, or the z extent if that is larger.
            // Example: size (2,1,3) gives 3, and 3 is not below 3, so bucket 1.
            int computedDiv = (int)size.x + (int)size.y;
            if (computedDiv < size.z)
            {
                computedDiv = (int)size.z;
            }

            // 0 to 2 map to bucket 0, 3 to 1, 4 to 2 and anything larger to 3; the switch always
            // sets sizeIndex.
            switch (computedDiv)
            {
                case 0:
                case 1:
                case 2:
                    sizeIndex = 0;
                    break;
                case 3:
                    sizeIndex = 1;
                    break;
                case 4:
                    sizeIndex = 2;
                    break;
                default:
                    sizeIndex = 3;
                    break;
            }

            foreach (RectTransform t in blockingAdjustmentTargets)
            {
                Vector2 blockingSize = adjustmentBlockingSize[sizeIndex];
                // Rects named BlockLeft or BlockRight take the bucket's width; all others take its
                // height.
                if (t.name == "BlockLeft" || t.name == "BlockRight")
                {
                    t.sizeDelta = new Vector2(blockingSize.x, t.sizeDelta.y);
                }
                else
                {
                    t.sizeDelta = new Vector2(t.sizeDelta.x, blockingSize.y);
                }
            }
        }

        /// <summary>
        /// Sets a uniform scale and a local Y position on the target transforms from the shape
        /// size, using the same buckets as the blocker sizing.
        /// </summary>
        private void AdjustScaleAndY(Vector3 size)
        {
            int sizeIndex = adjustmentScale.Length - 1;
            int computedDiv = (int)size.x + (int)size.y;
            if (computedDiv < size.z)
            {
                computedDiv = (int)size.z;
            }

            switch (computedDiv)
            {
                case 0:
                case 1:
                case 2:
                    sizeIndex = 0;
                    break;
                case 3:
                    sizeIndex = 1;
                    break;
                case 4:
                    sizeIndex = 2;
                    break;
                default:
                    sizeIndex = 3;
                    break;
            }

            foreach (Transform scaleTarget in scaleAdjustmentTargets)
            {
                scaleTarget.localScale = new Vector3(adjustmentScale[sizeIndex], adjustmentScale[sizeIndex], adjustmentScale[sizeIndex]);
            }

            foreach (Transform yAxisTarget in yaxisAdjustmentTargets)
            {
                yAxisTarget.localPosition = new Vector3(yAxisTarget.localPosition.x, adjustmentY[sizeIndex], yAxisTarget.localPosition.z);
            }
        }

        /// <summary>
        /// Shows the preview platform with its rotation reset, and swaps in the block prefab named
        /// prefabName unless that block is already shown.
        /// </summary>
        private void SpawnPreview(string prefabName)
        {
            previewPlatform.transform.localRotation = Quaternion.identity;
            previewPlatform.SetActive(true);
            // If the current block already has that name, the platform is reset but the block and
            // the surface material are left as they are.
            if (preview3DBlock != null && preview3DBlock.name == prefabName)
            {
                return;
            }

            // Old children are removed before the new block is added, so only one block stays
            // under root3DBlock.
            foreach (Transform child in root3DBlock)
            {
                Destroy(child.gameObject);
            }

            int prefabIndex = GetPrefabIndex(prefabName);
            GameObject clone = prefabBlockList[prefabIndex];

            // The clone is renamed below so the name check above matches it on later loads.
            preview3DBlock = Instantiate(clone, clone.transform.position, Quaternion.identity);
            preview3DBlock.transform.SetParent(root3DBlock.transform, false);
            preview3DBlock.name = clone.name;
            // The block's index selects its tiling (x, y) and offset (z, w) on the shared preview
            // surface material.
            previewSurfaceMaterial.mainTextureScale = new Vector2(blocksTilingAndOffset[prefabIndex].x, blocksTilingAndOffset[prefabIndex].y);
            previewSurfaceMaterial.mainTextureOffset = new Vector2(blocksTilingAndOffset[prefabIndex].z, blocksTilingAndOffset[prefabIndex].w);
        }

        /// <summary>
        /// Finds a prefab by exact name; an unknown name falls back to the first prefab.
        /// </summary>
        private int GetPrefabIndex(string prefabName)
        {
            for (int i = 0; i < prefabBlockList.Length; i++)
            {
                if (prefabBlockList[i].name == prefabName)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Adds nothing to the base hint behaviour.
        /// </summary>
        public override void Hint()
        {
            base.Hint();
        }

        /// <summary>
        /// Handles a tap on a link. In live editing it steps the link through its states and syncs
        /// the JSON. In play it toggles the link and its mirror, updates remainingLines and the tap
        /// tutorial, and finishes the question when none remain.
        /// </summary>
        public void OnPointerClick(BaseEventData data)
        {
            // Taps are ignored while a drag line is shown.
            if (draggableLine.gameObject.activeSelf)
            {
                return;
            }

            PointerEventData p = (PointerEventData)data;
            // If the pointer did not land on a link, a raycast at the offset position picks the
            // link whose position is nearest to the pointer.
            Pittan3DNodeConnection conn = p.pointerEnter ? p.pointerEnter.GetComponentInParent<Pittan3DNodeConnection>() : null;

            if (conn == null)
            {
                List<RaycastResult> raycastResults = new List<RaycastResult>();
                // The offset is added to the event position and not removed in this handler.
                p.position = p.position + inputPositionOffset;
                EventSystem.current.RaycastAll(p, raycastResults);
                // -1 means no candidate yet; after that, a link replaces the current one only when
                // it is strictly closer.
                float penUltimateDistance = -1;
                // The distance is measured in 2D world space from the unshifted mouse position to
                // each link's transform.
                Vector3 mWorldPos = gameCamera.ScreenToWorldPoint(Input.mousePosition);
                for (int i = 0; i < raycastResults.Count; i++)
                {
                    var result = raycastResults[i];
                    Pittan3DNodeConnection pittanConn = null;
                    if (pittanConn = result.gameObject.GetComponentInParent<Pittan3DNodeConnection>())
                    {
                        float tempDistance = Vector2.Distance(mWorldPos, pittanConn.transform.position);
                        if (penUltimateDistance == -1)
                        {
                            penUltimateDistance = tempDistance;
                            conn = pittanConn;
                        }
                        else
                        {
                            if (penUltimateDistance > tempDistance)
                            {
                                penUltimateDistance = tempDistance;
                                conn = pittanConn;
                            }
                        }
                    }
                }
            }

            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
            {
                if (conn == null)
                {
                    return;
                }
                // The mirror is looked up through the B-to-A key and given the same state so both
                // directions agree.
                Pittan3DNodeConnection opposite = connections[conn.GetBtoAIdentifier()];

                conn.IncrementNodeConnection();
                opposite.UpdateNodeConnection(conn.GetCurrentConnectionState());
                conn.GetSourceNode().UpdateNodeColor(currentLevelColor, false);
                opposite.GetSourceNode().UpdateNodeColor(currentLevelColor, false);

                SyncJsonAndGridLayout();
                return;
            }

            // Prefilled links are fixed and do not respond to taps.
            if (conn == null || conn.GetCurrentConnectionState() == ConnectionStates.Prefilled)
            {
                return;
            }

            // Links that touch a blacklisted node for the current size bucket are ignored.
            if (IsIndexInBlackList(conn))
            {
                return;
            }

            Pittan3DNodeConnection other = connections[conn.GetBtoAIdentifier()];
            // Toggles the link; true means it moved to its correct state, so one fewer line
            // remains. False means it moved away from it, so one more remains.
            bool shouldSubtract = conn.OnConnectionClickedAndReturnShouldSubtractRemainingLine();

            // The mirror copies the new state so the pair stays in sync.
            other.UpdateNodeConnection(conn.GetCurrentConnectionState());

            if (conn.GetCurrentConnectionState() == ConnectionStates.Filled)
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE);

            if (shouldSubtract)
            {
                remainingLines--;
                if (tutorialIncorrectConnection == conn || tutorialIncorrectConnection == other)
                {
                    tapTutorialAnimator.gameObject.SetActive(false);
                }
            }
            else
            {
                remainingLines++;
                // The first time a non-answer link is toggled in a way that adds a line, the tap
                // tutorial is placed on that link. It is hidden again when that link or its mirror
                // later removes a line.
                if (!isTapTutorialShown && !conn.IsConnectionAnswer() && tutorialIncorrectConnection == null)
                {
                    tapTutorialAnimator.gameObject.SetActive(true);
                    tutorialIncorrectConnection = conn;
                    // The animator is rotated a quarter turn about the view axis from its current
                    // local z value.
                    tapTutorialAnimator.transform.SetPositionAndRotation(tutorialIncorrectConnection.transform.position, Quaternion.AngleAxis(tapTutorialAnimator.transform.localRotation.z + 90f, Vector3.forward));
                    isTapTutorialShown = true;
                }
            }

            // Only the tapped link is recoloured here; its mirror only takes the state.
            if (conn.GetCurrentConnectionState() == ConnectionStates.Filled)
            {
                conn.SetConnectionColor(currentLevelColor);
            }

            conn.GetSourceNode().UpdateNodeColor(currentLevelColor, false);
            other.GetSourceNode().UpdateNodeColor(currentLevelColor, false);

            // Game over
            if (remainingLines == 0)
            {
                // All answer lines are set, so the finishing sequence runs.
                StartCoroutine(EnumNextQuestionAnimation());
            }
        }

        /// <summary>
        /// Starts a drag line at the first node under the shifted pointer, unless editing or that
        /// node is blacklisted.
        /// </summary>
        public void OnBeginDrag(BaseEventData data)
        {
            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
            {
                return;
            }

            PointerEventData p = (PointerEventData)data;

            List<RaycastResult> raycastResults = new List<RaycastResult>();
            p.position = p.position + inputPositionOffset;
            EventSystem.current.RaycastAll(p, raycastResults);
            // The offset is removed again so later handlers see the original pointer position.
            p.position = p.position - inputPositionOffset;

            for (int i = 0; i < raycastResults.Count; i++)
            {
                var result = raycastResults[i];
                // The assignment inside the condition keeps the first node found as the drag
                // anchor.
                if (draggedNode = result.gameObject.GetComponentInParent<Pittan3DNode>())
                {
                    if (IsIndexInBlackList(draggedNode))
                    {
                        return;
                    }
                    draggableLine.transform.SetPositionAndRotation(result.gameObject.transform.position, Quaternion.identity);
                    draggableLine.gameObject.SetActive(true);


                    draggableLine.SetLineColor(currentLevelColor);
                    break;
                }
            }
        }

        /// <summary>
        /// Hides the drag line and finishes the question if the drag left no lines remaining; drags
        /// that never showed a line are ignored.
        /// </summary>
        public void OnEndDrag(BaseEventData data)
        {
            if (!draggableLine.gameObject.activeSelf)
            {
                return;
            }


            PointerEventData p = (PointerEventData)data;

            draggableLine.gameObject.SetActive(false);
            if (remainingLines == 0)
            {
                StartCoroutine(EnumNextQuestionAnimation());
            }
        }

        /// <summary>
        /// Stretches the drag line from its anchor node to the pointer and toggles each link
        /// crossed between adjacent nodes. If OnBeginDrag found no node, it tries again to anchor
        /// on this frame.
        /// </summary>
        public void OnDrag(BaseEventData data)
        {
            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
            {
                return;
            }

            if (!draggableLine.gameObject.activeSelf)
            {
                PointerEventData p = (PointerEventData)data;

                List<RaycastResult> raycastResults = new List<RaycastResult>();
                p.position = p.position + inputPositionOffset;
                EventSystem.current.RaycastAll(p, raycastResults);
                p.position = p.position - inputPositionOffset;

                for (int i = 0; i < raycastResults.Count; i++)
                {
                    var result = raycastResults[i];
                    if (draggedNode = result.gameObject.GetComponentInParent<Pittan3DNode>())
                    {
                        if (IsIndexInBlackList(draggedNode))
                        {
                            return;
                        }

                        draggableLine.transform.SetPositionAndRotation(result.gameObject.transform.position, Quaternion.identity);
                        draggableLine.gameObject.SetActive(true);

                        draggableLine.SetLineColor(currentLevelColor);
                        break;
                    }
                }
            }

            // Nothing more happens until the line has an anchor.
            if (!draggableLine.gameObject.activeSelf)
            {
                return;
            }

            // The length and angle are measured in canvas coordinates so they match the line's
            // RectTransform.
            Vector3 start = draggableLine.transform.position;
            Vector3 end = GetMousePosition();

            Vector2 pos1 = gameCanvas.WorldToCanvas(gameCamera, start);
            Vector2 pos2 = gameCanvas.WorldToCanvas(gameCamera, end);
            float angle = AngleBetweenTwoVectors(pos1, pos2) - 90;
            float orgLength = Vector2.Distance(pos1, pos2);

            // The length never drops below 8, the same size used when the line is re-anchored.
            draggableLine.GetRectTransform().sizeDelta = new Vector2(draggableLine.GetRectTransform().sizeDelta.x, Mathf.Max(8f, orgLength));
            draggableLine.GetRectTransform().localRotation = Quaternion.AngleAxis(angle, Vector3.forward);

            PointerEventData p2 = (PointerEventData)data;

            List<RaycastResult> raycastResults2 = new List<RaycastResult>();
            p2.position = p2.position + inputPositionOffset;
            EventSystem.current.RaycastAll(p2, raycastResults2);
            p2.position = p2.position - inputPositionOffset;

            // Checks the objects under the pointer for a node other than the anchor, compared by
            // GameObject name.
            for (int i = 0; i < raycastResults2.Count; i++)
            {
                var result = raycastResults2[i];
                if (result.gameObject.name != draggedNode.gameObject.name)
                {
                    Pittan3DNode newDraggedNode;
                    if (newDraggedNode = result.gameObject.GetComponentInParent<Pittan3DNode>())
                    {
                        if (IsIndexInBlackList(newDraggedNode))
                        {
                            return;
                        }
                        Pittan3DNodeConnection conn = draggedNode.GetNodeConnection(newDraggedNode.GetNodeIndex());
                        // No connection means the two nodes are not neighbours, so the line only
                        // jumps to the new node without changing any link.
                        if (conn == null)
                        {
                            draggableLine.transform.SetPositionAndRotation(result.gameObject.transform.position, Quaternion.identity);
                            draggableLine.GetRectTransform().sizeDelta = new Vector2(8f, 8f);
                            draggedNode = newDraggedNode;
                        }
                        else
                        {
                            // The stored dictionary entry is used, not the node's own connection
                            // object, so the state checked is the one shared with taps.
                            string connectionId = conn.GetAtoBIdentifier();
                            Pittan3DNodeConnection baseConn = connections[connectionId];

                            // Dragging across a Filled or Prefilled link only moves the anchor, so
                            // a drag never empties a line it passes over.
                            if (baseConn.GetCurrentConnectionState() == ConnectionStates.Filled || baseConn.GetCurrentConnectionState() == ConnectionStates.Prefilled)
                            {
                                draggableLine.transform.SetPositionAndRotation(result.gameObject.transform.position, Quaternion.identity);
                                draggableLine.GetRectTransform().sizeDelta = new Vector2(8f, 8f);

                                draggedNode = newDraggedNode;
                            }
                            else
                            {
                                Pittan3DNodeConnection other = connections[baseConn.GetBtoAIdentifier()];
                                // Same bookkeeping as a tap: toggle, copy the state to the mirror,
                                // then adjust remainingLines and the tutorial. The end of the
                                // question is checked in OnEndDrag instead of here.
                                bool shouldSubtract = baseConn.OnConnectionClickedAndReturnShouldSubtractRemainingLine();
                                other.UpdateNodeConnection(baseConn.GetCurrentConnectionState());

                                if (baseConn.GetCurrentConnectionState() == ConnectionStates.Filled)
                                    Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE);

                                if (shouldSubtract)
                                {
                                    remainingLines--;
                                    if (tutorialIncorrectConnection == baseConn || tutorialIncorrectConnection == other)
                                    {
                                        tapTutorialAnimator.gameObject.SetActive(false);
                                    }
                                }
                                else
                                {
                                    remainingLines++;
                                    if (!isTapTutorialShown && !baseConn.IsConnectionAnswer() && tutorialIncorrectConnection == null)
                                    {
                                        tapTutorialAnimator.gameObject.SetActive(true);
                                        tutorialIncorrectConnection = baseConn;
                                        tapTutorialAnimator.transform.SetPositionAndRotation(tutorialIncorrectConnection.transform.position, Quaternion.AngleAxis(tapTutorialAnimator.transform.localRotation.z + 90f, Vector3.forward));
                                        isTapTutorialShown = true;
                                    }
                                }

                                // Both directions are recoloured here, unlike the tap handler.
                                if (baseConn.GetCurrentConnectionState() == ConnectionStates.Filled)
                                {
                                    baseConn.SetConnectionColor(currentLevelColor);
                                    other.SetConnectionColor(currentLevelColor);
                                }

                                baseConn.GetSourceNode().UpdateNodeColor(currentLevelColor, false);
                                other.GetSourceNode().UpdateNodeColor(currentLevelColor, false);

                                // After toggling, the line restarts from the node just reached, so
                                // a drag can fill a chain of links.
                                draggableLine.transform.SetPositionAndRotation(result.gameObject.transform.position, Quaternion.identity);
                                draggableLine.GetRectTransform().sizeDelta = new Vector2(8f, 8f);
                                draggedNode = newDraggedNode;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True if either end of the link, its own node index or its source node's index, is in the
        /// blacklist for the current shape size bucket.
        /// </summary>
        private bool IsIndexInBlackList(Pittan3DNodeConnection conn)
        {
            int sizeIndex = nodeIndexBlackList.Length - 1;
            // Same bucket rule as AdjustScaleAndY, using the size stored by the last load.
            // nodeIndexBlackList must have at least four entries.
            int computedDiv = (int)computedSize.x + (int)computedSize.y;
            if (computedDiv < computedSize.z)
            {
                computedDiv = (int)computedSize.z;
            }

            switch (computedDiv)
            {
                case 0:
                case 1:
                case 2:
                    sizeIndex = 0;
                    break;
                case 3:
                    sizeIndex = 1;
                    break;
                case 4:
                    sizeIndex = 2;
                    break;
                default:
                    sizeIndex = 3;
                    break;
            }

            Vector3 nodeIndex = conn.GetNodeIndex();
            Vector3 sourceNodeIndex = conn.GetSourceNode().GetNodeIndex();
            for (int i = 0; i < nodeIndexBlackList[sizeIndex].nodeIndexes.Length; i++)
            {
                Vector3 testIndex = nodeIndexBlackList[sizeIndex].nodeIndexes[i];
                if (testIndex == nodeIndex || testIndex == sourceNodeIndex)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Node version of the blacklist check: true if this node's index is listed for the current
        /// size bucket.
        /// </summary>
        private bool IsIndexInBlackList(Pittan3DNode node)
        {
            Vector3 nodeIndex = node.GetNodeIndex();

            int sizeIndex = nodeIndexBlackList.Length - 1;
            int computedDiv = (int)computedSize.x + (int)computedSize.y;
            if (computedDiv < computedSize.z)
            {
                computedDiv = (int)computedSize.z;
            }

            switch (computedDiv)
            {
                case 0:
                case 1:
                case 2:
                    sizeIndex = 0;
                    break;
                case 3:
                    sizeIndex = 1;
                    break;
                case 4:
                    sizeIndex = 2;
                    break;
                default:
                    sizeIndex = 3;
                    break;
            }
            for (int i = 0; i < nodeIndexBlackList[sizeIndex].nodeIndexes.Length; i++)
            {
                Vector3 testIndex = nodeIndexBlackList[sizeIndex].nodeIndexes[i];
                if (testIndex == nodeIndex)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hides or shows the game canvas, also switching its input. The preview canvas only
        /// changes alpha.
        /// </summary>
        private void SetCanvasGroupsVisible(bool isVisible)
        {
            gameCanvasGroup.alpha = isVisible ? 1 : 0;
            gameCanvasGroup.blocksRaycasts = isVisible;
            gameCanvasGroup.interactable = isVisible;

            previewCanvasGroup.alpha = isVisible ? 1 : 0;
        }

        /// <summary>
        /// Turns input on or off without changing visibility.
        /// </summary>
        private void EnableInput(bool enabled)
        {
            gameCanvasGroup.blocksRaycasts = enabled;
            gameCanvasGroup.interactable = enabled;
        }

        /// <summary>
        /// Ends a solved question. It reports the answer, locks input, paints the fixed links and
        /// used nodes in the level colour, waits for the submission, and then unlocks input.
        /// </summary>
        private IEnumerator EnumNextQuestionAnimation()
        {
            OnClickAnswer();

            EnableInput(false);

            // Prefilled links were never recoloured by taps or drags, so they take the level
            // colour here.
            connections.Where(conn => conn.Value.GetCurrentConnectionState() == ConnectionStates.Prefilled).ToList().ForEach(conn =>
            {
                conn.Value.SetConnectionColor(currentLevelColor);
            });
            // The true flag is the same one used on load to clear nodes, here applied with the
            // level colour to every used node.
            usedNodes.ForEach((node) => node.UpdateNodeColor(currentLevelColor, true));

            // Input stays locked until SubmitAnswer's enumerator has finished.
            yield return SubmitAnswer(true);

            EnableInput(true);

            yield return null;
        }

        #region Helper
        /// <summary>
        /// Converts the offset mouse position to a point in the game canvas rect and returns it in
        /// world space, matching the shifted raycasts.
        /// </summary>
        public Vector3 GetMousePosition()
        {
            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(gameCanvas.transform as RectTransform, (Input.mousePosition + new Vector3(inputPositionOffset.x, inputPositionOffset.y, 0f)), gameCamera, out pos);
            return gameCanvas.transform.TransformPoint(pos);
        }

        /// <summary>
        /// Vector2.Angle gives 0 to 180 from the x axis, and the sign makes it negative when vec2
        /// is below vec1. Example: (0,0) to (0,-10) gives -90.
        /// </summary>
        private float AngleBetweenTwoVectors(Vector2 vec1, Vector2 vec2)
        {
            Vector2 diference = vec2 - vec1;
            float sign = (vec2.y < vec1.y) ? -1.0f : 1.0f;
            return Vector2.Angle(Vector2.right, diference) * sign;
        }
        #endregion
    }
}

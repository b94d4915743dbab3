/*
 * Runs a line-connecting puzzle: the player fills lines between grid nodes by tapping or dragging,
 * while a preview grid shows the target shape. A question dictionary is parsed by EnumLoadLevel
 * into LevelData, which builds the playable grid and the coloured preview and counts in
 * remainingLines how many answer lines are still unsolved. Taps and drags toggle connections and
 * adjust that count, and reaching zero starts the submit sequence. In live-editing mode the same
 * grid becomes a level editor: clicks cycle line states, and every change is serialized to the
 * JSON field and reloaded through the same loader.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

namespace Games.Pittan
{
    public class PittanController : IGameController
    {
        /// <summary>
        /// Added to every pointer position before raycasts and mouse conversion, so hits are tested
        /// at a shifted point rather than directly under the finger.
        /// </summary>
        [SerializeField]
        private Vector2 inputPositionOffset = default;
        /// <summary>
        /// Paired with previewNodes by array index in ResetConnections and EnumLoadLevel, so
        /// previewNodes must be at least as long as this array.
        /// </summary>
        [SerializeField]
        private PittanNode[] nodes = default;
        [SerializeField]
        private PittanNode[] previewNodes = default;
        [SerializeField]
        private Transform rootConnections = default;
        [SerializeField]
        private RectTransform rootPreviewConnections = default;
        [SerializeField]
        private LevelData levelData = default;
        [SerializeField]
        private CanvasGroup gameCanvasGroup = default;
        [SerializeField]
        private CanvasGroup previewCanvasGroup = default;
        [SerializeField]
        private CanvasGroup uiCanvasGroup = default;
        [SerializeField]
        private Canvas gameCanvas = default;
        [SerializeField]
        private Camera gameCamera = default;
        /// <summary>
        /// Incremented once per answer line at load, then decremented or incremented by each toggle
        /// depending on what the connection reports; the level completes when it reaches zero.
        /// </summary>
        [SerializeField]
        private int remainingLines = 0;
        [SerializeField]
        private Color currentLevelColor = default;
        [SerializeField]
        public Color[] levelColors = default;
        /// <summary>
        /// Each connection is stored twice, under its A-to-B and its B-to-A identifier, so a lookup
        /// from either end node finds the same object.
        /// </summary>
        [SerializeField]
        private Dictionary<string, PittanNodeConnection> connections = new Dictionary<string, PittanNodeConnection>();
        [SerializeField]
        private PittanDraggableLine draggableLine = default;
        /// <summary>
        /// Current end of the drag chain: the node the draggable line is anchored to. It moves to
        /// each node the drag passes over.
        /// </summary>
        private PittanNode draggedNode = default;

        [SerializeField]
        private InGameEditor.InGameLevelEditor inGameLevelEditor = default;

        [SerializeField]
        private Animator tapTutorialAnimator = default;
        /// <summary>
        /// Only ever set to true in this class, so the tap tutorial appears at most once per
        /// controller instance.
        /// </summary>
        private bool isTapTutorialShown;
        private PittanNodeConnection tutorialIncorrectConnection = null;

        /// <summary>
        /// Writes the current grid out as JSON into the editor field, then reloads the grid from
        /// that text, so the board is redrawn from data exactly as a real question would be
        /// (rotation, centering and colours included).
        /// </summary>
        public void SyncJsonAndGridLayout()
        {
            inGameLevelEditor.SetInputFieldValue("JsonValue", JsonUtility.ToJson(GetLevelData()));
            ConvertFromJsonToGridLayout();
        }

        /// <summary>
        /// Rebuilds every connection on both grids in the Empty state and re-registers the playable
        /// ones in the dictionary. The preview root's rotation is cleared first so no hint rotation
        /// survives.
        /// </summary>
        public void ResetConnections()
        {
            rootPreviewConnections.localRotation = Quaternion.identity;
            connections.Clear();
            for (int i = 0; i < nodes.Length; i++)
            {
                var node = nodes[i];
                var previewNode = previewNodes[i];

                node.CreateNodeConnections(rootConnections);
                previewNode.CreateNodeConnections(rootPreviewConnections, true);

                node.GetConnections().ForEach(conn =>
                {
                    if (conn != null)
                    {
                        conn.InitNodeConnection(ConnectionStates.Empty);
                        // Two nodes can share one connection; checking the A-to-B key keeps
                        // Dictionary.Add from throwing on the second visit.
                        if (!connections.ContainsKey(conn.GetAtoBIdentifier()))
                        {
                            connections.Add(conn.GetAtoBIdentifier(), conn);
                            connections.Add(conn.GetBtoAIdentifier(), conn);
                            conn.gameObject.SetActive(true);
                        }
                    }
                });
                previewNode.GetConnections().ForEach(conn =>
                {
                    if (conn != null)
                    {
                        conn.InitNodeConnection(ConnectionStates.Empty);
                        conn.gameObject.SetActive(true);
                    }
                });
            }
            SetCanvasGroupsVisible(true);
        }

        /// <summary>
        /// Collects every non-empty connection's ToIntArray output into one flat list, the format
        /// EnumLoadLevel reads back five values at a time, and combines it with the editor controls
        /// into a new LevelData that also replaces the field.
        /// </summary>
        public object GetLevelData()
        {
            var lineData = new List<int>();
            foreach (var node in nodes)
            {
                node.GetConnections().ForEach(conn =>
                {
                    if (conn != null && conn.GetCurrentLineState() != ConnectionStates.Empty)
                    {
                        lineData.AddRange(conn.ToIntArray());
                    }
                });
            }

            int rotationValue = 0;
            // int.TryParse writes 0 when parsing fails, so an empty or non-numeric field yields 0
            // here, not the initial value.
            int.TryParse(inGameLevelEditor.GetDropDownValue("RotationValue"), out rotationValue);
            int levelValue = 1;
            int.TryParse(inGameLevelEditor.GetInputFieldValue("LevelValue"), out levelValue);

            // The clamped Sorting Number goes into both the positions EnumLoadLevel fills from
            // "sortingnum" and "level"; id is 0, subtitle empty and both hint flags false.
            // Rotation is clamped to 0..270 and the current name is kept.
            levelData = new LevelData(
                    Mathf.Clamp(levelValue, 0, 99)
                    , 0
                    , levelData.name
                    , Mathf.Clamp(levelValue, 0, 99)
                    , string.Empty
                    , false
                    , false
                    , Mathf.Clamp(rotationValue, 0, 270)
                    , inGameLevelEditor.GetToggleValue("CenterValue")
                    , lineData.ToArray()
            );
            return levelData;
        }

        /// <summary>
        /// An empty field is ignored; otherwise the text is parsed with MiniJSON and loaded, so
        /// LevelData's serialized field names must match the keys EnumLoadLevel looks up.
        /// </summary>
        public void ConvertFromJsonToGridLayout()
        {
            var jsonString = inGameLevelEditor.GetInputFieldValue("JsonValue");
            if (jsonString != string.Empty)
            {
                StartCoroutine(EnumLoadLevel(MiniJSON.Json.Deserialize(jsonString) as Dictionary<string, object>));
            }
        }

        void Awake()
        {
            // Multi-touch is off for this controller's lifetime, so a single pointer drives taps,
            // drags and Input.mousePosition; OnDestroy sets it back to true.
            Input.multiTouchEnabled = false;
        }

        void OnDestroy()
        {
            Input.multiTouchEnabled = true;
        }

        /// <summary>
        /// Clears the board and the tap tutorial, then either builds the editor controls or loads
        /// the given question.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            ResetConnections();

            tapTutorialAnimator.gameObject.SetActive(false);
            tutorialIncorrectConnection = null;
            // Live editing builds the editor controls instead of loading the question. Every
            // other control change round-trips through SyncJsonAndGridLayout, while the JSON
            // field loads its own text into the grid.
            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
            {
                inGameLevelEditor.AddInputField("QuestionNo", "問題番号 (例：0001 〜 9999)", InputField.ContentType.Standard, InputField.LineType.SingleLine, new Vector2(250, 40), (val) =>
                {
                    // An empty question number falls back to "0001", giving the name "pittan0001".
                    if (val == string.Empty)
                    {
                        val = "0001";
                    }

                    levelData.name = "pittan" + val;
                    SyncJsonAndGridLayout();

                });
                inGameLevelEditor.AddInputField("LevelValue", "Sorting Number (例：0 〜 99)", InputField.ContentType.IntegerNumber, InputField.LineType.SingleLine, new Vector2(350, 40), (val) =>
                {
                    SyncJsonAndGridLayout();
                });
                inGameLevelEditor.AddDropDown("RotationValue", new string[] { "0", "90", "180", "270" }, (index) =>
                {
                    SyncJsonAndGridLayout();
                });
                inGameLevelEditor.AddToggle("CenterValue", "ヒントを真ん中に表示", false, new Vector2(350, 40), (isOn) =>
                {
                    SyncJsonAndGridLayout();
                });
                inGameLevelEditor.AddInputField("JsonValue", string.Empty, InputField.ContentType.Standard, InputField.LineType.MultiLineNewline, new Vector2(400, 500), (val) =>
                {
                    ConvertFromJsonToGridLayout();
                });
                // Empties the grid and every control, then writes the JSON of the empty level back
                // into the field.
                inGameLevelEditor.AddButton("Reset", "Reset", () =>
                {
                    ResetConnections();
                    levelData.name = string.Empty;
                    inGameLevelEditor.SetInputFieldValue("LevelValue", string.Empty);
                    inGameLevelEditor.SetInputFieldValue("QuestionNo", string.Empty);
                    inGameLevelEditor.SetDropDownValue("RotationValue", 0);
                    inGameLevelEditor.SetToggleValue("CenterValue", false);
                    inGameLevelEditor.SetInputFieldValue("JsonValue", JsonUtility.ToJson(GetLevelData()));
                });
                // Seeds the JSON field with the freshly reset, empty grid.
                inGameLevelEditor.SetInputFieldValue("JsonValue", JsonUtility.ToJson(GetLevelData()));
            }
            else
            {
                StartCoroutine(EnumLoadLevel(question));
            }
            
        }

        /// <summary>
        /// Hides all canvas groups while building so the half-built board is never seen or touched.
        /// Rebuilds the connections, resets them to Empty after a frame, then applies each
        /// five-value record from "line" to the playable grid and to the preview, and finally
        /// positions the preview and shows everything again.
        /// </summary>
        IEnumerator EnumLoadLevel(Dictionary<string, object> questions)
        {
            remainingLines = 0;
            rootPreviewConnections.localRotation = Quaternion.identity;
            SetCanvasGroupsVisible(false);
            connections.Clear();
            List<object> line = questions["line"] as List<object>;
            levelData = new LevelData(
                    System.Convert.ToInt32(questions["sortingnum"])
                    , System.Convert.ToInt32(questions["id"])
                    , System.Convert.ToString(questions["name"])
                    , System.Convert.ToInt32(questions["level"])
                    , System.Convert.ToString(questions["subtitle"])
                    , System.Convert.ToBoolean(questions["is_hint"])
                    , System.Convert.ToBoolean(questions["is_touch_hint"])
                    , System.Convert.ToInt32(questions["preview_rotation"])
                    , System.Convert.ToBoolean(questions["is_preview_centered"])
                    , line.ConvertAll(new System.Converter<object, System.Int32>(System.Convert.ToInt32)).ToArray()
            );
            // Integer division groups levels by twenties: sortingnum 45 gives 45 / 20 = 2, so
            // levelColors[2].
            currentLevelColor = levelColors[levelData.sortingnum / 20];
            for (int i = 0; i < nodes.Length; i++)
            {
                var node = nodes[i];
                var previewNode = previewNodes[i];
                node.CreateNodeConnections(rootConnections);
                previewNode.CreateNodeConnections(rootPreviewConnections, true);

                node.GetConnections().ForEach(conn =>
                {
                    if (conn != null)
                    {
                        if (!connections.ContainsKey(conn.GetAtoBIdentifier()))
                        {
                            connections.Add(conn.GetAtoBIdentifier(), conn);
                            connections.Add(conn.GetBtoAIdentifier(), conn);
                            conn.gameObject.SetActive(true);
                        }
                    }
                });
                previewNode.GetConnections().ForEach(conn =>
                {
                    if (conn != null)
                    {
                        conn.gameObject.SetActive(true);
                    }
                });
            }

            // On a first load the hint is active whenever preview_rotation is non-zero, and the
            // preview starts rotated by that angle. On a restart the rotation is applied again
            // only while usedHint is false.
            if (!restarted)
            {
                useHint = levelData.preview_rotation == 0 ? false : true;
                if (useHint)
                {
                    rootPreviewConnections.localRotation = Quaternion.AngleAxis(levelData.preview_rotation, Vector3.forward);
                }
            }
            else if (!usedHint)
            {
                rootPreviewConnections.localRotation = Quaternion.AngleAxis(levelData.preview_rotation, Vector3.forward);
            }
            
            // The newly created connections are only reset to Empty after the end of this frame.
            yield return new WaitForEndOfFrame();

            // Each connection appears under two keys, so it is visited twice; setting Empty twice
            // has the same result.
            foreach (var conn in connections)
            {
                conn.Value.UpdateNodeConnection(ConnectionStates.Empty);
            }

            // -1 means "not yet set" for the bounding box of all line endpoints, used later to
            // centre the preview.
            int indexMinX = -1;
            int indexMaxX = -1;
            int indexMinY = -1;
            int indexMaxY = -1;
            // Each record is five ints: start x, start y, end x, end y, then the ConnectionStates
            // value. j counts records but is not read.
            for (int i = 0, j = 0; i < levelData.line.Length; i += 5, j++)
            {
                var start = new Vector2(levelData.line[i], levelData.line[i + 1]);
                var end = new Vector2(levelData.line[i + 2], levelData.line[i + 3]);
                if (indexMinX == -1)
                {
                    indexMinX = (int)(start.x < end.x ? start.x : end.x);
                }
                else
                {
                    int val = (int)(start.x < end.x ? start.x : end.x);
                    indexMinX = (val < indexMinX) ? val : indexMinX;
                }

                if (indexMaxX == -1)
                {
                    indexMaxX = (int)(start.x > end.x ? start.x : end.x);
                }
                else
                {
                    int val = (int)(start.x > end.x ? start.x : end.x);
                    indexMaxX = (val > indexMaxX) ? val : indexMaxX;
                }

                if (indexMinY == -1)
                {
                    indexMinY = (int)(start.y < end.y ? start.y : end.y);
                }
                else
                {
                    int val = (int)(start.y < end.y ? start.y : end.y);
                    indexMinY = (val < indexMinY) ? val : indexMinY;
                }

                if (indexMaxY == -1)
                {
                    indexMaxY = (int)(start.y > end.y ? start.y : end.y);
                }
                else
                {
                    int val = (int)(start.y > end.y ? start.y : end.y);
                    indexMaxY = (val > indexMaxY) ? val : indexMaxY;
                }

                var state = (ConnectionStates)levelData.line[i + 4];
                // The start point must match a node's index exactly; a record with no matching
                // node is logged and skipped without counting toward remainingLines.
                var node = nodes.Where(it => it.GetNodeIndex() == start).FirstOrDefault();
                if (node == null)
                {
                    Debug.LogError($"Invalid xyz for start: {start} end: {end}");
                    continue;
                }
                var newConn = node.SetNodeConnection(end, state, rootConnections);
                // The returned connection replaces the dictionary entry under both keys only when
                // the stored one is still Empty, so an entry that already holds a set line keeps
                // it.
                if (connections[newConn.GetAtoBIdentifier()].GetCurrentLineState() == ConnectionStates.Empty)
                {
                    connections[newConn.GetAtoBIdentifier()] = newConn;
                    connections[newConn.GetBtoAIdentifier()] = newConn;
                }
                if (node.GetNodeConnection(end).IsLineAnswer())
                {
                    remainingLines++;
                }
                if (node.GetNodeConnection(end).IsLineNotEmpty())
                {
                    // Later siblings draw on top in Unity UI, so nodes with lines are moved in
                    // front of empty ones.
                    node.transform.SetAsLastSibling();
                }
            }

            // Replays the same records on the preview nodes, this time only drawing the lines in
            // the level colour; nothing here affects remainingLines or the dictionary.
            for (int i = 0, j = 0; i < levelData.line.Length; i += 5, j++)
            {
                var start = new Vector2(levelData.line[i], levelData.line[i + 1]);
                var end = new Vector2(levelData.line[i + 2], levelData.line[i + 3]);
                start = new Vector2(start.x, start.y);
                end = new Vector2(end.x, end.y);
                var state = (ConnectionStates)levelData.line[i + 4];
                var node = previewNodes.Where(it => it.GetNodeIndex() == start).FirstOrDefault();
                if (node == null)
                {
                    Debug.LogError($"Invalid xyz for start: {start} end: {end}");
                    continue;
                }
                var newConn = node.SetNodeConnection(end, state, rootPreviewConnections);
                newConn.SetLineColor(currentLevelColor);
            }

            // Centering puts the pivot at the bounding box's midpoint. For example, with x from 1
            // to 3: (1 + 3) * 40 / 2 / 225 = 80 / 225 ≈ 0.356; y is measured the same way but
            // subtracted from 1.
            if (levelData.is_preview_centered)
            {
                float xPercent = ((indexMaxX + indexMinX) * 40f / 2f) / 225f;
                float yPercent = 1 - ((indexMaxY + indexMinY) * 40f / 2f) / 225f;
                rootPreviewConnections.pivot = new Vector2(xPercent, yPercent);
                rootPreviewConnections.localPosition = Vector3.zero;
            }
            else
            {
                // Uncentered previews use the middle pivot with a fixed local offset.
                rootPreviewConnections.pivot = new Vector2(0.5f, 0.5f);
                rootPreviewConnections.localPosition = new Vector3(12.5f, -12.5f, 0);
            }
            SetCanvasGroupsVisible(true);
        }

        /// <summary>
        /// After one frame, marks the hint as used when the level has no preview rotation.
        /// </summary>
        IEnumerator EnumSetUsedHint()
        {
            yield return new WaitForEndOfFrame();
            usedHint = levelData.preview_rotation == 0 ? true : false;
        }

        /// <summary>
        /// Rotates the preview back to 0 degrees over one second, undoing preview_rotation so it
        /// lines up with the playable grid.
        /// </summary>
        public override void Hint()
        {
            base.Hint();

            iTween.RotateTo(rootPreviewConnections.gameObject, iTween.Hash("z", 0, "time", 1f, "easeType", iTween.EaseType.easeInOutQuad));
        }

        /// <summary>
        /// Tap handler for a single connection. It is ignored while a drag line is showing. In the
        /// editor a tap cycles the line's state and re-syncs the JSON; in play it toggles the line
        /// and updates the remaining-line count and the tutorial.
        /// </summary>
        public void OnPointerClick(BaseEventData data)
        {
            if (draggableLine.gameObject.activeSelf)
            {
                return;
            }

            var pointerData = (PointerEventData)data;

            // Climbs from the topmost object under the pointer to its PittanNodeConnection, so
            // taps on child graphics of a line count.
            var line = pointerData.pointerEnter != null ? pointerData.pointerEnter.GetComponentInParent<PittanNodeConnection>() : null;

            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
            {
                if (line == null)
                {
                    return;
                }
                line.IncrementNodeConnection();
                SyncJsonAndGridLayout();
                return;
            }

            // Prefilled lines belong to the puzzle and cannot be toggled by the player.
            if (line == null || line.GetCurrentLineState() == ConnectionStates.Prefilled)
            {
                return;
            }

            bool nowShouldSubtractRemainingLine = line.OnConnectionClickedAndReturnShouldSubtractRemainingLine();

            if (line.GetCurrentLineState() == ConnectionStates.Filled)
            {
                AudioManager.Instance.PlaySE(Const.AudioName.SE_PIECE);
            }

            // A true result means this toggle moved the board one step closer to the answer; any
            // other toggle moves it one step away.
            if (nowShouldSubtractRemainingLine)
            {
                remainingLines--;

                if (tutorialIncorrectConnection == line)
                {
                    tapTutorialAnimator.gameObject.SetActive(false);
                    tapTutorialAnimator.transform.SetParent(gameCanvasGroup.transform);
                }
            }
            else
            {
                remainingLines++;

                // The first tap that moves away from the answer on a non-answer line attaches the
                // tutorial animation to that line, rotated 90 degrees, and it stays there until
                // that same line is toggled back.
                if (!isTapTutorialShown && !line.IsLineAnswer() && tutorialIncorrectConnection == null)
                {
                    tapTutorialAnimator.gameObject.SetActive(true);
                    isTapTutorialShown = true;
                    tutorialIncorrectConnection = line;
                    tapTutorialAnimator.transform.SetParent(tutorialIncorrectConnection.transform);
                    tapTutorialAnimator.transform.localPosition = Vector3.zero;
                    tapTutorialAnimator.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
                }
            }

            // Brings the tapped line's source node in front so the changed line draws above its
            // neighbours.
            line.GetSourceNode().transform.SetAsLastSibling();
            
            if (line.GetCurrentLineState() == ConnectionStates.Filled)
            {
                line.SetLineColor(currentLevelColor);
            }
            if (remainingLines == 0)
            {
                StartCoroutine(EnumNextQuestionAnimation());
            }
        }

        /// <summary>
        /// Looks for a node under the shifted pointer and, when one is found, anchors the draggable
        /// line on it. The editor ignores drags.
        /// </summary>
        public void OnBeginDrag(BaseEventData data)
        {
            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
            {
                return;
            }

            var pointerData = (PointerEventData)data;
            var raycastResult = new List<RaycastResult>();
            // The PointerEventData is shared with the event system, so the offset is removed again
            // right after raycasting.
            pointerData.position = pointerData.position + inputPositionOffset;
            EventSystem.current.RaycastAll(pointerData, raycastResult);
            pointerData.position = pointerData.position - inputPositionOffset;

            for (var i = 0; i < raycastResult.Count; i++)
            {
                var result = raycastResult[i];

                // Assignment inside the condition: Unity's object-to-bool conversion is false for
                // a missing component, so the loop stops at the first raycast hit that is a node,
                // and draggedNode is null if none is hit.
                if (draggedNode = result.gameObject.GetComponent<PittanNode>())
                {
                    draggableLine.transform.SetPositionAndRotation(result.gameObject.transform.position, Quaternion.identity);
                    draggableLine.gameObject.SetActive(true);
                    draggableLine.SetLineColor(currentLevelColor);
                    break;
                }
            }
        }

        /// <summary>
        /// Hides the drag line and checks for completion, since drag toggles in OnDrag only adjust
        /// the count. Ends with no line showing are ignored.
        /// </summary>
        public void OnEndDrag(BaseEventData data)
        {
            if (!draggableLine.gameObject.activeSelf)
            {
                return;
            }

            var pointerData = (PointerEventData)data;
            draggableLine.gameObject.SetActive(false);
            if (remainingLines == 0)
            {
                StartCoroutine(EnumNextQuestionAnimation());
            }
        }

        /// <summary>
        /// Picks up a node if the drag has none yet, stretches the line from its anchor to the
        /// pointer, and then toggles the connection to any other node the pointer is over,
        /// re-anchoring on that node so one drag can chain through several lines.
        /// </summary>
        public void OnDrag(BaseEventData data)
        {
            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
            {
                return;
            }

            // Same pickup as OnBeginDrag, so a drag that starts off a node begins once the pointer
            // reaches one.
            if (!draggableLine.gameObject.activeSelf)
            {
                var pointerData = (PointerEventData)data;
                var raycastResult = new List<RaycastResult>();
                pointerData.position = pointerData.position + inputPositionOffset;
                EventSystem.current.RaycastAll(pointerData, raycastResult);
                pointerData.position = pointerData.position - inputPositionOffset;

                for (int i = 0; i < raycastResult.Count; i++)
                {
                    var result = raycastResult[i];

                    if (draggedNode = result.gameObject.GetComponent<PittanNode>())
                    {
                        draggableLine.transform.SetPositionAndRotation(result.gameObject.transform.position, Quaternion.identity);
                        draggableLine.gameObject.SetActive(true);
                        draggableLine.SetLineColor(currentLevelColor);
                        break;
                    }
                }
            }

            if (!draggableLine.gameObject.activeSelf)
            {
                return;
            }

            var sourcePosition = draggableLine.transform.position;
            var destPosition = GetMousePosition();

            var sourceCanvasPos = CanvasExtensions.WorldToCanvas(gameCanvas, gameCamera, sourcePosition);
            var destCanvasPos = CanvasExtensions.WorldToCanvas(gameCanvas, gameCamera, destPosition);

            // The line grows along its local y axis (sizeDelta.y is its length), and y points at
            // 90 degrees, so 90 is subtracted. Pointer straight to the right gives angle 0,
            // rotation -90, which turns +y into +x.
            var angle = AngleBetweenTwoVectors(sourceCanvasPos, destCanvasPos) - 90;
            var distance = Vector2.Distance(sourceCanvasPos, destCanvasPos);

            // Length never drops below 8 so the line stays visible right at its anchor.
            draggableLine.GetRectTransform().sizeDelta = new Vector2(draggableLine.GetRectTransform().sizeDelta.x, Mathf.Max(8, distance));
            draggableLine.GetRectTransform().localRotation = Quaternion.AngleAxis(angle, Vector3.forward);

            var pointerData2 = (PointerEventData)data;
            var raycastResult2 = new List<RaycastResult>();
            pointerData2.position = pointerData2.position + inputPositionOffset;
            EventSystem.current.RaycastAll(pointerData2, raycastResult2);
            pointerData2.position = pointerData2.position - inputPositionOffset;
            for (int i = 0; i < raycastResult2.Count; i++)
            {
                var result = raycastResult2[i];

                // Nodes are compared by GameObject name, so the anchored node itself is skipped.
                if (result.gameObject.name != draggedNode.gameObject.name)
                {
                    if (result.gameObject.GetComponent<PittanNode>() is PittanNode node && node)
                    {
                        var connection = draggedNode.GetNodeConnection(node.GetNodeIndex());
                        // With no connection between the two nodes, the line just jumps to the new
                        // node without changing anything.
                        if (connection == null)
                        {
                            draggableLine.transform.SetPositionAndRotation(result.gameObject.transform.position, Quaternion.identity);
                            draggableLine.GetRectTransform().sizeDelta = new Vector2(8f, 8f);
                            draggedNode = node;
                        }
                        else
                        {
                            var identifier = connection.GetAtoBIdentifier();
                            // Uses the instance stored under the A-to-B key, the one shared by
                            // both directions, so the toggle lands on the same object taps and
                            // completion checks see.
                            var conn = connections[identifier];
                            // Lines that are already filled or prefilled are passed over, not
                            // toggled off, so dragging across finished lines never erases them.
                            if (conn.GetCurrentLineState() == ConnectionStates.Filled || conn.GetCurrentLineState() == ConnectionStates.Prefilled)
                            {
                                draggableLine.transform.SetPositionAndRotation(result.gameObject.transform.position, Quaternion.identity);
                                draggableLine.GetRectTransform().sizeDelta = new Vector2(8f, 8f);
                                draggedNode = node;
                                continue;
                            }

                            bool nowShouldSubtractRemainingLine = conn.OnConnectionClickedAndReturnShouldSubtractRemainingLine();
                            if (conn.GetCurrentLineState() == ConnectionStates.Filled)
                            {
                                AudioManager.Instance.PlaySE(Const.AudioName.SE_PIECE);
                            }

                            if (nowShouldSubtractRemainingLine)
                            {
                                remainingLines--;

                                if (tutorialIncorrectConnection == conn)
                                {
                                    tapTutorialAnimator.gameObject.SetActive(false);
                                    tapTutorialAnimator.transform.SetParent(gameCanvasGroup.transform);
                                }
                            }
                            else
                            {
                                remainingLines++;

                                if (!isTapTutorialShown && !conn.IsLineAnswer() && tutorialIncorrectConnection == null)
                                {
                                    tapTutorialAnimator.gameObject.SetActive(true);
                                    isTapTutorialShown = true;
                                    tutorialIncorrectConnection = conn;
                                    tapTutorialAnimator.transform.SetParent(tutorialIncorrectConnection.transform);
                                    tapTutorialAnimator.transform.localPosition = Vector3.zero;
                                    tapTutorialAnimator.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
                                }
                            }

                            conn.transform.SetAsLastSibling();

                            if (conn.GetCurrentLineState() == ConnectionStates.Filled)
                            {
                                conn.SetLineColor(currentLevelColor);
                            }

                            // Re-anchoring on the reached node with a collapsed 8x8 line makes
                            // that node the start of the next segment.
                            draggableLine.transform.SetPositionAndRotation(result.gameObject.transform.position, Quaternion.identity);
                            draggableLine.GetRectTransform().sizeDelta = new Vector2(8f, 8f);
                            draggedNode = node;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Alpha, raycast blocking and interactability are switched together, so hidden groups also
        /// take no input.
        /// </summary>
        void SetCanvasGroupsVisible(bool isVisible)
        {
            gameCanvasGroup.alpha = isVisible ? 1 : 0;
            previewCanvasGroup.alpha = isVisible ? 1 : 0;
            uiCanvasGroup.alpha = isVisible ? 1 : 0;
            gameCanvasGroup.blocksRaycasts = isVisible;
            previewCanvasGroup.blocksRaycasts = isVisible;
            uiCanvasGroup.blocksRaycasts = isVisible;
            gameCanvasGroup.interactable = isVisible;
            previewCanvasGroup.interactable = isVisible;
            uiCanvasGroup.interactable = isVisible;
        }

        /// <summary>
        /// Like SetCanvasGroupsVisible but leaves alpha alone, so the board stays visible while
        /// input is blocked.
        /// </summary>
        void EnableInput(bool enabled)
        {
            gameCanvasGroup.blocksRaycasts = enabled;
            previewCanvasGroup.blocksRaycasts = enabled;
            uiCanvasGroup.blocksRaycasts = enabled;
            gameCanvasGroup.interactable = enabled;
            previewCanvasGroup.interactable = enabled;
            uiCanvasGroup.interactable = enabled;
        }

        /// <summary>
        /// Reports the answer, blocks input, paints the prefilled lines in the level colour, and
        /// waits for the submit coroutine before input is enabled again.
        /// </summary>
        IEnumerator EnumNextQuestionAnimation()
        {
            OnClickAnswer();

            EnableInput(false);

            connections.Where(conn => conn.Value.GetCurrentLineState() == ConnectionStates.Prefilled).ToList().ForEach(conn => { conn.Value.SetLineColor(currentLevelColor); });

            yield return StartCoroutine(LoadNextQuestion());

            EnableInput(true);

            yield return null;
        }

        /// <summary>
        /// Waits on SubmitAnswer(true) as a nested coroutine.
        /// </summary>
        public IEnumerator LoadNextQuestion()
        {
            yield return SubmitAnswer(true);
        }

        /// <summary>
        /// Converts the mouse position, shifted by inputPositionOffset like the raycasts, into a
        /// point in the game canvas rectangle and then into world space, matching the draggable
        /// line's world position.
        /// </summary>
        public Vector3 GetMousePosition()
        {
            var localPoint = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((gameCanvas.transform as RectTransform), Input.mousePosition + new Vector3(inputPositionOffset.x, inputPositionOffset.y, 0), gameCamera, out localPoint);
            return gameCanvas.transform.TransformPoint(localPoint);
        }

        /// <summary>
        /// Vector2.Angle is unsigned (0..180), so the sign is flipped when vec2 lies below vec1,
        /// giving a full -180..180 range. From (0,0) to (0,-5): angle 90, sign -1, result -90.
        /// </summary>
        float AngleBetweenTwoVectors(Vector2 vec1, Vector2 vec2)
        {
            var sign = (vec2.y < vec1.y) ? -1.0f : 1.0f;
            return Vector2.Angle(Vector2.right, vec2 - vec1) * sign;
        }
    }
}

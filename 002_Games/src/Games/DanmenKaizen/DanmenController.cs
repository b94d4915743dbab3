/*
 * Runs one slicing puzzle round and, when the in-game level editor is live, lets a designer author
 * that round. The level arrives as a MiniJSON dictionary and is parsed into levelData. A 3D shape
 * is spawned and the blade is posed. MeshCut then slices the shape, the cut face is traced into
 * dots and two outline LineRenderers, and three answer models are shown, of which
 * answer_choices[0] is the correct one. In play, LoadQuestion waits for the door animator,
 * OnDoorClosed starts EnumLoadLevel, and a picked answer triggers the blade "Cut" animation, whose
 * end callback runs AnimateSolvedSequence and then SubmitAnswer. In the editor, every widget
 * writes into the shared levelData, and SyncJsonAndGridLayout mirrors it into the JSON field,
 * optionally reloading through the same EnumLoadLevel path. Precut must have run before anything
 * reads slicedPieces, lineRendererList, lineDotList or editorDotParent.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Games.InGameEditor;
using System.Collections;
using DG.Tweening;
using UnityEngine.Events;
using Games.DanmenKaizen.ConcaveHull;
using System.Linq;
using Games.DanmenKaizen.BLINDED_AM_ME;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace Games.DanmenKaizen
{
    /// <summary>
    /// Game controller that overrides Load, LoadQuestion, Skip and Hint from IGameController. It
    /// also relies on members it does not declare here: isFirstQuestion, isTutorial, OnClickAnswer
    /// and SubmitAnswer. The coroutine and Invoke calls run on this component, so a coroutine stops
    /// if the object is destroyed while it is still running.
    /// </summary>
    public class DanmenController : IGameController
    {
        /// <summary>
        /// The single working copy of the current level. EnumLoadLevel and GetLevelData replace it
        /// wholesale, and the editor callbacks and Reset mutate it in place. Precut, the animations
        /// and the editor widgets all read their settings from here, so any field written here
        /// takes effect at the next reload.
        /// </summary>
        [SerializeField] private LevelData levelData;
        /// <summary>
        /// Answer-button and drag input area. EnableInput toggles its raycast blocking and
        /// interactability, and the drag tutorial is parented to it.
        /// </summary>
        [SerializeField] private CanvasGroup gameCanvasGroup;
        /// <summary>
        /// Panel holding the three answer slots. SetAnswerCanvasGroupsVisible fades it with alpha 0
        /// or 1 and switches its input on or off to match.
        /// </summary>
        [SerializeField] private CanvasGroup answerCanvasGroup;
        [SerializeField] private Canvas gameCanvas;
        [SerializeField] private Camera gameCamera;
        /// <summary>
        /// Camera used both for editor click raycasts and as the target direction when the cut
        /// faces are turned toward the viewer in custom blade mode.
        /// </summary>
        [SerializeField] private Camera game3DCamera;
        /// <summary>
        /// Null outside the editor scene. Every editor branch checks both this reference and
        /// IsLiveEditing before touching widgets, so play builds take the non-editor paths.
        /// </summary>
        [SerializeField] private InGameLevelEditor inGameLevelEditor;
        [SerializeField] private DanmenBladeController bladeController;
        [SerializeField] private DanmenCameraController cameraController;
        /// <summary>
        /// Parent of the spawned, uncut shape. Set3DObject destroys all of its children before
        /// spawning a new shape.
        /// </summary>
        [SerializeField] private Transform rootSpawn;
        /// <summary>
        /// Pivot that the player drags to turn the shape and that editor cut guides are parented
        /// to. Loading resets its rotation before the blade is posed.
        /// </summary>
        [SerializeField] private Transform rootObject;
        /// <summary>
        /// Answer slot index chosen by the player. LoadNextQuestion compares it with
        /// correctAnswerIndex.
        /// </summary>
        private int answerChoice = 0;
        /// <summary>
        /// The two halves returned by MeshCut.Cut. When is_left_main_part is true, index 1 is
        /// treated as the main piece; otherwise index 0 is.
        /// </summary>
        [SerializeField] private GameObject[] slicedPieces;
        /// <summary>
        /// Three parent slots for the answer models. SetAnswers and the choice dropdowns index 0 to
        /// 2, so at least three are required.
        /// </summary>
        [SerializeField] private Transform[] transAnswerChoices;
        /// <summary>
        /// Door animation relay. Load registers OnDoorOpened, OnDoorClosed and OnPlayDoorSlideSE on
        /// it.
        /// </summary>
        [SerializeField] private DanmenDoorAnimatorCallback animatorDoorCallback;
        /// <summary>
        /// Blade animation relay. Load registers OnBladeCutDone as its end handler and OnPlayCutSE
        /// as its sound hook.
        /// </summary>
        [SerializeField] private DanmenBladeAnimatorCallback animatorBladeCallback;
        /// <summary>
        /// Question dictionary kept from LoadQuestion so OnDoorClosed can parse it later, once the
        /// door animation has finished.
        /// </summary>
        [SerializeField] private Dictionary<string, object> currentQuestion;
        /// <summary>
        /// Outline renderers created by the precut routines, always added in pairs: the first is
        /// parented to slicedPieces[0], the second to slicedPieces[1]. The custom line editor
        /// writes to entries 0 and 1. EnumLoadLevel only clears the list; the old renderers go away
        /// with the pieces they were parented to.
        /// </summary>
        private List<LineRenderer> lineRendererList = new List<LineRenderer>();
        /// <summary>
        /// Dot objects marking traced cut-face points, in the same order as dot_visibility. The
        /// precut routines and the custom line code refill this list.
        /// </summary>
        private List<GameObject> lineDotList = new List<GameObject>();
        /// <summary>
        /// Local position, scale and rotation copied from the shape prefab in Set3DObject. After a
        /// successful precut they are reapplied to both sliced pieces, so the halves sit where the
        /// prefab placed the whole shape.
        /// </summary>
        private Vector3 afterSlicePositionValue = new Vector3();
        private Vector3 afterSliceScaleValue = new Vector3();
        private Quaternion afterSliceRotationValue = new Quaternion();
        private GameObject spawned3DObject;
        /// <summary>
        /// Main sliced piece, recorded by every precut routine. The custom line editor and the
        /// custom dot rebuild parent their dots here, so those dots move with the main piece.
        /// </summary>
        private Transform editorDotParent;
        /// <summary>
        /// Material for the slice surface. EnumLoadLevel makes it clear on Sprites/Default, and
        /// AnimationSequence gives it a solid colour on Standard when the pieces open.
        /// </summary>
        [SerializeField] private Material surfaceMaterial;
        [SerializeField] private GameAnsBtnManager buttonAnswerManager;
        /// <summary>
        /// Answer slot (0 to 2) that holds answer_choices[0] after SetAnswers has placed the
        /// models.
        /// </summary>
        [SerializeField] private int correctAnswerIndex;
        /// <summary>
        /// Shared colour for the outline renderers. Each load sets it to black, and Hint turns it
        /// green.
        /// </summary>
        [SerializeField] private Material shapeLineMaterial;
        /// <summary>
        /// Markers placed by editor clicks. When a second marker is added, ProcessEditorGuidedCut
        /// consumes both and clears the list.
        /// </summary>
        private List<Transform> editorCutGuides = new List<Transform>();
        [SerializeField] private GameObject prefabDragTutorial;
        /// <summary>
        /// Live instance of the drag hint. It is destroyed on the first drag or answer, so
        /// ShowDragTutorial checks for null first.
        /// </summary>
        private GameObject dragTutorial;
        /// <summary>
        /// Supplies prefabs, answer models, the cut-surface material and the line scales and
        /// offsets. shape_type indexes Prefabs3DObjects and each answer_choices entry indexes
        /// ModelAnswers, so those values must stay within the array lengths.
        /// </summary>
        [SerializeField] private DanmenParameters parameters;

        public enum ObjectType
        {
            Sphere,
            Cube
        }

        #region General Functions

        /// <summary>
        /// Writes the current levelData into the editor's JSON field. When rebuild is true, it then
        /// parses that same text back and reloads the level, which re-spawns and re-cuts the shape.
        /// Callers pass false for edits that only change stored data, such as name, sorting number
        /// or main part, and true for blade pose changes that need a fresh cut.
        /// </summary>
        public void SyncJsonAndGridLayout(bool rebuild)
        {
            inGameLevelEditor.SetInputFieldValue("JsonValue", JsonUtility.ToJson(GetLevelData()));
            if (rebuild)
            {
                ConvertFromJsonToGridLayout(rebuild);
            }
        }

        /// <summary>
        /// Normalises levelData before it is serialised. An empty name becomes "danmen0001", id is
        /// forced to 0, subtitle to empty, and both hint flags to false; every other field is
        /// carried over unchanged. Because levelData itself is replaced, callers always serialise
        /// the normalised copy.
        /// </summary>
        public object GetLevelData()
        {
            if (levelData.name == string.Empty)
            {
                levelData.name = "danmen0001";
            }
            levelData = new LevelData(
                levelData.sortingnum,
                0,
                levelData.name,
                levelData.level,
                string.Empty,
                false,
                false,
                levelData.answer_choices,
                levelData.shape_type,
                levelData.is_left_main_part,
                levelData.blade_position,
                levelData.blade_rotate_around,
                levelData.blade_custom_mode,
                levelData.use_custom_line_and_dot,
                levelData.custom_line_and_dot_positions,
                levelData.precut_algo,
                levelData.dot_visibility
            );
            return levelData;
        }

        /// <summary>
        /// Reloads the level from the editor's JSON field. It does nothing when the field is empty
        /// or rebuild is false. MiniJSON yields nested dictionaries and lists, which EnumLoadLevel
        /// converts field by field.
        /// </summary>
        public void ConvertFromJsonToGridLayout(bool rebuild)
        {
            string jsonString = inGameLevelEditor.GetInputFieldValue("JsonValue");
            if (jsonString != string.Empty && rebuild)
            {
                StartCoroutine(EnumLoadLevel(Json.Deserialize(jsonString) as Dictionary<string, object>));
            }
        }

        /// <summary>
        /// Disables multi-touch for the whole app while this game runs, and hooks the door and
        /// blade animation events. These registrations must exist before LoadQuestion triggers any
        /// door animation, or the load and cut steps would never start.
        /// </summary>
        public override void Load()
        {
            base.Load();

            Input.multiTouchEnabled = false;
            animatorDoorCallback.SetOnAnimationEnded(OnDoorOpened, OnDoorClosed, OnPlayDoorSlideSE);
            animatorBladeCallback.SetOnAnimationEnded(OnBladeCutDone);
            animatorBladeCallback.SetOnPlaySE(OnPlayCutSE);
        }

        /// <summary>
        /// Restores multi-touch when the controller goes away, undoing the global change made in
        /// Load.
        /// </summary>
        void OnDestroy()
        {
            Input.multiTouchEnabled = true;
        }

        /// <summary>
        /// Entry point for each question. In the live editor, it builds all authoring widgets and
        /// loads the level immediately from the JSON they produce. In play, loading waits for the
        /// door: the first question calls OnDoorClosed directly (after 4 seconds when there is no
        /// editor object), while later questions play the "Close" animation, whose registered
        /// handler OnDoorClosed then starts EnumLoadLevel with the stored question.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            currentQuestion = question;

            // Editor path. Widgets are created once here, and each widget callback writes straight
            // into levelData.
            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing() == true)
            {
                //used for drawing debug lines
                bladeController.SetBladeEditorVisible(true);

                //Add AUTO-GENERATED Custom Editing Fields
                {
                    // Builds the level name from the typed question number. An empty entry falls
                    // back to "0001"; for example, "0042" gives the name "danmen0042". Only the
                    // JSON is refreshed, because the name does not affect the scene.
                    inGameLevelEditor.AddInputField("QuestionNo", "問題番号 (例：0001 〜 9999)", InputField.ContentType.Standard, InputField.LineType.SingleLine, new Vector2(250f, 40f), (System.String val) =>
                    {
                        if (val == string.Empty)
                        {
                            val = "0001";
                        }
                        levelData.name = "danmen" + val;
                        SyncJsonAndGridLayout(false);
                    });

                    // Parses the sorting number and stores it in both sortingnum and level. Text
                    // that does not parse gives 0, and the value is clamped to 0–99, so "150"
                    // becomes 99.
                    inGameLevelEditor.AddInputField("SortingValue", "Sorting Number (例：0 〜 99)", InputField.ContentType.IntegerNumber, InputField.LineType.SingleLine, new Vector2(350f, 40f), (System.String val) =>
                    {
                        int num = 0;
                        int.TryParse(val, out num);
                        levelData.level = levelData.sortingnum = Mathf.Clamp(num, 0, 99);
                        SyncJsonAndGridLayout(false);
                    });

                    // Dropdown labels are the shape prefab names in array order, so a dropdown
                    // index equals a Prefabs3DObjects index and is stored directly as shape_type.
                    string[] shapesInObjectData = new string[parameters.Prefabs3DObjects.Length];
                    for (int i = 0; i < parameters.Prefabs3DObjects.Length; i++)
                    {
                        shapesInObjectData[i] = parameters.Prefabs3DObjects[i].name;
                    }
                    // On a shape change, every blade-pose widget of both layouts is removed first.
                    // The pose editor for the new shape is then rebuilt, because the sphere and
                    // cube layouts use different widgets under different keys.
                    inGameLevelEditor.AddDropDown(
                        "ShapeValue",
                        shapesInObjectData,
                        (int shapeType) =>
                        {
                            levelData.shape_type = shapeType;
                            SyncJsonAndGridLayout(false);
                            inGameLevelEditor.DeleteExistingUIObject("BladePositionValue");
                            inGameLevelEditor.DeleteExistingUIObject("BladeRotateAroundValue");
                            inGameLevelEditor.DeleteExistingUIObject("BladeGetEditorTransform");
                            inGameLevelEditor.DeleteExistingUIObject("BladeRotateAroundValueX");
                            inGameLevelEditor.DeleteExistingUIObject("BladeRotateAroundValueY");
                            inGameLevelEditor.DeleteExistingUIObject("BladeRotateAroundValueZ");
                            CreateSubEditorForShapeAngles(levelData.shape_type, levelData.blade_custom_mode);
                        }
                    );

                    // Option index 1 stores is_left_main_part as true and index 0 stores false.
                    // EnumLoadLevel maps the flag back to the dropdown the same way.
                    inGameLevelEditor.AddDropDown(
                        "MainPartValue",
                        new string[] { "Left", "Right" },
                        (int val) =>
                        {
                            levelData.is_left_main_part = (val == 1) ? true : false;
                            SyncJsonAndGridLayout(false);
                        }
                    );

                    // Answer labels are the first run of digits in each model name. For example, a
                    // model named "answer12" is shown as "12", and a name with no digits gives an
                    // empty label. Labels stay in ModelAnswers order, so a dropdown index is a
                    // model index.
                    string[] prefabAnswersValues = new string[parameters.ModelAnswers.Length];
                    for (int i = 0; i < parameters.ModelAnswers.Length; i++)
                    {
                        var modelName = parameters.ModelAnswers[i].name;
                        Regex re = new Regex(@"[0-9]+");
                        var result = re.Match(modelName);
                        prefabAnswersValues[i] = result.Value;
                    }

                    // Stores the picked model index in slot 0 of answer_choices. SetAnswers then
                    // rebuilds all three answer slots from answer_choices.
                    inGameLevelEditor.AddDropDown("ChoiceValue1", prefabAnswersValues, (int val) =>
                    {
                        foreach (Transform child in transAnswerChoices[0])
                        {
                            GameObject.Destroy(child.gameObject);
                        }
                        var go = GameObject.Instantiate(parameters.ModelAnswers[levelData.answer_choices[0]]);
                        go.transform.SetParent(transAnswerChoices[0], false);
                        levelData.answer_choices[0] = val;
                        SetAnswers();
                    });

                    // Same as the first choice dropdown, for answer_choices[1].
                    inGameLevelEditor.AddDropDown("ChoiceValue2", prefabAnswersValues, (int val) =>
                    {
                        foreach (Transform child in transAnswerChoices[1])
                        {
                            GameObject.Destroy(child.gameObject);
                        }
                        var go = GameObject.Instantiate(parameters.ModelAnswers[levelData.answer_choices[1]]);
                        go.transform.SetParent(transAnswerChoices[1], false);
                        levelData.answer_choices[1] = val;
                        SetAnswers();
                    });

                    // Same as the first choice dropdown, for answer_choices[2].
                    inGameLevelEditor.AddDropDown("ChoiceValue3", prefabAnswersValues, (int val) =>
                    {
                        foreach (Transform child in transAnswerChoices[2])
                        {
                            GameObject.Destroy(child.gameObject);
                        }
                        var go = GameObject.Instantiate(parameters.ModelAnswers[levelData.answer_choices[2]]);
                        go.transform.SetParent(transAnswerChoices[2], false);
                        levelData.answer_choices[2] = val;
                        SetAnswers();
                    });

                    // Multi-line JSON field with an empty change handler. Typing here changes
                    // nothing until "Read From Json" parses the text.
                    inGameLevelEditor.AddInputField("JsonValue", string.Empty, InputField.ContentType.Standard, InputField.LineType.MultiLineNewline, new Vector2(400f, 80f), (System.String val) =>
                    {
                    });

                    // Seeds the JSON field from the current levelData. Later widgets and the
                    // initial load read it back through SyncJsonAndGridLayout.
                    inGameLevelEditor.SetInputFieldValue("JsonValue", JsonUtility.ToJson(GetLevelData()));

                    // Parses the field into a fresh level, then writes the normalised data back so
                    // the text matches what was loaded. Because the load runs as a coroutine, the
                    // write-back happens after only its first synchronous step.
                    inGameLevelEditor.AddButton("Read From Json", "Read from Json", delegate
                    {
                        ConvertFromJsonToGridLayout(true);
                        SyncJsonAndGridLayout(false);
                    });

                    // Plays the solved animation in the editor and then reloads the level, so the
                    // author can preview the reveal without answering.
                    inGameLevelEditor.AddButton("Simulate Animation", "Simulate Animation", delegate
                    {
                        StartCoroutine(SimulateAnimation());
                    });

                    // Clears levelData, blanks the name and sorting fields, selects the first
                    // shape, and rebuilds the scene from the cleared data.
                    inGameLevelEditor.AddButton("Reset", "Reset", delegate
                    {
                        Reset();

                        inGameLevelEditor.SetInputFieldValue("QuestionNo", string.Empty);
                        inGameLevelEditor.SetInputFieldValue("SortingValue", string.Empty);
                        inGameLevelEditor.SetDropDownValue("ShapeValue", 0);
                        inGameLevelEditor.SetInputFieldValue("JsonValue", JsonUtility.ToJson(GetLevelData()));
                        SyncJsonAndGridLayout(true);
                    });

                    // The stored index is cast to PrecutAlgorithm in Precut. Any value that
                    // matches none of its named cases falls to the automatic default branch.
                    inGameLevelEditor.AddDropDown(
            "LineTracingAlgoValue",
            new string[] { "Automatic", "Sphere", "Half Circle", "Polygon Convex", "Polygon Nearest Neighbor", "Polygon Conv.Type 2" },
            (int val2) =>
            {
                levelData.precut_algo = val2;
                SyncJsonAndGridLayout(false);
            }
        );

                    // Switches between traced outlines and hand-edited ones. Turning it on, or
                    // finding no position editor, snapshots lineRendererList[0] into a flat x,y,z
                    // array with every dot visible; four outline points give 12 floats and four
                    // 1s. This needs a completed precut, because it reads lineRendererList[0].
                    // Turning it off removes the editor and empties the stored positions.
                    inGameLevelEditor.AddToggle(
                     "UseCustomLineAndDotValue",
                     "Custom Line & Dot",
                     levelData.use_custom_line_and_dot,
                     new Vector2(200, 30),
                     (val) =>
                     {
                         // True when the stored flag was off beforehand, that is, when this change
                         // switches custom mode on.
                         var toggleHasChange = !levelData.use_custom_line_and_dot;
                         levelData.use_custom_line_and_dot = val;
                         if (toggleHasChange || !inGameLevelEditor.DoesUIObjectExist("LineRenderValue"))
                         {
                             inGameLevelEditor.ResetArrayPositionsValue("LineRenderValue", false);
                             levelData.custom_line_and_dot_positions = new float[lineRendererList[0].positionCount * 3];
                             levelData.dot_visibility = new int[lineRendererList[0].positionCount];
                             for (int i = 0, j = 0; i < lineRendererList[0].positionCount; i++, j += 3)
                             {
                                 levelData.custom_line_and_dot_positions[j] = lineRendererList[0].GetPosition(i).x;
                                 levelData.custom_line_and_dot_positions[j + 1] = lineRendererList[0].GetPosition(i).y;
                                 levelData.custom_line_and_dot_positions[j + 2] = lineRendererList[0].GetPosition(i).z;
                                 levelData.dot_visibility[i] = 1;
                             }

                             // Create the line and dot editor from the generated data
                             CreateSubEditorLineAndDotValues();
                             inGameLevelEditor.AddPositionsToExistingPositionEditor("LineRenderValue", levelData.custom_line_and_dot_positions);
                         }
                         else if (!toggleHasChange)
                         {
                             inGameLevelEditor.DeleteExistingUIObject("LineRenderValue");
                             levelData.custom_line_and_dot_positions = new float[0];
                         }
                         SyncJsonAndGridLayout(false);
                     });

                    // Starts the session from cleared data, builds the blade widgets for that
                    // data, and then loads from the resulting JSON. The rebuild has to come last
                    // because the widgets above read and write levelData.
                    Reset();
                    CreateSubEditorForShapeAngles(levelData.shape_type, levelData.blade_custom_mode);
                    SyncJsonAndGridLayout(true);
                }
            }
            else
            {
                // Play path. No widgets are built, and the level loads when the door sequence
                // reaches OnDoorClosed.
                if (isFirstQuestion)
                {
                    if (inGameLevelEditor == null)
                    {
                        // Invoke calls the handler by name after 4 seconds, so renaming
                        // OnDoorClosed breaks this call silently.
                        Invoke("OnDoorClosed", 4f);
                    }
                    else
                    {
                        OnDoorClosed();
                    }
                }
                else
                {
                    // Later questions close the door first. OnDoorClosed is among the handlers
                    // Load registered on this animator's callback, and it loads the stored
                    // question.
                    animatorDoorCallback.GetAnimator().SetTrigger("Close");
                }
            }
        }

        /// <summary>
        /// Adds the editable point list for custom outlines. Each edit resizes both outline
        /// renderers to the new point count and copies the points into both. All dots are destroyed
        /// and recreated under the main piece. The flat position array is then read back from the
        /// editor and the JSON refreshed. Entries 0 and 1 of lineRendererList must exist, so this
        /// is only valid after a precut.
        /// </summary>
        private void CreateSubEditorLineAndDotValues()
        {
            inGameLevelEditor.AddArrayPositionEditor(
                "LineRenderValue",
                InputField.ContentType.DecimalNumber,
        (Vector3[] newPositions) =>
        {
            var lr2 = lineRendererList[1];
            int arraySize = newPositions.Length;
            lineRendererList[0].positionCount = arraySize;
            lr2.positionCount = arraySize;
            lineRendererList[0].SetPositions(newPositions);
            lineRendererList[1].SetPositions(newPositions);
            lineDotList.ForEach(go => Destroy(go));
            lineDotList.Clear();

            // When the point count changed, old visibility flags no longer line up with the
            // points, so every dot is reset to visible. Otherwise each new dot inherits its flag
            // at the same index.
            if (levelData.dot_visibility.Length != newPositions.Length)
            {
                levelData.dot_visibility = new int[newPositions.Length];
                for (int i = 0; i < newPositions.Length; i++)
                {
                    var dot = GameObject.Instantiate(parameters.PrefabDot);
                    dot.transform.SetParent(editorDotParent);
                    dot.transform.localPosition = newPositions[i];
                    lineDotList.Add(dot);
                    levelData.dot_visibility[i] = 1;
                }
            }
            else
            {
                for (int i = 0; i < newPositions.Length; i++)
                {
                    var dot = GameObject.Instantiate(parameters.PrefabDot);
                    dot.transform.SetParent(editorDotParent);
                    dot.transform.localPosition = newPositions[i];
                    lineDotList.Add(dot);
                    dot.SetActive(levelData.dot_visibility[i] == 1);
                }
            }

            levelData.custom_line_and_dot_positions = inGameLevelEditor.GetArrayPositionsFloatValue("LineRenderValue");
            SyncJsonAndGridLayout(false);
        });
        }

        /// <summary>
        /// Builds the blade-pose widgets for a shape. shape_type 1 gets three fixed-angle
        /// dropdowns, and every other value takes the default layout with a custom-mode toggle.
        /// customMode picks between a full position and rotation editor and a rotation-only editor.
        /// </summary>
        void CreateSubEditorForShapeAngles(int shapeType, bool customMode = false)
        {
            switch (shapeType)
            {
                default:
                    //cube
                    inGameLevelEditor.DeleteExistingUIObject("CustomModeValue");
                    // Flipping custom mode removes every pose widget and calls this method again
                    // with the new mode, so the matching widget set appears.
                    inGameLevelEditor.AddToggle("CustomModeValue", "Custom Blade Pos", levelData.blade_custom_mode, new Vector2(200, 30), (bool val) =>
                    {
                        levelData.blade_custom_mode = val;
                        inGameLevelEditor.DeleteExistingUIObject("BladePositionValue");
                        inGameLevelEditor.DeleteExistingUIObject("BladeRotateAroundValue");
                        inGameLevelEditor.DeleteExistingUIObject("BladeRotateAroundValueX");
                        inGameLevelEditor.DeleteExistingUIObject("BladeRotateAroundValueY");
                        inGameLevelEditor.DeleteExistingUIObject("BladeRotateAroundValueZ");
                        inGameLevelEditor.DeleteExistingUIObject("BladeGetEditorTransform");
                        CreateSubEditorForShapeAngles(levelData.shape_type, levelData.blade_custom_mode);
                    });

                    //Enable Input
                    if (customMode == true)
                    {
                        // Custom mode. Position and rotation edits each rebuild the whole level,
                        // so the new blade pose is cut immediately.
                        inGameLevelEditor.AddVector3Editor("BladePositionValue", () =>
                        {
                            var temp = inGameLevelEditor.GetVector3EditorValue("BladePositionValue");
                            levelData.blade_position = new float[3]
                            {
                                temp.x,
                                temp.y,
                                temp.z
                            };
                            SyncJsonAndGridLayout(true);
                        });
                        inGameLevelEditor.AddVector3Editor("BladeRotateAroundValue", () =>
                        {
                            var temp = inGameLevelEditor.GetVector3EditorValue("BladeRotateAroundValue");
                            levelData.blade_rotate_around = new float[3]
                            {
                                temp.x,
                                temp.y,
                                temp.z
                            };
                            SyncJsonAndGridLayout(true);
                        });
                        // Copies the blade's current local pose, for example after a guided cut or
                        // manual placement, into levelData as Euler angles and reloads with it.
                        inGameLevelEditor.AddButton("BladeGetEditorTransform", "Sync Blade Transform", delegate
                        {
                            levelData.blade_position = new float[3]
                            {
                                bladeController.transform.localPosition.x,
                                bladeController.transform.localPosition.y,
                                bladeController.transform.localPosition.z
                            };
                            levelData.blade_rotate_around = new float[3]
                            {
                                bladeController.transform.localRotation.eulerAngles.x,
                                bladeController.transform.localRotation.eulerAngles.y,
                                bladeController.transform.localRotation.eulerAngles.z
                            };
                            SyncJsonAndGridLayout(true);
                        });

                        // Seeds both editors from levelData. blade_position and
                        // blade_rotate_around must hold at least three values here; Reset and
                        // EnumLoadLevel both provide three.
                        Vector3 rot3 = new Vector3(levelData.blade_position[0], levelData.blade_position[1], levelData.blade_position[2]);
                        inGameLevelEditor.SetVector3EditorValue("BladePositionValue", rot3);
                        Vector3 rot4 = new Vector3(levelData.blade_rotate_around[0], levelData.blade_rotate_around[1], levelData.blade_rotate_around[2]);
                        inGameLevelEditor.SetVector3EditorValue("BladeRotateAroundValue", rot4);
                    }
                    else
                    {
                        // Rotation-only mode. The blade keeps its default position and is only
                        // turned, matching SetBladeRotateAround in EnumLoadLevel.
                        inGameLevelEditor.AddVector3Editor("BladeRotateAroundValue", () =>
                        {
                            var temp = inGameLevelEditor.GetVector3EditorValue("BladeRotateAroundValue");
                            levelData.blade_rotate_around = new float[3]
                            {
                                temp.x,
                                temp.y,
                                temp.z
                            };
                            SyncJsonAndGridLayout(true);
                        });

                        //always sync blade transform with gui
                        Vector3 rot5 = new Vector3(levelData.blade_rotate_around[0], levelData.blade_rotate_around[1], levelData.blade_rotate_around[2]);
                        inGameLevelEditor.SetVector3EditorValue("BladeRotateAroundValue", rot5);
                    }
                    break;
                // Sphere layout. Custom blade placement is not offered, so the flag is cleared and
                // EnumLoadLevel takes the rotate-around path for this shape.
                case 1:
                    //set to false. always units with custom angle in case user set false and outputted new data
                    levelData.blade_custom_mode = false;

                    //sphere
                    inGameLevelEditor.DeleteExistingUIObject("CustomModeValue");
                    // Each axis offers only 0 or 90 degrees. The chosen label text is parsed as
                    // the angle, so picking "90" for Y stores blade_rotate_around[1] = 90 and then
                    // re-cuts.
                    inGameLevelEditor.AddDropDown(
                        "BladeRotateAroundValueX",
                        new string[] { "0", "90" },
                        (int val2) =>
                        {
                            levelData.blade_rotate_around[0] = float.Parse(inGameLevelEditor.GetDropDownValue("BladeRotateAroundValueX"));
                            SyncJsonAndGridLayout(true);
                        }
                    );
                    inGameLevelEditor.AddDropDown(
                        "BladeRotateAroundValueY",
                        new string[] { "0", "90" },
                        (int val2) =>
                        {
                            levelData.blade_rotate_around[1] = float.Parse(inGameLevelEditor.GetDropDownValue("BladeRotateAroundValueY"));
                            SyncJsonAndGridLayout(true);
                        }
                    );
                    inGameLevelEditor.AddDropDown(
                        "BladeRotateAroundValueZ",
                        new string[] { "0", "90" },
                        (int val2) =>
                        {
                            levelData.blade_rotate_around[2] = float.Parse(inGameLevelEditor.GetDropDownValue("BladeRotateAroundValueZ"));
                            SyncJsonAndGridLayout(true);
                        }
                    );
                    break;
            }
        }

        /// <summary>
        /// Stops the blade animation before the base skip, so no cut event fires during the skip.
        /// </summary>
        public override void Skip()
        {
            animatorBladeCallback.GetAnimator().SetTrigger("Stop");
            base.Skip();
        }

        #endregion

        #region Main Functions

        /// <summary>
        /// Builds a level from a question dictionary. In order, it parses levelData, spawns the
        /// shape and answers, poses the blade, waits a frame, precuts, and lays out the outline and
        /// dots. Indexing a missing required key such as "name", "shape_type" or
        /// "blade_rotate_around" throws. The optional keys fall back to defaults: no blade_position
        /// gives (0,0,0), no custom flags gives false, no precut_algo gives 0, and missing point or
        /// visibility lists give empty arrays.
        /// </summary>
        IEnumerator EnumLoadLevel(Dictionary<string, object> questions)
        {
            //required for every question
            surfaceMaterial.color = Color.clear;
            shapeLineMaterial.color = Color.black;
            surfaceMaterial.shader = Shader.Find("Sprites/Default");

            List<object> choices = questions["answer_choices"] as List<object>;
            List<object> positionVector3 = questions.ContainsKey("blade_position") ? questions["blade_position"] as List<object> : null;
            List<object> rotateAroundVector3 = questions["blade_rotate_around"] as List<object>;
            List<object> lineDotPositions = questions.ContainsKey("custom_line_and_dot_positions") ? questions["custom_line_and_dot_positions"] as List<object> : null;
            List<object> dotVisibility = questions.ContainsKey("dot_visibility") ? questions["dot_visibility"] as List<object> : null;

            // MiniJSON numbers come back as boxed long or double values, so each one goes through
            // Convert rather than a direct cast.
            levelData = new LevelData(
                Convert.ToInt32(questions["sortingnum"]),
                Convert.ToInt32(questions["id"]),
                Convert.ToString(questions["name"]),
                Convert.ToInt32(questions["level"]),
                Convert.ToString(questions["subtitle"]),
                Convert.ToBoolean(questions["is_hint"]),
                Convert.ToBoolean(questions["is_touch_hint"]),
                choices.Select(Convert.ToInt32).ToArray(),
                Convert.ToInt32(questions["shape_type"]),
                Convert.ToBoolean(questions["is_left_main_part"]),
                questions.ContainsKey("blade_position") ? positionVector3.Select(x => (float)Convert.ToDouble(x)).ToArray() : new float[] { 0f, 0f, 0f },
                rotateAroundVector3.Select(x => (float)Convert.ToDouble(x)).ToArray(),
                questions.ContainsKey("blade_custom_mode") ? Convert.ToBoolean(questions["blade_custom_mode"]) : false,
                questions.ContainsKey("use_custom_line_and_dot") ? Convert.ToBoolean(questions["use_custom_line_and_dot"]) : false,
                lineDotPositions != null ? lineDotPositions.Select(x => (float)Convert.ToDouble(x)).ToArray() : new float[] { },
                questions.ContainsKey("precut_algo") ? Convert.ToInt32(questions["precut_algo"]) : 0,
                dotVisibility != null ? dotVisibility.Select(Convert.ToInt32).ToArray() : new int[] { }
            );
            // Returns the camera to its start pose before the new shape appears.
            cameraController.ResetCameraPosition();

            // Only drops the references. The old renderers were children of the old pieces, so
            // they disappear when the pieces are replaced or destroyed.
            lineRendererList.Clear();

            // Spawns the shape before the blade is posed and the answers are placed; Precut's
            // raycast needs this object.
            Set3DObject();
            SetAnswers();

            // Pushes the parsed values back into the editor widgets, so they show what was just
            // loaded rather than stale edits.
            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing() == true)
            {
                //update dropdowns and gui
                {
                    //INPUT
                    if (levelData.name != string.Empty)
                    {
                        Regex re = new Regex(@"[0-9]+");
                        var result = re.Match(levelData.name);
                        if (result.Success)
                        {
                            inGameLevelEditor.SetInputFieldValue("QuestionNo", result.Value);
                        }
                    }
                    inGameLevelEditor.SetInputFieldValue("SortingValue", "" + levelData.sortingnum);

                    //DROPDOWN
                    inGameLevelEditor.SetDropDownValue("MainPartValue", levelData.is_left_main_part == true ? 1 : 0);
                    inGameLevelEditor.SetDropDownValue("ChoiceValue1", levelData.answer_choices[0]);
                    inGameLevelEditor.SetDropDownValue("ChoiceValue2", levelData.answer_choices[1]);
                    inGameLevelEditor.SetDropDownValue("ChoiceValue3", levelData.answer_choices[2]);

                    //TOGGLE
                    inGameLevelEditor.SetToggleValue("CustomModeValue", levelData.blade_custom_mode);

                    //EDITOR
                    inGameLevelEditor.SetVector3EditorValue("BladePositionValue", new Vector3(
                        levelData.blade_position[0],
                        levelData.blade_position[1],
                        levelData.blade_position[2]
                    ));
                    inGameLevelEditor.SetVector3EditorValue("BladeRotateAroundValue", new Vector3(
                        levelData.blade_rotate_around[0],
                        levelData.blade_rotate_around[1],
                        levelData.blade_rotate_around[2]
                    ));
                    //sphere
                    inGameLevelEditor.SetInputFieldValue("BladeRotateAroundValueX", "" + levelData.blade_rotate_around[0]);
                    inGameLevelEditor.SetInputFieldValue("BladeRotateAroundValueY", "" + levelData.blade_rotate_around[1]);
                    inGameLevelEditor.SetInputFieldValue("BladeRotateAroundValueZ", "" + levelData.blade_rotate_around[2]);

                    //DROPDOWN
                    inGameLevelEditor.SetDropDownValue("ShapeValue", levelData.shape_type);
                    inGameLevelEditor.SetToggleValue("BladeCustomMode", levelData.blade_custom_mode);
                }
            }

            // The answers are visible straight away, but input stays off until the door has
            // opened.
            SetAnswerCanvasGroupsVisible(true);
            EnableInput(false);

            //Reset rootObject local rotation.
            rootObject.localRotation = Quaternion.identity;
            // Custom mode places the blade at an exact local position and angle. Otherwise only
            // the rotation is applied, through SetBladeRotateAround.
            if (levelData.blade_custom_mode == true)
            {
                Vector3 position = new Vector3(levelData.blade_position[0], levelData.blade_position[1], levelData.blade_position[2]);
                Vector3 rotation = new Vector3(levelData.blade_rotate_around[0], levelData.blade_rotate_around[1], levelData.blade_rotate_around[2]);
                bladeController.SetBladePositionAndRotation(position, rotation);
            }
            else
            {
                Vector3 rotation = new Vector3(levelData.blade_rotate_around[0], levelData.blade_rotate_around[1], levelData.blade_rotate_around[2]);
                bladeController.SetBladeRotateAround(rotation);
            }
            // Objects destroyed in Set3DObject are only removed at the end of the frame. Waiting
            // here keeps Precut's raycast from hitting the previous shape.
            yield return new WaitForEndOfFrame();

            //cut off
            if (Precut() == true)
            {
                // In play, the cut shape starts turned and tweens back to zero rotation over 0.5
                // seconds after a 0.4-second delay.
                if (inGameLevelEditor == null || inGameLevelEditor.IsLiveEditing() == false)
                {
                    rootObject.localRotation = Quaternion.EulerAngles(0, 30, 0);
                    iTween.RotateTo(rootObject.gameObject, iTween.Hash("rotation", Vector3.zero, "time", 0.5f, "delay", 0.4f, "easeType", iTween.EaseType.easeInOutQuad));
                }

                //open the door
                animatorDoorCallback.GetAnimator().SetTrigger("Open");

                // Moves both halves to the prefab's local pose, so they appear where the uncut
                // shape would have been.
                if (slicedPieces.Length == 2)
                {
                    //move the meshes down
                    slicedPieces[0].transform.localPosition = afterSlicePositionValue;
                    slicedPieces[0].transform.localScale = afterSliceScaleValue;
                    slicedPieces[0].transform.localRotation = afterSliceRotationValue;
                    slicedPieces[1].transform.localPosition = afterSlicePositionValue;
                    slicedPieces[1].transform.localScale = afterSliceScaleValue;
                    slicedPieces[1].transform.localRotation = afterSliceRotationValue;
                }
            }

            // Replaces the traced outline with stored points. Each x,y,z triple becomes one dot
            // and one renderer point; nine floats, for example, give three points. Both renderers
            // are resized first because SetPosition needs valid indices, and the dots are parented
            // under the main piece. An empty dot_visibility leaves every dot active.
            if (levelData.use_custom_line_and_dot)
            {
                lineDotList.ForEach(go => Destroy(go));
                lineDotList.Clear();

                var lr = lineRendererList[0];
                var lr2 = lineRendererList[1];
                int lineRenderPositionsLength = levelData.custom_line_and_dot_positions.Length / 3;
                lr2.positionCount = lineRenderPositionsLength;
                lr.positionCount = lineRenderPositionsLength;

                for (int i = 0, j = 0; i < levelData.custom_line_and_dot_positions.Length; i += 3, j++)
                {
                    Vector3 vertex = new Vector3(
                        levelData.custom_line_and_dot_positions[i],
                        levelData.custom_line_and_dot_positions[i + 1],
                        levelData.custom_line_and_dot_positions[i + 2]
                    );
                    var dot = GameObject.Instantiate(parameters.PrefabDot);
                    dot.transform.SetParent(editorDotParent);
                    lineDotList.Add(dot);
                    lineDotList.LastOrDefault().transform.localPosition = vertex;

                    // The index is the count of dots made so far minus one, which equals j, so dot
                    // and line point stay paired.
                    lineRendererList[0].SetPosition(lineDotList.Count - 1, vertex);
                    lineRendererList[1].SetPosition(lineDotList.Count - 1, vertex);

                    if (levelData.dot_visibility.Length > 0)
                    {
                        dot.gameObject.SetActive(levelData.dot_visibility[j] == 1);
                    }
                }
            }

            // Reapplies the visibility flags only when they match the dot count one for one; a
            // mismatch leaves each dot as it was made.
            if (levelData.dot_visibility.Length == lineDotList.Count)
            {
                for (int i = 0; i < levelData.dot_visibility.Length; i++)
                {
                    lineDotList[i].gameObject.SetActive(levelData.dot_visibility[i] == 1);
                }
            }

            // In the editor the outlines are always shown, and input is enabled at once, because
            // no door sequence runs.
            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing() == true)
            {
                foreach (var line in lineRendererList)
                {
                    line.enabled = true;
                }
                EnableInput(true);
                inGameLevelEditor.SetToggleValue("UseCustomLineAndDotValue", levelData.use_custom_line_and_dot);
                inGameLevelEditor.SetDropDownValue("LineTracingAlgoValue", levelData.precut_algo);
            }
            yield return null;
        }

        void OnPlayDoorSlideSE()
        {
        }

        /// <summary>
        /// Registered as a door handler in Load, and also invoked directly for a first question. It
        /// starts parsing and building the stored question.
        /// </summary>
        void OnDoorClosed()
        {
            StartCoroutine(EnumLoadLevel(currentQuestion));
        }

        /// <summary>
        /// Once the door is open in play, the blade preview animation starts and input is enabled.
        /// In a tutorial, a hidden drag hint is created now and revealed 2 seconds later. In the
        /// live editor this handler does nothing.
        /// </summary>
        void OnDoorOpened()
        {
            if (inGameLevelEditor == null || inGameLevelEditor.IsLiveEditing() == false)
            {
                //play the blade animation
                animatorBladeCallback.GetAnimator().SetTrigger("Preview");

                //Show Drag Tutorial
                if (isTutorial == true)
                {
                    dragTutorial = GameObject.Instantiate(prefabDragTutorial);
                    dragTutorial.transform.SetParent(gameCanvasGroup.transform, false);
                    dragTutorial.transform.localPosition = new Vector3(-223f, 0f, 0f);
                    dragTutorial.transform.localScale = new Vector3(1.75f, 1.75f, 1.75f);
                    dragTutorial.SetActive(false);
                    Invoke("ShowDragTutorial", 2f);
                }
            }
            if (inGameLevelEditor == null || inGameLevelEditor.IsLiveEditing() == false)
            {
                EnableInput(true);
            }
        }

        /// <summary>
        /// The hint may already be gone if the player dragged or answered during the 2-second
        /// delay, so this only shows an instance that still exists.
        /// </summary>
        void ShowDragTutorial()
        {
            if (dragTutorial != null)
            {
                dragTutorial.SetActive(true);
            }
        }

        /// <summary>
        /// Runs when the blade's "Cut" animation ends, which EnumNextQuestionAnimation starts after
        /// an answer is picked.
        /// </summary>
        void OnBladeCutDone()
        {
            StartCoroutine(AnimateSolvedSequence());
        }

        /// <summary>
        /// Plays the cut sound when the blade animation signals it, so the sound stays in sync with
        /// the animation timing.
        /// </summary>
        void OnPlayCutSE()
        {
            AudioManager.Instance.PlaySE(Const.AudioName.SE_CUT, false);
        }

        /// <summary>
        /// Places a cut guide wherever an editor click hits a collider. It only acts when editing
        /// live, when the pointer was not dragging, and when custom blade mode is on. The sliced
        /// pieces get MeshColliders in the editor, so they can be hit. The second guide starts a
        /// guided cut through both points.
        /// </summary>
        public void OnPointerClick(BaseEventData data)
        {
            PointerEventData pointerData = (PointerEventData)data;
            if (inGameLevelEditor == null || inGameLevelEditor.IsLiveEditing() == false)
            {
                return;
            }
            if (pointerData.dragging == true)
            {
                return;
            }
            if (inGameLevelEditor.GetToggleValue("CustomModeValue") == false)
            {
                return;
            }

            Ray ray = game3DCamera.ScreenPointToRay(pointerData.position);
            RaycastHit hit = new RaycastHit();
            if (Physics.Raycast(ray, out hit, Mathf.Infinity))
            {
                print("hit: " + hit.collider.gameObject);
                var go = GameObject.Instantiate(parameters.PrefabCutGuide);
                go.transform.position = hit.point;
                // SetParent keeps the world position, so the guide stays at the hit point and
                // follows rootObject from then on.
                go.transform.SetParent(rootObject);
                editorCutGuides.Add(go.transform);
                if (editorCutGuides.Count == 2)
                {
                    StartCoroutine(ProcessEditorGuidedCut());
                }
            }
        }

        /// <summary>
        /// Turns the shape about its local up axis by a quarter degree per pixel of horizontal
        /// drag; a 40-pixel drag to the right turns it -10 degrees. The first drag also removes the
        /// tutorial hint.
        /// </summary>
        public void OnDragged(BaseEventData data)
        {
            var pointerData = (PointerEventData)data;
            rootObject.Rotate(Vector3.up, -pointerData.delta.x * 0.25f);
            //Hide tutorial once player starts to do drag
            if(dragTutorial != null)
            {
                GameObject.Destroy(dragTutorial);
            }
        }

        /// <summary>
        /// Places answer_choices[i] into slot shuffle[i], so the correct model answer_choices[0]
        /// ends up in slot shuffle[0]. For example, with shuffle {2,0,1}, the correct model goes to
        /// slot 2 and correctAnswerIndex becomes 2. In the live editor the order is not shuffled,
        /// so the correct answer always sits in slot 0.
        /// </summary>
        private void SetAnswers()
        {
            //shuffle choices
            var shuffle = new List<int>
            {
                0,
                1,
                2
            };
            if(inGameLevelEditor == null || inGameLevelEditor.IsLiveEditing() == false)
            {
                shuffle.Shuffle();
            }

            //set 3D object answers
            for (int i = 0; i < 3; i++)
            {
                //destroy first
                foreach (Transform child in transAnswerChoices[shuffle[i]])
                {
                    GameObject.Destroy(child.gameObject);
                }

                var go = GameObject.Instantiate(parameters.ModelAnswers[levelData.answer_choices[i]]);
                go.transform.SetParent(transAnswerChoices[shuffle[i]], false);
            }

            //set correct answer
            correctAnswerIndex = shuffle[0];
        }

        /// <summary>
        /// Replaces the shape under rootSpawn with the prefab selected by shape_type. The instance
        /// gets the prefab's position but identity rotation and unit scale. The prefab's own
        /// position, scale and rotation are kept to place the sliced halves later. Parenting with
        /// worldPositionStays false makes those values local to rootSpawn.
        /// </summary>
        private void Set3DObject()
        {
            foreach (Transform child in rootSpawn)
            {
                GameObject.Destroy(child.gameObject);
            }

            var prefab = parameters.Prefabs3DObjects[levelData.shape_type];
            spawned3DObject = GameObject.Instantiate(prefab);
            spawned3DObject.transform.localPosition = prefab.transform.localPosition;
            spawned3DObject.transform.localRotation = Quaternion.identity;
            spawned3DObject.transform.localScale = Vector3.one;
            afterSlicePositionValue = prefab.transform.localPosition;
            afterSliceScaleValue = prefab.transform.localScale;
            afterSliceRotationValue = prefab.transform.localRotation;
            spawned3DObject.transform.SetParent(rootSpawn, false);
        }

        /// <summary>
        /// Editor preview of the solved reveal. It hides the editor, stops the blade, and turns the
        /// shape back to zero if it was dragged. After running AnimationSequence, it reloads the
        /// level, which re-cuts the shape, and restores the preview and the editor.
        /// </summary>
        IEnumerator SimulateAnimation()
        {
            //required in-game editor control
            inGameLevelEditor.SetEditorCanvasVisible(false);
            animatorBladeCallback.GetAnimator().SetTrigger("Stop");
            bladeController.SetBladeEditorVisible(false); //disable debug lines

            // Checks the y component of the rotation quaternion, rounded to four decimals; any
            // turn about y makes it non-zero, so the shape is tweened back first.
            if (Math.Round(rootObject.localRotation.y, 4) != 0)
            {
                iTween.RotateTo(rootObject.gameObject, iTween.Hash("rotation", Vector3.zero, "time", 0.5f));
                yield return new WaitForSeconds(0.5f);
            }
            yield return StartCoroutine(AnimationSequence());
            yield return new WaitForSeconds(0.5f);

            //required in-game editor control
            SyncJsonAndGridLayout(true);//reset all
            //play the blade animation
            animatorBladeCallback.GetAnimator().SetTrigger("Preview");
            inGameLevelEditor.SetEditorCanvasVisible(true);
            bladeController.SetBladeEditorVisible(true);
            yield return null;
        }

        /// <summary>
        /// Clears level fields to empty defaults: three answer slots all set to model 0, shape 0, a
        /// zero blade pose, and no custom outline. is_left_main_part and precut_algo keep their
        /// current values.
        /// </summary>
        public void Reset()
        {
            levelData.level = levelData.sortingnum = 0;
            levelData.name = string.Empty;
            levelData.answer_choices = new int[3];
            levelData.shape_type = 0;
            levelData.blade_position = new float[3];
            levelData.blade_rotate_around = new float[3];
            levelData.blade_custom_mode = false;
            levelData.use_custom_line_and_dot = false;
            levelData.custom_line_and_dot_positions = new float[0];
            levelData.dot_visibility = new int[0];
        }

        /// <summary>
        /// Reveals the outline of the cut face and turns the shared outline material green.
        /// </summary>
        public override void Hint()
        {
            base.Hint();
            lineRendererList.ForEach(line => line.enabled = true);
            shapeLineMaterial.color = new Color(0.0005f, 0.9333f, 0.0005f);
        }

        /// <summary>
        /// Records the picked slot, highlights its button, and locks input. It then starts the
        /// blade cut sequence; the answer is judged only after the solved animation.
        /// </summary>
        public void OnAnswerSelected(int choice)
        {
            if (dragTutorial != null)
            {
                GameObject.Destroy(dragTutorial);
            }

            answerChoice = choice;
            buttonAnswerManager.SelectBtn(choice);
            EnableInput(false);
            StartCoroutine(EnumNextQuestionAnimation());
        }

        /// <summary>
        /// Cuts the shape with the blade. A ray from the blade along its forward axis finds the
        /// object, which is split by a plane through the blade position with the blade's right axis
        /// as normal. Both halves go to the "Rigidbodies" layer and the original is destroyed. One
        /// outline-tracing routine is then chosen from precut_algo. It returns false, with an error
        /// logged, when the ray hits nothing.
        /// </summary>
        private bool Precut()
        {
            Transform bladeTrans = bladeController.GetBladeTransform();
            RaycastHit hit;
            if (Physics.Raycast(bladeTrans.position, bladeTrans.forward, out hit))
            {
                var gameObject = hit.collider.gameObject;
                //Texture needs to fully cover the boundaries of the UV box, otherwise it'll show a red/gray missing texture color for the fill
                slicedPieces = MeshCut.Cut(gameObject, bladeTrans.position, bladeTrans.right, parameters.SlicedSurfaceMaterial);
                slicedPieces[0].layer = LayerMask.NameToLayer("Rigidbodies");
                slicedPieces[1].layer = LayerMask.NameToLayer("Rigidbodies");

                //add a meshcollider to the sliced pieces for selection in the editor
                if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing() == true)
                {
                    // The halves need colliders in the editor so that cut-guide clicks can hit
                    // them.
                    slicedPieces[0].AddComponent<MeshCollider>();
                    slicedPieces[1].AddComponent<MeshCollider>();
                }
                //destroy the original object
                GameObject.Destroy(gameObject);
            }
            else
            {
                Debug.LogError("切る処理にエラーが出ました！ 剣のポジション・ローテーションのご確認をお願いします！");
                return false;
            }

            // Cut-face vertices read from MeshCut after the cut. Every tracing routine below reads
            // this same list.
            var new_vertices = MeshCut._new_vertices;

            switch ((PrecutAlgorithm)levelData.precut_algo)
            {
                case PrecutAlgorithm.Sphere:
                    PrecutSphereType();
                    break;
                case PrecutAlgorithm.HalfCircle:
                    PrecutHalfCircleType();
                    break;
                case PrecutAlgorithm.PolygonConvexHull:
                    PrecutPolygonConvexHull();
                    break;
                case PrecutAlgorithm.PolygonConvexHullType2:
                    PrecutPolygonConvexHullType2();
                    break;
                case PrecutAlgorithm.PolygonNearestNeighbor:
                    PrecutPolygonNearestNeighbor();
                    break;
                // Automatic choice: more than 110 cut vertices, or shape_type 1, uses the rounded
                // trace; anything else uses the convex hull. A cut yielding 24 vertices on shape
                // 0, for example, goes to PrecutPolygonConvexHull.
                default:
                    if (new_vertices.Count > 110 || levelData.shape_type == 1)
                    {
                        PrecutSphereAutomatic();
                    }
                    else
                    {
                        PrecutPolygonConvexHull();
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Turns two editor guides into a blade pose. The blade sits at the first guide's position
        /// local to rootObject and points toward the second guide. That pose is stored and the
        /// level is reloaded with it. The guides are destroyed, so the next two clicks start a new
        /// cut.
        /// </summary>
        private IEnumerator ProcessEditorGuidedCut()
        {
            var bladePosition = editorCutGuides[0].localPosition;
            var bladeDirection = (editorCutGuides[1].position - editorCutGuides[0].position).normalized;
            bladeController.SetBladePositionAndDirection(bladePosition, bladeDirection);
            editorCutGuides.ForEach(trans => Destroy(trans.gameObject));
            editorCutGuides.Clear();

            //Blade first forward motion
            levelData.blade_position = new float[3]
            {
                bladeController.transform.localPosition.x,
                bladeController.transform.localPosition.y,
                bladeController.transform.localPosition.z
            };
            levelData.blade_rotate_around = new float[3]
            {
                bladeController.transform.localRotation.eulerAngles.x,
                bladeController.transform.localRotation.eulerAngles.y,
                bladeController.transform.localRotation.eulerAngles.z
            };
            SyncJsonAndGridLayout(true);
            // The pose captured after SetBladePositionBackward is written to levelData without a
            // sync, so the JSON field keeps the first pose until the next sync.
            bladeController.SetBladePositionBackward();
            //Blade back down from the mesh when t esitor is up
            levelData.blade_position = new float[3]
            {
                bladeController.transform.localPosition.x,
                bladeController.transform.localPosition.y,
                bladeController.transform.localPosition.z
            };
            levelData.blade_rotate_around = new float[3]
            {
                bladeController.transform.localRotation.eulerAngles.x,
                bladeController.transform.localRotation.eulerAngles.y,
                bladeController.transform.localRotation.eulerAngles.z
            };

            yield return null;
        }

        /// <summary>
        /// Traces a rounded cut face. Candidate border points come from StoreToDictionary for each
        /// axis whose rounded extent is non-zero. Points within 0.25 of a later point are dropped,
        /// and the rest are chained by nearest neighbour into dots on the main piece. An odd number
        /// of chained points gives a half-ellipse outline; an even number gives a full ellipse
        /// sized to the cut's bounds.
        /// </summary>
        private void PrecutSphereAutomatic()
        {
            var borderVertices = new List<Vector3>();

            var borderDictionary = new Dictionary<string, List<Vector3>>();

            // Temporary mesh used only to get the bounds of the cut vertices; it is destroyed at
            // the end.
            var botMesh = new Mesh();
            var vertices = MeshCut._new_vertices.ToArray();

            botMesh.vertices = vertices;
            botMesh.RecalculateBounds();

            foreach (var vert in MeshCut._new_vertices)
            {
                //bottom
                if ((double)Math.Round(botMesh.bounds.size.x, 2) != 0)
                {
                    StoreToDictionary(borderDictionary, "minX", (float)Math.Round(botMesh.bounds.min.x, 2), vert, (float)Math.Round(vert.x, 2));
                    StoreToDictionary(borderDictionary, "maxX", (float)Math.Round(botMesh.bounds.max.x, 2), vert, (float)Math.Round(vert.x, 2));
                }

                if ((double)Math.Round(botMesh.bounds.size.y, 2) != 0)
                {
                    StoreToDictionary(borderDictionary, "minY", (float)Math.Round(botMesh.bounds.min.y, 2), vert, (float)Math.Round(vert.y, 2));
                    StoreToDictionary(borderDictionary, "maxY", (float)Math.Round(botMesh.bounds.max.y, 2), vert, (float)Math.Round(vert.y, 2));
                }

                if ((double)Math.Round(botMesh.bounds.size.z, 2) != 0)
                {
                    StoreToDictionary(borderDictionary, "minZ", (float)Math.Round(botMesh.bounds.min.z, 2), vert, (float)Math.Round(vert.z, 2));
                    StoreToDictionary(borderDictionary, "maxZ", (float)Math.Round(botMesh.bounds.max.z, 2), vert, (float)Math.Round(vert.z, 2));
                }
            }

            // Flattens the per-key survivors, at most two per key, into one candidate list.
            foreach (var verts in borderDictionary.Values)
            {
                foreach (var vert in verts)
                {
                    borderVertices.Add(vert);
                }
            }

            #region This part is to remove duplicate vertices,these vertices are the derivatives of line renderers weird bug

            List<Vector3> duplicateVertices = new List<Vector3>();

            // For each point, only the first later point within 0.25 is checked, and the earlier
            // of the two is marked. Of a close pair, the later one therefore survives.
            for (int i = 0; i < borderVertices.Count; i++)
            {
                for (int j = i + 1; j < borderVertices.Count; j++)
                {
                    if (i == j) continue;

                    float dist = Vector3.Distance(borderVertices[i], borderVertices[j]);

                    if (dist <= 0.25f)
                    {
                        duplicateVertices.Add(borderVertices[i]);
                        break;
                    }
                }
            }

            foreach (var dup in duplicateVertices)
            {
                if (borderVertices.Contains(dup))
                {
                    borderVertices.Remove(dup);
                }
            }

            #endregion

            // Removes exact repeats, since a vertex can be stored under more than one key.
            borderVertices = borderVertices.Distinct().ToList();

            // Needs at least one candidate; an empty list makes this index throw. Chaining starts
            // from the first candidate.
            List<Vector3> finalSortedVertices = new List<Vector3> { borderVertices[0] };

            // Greedy nearest-neighbour ordering. Each step appends the closest point not yet used,
            // and it stops when every point is placed or none remain.
            do
            {
                var current = finalSortedVertices[finalSortedVertices.Count - 1];
                float minDist = -1;
                Vector3 minVert = Vector3.zero;

                foreach (var vert in borderVertices.Except(finalSortedVertices))
                {
                    float dist = Vector3.Distance(current, vert);
                    if (minDist == -1 || minDist > dist)
                    {
                        minDist = dist;
                        minVert = vert;
                    }
                }

                if (minDist != -1)
                {
                    finalSortedVertices.Add(minVert);
                }
                else
                {
                    break;
                }

            } while (finalSortedVertices.Count != borderVertices.Count);

            var piece1Transform = slicedPieces[0].transform;
            var piece2Transform = slicedPieces[1].transform;
            // The main piece is slicedPieces[1] when is_left_main_part is true, otherwise
            // slicedPieces[0]. The dots are attached to it.
            var mainPlayerRide = levelData.is_left_main_part ? piece2Transform : piece1Transform;

            lineDotList.Clear();

            // it indexes dot_visibility alongside the dots. A non-empty visibility array must be
            // at least as long as the point list.
            int it = 0;
            foreach (var vert in finalSortedVertices)
            {

                var dot = GameObject.Instantiate(parameters.PrefabDot);
                // The cut vertex is offset by the main piece's world position before parenting,
                // and SetParent keeps that world position.
                dot.transform.localPosition = vert;
                dot.transform.localPosition = mainPlayerRide.transform.position + dot.transform.localPosition;
                dot.transform.SetParent(mainPlayerRide.transform);
                lineDotList.Add(dot);
                if (levelData.dot_visibility.Length > 0)
                {
                    dot.gameObject.SetActive(levelData.dot_visibility[it] == 1);
                }
                it++;
            }
            editorDotParent = mainPlayerRide.transform;

            //Draw Overlay Outline Bottom
            if (finalSortedVertices.Count % 2 == 1)
            {
                var lineRenderer = GameObject.Instantiate(parameters.PrefabLineRenderer);
                lineRenderer.transform.localPosition = new Vector3(piece1Transform.transform.position.x, piece1Transform.transform.position.y, piece1Transform.transform.position.z);
                lineRenderer.gameObject.SetActive(true);
                lineRenderer.transform.SetParent(piece1Transform);
                lineRenderer.transform.localScale = parameters.HalfCircleLineScale;
                lineRenderer.loop = true;
                lineRenderer.enabled = false;
                lineRendererList.Add(lineRenderer);

                var lineRendererBot = GameObject.Instantiate(parameters.PrefabLineRenderer);
                lineRendererBot.transform.localPosition = new Vector3(piece2Transform.transform.position.x, piece2Transform.transform.position.y, piece2Transform.transform.position.z);
                lineRendererBot.gameObject.SetActive(true);
                lineRendererBot.transform.SetParent(piece2Transform);
                lineRendererBot.transform.localScale = parameters.HalfCircleLineScale;
                lineRendererBot.loop = true;
                lineRendererBot.enabled = false;
                lineRendererList.Add(lineRendererBot);

                float x = 0;
                float y = 0;
                float z = 0;
                float angle = 0;
                var meshExtents = botMesh.bounds.extents;
                var meshCenter = botMesh.bounds.center;
                float angleSpeed = 100;
                // 101 points: the 100 loop samples plus the closing point set after the loop.
                lineRenderer.positionCount = (int)angleSpeed + 1;
                lineRendererBot.positionCount = (int)angleSpeed + 1;
                Debug.Log(" Radius: " + meshExtents);

                for (int i = 0; i < angleSpeed; i++)
                {
                    if (meshExtents.z >= meshExtents.x && meshExtents.z >= meshExtents.y)
                    {
                        x = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.x * 2;
                        y = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.y * 2;
                        z = Mathf.Cos(Mathf.Deg2Rad * angle) * meshExtents.z;
                    }
                    else if (meshExtents.x >= meshExtents.z && meshExtents.x >= meshExtents.y)
                    {
                        z = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.z * 2;
                        y = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.y * 2;
                        x = Mathf.Cos(Mathf.Deg2Rad * angle) * meshExtents.x;
                    }
                    else if (meshExtents.y >= meshExtents.x && meshExtents.y >= meshExtents.z)
                    {
                        z = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.z * 2;
                        x = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.x * 2;
                        y = Mathf.Cos(Mathf.Deg2Rad * angle) * meshExtents.y;
                    }

                    lineRenderer.SetPosition(i, new Vector3(x, y - meshExtents.y, z));
                    lineRendererBot.SetPosition(i, new Vector3(x, y - meshExtents.y, z));
                    angle += 180f / angleSpeed;
                }

                // The last point reuses the z from the final loop step and sits at x = 0, y =
                // -extent.y.
                lineRenderer.SetPosition((int)angleSpeed, new Vector3(0, -meshExtents.y, z));
                // Both renderers use a fixed local offset on their piece, so the half outline does
                // not depend on the cut's bounds centre.
                lineRenderer.transform.localPosition = new Vector3(0, parameters.HalfCircleLifeYOffset, 0);
                lineRendererBot.SetPosition((int)angleSpeed, new Vector3(0, -meshExtents.y, z));
                lineRendererBot.transform.localPosition = new Vector3(0, parameters.HalfCircleLifeYOffset, 0);
            }
            else
            {
                // Full-ellipse outline: 100 points at 3.6 degree steps, closed by loop. The
                // largest extent takes the cosine term and the other axes take sine times their
                // extent. With extents (1, 1, 0.2), x wins the tie check, and 90 degrees gives (0,
                // 1, 0.2).
                var lineRenderer = GameObject.Instantiate(parameters.PrefabLineRenderer);
                lineRenderer.transform.localPosition = new Vector3(piece1Transform.transform.position.x, piece1Transform.transform.position.y, piece1Transform.transform.position.z);
                lineRenderer.gameObject.SetActive(true);
                lineRenderer.transform.SetParent(piece1Transform);
                lineRenderer.transform.localScale = parameters.WholeCircleLineScale;
                lineRenderer.loop = true;
                lineRenderer.enabled = false;
                lineRendererList.Add(lineRenderer);

                var lineRendererBot = GameObject.Instantiate(parameters.PrefabLineRenderer);
                lineRendererBot.transform.localPosition = new Vector3(piece2Transform.transform.position.x, piece2Transform.transform.position.y, piece2Transform.transform.position.z);
                lineRendererBot.gameObject.SetActive(true);
                lineRendererBot.transform.SetParent(piece2Transform);
                lineRendererBot.transform.localScale = parameters.WholeCircleLineScale;
                lineRendererBot.loop = true;
                lineRendererBot.enabled = false;
                lineRendererList.Add(lineRendererBot);

                float x = 0;
                float y = 0;
                float z = 0;
                float angle = 0;
                var meshExtents = botMesh.bounds.extents;
                var meshCenter = botMesh.bounds.center;

                float angleSpeed = 100f;

                Debug.Log(" Radius: " + meshExtents);
                lineRenderer.positionCount = (int)angleSpeed;
                lineRendererBot.positionCount = (int)angleSpeed;

                for (int i = 0; i < angleSpeed; i++)
                {
                    if (meshExtents.z >= meshExtents.x && meshExtents.z >= meshExtents.y)
                    {
                        x = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.x;
                        y = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.y;
                        z = Mathf.Cos(Mathf.Deg2Rad * angle) * meshExtents.z;
                    }
                    else if (meshExtents.x >= meshExtents.z && meshExtents.x >= meshExtents.y)
                    {
                        z = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.z;
                        y = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.y;
                        x = Mathf.Cos(Mathf.Deg2Rad * angle) * meshExtents.x;
                    }
                    else if (meshExtents.y >= meshExtents.x && meshExtents.y >= meshExtents.z)
                    {
                        z = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.z;
                        x = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.x;
                        y = Mathf.Cos(Mathf.Deg2Rad * angle) * meshExtents.y;
                    }

                    lineRenderer.SetPosition(i, new Vector3(x, y, z));
                    lineRendererBot.SetPosition(i, new Vector3(x, y, z));
                    angle += 360f / angleSpeed;
                }
                // The ellipse is centred on the cut's bounds height plus a configured offset,
                // local to each piece.
                lineRenderer.transform.localPosition = new Vector3(0, meshCenter.y + parameters.WholeCircleLineYOffset, 0);
                lineRendererBot.transform.localPosition = new Vector3(0, meshCenter.y + parameters.WholeCircleLineYOffset, 0);
            }

            GameObject.Destroy(botMesh);
        }

        /// <summary>
        /// Same candidate, duplicate-removal, chaining and dot steps as PrecutSphereAutomatic. It
        /// always draws the full ellipse, whatever the point count.
        /// </summary>
        private void PrecutSphereType()
        {
            var borderVertices = new List<Vector3>();

            var borderDictionary = new Dictionary<string, List<Vector3>>();

            var botMesh = new Mesh();
            var vertices = MeshCut._new_vertices.ToArray();

            botMesh.vertices = vertices;
            botMesh.RecalculateBounds();

            foreach (var vert in MeshCut._new_vertices)
            {
                //bottom
                if ((double)Math.Round(botMesh.bounds.size.x, 2) != 0)
                {
                    StoreToDictionary(borderDictionary, "minX", (float)Math.Round(botMesh.bounds.min.x, 2), vert, (float)Math.Round(vert.x, 2));
                    StoreToDictionary(borderDictionary, "maxX", (float)Math.Round(botMesh.bounds.max.x, 2), vert, (float)Math.Round(vert.x, 2));
                }

                if ((double)Math.Round(botMesh.bounds.size.y, 2) != 0)
                {
                    StoreToDictionary(borderDictionary, "minY", (float)Math.Round(botMesh.bounds.min.y, 2), vert, (float)Math.Round(vert.y, 2));
                    StoreToDictionary(borderDictionary, "maxY", (float)Math.Round(botMesh.bounds.max.y, 2), vert, (float)Math.Round(vert.y, 2));
                }

                if ((double)Math.Round(botMesh.bounds.size.z, 2) != 0)
                {
                    StoreToDictionary(borderDictionary, "minZ", (float)Math.Round(botMesh.bounds.min.z, 2), vert, (float)Math.Round(vert.z, 2));
                    StoreToDictionary(borderDictionary, "maxZ", (float)Math.Round(botMesh.bounds.max.z, 2), vert, (float)Math.Round(vert.z, 2));
                }
            }

            foreach (var verts in borderDictionary.Values)
            {
                foreach (var vert in verts)
                {
                    borderVertices.Add(vert);
                }
            }

            #region This part is to remove duplicate vertices,these vertices are the derivatives of line renderers weird bug

            List<Vector3> duplicateVertices = new List<Vector3>();

            for (int i = 0; i < borderVertices.Count; i++)
            {
                for (int j = i + 1; j < borderVertices.Count; j++)
                {
                    if (i == j) continue;

                    float dist = Vector3.Distance(borderVertices[i], borderVertices[j]);

                    if (dist <= 0.25f)
                    {
                        duplicateVertices.Add(borderVertices[i]);
                        break;
                    }
                }
            }

            foreach (var dup in duplicateVertices)
            {
                if (borderVertices.Contains(dup))
                {
                    borderVertices.Remove(dup);
                }
            }

            #endregion

            borderVertices = borderVertices.Distinct().ToList();

            List<Vector3> finalSortedVertices = new List<Vector3> { borderVertices[0] };

            do
            {
                var current = finalSortedVertices[finalSortedVertices.Count - 1];
                float minDist = -1;
                Vector3 minVert = Vector3.zero;

                foreach (var vert in borderVertices.Except(finalSortedVertices))
                {
                    float dist = Vector3.Distance(current, vert);
                    if (minDist == -1 || minDist > dist)
                    {
                        minDist = dist;
                        minVert = vert;
                    }
                }

                if (minDist != -1)
                {
                    finalSortedVertices.Add(minVert);
                }
                else
                {
                    break;
                }

            } while (finalSortedVertices.Count != borderVertices.Count);

            var piece1Transform = slicedPieces[0].transform;
            var piece2Transform = slicedPieces[1].transform;
            var mainPlayerRide = levelData.is_left_main_part ? piece2Transform : piece1Transform;

            lineDotList.Clear();

            int it = 0;
            foreach (var vert in finalSortedVertices)
            {

                var dot = GameObject.Instantiate(parameters.PrefabDot);
                dot.transform.localPosition = vert;
                dot.transform.localPosition = mainPlayerRide.transform.position + dot.transform.localPosition;
                dot.transform.SetParent(mainPlayerRide.transform);
                lineDotList.Add(dot);
                if (levelData.dot_visibility.Length > 0)
                {
                    dot.gameObject.SetActive(levelData.dot_visibility[it] == 1);
                }
                it++;
            }
            editorDotParent = mainPlayerRide.transform;

            var lineRenderer = GameObject.Instantiate(parameters.PrefabLineRenderer);
            lineRenderer.transform.localPosition = new Vector3(piece1Transform.transform.position.x, piece1Transform.transform.position.y, piece1Transform.transform.position.z);
            lineRenderer.gameObject.SetActive(true);
            lineRenderer.transform.SetParent(piece1Transform);
            lineRenderer.transform.localScale = parameters.WholeCircleLineScale;
            lineRenderer.loop = true;
            lineRenderer.enabled = false;
            lineRendererList.Add(lineRenderer);

            var lineRendererBot = GameObject.Instantiate(parameters.PrefabLineRenderer);
            lineRendererBot.transform.localPosition = new Vector3(piece2Transform.transform.position.x, piece2Transform.transform.position.y, piece2Transform.transform.position.z);
            lineRendererBot.gameObject.SetActive(true);
            lineRendererBot.transform.SetParent(piece2Transform);
            lineRendererBot.transform.localScale = parameters.WholeCircleLineScale;
            lineRendererBot.loop = true;
            lineRendererBot.enabled = false;
            lineRendererList.Add(lineRendererBot);

            float x = 0;
            float y = 0;
            float z = 0;
            float angle = 0;
            var meshExtents = botMesh.bounds.extents;
            var meshCenter = botMesh.bounds.center;

            float angleSpeed = 100;

            Debug.Log(" Radius: " + meshExtents);
            lineRenderer.positionCount = (int)angleSpeed;
            lineRendererBot.positionCount = (int)angleSpeed;

            for (int i = 0; i < angleSpeed; i++)
            {
                if (meshExtents.z >= meshExtents.x && meshExtents.z >= meshExtents.y)
                {
                    x = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.x;
                    y = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.y;
                    z = Mathf.Cos(Mathf.Deg2Rad * angle) * meshExtents.z;
                }
                else if (meshExtents.x >= meshExtents.z && meshExtents.x >= meshExtents.y)
                {
                    z = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.z;
                    y = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.y;
                    x = Mathf.Cos(Mathf.Deg2Rad * angle) * meshExtents.x;
                }
                else if (meshExtents.y >= meshExtents.x && meshExtents.y >= meshExtents.z)
                {
                    z = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.z;
                    x = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.x;
                    y = Mathf.Cos(Mathf.Deg2Rad * angle) * meshExtents.y;
                }

                lineRenderer.SetPosition(i, new Vector3(x, y, z));
                lineRendererBot.SetPosition(i, new Vector3(x, y, z));
                angle += 360f / angleSpeed;
            }

            lineRenderer.transform.localPosition = new Vector3(0, meshCenter.y + parameters.WholeCircleLineYOffset, 0);
            lineRendererBot.transform.localPosition = new Vector3(0, meshCenter.y + parameters.WholeCircleLineYOffset, 0);

            GameObject.Destroy(botMesh);
        }

        /// <summary>
        /// Same candidate, duplicate-removal, chaining and dot steps as PrecutSphereAutomatic. It
        /// always draws the half-ellipse outline.
        /// </summary>
        private void PrecutHalfCircleType()
        {
            var borderVertices = new List<Vector3>();

            var borderDictionary = new Dictionary<string, List<Vector3>>();

            var botMesh = new Mesh();

            var vertices = MeshCut._new_vertices.ToArray();

            botMesh.vertices = vertices;
            botMesh.RecalculateBounds();

            foreach (var vert in MeshCut._new_vertices)
            {
                //bottom
                if ((double)Math.Round(botMesh.bounds.size.x, 2) != 0)
                {
                    StoreToDictionary(borderDictionary, "minX", (float)Math.Round(botMesh.bounds.min.x, 2), vert, (float)Math.Round(vert.x, 2));
                    StoreToDictionary(borderDictionary, "maxX", (float)Math.Round(botMesh.bounds.max.x, 2), vert, (float)Math.Round(vert.x, 2));
                }

                if ((double)Math.Round(botMesh.bounds.size.y, 2) != 0)
                {
                    StoreToDictionary(borderDictionary, "minY", (float)Math.Round(botMesh.bounds.min.y, 2), vert, (float)Math.Round(vert.y, 2));
                    StoreToDictionary(borderDictionary, "maxY", (float)Math.Round(botMesh.bounds.max.y, 2), vert, (float)Math.Round(vert.y, 2));
                }

                if ((double)Math.Round(botMesh.bounds.size.z, 2) != 0)
                {
                    StoreToDictionary(borderDictionary, "minZ", (float)Math.Round(botMesh.bounds.min.z, 2), vert, (float)Math.Round(vert.z, 2));
                    StoreToDictionary(borderDictionary, "maxZ", (float)Math.Round(botMesh.bounds.max.z, 2), vert, (float)Math.Round(vert.z, 2));
                }
            }

            foreach (var verts in borderDictionary.Values)
            {
                foreach (var vert in verts)
                {
                    borderVertices.Add(vert);
                }
            }

            #region This part is to remove duplicate vertices,these vertices are the derivatives of line renderers weird bug

            List<Vector3> duplicateVertices = new List<Vector3>();

            for (int i = 0; i < borderVertices.Count; i++)
            {
                for (int j = i + 1; j < borderVertices.Count; j++)
                {
                    if (i == j) continue;

                    float dist = Vector3.Distance(borderVertices[i], borderVertices[j]);

                    if (dist <= 0.25f)
                    {
                        duplicateVertices.Add(borderVertices[i]);
                        break;
                    }
                }
            }

            foreach (var dup in duplicateVertices)
            {
                if (borderVertices.Contains(dup))
                {
                    borderVertices.Remove(dup);
                }
            }

            #endregion

            borderVertices = borderVertices.Distinct().ToList();

            List<Vector3> finalSortedVertices = new List<Vector3> { borderVertices[0] };

            do
            {
                var current = finalSortedVertices[finalSortedVertices.Count - 1];
                float minDist = -1;
                Vector3 minVert = Vector3.zero;

                foreach (var vert in borderVertices.Except(finalSortedVertices))
                {
                    float dist = Vector3.Distance(current, vert);
                    if (minDist == -1 || minDist > dist)
                    {
                        minDist = dist;
                        minVert = vert;
                    }
                }

                if (minDist != -1)
                {
                    finalSortedVertices.Add(minVert);

                }
                else
                {
                    break;
                }

            } while (finalSortedVertices.Count != borderVertices.Count);

            var piece1Transform = slicedPieces[0].transform;
            var piece2Transform = slicedPieces[1].transform;
            var mainPlayerRide = levelData.is_left_main_part ? piece2Transform : piece1Transform;

            lineDotList.Clear();

            int it = 0;
            foreach (var vert in finalSortedVertices)
            {
                var dot = GameObject.Instantiate(parameters.PrefabDot);
                dot.transform.localPosition = vert;
                dot.transform.localPosition = mainPlayerRide.transform.position + dot.transform.localPosition;
                dot.transform.SetParent(mainPlayerRide.transform);
                lineDotList.Add(dot);
                if (levelData.dot_visibility.Length > 0)
                {
                    dot.gameObject.SetActive(levelData.dot_visibility[it] == 1);
                }
                it++;
            }
            editorDotParent = mainPlayerRide.transform;

            //Draw Overlay Outline Bottom
            {

                var lineRenderer = GameObject.Instantiate(parameters.PrefabLineRenderer);
                lineRenderer.transform.localPosition = new Vector3(piece1Transform.transform.position.x, piece1Transform.transform.position.y, piece1Transform.transform.position.z);
                lineRenderer.gameObject.SetActive(true);
                lineRenderer.transform.SetParent(piece1Transform);
                lineRenderer.transform.localScale = parameters.HalfCircleLineScale;
                lineRenderer.loop = true;
                lineRenderer.enabled = false;
                lineRendererList.Add(lineRenderer);

                var lineRendererBot = GameObject.Instantiate(parameters.PrefabLineRenderer);
                lineRendererBot.transform.localPosition = new Vector3(piece2Transform.transform.position.x, piece2Transform.transform.position.y, piece2Transform.transform.position.z);
                lineRendererBot.gameObject.SetActive(true);
                lineRendererBot.transform.SetParent(piece2Transform);
                lineRendererBot.transform.localScale = parameters.HalfCircleLineScale;
                lineRendererBot.loop = true;
                lineRendererBot.enabled = false;
                lineRendererList.Add(lineRendererBot);

                float x = 0;
                float y = 0;
                float z = 0;
                float angle = 0;
                var meshExtents = botMesh.bounds.extents;
                var meshCenter = botMesh.bounds.center;

                float angleSpeed = 100;
                lineRenderer.positionCount = (int)angleSpeed + 1;
                lineRendererBot.positionCount = (int)angleSpeed + 1;
                Debug.Log(" Radius: " + meshExtents);

                for (int i = 0; i < angleSpeed; i++)
                {
                    if (meshExtents.z >= meshExtents.x && meshExtents.z >= meshExtents.y)
                    {
                        x = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.x * 2;
                        y = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.y * 2;
                        z = Mathf.Cos(Mathf.Deg2Rad * angle) * meshExtents.z;
                    }
                    else if (meshExtents.x >= meshExtents.z && meshExtents.x >= meshExtents.y)
                    {
                        z = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.z * 2;
                        y = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.y * 2;
                        x = Mathf.Cos(Mathf.Deg2Rad * angle) * meshExtents.x;
                    }
                    else if (meshExtents.y >= meshExtents.x && meshExtents.y >= meshExtents.z)
                    {
                        z = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.z * 2;
                        x = Mathf.Sin(Mathf.Deg2Rad * angle) * meshExtents.x * 2;
                        y = Mathf.Cos(Mathf.Deg2Rad * angle) * meshExtents.y;
                    }

                    lineRenderer.SetPosition(i, new Vector3(x, y - meshExtents.y, z));
                    lineRendererBot.SetPosition(i, new Vector3(x, y - meshExtents.y, z));
                    angle += 180f / angleSpeed;
                }

                lineRenderer.SetPosition((int)angleSpeed, new Vector3(0, -meshExtents.y, z));
                lineRenderer.transform.localPosition = new Vector3(0, parameters.HalfCircleLifeYOffset, 0);
                lineRendererBot.SetPosition((int)angleSpeed, new Vector3(0, -meshExtents.y, z));
                lineRendererBot.transform.localPosition = new Vector3(0, parameters.HalfCircleLifeYOffset, 0);
            }

            GameObject.Destroy(botMesh);
        }

        /// <summary>
        /// Runs every cut vertex through ComputeConvexHull with no border filtering. The hull
        /// points become both the dots and the outline of each piece.
        /// </summary>
        private void PrecutPolygonConvexHullType2()
        {

            var borderVertices = new List<Vector3>();

            var borderDictionary = new Dictionary<string, List<Vector3>>();

            var botMesh = new Mesh();

            var vertices = MeshCut._new_vertices.ToArray();

            botMesh.vertices = vertices;
            botMesh.RecalculateBounds();

            var vertices2 = MeshCut._new_vertices.ToArray();

            borderVertices.AddRange(vertices2);

            List<Vector3> finalHullVertices = new List<Vector3>();

            List<Vector3> listHullLineMesh = new List<Vector3>();

            // Picks the projection plane from the first two vertices. If their rounded x values
            // match, the hull is taken in the x plane; otherwise y, then z is tried, and x is the
            // fallback. For example, (0.3, 1, 2) and (0.3, 0.5, 1) choose Vector3.right. At least
            // two vertices are needed.
            if ((double)Math.Round(borderVertices[0].x, 2) == (double)Math.Round(borderVertices[1].x, 2))
            {

                finalHullVertices = ComputeConvexHull(Vector3.right, borderVertices);
            }
            else if ((double)Math.Round(borderVertices[0].y, 2) == (double)Math.Round(borderVertices[1].y, 2))
            {

                finalHullVertices = ComputeConvexHull(Vector3.up, borderVertices);
            }
            else if ((double)Math.Round(borderVertices[0].z, 2) == (double)Math.Round(borderVertices[1].z, 2))
            {

                finalHullVertices = ComputeConvexHull(Vector3.forward, borderVertices);
            }
            else
            {

                finalHullVertices = ComputeConvexHull(Vector3.right, borderVertices);
            }

            // Hull edges share endpoints, so each point appears twice in the edge list. Distinct
            // keeps the first occurrence, leaving points in edge order.
            finalHullVertices = finalHullVertices.Distinct().ToList();

            listHullLineMesh = finalHullVertices;

            var piece1Transform = slicedPieces[0].transform;
            var piece2Transform = slicedPieces[1].transform;
            var mainPlayerRide = levelData.is_left_main_part ? piece2Transform : piece1Transform;

            lineDotList.Clear();

            int it = 0;
            foreach (var vert in finalHullVertices)
            {

                var dot = GameObject.Instantiate(parameters.PrefabDot);
                dot.transform.localPosition = vert;
                dot.transform.localPosition = mainPlayerRide.transform.position + dot.transform.localPosition;
                dot.transform.SetParent(mainPlayerRide.transform);
                lineDotList.Add(dot);
                if (levelData.dot_visibility.Length > 0)
                {
                    dot.gameObject.SetActive(levelData.dot_visibility[it] == 1);
                }
                it++;
            }
            editorDotParent = mainPlayerRide.transform;

            //Draw Overlay Outline Bottom
            {

                var lineRenderer = GameObject.Instantiate(parameters.PrefabLineRenderer);
                lineRenderer.transform.localPosition = new Vector3(piece1Transform.transform.position.x, piece1Transform.transform.position.y, piece1Transform.transform.position.z);
                lineRenderer.gameObject.SetActive(true);

                // Both renderers get the same points in piece-local space at unit scale, so each
                // outline sits on its own half.
                lineRenderer.positionCount = listHullLineMesh.Count;
                lineRenderer.SetPositions(listHullLineMesh.ToArray());
                lineRenderer.transform.SetParent(piece1Transform);
                lineRenderer.transform.localScale = Vector3.one;
                lineRenderer.loop = true;
                lineRenderer.enabled = false;
                lineRendererList.Add(lineRenderer);

                lineRenderer = GameObject.Instantiate(parameters.PrefabLineRenderer);
                lineRenderer.transform.localPosition = new Vector3(piece2Transform.transform.position.x, piece2Transform.transform.position.y, piece2Transform.transform.position.z);
                lineRenderer.gameObject.SetActive(true);

                lineRenderer.positionCount = listHullLineMesh.Count;
                lineRenderer.SetPositions(listHullLineMesh.ToArray());
                lineRenderer.transform.SetParent(piece2Transform);
                lineRenderer.transform.localScale = Vector3.one;
                lineRenderer.loop = true;
                lineRenderer.enabled = false;
                lineRendererList.Add(lineRenderer);

            }

            GameObject.Destroy(botMesh);
        }

        /// <summary>
        /// Filters border candidates from all six min and max keys, with no flat-axis check, and
        /// drops points within 0.075 of a later one. Dots go on the convex hull of the filtered
        /// points. The outline instead chains every raw cut vertex by nearest neighbour, so dots
        /// and line can differ.
        /// </summary>
        private void PrecutPolygonNearestNeighbor()
        {

            var borderVertices = new List<Vector3>();

            var borderDictionary = new Dictionary<string, List<Vector3>>();

            var botMesh = new Mesh();

            var vertices = MeshCut._new_vertices.ToArray();

            botMesh.vertices = vertices;
            botMesh.RecalculateBounds();

            var new_vertices = MeshCut._new_vertices.ToArray();

            foreach (var vert in new_vertices)
            {
                StoreToDictionary(borderDictionary, "minX", (float)Math.Round(botMesh.bounds.min.x, 2), vert, (float)Math.Round(vert.x, 2));
                StoreToDictionary(borderDictionary, "maxX", (float)Math.Round(botMesh.bounds.max.x, 2), vert, (float)Math.Round(vert.x, 2));

                StoreToDictionary(borderDictionary, "minY", (float)Math.Round(botMesh.bounds.min.y, 2), vert, (float)Math.Round(vert.y, 2));
                StoreToDictionary(borderDictionary, "maxY", (float)Math.Round(botMesh.bounds.max.y, 2), vert, (float)Math.Round(vert.y, 2));

                StoreToDictionary(borderDictionary, "minZ", (float)Math.Round(botMesh.bounds.min.z, 2), vert, (float)Math.Round(vert.z, 2));
                StoreToDictionary(borderDictionary, "maxZ", (float)Math.Round(botMesh.bounds.max.z, 2), vert, (float)Math.Round(vert.z, 2));
            }

            foreach (var verts in borderDictionary.Values)
            {
                foreach (var vert in verts)
                {
                    borderVertices.Add(vert);
                }
            }

            #region This part is to remove duplicate vertices,these vertices are the derivatives of line renderers weird bug

            List<Vector3> finalHullVertices = new List<Vector3>();

            List<Vector3> listHullLineMesh = new List<Vector3>();

            List<Vector3> duplicateVertices = GetCollinearAndDuplicateIndexes(borderVertices);


            foreach (var dup in duplicateVertices)
            {
                // Each Remove deletes only the first equal entry.
                borderVertices.Remove(dup);
            }

            #endregion

            if ((double)Math.Round(borderVertices[0].x, 2) == (double)Math.Round(borderVertices[1].x, 2))
            {

                finalHullVertices = ComputeConvexHull(Vector3.right, borderVertices);
            }
            else if ((double)Math.Round(borderVertices[0].y, 2) == (double)Math.Round(borderVertices[1].y, 2))
            {

                finalHullVertices = ComputeConvexHull(Vector3.up, borderVertices);
            }
            else if ((double)Math.Round(borderVertices[0].z, 2) == (double)Math.Round(borderVertices[1].z, 2))
            {

                finalHullVertices = ComputeConvexHull(Vector3.forward, borderVertices);
            }
            else
            {

                finalHullVertices = ComputeConvexHull(Vector3.right, borderVertices);
            }

            finalHullVertices = finalHullVertices.Distinct().ToList();

            listHullLineMesh = finalHullVertices;

            // The outline uses the unfiltered cut vertices rather than the hull; only the dots use
            // the hull.
            borderVertices = MeshCut._new_vertices.ToList();
            List<Vector3> finalSortedVertices = new List<Vector3> { borderVertices[0] };

            do
            {
                var current = finalSortedVertices[finalSortedVertices.Count - 1];
                float minDist = -1;
                Vector3 minVert = Vector3.zero;

                foreach (var vert in borderVertices.Except(finalSortedVertices))
                {
                    float dist = Vector3.Distance(current, vert);
                    if (minDist == -1 || minDist > dist)
                    {
                        minDist = dist;
                        minVert = vert;
                    }
                }

                if (minDist != -1)
                {
                    finalSortedVertices.Add(minVert);
                }
                else
                {
                    break;
                }

            } while (finalSortedVertices.Count != borderVertices.Count);

            listHullLineMesh = finalSortedVertices;

            var piece1Transform = slicedPieces[0].transform;
            var piece2Transform = slicedPieces[1].transform;
            var mainPlayerRide = levelData.is_left_main_part ? piece2Transform : piece1Transform;

            lineDotList.Clear();

            int it = 0;
            // Dots follow the hull points, not the chained outline points.
            foreach (var vert in finalHullVertices)
            {

                var dot = GameObject.Instantiate(parameters.PrefabDot);
                dot.transform.localPosition = vert;
                dot.transform.localPosition = mainPlayerRide.transform.position + dot.transform.localPosition;
                dot.transform.SetParent(mainPlayerRide.transform);
                lineDotList.Add(dot);
                if (levelData.dot_visibility.Length > 0)
                {
                    dot.gameObject.SetActive(levelData.dot_visibility[it] == 1);
                }
                it++;
            }
            editorDotParent = mainPlayerRide.transform;

            //Draw Overlay Outline Bottom
            {

                var lineRenderer = GameObject.Instantiate(parameters.PrefabLineRenderer);
                lineRenderer.transform.localPosition = new Vector3(piece1Transform.transform.position.x, piece1Transform.transform.position.y, piece1Transform.transform.position.z);
                lineRenderer.gameObject.SetActive(true);

                lineRenderer.positionCount = listHullLineMesh.Count;
                lineRenderer.SetPositions(listHullLineMesh.ToArray());
                lineRenderer.transform.SetParent(piece1Transform);
                lineRenderer.transform.localScale = Vector3.one;
                lineRenderer.loop = true;
                lineRenderer.enabled = false;
                lineRendererList.Add(lineRenderer);

                lineRenderer = GameObject.Instantiate(parameters.PrefabLineRenderer);
                lineRenderer.transform.localPosition = new Vector3(piece2Transform.transform.position.x, piece2Transform.transform.position.y, piece2Transform.transform.position.z);
                lineRenderer.gameObject.SetActive(true);

                lineRenderer.positionCount = listHullLineMesh.Count;
                lineRenderer.SetPositions(listHullLineMesh.ToArray());
                lineRenderer.transform.SetParent(piece2Transform);
                lineRenderer.transform.localScale = Vector3.one;
                lineRenderer.loop = true;
                lineRenderer.enabled = false;
                lineRendererList.Add(lineRenderer);

            }

            GameObject.Destroy(botMesh);
        }

        /// <summary>
        /// Filters border candidates from all six min and max keys and drops points within 0.075 of
        /// a later one. The hull of what remains is used for both dots and outline. It is the
        /// automatic choice when a cut has 110 or fewer vertices and the shape is not type 1.
        /// </summary>
        private void PrecutPolygonConvexHull()
        {
            var borderVertices = new List<Vector3>();

            var borderDictionary = new Dictionary<string, List<Vector3>>();

            var botMesh = new Mesh();

            var vertices = MeshCut._new_vertices.ToArray();

            botMesh.vertices = vertices;
            botMesh.RecalculateBounds();

            var new_vertices = MeshCut._new_vertices.ToArray();

            foreach (var vert in new_vertices)
            {
                StoreToDictionary(borderDictionary, "minX", (float)Math.Round(botMesh.bounds.min.x, 2), vert, (float)Math.Round(vert.x, 2));
                StoreToDictionary(borderDictionary, "maxX", (float)Math.Round(botMesh.bounds.max.x, 2), vert, (float)Math.Round(vert.x, 2));

                StoreToDictionary(borderDictionary, "minY", (float)Math.Round(botMesh.bounds.min.y, 2), vert, (float)Math.Round(vert.y, 2));
                StoreToDictionary(borderDictionary, "maxY", (float)Math.Round(botMesh.bounds.max.y, 2), vert, (float)Math.Round(vert.y, 2));

                StoreToDictionary(borderDictionary, "minZ", (float)Math.Round(botMesh.bounds.min.z, 2), vert, (float)Math.Round(vert.z, 2));
                StoreToDictionary(borderDictionary, "maxZ", (float)Math.Round(botMesh.bounds.max.z, 2), vert, (float)Math.Round(vert.z, 2));
            }

            foreach (var verts in borderDictionary.Values)
            {
                foreach (var vert in verts)
                {
                    borderVertices.Add(vert);
                }
            }

            List<Vector3> finalHullVertices = new List<Vector3>();

            List<Vector3> listHullLineMesh = new List<Vector3>();

            List<Vector3> duplicateVertices = GetCollinearAndDuplicateIndexes(borderVertices);

            foreach (var dup in duplicateVertices)
            {
                borderVertices.Remove(dup);
            }

            // Same projection-plane choice as in PrecutPolygonConvexHullType2, applied to the
            // filtered candidates.
            if ((double)Math.Round(borderVertices[0].x, 2) == (double)Math.Round(borderVertices[1].x, 2))
            {

                finalHullVertices = ComputeConvexHull(Vector3.right, borderVertices);
            }
            else if ((double)Math.Round(borderVertices[0].y, 2) == (double)Math.Round(borderVertices[1].y, 2))
            {

                finalHullVertices = ComputeConvexHull(Vector3.up, borderVertices);
            }
            else if ((double)Math.Round(borderVertices[0].z, 2) == (double)Math.Round(borderVertices[1].z, 2))
            {

                finalHullVertices = ComputeConvexHull(Vector3.forward, borderVertices);
            }
            else
            {

                finalHullVertices = ComputeConvexHull(Vector3.right, borderVertices);
            }

            finalHullVertices = finalHullVertices.Distinct().ToList();

            listHullLineMesh = finalHullVertices;

            var piece1Transform = slicedPieces[0].transform;
            var piece2Transform = slicedPieces[1].transform;
            var mainPlayerRide = levelData.is_left_main_part ? piece2Transform : piece1Transform;

            lineDotList.Clear();

            int it = 0;
            foreach (var vert in finalHullVertices)
            {

                var dot = GameObject.Instantiate(parameters.PrefabDot);
                dot.transform.localPosition = vert;
                dot.transform.localPosition = mainPlayerRide.transform.position + dot.transform.localPosition;
                dot.transform.SetParent(mainPlayerRide.transform);
                lineDotList.Add(dot);
                if (levelData.dot_visibility.Length > 0)
                {
                    dot.gameObject.SetActive(levelData.dot_visibility[it] == 1);
                }
                it++;
            }
            editorDotParent = mainPlayerRide.transform;

            //Draw Overlay Outline Bottom
            {

                var lineRenderer = GameObject.Instantiate(parameters.PrefabLineRenderer);
                lineRenderer.transform.localPosition = new Vector3(piece1Transform.transform.position.x, piece1Transform.transform.position.y, piece1Transform.transform.position.z);
                lineRenderer.gameObject.SetActive(true);

                lineRenderer.positionCount = listHullLineMesh.Count;
                lineRenderer.SetPositions(listHullLineMesh.ToArray());
                lineRenderer.transform.SetParent(piece1Transform);
                lineRenderer.transform.localScale = Vector3.one;
                lineRenderer.loop = true;
                lineRenderer.enabled = false;
                lineRendererList.Add(lineRenderer);

                lineRenderer = GameObject.Instantiate(parameters.PrefabLineRenderer);
                lineRenderer.transform.localPosition = new Vector3(piece2Transform.transform.position.x, piece2Transform.transform.position.y, piece2Transform.transform.position.z);
                lineRenderer.gameObject.SetActive(true);

                lineRenderer.positionCount = listHullLineMesh.Count;
                lineRenderer.SetPositions(listHullLineMesh.ToArray());
                lineRenderer.transform.SetParent(piece2Transform);
                lineRenderer.transform.localScale = Vector3.one;
                lineRenderer.loop = true;
                lineRenderer.enabled = false;
                lineRendererList.Add(lineRenderer);

            }

            GameObject.Destroy(botMesh);
        }

        /// <summary>
        /// Projects the points onto a plane by putting the axis named by normal into the third Node
        /// coordinate, and swaps the coordinates back on the result. For Vector3.right, (x, y, z)
        /// becomes Node(z, y, x). Each hull edge contributes both of its endpoints, so points
        /// repeat. Hull is reached through static members, and Reset precedes each setConvHull
        /// call. Any normal other than right, up or forward returns an empty list.
        /// </summary>
        private List<Vector3> ComputeConvexHull(Vector3 normal, List<Vector3> vertices)
        {
            List<Vector3> returnVector3 = new List<Vector3>();
            if (normal == Vector3.right)
            {
                vertices = vertices.Distinct().ToList();
                Hull.Reset();
                Hull.setConvHull(vertices.Select(v => new Node(v.z, v.y, v.x)).ToList());

                foreach (var l in Hull.hull_edges)
                {
                    returnVector3.Add(new Vector3((float)l.nodes[0].z, (float)l.nodes[0].y, (float)l.nodes[0].x));
                    returnVector3.Add(new Vector3((float)l.nodes[1].z, (float)l.nodes[1].y, (float)l.nodes[1].x));
                }
            }
            else if (normal == Vector3.up)
            {
                vertices = vertices.Distinct().ToList();
                Hull.Reset();
                Hull.setConvHull(vertices.Select(v => new Node(v.x, v.z, v.y)).ToList());

                foreach (var l in Hull.hull_edges)
                {
                    returnVector3.Add(new Vector3((float)l.nodes[0].x, (float)l.nodes[0].z, (float)l.nodes[0].y));
                    returnVector3.Add(new Vector3((float)l.nodes[1].x, (float)l.nodes[1].z, (float)l.nodes[1].y));
                }
            }
            else if (normal == Vector3.forward)
            {
                vertices = vertices.Distinct().ToList();
                Hull.Reset();
                Hull.setConvHull(vertices.Select(v => new Node(v.x, v.y, v.z)).ToList());

                foreach (var l in Hull.hull_edges)
                {
                    returnVector3.Add(new Vector3((float)l.nodes[0].x, (float)l.nodes[0].y, (float)l.nodes[0].z));
                    returnVector3.Add(new Vector3((float)l.nodes[1].x, (float)l.nodes[1].y, (float)l.nodes[1].z));
                }
            }

            return returnVector3;
        }

        /// <summary>
        /// Returns points, not indexes: each point that has a later point within 0.075. Each point
        /// is listed at most once, so removing the result keeps the last of each close group.
        /// </summary>
        private List<Vector3> GetCollinearAndDuplicateIndexes(List<Vector3> borderVertices)
        {
            List<Vector3> _hullPoints = new List<Vector3>();

            var _lineMargin = 0.025f * 3;

            for (int i = 0; i < borderVertices.Count; i++)
            {
                for (int j = i + 1; j < borderVertices.Count; j++)
                {

                    if (i == j) continue;
                    float dist = Vector3.Distance(borderVertices[i], borderVertices[j]);

                    if (dist <= _lineMargin)
                    {
                        _hullPoints.Add(borderVertices[i]);
                        break;
                    }
                }
            }
            return _hullPoints;
        }

        /// <summary>
        /// Shows the outlines, plays the opening of the halves, and only then submits the answer,
        /// so the result appears after the reveal.
        /// </summary>
        private IEnumerator AnimateSolvedSequence()
        {
            foreach (var line in lineRendererList)
            {
                line.enabled = true;
            }

            yield return StartCoroutine(AnimationSequence());
            yield return StartCoroutine(LoadNextQuestion());
        }

        /// <summary>
        /// Rotates point about pivot by Euler angles. For example, (1, 0, 0) about the origin with
        /// angles (0, 90, 0) gives (0, 0, -1).
        /// </summary>
        public UnityEngine.Vector3 RotatePointAroundPivot(UnityEngine.Vector3 point, UnityEngine.Vector3 pivot, UnityEngine.Vector3 angles)
        {
            UnityEngine.Vector3 dir = point - pivot;
            dir = UnityEngine.Quaternion.Euler(angles) * dir;
            point = dir + pivot;
            return point;
        }

        /// <summary>
        /// Opens the two halves to show the cut face. The surface gets a solid colour, and each
        /// half is rotated and moved over one second. The half at slicedPieces[0] is pushed 2.5
        /// along z when is_left_main_part is true; otherwise slicedPieces[1] is. In custom mode,
        /// each half's cut-face normal is turned toward the camera. Otherwise rotations derived
        /// from the blade angle are used and the camera plays its solved move.
        /// </summary>
        private IEnumerator AnimationSequence()
        {
            surfaceMaterial.color = new Color(0.88f, 0.831f, 0.404f);
            surfaceMaterial.shader = Shader.Find("Standard");

            var piece1 = slicedPieces[levelData.is_left_main_part ? 1 : 0];
            var piece2 = slicedPieces[levelData.is_left_main_part ? 0 : 1];

            Vector3 bladeRotation = bladeController.GetRotation();
            //for x to be minus, it must not exceed 180
            //for y, minus 180 and for z 180
            Vector3 bladeRot1 = -bladeRotation;
            Vector3 bladeRot2 = new Vector3();

            if (levelData.blade_custom_mode == true)
            {
                bladeRot2 = Vector3.zero;

                var notMainGO = levelData.is_left_main_part ? piece2 : piece1;

                MeshFilter mf1 = piece1.GetComponent<MeshFilter>();
                MeshFilter mf2 = piece2.GetComponent<MeshFilter>();
                Mesh mesh = mf1.mesh;

                // Submesh 1 is taken as the cut face, and its first normal stands for the whole
                // face, which is flat.
                Mesh mesh1 = mf1.mesh.GetSubmesh(1);
                Mesh mesh2 = mf2.mesh.GetSubmesh(1);

                Vector3 normal1 = levelData.is_left_main_part ? mesh2.normals[0] : mesh1.normals[0];
                Vector3 normal2 = levelData.is_left_main_part ? mesh1.normals[0] : mesh2.normals[0];

                //This calculation is used to get the up vectors of the normals of each sliced piece,
                //so that when rotating the face of the blade towards the camera, there is minimal rotation leaking forward or backward
                Vector3 upVector1 = FindUpVector3(normal1);
                Vector3 upVector2 = -FindUpVector3(normal2);

                Vector3 hand1 = Vector3.Cross(normal1, upVector1);
                Vector3 hand2 = Vector3.Cross(normal2, upVector2);

                //This step is to rotate the face of the blade toward the game cam direction
                //This is besically the main motion for all  blades in the presentation
                var main = Quaternion.FromToRotation(normal1, -game3DCamera.transform.forward) * piece1.transform.rotation;
                //This step is get the rot amount from the upvector and apply to the face normal rotation
                var hand = Quaternion.FromToRotation(hand1, game3DCamera.transform.right) * main;

                var mainNo = Quaternion.FromToRotation(normal2, -game3DCamera.transform.forward) * piece2.transform.rotation;
                var handNo = Quaternion.FromToRotation(hand2, game3DCamera.transform.right) * mainNo;

                StartCoroutine(RotateObject(slicedPieces[0], main.eulerAngles, levelData.is_left_main_part == true ? new Vector3(0f, 0f, -2.5f) : new Vector3(0f, 0f, 0f), 1f));
                StartCoroutine(RotateObject(slicedPieces[1], mainNo.eulerAngles, levelData.is_left_main_part == true ? new Vector3(0f, 0f, 0f) : new Vector3(0f, 0f, -2.5f), 1f));
            }
            else
            {
                // Mirrors the blade angle for the second half. For example, a blade at (10, 30,
                // 20) has positive z and gives (189.99, 149.99, -20); a blade at (10, 30, 0) gives
                // (10, 149.99, 0). The first half always uses the negated angle, (-10, -30, -20)
                // here.
                if (bladeRotation.z > 0f)
                {
                    bladeRot2 = new Vector3(179.99f + bladeRotation.x, 179.99f - bladeRotation.y, -bladeRotation.z);
                }
                else
                {
                    bladeRot2 = new Vector3(bladeRotation.x, 179.99f - bladeRotation.y, -bladeRotation.z);
                }

                cameraController.PlaySolvedAnimation(1.0f);

                StartCoroutine(RotateObject(slicedPieces[0], bladeRot1, levelData.is_left_main_part == true ? new Vector3(0f, 0f, -2.5f) : new Vector3(0f, 0f, 0f), 1f));
                StartCoroutine(RotateObject(slicedPieces[1], bladeRot2, levelData.is_left_main_part == true ? new Vector3(0f, 0f, 0f) : new Vector3(0f, 0f, -2.5f), 1f));
            }
            // Matches the one-second RotateObject duration, so callers resume only after the
            // halves have finished moving.
            yield return new WaitForSeconds(1f);
        }

        /// <summary>
        /// Projects world up onto the plane perpendicular to normal. For example, a normal of (0,
        /// 0.6, 0.8) gives (0, 0.8, -0.6), and (1, 0, 0) gives up. A zero normal returns up and a
        /// straight-up normal returns forward. A straight-down normal leaves a zero vector, and
        /// normalising zero yields zero.
        /// </summary>
        Vector3 FindUpVector3(Vector3 normal)
        {
            normal.Normalize();

            if (normal == Vector3.zero)
                return Vector3.up;

            else if (normal == Vector3.up)
                return Vector3.forward;

            var dot = -Vector3.Dot(normal, Vector3.up);
            var dir = (Vector3.up + normal * dot);
            return dir.normalized;
        }

        /// <summary>
        /// Moves the piece linearly toward its position rotated about its own bounds centre, plus
        /// pos with z scaled by 1.65. An offset of -2.5 therefore becomes -4.125. The local
        /// rotation is slerped from identity to bladeRot. Time advances by Time.deltaTime per step,
        /// and each step waits for a fixed update. The loop ends at the last step with i no greater
        /// than duration, without a final snap.
        /// </summary>
        IEnumerator RotateObject(GameObject slicedPiece, Vector3 bladeRot, Vector3 pos, float duration)
        {
            var pieceRenderer = slicedPiece.gameObject.GetComponent<Renderer>();
            var newPos = new Vector3(pos.x, pos.y, pos.z * 1.65f);
            var startPos = slicedPiece.transform.position;
            var endPos = RotatePointAroundPivot(startPos, pieceRenderer.bounds.center, bladeRot);
            for (float i = 0; i <= duration; i += Time.deltaTime)
            {
                slicedPiece.transform.position = startPos + (endPos - startPos + newPos) * i;
                slicedPiece.transform.localRotation = Quaternion.Slerp(Quaternion.identity, Quaternion.Euler(bladeRot.x, bladeRot.y, bladeRot.z), i);
                yield return new WaitForFixedUpdate();
            }

            yield return null;
        }

        /// <summary>
        /// Keeps at most two vertices per bound key: key name plus the rounded bound value, such as
        /// "minX-0.5". Only vertices whose rounded coordinate equals that rounded bound are
        /// considered. A third match replaces the set with the two points farthest from the three
        /// points' centroid. For three points on one edge at z = 0, 1 and 2, the middle one is
        /// dropped.
        /// </summary>
        private void StoreToDictionary(Dictionary<string, List<Vector3>> borderDictionary, string key, float boundsValue, Vector3 vert, float value)
        {
            var dictKey = key + value;

            //if it doesn't match then skip it
            if (boundsValue != value)
            {
                //if skip then the end result is that we don't remove vertices when we don't need to
                return;
            }

            if (borderDictionary.ContainsKey(dictKey))
            {
                //its missing a point, so add the second
                if (borderDictionary[dictKey].Count == 1)
                {
                    borderDictionary[dictKey].Add(vert);
                }
                else
                {
                    //we have 2 points and we're looking for a third shared point
                    var triangle = new Vector3[]
                    {
                        borderDictionary[dictKey][0],
                        borderDictionary[dictKey][1],
                        vert
                    };

                    float distanceToMidPoint = -1;
                    int idx = -1;

                    //find the point that is closest to the midpoint between the 3 points
                    var midPoint = (triangle[0] + triangle[1] + triangle[2]) / 3.0f;
                    for (int i = 0; i < triangle.Length; ++i)
                    {
                        var distance = Vector3.Distance(triangle[i], midPoint);
                        if (distanceToMidPoint == -1 || distanceToMidPoint > distance)
                        {
                            distanceToMidPoint = distance;
                            idx = i;
                        }
                    }

                    //rejig dict to exclude the closest point
                    borderDictionary[dictKey].Clear();
                    for (int i = 0; i < triangle.Length; ++i)
                    {
                        //ignore the one we want to remove
                        if (i == idx) continue;
                        borderDictionary[dictKey].Add(triangle[i]);
                    }
                }
            }
            else
            {
                borderDictionary.Add(dictKey, new List<Vector3> { vert });
            }
        }

        /// <summary>
        /// Shows or hides the answer panel and makes its input match: alpha 1 with raycasts and
        /// interaction on, or alpha 0 with both off.
        /// </summary>
        private void SetAnswerCanvasGroupsVisible(bool isVisible)
        {
            answerCanvasGroup.alpha = isVisible == true ? 1f : 0f;
            answerCanvasGroup.blocksRaycasts = isVisible;
            answerCanvasGroup.interactable = isVisible;
        }

        /// <summary>
        /// Only switches input on the game canvas; its visibility is unchanged.
        /// </summary>
        private void EnableInput(bool enabled)
        {
            gameCanvasGroup.blocksRaycasts = enabled;
            gameCanvasGroup.interactable = enabled;
        }

        #endregion

        #region Coroutine

        /// <summary>
        /// Runs after an answer is picked. The preview blade is stopped, and a dragged shape is
        /// turned back to zero rotation over 0.5 seconds, so the cut plays on the authored angle.
        /// "Cut" is then triggered; when it ends, OnBladeCutDone continues the sequence.
        /// </summary>
        IEnumerator EnumNextQuestionAnimation()
        {
            OnClickAnswer();

            animatorBladeCallback.GetAnimator().SetTrigger("Stop");
            if (Math.Round(rootObject.localRotation.y, 4) != 0)
            {
                iTween.RotateTo(rootObject.gameObject, iTween.Hash("rotation", Vector3.zero, "time", 0.5f));
                yield return new WaitForSeconds(0.5f);
            }
            animatorBladeCallback.GetAnimator().SetTrigger("Cut");

            yield return null;
        }

        /// <summary>
        /// Submits whether the picked slot matches the slot holding answer_choices[0], and waits on
        /// whatever SubmitAnswer returns.
        /// </summary>
        public IEnumerator LoadNextQuestion()
        {
            yield return SubmitAnswer(answerChoice == correctAnswerIndex, null);
        }

        #endregion
    }
}

/*
 * Runs a puzzle round in which cubes are placed in 3D from level data, three 5-column answer tile
 * grids are filled, and the player picks one grid. After the pick, the camera moves to the level's
 * viewpoint, and the pick is scored against answer_index. Level data arrives as a deserialized
 * JSON dictionary and is parsed into LevelData, which then drives the cubes, the tiles and which
 * 3D camera object is shown. When the in-game level editor is live, LoadQuestion instead builds
 * editor controls whose edits update levelData; each edit is serialized to a JSON text field,
 * which can be read back to rebuild the scene. Awake must run before loading, since it collects
 * the cubes and registers the animation-end callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DG.Tweening;
using MiniJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Games.InGameEditor;

namespace Games.SixSight
{
    public class SixSightController : IGameController
    {
        /// <summary>
        /// One level as read from the question dictionary or built back from the editor state;
        /// GetLevelData serializes it with JsonUtility to fill the editor's JSON field.
        /// </summary>
        public struct LevelData
        {
            public int sortingnum;
            public int id;
            public string name;
            public int level;
            public string subtitle;
            public bool is_hint;
            public bool is_touch_hint;
            /// <summary>
            /// Flat list of cube coordinates, three ints per cube in x, y, z order, so 9 values
            /// describe 3 cubes.
            /// </summary>
            public int[] cubes;
            /// <summary>
            /// Index of the correct answer grid, 0 to 2, compared with playerPickedAnswer when the
            /// answer is submitted.
            /// </summary>
            public int answer_index;
            /// <summary>
            /// Selects the entry of camera3DObjects to show, and after the pick it is shifted by
            /// one to choose the CameraPositions value.
            /// </summary>
            public int camera_index;
            /// <summary>
            /// Each answer grid holds 1 for a filled tile and 0 for an empty one, read in rows of
            /// 5.
            /// </summary>
            public int[] answer_grid1;
            public int[] answer_grid2;
            public int[] answer_grid3;

            public LevelData(int sortingnum, int id, string name, int level, string subtitle, bool is_hint, bool is_touch_hint, int[] cubes, int answer_index, int camera_index, int[] answer_grid1, int[] answer_grid2, int[] answer_grid3)
            {
                this.sortingnum    = sortingnum;
                this.id            = id;
                this.name          = name;
                // The level is held to 0..5 here, while GetLevelData clamps to 1..5 because the
                // level minus one indexes previewCubeTextures and cube colors.
                this.level         = Mathf.Clamp(level, 0, 5);
                this.subtitle      = subtitle;
                this.is_hint       = is_hint;
                this.is_touch_hint = is_touch_hint;
                this.cubes         = cubes;
                this.answer_index  = answer_index;
                this.camera_index  = camera_index;
                this.answer_grid1  = answer_grid1;
                this.answer_grid2  = answer_grid2;
                this.answer_grid3  = answer_grid3;
            }
        }

        /// <summary>
        /// Added to the raw mouse position in GetMousePosition before it is converted into canvas
        /// space.
        /// </summary>
        [SerializeField] private Vector2 inputPositionOffset;
        private LevelData levelData;
        /// <summary>
        /// Filled in Awake from the children of rootCubes, in child order; cube n takes the nth
        /// coordinate triple.
        /// </summary>
        private SixSightCube[] cubes;
        /// <summary>
        /// Index of the choice the player pressed; it stays -1 until OnAnswerClicked sets it.
        /// </summary>
        [SerializeField] private int playerPickedAnswer = -1;
        [SerializeField] private CanvasGroup uiCanvasGroup;
        [SerializeField] private Canvas gameCanvas;
        [SerializeField] private Camera gameCamera;
        [SerializeField] private RectTransform answerPicker;
        [SerializeField] private Sprite[] previewCubeTextures;
        [SerializeField] private Button[] buttonAnswerChoices;
        [SerializeField] private Transform[] transAnswerChoices;
        [SerializeField] private Image[] imageAnswerBackgrounds;
        [SerializeField] private Animator[] animatorAnswerChoices;
        [SerializeField] private Image[] answerTiles1;
        [SerializeField] private Image[] answerTiles2;
        [SerializeField] private Image[] answerTiles3;
        [SerializeField] private Sprite spriteAnswerStateNormal;
        [SerializeField] private Sprite spriteAnswerStateClicked;
        [SerializeField] private RectTransform[] answerRectTrans;

        [SerializeField] private Transform[] camera3DObjects;
        [SerializeField] private Transform root3DObjects;
        [SerializeField] private Transform root3DCubes;
        [SerializeField] private Transform rootCubes;

        [SerializeField] private SixSightCameraController cameraController;
        [SerializeField] private SixSightAnimatorCallback cameraShutterAnimation;
        [SerializeField] private SixSightAnimatorCallback cameraSmokeAnimation;

        [SerializeField] private InGameLevelEditor inGameLevelEditor;

        /// <summary>
        /// JsonのLevelValue、Cube、Answer1、Answer2、Answer3をGridLayoutGroupに変換する。
        /// </summary>
        public void SyncJsonAndGridLayout(bool rebuild)
        {
            // Writes the current scene state into the JSON field first, so a rebuild below reads
            // back exactly what was just serialized.
            inGameLevelEditor.SetInputFieldValue("JsonValue", JsonUtility.ToJson(GetLevelData()));
            if (rebuild)
                ConvertFromJsonToGridLayout(rebuild);
        }

        /// <summary>
        /// Puts every cube in its reset state and blanks all answer tiles; in editor mode, empty
        /// tiles stay faintly visible so they can still be clicked.
        /// </summary>
        public void Reset()
        {
            // Translucent black marks an empty tile in the editor, and GetIntArrayFromAnswerTiles
            // reads any color other than exact white as 0.
            Color tileColor = inGameLevelEditor == null || !inGameLevelEditor.IsLiveEditing() ? Color.clear : new Color(0, 0, 0, 0.1f);
            foreach (SixSightCube cube in cubes)
                cube.Reset();
            foreach (var tile in answerTiles1)
                tile.color = tileColor;
            foreach (var tile in answerTiles2)
                tile.color = tileColor;
            foreach (var tile in answerTiles3)
                tile.color = tileColor;
        }

        /// <summary>
        /// Builds a LevelData from what is currently on screen instead of from the stored arrays,
        /// so edits made through cubes and tiles end up in the JSON.
        /// </summary>
        public object GetLevelData()
        {
            List<int> cubePositions = new List<int>();
            // Only active cubes are written, so cubes hidden by SetCubesFromVector3Array or
            // SetCubesFromIntArray drop out of the level.
            foreach (SixSightCube cube in cubes)
                if (cube.gameObject.activeSelf)
                    cubePositions.AddRange(cube.ToIntArray());

            int[] gridArray1 = GetIntArrayFromAnswerTiles(answerTiles1);
            int[] gridArray2 = GetIntArrayFromAnswerTiles(answerTiles2);
            int[] gridArray3 = GetIntArrayFromAnswerTiles(answerTiles3);

            int camera  = levelData.camera_index;
            int correct = levelData.answer_index;
            // Clamped to 1..5 so that level minus one stays a valid index for the sprite and color
            // lookups on reload.
            int level   = Mathf.Clamp(levelData.level, 1, 5);

            string name = levelData.name;
            // An empty name is replaced by a default so the saved level always has one.
            if (name == string.Empty)
                name = "sixsight0001";
            
            // The clamped level is passed as both sortingnum and level, and id is 0; the result
            // also replaces the stored levelData.
            levelData = new LevelData(level, 0, name, level, string.Empty, false, false, cubePositions.ToArray(), correct, camera, gridArray1, gridArray2, gridArray3);

            return levelData;
        }

        public void ConvertFromJsonToGridLayout(bool rebuild)
        {
            // 手入力されたJSONフォーマットを展開する
            string json = inGameLevelEditor.GetInputFieldValue("JsonValue");
            // A reload starts only when the field holds text and rebuild is requested; otherwise
            // the call does nothing.
            if (json != string.Empty && rebuild)
                StartCoroutine(EnumLoadLevel(Json.Deserialize(json) as Dictionary<string, object>));
        }

        private void Awake()
        {
            // The shutter end drives scoring and the smoke end re-enables input, so both must be
            // registered before any level loads.
            cameraShutterAnimation.SetOnAnimationEnded(OnCameraShutterAnimationEnded);
            cameraSmokeAnimation.SetOnAnimationEnded(OnCameraSmokeAnimationEnded);

            // Single-touch input keeps the pointer handlers to one pointer at a time; OnDestroy
            // turns multi-touch back on.
            Input.multiTouchEnabled = false;
            // Must run before Reset or GetLevelData, since both loop over cubes.
            SetCubeComponents();
            FixRect();
        }

        private void OnDestroy()
        {
            Input.multiTouchEnabled = true;
        }

        private void SetCubeComponents()
        {
            // The array is sized to the child count, so a level can place at most that many cubes.
            cubes = new SixSightCube[rootCubes.transform.childCount];
            for (int i = 0; i < rootCubes.childCount; i++)
                cubes[i] = rootCubes.GetChild(i).GetComponent<SixSightCube>();
        }

        private void FixRect()
        {
            if (!IsIPhoneX())
                return;
            
            // Shifts the answer picker 209 units to the right when IsIPhoneX reports true and
            // leaves it unchanged otherwise.
            answerPicker.anchoredPosition = new Vector2(answerPicker.anchoredPosition.x + 209f, answerPicker.anchoredPosition.y);
        }

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // The base class handles the question first; then the controller either builds the
            // editor UI or loads the level straight away.
            base.LoadQuestion(question);

            // In-game Editorが存在する場合、Level Editorモードにして各ボタンにイベントを登録する
            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
            {
                // Level Edit Mode側の回答タイルを大量に配置しているのでレイキャストに時間がかかってしまう
                // OnDrag, OnReleaseのレイキャストによる回答タイルのONOFF繰り返しをOnPointerClickのみにして処理コストを減らしている
                EventTrigger trigger = gameObject.AddComponent<EventTrigger>();
                // Listens only to PointerClick on this object, which OnPointerClick then uses to
                // toggle answer tiles.
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerClick;
                entry.callback.AddListener(OnPointerClick);
                trigger.triggers.Add(entry);

                // Moves the answer picker to x = 600 in editor mode, keeping its y and z.
                answerPicker.anchoredPosition3D = new Vector3(600, answerPicker.anchoredPosition3D.y, answerPicker.anchoredPosition3D.z);

                // The question number text becomes the level name: for example, entering 0012
                // gives sixsight0012, and an empty entry gives sixsight0001.
                inGameLevelEditor.AddInputField("QuestionNo", "問題番号 (例：0001 〜 9999)", InputField.ContentType.Standard, InputField.LineType.SingleLine, new Vector2(250, 40), (_) =>
                {
                    if (_ == String.Empty)
                        _ = "0001";
                    levelData.name = "sixsight" + _;
                    SyncJsonAndGridLayout(false);
                });

                inGameLevelEditor.AddDropDown("LevelValue", new string[]
                {
                    "Level 1",
                    "Level 2",
                    "Level 3",
                    "Level 4",
                    "Level 5"
                }, (index) =>
                {
                    // Dropdown index 0..4 maps to level 1..5. A rebuild is requested because the
                    // tile sprites and cube colors depend on the level.
                    levelData.level = index + 1;
                    SyncJsonAndGridLayout(true);
                });

                inGameLevelEditor.AddDropDown("AnswerIndex", new string[]
                {
                    "正解 1",
                    "正解 2",
                    "正解 3"
                }, (index) =>
                {
                    // Changing the answer or camera only edits levelData and refreshes the JSON;
                    // nothing needs to be reloaded.
                    levelData.answer_index = index;
                    SyncJsonAndGridLayout(false);
                });

                inGameLevelEditor.AddDropDown("CameraIndex", new string[]
                {
                    "画面奥",
                    "画面右",
                    "画面左",
                    "画面上"
                }, (index) =>
                {
                    levelData.camera_index = index;
                    // Shows the 3D camera object for the chosen side right away, so the editor can
                    // see which viewpoint is set.
                    SetActive3DCameraObject(levelData.camera_index);
                    SyncJsonAndGridLayout(false);
                });

                inGameLevelEditor.AddDropDown("CameraValue", new string[]
               {
                    "通常",
                    "画面奥",
                    "画面右",
                    "画面左",
                    "画面上"
               }, (cameraPosition) =>
               {
                   // Only previews the camera. Index 0 maps to the default position, and index 4
                   // (top) passes false as the third argument, the same rule
                   // EnumNextQuestionAnimation applies.
                   cameraController.SetCameraToPositionWithAnimation((CameraPositions)cameraPosition, true, cameraPosition != 4);
               });

                inGameLevelEditor.AddButton("Reset", "Reset", () =>
                {
                    // Clears cubes and tiles, clears the position editor, and then stores the
                    // now-empty scene as JSON.
                    Reset();
                    inGameLevelEditor.ResetArrayPositionsValue("PositionValues", true);
                    inGameLevelEditor.SetInputFieldValue("JsonValue", JsonUtility.ToJson(GetLevelData()));
                });

                // Json から Grid Layout Group(Row,Column)、Grid Layout Group(Row,Column) から Json
                // Debug用なので手入力も出来るようにして、ButtonでLayout Groupへ反映できるようにする
                inGameLevelEditor.AddInputField("JsonValue", string.Empty, InputField.ContentType.Standard, InputField.LineType.MultiLineNewline, new Vector2(400, 200), (_) => { });

                // Reloads from the typed JSON. StartCoroutine runs EnumLoadLevel up to its first
                // wait at once, so levelData is already replaced when the following sync
                // serializes it and rebuilds once more.
                inGameLevelEditor.AddButton("Read From Json", "Read from Json", () =>
                {
                    inGameLevelEditor.ResetArrayPositionsValue("PositionValues", false);
                    ConvertFromJsonToGridLayout(true);
                    SyncJsonAndGridLayout(true);
                });

                // Each edit of the position list places the cubes again and updates the JSON
                // without a rebuild, which would reset the positions.
                inGameLevelEditor.AddArrayPositionEditor("PositionValues", InputField.ContentType.IntegerNumber, (Vector3[] value) =>
                {
                    SetCubesFromVector3Array(value);
                    SyncJsonAndGridLayout(false);
                });

                // Starts the editor from a blank scene and a level built from its own serialized
                // JSON.
                Reset();
                SyncJsonAndGridLayout(true);
            }
            else
                StartCoroutine(EnumLoadLevel(question));
        }

        protected IEnumerator EnumTestShutterAnimCallback()
        {
            // Waits 0.6 seconds and then shows the editor canvas again.
            yield return new WaitForSeconds(0.6f);
            inGameLevelEditor.SetEditorCanvasVisible(true);
        }

        /// <summary>
        /// x・y・z の Vector3 配列から Cube の座標値をセットする。
        /// </summary>
        private void SetCubesFromVector3Array(Vector3[] positions)
        {
            // Hides all cubes first, so cubes beyond the new list stay hidden; the list must not
            // be longer than cubes.
            foreach (SixSightCube cube in cubes.Where((cube) => { return cube.gameObject.activeSelf; }))
                cube.gameObject.SetActive(false);

            for (int i = 0; i < positions.Length; i++)
            {
                SixSightCube cube = cubes[i];
                Vector3 v = positions[i];
                // Editor positions are applied as given, with no centering, unlike
                // SetCubesFromIntArray.
                cube.transform.localPosition = v;
                cube.UpdateCube();
                cube.UpdateCubeColor(levelData.level - 1);
                cube.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// x・y・z の Integer 配列から Cube の座標値をセットする。
        /// </summary>
        private void SetCubesFromIntArray(int[] positions)
        {
            // center cubesの値を算出する
            int minPositionX = -1;
            // These track the footprint of the cubes on the x/z plane so that the group can be
            // centered afterwards.
            int maxPositionX = -1;
            int minPositionZ = -1;
            int maxPositionZ = -1;

            foreach (SixSightCube cube in cubes.Where((cube) => { return cube.gameObject.activeSelf; }))
                cube.gameObject.SetActive(false);

            // i steps through the flat array three values at a time while cubeID counts cubes;
            // positions.Length / 3 must not exceed the number of cubes.
            for (int i = 0, cubeID = 0; i < positions.Length; i += 3, cubeID++)
            {
                SixSightCube cube = cubes[cubeID];
                Vector3 v = new Vector3(positions[i], positions[i + 1], positions[i + 2]);

                if (cubeID == 0)
                {
                    // The first cube starts the bounds, which replaces the -1 starting values.
                    minPositionX = maxPositionX = (int)v.x;
                    minPositionZ = maxPositionZ = (int)v.z;
                }
                else
                {
                    minPositionX = minPositionX > v.x ? (int)v.x : minPositionX;
                    maxPositionX = maxPositionX < v.x ? (int)v.x : maxPositionX;
                    minPositionZ = minPositionZ > v.z ? (int)v.z : minPositionZ;
                    maxPositionZ = maxPositionZ < v.z ? (int)v.z : maxPositionZ;
                }

                cube.transform.localPosition = v;
                cube.UpdateCube();
                cube.UpdateCubeColor(levelData.level - 1);
                cube.gameObject.SetActive(true);
            }

            // Negative midpoint of the footprint. For cubes at x 0..2 and z 0..2, offsetX = (2 +
            // 0) / -2 = -1 and offsetZ = -1, so every cube moves by -1 on x and on z, and the
            // group centers on the origin.
            float offsetZ = (maxPositionZ + minPositionZ) / -2f;
            float offsetX = (maxPositionX + minPositionX) / -2f;

            // bounds 概念で objectのcenterを同じ座標にする
            if ((inGameLevelEditor == null || !inGameLevelEditor.IsLiveEditing()) && (offsetZ != 0 || offsetX != 0))
                foreach (SixSightCube cube in cubes.Where((x) => { return x.gameObject.activeSelf; }))
                    cube.transform.localPosition = new Vector3(
                        cube.transform.localPosition.x + offsetX,
                        cube.transform.localPosition.y,
                        cube.transform.localPosition.z + offsetZ
                    );
        }

        /// <summary>
        /// Colors a grid of tiles from a 0/1 array, which must hold at least as many entries as
        /// there are tiles.
        /// </summary>
        private void SetAnswerTilesFromIntArray(Image[] tiles, int[] array, RectTransform answerRect)
        {
            // Empty tiles are transparent in play and translucent black in the editor, the same
            // rule Reset uses.
            Color tileColor = inGameLevelEditor == null || !inGameLevelEditor.IsLiveEditing() ? Color.clear : new Color(0, 0, 0, 0.1f);
            int minX = -1;
            int maxX = -1;
            int minY = -1;
            int maxY = -1;
            for (int i = 0; i < tiles.Length; i++)
            {
                Image tile = tiles[i];
                // Tiles are read in rows of 5; for example, index 7 is column 2 of row 1.
                int x = i % 5;
                int y = i / 5;
                if (array[i] == 1)
                {
                    if (minX == -1)
                        minX = x;
                    else if (minX > x)
                        minX = x;

                    if (maxX == -1)
                        maxX = x;
                    else if (maxX < x)
                        maxX = x;

                    if (minY == -1)
                        minY = y;
                    else if (minY > y)
                        minY = y;

                    if (maxY == -1)
                        maxY = y;
                    else if (maxY < y)
                        maxY = y;
                }

                // Tiles take raycasts only in the editor, where clicking toggles them.
                tile.raycastTarget = inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing();
                // A filled tile is pure white, the exact value GetIntArrayFromAnswerTiles and
                // OnPointerClick test for.
                tile.color = array[i] == 1 ? Color.white : tileColor;
                // Every tile gets the preview sprite for the current level, so levelData.level
                // must already be set.
                tile.sprite = previewCubeTextures[levelData.level - 1];
            }
        }

        private int[] GetIntArrayFromAnswerTiles(Image[] tiles)
        {
            int[] array = new int[tiles.Length];
            for (int i = 0; i < array.Length; i++)
                array[i] = tiles[i].color == Color.white ? 1 : 0;
            return array;
        }

        /// <summary>
        /// Shows only the camera object at index pos; -1 or any other index outside the array hides
        /// them all.
        /// </summary>
        private void SetActive3DCameraObject(int pos)
        {
            for (int i = 0; i < camera3DObjects.Length; i++)
            {
                if (i == pos)
                    camera3DObjects[i].gameObject.SetActive(true);
                else
                    camera3DObjects[i].gameObject.SetActive(false);
            }
        }

        private void RandomizeAnswerBlocks()
        {
            // The shuffled order is applied as sibling indices, which changes the on-screen order
            // of the choices while each button keeps its own index.
            List<int> numbers = new List<int> { 0, 1, 2 };
            numbers.Shuffle();
            for (int i = 0; i < transAnswerChoices.Length; i++)
                transAnswerChoices[i].transform.SetSiblingIndex(numbers[i]);
        }

        public void OnPointerClick(BaseEventData data)
        {
            // Tile toggling works only in editor mode.
            if (inGameLevelEditor == null || !inGameLevelEditor.IsLiveEditing())
                return;

            PointerEventData pointerData = (PointerEventData)data;
            // Only objects whose name contains Tile count, so clicks on other UI are ignored.
            Image tile = pointerData.pointerEnter != null && pointerData.pointerEnter.name.Contains("Tile") ? pointerData.pointerEnter.GetComponent<Image>() : null;
            if (tile != null)
            {
                // Flips a tile between filled white and the translucent empty color, then writes
                // the change to the JSON without reloading.
                tile.color = tile.color == Color.white ? new Color(0, 0, 0, 0.1f) : Color.white;
                SyncJsonAndGridLayout(false);
            }
        }

        /// <summary>
        /// 回答ボタンをクリック
        /// </summary>
        /// <param name="index">回答ボタンの番号</param>
        public void OnAnswerClicked(int index)
        {
            // Records the pick and starts the sequence that ends in scoring; input is turned off
            // inside that sequence.
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT, false);
            playerPickedAnswer = index;
            StartCoroutine(EnumNextQuestionAnimation());
        }

        /// <summary>
        /// Maps a choice object's name to its index; any name not listed gives 0.
        /// </summary>
        private int GetButtonIndexFromName(string target)
        {
            string[] names = new string[] { "ButtonAnswerChoice (1)", "ButtonAnswerChoice (2)", "ButtonAnswerChoice (3)" };
            int value = 0;

            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == target)
                {
                    value = i;
                    break;
                }
            }

            return value;
        }

        public void OnPointerDown(BaseEventData data)
        {
            var _ = (PointerEventData)data;
            // The index comes from the name of the parent of the object under the pointer, so the
            // layout order set by RandomizeAnswerBlocks does not affect it.
            int id = GetButtonIndexFromName(_.pointerEnter.transform.parent.name);

            var button = buttonAnswerChoices[id];
            // Buttons turned off, for example by tutorial mode or after a pick, show no press
            // feedback.
            if (!button.interactable)
                return;

            Image image = imageAnswerBackgrounds[id];
            Animator animator = animatorAnswerChoices[id];

            image.sprite = spriteAnswerStateClicked;
            animator.SetTrigger("Highlight");
        }

        public void OnPointerUp(BaseEventData data)
        {
            PointerEventData _ = (PointerEventData)data;
            // ボタンのIDを得る
            int id = GetButtonIndexFromName(_.pointerPress.transform.parent.name);

            var button = buttonAnswerChoices[id];
            if (!button.interactable)
                return;

            Image image = imageAnswerBackgrounds[id];
            Animator animator = animatorAnswerChoices[id];

            // 前に押した時と違うならButtonを通常にして最初のふわふわモーションを再生させる
            if (_.pointerPress != _.pointerEnter)
            {
                image.sprite = spriteAnswerStateNormal;
                if (isTutorial)
                    animator.SetTrigger("Play");
                else
                    animator.SetTrigger("Stop");
            }
            else
                animator.SetTrigger("Stop");
        }

        public void RestartLevel()
        {
            // Reloads the scene at build index 0.
            SceneManager.LoadScene(0);
        }

        /// <summary>
        /// レベルをロードする
        /// </summary>
        private IEnumerator EnumLoadLevel(Dictionary<string, object> questions)
        {
            // Snaps the camera to the default view without animation and hides the UI and 3D root
            // while the level is rebuilt.
            cameraController.SetCameraToPositionWithAnimation(CameraPositions.Default, false, true);
            SetCanvasGroupsVisible(false);

            // [sortingnum, id, name, level, subtitle, is_hint, is_touch_hint, cubes, answer_index, camera_index, answer_grid1, answer_grid2, answer_grid3]
            //   question类型为 Dictionary，包含了 json 解析出来的 JSONObject和JSONArray
            var cubes = questions["cubes"] as List<object>;
            var answer_grid1 = questions["answer_grid1"] as List<object>;
            var answer_grid2 = questions["answer_grid2"] as List<object>;
            var answer_grid3 = questions["answer_grid3"] as List<object>;

            // Levelデータを作り、UIを読み込む
            levelData = new LevelData(
                Convert.ToInt32(questions["sortingnum"]),
                Convert.ToInt32(questions["id"]),
                Convert.ToString(questions["name"]),
                Convert.ToInt32(questions["level"]),
                Convert.ToString(questions["subtitle"]),
                Convert.ToBoolean(questions["is_hint"]),
                Convert.ToBoolean(questions["is_touch_hint"]),
                cubes.ConvertAll<int>(new Converter<object, int>(Convert.ToInt32)).ToArray(),
                Convert.ToInt32(questions["answer_index"]),
                Convert.ToInt32(questions["camera_index"]),
                answer_grid1.ConvertAll<int>(new Converter<object, int>(Convert.ToInt32)).ToArray(),
                answer_grid2.ConvertAll<int>(new Converter<object, int>(Convert.ToInt32)).ToArray(),
                answer_grid3.ConvertAll<int>(new Converter<object, int>(Convert.ToInt32)).ToArray()
            );

            // Tiles must be filled after levelData is set, because their sprite depends on the
            // level.
            SetAnswerTilesFromIntArray(answerTiles1, levelData.answer_grid1, answerRectTrans[0]);
            SetAnswerTilesFromIntArray(answerTiles2, levelData.answer_grid2, answerRectTrans[1]);
            SetAnswerTilesFromIntArray(answerTiles3, levelData.answer_grid3, answerRectTrans[2]);
            SetCubesFromIntArray(levelData.cubes);

            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
            {
                // レベルエディターがオンの場合
                for (int i = 0; i < buttonAnswerChoices.Length; i++)
                {
                    Button button = buttonAnswerChoices[i];
                    Transform transform = transAnswerChoices[i];
                    // In the editor the answer buttons are turned off, so clicks reach the tiles
                    // instead.
                    button.interactable = false;
                    button.image.raycastTarget = false;
                }

                // More than three values means more than one cube; only then is the position
                // editor refilled from the loaded coordinates.
                if (levelData.cubes.Length > 3)
                {
                    inGameLevelEditor.ResetArrayPositionsValue("PositionValues", false);
                    inGameLevelEditor.AddPositionsToExistingPositionEditor("PositionValues", levelData.cubes);
                }

                inGameLevelEditor.SetDropDownValue("LevelValue", levelData.level - 1);

                if (levelData.name != String.Empty)
                {
                    // Takes the first run of digits from the name; for example, sixsight0012 gives
                    // 0012 for the question number field.
                    Regex r = new Regex(@"[0-9]+");
                    Match match = r.Match(levelData.name);
                    if (match.Success)
                        inGameLevelEditor.SetInputFieldValue("QuestionNo", match.Value);
                }

                inGameLevelEditor.SetDropDownValue("AnswerIndex", levelData.answer_index);
                inGameLevelEditor.SetDropDownValue("CameraIndex", levelData.camera_index);
            }
            else
            {
                // レベルエディターがオフの場合
                for (int i = 0; i < buttonAnswerChoices.Length; i++)
                {
                    Button button = buttonAnswerChoices[i];
                    Transform transform = transAnswerChoices[i];

                    // Returns each choice to full scale, interactive and fully shown, undoing the
                    // changes EnumNextQuestionAnimation made for the previous pick.
                    transform.localScale = Vector3.one;
                    button.interactable = true;
                    button.image.color = Color.black;
                    imageAnswerBackgrounds[i].sprite = spriteAnswerStateNormal;
                }

                RandomizeAnswerBlocks();

                // Tutorial mode leaves only the correct button active and plays its hint
                // animation.
                if (isTutorial)
                    SetToTutorialMode();
            }

            // Smokeは回答者にはまだ見えず、
            SetActive3DCameraObject(-1);
            SetCanvasGroupsVisible(true);

            // Places the smoke at the position of the level's camera object; camera_index must be
            // a valid index into camera3DObjects.
            cameraSmokeAnimation.transform.SetPositionAndRotation(camera3DObjects[levelData.camera_index].transform.position, Quaternion.identity);
            cameraSmokeAnimation.GetAnimator().SetTrigger("Play");
            yield return new WaitForSeconds(0.2f);
            SetActive3DCameraObject(levelData.camera_index);
            yield return null;
        }

        private void SetToTutorialMode()
        {
            for (int i = 0; i < buttonAnswerChoices.Length; i++)
            {
                Button button = buttonAnswerChoices[i];

                if (levelData.answer_index == i)
                {
                    // The correct choice plays its hint, and every other choice is turned off so
                    // only the right answer can be picked.
                    animatorAnswerChoices[i].SetTrigger("Play");
                }
                else
                {
                    button.interactable = false;
                }
            }
        }

        private void SetCanvasGroupsVisible(bool isVisible)
        {
            // Hides or shows the UI and turns its input on or off, together with the 3D root.
            uiCanvasGroup.alpha = isVisible ? 1 : 0;
            uiCanvasGroup.blocksRaycasts = isVisible;
            uiCanvasGroup.interactable = isVisible;
            root3DObjects.gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Changes only whether input is accepted, keeping the UI visible; the smoke end turns it
        /// back on.
        /// </summary>
        private void EnableInput(bool enabled)
        {
            uiCanvasGroup.blocksRaycasts = enabled;
            uiCanvasGroup.interactable = enabled;
        }

        /// <summary>
        /// 次のフレームに行く前にパーティクルなどの演出を行う
        /// </summary>
        private IEnumerator EnumNextQuestionAnimation()
        {
            // Calls the base answer handling before input is turned off.
            OnClickAnswer();
            EnableInput(false);

            // 回答初期状態なのでfalseにセットしておく
            for (int i = 0; i < buttonAnswerChoices.Length; i++)
            {
                Button button = buttonAnswerChoices[i];
                Transform transform = transAnswerChoices[i];
                button.interactable = false;
                if (playerPickedAnswer == i)
                    button.image.color = Color.clear;
            }

            // カメラの切り替え設定
            cameraController.SetCameraToPositionWithAnimation((CameraPositions)(levelData.camera_index + 1), true, levelData.camera_index + 1 != 4);
            // The transition is split 60/40: the camera object is hidden 60 percent of the way
            // through, and the shutter plays when the transition ends.
            yield return new WaitForSeconds(cameraController.GetTransitionSpeed() * 0.6f);
            SetActive3DCameraObject(-1);
            yield return new WaitForSeconds(cameraController.GetTransitionSpeed() * 0.4f);
            cameraShutterAnimation.GetAnimator().SetTrigger("Play");
            yield return null;
        }

        public void OnCameraShutterAnimationEnded()
        {
            // The shutter end callback registered in Awake runs the submit step as a coroutine.
            StartCoroutine(EnumOnCameraShutterAnimationEnded());
        }

        public void OnCameraSmokeAnimationEnded()
        {
            EnableInput(true);
        }

        private IEnumerator EnumOnCameraShutterAnimationEnded()
        {
            yield return StartCoroutine(LoadNextQuestion());
        }

        public IEnumerator LoadNextQuestion()
        {
            // Scores the round as correct only when the picked index equals answer_index; a pick
            // of -1 never does.
            yield return SubmitAnswer(playerPickedAnswer == levelData.answer_index, null);
        }

        /// <summary>
        /// マウスの座標をCanvasの図面の座標に変換する
        /// </summary>
        /// <returns>変換された座標</returns>
        public Vector3 GetMousePosition()
        {
            Vector2 localPos;

            // Converts the offset screen position into the canvas rect's local space through
            // gameCamera, and TransformPoint then returns it in world space.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(gameCanvas.transform as RectTransform,
                    Input.mousePosition + new Vector3(inputPositionOffset.x, inputPositionOffset.y, 0),
                    gameCamera, out localPos);

            return gameCanvas.transform.TransformPoint(localPos);

        }

        /// <summary>
        /// Returns the signed angle in degrees of the vector from vec1 to vec2, measured from +x:
        /// (0,0) to (0,-1) gives -90, and (0,0) to (-1,0) gives 180 because an equal y keeps the
        /// sign positive.
        /// </summary>
        private float AngleBetweenTwoVectors(Vector2 vec1, Vector2 vec2)
        {
            Vector2 diference = vec2 - vec1;
            float sign = (vec2.y < vec1.y) ? -1.0f : 1.0f;
            return Vector2.Angle(Vector2.right, diference) * sign;
        }
    }
}

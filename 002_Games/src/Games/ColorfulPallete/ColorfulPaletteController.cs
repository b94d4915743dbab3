/*
 * Runs a puzzle in which the player paints regions of a grid of up to 8 x 8 cell blocks. A level's
 * JSON gives each cell a group id, a state and a pattern, cells sharing an id are gathered into
 * group objects, and the player drags one of up to four palette colours onto a group to fill it.
 * LoadQuestion either starts the game loader coroutine or, when the in-game level editor is live,
 * registers editor controls and keeps the grid and a JSON text field in step through
 * SyncJsonAndGridLayout. In play, OnPointerDown picks the paint, OnDragPalette tracks the hovered
 * group and checks it against its neighbours, and OnPointerUp spawns a splash animation whose
 * callbacks apply the pattern and submit the answer once no empty cells remain.
 * selectedCellBlockData, splashesPending and remainingUnFilledCells are the state these handlers
 * share.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MiniJSON;
using System.Linq;
using Games.InGameEditor;

namespace Games.ColorfulPallete
{
    public class ColorfulPaletteController : IGameController
    {
        public ColorfulPaletteController() : base() { }

        /// <summary>
        /// Screen-space offset added both to the pointer position used for the drag raycast and to
        /// the mouse position used to place the held palette and the splash, so both are shifted by
        /// the same amount.
        /// </summary>
        [SerializeField] private Vector2 inputPositionOffset;
        /// <summary>
        /// Each of these sprite arrays is read at indices 0 to 3 in the order Ketchup, Mayonnaise,
        /// Soysauce, Wasabi by the palette-name switches below, so each needs at least four
        /// entries. patternPaletteSprites is also indexed directly by the int value of
        /// CellBlockPattern.
        /// </summary>
        [SerializeField] private Sprite[] holdPaletteSprites;
        [SerializeField] private Sprite[] splashPaletteSprites;
        [SerializeField] private Sprite[] patternPaletteSprites;
        /// <summary>
        /// The on sprites are used when the palette choice buttons are built. The off set is
        /// reached only through the isOn argument of GetPaletteSpriteFromPaletteName, which the
        /// calls in this class leave at its default of true.
        /// </summary>
        [SerializeField] private Sprite[] paletteChoiceOnSprites;
        [SerializeField] private Sprite[] paletteChoiceOffSprites;
        /// <summary>
        /// 「Cell Block Grid Layout Group GameObject」 の GridLayoutGroup コンポーネント.
        /// </summary>
        [SerializeField] private GridLayoutGroup cellBlockGridLayoutGroup;
        /// <summary>
        /// 「Cell Block Grid Layout Group GameObject」 の RectTransform コンポーネント.
        /// </summary>
        [SerializeField] private RectTransform cellBlockGridLayoutRectTransform;
        /// <summary>
        /// ゲーム画面上にシーン開始時において格納されている CellBlockGameObject クラスの全てオブジェクト.
        /// </summary>
        [SerializeField] private ColorfulPaletteCellBlock[] cellBlocks;
        /// <summary>
        /// JSONレベルデータ.
        /// </summary>
        [SerializeField] private LevelData levelData;
        /// <summary>
        /// カメラ.
        /// </summary>
        [SerializeField] private Camera gameCamera;
        /// <summary>
        /// ゲームキャンバス.
        /// </summary>
        [SerializeField] private Canvas gameCanvas;
        /// <summary>
        /// ゲームキャンバスグループ.
        /// </summary>
        [SerializeField] private CanvasGroup gameCanvasGroup;
        /// <summary>
        /// UIキャンバスグループ.
        /// </summary>
        [SerializeField] private CanvasGroup uiCanvasGroup;
        /// <summary>
        /// UI上にある「Paint Choice」色選択画像.
        /// </summary>
        [SerializeField] private Image[] paletteChoices;
        /// <summary>
        /// 現在選択中の CellBlock 情報
        /// </summary>
        [SerializeField] private CellBlockData selectedCellBlockData = new CellBlockData(-1, -1, -1);
        /// <summary>
        /// 前回選択されていた CellBlock 情報.
        /// </summary>
        [SerializeField] private CellBlockData previouslySelectedCellBlockData;
        /// <summary>
        /// 色パターンSprite画像（Ketchup, Mayo, Soysauce or Wasabi）.
        /// </summary>
        [SerializeField] private Sprite selectedPattern;
        /// <summary>
        /// cellBlockGroupGameObjects.
        /// </summary>
        [SerializeField] private ColorfulPaletteCellBlockGroup[] cellBlockGroupGameObjects;
        /// <summary>
        /// 答えが間違ってるかどうかの情報
        /// </summary>
        [SerializeField] private bool isAnswerWrong;
        /// <summary>
        /// Prefab SplashPaletteAnimation.
        /// </summary>
        [SerializeField] private ColorfulPaletteSplashPaletteAnimation prefabSplashPaletteAnimation;
        /// <summary>
        /// remainingUnFilledCells.
        /// </summary>
        [SerializeField] private int remainingUnFilledCells;
        /// <summary>
        /// Followed palette hold image.
        /// </summary>
        [SerializeField] private Image holdPaletteImage;
        /// <summary>
        /// Splash palette sprite image.
        /// </summary>
        [SerializeField] private Image splashPaletteImage;
        /// <summary>
        /// InGame level editor script
        /// </summary>
        [SerializeField] private InGameLevelEditor inGameLevelEditor;

        /// <summary>
        /// Activated at the end of the game load when isTutorial is set, and hidden again by the
        /// first OnDragPalette call.
        /// </summary>
        [SerializeField] private GameObject tutorialObject;

        /// <summary>
        /// Splash animations spawned on pointer up whose paint has not landed yet. A group with an
        /// entry here can't be reselected or splashed again, and OnSplashAnimationEnded only checks
        /// for a solved puzzle once this list is empty.
        /// </summary>
        private List<ColorfulPaletteSplashPaletteAnimation> splashesPending = new List<ColorfulPaletteSplashPaletteAnimation>();
        /// <summary>
        /// The 2 x 2 defaults are what the editor falls back to when the Grid X or Grid Y field
        /// can't be parsed. cellSize is recomputed from the grid before any read, so 96 is never
        /// used for layout.
        /// </summary>
        private int gridSizeX = 2, gridSizeY = 2, cellSize = 96;
        /// <summary>
        /// Mirrors of the editor's four pattern toggles, in the same order as the pattern_choices
        /// array that is written to and read from the JSON.
        /// </summary>
        private bool patternKetchupEnabled = true;
        private bool patternMayonnaiseEnabled = true;
        private bool patternSoysauceEnabled = true;
        private bool patternWasabiEnabled = true;
        /// <summary>
        /// Group id given to cells clicked in editor paint mode; the Group Id field's callback
        /// keeps it within 1 to 99.
        /// </summary>
        private int paintSelectedGroupId = 1;
        /// <summary>
        /// Editor brush mode toggled by the Paint button, where true paints and false erases; it is
        /// passed straight to IncrementCellPatternAndSetGroupId.
        /// </summary>
        private bool isPainting = true;

        /// <summary>
        /// Multi-touch stays off while the controller exists, so only one pointer drives the
        /// palette drag and the shared selection state; OnDestroy turns it back on.
        /// </summary>
        private void Awake()
        {
            // Disable Multi-touch
            Input.multiTouchEnabled = false;
        }

        private void OnDestroy()
        {
            // Enable Multi-touch
            Input.multiTouchEnabled = true;
        }

        /// <summary>
        /// In live editing mode this registers every editor control and builds a blank grid from
        /// the fields' current values; otherwise it hands the question dictionary to EnumLoadLevel.
        /// The editor path itself only uses EnumLoadLevelForEditor, so cells are attached to group
        /// objects only when JSON is read back through Read from Json.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
            {
                inGameLevelEditor.AddButton("Paint", "Paint Mode", () => {
                    isPainting = !isPainting;
                    inGameLevelEditor.SetButtonLabel("Paint", isPainting ? "Paint Mode" : "Erase Mode");
                });

                // A failed parse leaves paintSelectedGroupId at 0, which the clamp raises to 1,
                // and an entry of 150 becomes 99. The field is then rewritten to show the value
                // actually used.
                inGameLevelEditor.AddInputField("Group Id", "Group Id (例：1 〜 99)", InputField.ContentType.IntegerNumber, InputField.LineType.SingleLine, new Vector2(350f, 40f), (val) => {
                    int.TryParse(val, out paintSelectedGroupId);
                    paintSelectedGroupId = Mathf.Clamp(paintSelectedGroupId, 1, 99);
                    inGameLevelEditor.SetInputFieldValue("Group Id", "" + paintSelectedGroupId);
                });

                // A grid size change rebuilds every cell as Empty or Unused for the new size, then
                // regenerates the JSON and reloads the editor view from it.
                inGameLevelEditor.AddInputField("Grid X", "Grid X （例：2 ~ 8）", InputField.ContentType.IntegerNumber, InputField.LineType.SingleLine, new Vector2(350f, 40f), (val) => {
                    ResetGridSize();
                    SyncJsonAndGridLayout();
                });

                inGameLevelEditor.AddInputField("Grid Y", "Grid Y （例：2 ~ 8)", InputField.ContentType.IntegerNumber, InputField.LineType.SingleLine, new Vector2(350f, 40f), (val) => {
                    ResetGridSize();
                    SyncJsonAndGridLayout();
                });

                // The pattern toggles only need a resync, because GetLevelData reads all four
                // toggle values when it builds the JSON.
                inGameLevelEditor.AddToggle("Ketchup", "Ketchup", true, new Vector2(350f, 40f), (isOn) => {
                    SyncJsonAndGridLayout();
                });

                inGameLevelEditor.AddToggle("Mayonnaise", "Mayonnaise", true, new Vector2(350f, 40f), (isOn) => {
                    SyncJsonAndGridLayout();
                });

                inGameLevelEditor.AddToggle("Soysauce", "Soysauce", true, new Vector2(350f, 40f), (isOn) => {
                    SyncJsonAndGridLayout();
                });

                inGameLevelEditor.AddToggle("Wasabi", "Wasabi", true, new Vector2(350f, 40f), (isOn) => {
                    SyncJsonAndGridLayout();
                });

                // Holds the level JSON. The empty callback means typing into it changes nothing
                // until Read from Json is pressed.
                inGameLevelEditor.AddInputField("JsonValue", string.Empty, InputField.ContentType.Standard, InputField.LineType.MultiLineNewline, new Vector2(400f, 200f), (val) => {
                });

                inGameLevelEditor.AddButton("Read from Json", "Read from Json", () => {
                    ConvertFromJsonToGridLayout();
                });

                // The order matters. ResetGridSize marks cells inside the grid Empty but keeps
                // their pattern, so ResetCellsToEmpty then clears patterns on active cells before
                // the JSON is regenerated.
                inGameLevelEditor.AddButton("Reset", "Reset", () => {
                    ResetGridSize();
                    ResetCellsToEmpty();
                    SyncJsonAndGridLayout();
                });

                // The initial editor grid is built from the field values, falling back to 2 x 2
                // when they are blank.
                ResetGridSize();
                ResetCellsToEmpty();
                SyncJsonAndGridLayout();
            }
            else
            {
                StartCoroutine(EnumLoadLevel(question));
            }
        }

        /// <summary>
        /// Runs the full game loader on the text in the JSON field. That loader also groups cells
        /// and, since the editor is live, copies the grid size and toggles back into the fields. An
        /// empty field is ignored.
        /// </summary>
        public void ConvertFromJsonToGridLayout()
        {
            string inputJsonValue = inGameLevelEditor.GetInputFieldValue("JsonValue");
            if (inputJsonValue != string.Empty)
            {
                StartCoroutine(EnumLoadLevel((Json.Deserialize(inputJsonValue) as Dictionary<string, object>)));
            }
        }

        /// <summary>
        /// Round trip: the current cells and editor settings are serialized with Unity's
        /// JsonUtility into the text field, and that same text is parsed back with MiniJSON to
        /// redraw the grid. The view is therefore rebuilt from exactly the text shown.
        /// </summary>
        private void SyncJsonAndGridLayout()
        {
            inGameLevelEditor.SetInputFieldValue("JsonValue", JsonUtility.ToJson(GetLevelData()));
            StartCoroutine(EnumLoadLevelForEditor(Json.Deserialize(inGameLevelEditor.GetInputFieldValue("JsonValue")) as Dictionary<string, object>));
        }

        /// <summary>
        /// Copies the loaded level's grid size and pattern flags into both the private fields and
        /// the editor controls; pattern_choices needs at least four entries here.
        /// </summary>
        private void SyncJsonToInputFields()
        {
            inGameLevelEditor.SetInputFieldValue("Grid X", "" + (gridSizeX = levelData.gridSizeX));
            inGameLevelEditor.SetInputFieldValue("Grid Y", "" + (gridSizeY = levelData.gridSizeY));
            inGameLevelEditor.SetToggleValue("Ketchup", patternKetchupEnabled = levelData.pattern_choices[0]);
            inGameLevelEditor.SetToggleValue("Mayonnaise", patternMayonnaiseEnabled = levelData.pattern_choices[1]);
            inGameLevelEditor.SetToggleValue("Soysauce", patternSoysauceEnabled = levelData.pattern_choices[2]);
            inGameLevelEditor.SetToggleValue("Wasabi", patternWasabiEnabled = levelData.pattern_choices[3]);
        }

        /// <summary>
        /// Captures each cell block's data in its ToString form, in cellBlocks order, then
        /// refreshes the grid and pattern settings from the editor. The metadata gets fixed
        /// placeholder values: zeros, empty strings, level 1 and hints off. The result is also
        /// stored in levelData.
        /// </summary>
        private object GetLevelData()
        {
            List<string> cells = new List<string>();
            for (int i = 0; i < cellBlocks.Length; i++)
            {
                cells.Add(cellBlocks[i].GetCellBlockData().ToString());
            }

            UpdateGridXYAndCellSize();
            UpdateEnabledPatterns();

            // The cell strings cover every entry in cellBlocks, including the Unused cells outside
            // the chosen grid.
            levelData = new LevelData(
                0,
                0,
                string.Empty,
                1,
                string.Empty,
                false,
                false,
                gridSizeX,
                gridSizeY,
                cellSize,
                new bool[] { patternKetchupEnabled, patternMayonnaiseEnabled, patternSoysauceEnabled, patternWasabiEnabled },
                cells.ToArray()
            );

            return levelData;
        }

        private void UpdateEnabledPatterns()
        {
            patternKetchupEnabled = inGameLevelEditor.GetToggleValue("Ketchup");
            patternMayonnaiseEnabled = inGameLevelEditor.GetToggleValue("Mayonnaise");
            patternSoysauceEnabled = inGameLevelEditor.GetToggleValue("Soysauce");
            patternWasabiEnabled = inGameLevelEditor.GetToggleValue("Wasabi");
        }

        /// <summary>
        /// Falls back to 2 for an unparsable field and takes the cell size from
        /// GetCellSizeFromGrid. It then clamps both grid sizes to 2 through 8 and writes the
        /// clamped values back into the fields.
        /// </summary>
        private void UpdateGridXYAndCellSize()
        {
            if (!int.TryParse(inGameLevelEditor.GetInputFieldValue("Grid X"), out gridSizeX))
            {
                gridSizeX = 2;
            }

            if (!int.TryParse(inGameLevelEditor.GetInputFieldValue("Grid Y"), out gridSizeY))
            {
                gridSizeY = 2;
            }

            // Calculate cell size
            cellSize = GetCellSizeFromGrid(gridSizeX, gridSizeY);

            // Validate boundary conditions
            gridSizeX = Mathf.Clamp(gridSizeX, 2, 8);
            gridSizeY = Mathf.Clamp(gridSizeY, 2, 8);
            // Keeps the cell size inside the range the lookup table itself produces, 60 to 200.
            cellSize = Mathf.Clamp(cellSize, 60, 200);

            // Update grid size input fields
            inGameLevelEditor.SetInputFieldValue("Grid X", "" + gridSizeX);
            inGameLevelEditor.SetInputFieldValue("Grid Y", "" + gridSizeY);
        }

        /// <summary>
        /// Picks the cell size from the larger grid dimension, shrinking by 20 per step. For
        /// example, a 3 x 5 grid uses 5 and gets 140, an 8 x 8 grid gets 80, and any value outside
        /// 2 to 8 falls to 60.
        /// </summary>
        private int GetCellSizeFromGrid(int gridSizeX, int gridSizeY)
        {
            int maxInputFieldValue = gridSizeX > gridSizeY ? gridSizeX : gridSizeY;
            switch (maxInputFieldValue)
            {
                case 2:
                    return 200;
                case 3:
                    return 180;
                case 4:
                    return 160;
                case 5:
                    return 140;
                case 6:
                    return 120;
                case 7:
                    return 100;
                case 8:
                    return 80;
                default:
                    return 60;
            }
        }

        /// <summary>
        /// Editor-only loader. It hides and locks the game area, waits for the end of the frame and
        /// parses the dictionary inside a try block. On success it sizes the grid, resets cells and
        /// groups, forces an immediate layout rebuild, applies each cell string, draws borders and
        /// shows the enabled palettes. Unlike EnumLoadLevel it never adds cells to group objects,
        /// and on a parse failure it logs and leaves the area hidden with input off.
        /// </summary>
        private IEnumerator EnumLoadLevelForEditor(Dictionary<string, object> questions)
        {
            ResetCellBlockData();

            // Disable input events and hide game objects
            EnableInput(false);
            ShowGameArea(false);

            // The rest runs after this frame has rendered, with the game area already at alpha 0
            // and input blocked.
            yield return new WaitForEndOfFrame();

            var isJsonParsingSuccessful = true;

            try
            {
                // Any missing key or failed conversion in this block lands in the catch below. The
                // cell size is derived from gridSizeX and gridSizeY, so any cell size stored in
                // the text is not read.
                List<object> cells = questions["cells"] as List<object>;
                List<object> choices = questions["pattern_choices"] as List<object>;

                levelData = new LevelData(
                    Convert.ToInt32(questions["sortingnum"]),
                    Convert.ToInt32(questions["id"]),
                    Convert.ToString(questions["name"]),
                    Convert.ToInt32(questions["level"]),
                    Convert.ToString(questions["subtitle"]),
                    Convert.ToBoolean(questions["is_hint"]),
                    Convert.ToBoolean(questions["is_touch_hint"]),
                    Convert.ToInt32(questions["gridSizeX"]),
                    Convert.ToInt32(questions["gridSizeY"]),
                    GetCellSizeFromGrid(Convert.ToInt32(questions["gridSizeX"]), Convert.ToInt32(questions["gridSizeY"])),
                    choices.Select<object, bool>(Convert.ToBoolean).ToArray(),
                    cells.ConvertAll(x => x.ToString()).ToArray()
                );
            }
            catch (System.Exception)
            {
                Debug.LogError("Error parsing json");
                isJsonParsingSuccessful = false;
            }

            if (isJsonParsingSuccessful)
            {
                SetGridLayoutParameters(levelData.gridSizeX, levelData.gridSizeY, levelData.cellSize);
                ResetCellsAndGroups();
                // Rebuilding the layout now positions the cells for the new grid size within this
                // frame, instead of waiting for the next layout pass.
                LayoutRebuilder.ForceRebuildLayoutImmediate(cellBlockGridLayoutRectTransform);

                // Reset and Initialize Cells
                for (int i = 0; i < levelData.cells.Length; i++)
                {
                    // Each cell string has the form groupId_state_pattern. For example, "3_1_2"
                    // parses to group 3, state (CellBlockState)1 and pattern (CellBlockPattern)2,
                    // and any missing trailing part keeps the defaults of Unused and Ketchup.
                    string[] cellAttributes = levelData.cells[i].Split('_');

                    int groupId = 0;
                    CellBlockState state = CellBlockState.Unused;
                    CellBlockPattern pattern = CellBlockPattern.Ketchup;
                    for (int j = 0; j < cellAttributes.Length; j++)
                    {
                        switch (j)
                        {
                            case 0:
                                groupId = int.Parse(cellAttributes[j]);
                                break;
                            case 1:
                                state = (CellBlockState)int.Parse(cellAttributes[j]);
                                break;
                            case 2:
                                pattern = (CellBlockPattern)int.Parse(cellAttributes[j]);
                                break;
                            default:
                                break;
                        }

                        // UpdateBlock runs after each parsed part. The last call, made once every
                        // part has been read, is the one that leaves the block with its full data.
                        cellBlocks[i].UpdateBlock(groupId, state, pattern);
                    }
                }

                // Initialize cells border
                for (int i = 0; i < cellBlocks.Length; i++)
                {
                    // Border pass: for each direction whose neighbour lies on the 8 x 8 board and
                    // is not Unused, the shared edge is hidden inside a group and shown between
                    // groups. Edges facing Unused cells or the board edge keep whatever state the
                    // block already had.
                    ColorfulPaletteCellBlock cellBlock = cellBlocks[i];
                    // Offsets are given as (dx, dy), with a positive dy meaning the row above; -1
                    // comes back for a neighbour off the board.
                    int cellTopIndex = GetCellIndexFromXY(i, 0, 1);
                    int cellRightIndex = GetCellIndexFromXY(i, 1, 0);
                    int cellBottomIndex = GetCellIndexFromXY(i, 0, -1);
                    int cellLeftIndex = GetCellIndexFromXY(i, -1, 0);

                    // Set cell scale
                    cellBlock.transform.localScale = Vector3.one;

                    if (cellTopIndex >= 0)
                    {
                        ColorfulPaletteCellBlock cellTopBlock = cellBlocks[cellTopIndex];
                        if (cellTopBlock.GetCellBlockData().state != (int)CellBlockState.Unused)
                        {
                            if (cellTopBlock.GetCellBlockData().groupId == cellBlock.GetCellBlockData().groupId)
                            {
                                cellBlock.ShowCellBorder(CellBlockBorder.Top, false);
                            }
                            else
                            {
                                cellBlock.ShowCellBorder(CellBlockBorder.Top, true);
                            }
                        }
                    }

                    if (cellLeftIndex >= 0)
                    {
                        ColorfulPaletteCellBlock cellLeftBlock = cellBlocks[cellLeftIndex];
                        if (cellLeftBlock.GetCellBlockData().state != (int)CellBlockState.Unused)
                        {
                            if (cellLeftBlock.GetCellBlockData().groupId == cellBlock.GetCellBlockData().groupId)
                            {
                                cellBlock.ShowCellBorder(CellBlockBorder.Left, false);
                            }
                            else
                            {
                                cellBlock.ShowCellBorder(CellBlockBorder.Left, true);
                            }
                        }
                    }

                    if (cellRightIndex >= 0)
                    {
                        ColorfulPaletteCellBlock cellRightBlock = cellBlocks[cellRightIndex];
                        if (cellRightBlock.GetCellBlockData().state != (int)CellBlockState.Unused)
                        {
                            if (cellRightBlock.GetCellBlockData().groupId == cellBlock.GetCellBlockData().groupId)
                            {
                                cellBlock.ShowCellBorder(CellBlockBorder.Right, false);
                            }
                            else
                            {
                                cellBlock.ShowCellBorder(CellBlockBorder.Right, true);
                            }
                        }
                    }

                    if (cellBottomIndex >= 0)
                    {
                        ColorfulPaletteCellBlock cellBottomBlock = cellBlocks[cellBottomIndex];

                        if (cellBottomBlock.GetCellBlockData().state != (int)CellBlockState.Unused)
                        {
                            if (cellBottomBlock.GetCellBlockData().groupId == cellBlock.GetCellBlockData().groupId)
                            {
                                cellBlock.ShowCellBorder(CellBlockBorder.Bottom, false);
                            }
                            else
                            {
                                cellBlock.ShowCellBorder(CellBlockBorder.Bottom, true);
                            }
                        }
                    }
                }

                // Hides every palette button, then fills buttons from slot 0 onward with only the
                // enabled patterns. For example, pattern_choices of true, false, true, true puts
                // Ketchup, Soysauce and Wasabi in slots 0 to 2, and slot 3 stays hidden.
                for (int i = 0; i < paletteChoices.Length; i++)
                {
                    paletteChoices[i].gameObject.SetActive(false);
                }

                for (int i = 0, c = 0; i < levelData.pattern_choices.Length; i++)
                {
                    if (levelData.pattern_choices[i])
                    {
                        string paletteName = GetPaletteNameFromIndex(i);
                        // The button's GameObject name is set to the palette name because
                        // OnPointerDown maps the pressed object's name back to the hold, splash
                        // and pattern sprites.
                        paletteChoices[c].name = paletteName;
                        paletteChoices[c].sprite = GetPaletteSpriteFromPaletteName(paletteName);
                        paletteChoices[c].gameObject.SetActive(true);
                        c++;
                    }
                }

                ShowGameArea(true);
                EnableInput(true);
            }

            yield return null;
        }

        /// <summary>
        /// Maps a pattern_choices index from 0 to 3 to the palette name used by the sprite lookups
        /// below.
        /// </summary>
        private string GetPaletteNameFromIndex(int i)
        {
            string[] palleteNames = {
                "PaletteKetchup",
                "PaletteMayonnaise",
                "PaletteSoysauce",
                "PaletteWasabi"
            };

            return palleteNames[i];
        }

        /// <summary>
        /// Editor version of SetGridLayoutParameters that first reads and clamps the grid fields.
        /// Cells are addressed as an 8-wide board. Index 11 is column 3, row 1, so in a 4 x 2 grid
        /// it becomes Empty, while index 12 in column 4 becomes Unused with no pattern.
        /// </summary>
        public void ResetGridSize()
        {
            UpdateGridXYAndCellSize();

            // Set grid size and cell size
            for (int i = 0; i < cellBlocks.Length; i++)
            {
                int colIndex = i % 8;
                int rowIndex = i / 8;
                if (colIndex < gridSizeX && rowIndex < gridSizeY)
                {
                    // Cells inside the grid keep their current pattern but lose their group id.
                    cellBlocks[i].UpdateBlock(0, CellBlockState.Empty, (CellBlockPattern)cellBlocks[i].GetCellBlockData().pattern);
                }
                else
                {
                    cellBlocks[i].UpdateBlock(0, CellBlockState.Unused, CellBlockPattern.Empty);
                }
            }

            RectTransform rectTransform = cellBlockGridLayoutGroup.GetComponent<RectTransform>();

            cellBlockGridLayoutGroup.cellSize = new Vector2(cellSize, cellSize);
            // The grid panel is sized to exactly gridSizeX by gridSizeY cells; a 4 x 2 grid at 160
            // gives 640 by 320.
            rectTransform.sizeDelta = new Vector2(cellSize * gridSizeX, cellSize * gridSizeY);
        }

        /// <summary>
        /// Sets group 0, state Empty and pattern Empty on every cell whose GameObject is active,
        /// and leaves inactive cells untouched.
        /// </summary>
        public void ResetCellsToEmpty()
        {
            for (int i = 0; i < cellBlocks.Length; i++)
            {
                if (cellBlocks[i].gameObject.activeSelf)
                {
                    cellBlocks[i].UpdateBlock(0, CellBlockState.Empty, CellBlockPattern.Empty);
                }
            }
        }

        /// <summary>
        /// Game loader. Unlike the editor loader it leaves input enabled while the area is hidden,
        /// parses without a try block, and yields a frame after sizing the grid and again after
        /// resetting cells. It then applies the cell strings and counts Empty cells into
        /// remainingUnFilledCells. Next it attaches grouped cells to their group objects, sorts
        /// each group and draws borders. Last it syncs the editor fields when live, sets the
        /// palette buttons and shows the area.
        /// </summary>
        private IEnumerator EnumLoadLevel(Dictionary<string, object> questions)
        {
            ResetCellBlockData();

            // Enable input events and hide game objects
            EnableInput(true);
            ShowGameArea(false);

            yield return new WaitForEndOfFrame();

            // 問題文の分析
            List<object> cells = questions["cells"] as List<object>;
            List<object> choices = questions["pattern_choices"] as List<object>;
            levelData = new LevelData(
                Convert.ToInt32(questions["sortingnum"]),
                Convert.ToInt32(questions["id"]),
                Convert.ToString(questions["name"]),
                Convert.ToInt32(questions["level"]),
                Convert.ToString(questions["subtitle"]),
                Convert.ToBoolean(questions["is_hint"]),
                Convert.ToBoolean(questions["is_touch_hint"]),
                Convert.ToInt32(questions["gridSizeX"]),
                Convert.ToInt32(questions["gridSizeY"]),
                GetCellSizeFromGrid(Convert.ToInt32(questions["gridSizeX"]), Convert.ToInt32(questions["gridSizeY"])),
                choices.Select<object, bool>(Convert.ToBoolean).ToArray(),
                cells.ConvertAll(x => x.ToString()).ToArray()
            );

            SetGridLayoutParameters(levelData.gridSizeX, levelData.gridSizeY, levelData.cellSize);
            yield return new WaitForEndOfFrame();

            ResetCellsAndGroups();
            yield return new WaitForEndOfFrame();

            // The grid layout is switched off while cells are attached to group objects, so it
            // does not reposition them. It is switched back on only after the groups are sorted
            // and the borders drawn.
            cellBlockGridLayoutGroup.enabled = false;
            // Counts cells, not groups. OnPointerUp later subtracts a whole group's cell count and
            // OnClickedCellBlock adds it back, and the puzzle counts as solved when this reaches
            // 0.
            remainingUnFilledCells = 0;
            for (int i = 0; i < levelData.cells.Length; i++)
            {
                string[] cellAttributes = levelData.cells[i].Split('_');

                int groupId = 0;
                CellBlockState state = CellBlockState.Unused;
                CellBlockPattern pattern = CellBlockPattern.Ketchup;
                for (int j = 0; j < cellAttributes.Length; j++)
                {
                    switch (j)
                    {
                        case 0:
                            groupId = int.Parse(cellAttributes[j]);
                            break;
                        case 1:
                            state = (CellBlockState)int.Parse(cellAttributes[j]);
                            break;
                        case 2:
                            pattern = (CellBlockPattern)int.Parse(cellAttributes[j]);
                            break;
                    }

                    cellBlocks[i].UpdateBlock(groupId, state, pattern);
                }

                // Counted once per cell after its final state is parsed; Filled and Unused cells
                // add nothing.
                remainingUnFilledCells += state == CellBlockState.Empty ? 1 : 0;

                // Group ids start at 1 and map to cellBlockGroupGameObjects[groupId - 1], and 0
                // means the cell belongs to no group. Each cell of a group overwrites the group
                // info with its own state and pattern, so the last cell read sets it.
                if (groupId > 0)
                {
                    // Add cell block to group
                    ColorfulPaletteCellBlockGroup cellBlockGroup = cellBlockGroupGameObjects[groupId - 1];
                    cellBlockGroup.AddCellBlock(cellBlocks[i]);
                    cellBlockGroup.SetGroupInfo(new CellBlockGroup(groupId, state, pattern));
                    cellBlockGroup.gameObject.SetActive(true);
                }
            }

            // ゲーム開始時の初期CellBlockの色を決める前に、GameObject 形状からのソート再実行
            for (int groupId = 0; groupId < cellBlockGroupGameObjects.Length; groupId++)
            {
                // Runs for every group object, including ones this level left without cells.
                cellBlockGroupGameObjects[groupId].SortAndAddCellBlocksToParent();
            }

            // 隣りのグループ順番によって、つなぐ必要の罫線を表示、つながいのは必要なし。
            for (int i = 0; i < cellBlocks.Length; i++)
            {
                // Same border pass as in the editor loader, run here after the cells have been
                // grouped.
                ColorfulPaletteCellBlock cellBlock = cellBlocks[i];

                int cellTopIndex = GetCellIndexFromXY(i, 0, 1);
                int cellRightIndex = GetCellIndexFromXY(i, 1, 0);
                int cellBottomIndex = GetCellIndexFromXY(i, 0, -1);
                int cellLeftIndex = GetCellIndexFromXY(i, -1, 0);

                if (cellTopIndex >= 0)
                {
                    ColorfulPaletteCellBlock cellTopBlock = cellBlocks[cellTopIndex];
                    if (cellTopBlock.GetCellBlockData().state != (int)CellBlockState.Unused)
                    {
                        if (cellTopBlock.GetCellBlockData().groupId == cellBlock.GetCellBlockData().groupId)
                        {
                            cellBlock.ShowCellBorder(CellBlockBorder.Top, false);
                        }
                        else
                        {
                            cellBlock.ShowCellBorder(CellBlockBorder.Top, true);
                        }
                    }
                }

                if (cellLeftIndex >= 0)
                {
                    ColorfulPaletteCellBlock cellLeftBlock = cellBlocks[cellLeftIndex];
                    if (cellLeftBlock.GetCellBlockData().state != (int)CellBlockState.Unused)
                    {
                        if (cellLeftBlock.GetCellBlockData().groupId == cellBlock.GetCellBlockData().groupId)
                        {
                            cellBlock.ShowCellBorder(CellBlockBorder.Left, false);
                        }
                        else
                        {
                            cellBlock.ShowCellBorder(CellBlockBorder.Left, true);
                        }
                    }
                }

                if (cellRightIndex >= 0)
                {
                    ColorfulPaletteCellBlock cellRightBlock = cellBlocks[cellRightIndex];
                    if (cellRightBlock.GetCellBlockData().state != (int)CellBlockState.Unused)
                    {
                        if (cellRightBlock.GetCellBlockData().groupId == cellBlock.GetCellBlockData().groupId)
                        {
                            cellBlock.ShowCellBorder(CellBlockBorder.Right, false);
                        }
                        else
                        {
                            cellBlock.ShowCellBorder(CellBlockBorder.Right, true);
                        }
                    }
                }

                if (cellBottomIndex >= 0)
                {
                    ColorfulPaletteCellBlock cellBottomBlock = cellBlocks[cellBottomIndex];
                    if (cellBottomBlock.GetCellBlockData().state != (int)CellBlockState.Unused)
                    {
                        if (cellBottomBlock.GetCellBlockData().groupId == cellBlock.GetCellBlockData().groupId)
                        {
                            cellBlock.ShowCellBorder(CellBlockBorder.Bottom, false);
                        }
                        else
                        {
                            cellBlock.ShowCellBorder(CellBlockBorder.Bottom, true);
                        }
                    }
                }
            }

            // When loaded through Read from Json in the editor, the grid fields and pattern
            // toggles are updated to match the loaded level.
            if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
            {
                SyncJsonToInputFields();
            }

            for (int i = 0; i < paletteChoices.Length; i++)
            {
                paletteChoices[i].gameObject.SetActive(false);
            }

            for (int i = 0, c = 0; i < levelData.pattern_choices.Length; i++)
            {
                if (levelData.pattern_choices[i])
                {
                    string paletteName = GetPaletteNameFromIndex(i);
                    paletteChoices[c].name = paletteName;
                    paletteChoices[c].sprite = GetPaletteSpriteFromPaletteName(paletteName);
                    paletteChoices[c].gameObject.SetActive(true);
                    c++;
                }
            }

            cellBlockGridLayoutGroup.enabled = true;

            // The tutorial object stays visible until the first drag event hides it.
            if (isTutorial)
            {
                tutorialObject.SetActive(true);
            }

            ShowGameArea(true);
            yield return null;
        }

        /// <summary>
        /// Marks the cells in the top-left gridSizeX by gridSizeY corner of the 8-wide board as
        /// Empty, with group 0 and their current pattern, and marks all other cells Unused with no
        /// pattern. It also sizes the grid cells and the panel. Group ids and real states are
        /// filled in afterwards from the level's cell strings.
        /// </summary>
        private void SetGridLayoutParameters(int gridSizeX, int gridSizeY, int cellSize)
        {
            // Set grid size and cell size
            for (int i = 0; i < cellBlocks.Length; i++)
            {
                int colIndex = i % 8;
                int rowIndex = i / 8;
                if (colIndex < gridSizeX && rowIndex < gridSizeY)
                {
                    cellBlocks[i].UpdateBlock(0, CellBlockState.Empty, (CellBlockPattern)cellBlocks[i].GetCellBlockData().pattern);
                }
                else
                {
                    cellBlocks[i].UpdateBlock(0, CellBlockState.Unused, CellBlockPattern.Empty);
                }
            }

            RectTransform rectTransform = cellBlockGridLayoutGroup.GetComponent<RectTransform>();

            cellBlockGridLayoutGroup.cellSize = new Vector2(cellSize, cellSize);
            rectTransform.sizeDelta = new Vector2(cellSize * gridSizeX, cellSize * gridSizeY);
        }

        /// <summary>
        /// Empty maps to null, so a cleared group shows no pattern; every other pattern indexes
        /// patternPaletteSprites by its enum value.
        /// </summary>
        private Sprite GetPatternSpriteFromCellBlockPattern(CellBlockPattern pattern)
        {
            if (pattern == CellBlockPattern.Empty)
            {
                return null;
            }

            return patternPaletteSprites[(int)pattern];
        }

        /// <summary>
        /// This lookup and the three below map a palette button name to index 0 to 3 of a sprite
        /// array. An unknown name logs an error and falls back to index 0, which is Ketchup's slot.
        /// </summary>
        private Sprite GetHoldSpriteFromPaletteName(string paletteName)
        {
            switch (paletteName)
            {
                case "PaletteKetchup":
                    return holdPaletteSprites[0];
                case "PaletteMayonnaise":
                    return holdPaletteSprites[1];
                case "PaletteSoysauce":
                    return holdPaletteSprites[2];
                case "PaletteWasabi":
                    return holdPaletteSprites[3];
                default:
                    Debug.LogError("ボタン名が間違ってる。。？");
                    return holdPaletteSprites[0];
            }
        }

        private Sprite GetSplashSpriteFromPaletteName(string paletteName)
        {
            switch (paletteName)
            {
                case "PaletteKetchup":
                    return splashPaletteSprites[0];
                case "PaletteMayonnaise":
                    return splashPaletteSprites[1];
                case "PaletteSoysauce":
                    return splashPaletteSprites[2];
                case "PaletteWasabi":
                    return splashPaletteSprites[3];
                default:
                    Debug.LogError("ボタン名が間違ってる。。？");
                    return splashPaletteSprites[0];
            }
        }

        /// <summary>
        /// Reverse mapping from the held pattern sprite's asset name to the enum. It is used when
        /// matching neighbours and when storing the pattern of a landed splash, and an unknown name
        /// gives Empty.
        /// </summary>
        private CellBlockPattern GetCellBlockPatternFromSprite(Sprite sprite)
        {
            switch (sprite.name)
            {
                case "pattern_ketchup":
                    return CellBlockPattern.Ketchup;
                case "pattern_mayonnaise":
                    return CellBlockPattern.Mayonnaise;
                case "pattern_soysauce":
                    return CellBlockPattern.Soysauce;
                case "pattern_wasabi":
                    return CellBlockPattern.Wasabi;
                default:
                    Debug.LogError("ボタン名が間違ってる。。？ -> " + sprite.name);
                    return CellBlockPattern.Empty;
            }
        }

        private Sprite GetPatternSpriteFromPaletteName(string paletteName)
        {
            switch (paletteName)
            {
                case "PaletteKetchup":
                    return patternPaletteSprites[0];
                case "PaletteMayonnaise":
                    return patternPaletteSprites[1];
                case "PaletteSoysauce":
                    return patternPaletteSprites[2];
                case "PaletteWasabi":
                    return patternPaletteSprites[3];
                default:
                    Debug.LogError("ボタン名が間違ってる。。？");
                    return patternPaletteSprites[0];
            }
        }

        /// <summary>
        /// isOn chooses between the on and off button sprite sets before the name is matched.
        /// </summary>
        private Sprite GetPaletteSpriteFromPaletteName(string paletteName, bool isOn = true)
        {
            Sprite[] sprites = isOn ? paletteChoiceOnSprites : paletteChoiceOffSprites;
            switch (paletteName)
            {
                case "PaletteKetchup":
                    return sprites[0];
                case "PaletteMayonnaise":
                    return sprites[1];
                case "PaletteSoysauce":
                    return sprites[2];
                case "PaletteWasabi":
                    return sprites[3];
                default:
                    Debug.LogError("ボタン名が間違ってる。。？");
                    return sprites[0];
            }
        }

        /// <summary>
        /// Sets interactable and blocksRaycasts on both canvas groups together, so disabling input
        /// also stops pointer events reaching the palette buttons and the cells.
        /// </summary>
        private void EnableInput(bool val)
        {
            this.uiCanvasGroup.interactable = this.gameCanvasGroup.interactable = val;
            this.uiCanvasGroup.blocksRaycasts = this.gameCanvasGroup.blocksRaycasts = val;
        }

        /// <summary>
        /// Only fades the game canvas through its alpha; blocking input is left to EnableInput.
        /// </summary>
        private void ShowGameArea(bool val)
        {
            this.gameCanvasGroup.alpha = val ? 1 : 0;
        }

        /// <summary>
        /// -1 in every field is the "nothing selected" value. A groupId of -1 fails the &gt; 0
        /// checks, so unselect calls made with it return at once.
        /// </summary>
        private void ResetCellBlockData()
        {
            selectedCellBlockData = new CellBlockData(-1, -1, -1);
            previouslySelectedCellBlockData = new CellBlockData(-1, -1, -1);
        }

        /// <summary>
        /// CellBlockData must be a struct for this out parameter to be written field by field, and
        /// assigning all three fields is what completes the out assignment. The selection therefore
        /// holds a copy taken at hover time.
        /// </summary>
        private void SetCellBlockData(out CellBlockData destination, CellBlockData source)
        {
            destination.groupId = source.groupId;
            destination.pattern = source.pattern;
            destination.state = source.state;
        }

        /// <summary>
        /// Solved means the running count of Empty cells has reached zero. Conflicting paint is
        /// kept out earlier, by refusing to drop it when isAnswerWrong is set.
        /// </summary>
        private bool IsQuestionSolved()
        {
            return remainingUnFilledCells == 0;
        }

        private void PrintCellBlockGroup(int groupId)
        {
            if (groupId <= 0)
            {
                return;
            }
            this.cellBlockGroupGameObjects[groupId - 1].PrintCellBlocks();
        }

        /// <summary>
        /// For each cell of the group, checks the neighbour in each direction. A neighbour is
        /// flagged when it is on the board, not Unused, in another group and already showing the
        /// held pattern. Any flag makes isAnswerWrong true for the whole group. The per-cell flags,
        /// ordered top, right, bottom, left, go to the group's SelectCellBlocks together with the
        /// overall result.
        /// </summary>
        private void SelectCellBlockGroup(int groupId)
        {
            if (groupId <= 0)
            {
                return;
            }

            List<ColorfulPaletteCellBlock> groupCellBlocks = this.cellBlockGroupGameObjects[groupId - 1].GetCellBlocks();
            CellBlockPattern pattern = GetCellBlockPatternFromSprite(this.selectedPattern);
            var cellBlocksNeighboursState = new List<bool[]>();
            this.isAnswerWrong = false;

            for (int i = 0; i < groupCellBlocks.Count; i++)
            {
                // The board index comes from GetCellSiblingIndex and feeds the same 8-wide
                // neighbour offsets as the border pass.
                int index = groupCellBlocks[i].GetCellSiblingIndex();
                int _top = GetCellIndexFromXY(index, 0, 1);
                int _right = GetCellIndexFromXY(index, 1, 0);
                int _bottom = GetCellIndexFromXY(index, 0, -1);
                int _left = GetCellIndexFromXY(index, -1, 0);

                bool[] neighboursState = new bool[4] {
                    _top != -1 &&
                    cellBlocks[_top].GetCellBlockData().state != (int)CellBlockState.Unused &&
                    cellBlocks[_top].GetCellBlockData().groupId != cellBlocks[index].GetCellBlockData().groupId &&
                    cellBlocks[_top].GetCellBlockData().pattern == (int)GetCellBlockPatternFromSprite(selectedPattern),
                    _right != -1 &&
                    cellBlocks[_right].GetCellBlockData().state != (int)CellBlockState.Unused &&
                    cellBlocks[_right].GetCellBlockData().groupId != cellBlocks[index].GetCellBlockData().groupId &&
                    cellBlocks[_right].GetCellBlockData().pattern == (int)GetCellBlockPatternFromSprite(selectedPattern),
                    _bottom != -1 &&
                    cellBlocks[_bottom].GetCellBlockData().state != (int)CellBlockState.Unused &&
                    cellBlocks[_bottom].GetCellBlockData().groupId != cellBlocks[index].GetCellBlockData().groupId &&
                    cellBlocks[_bottom].GetCellBlockData().pattern == (int)GetCellBlockPatternFromSprite(selectedPattern),
                    _left != -1 &&
                    cellBlocks[_left].GetCellBlockData().state != (int)CellBlockState.Unused &&
                    cellBlocks[_left].GetCellBlockData().groupId != cellBlocks[index].GetCellBlockData().groupId &&
                    cellBlocks[_left].GetCellBlockData().pattern == (int)GetCellBlockPatternFromSprite(selectedPattern)
                };

                // isAnswerWrong was reset to false at the start of this call, and once any cell
                // sets it, it stays true for the remaining cells of the group.
                isAnswerWrong = !isAnswerWrong ? neighboursState[0] || neighboursState[1] || neighboursState[2] || neighboursState[3] : isAnswerWrong;

                cellBlocksNeighboursState.Add(neighboursState);
            }

            this.cellBlockGroupGameObjects[groupId - 1].SelectCellBlocks(this.selectedPattern, cellBlocksNeighboursState, isAnswerWrong);
        }

        private void UnselectCellBlockGroup(int groupId)
        {
            if (groupId <= 0)
            {
                return;
            }
            this.cellBlockGroupGameObjects[groupId - 1].UnselectCellBlocks(null);
        }

        /// <summary>
        /// Hands the group the sprite for the pattern stored in the selection, or null when that
        /// pattern was Empty.
        /// </summary>
        private void UnselectCellBlockGroup(CellBlockData data)
        {
            if (data.groupId <= 0)
            {
                return;
            }

            this.cellBlockGroupGameObjects[data.groupId - 1].UnselectCellBlocks(GetPatternSpriteFromCellBlockPattern((CellBlockPattern)data.pattern));
        }

        /// <summary>
        /// Expects a group id of 1 or more. It passes null for an Empty pattern and otherwise the
        /// sprite at the pattern's enum index.
        /// </summary>
        private void UpdateCellBlockGroup(int groupId, CellBlockData data)
        {
            this.cellBlockGroupGameObjects[groupId - 1].UpdateCellBlock(data, data.pattern == (int)CellBlockPattern.Empty ? null : patternPaletteSprites[data.pattern]);
        }

        /// <summary>
        /// Reached through the splash's unselect-border callback, with the group id taken from the
        /// splash's data.
        /// </summary>
        private void UnselectCellBlockBorder(int groupId)
        {
            this.cellBlockGroupGameObjects[groupId - 1].UnselectCellBlocksBorder();
        }

        /// <summary>
        /// Returns the board index of the cell offset by (_x, _y) from currentIndex on an 8 x 8
        /// board, where a positive y means the row above. From index 9 (column 1, row 1), (0, 1)
        /// gives 1 and (-1, 0) gives 8. From index 8, (-1, 0) gives -1 because the column would be
        /// -1. The bounds are the full board, not the level's grid.
        /// </summary>
        private int GetCellIndexFromXY(int currentIndex, int _x, int _y)
        {
            int x = currentIndex % 8 + _x;
            int y = currentIndex / 8 - _y;
            if (x < 0 || x > 7 || y < 0 || y > 7)
            {
                return -1;
            }

            return y * 8 + x;
        }

        /// <summary>
        /// Puts every cell back under the grid layout at scale 1, restores their original sibling
        /// order and empties every group object. Reparenting comes first because SetParent places
        /// each cell last among its new siblings, and the order is only put back afterwards.
        /// </summary>
        private void ResetCellsAndGroups()
        {
            for (int i = 0; i < cellBlocks.Length; i++)
            {
                cellBlocks[i].transform.SetParent(cellBlockGridLayoutGroup.transform);
                cellBlocks[i].transform.localScale = Vector3.one;
            }

            for (int i = 0; i < cellBlocks.Length; i++)
            {
                cellBlocks[i].RevertToOriginalSiblingIndex();
            }

            for (int i = 0; i < cellBlockGroupGameObjects.Length; i++)
            {
                ColorfulPaletteCellBlockGroup cellBlockGroup = cellBlockGroupGameObjects[i];
                cellBlockGroup.ClearCellBlocks();
            }
        }

        /// <summary>
        /// Splash callback that forwards to UnselectCellBlockBorder for the splash's group.
        /// </summary>
        private void OnUnselectCellBlockBorder(ColorfulPaletteSplashPaletteAnimation anim)
        {
            this.UnselectCellBlockBorder(anim.cellBlockData.groupId);
        }

        /// <summary>
        /// Runs when a splash lands. It fills the target group with state 2 and the splash's
        /// pattern, plays the drop sound and removes the splash from the pending list. Only when
        /// the last pending splash has landed and no Empty cells remain does it lock input and
        /// start SubmitAnswer(true).
        /// </summary>
        private void OnSplashAnimationEnded(ColorfulPaletteSplashPaletteAnimation anim)
        {
            UpdateCellBlockGroup(anim.cellBlockData.groupId, new CellBlockData(anim.cellBlockData.groupId, 2, (int)GetCellBlockPatternFromSprite(anim.pattern)));
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_COLORFULPALETTE_DROP);
            splashesPending.Remove(anim);

            if (splashesPending.Count == 0)
            {
                if (IsQuestionSolved())
                {
                    EnableInput(false);
                    StartCoroutine(SubmitAnswer(true));
                }
            }
        }

        /// <summary>
        /// Destroys the splash's GameObject once its final callback fires.
        /// </summary>
        private void OnAnimationFinallyEnded(ColorfulPaletteSplashPaletteAnimation anim)
        {
            Destroy(anim.gameObject);
        }

        /// <summary>
        /// Handles a tap on a cell. In the live editor it paints or erases that cell with the
        /// chosen group id and resyncs the JSON. In play, tapping a Filled cell clears its whole
        /// group back to Empty and adds the group's cell count to remainingUnFilledCells, so a
        /// 4-cell group raises the count by 4. Taps on cells in other states do nothing in play.
        /// </summary>
        public void OnClickedCellBlock(BaseEventData data)
        {
            PointerEventData pointerData = (PointerEventData)data;
            ColorfulPaletteCellBlock cellBlock = null;

            if (pointerData.pointerPress != null)
            {
                // The assignment inside the condition stores the component and tests it with
                // Unity's object truthiness, which is false when the pressed object has no
                // ColorfulPaletteCellBlock.
                if (cellBlock = pointerData.pointerPress.GetComponent<ColorfulPaletteCellBlock>())
                {
                    if (inGameLevelEditor != null && inGameLevelEditor.IsLiveEditing())
                    {
                        cellBlock.IncrementCellPatternAndSetGroupId(paintSelectedGroupId, isPainting);
                        SyncJsonAndGridLayout();
                    }
                    else
                    {
                        int groudId = cellBlock.GetCellBlockData().groupId;
                        int state = cellBlock.GetCellBlockData().state;

                        if (state == (int)CellBlockState.Filled)
                        {
                            UpdateCellBlockGroup(groudId, new CellBlockData(groudId, (int)CellBlockState.Empty, (int)CellBlockPattern.Empty));
                            // The group's size is the number of cells attached to it when the
                            // level was loaded.
                            remainingUnFilledCells += cellBlockGroupGameObjects[groudId - 1].GetCellBlocks().Count;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The held palette image follows the pointer in world space at the start of a drag, during
        /// it and at its end.
        /// </summary>
        public void OnBeginDragPalette(BaseEventData data)
        {
            holdPaletteImage.transform.SetPositionAndRotation(GetMousePosition(), Quaternion.identity);
        }

        /// <summary>
        /// Each drag event hides the tutorial, moves the held image, then raycasts at the offset
        /// pointer position for cells. A hit on a group with a pending splash ends the handler and
        /// keeps the current selection. A cell becomes the selection when it is Empty, or Filled in
        /// another group with a pattern different from the one held. A cell that doesn't qualify
        /// clears the selection only if it belongs to a different group.
        /// </summary>
        public void OnDragPalette(BaseEventData data)
        {
            if (tutorialObject.activeSelf)
            {
                tutorialObject.SetActive(false);
            }

            holdPaletteImage.transform.SetPositionAndRotation(GetMousePosition(), Quaternion.identity);

            List<RaycastResult> results = new List<RaycastResult>();
            PointerEventData pointerData = (PointerEventData)data;
            // The offset is added to the event data's own position, which is then passed to the
            // raycast.
            pointerData.position += this.inputPositionOffset;

            EventSystem.current.RaycastAll(pointerData, results);
            bool isRaycastedToCellBlock = false;
            for (int i = 0; i < results.Count; i++)
            {
                ColorfulPaletteCellBlock hitCellBlock = results[i].gameObject.GetComponent<ColorfulPaletteCellBlock>();
                if (hitCellBlock != null)
                {
                    foreach (ColorfulPaletteSplashPaletteAnimation anim in splashesPending)
                    {
                        if (anim.cellBlockData.groupId == hitCellBlock.GetCellBlockData().groupId)
                        {
                            return;
                        }
                    }


                    int hoverGroupId = hitCellBlock.GetCellBlockData().groupId;
                    int hoverState = hitCellBlock.GetCellBlockData().state;
                    int hoverPattern = hitCellBlock.GetCellBlockData().pattern;

                    // For example, holding Ketchup over a Filled Wasabi group that is not the
                    // current selection selects that group, while hovering a different Filled
                    // Ketchup group clears the current selection instead.
                    if (hoverState == (int)CellBlockState.Empty || (hoverState == (int)CellBlockState.Filled && selectedCellBlockData.groupId != hoverGroupId && hoverPattern != (int)GetCellBlockPatternFromSprite(selectedPattern)))
                    {
                        // The previous group is unselected with its stored data before the new
                        // data is copied in, so it receives its own pattern sprite back.
                        UnselectCellBlockGroup(selectedCellBlockData);
                        SetCellBlockData(out selectedCellBlockData, hitCellBlock.GetCellBlockData());
                        SelectCellBlockGroup(hoverGroupId);
                    }
                    else if (selectedCellBlockData.groupId != hoverGroupId)
                    {
                        UnselectCellBlockGroup(selectedCellBlockData);
                        ResetCellBlockData();
                    }

                    isRaycastedToCellBlock = true;
                }
            }

            if (isRaycastedToCellBlock == false)
            {
                // With no cell under the pointer the selection is cleared, so a release over empty
                // space paints nothing.
                UnselectCellBlockGroup(selectedCellBlockData);
                ResetCellBlockData();
            }
        }

        public void OnEndDragPalette(BaseEventData data)
        {
            holdPaletteImage.transform.SetPositionAndRotation(GetMousePosition(), Quaternion.identity);
        }

        /// <summary>
        /// A press shows the held palette at the pointer. If the press is over an object, that
        /// object's name picks the hold, splash and pattern sprites and the drag sound plays. A
        /// name that isn't a palette name logs errors and falls back to Ketchup's sprites.
        /// </summary>
        public void OnPointerDown(BaseEventData data)
        {
            holdPaletteImage.enabled = true;
            holdPaletteImage.transform.SetPositionAndRotation(GetMousePosition(), Quaternion.identity);

            var pointerData = (PointerEventData)data;
            if (pointerData.pointerEnter == null)
            {
                return;
            }

            holdPaletteImage.sprite = GetHoldSpriteFromPaletteName(pointerData.pointerEnter.name);
            splashPaletteImage.sprite = GetSplashSpriteFromPaletteName(pointerData.pointerEnter.name);
            selectedPattern = GetPatternSpriteFromPaletteName(pointerData.pointerEnter.name);
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_COLORFULPALETTE_DRAG);
        }

        /// <summary>
        /// On release, a pending splash on the selected group ends the handler and keeps the
        /// selection. Otherwise a group selection with no neighbour conflict is painted: a splash
        /// is spawned under the UI canvas at the pointer, its callbacks are hooked up, and the
        /// selection is cleared. A conflicting or missing selection is simply unselected.
        /// </summary>
        public void OnPointerUp(BaseEventData data)
        {
            holdPaletteImage.enabled = false;

            foreach (var anim in splashesPending)
            {
                if (anim.cellBlockData.groupId == selectedCellBlockData.groupId)
                {
                    return;
                }
            }

            if (selectedCellBlockData.groupId > 0 && !isAnswerWrong)
            {
                // Only an Empty group lowers the count, so repainting a Filled group with a new
                // pattern leaves it unchanged.
                if (selectedCellBlockData.state == (int)CellBlockState.Empty)
                {
                    remainingUnFilledCells -= cellBlockGroupGameObjects[selectedCellBlockData.groupId - 1].GetCellBlocks().Count;
                }

                // Checked right after the subtraction, so OnClickAnswer runs as soon as the last
                // empty group is released, before its splash plays.
                if (IsQuestionSolved())
                {
                    OnClickAnswer();
                }

                // Spawn the animation.
                ColorfulPaletteSplashPaletteAnimation anim = Instantiate(this.prefabSplashPaletteAnimation.gameObject).GetComponent<ColorfulPaletteSplashPaletteAnimation>();
                anim.SetCellBlockDataAndPattern(selectedCellBlockData, selectedPattern);
                anim.SetSplashEndedCallback(OnSplashAnimationEnded);
                anim.SetAnimationFinallyEndedCallback(OnAnimationFinallyEnded);
                anim.SetUnselectBorderCallback(OnUnselectCellBlockBorder);

                // Parented to the UI canvas with worldPositionStays false, then placed at the
                // pointer's world position.
                anim.transform.SetParent(uiCanvasGroup.transform, false);
                anim.transform.SetPositionAndRotation(GetMousePosition(), Quaternion.identity);

                Animator animator = anim.GetAnimator();
                // The splash starts through its Animator's Play trigger and stays in
                // splashesPending until OnSplashAnimationEnded removes it.
                animator.SetTrigger("Play");
                splashesPending.Add(anim);
                ResetCellBlockData();
            }
            else
            {
                UnselectCellBlockGroup(selectedCellBlockData);
                ResetCellBlockData();
            }
        }

        /// <summary>
        /// When the app is paused mid-drag the held image is hidden, and the selection is dropped
        /// only if some splash is still pending.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                holdPaletteImage.enabled = false;
                holdPaletteImage.transform.SetPositionAndRotation(GetMousePosition(), Quaternion.identity);

                if (splashesPending.Count > 0)
                {
                    UnselectCellBlockGroup(selectedCellBlockData);
                    ResetCellBlockData();
                }
            }
        }

        /// <summary>
        /// Converts the mouse position, shifted by inputPositionOffset, to a local point in the
        /// game canvas rect through gameCamera, then back to a world position. That position is
        /// used to place UI objects under the pointer.
        /// </summary>
        public Vector3 GetMousePosition()
        {
            Vector2 position;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                gameCanvas.transform as RectTransform,
                Input.mousePosition + new Vector3(inputPositionOffset.x, inputPositionOffset.y, 0f),
                gameCamera,
                out position);

            return gameCanvas.transform.TransformPoint(position);
        }
    }
}

/*
 * Runs a grid puzzle in which the player builds a program from move and loop pieces and a robot
 * then walks it across a tile map. LoadQuestion turns a question dictionary into LevelData, then
 * builds the tile map and a palette of draggable pieces. The drag handlers move pieces from the
 * palette into the program list rooted at puzzlePieceEnd.ParentPuzzlePieceList, which always
 * starts with puzzlePieceStart. The Go button starts an interpreter coroutine that walks that list
 * recursively, tweens the robot, draws lines and counts light bulbs reached. The run is solved
 * when every bulb was visited; otherwise everything is reset for another try. A level must be
 * loaded before Go is pressed, because the robot and the tile lookup are only created while the
 * map is built.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Games.InGameEditor;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Games.OneStrokeProgramming {

	public class OneStrokeProgrammingController : IGameController {
		/// <summary>
		/// Holds one level as read from the question dictionary. map has one tile type per cell in
		/// row-major order, and pieces lists the palette: "u", "d", "r" and "l" are moves, and any
		/// other string is parsed as a loop count.
		/// </summary>
		public struct LevelData {
			public int sortingnum;
			public int id;
			public string name;
			public int level;
			public string subtitle;
			public bool is_hint;
			public bool is_touch_hint;
			/// <summary>
			/// Number of cells per row. It is used both to size the grid and to split a map index
			/// into a column and a row.
			/// </summary>
			public int map_dimensions;
			public int[] map;
			public string[] pieces;

			public LevelData(int sortingnum, int id, string name, int level, string subtitle, bool is_hint, bool is_touch_hint, int map_dimensions, int[] map, string[] pieces) {
				this.sortingnum = sortingnum;
				this.id = id;
				this.name = name;
				this.level = level;
				this.subtitle = subtitle;
				this.is_hint = is_hint;
				this.is_touch_hint = is_touch_hint;
				this.map_dimensions = map_dimensions;
				this.map = map;
				this.pieces = pieces;
			}
		}

		/// <summary>
		/// Replaced on every LoadQuestion call and read by InitializeTileMap and
		/// InitializePuzzlePieces.
		/// </summary>
		private LevelData levelData;
		[SerializeField] private CanvasGroup gameCanvasGroup;
		[SerializeField] private Canvas gameCanvas;
		[SerializeField] private Camera gameCamera;
		[SerializeField] private InGameLevelEditor inGameLevelEditor;

		//Tile Map
		[SerializeField] private GridLayoutGroup gridLayoutGroup;
		/// <summary>
		/// Pre-made tile images, indexed the same way as levelData.map, so there must be at least
		/// as many tiles as map entries.
		/// </summary>
		[SerializeField] private List<Image> tiles;
		[SerializeField] private Transform rootObjects;

		//Puzzle Area
		[SerializeField] private Transform rootPuzzlePiecesContainer;
		[SerializeField] private RectTransform rootPuzzlePiecesContainerRectTransform;
		[SerializeField] private HorizontalLayoutGroup rootPuzzlePieceLayoutGroup;
		[SerializeField] private RectTransform rootPuzzlePieceRectTransform;
		[SerializeField] private Transform rootDraggedPieces;
		[SerializeField] private Transform rootLines;

		//Editor Objects
		private Animator robotObject, robotGhost;
		/// <summary>
		/// Both robot objects are per-level; robotGhost is created under rootLines after a failed
		/// run, so it is destroyed together with the lines.
		/// </summary>
		private RectTransform robotRect;
		/// <summary>
		/// Anchored position that Reset returns the robot to, equal to the Start tile's computed
		/// position.
		/// </summary>
		private Vector3 robotInitialPosition;
		[SerializeField] OneStrokeProgrammingParameters parameters;
		[SerializeField] Animator workAreaAnimator;
		[SerializeField] WorkAreaState workAreaState;

		//Level Data Dictionaries
		[SerializeField] private Dictionary<Vector3, Image> tilePositionsDict = new Dictionary<Vector3, Image>();
		[SerializeField] private List<GameObject> dynamicObjectsList = new List<GameObject>();
		[SerializeField] private List<Image> linesImage = new List<Image>();
		/// <summary>
		/// Number of LightBulb tiles on the map. Each run copies it into bulbCount, which drops by
		/// one per newly visited bulb; zero means solved.
		/// </summary>
		[SerializeField] private int totalNumberOfBulbs;
		[SerializeField] private List<LoopPuzzlePiece> loopPuzzlePieceList = new List<LoopPuzzlePiece>();
		/// <summary>
		/// Keyed by Image instance ID, so a bulb visited again, for example on a later loop pass,
		/// decrements bulbCount only once.
		/// </summary>
		[SerializeField] private Dictionary<int, Image> lightBulbAcquired = new Dictionary<int, Image>();
		private int bulbCount;

		//Puzzle Pieces Logic Variables
		private BasePuzzlePiece draggedPuzzlePiece;
		[SerializeField] private StartPuzzlePiece puzzlePieceStart;
		[SerializeField] private EndPuzzlePiece puzzlePieceEnd;
		/// <summary>
		/// True when the current drag began on a piece still in the palette. It picks the fallback
		/// drop target and makes "IfNearbyContainerCollider" targets ignored.
		/// </summary>
		[SerializeField] private bool isDraggedFromContainer;
		/// <summary>
		/// Only one line animation callback is held at a time; each PlayLineAnimation call
		/// overwrites it.
		/// </summary>
		[SerializeField] UnityAction<float> lineAnimCallback;
		/// <summary>
		/// Placeholder copy of the dragged piece that marks where it will land; OnEndDrag moves the
		/// real piece there and destroys the ghost.
		/// </summary>
		[SerializeField] private BasePuzzlePiece ghostPuzzlePiece;
		[SerializeField] private OneStrokeProgrammingCoroutineObject coroutineObject;

		/// <summary>
		/// Restores the board after a run without rebuilding the level. Lit bulbs go back to the
		/// unlit sprite, every piece in the program returns to its default colour, and the robot
		/// moves to its start position in Idle. Lines are not touched here; each caller clears them
		/// itself.
		/// </summary>
		private void Reset() {
			lightBulbAcquired.Clear();
			robotRect.anchoredPosition = robotInitialPosition;
			dynamicObjectsList.ForEach((obj) => {
				Image img = obj.GetComponent<Image>();
				// Compares sprite references, so only images showing the lit sprite change. The
				// battery and unlit bulbs are left as they are.
				if(img != null && img.sprite == parameters.lightBulbSprites[1]) {
					img.sprite = parameters.lightBulbSprites[0];
				}
			});
			RecursivelySetPuzzlePieceSpriteDefault(puzzlePieceEnd.ParentPuzzlePieceList);
			robotObject.SetTrigger("Idle");
			UpdateWorkAreaPlayability();
		}

		/// <summary>
		/// Depth-first walk. Loop pieces recurse into their nested lists, and the Start piece also
		/// has its animation trigger returned to idle.
		/// </summary>
		private void RecursivelySetPuzzlePieceSpriteDefault(List<BasePuzzlePiece> list) {
			list.ForEach((piece) => {
				SetPuzzlePieceSprite(piece, PieceColorState.Default);
				if(piece.GetPieceType() == PuzzlePieceTypes.Loop) {
					LoopPuzzlePiece loopPiece = (LoopPuzzlePiece)piece;
					RecursivelySetPuzzlePieceSpriteDefault(loopPiece.PuzzlePieces);
				} else if (piece.GetPieceType() == PuzzlePieceTypes.Start) {
					StartPuzzlePiece startPiece = (StartPuzzlePiece)piece;
					startPiece.SetTriggerToIdle();
				}
			});
		}

		/// <summary>
		/// Input.multiTouchEnabled is a global setting, so it is turned off here to keep dragging
		/// to one pointer and turned back on in OnDestroy.
		/// </summary>
		void Awake() {
			Input.multiTouchEnabled = false;
		}

		void OnDestroy() {
			Input.multiTouchEnabled = true;
		}

		//PUBLIC OVERRIDES
		public override void Skip() {
			// Hides the work area after the base skip handling.
			base.Skip();
			SetWorkAreaState(WorkAreaState.Hidden);
		}

		public override void LoadQuestion(Dictionary<string, object> question) {
			base.LoadQuestion(question);
			// The load runs as a coroutine on coroutineObject, the same object that later runs the
			// interpreter.
			coroutineObject.StartCoroutine(EnumLoadLevel(question));
		}

		/// <summary>
		/// Every key read below must be present, or the dictionary indexer throws. "map" and
		/// "pieces" must be List&lt;object&gt;; with any other type, the as casts give null and
		/// ConvertAll fails. The canvas stays hidden and non-interactive while the board is
		/// rebuilt.
		/// </summary>
		IEnumerator EnumLoadLevel(Dictionary<string, object> questions) {
			SetCanvasGroupsVisible(false);
			List<object> gridList = questions["map"] as List<object>;
			List<object> pieces = questions["pieces"] as List<object>;
			levelData = new LevelData(
				Convert.ToInt32(questions["sortingnum"]),
				Convert.ToInt32(questions["id"]),
				Convert.ToString(questions["name"]),
				Convert.ToInt32(questions["level"]),
				Convert.ToString(questions["subtitle"]),
				Convert.ToBoolean(questions["is_hint"]),
				Convert.ToBoolean(questions["is_touch_hint"]),
				Convert.ToInt32(questions["map_dimensions"]),
				gridList.ConvertAll(Convert.ToInt32).ToArray(),
				pieces.ConvertAll(x => x.ToString()).ToArray()
			);
			// The tile map is built first so the robot exists. InitializePuzzlePieces then resets
			// the program and calls UpdateWorkAreaPlayability.
			InitializeTileMap();
			InitializePuzzlePieces();
			SetCanvasGroupsVisible(true);
			yield return null;
		}

		/// <summary>
		/// Sizes the grid to map_dimensions cells on each side; for example, 4 cells of 120 by 120
		/// give 480 by 480.
		/// </summary>
		private void InitializeTileMap() {
			lightBulbAcquired.Clear();
			gridLayoutGroup.GetComponent<RectTransform>().sizeDelta = new Vector2(levelData.map_dimensions * gridLayoutGroup.cellSize.x, levelData.map_dimensions * gridLayoutGroup.cellSize.y);
			tiles.ForEach((go) => {
				go.gameObject.SetActive(false);
				go.color = Color.white;
			});
			// Destroy is deferred to the end of the frame, so iterating the transform's children
			// while destroying them is allowed.
			foreach(Transform t in rootLines) {
				Destroy(t.gameObject);
			}
			linesImage.Clear();
			tilePositionsDict.Clear();
			totalNumberOfBulbs = 0;
			foreach(GameObject go in dynamicObjectsList) {
				Destroy(go.gameObject);
			}
			dynamicObjectsList.Clear();
			// Every map cell activates its tile, including Empty ones, so the grid layout keeps
			// each cell in place. Tiles beyond map.Length stay inactive.
			for(int i = 0; i < levelData.map.Length; i++) {
				tiles[i].gameObject.SetActive(true);
				// Column is i % map_dimensions and row is i / map_dimensions. For example, with
				// map_dimensions 4, i = 6 and 120-unit cells, this gives column 2, row 1 and
				// position (300, -180). The result is both the dictionary key and the robot's
				// anchored coordinate.
				Vector2 tilePosition = new Vector2(60f + (i % levelData.map_dimensions) * gridLayoutGroup.cellSize.x, -60f - (i / levelData.map_dimensions) * gridLayoutGroup.cellSize.y);
				// Tile types not listed here keep the white colour and get no dictionary entry.
				switch((TileTypes)levelData.map[i]) {
					case TileTypes.Empty:
						tiles[i].color = Color.clear;
						break;
					case TileTypes.LightBulb:
						Image lightBulb = Instantiate(parameters.tileObject, Vector3.zero, Quaternion.identity).GetComponent<Image>();
						lightBulb.transform.SetParent(tiles[i].transform, false);
						lightBulb.sprite = parameters.lightBulbSprites[0];
						tilePositionsDict.Add(tilePosition, lightBulb);
						totalNumberOfBulbs++;
						dynamicObjectsList.Add(lightBulb.gameObject);
						break;
					case TileTypes.Start:
						Image battery = Instantiate(parameters.tileObject, Vector3.zero, Quaternion.identity).GetComponent<Image>();
						battery.transform.SetParent(tiles[i].transform, false);
						battery.sprite = parameters.batterySprite;
						tilePositionsDict.Add(tilePosition, battery);
						dynamicObjectsList.Add(battery.gameObject);
						// The robot goes under rootObjects, not the tile. Because SetParent keeps
						// local values, its local position becomes tilePosition, which matches the
						// dictionary keys.
						Animator robot = Instantiate(parameters.robotObject, tilePosition, Quaternion.identity).GetComponent<Animator>();
						robot.transform.SetParent(rootObjects, false);
						robot.transform.SetAsLastSibling();
						robotObject = robot;
						robotRect = robot.GetComponent<RectTransform>();
						robotInitialPosition = tilePosition;
						dynamicObjectsList.Add(robotObject.gameObject);
						break;
				}
			}
			// Keeps the robot the last child of rootObjects so it draws over the other children
			// there.
			robotObject.transform.SetAsLastSibling();
		}

		/// <summary>
		/// One program run. Input is blocked for the whole run, and lines and any ghost robot from
		/// the last attempt are destroyed. The palette padding animates open, and bulbCount is
		/// reset before the program is walked.
		/// </summary>
		IEnumerator EnumStartInterpreter() {
			float layoutWidth = GetLayoutWidth();
			EnableInput(false);
			foreach(Transform t in rootLines) {
				Destroy(t.gameObject);
			}
			linesImage.Clear();
			workAreaAnimator.ResetTrigger("Playable");
			SetWorkAreaState(WorkAreaState.Playing);
			PlayWorkAreaWidthAnimation(0, layoutWidth, 0.5f);
			robotObject.SetTrigger("Walking");
			bulbCount = totalNumberOfBulbs;

			yield return new WaitForSeconds(0.4f);
			// The root list starts with the Start piece, and nested loop lists are walked from
			// inside EnumLoopLogic.
			yield return EnumInterpretCommands(puzzlePieceEnd.ParentPuzzlePieceList);

			// For example, with 3 bulbs, visiting 3 distinct bulbs brings bulbCount from 3 to 0,
			// which solves the puzzle. Visiting the same bulb twice still leaves 1.
			bool isPuzzleSolved = bulbCount == 0 ? true : false;
			if(isPuzzleSolved) {
				// Bulbs get the lit sprite only on success, so after a failure Reset finds nothing
				// lit.
				foreach (var kvp in lightBulbAcquired) {
					kvp.Value.sprite = parameters.lightBulbSprites[1];
				}
				foreach(var line in linesImage) {
					line.color = parameters.lineCorrectAnswerColor;
				}
				puzzlePieceStart.Reset();
				OnClickAnswer();
				yield return SubmitAnswer(true);
				PlayWorkAreaWidthAnimation(layoutWidth, 0, 0f);
				SetWorkAreaState(WorkAreaState.Hidden);
			} else {
				// On failure, lines turn the wrong-answer colour and a ghost robot is left at the
				// final position under rootLines. The ghost is cleared with the lines on the next
				// run or stop. The real robot is then reset.
				yield return new WaitForSeconds(0.5f);
				foreach(var line in linesImage) {
					line.color = parameters.lineWrongAnswerColor;
				}
				robotGhost = Instantiate(parameters.robotGhost, robotRect.anchoredPosition, Quaternion.identity).GetComponent<Animator>();
				robotGhost.transform.SetParent(rootLines, false);
				robotGhost.transform.SetAsLastSibling();
				robotGhost.SetTrigger("Idle");
				Reset();
				PlayWorkAreaWidthAnimation(layoutWidth, 0, 0.5f);
				SetWorkAreaState(WorkAreaState.Showing);
			}
			// Runs after both branches, so input comes back whether or not the puzzle was solved.
			EnableInput(true);
		}

		/// <summary>
		/// Walks one list in order. Each move computes its target from the robot's current local
		/// position and waits for EnumMovementLogic. After each piece, the tile under the robot is
		/// looked up, and a not-yet-counted unlit bulb decrements bulbCount. Vertical moves also
		/// use cellSize.x, so steps only land on dictionary keys when cells are square.
		/// </summary>
		IEnumerator EnumInterpretCommands(List<BasePuzzlePiece> puzzlePieces) {
			float layoutWidth = GetLayoutWidth();
			float moveAmount = gridLayoutGroup.cellSize.x;
			float speed_offset = 0.01f;
			float speed = 0.15f;
            Vector3 newPos = Vector3.zero;
			Vector3 movementVec3 = Vector3.zero;
			Vector2 movementVec2 = Vector2.zero;
			BasePuzzlePiece prevPiece = null;
			for(int i = 0; i < puzzlePieces.Count; i++) {
				BasePuzzlePiece piece = puzzlePieces[i];
				switch(piece.GetPieceType()) {
					case PuzzlePieceTypes.Start:
						puzzlePieceStart.SetTriggerToPlay();
						SetPuzzlePieceSprite(piece, PieceColorState.CorrectAnswer);
						yield return new WaitForSeconds(speed);
						break;
					case PuzzlePieceTypes.MoveDown:
						movementVec3 = new Vector3(0, -moveAmount, 0);
						movementVec2 = new Vector2(0, -moveAmount);
						newPos = robotObject.transform.localPosition + movementVec3;
						yield return EnumMovementLogic(newPos, movementVec2, movementVec3, speed, speed_offset, piece, prevPiece, piece.GetPieceType());
						break;
					case PuzzlePieceTypes.MoveLeft:
						movementVec3 = new Vector3(-moveAmount, 0, 0);
						movementVec2 = new Vector2(-moveAmount, 0);
						newPos = robotObject.transform.localPosition + movementVec3;
						yield return EnumMovementLogic(newPos, movementVec2, movementVec3, speed, speed_offset, piece, prevPiece, piece.GetPieceType());
						break;
					case PuzzlePieceTypes.MoveRight:
						movementVec3 = new Vector3(moveAmount, 0, 0);
						movementVec2 = new Vector2(moveAmount, 0);
						newPos = robotObject.transform.localPosition + movementVec3;
						yield return EnumMovementLogic(newPos, movementVec2, movementVec3, speed, speed_offset, piece, prevPiece, piece.GetPieceType());
						break;
					case PuzzlePieceTypes.MoveUp:
						movementVec3 = new Vector3(0, moveAmount, 0);
						movementVec2 = new Vector2(0, moveAmount);
						newPos = robotObject.transform.localPosition + movementVec3;
						yield return EnumMovementLogic(newPos, movementVec2, movementVec3, speed, speed_offset, piece, prevPiece, piece.GetPieceType());
						break;
					case PuzzlePieceTypes.Loop:
						yield return EnumLoopLogic(speed, speed_offset, piece, prevPiece, piece.GetPieceType());
						break;
				}
				// EnumMovementLogic waits 0.075 + 0.01 + 0.075 + 0.01 = 0.17 s, longer than the
				// 0.15 s tween, so the robot has reached its target before this lookup. A move off
				// the map still moves the robot but finds no tile here.
				Image tileObj = GetImageFromDictionary(robotRect.anchoredPosition);
				// prevPiece lets the next piece turn the previous highlight back to default.
				prevPiece = piece;
				if(tileObj == null) continue;
				// The sprite check skips the battery, which shares the dictionary with the bulbs.
				if(tileObj.sprite == parameters.lightBulbSprites[0] && !lightBulbAcquired.ContainsKey(tileObj.GetInstanceID())) {
					bulbCount--;
					lightBulbAcquired.Add(tileObj.GetInstanceID(), tileObj);
				}
			}
			yield return null;
		}

		/// <summary>
		/// Highlights the loop piece for 0.085 s, then runs its nested list LoopCount times. A
		/// count of zero skips the body. After each pass, the nested pieces are recoloured to
		/// default, so each pass starts unhighlighted. Nested loops recurse through
		/// EnumInterpretCommands, where prevPiece starts again at null.
		/// </summary>
		IEnumerator EnumLoopLogic(float speed, float itween_bug_offset, BasePuzzlePiece piece, BasePuzzlePiece prevPiece, PuzzlePieceTypes type) {
			LoopPuzzlePiece loopPiece = (LoopPuzzlePiece)piece;
			SetPuzzlePieceSprite(prevPiece, PieceColorState.Default);
			SetPuzzlePieceSprite(piece, PieceColorState.CorrectAnswer);
			yield return new WaitForSeconds(speed * 0.5f);
			yield return new WaitForSeconds(itween_bug_offset);
			SetPuzzlePieceSprite(piece, PieceColorState.Default);
			for(int i = 0; i < loopPiece.LoopCount; i++) {
				yield return EnumInterpretCommands(loopPiece.PuzzlePieces);
				foreach(BasePuzzlePiece nestedPiece in loopPiece.PuzzlePieces) {
					SetPuzzlePieceSprite(nestedPiece, PieceColorState.Default);
				}
			}
			yield return null;
		}

		/// <summary>
		/// The destination tile is looked up before the tween starts. A destination without a
		/// dictionary entry, meaning anything other than a bulb or the battery, marks the piece as
		/// wrong but does not stop the robot.
		/// </summary>
		IEnumerator EnumMovementLogic(Vector3 newPos, Vector2 movementVec2, Vector3 movementVec3, float speed, float itween_bug_offset, BasePuzzlePiece piece, BasePuzzlePiece prevPiece, PuzzlePieceTypes type) {
			Image nextPosImage = GetImageFromDictionary(robotRect.anchoredPosition + movementVec2);

			// The line is placed at the robot's position before it moves, so it grows from the
			// tile being left.
			PlayAndInitLineAnimation(type, speed);

			iTween.MoveTo(robotObject.gameObject, iTween.Hash(
				"position", newPos,
				"time", speed,
				"isLocal", true,
				"easetype", iTween.EaseType.linear
			));

			yield return new WaitForSeconds(speed * 0.5f);
			//fix for a bug on itween where... you need to yield return 'speed' and not half of the time for the tween to work properly
			yield return new WaitForSeconds(itween_bug_offset);
			if(nextPosImage == null) {
				SetPuzzlePieceSprite(prevPiece, PieceColorState.Default);
				SetPuzzlePieceSprite(piece, PieceColorState.WrongAnswer);
			} else {
				SetPuzzlePieceSprite(prevPiece, PieceColorState.Default);
				SetPuzzlePieceSprite(piece, PieceColorState.CorrectAnswer);
			}
			yield return new WaitForSeconds(speed * 0.5f);
			//fix for a bug on itween where... you need to yield return 'speed' and not half of the time for the tween to work properly
			yield return new WaitForSeconds(itween_bug_offset);
		}

		/// <summary>
		/// A null piece is ignored; this happens for the first piece of a list, whose prevPiece is
		/// null. Start pieces are tinted, loop pieces get sprites chosen by their nesting height,
		/// and all other pieces get a move sprite for the state.
		/// </summary>
		private void SetPuzzlePieceSprite(BasePuzzlePiece piece, PieceColorState colorState) {
			if(piece == null) return;
			switch(piece.GetPieceType()) {
				case PuzzlePieceTypes.Start:
					if(colorState == PieceColorState.Default) piece.GetPieceImage().color = Color.white;
					else piece.GetPieceImage().color = parameters.startPieceColor;
					break;
				case PuzzlePieceTypes.Loop:
					LoopPuzzlePiece loopPuzzlePiece = (LoopPuzzlePiece)piece;
					int height = GetTreeHeight(loopPuzzlePiece.PuzzlePieces, 0);
					loopPuzzlePiece.SetBasePartSprites(parameters.GetLoopSprite(colorState, height), parameters.GetLoopOffset(height), parameters.GetLoopImageHeight(height), parameters.GetLoopPadding(height));
					break;
				default:
					piece.GetPieceImage().sprite = parameters.GetMoveSprite(colorState);
					break;
			}
		}

		/// <summary>
		/// Rebuilds the palette and empties the program. Every program piece except the persistent
		/// Start and End objects is destroyed, and the list is re-seeded with Start alone, so
		/// playability falls back to WorkInProgress.
		/// </summary>
		private void InitializePuzzlePieces() {
			foreach(Transform t in rootPuzzlePiecesContainer) {
				Destroy(t.gameObject);
			}
			foreach(BasePuzzlePiece t in puzzlePieceEnd.ParentPuzzlePieceList) {
				if(t != puzzlePieceStart && t != puzzlePieceEnd) {
					Destroy(t.gameObject);
				}
			}
			loopPuzzlePieceList.Clear();
			puzzlePieceEnd.ParentPuzzlePieceList.Clear();
			puzzlePieceEnd.ParentPuzzlePieceList.Add(puzzlePieceStart);
			puzzlePieceStart.Reset();
			UpdateWorkAreaPlayability();

			// Palette pieces are created in the order the level lists them.
			List<string> levelDataPiecesCopy = new List<string>(levelData.pieces);
			for(int i = 0; i < levelDataPiecesCopy.Count; i++) {
				string pieceString = levelDataPiecesCopy[i];
				PuzzlePieceTypes pieceType = GetPuzzlePieceType(pieceString);
				switch(pieceType) {
					case PuzzlePieceTypes.MoveUp:
					case PuzzlePieceTypes.MoveRight:
					case PuzzlePieceTypes.MoveDown:
					case PuzzlePieceTypes.MoveLeft:
						// prefabPieces is indexed by the enum value, so the prefab order must
						// match PuzzlePieceTypes.
						MovePuzzlePiece piece = Instantiate(parameters.prefabPieces[(int)pieceType]).GetComponent<MovePuzzlePiece>();
						piece.transform.SetParent(rootPuzzlePiecesContainer.transform, false);
						piece.SetDragCallbacks(OnDrag, OnEndDrag);
						SetPuzzlePieceSprite(piece, PieceColorState.Default);
						break;
					case PuzzlePieceTypes.Loop:
						LoopPuzzlePiece loopPiece = Instantiate(parameters.prefabPieces[(int)pieceType]).GetComponent<LoopPuzzlePiece>();
						loopPiece.transform.SetParent(rootPuzzlePiecesContainer.transform, false);
						SetPuzzlePieceSprite(loopPiece, PieceColorState.Default);
						loopPiece.SetDragCallbacks(OnDrag, OnEndDrag);
						// For example, "3" becomes a loop that repeats its body 3 times; a
						// non-numeric string makes int.Parse throw. Loops are tracked in
						// loopPuzzlePieceList for width updates.
						int loopCount = int.Parse(pieceString);
						loopPiece.SetLoopCount(loopCount);
						loopPuzzlePieceList.Add(loopPiece);
						break;
				}
			}
		}

		/// <summary>
		/// Case-insensitive, so "U" and "u" both map to MoveUp, and every other string is treated
		/// as a loop.
		/// </summary>
		private PuzzlePieceTypes GetPuzzlePieceType(string pieceType) {
			switch(pieceType.ToLower()) {
				case "u":
					return PuzzlePieceTypes.MoveUp;
				case "d":
					return PuzzlePieceTypes.MoveDown;
				case "r":
					return PuzzlePieceTypes.MoveRight;
				case "l":
					return PuzzlePieceTypes.MoveLeft;
				default:
					return PuzzlePieceTypes.Loop;
			}
		}

		/// <summary>
		/// Returns null for any position with no bulb or battery.
		/// </summary>
		private Image GetImageFromDictionary(Vector2 index) {
			Vector2 roundedIndex = GetRoundedIndex(index);
			if(tilePositionsDict.ContainsKey(roundedIndex)) {
				return tilePositionsDict[roundedIndex];
			}
			return null;
		}

		/// <summary>
		/// Rounding absorbs tween drift; for example, (299.9996, -180.0003) becomes (300, -180) and
		/// matches the key.
		/// </summary>
		private Vector2 GetRoundedIndex(Vector2 index) {
			return new Vector2(Mathf.RoundToInt(index.x), Mathf.RoundToInt(index.y));
		}

		/// <summary>
		/// Same transition as SetWorkAreaState(Hidden), exposed publicly.
		/// </summary>
		public void HideWorkArea() {
			if(workAreaState == WorkAreaState.Hidden) return;
			workAreaAnimator.ResetTrigger("Show");
			workAreaAnimator.ResetTrigger("Playing");
			workAreaAnimator.SetTrigger("Hide");
			workAreaState = WorkAreaState.Hidden;
		}

		/// <summary>
		/// Repeating the current state does nothing. Otherwise the other two triggers are reset
		/// first, so a trigger left pending cannot fire after the new one.
		/// </summary>
		private void SetWorkAreaState(WorkAreaState state) {
			if(workAreaState == state) return;
			switch(state) {
				case WorkAreaState.Hidden:
					workAreaAnimator.ResetTrigger("Show");
					workAreaAnimator.ResetTrigger("Playing");
					workAreaAnimator.SetTrigger("Hide");
					break;
				case WorkAreaState.Showing:
					workAreaAnimator.ResetTrigger("Hide");
					workAreaAnimator.ResetTrigger("Playing");
					workAreaAnimator.SetTrigger("Show");
					break;
				case WorkAreaState.Playing:
					workAreaAnimator.ResetTrigger("Show");
					workAreaAnimator.ResetTrigger("Hide");
					workAreaAnimator.SetTrigger("Playing");
					break;
			}
			workAreaState = state;
		}

		/// <summary>
		/// The list always holds Start, so a count above 1 means at least one placed piece; for
		/// example, Start alone gives WorkInProgress.
		/// </summary>
		public void UpdateWorkAreaPlayability() {
			print("!!!! count: " + puzzlePieceEnd.ParentPuzzlePieceList.Count);
			if(puzzlePieceEnd.ParentPuzzlePieceList.Count > 1) {
				workAreaAnimator.ResetTrigger("WorkInProgress");
				workAreaAnimator.SetTrigger("Playable");
			} else {
				workAreaAnimator.ResetTrigger("Playable");
				workAreaAnimator.SetTrigger("WorkInProgress");
			}
		}

		/// <summary>
		/// The clone goes into the same parent at the piece's recorded PreviousSiblingIndex, so the
		/// layout keeps a gap where the piece came from. OnDrag sets that index before calling
		/// here.
		/// </summary>
		public BasePuzzlePiece CreateGhost(BasePuzzlePiece piece) {
			BasePuzzlePiece ghost = Instantiate(piece.gameObject).GetComponent<BasePuzzlePiece>();
			ghost.SetAsGhost();
			ghost.transform.SetPositionAndRotation(piece.transform.position, Quaternion.identity);
			ghost.transform.SetParent(piece.transform.parent, false);
			ghost.transform.SetSiblingIndex(piece.PreviousSiblingIndex);
			ghost.name = "pieceGhost";
			return ghost;
		}

		/// <summary>
		/// The first call of a drag finds the piece under the pointer, either itself or a parent,
		/// records where it came from and creates the ghost. It then moves the real piece under
		/// rootDraggedPieces so it can follow the pointer. While dragging, the ghost moves to the
		/// first valid drop target found by a raycast; otherwise it returns to its default parent.
		/// </summary>
		public void OnDrag(BaseEventData evt) {
			PointerEventData pointerEvt = (PointerEventData)evt;
			EndPuzzlePiece newTarget = null;
			if(draggedPuzzlePiece == null) {
				if(pointerEvt.pointerCurrentRaycast.gameObject == null) {
					return;
				}
				BasePuzzlePiece piece = pointerEvt.pointerCurrentRaycast.gameObject.GetComponent<BasePuzzlePiece>();
				piece = (piece == null) ? pointerEvt.pointerCurrentRaycast.gameObject.GetComponentInParent<BasePuzzlePiece>() : piece;
				if(piece == null) {
					return;
				}
				SetWorkAreaState(WorkAreaState.Showing);
				draggedPuzzlePiece = piece;
				draggedPuzzlePiece.PreviousSiblingIndex = draggedPuzzlePiece.transform.GetSiblingIndex();
				isDraggedFromContainer = draggedPuzzlePiece.transform.parent == rootPuzzlePiecesContainer ? true : false;
				newTarget = isDraggedFromContainer ? puzzlePieceEnd : draggedPuzzlePiece.CornerPuzzlePiece;
				ghostPuzzlePiece = CreateGhost(draggedPuzzlePiece);
				draggedPuzzlePiece.transform.SetParent(rootDraggedPieces, false);
				draggedPuzzlePiece.OnDragStarted();
				RecursivelyUpdateLoopWidth();
			}
			if(pointerEvt.dragging) {
				List<RaycastResult> results = new List<RaycastResult>();
				//off set the raycasting to so its more in th tip of the finger
				pointerEvt.position += parameters.inputPositionOffset;
				EventSystem.current.RaycastAll(pointerEvt, results);

				// Scans from the last result down to index 1; results[0] is not examined. The
				// first EndPuzzlePiece that has a target layout group wins.
				for(int i = results.Count - 1; i > 0; i--) {
					newTarget = results[i].gameObject.GetComponent<EndPuzzlePiece>();
					if(newTarget != null && newTarget.GetTargetLayoutGroup() != null) {
						if(newTarget.name == "IfNearbyContainerCollider" && (isDraggedFromContainer)) {
							continue;
						}
						ghostPuzzlePiece.transform.SetParent(newTarget.GetTargetLayoutGroup().transform, false);
						// The exact type is compared, so only a CornerPuzzlePiece takes this
						// branch. It places the ghost at the sibling index of the corner's parent
						// piece, while other targets append the ghost.
						if(newTarget.GetType() == typeof(CornerPuzzlePiece)) {
							CornerPuzzlePiece corner = (CornerPuzzlePiece)newTarget;
							ghostPuzzlePiece.CornerPuzzlePiece.SetParentGroup(newTarget.GetTargetLayoutGroup(), newTarget.ParentPuzzlePieceList, puzzlePieceEnd);
							ghostPuzzlePiece.transform.SetSiblingIndex(corner.ParentPuzzlePiece.transform.GetSiblingIndex());
						} else {
							ghostPuzzlePiece.CornerPuzzlePiece.SetParentGroup(newTarget.GetTargetLayoutGroup(), newTarget.ParentPuzzlePieceList, newTarget);
						}
						List<BasePuzzlePiece> newPuzzleList = null;
						if(newTarget.LoopReference != null) {
							newPuzzleList = newTarget.LoopReference.PuzzlePieces;
						} else {
							newPuzzleList = puzzlePieceEnd.ParentPuzzlePieceList;
						}
						// Loop depth is 1 at the root and one more than the containing loop inside
						// it. It is set on both the dragged piece and the ghost because
						// RecursivelyUpdateLoopWidth orders loops by it.
						if(draggedPuzzlePiece.GetPieceType() == PuzzlePieceTypes.Loop) {
							((LoopPuzzlePiece)draggedPuzzlePiece).RecursivelySetLoopDepth(newTarget.LoopReference == null ? 1 : newTarget.LoopReference.LoopDepth + 1);
						}

						if(ghostPuzzlePiece.GetPieceType() == PuzzlePieceTypes.Loop) {
							((LoopPuzzlePiece)ghostPuzzlePiece).RecursivelySetLoopDepth(newTarget.LoopReference == null ? 1 : newTarget.LoopReference.LoopDepth + 1);
						}
						if(ghostPuzzlePiece.CornerPuzzlePiece.EndPuzzlePiece.name != "IfNearbyContainerCollider") {
							ghostPuzzlePiece.CornerPuzzlePiece.EndPuzzlePiece.transform.SetAsLastSibling();
						}
						ghostPuzzlePiece.CornerPuzzlePiece.EndPuzzlePiece.RefreshPuzzleList();
						// End is kept as the last child and Start as the first, so they stay at
						// the ends of the program whatever was inserted.
						puzzlePieceEnd.transform.SetAsLastSibling();
						puzzlePieceStart.transform.SetAsFirstSibling();
						puzzlePieceEnd.RefreshPuzzleList();

						RecursivelyUpdateLoopWidth();
						LayoutRebuilder.ForceRebuildLayoutImmediate(rootPuzzlePiecesContainerRectTransform);
						break;
					}
				}
				draggedPuzzlePiece.transform.SetPositionAndRotation(GetMousePosition(), Quaternion.identity);
			} else {
				// Without an active drag, palette pieces and pieces from the root layout fall back
				// to End; pieces inside a loop return to their own corner.
				if(isDraggedFromContainer || draggedPuzzlePiece.CornerPuzzlePiece.GetTargetLayoutGroup() == rootPuzzlePieceLayoutGroup) {
					newTarget = puzzlePieceEnd;
				} else {
					newTarget = draggedPuzzlePiece.CornerPuzzlePiece;
				}
				ghostPuzzlePiece.transform.SetParent(newTarget.GetTargetLayoutGroup().transform, false);
				if(newTarget.GetType() == typeof(CornerPuzzlePiece)) {
					CornerPuzzlePiece corner = (CornerPuzzlePiece)newTarget;
					ghostPuzzlePiece.CornerPuzzlePiece.SetParentGroup(newTarget.GetTargetLayoutGroup(), corner.ParentPuzzlePieceList, corner);
					ghostPuzzlePiece.transform.SetSiblingIndex(corner.ParentPuzzlePiece.transform.GetSiblingIndex());
				} else {
					ghostPuzzlePiece.CornerPuzzlePiece.SetParentGroup(newTarget.GetTargetLayoutGroup(), newTarget.ParentPuzzlePieceList, newTarget);
				}
				newTarget.transform.SetAsLastSibling();
				puzzlePieceStart.transform.SetAsFirstSibling();
				newTarget.RefreshPuzzleList();

				RecursivelyUpdateLoopWidth();
				draggedPuzzlePiece.transform.SetPositionAndRotation(GetMousePosition(), Quaternion.identity);
			}
		}

		/// <summary>
		/// Does nothing unless a drag made a ghost. The real piece takes over the ghost's parent
		/// and corner group, and the program and playability are then refreshed.
		/// </summary>
		public void OnEndDrag(BaseEventData evt) {
			PointerEventData pointerEvt = (PointerEventData)evt;
			if(ghostPuzzlePiece != null) {
				CornerPuzzlePiece cornerP = ghostPuzzlePiece.CornerPuzzlePiece;
				if(cornerP != null && cornerP.EndPuzzlePiece != null) {
					draggedPuzzlePiece.transform.SetParent(cornerP.GetTargetLayoutGroup().transform, false);
					if(cornerP.GetType() == typeof(CornerPuzzlePiece)) {
						CornerPuzzlePiece corner = (CornerPuzzlePiece)cornerP;
						draggedPuzzlePiece.CornerPuzzlePiece.SetParentGroup(cornerP.GetTargetLayoutGroup(), cornerP.ParentPuzzlePieceList, puzzlePieceEnd);
						draggedPuzzlePiece.transform.SetSiblingIndex(corner.ParentPuzzlePiece.transform.GetSiblingIndex());
					} else {
						draggedPuzzlePiece.CornerPuzzlePiece.SetParentGroup(cornerP.GetTargetLayoutGroup(), cornerP.ParentPuzzlePieceList, cornerP);
					}
				}
				// The ghost is detached before Destroy because Destroy is deferred; detaching
				// removes it from the layout this frame.
				ghostPuzzlePiece.transform.SetParent(null);
				Destroy(ghostPuzzlePiece.gameObject);
				draggedPuzzlePiece.OnDragFinished();
				if(draggedPuzzlePiece.CornerPuzzlePiece.EndPuzzlePiece != null && draggedPuzzlePiece.CornerPuzzlePiece.EndPuzzlePiece.name != "IfNearbyContainerCollider") {
					draggedPuzzlePiece.CornerPuzzlePiece.EndPuzzlePiece.transform.SetAsLastSibling();
				}
				puzzlePieceEnd.transform.SetAsLastSibling();
				puzzlePieceStart.transform.SetAsFirstSibling();
				// Clearing the dragged piece makes the next OnDrag start a new drag.
				draggedPuzzlePiece = null;
				puzzlePieceEnd.RefreshPuzzleList();
				UpdateWorkAreaPlayability();
				RecursivelyUpdateLoopWidth();
			}
		}

		/// <summary>
		/// A tap that is not a drag reopens a hidden work area.
		/// </summary>
		public void OnPointerUp(BaseEventData evt) {
			PointerEventData pointerEvt = (PointerEventData)evt;
			if(!pointerEvt.dragging && workAreaState == WorkAreaState.Hidden) {
				SetWorkAreaState(WorkAreaState.Showing);
			}
		}

		public void OnPressedGoButton() {
			// Runs on coroutineObject so that StopPlaying can stop it with StopAllCoroutines.
			coroutineObject.StartCoroutine(EnumStartInterpreter());
		}

		public void StopPlaying() {
			// Stops the interpreter mid-run, and with it the EnableInput(true) at its end, so
			// DelayedReset has to restore input.
			coroutineObject.StopAllCoroutines();
			coroutineObject.StartCoroutine(DelayedReset());
		}

		IEnumerator DelayedReset() {
			// Stops running tweens before waiting a frame and clearing the lines and the robot
			// state.
			iTween.Stop();
			yield return new WaitForEndOfFrame();
			float layoutWidth = GetLayoutWidth();
			EnableInput(true);
			foreach(Transform t in rootLines) {
				Destroy(t.gameObject);
			}
			linesImage.Clear();
			robotObject.SetTrigger("Idle");
			Reset();
			PlayWorkAreaWidthAnimation(layoutWidth, 0, 0.5f);
			SetWorkAreaState(WorkAreaState.Showing);
			yield return null;
		}

		/// <summary>
		/// Places a line at the robot's current position, with its pivot on the edge it grows from.
		/// For example, MoveRight uses pivot (0, 0.5) and grows rightward, and MoveLeft uses (1,
		/// 0.5) and grows leftward. The length animates from 0 to 124 at a thickness of 8.
		/// </summary>
		private void PlayAndInitLineAnimation(PuzzlePieceTypes type, float speed) {
			RectTransform line;
			Image tileObj = GetImageFromDictionary(robotRect.anchoredPosition);
			switch(type) {
				case PuzzlePieceTypes.MoveRight:
					line = PlaceLine(robotRect.anchoredPosition, new Vector2(0, 0.5f), new Vector2(0, 8f));
					PlayLineAnimation(0, 124f, speed, (float val) => {
						// Unity's null check is also true for a destroyed line, so clearing the
						// lines mid-animation does not break the callback.
						if(line != null) {
							line.sizeDelta = new Vector2(val, 8);
						}
					});
					break;
				case PuzzlePieceTypes.MoveLeft:
					line = PlaceLine(robotRect.anchoredPosition, new Vector2(1, 0.5f), new Vector2(0, 8f));
					PlayLineAnimation(0, 124f, speed, (float val) => {
						if(line != null) {
							line.sizeDelta = new Vector2(val, 8);
						}
					});
					break;
				case PuzzlePieceTypes.MoveUp:
					line = PlaceLine(robotRect.anchoredPosition, new Vector2(0.5f, 0), new Vector2(8, 0));
					PlayLineAnimation(0, 124f, speed, (float val) => {
						if(line != null) {
							line.sizeDelta = new Vector2(8, val);
						}
					});
					break;
				case PuzzlePieceTypes.MoveDown:
					line = PlaceLine(robotRect.anchoredPosition, new Vector2(0.5f, 1), new Vector2(8, 0));
					PlayLineAnimation(0, 124f, speed, (float val) => {
						if(line != null) {
							line.sizeDelta = new Vector2(8, val);
						}
					});
					break;
			}
		}

		/// <summary>
		/// iTween calls the update and complete methods by name on this gameObject. Only the latest
		/// callback is stored, so a newer line replaces the growth of an older one.
		/// </summary>
		private void PlayLineAnimation(float from, float to, float time, UnityAction<float> callback) {
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", from,
				"to", to,
				"time", time,
				"onupdate", "OnPlayLineAnimationUpdate",
				"onupdatetarget", gameObject,
				"oncomplete", "OnPlayLineAnimationCompleted",
				"oncompletetarget", gameObject,
				"EaseType", iTween.EaseType.easeInOutQuad
			));
			lineAnimCallback = callback;
		}

		private void OnPlayLineAnimationUpdate(float val) {
			if(lineAnimCallback != null) {
				lineAnimCallback(val);
			}
		}

		private void OnPlayLineAnimationCompleted() {
			lineAnimCallback = null;
		}

		/// <summary>
		/// The value animates the left padding of the root piece layout. For example, from 0 to
		/// layoutWidth slides the program across, and no complete handler is set.
		/// </summary>
		public void PlayWorkAreaWidthAnimation(float from, float to, float time = 0.5f) {
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", from,
				"to", to,
				"time", time,
				"onupdate", "OnWorkAreaWidthAnimationUpdate",
				"onupdatetarget", gameObject,
				"oncompletetarget", gameObject,
				"EaseType", iTween.EaseType.easeInOutQuad
			));
		}

		private void OnWorkAreaWidthAnimationUpdate(float val) {
			rootPuzzlePieceLayoutGroup.padding.left = Mathf.RoundToInt(val);
			LayoutRebuilder.ForceRebuildLayoutImmediate(rootPuzzlePieceRectTransform);
		}

		/// <summary>
		/// Starts at 550, then subtracts 46.5 for each Start or move piece and half the width of
		/// each loop. For example, Start plus two moves gives 550 − 3 × 46.5 = 410.5. Children that
		/// have no BasePuzzlePiece, or are of another type, subtract nothing.
		/// </summary>
		private float GetLayoutWidth() {
			float width = 550.0f;
			foreach(Transform t in rootPuzzlePieceLayoutGroup.transform) {
				BasePuzzlePiece piece = t.GetComponent<BasePuzzlePiece>();
				if(piece != null) {
					switch(piece.GetPieceType()) {
						case PuzzlePieceTypes.Start:
						case PuzzlePieceTypes.MoveUp:
						case PuzzlePieceTypes.MoveRight:
						case PuzzlePieceTypes.MoveDown:
						case PuzzlePieceTypes.MoveLeft:
							width -= 46.5f;
							break;
						case PuzzlePieceTypes.Loop:
							LoopPuzzlePiece loopPiece = (LoopPuzzlePiece)piece;
							width -= loopPiece.GetWidth() / 2.0f;
							break;
					}
				}
			}
			return width;
		}

		/// <summary>
		/// Returns the deepest loop nesting under pieces, counted from height. For example, a loop
		/// inside a loop gives 2 when starting at 0, and a list with no loops returns height
		/// unchanged.
		/// </summary>
		public int GetTreeHeight(List<BasePuzzlePiece> pieces, int height) {
			int maxHeight = height;
			for(int i = 0; i < pieces.Count; i++) {
				if(pieces[i].GetPieceType() == PuzzlePieceTypes.Loop) {
					LoopPuzzlePiece loopPiece = (LoopPuzzlePiece)pieces[i];
					int innerHeight = GetTreeHeight(loopPiece.PuzzlePieces, height + 1);
					maxHeight = innerHeight > maxHeight ? innerHeight : maxHeight; 
				}
			}
			return maxHeight;
		}

		/// <summary>
		/// Lines are parented under rootLines so they can be destroyed together, and their Images
		/// are kept for recolouring after a run.
		/// </summary>
		private RectTransform PlaceLine(Vector2 anchoredPosition, Vector2 pivot, Vector2 sizeDelta) {
			RectTransform rect = Instantiate(parameters.prefabOneStrokeLine, Vector3.zero, Quaternion.identity).GetComponent<RectTransform>();
			rect.anchoredPosition = anchoredPosition;
			rect.transform.SetParent(rootLines, false);
			rect.sizeDelta = sizeDelta;
			rect.pivot = pivot;
			linesImage.Add(rect.GetComponent<Image>());
			return rect;
		}

		/// <summary>
		/// Sorting by descending LoopDepth updates deeper loops before the loops that contain them.
		/// Each loop also resets to default sprites sized for its nesting height.
		/// </summary>
		private void RecursivelyUpdateLoopWidth() {
			List<LoopPuzzlePiece> sortedLoopList = loopPuzzlePieceList.OrderByDescending(x => x.LoopDepth).ToList();
			sortedLoopList.ForEach((loop) => {
				loop.UpdateTranformWidth();
				int height = GetTreeHeight(loop.PuzzlePieces, 0);
				loop.SetBasePartSprites(parameters.GetLoopSprite(PieceColorState.Default, height), parameters.GetLoopOffset(height), parameters.GetLoopImageHeight(height), parameters.GetLoopPadding(height));
			});
			LayoutRebuilder.ForceRebuildLayoutImmediate(rootPuzzlePieceRectTransform);
		}

		/// <summary>
		/// Hides the canvas and also blocks input, unlike EnableInput, which leaves alpha alone.
		/// </summary>
		private void SetCanvasGroupsVisible(bool isVisible) {
			gameCanvasGroup.alpha = isVisible ? 1f : 0f;
			gameCanvasGroup.blocksRaycasts = isVisible;
			gameCanvasGroup.interactable = isVisible;
		}

		private void EnableInput(bool enabled) {
			gameCanvasGroup.blocksRaycasts = enabled;
			gameCanvasGroup.interactable = enabled;
		}

		/// <summary>
		/// Adds the same inputPositionOffset used in the raycast, so the dragged piece is drawn
		/// where drop targets are hit-tested.
		/// </summary>
		public Vector3 GetMousePosition() {
			Vector2 localPos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(gameCanvas.transform as RectTransform, Input.mousePosition + new Vector3(parameters.inputPositionOffset.x, parameters.inputPositionOffset.y), gameCamera, out localPos);
			return gameCanvas.transform.TransformPoint(localPos);
		}
	}
}

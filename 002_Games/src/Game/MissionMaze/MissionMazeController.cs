/*
 * Builds a maze puzzle from question data: board cells and a row of turn instructions go into UI
 * grids, and a mouse is placed on the Start cell. LoadQuestion clears the old board, builds the
 * cells and instructions, and then places the mouse in a coroutine one frame later, once the
 * layout has positioned the cells. Clicking a cheese cell runs the mouse through the instructions.
 * Each move slides it along its current direction and each instruction turns it. The cell where it
 * stops is then compared with the clicked one to decide the answer. moveDirection and
 * currentCellX/Y are the shared state that every step reads and rewrites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Game.MissionMaze{
	public class MissionMazeController : IGameController {
		/// <summary>
		/// Total time budget for a run; CalcWaitTime divides it by the number of moves
		/// (instructions plus one) before clamping.
		/// </summary>
		[SerializeField] private float maxMovingTime = 5f;					// 実行時間の最大値。
		[SerializeField] private GameObject boardField;						// 問題盤GameObject。
		[SerializeField] private GameObject boardBackground;				// 背景画像付きの問題盤GameObject。
		[SerializeField] private GameObject instructionBox;					// 命令盤GameObject。
		[SerializeField] private GameObject instructionPrefab;				// 命令Prefab。
		[SerializeField] private GameObject cellPrefab;						// マス目Prefab。
		[SerializeField] private GameObject mousePrefab;					// マウスGameObject。

		private MouseController mouse;										// マウスのスクリプト
		private InstructionHandler[] instructions;							// 命令を格納する配列
		private InstructionHandler currentInstruction;						// 現在の命令
		/// <summary>
		/// Indexed [column, row] with row 0 at the top, which is why a positive y direction lowers
		/// the row index in FindNextTarget.
		/// </summary>
		private CellHandler[,] cellBoard;									// 問題盤を格納する二次元配列
		private List<CellHandler> cheeseCells = new List<CellHandler>();	// もう一つの選択肢があるかを調べる配列
		private float cellSize;												// マス目の大きさ
		private int rowSize;													// 行数
		private int columnSize;												// 列数
		private int currentCellX;											// マウスが位置するマス目のx座標
		private int currentCellY;											// マウスが位置するマス目のy座標
		/// <summary>
		/// Unit vector with y pointing up on screen, (0,0) until a direction is read; the same
		/// dictionary object is passed to MouseController, which reads it while it animates.
		/// </summary>
		private Dictionary<string, int> moveDirection = new Dictionary<string, int>{	// 現在の向きをxとyの座標で表したもの(例 x = 0,y = 1 は上向き)
			{"x",0},
			{"y",0},
		};

		/// <summary>
		/// Keys cover only 3–8 rows and 3–18 columns; CreateField indexes both tables directly, so
		/// a board outside these ranges throws KeyNotFoundException.
		/// </summary>
		private Dictionary<int, float> cellSizeByRow = new Dictionary<int, float>{	// 行数に応じて一つ一つのマス目の大きさを変える
			{3,190},
			{4,150},
			{5,120},
			{6,100},
			{7,85},
			{8,75},
		};

		private Dictionary<int, float> cellSizeByColumn = new Dictionary<int, float>{	// 列数に応じて一つ一つのマス目の大きさを変える。
			{3,208},
			{4,208},
			{5,208},
			{6,208},
			{7,178},
			{8,155},
			{9,138},
			{10,125},
			{11,113},
			{12,104},
			{13,96},
			{14,89},
			{15,83},
			{16,78},
			{17,73},
			{18,70},
		};

		/// <summary>
		/// The old board must be cleared before new children are added to the same parents, and the
		/// mouse is placed by a coroutine because cell positions are only set after the layout
		/// pass.
		/// </summary>
		public override void LoadQuestion (Dictionary<string, object> question) {
			base.LoadQuestion (question);
			ResetAllElement ();
			CreateField ();
			StartCoroutine (CreateMouse ());
		}

		/*
		 * 次の問題が表示されたときに問題盤と命令盤の中身を空にする
		 */
		void ResetAllElement () {
			if (boardField == null || boardField.transform.childCount == 0) {
				return;
			}
			ObjectCreator.DestroyAllChild (boardField.gameObject);
			ObjectCreator.DestroyAllChild (instructionBox);
			// Destroying all children also removed the background, so it is created again as the
			// board's first child.
			ObjectCreator.CreateInObject (boardField, boardBackground);
			cheeseCells.Clear ();
		}

		/*
		 * Jsonで受け取ったIList型のデータをstring[]型に変換する。
		 * (例：
		 * 	IList boardList = [start, none, goal]
		 * 		↓
		 * 	string[] boardData = {"start", "none", "goal"}
		 * )
		 */
		string[] ToStringFromJson (IList<object> boardList) {
			// Joining with commas and splitting again flattens the list, so an entry holding one
			// comma-separated row yields one string per cell; an empty list gives a single empty
			// string.
			string arrays = string.Empty;
			foreach (var list in boardList) {
				arrays += Convert.ToString(list) + ',';
			}
			arrays = arrays.TrimEnd (',');
			return arrays.Split (',');
		}

		/*
		 * moveDirectionを初期化または初めの向きを変更する。
		 */
		void SetMoveDirectionFromJson (string md) {
			// An unrecognized code keeps the previous question's direction, or (0,0) on the first
			// load.
			switch (md) {
			case "u":
				moveDirection ["x"] = 0;
				moveDirection ["y"] = 1;
				break;
			case "d":
				moveDirection ["x"] = 0;
				moveDirection ["y"] = -1;
				break;
			case "r":
				moveDirection ["x"] = 1;
				moveDirection ["y"] = 0;
				break;
			case "l":
				moveDirection ["x"] = -1;
				moveDirection ["y"] = 0;
				break;
			default:
				break;
			}
		}

		/*
		 * Jsonで受け取ったIList型のデータを問題盤と命令盤に表示する。
		 */
		void CreateField () {
			IList<object> boardList = nextQuestion ["board"] as List<object>;					// nextQuestionからIList型で問題盤に表示すstring型のデータを受け取る。
			IList<object> instructionList = nextQuestion ["instruction"] as List<object>;		// nextQuestionからIList型で命令盤に表示するstring型のデータを受け取る。
			var boardData = ToStringFromJson (boardList);								// ↑の二つをToStringFromJsonでstring[]型に変換する。
			var instructionData = ToStringFromJson (instructionList);					// ↑の二つをToStringFromJsonでstring[]型に変換する。
			SetMoveDirectionFromJson (nextQuestion ["firstDirection"] as string);		// nextQuestionから初めの向きの情報をstring型で受け取ってmoveDireを初期化(SetMoveDirectionFromJsonを参照)。

			// Each board entry is one row; e.g. 3 entries of "start,move,cheese" give 9 cells,
			// rowSize 3 and columnSize 9 / 3 = 3.
			rowSize = boardList.Count;												// 問題盤の要素数から問題盤の2次元配列の行の要素数を決める。
			columnSize = boardData.Length / rowSize;								// 問題盤の要素数と行の要素数から問題盤の2次元配列の列の要素数を決める。

			// The smaller table size wins so the grid fits both ways; for 3 rows and 3 columns
			// that is min(190, 208) = 190.
			cellSize = cellSizeByRow [rowSize] < cellSizeByColumn [columnSize] ? cellSizeByRow [rowSize] : cellSizeByColumn [columnSize];	// 行と列のうち小さいほうの数に応じて一つ一つのマス目のサイズを決める。
			boardField.GetComponent<GridLayoutGroup> ().cellSize = new Vector2 (cellSize, cellSize);																		// 問題盤のマス目の大きさの初期化。
			boardField.GetComponent<GridLayoutGroup> ().constraintCount = columnSize;																						// boardFieldが列の最大数を超えて右にずれないように。
			cellBoard = new CellHandler[columnSize, rowSize];								// 問題盤の2次元配列を生成する

			instructions = new InstructionHandler[instructionData.Length];					// 命令盤の要素数から命令盤の配列の要素数を決める。

			// Cells are created in row-major order, so index i maps to column i % columnSize and
			// row i / columnSize; with 3 columns, i = 7 is column 1, row 2.
			for (int i = 0; i < boardData.Length; i++) {									// 問題盤に表示
				CreateCells (boardData [i], i % columnSize, i / columnSize);
			}
			for (int i = 0; i < instructionData.Length; i++) {								// 命令盤に表示
				CreateInstructions (instructionData [i], i);
			}
			instructions [instructionData.Length - 1].HideRightLine ();						// 命令盤を見やすくするため
		}

		/*
		 * Jsonで受け取ったIList型のデータを問題盤に表示する。
		 */
		void CreateCells (string cellType, int column, int row) {
			CellHandler cell = ObjectCreator.CreateInObject (boardField, cellPrefab).GetComponent<CellHandler> ();	// 問題盤にcellPrefabを生成しCellHandlerを取得する。
			cellBoard [column, row] = cell;							// CellHandlerを問題盤の位置と合わせて格納する。
			cell.gameObject.name = column + "," + row;				// ゲームのバグを減らすため(多分要らない)
			cell.SetCell (this, cellType, cellSize);				// セルのスクリプトに問題盤のスクリプトと自分自身の情報を引き渡す。

			if (cell.Cell != CellType.Cheese) {						// cellがチーズの場合、クリック時のイベントを生成する。
				return;
			}
			cheeseCells.Add (cell);
			// The lambda captures this cell, so each cheese button answers with itself; while an
			// answer is already playing, StartAnswerAnimation ignores the click, but the selection
			// marks still move.
			cell.CellButton.onClick.AddListener (() => {			// クリックしたら正解か不正解かを表示し、選択肢の画像を変えるメソッドを呼び出し、回答を提出する。
				for (int i = 0; i < cheeseCells.Count; i++) {		// 先にもう一度クリックされたらSelectイメージを非表示にする
					cheeseCells [i].ClickedCheeseCell (false);
				}
				cell.ClickedCheeseCell (true);						// クリックされた選択肢のSelectイメージを表示する。
				StartCoroutine (StartAnswerAnimation (cell));		// 答えのアニメーションを開始。
			});
		}

		/*
		 * Jsonで受け取ったIList型のデータを命令盤に表示する。
		 */
		void CreateInstructions (string instructionType, int index) {
			InstructionHandler instruction = ObjectCreator.CreateInObject (instructionBox, instructionPrefab).GetComponent<InstructionHandler> ();	// 命令盤にinstructionPrefabを生成しInstructionHandlerを取得する
			instructions [index] = instruction;							// InstructionHandlerを命令盤の列数と合わせて格納する。
			instruction.gameObject.name = index.ToString ();			// ゲームのバグを減らすため(多分要らない)
			instruction.SetType (instructionType);						// 命令のスクリプトに命令盤の情報を引き渡す。
		}

		/*
		 * マウスを問題盤に生成し、マス目に合わせた大きさにする。
		 */
		IEnumerator CreateMouse () {
			yield return new WaitForEndOfFrame ();	// 問題盤の大きさを調整して、マス目のサイズを決める。
			mouse = ObjectCreator.CreateInObject (boardField, mousePrefab).GetComponent<MouseController> ();	// 問題盤にmousePrefabを生成しMouseControllerを取得する。
			// Scans rows top to bottom; if several cells are Start, the last one found sets the
			// mouse's position and currentCellX/Y.
			for (int i = 0; i < rowSize; i++) {				// 問題盤の全てのマス目をスタート地点CellがあるかをcellTypeによって検索する
				for (int j = 0; j < columnSize; j++) {
					if (cellBoard [j, i].Cell == CellType.Start) {	// CellHandlerの中にあるcellTypeで判定する。
						Vector3 pos = cellBoard [j, i].GetComponent<RectTransform> ().localPosition;	// マウスの位置を探したCellの位置にする。
						mouse.SetStartPosition (pos, cellSize);											// マウスのスクリプトで位置とマス目の大きさをを変更する。
						mouse.ChangeMouseRotation (moveDirection);													// MouseControllerで画像を今の向きにあうように変更する(moveDirectionの初期値(上向き)によって)。
						currentCellX = j;												// Mouseのいる問題盤を記憶する変数の初期化
						currentCellY = i;
					}
				}
			}
		}

		/*
		 * 回答イメージアニメーションを再生する。
		 * 途中で命令通りに行けない場合や、Mouseが何かに当たった場合はアニメーションを中断し、
		 * 正解か不正解かを判定する。
		 * <param name="clickedCell">関数を呼び出したCell</param>
		 */
		IEnumerator StartAnswerAnimation (CellHandler clickedCell) {
			if (answering) {					// アニメーションが再生中の場合は何もせず終了。
				yield break;
			}
			answering = true;					// 再生中はtrue
			OnClickAnswer ();					// Quizmanagerにクリックされた(特に変わらないかも)
			yield return new WaitForSeconds (0.7f);
			// Runs instructions.Length + 1 moves; e.g. 2 instructions give move, turn, move, turn,
			// move, so the final pass moves without reading an instruction.
			for (int i = 0; i <= instructions.Length; i++) {	// 命令の数だけアニメーションを繰り返す。

				yield return ShowMouseAnimation ();			// マウスの移動アニメーション(途中で命令通りに進めない場合アニメーションを止める)再生。
				if (i != instructions.Length) {

					yield return instructions [i].FlashingFrame (instructions.Length);	// 止まっていなかったら命令の方向を変更する。
					UpdateMoveDirection (i);		// 命令で今の向きを変更する。
					mouse.ChangeMouseRotation (moveDirection);
				}
			}
			yield return new WaitForSeconds (0.3f);
			// The answer is wherever the moves left currentCellX/Y, and the click is correct only
			// if it was that same cell object.
			CellHandler correctCell = cellBoard [currentCellX, currentCellY];		// 正解と思われるマス目を特定する。
			bool result = correctCell == clickedCell;			// 正解と思われるマス目と押されたCellを比べ、正解か不正解かを判定する。
			correctCell.ShowAnswerImage (result);				// 判定に応じて画像を表示。
			mouse.gameObject.SetActive (false);
			yield return SubmitAnswer (result, null);			// 回答を提出。

		}

		/*
		 * マウスを命令通りに移動させながら、画面を表示する。
		 * この関数を呼び出すたびに1つのマス目を移動したことにする。
		 * <returs>次に進むCellの位置。</returns>
		 */
		IEnumerator ShowMouseAnimation () {

			// If the slide would leave the board, FindNextTarget returns the current cell and the
			// mouse stays put for this step.
			int[] nextCellNum = FindNextTarget (currentCellX, currentCellY, moveDirection ["x"], moveDirection ["y"]);	// 次に行く予定のCellを特定する
			CellHandler nextCell = cellBoard [nextCellNum [0], nextCellNum [1]];	// CellHandlerを格納する変数。
			Vector3 nextPos = cellBoard [nextCellNum [0], nextCellNum [1]].GetComponent<RectTransform> ().localPosition;	// 次に行く予定のCellのTransformを保存する。

			// wait timeを決める
			float waitTime = CalcWaitTime(nextCellNum);

			mouse.ChangeMousePosition (nextPos, waitTime);			// mouseを動かし、waitTimeだけ待つ。
			StartCoroutine(mouse.MoveMouseImage (moveDirection, waitTime));

			// The sprite coroutine is not awaited, and the position is committed before the wait,
			// so only the wait below paces the next step.
			currentCellX = nextCellNum [0];						// 画面に表示されているものと位置を合わす。
			currentCellY = nextCellNum [1];

			yield return new WaitForSeconds (waitTime);			// waitTimeだけ待つ。
		}

		float CalcWaitTime(int[] nextCellNum){

			// wait timeの仮決め
			float waitTime = maxMovingTime / (instructions.Length + 1);
			// Base time per move is maxMovingTime / (instructions + 1), capped at 1.5 s; with 5 s
			// and 4 instructions it is 1.0 s.
			if (waitTime > 1.5f) {				// wait timeの最大値
				waitTime = 1.5f;
			}

			// 最短ルートを取得する
			int deltaX = Mathf.Abs(currentCellX - nextCellNum [0]);
			int deltaY = Mathf.Abs(currentCellY - nextCellNum [1]);
			// Moves run along one axis, so the larger delta is the number of cells crossed.
			int minMove = Mathf.Max (deltaX, deltaY);

			// 1マスごとにかかる時間を調べる
			float timePerOne = waitTime / (float)minMove;

			// Keeps 0.05–0.2 s per cell; e.g. 1.0 s over 2 cells is 0.5 s per cell, so waitTime
			// becomes 0.4 s, then 0.28 s with more than 3 instructions. With no movement minMove
			// is 0, the division gives infinity, and waitTime ends as 0.
			if (timePerOne > 0.2) {																// 1マスあたりにかかる時間の最大が0.2秒
				waitTime = minMove * 0.2f;
			} else if(timePerOne < 0.05){														// 1マスあたりにかかる時間の最小が0.05秒
				waitTime =  minMove * 0.05f;
			}
			if(instructions.Length > 3){		// 命令の数が増えると、時間もそれに合わせて徐々に長くする。けど長い時間はいらない
				waitTime = waitTime * 0.7f;
			}
			return waitTime;
		}

		/*
		 * 次に行く予定のCellを決める。
		 * 行く途中にもチーズがあった場合はチーズで止まる。
		 * <param name="x">現在のマウスのあるCellの行数。</param>
		 * <param name="y">現在のマウスのあるCellの列数。</param>
		 * <param name="dx">移動する方向を確認するCellの行数では</param>
		 * <param name="dy">移動する方向を確認するCellの列数では</param>
		 * <returns>次に行く位置</returns>
		 */
		int[] FindNextTarget (int x, int y, int dx, int dy) {
			int[] nextPosMove = new int[2];
			// Scanning starts one step ahead, and dy is subtracted because rows grow downward;
			// from (1,2) facing up, the first cell checked is (1,1).
			int nx = x + dx;
			int ny = y - dy;
			// The scan steps over every non-Move cell until it reaches a Move or Cheese cell;
			// past the board edge the mouse stays where it is.
			while (!CheckCell (nx, ny, CellType.Move)) {			// 問題盤からはみ出る、もしくはスタート位置だった場合は何もしない。もしチーズがあったらそこまでに進める。
				if (CheckCell (nx, ny, CellType.Cheese)) {
					break;
				}
				if (CheckCell (nx, ny, CellType.Move)) {			// もしCellがあったら(Moveは上書きされない)
					break;
				}
				// Returns the starting coordinates, not the last in-board cell, so a slide that
				// runs off the edge cancels the whole step.
				if (nx < 0 || columnSize <= nx || ny < 0 || rowSize <= ny) {
					return new int[] { x, y };
				}
				nx += dx;		// 移動する
				ny -= dy;
			}
			nextPosMove [0] = nx;
			nextPosMove [1] = ny;
			return nextPosMove;
		}

		/*
		 * 問題盤のマス目の中にcellTypeに該当するセルがないかを調べる
		 * <param name="x">調べるCellの行数。</param>
		 * <param name="y">調べるCellの列数。</param>
		 * <param name="cellType">調べるCellの属性。</param>
		 * <returns>cellTypeに該当するセルがあったらtrue。</returns>
		 */
		bool CheckCell (int x, int y, CellType cellType) {
			if (0 <= x && x < columnSize && 0 <= y && y < rowSize) {
				return cellBoard [x, y].Cell == cellType;
			}
			return false;
		}

		/*
		 * 現在の命令情報をもとにMouseControllerで画像を変更する。
		 * もしそのままの方向でも同じ画像のインデックス番号を取得する
		 * (下もしくは上しか移動出来ないときに、下もしくは上を向く命令がきたら上もしくは下を向く画像にしたいので)。
		 * <param name="nextInstructionNum">実行する命令のnum</param>
		 */
		void UpdateMoveDirection (int nextInstructionNum) {
			InstructionHandler instruction = instructions [nextInstructionNum];	// 次の命令のInstructionHandlerを取得する、
			// Copies are needed because Right and Left write moveDirection["x"] before computing
			// y.
			int x = moveDirection ["x"];										// 今の向きを変数に代入する。moveDirectionの値が最後に実行するnextInstructionと一緒になるため
			int y = moveDirection ["y"];
			// Turns are relative to the mouse: facing up (0,1), Right gives (1,0); facing down
			// (0,-1), Right gives (-1,0). Back negates only the moving axis.
			if (moveDirection ["x"] == 0) {					// 上もしくは下を向いているとき
				switch (instruction.Instruction ()) {		// 次の命令が何かを取得し正確な値を入れていく
				case InstructionType.Forward:
					moveDirection ["x"] = x;
					moveDirection ["y"] = y;
					break;
				case InstructionType.Back:
					moveDirection ["x"] = x;
					moveDirection ["y"] = y * -1;
					break;
				case InstructionType.Right:
					moveDirection ["x"] = y;
					moveDirection ["y"] = x;
					break;
				case InstructionType.Left:
					moveDirection ["x"] = y * -1;
					moveDirection ["y"] = x;
					break;
				}
			} else if (moveDirection ["y"] == 0) {			// 右もしくは左を向いているとき
				switch (instruction.Instruction ()) {		// 次の命令が何かを取得し正確な値を入れていく
				case InstructionType.Forward:
					moveDirection ["x"] = x;
					moveDirection ["y"] = y;
					break;
				case InstructionType.Back:
					moveDirection ["x"] = x * -1;
					moveDirection ["y"] = y;
					break;
				case InstructionType.Right:
					moveDirection ["x"] = y;
					moveDirection ["y"] = x * -1;
					break;
				case InstructionType.Left:
					moveDirection ["x"] = y;
					moveDirection ["y"] = x;
					break;
				}
			}
		}
	}

}

/*
 * Runs a push-block maze: the player walks a square grid of tiles and pushes moai, and is stopped
 * by walls and by other moai. LoadQuestion flattens the maze strings into one cell list, adds
 * border walls and creates the tiles. Two end-of-frame coroutines then place the player and the
 * moai on the laid-out tile positions. For each input, Move decides whether the player bounces,
 * walks or pushes. Each move that goes ahead appends every piece's position to undo histories, and
 * Undo pops them together. Reaching the goal leads to NextChangedQuestion, which submits a correct
 * answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.MoaiMaze {
	public class MoaiMazeController : IGameController {

		// マス目プレハブ
		[SerializeField]GameObject tileObj;
		// モアイプレハブ
		[SerializeField]GameObject moaiObj;
		// 迷路が描画されるコンテンツ
		[SerializeField]GameObject maze;
		// プレイヤー、モアイの画像を配置するLayoutGroup
		[SerializeField]GameObject horizontalLayout;
		// マス目の並びを定義するLayoutGroup
		[SerializeField]UnityEngine.UI.GridLayoutGroup mazeLayout;
		// プレイヤー自身のスクリプト
		[SerializeField]MoaiMazePlayer playerController;
		// モアイ同士の重なり順を修正するときに使うTransform
		[SerializeField]Transform playerTransform;
		// モアイ自身のスクリプトを格納する配列
		MoaiMazeMoai[] moaiController;
		// マス目自身のスクリプトを格納する配列
		MoaiMazeTile[] tileController;
		// 迷路を配置するマス目を格納する配列
		GameObject[] tile;
		// モアイを格納する配列
		GameObject[] moai;

		// Tileのサイズ(正方形とする)
		float cellSize;
		// 迷路の大きさ
		float mazeSize = 800.0f;
		// 列数の最大値
		int maxColSize;
		// マス目の総数
		int mazeNum;
		// プレイヤーの現在のマス目
		int playerTile;
		// ゴールのマス目
		int goalTile;
		// 問題に出現しているモアイの数
		int numOfMoai;
		// プレイヤーが行こうとしているマスに存在するモアイ
		int existMoaiTile;
		// プレイヤーが移動したいと思っているマス目
		int playerNextTile;
		// プレイヤーが移動したことに伴って移動を余儀なくされたモアイ
		int moaiNextTile;
		// ボタンを長押しして入力の1フレームめかを判定するためのフラグ	true:押し続けているフレームと判定
		bool isPressing =  false;
		// 壁、マス目のSortingOrderをTransform間で揃えるために記録する変数
		int wallSortingOrder;
		// プレイヤーとモアイのSortingOrderをTransform間で揃えるために記録する変数
		int playerSortingOrder;
		// プレイヤー、モアイの移動をUndoした時の記録を取るスクリプト、配列、インスタンス
		MoaiMazeUndo[] moaiUndoController;
		[SerializeField] MoaiMazeUndo playerUndoController;
		// プレイヤー、モアイの移動速度
		float speed;
		// モアイの初期位置のマス目の番号を格納するリスト
		List<int> moaiTile = new List<int>();

		/**
		 * 新しく問題を読み込む時に前の問題を削除し、
		 * 新しい問題をセットする。
		 */
		public override void LoadQuestion(Dictionary<string, object> question) {
			base.LoadQuestion (question);
			DestroyPreviousObjects ();
			wallSortingOrder = 0;
			playerSortingOrder = 0;
			// Each entry is a comma-separated row; every cell holding "|" or "_" raises
			// wallSortingOrder, and player and moai are drawn one above that count.
			IList<object> editedData = nextQuestion ["maze"] as List<object>;
			IList<string> planeData = new List<string>();
			for (int i = 0; i < editedData.Count; i++) {
				string[] stringArray = editedData [i].ToString ().Split (',');
				for (int k = 0; k < stringArray.Length; k++) {
					if (stringArray [k].Contains ("|") || stringArray [k].Contains ("_")) {
						wallSortingOrder++;
					}
					playerSortingOrder = wallSortingOrder + 1;
					planeData.Add(stringArray[k]);
				}
			}
			// The grid is taken as square: 25 cells give maxColSize 5 and cellSize 800 / 5 = 160;
			// the square root is truncated for other counts.
			mazeNum = planeData.Count;
			// A separate array, so the border markers added next change only the item strings,
			// while planeData keeps the raw cells used for sorting order.
			string[] editedData2 = new string[mazeNum];
			for (int i = 0; i < mazeNum; i++) {
				editedData2 [i] = ((object)planeData [i]).ToString ();
			}
			maxColSize = ((int)Math.Sqrt ((double)mazeNum));
			cellSize = mazeSize / maxColSize;
			MakeEdgeWall (editedData2);
			MakeMazeTile (cellSize, mazeNum, maxColSize, maze, editedData2, planeData);
			// Speed depends on maxColSize computed above, and the placement coroutines wait a
			// frame so tile positions are laid out first.
			SetSpeed ();
			StartCoroutine(SetMoaiTransform ());
			StartCoroutine(SetPlayerTransform ());
		}

		/**
		 * レイアウトグループの情報を加えて、マス目をオブジェクト化する
		 * @param {double} cellSize - マス目の大きさ
		 * @param {int} mazeNum - 形成する迷路の総マスの数
		 * @param {int} maxColSize - 迷路の変の長さ
		 * @param {GameObject} maze - 迷路が配置される場
		 * @param {string[]} editedData - 迷路のデータが記入してある配列
		 */
		void MakeMazeTile(float cellSize, int mazeNum, int maxColSize, GameObject maze, string[] editedData, IList<string> planeData) {
			mazeLayout.constraintCount = maxColSize;
			mazeLayout.cellSize = new Vector2 (cellSize, cellSize);
			tile = new GameObject[mazeNum];
			tileController = new MoaiMazeTile[mazeNum];

			for (int i = 0; i < mazeNum; i++) {
				tile [i] = Instantiate (tileObj, Vector3.zero, Quaternion.identity);
				tile [i].transform.SetParent (maze.transform, false);
				tileController [i] = tile [i].GetComponent<MoaiMazeTile> ();
				tileController [i].SetController (this);
				tileController [i].SetTileNum (i);
				tileController [i].SetItem (editedData [i]);
				tileController [i].SetSortingOrder (planeData[i], wallSortingOrder);
			}
			// Read after every tile has been set up, so it counts the positions added through
			// SetMoaiTile during that loop.
			numOfMoai = moaiTile.Count;
		}

		// MoaiMazeTileのスクリプトでひっかかった、プレイヤーの初期位置を渡すための関数
		public void SetPlayerTile(int tileNum) {
			playerTile = tileNum;
		}
		// MoaiMazeTileのスクリプトでひっかかった、モアイの初期位置を渡すための関数
		public void SetMoaiTile(int tileNum) {
			moaiTile.Add(tileNum);
		}
		// MoaiMazeTileのスクリプトでひっかかった、ゴールの初期位置を渡すための関数
		public void SetGoalTile(int goalNum) {
			goalTile = goalNum;
		}
		public void SetWallSortingOrder(int so) {
			wallSortingOrder = so;
		}
		void SetSpeed() {
			// Larger grids move faster: 3 or 4 columns take 0.3 s per step, 5 take 0.25, 6 take
			// 0.2, 7 take 0.15, and any other size 0.1.
			switch (maxColSize) {
			case 3:
			case 4:
				speed = 0.3f;
				break;
			case 5:
				speed = 0.25f;
				break;
			case 6:
				speed = 0.2f;
				break;
			case 7:
				speed = 0.15f;
				break;
			default:
				speed = 0.1f;
				break;
			}
		}
		// 新しい問題にする前に、前の問題で使っていたオブジェクトを削除する
		void DestroyPreviousObjects() {
			playerController.gameObject.SetActive (false);
			// Only the player's history is cleared; each moai's history lives on its own object,
			// which is destroyed below and rebuilt.
			playerUndoController.way.Clear ();
			// Transform maze の子要素:Tileのスクリプト全部を削除する
			for (int i = 0; i < maze.transform.childCount; i++) {
				Destroy (maze.transform.GetChild (i).gameObject);
			}
			// moaiの初期座標は最初に追加したLisetのデータを使いたいので、Listで作成した
			// Lisetを新しい問題が作成される前に消しておかないと、その問題に関係ないデータがLisetにもう入っている可能性がある
			// Lisetの中身を消すためにClear関数を使用している
			for (int i = 0; i < numOfMoai; i++) {
				Destroy (moai [i]);
			}
			moaiTile.Clear ();
		}
		// 迷路の端に壁を作る
		void MakeEdgeWall(string[] wallarray) {
			// For an n-wide grid, each pass marks one cell on each border: i gets "t", i × n gets
			// "l", the row's last cell gets "|", and n × n − (i + 1) gets "_". For n = 3 and i = 0
			// that is cells 0, 0, 2 and 8.
			for (int i = 0; i < maxColSize; i++) {
				wallarray [i] = wallarray [i] + "t";
				wallarray [i * maxColSize] = wallarray [i * maxColSize] + "l";
				wallarray [i * maxColSize + maxColSize - 1] = wallarray [i * maxColSize + maxColSize - 1] + "|";
				wallarray [maxColSize * maxColSize - (i + 1)] = wallarray [maxColSize * maxColSize - (i + 1)] + "_";
			}
		}
		// start()が機能しない問題を解決
		IEnumerator SetPlayerTransform() {
			yield return new WaitForEndOfFrame();
			isPressing = false;
			playerController.SetController(this);
			playerController.Init(playerTile,playerSortingOrder,speed);
			// anchoredPosition is only valid after the layout pass this coroutine waited for.
			Vector2 playerPos = tileController[playerTile].Rect.anchoredPosition;
			playerUndoController.Init (playerPos, playerTile);
			SetRect(playerController.Rect, cellSize, playerPos);
			// Moving the player's transform last among its siblings draws it over the moai.
			playerTransform.SetAsLastSibling();
			playerController.gameObject.SetActive (true);
		}
		// start()が機能しない問題を解決
		IEnumerator SetMoaiTransform() {
			yield return new WaitForEndOfFrame();
			moai = new GameObject[numOfMoai];
			moaiController = new MoaiMazeMoai[numOfMoai];
			moaiUndoController = new MoaiMazeUndo[numOfMoai];
			for (int i = 0; i < numOfMoai; i++) {
				moai[i] = Instantiate(moaiObj,Vector3.zero,Quaternion.identity);
				moai[i].transform.SetParent(horizontalLayout.transform,false);
				moaiController[i] = moai[i].GetComponent<MoaiMazeMoai>();
				moaiUndoController [i] = moai [i].GetComponent<MoaiMazeUndo> ();
				Vector2 moaiPos = tileController[moaiTile[i]].Rect.anchoredPosition;
				SetRect(moaiController[i].Rect,cellSize, moaiPos);
				moaiController[i].Init(moaiTile[i], playerSortingOrder , speed);
				moaiUndoController [i].Init (moaiPos, moaiTile [i]);
			}
		}
		void SetRect(RectTransform rect, float size, Vector2 pos) {
			rect.sizeDelta = new Vector2 (size, size);
			rect.anchoredPosition = pos;
		}
		// 壁の有無を判定する
		bool CheckingBlock(int dir, int currentTile, int nextTile) {
			bool blocking = false;
			int oppDir;
			// Directions are 0 right, 1 down, 2 left, 3 up, so the opposite is two away: down (1)
			// pairs with up (3).
			if (dir < 2) {
				oppDir = dir + 2;
			} else {
				oppDir = dir - 2;
			}
			// A wall counts whether it is stored on the current tile's side or on the neighbour's
			// facing side.
			if (tileController [currentTile].CheckWall (dir)) {
				blocking = true;
			} else {
				blocking = tileController [nextTile].CheckWall (oppDir);
			}
			return blocking;
		}
		// プレイヤーから見て入力された方向に何マス目があるか
		int NextTile(int dir, int currentTile) {
			int nextTile = currentTile;
			switch (dir) {
			case 0:	nextTile = currentTile + 1;			// 右
				break;
			case 1: nextTile = currentTile + maxColSize;	// 下
				break;
			case 2:	nextTile = currentTile - 1;			// 左
				break;
			case 3: nextTile = currentTile - maxColSize;	// 上
				break;
			}
			// Only indexes outside 0..mazeNum−1 are rejected here; a right step from a row's last
			// tile gives the next row's first (4 → 5 on a 5-wide grid).
			if (0 > nextTile || nextTile >= mazeNum) {
				nextTile = currentTile;
			}
			return nextTile;
		}
		// 入力された方向にプレイヤーが移動しようとしたところにモアイがいるかどうか
		bool CheckingMoai(int dir,int nextTile) {
			bool existMoai = false;
			for (int i = 0; i < numOfMoai; i++) {
				// Stores the moai's array index, not a tile number; if several match, the last
				// index wins.
				if (moaiController [i].CurrentTile () == nextTile) {
					existMoai = true;
					existMoaiTile = i;
				}
			}
			return existMoai;
		}
		// 移動を開始
		public void Move(int dir) {
			// The sound plays only on the first call of a press; ReleaseButton clears the flag.
			if(!isPressing) {
				AudioManager.Instance.PlaySE(Const.AudioName.SE_MEIROBUTTON, false);
			}
			isPressing = true;	// ボタンを押し続けているフレームの時はボタンを押したことによる反応をさせないために、
			// 長押しの1フレーム目が呼ばれたかどうかを判定している
			playerTile = playerController.CurrentTile ();
			playerNextTile = NextTile (dir, playerTile);
			Vector3 playerNextPos = tileController [playerNextTile].Rect.anchoredPosition;
			if (CheckingBlock (dir, playerTile, playerNextTile)) {	// 壁がある
				playerController.ChangeDir (dir);								// はじき返すようにする
			} else if (CheckingMoai (dir, playerNextTile)) {		// プレイヤーの次のタイルにモアイがいる
				int exMoaiTile = moaiController [existMoaiTile].CurrentTile ();
				moaiNextTile = NextTile (dir, exMoaiTile);
				Vector3 moaiNextPos = tileController [moaiNextTile].Rect.anchoredPosition;
				if (CheckingBlock (dir, exMoaiTile, moaiNextTile)) {// モアイの進行方向に壁がある

					playerController.ChangeDir (dir);//モアイが動けなくてプレイヤーも動けないとき

				} else if (CheckingMoai (dir, moaiNextTile)) {
					playerController.ChangeDir (dir);
				} else {
					StartCoroutine(MovePlayerAndMoai(dir, playerNextPos, moaiNextPos));
				}
			} else {				// プレイヤーの次のタイルにモアイがいない
				playerController.MovePlayerOnly (dir, playerNextTile, playerNextPos);
				// A plain walk records history here; a push records it in MovePlayerAndMoai after
				// the moai has moved.
				WriteWayRecords();
			}
		}
		void WriteWayRecords() {

			// Writing one entry for every piece on each move keeps all histories the same length,
			// which Undo relies on when it pops them together.
			int playerCurrentTile = playerController.CurrentTile ();
			playerUndoController.AddCurrentTile (tileController[playerCurrentTile].Rect.anchoredPosition, playerCurrentTile);
			for (int i = 0; i < numOfMoai; i++) {
				int moaiCurrentTile = moaiController [i].CurrentTile ();
				moaiUndoController [i].AddCurrentTile (tileController [moaiCurrentTile].Rect.anchoredPosition, moaiCurrentTile);
			}
		}
		public void Undo() {
			if(!isPressing) {
				AudioManager.Instance.PlaySE(Const.AudioName.SE_BACK_PROMENU, false);
			}
			isPressing = true;

			// More than one entry is required, so the starting position is never popped, and undo
			// is refused while the player is moving.
			if (playerUndoController.way.Count <= 1 || playerController.IsMoving) {
				return;
			}
			playerUndoController.Undo ();
			Vector2 previousPlayerPos = playerUndoController.Pos ();
			playerController.Rect.anchoredPosition = previousPlayerPos;
			playerController.SetTilePosNum (previousPlayerPos, playerUndoController.TileNum ());
			// Every moai steps back as well, even unmoved ones, since each move wrote an entry for
			// all of them.
			for(int i = 0; i < numOfMoai; i++) {
				moaiUndoController [i].Undo ();
				Vector2 previousMoaiPos = moaiUndoController [i].Pos ();
				moaiController[i].Rect.anchoredPosition = previousMoaiPos;
				moaiController [i].SetTilePosNum (previousMoaiPos, moaiUndoController [i].TileNum ());
			}
		}
		public void ReleaseButton() {
			isPressing = false;
		}
		// プレイヤーが動いたとともにモアイも動く場合
		IEnumerator MovePlayerAndMoai(int dir, Vector3 playerNextPos, Vector3 moaiNextPos) {
			// A push made while the player is still moving is dropped, history entry included;
			// otherwise the moai starts 0.05 s after the player.
			if (!playerController.IsMoving) {
				playerController.MoveMoai (dir, playerNextTile, playerNextPos);
				yield return new WaitForSeconds (0.05f);
				moaiController [existMoaiTile].Move (dir, moaiNextTile, moaiNextPos);
				WriteWayRecords();
			}
		}
		// 現在のタイルがゴールかどうか
		public bool CheckGoal(int currentTile) {
			return currentTile == goalTile;
		}

		public void NextChangedQuestion(){
			// The goal animation and the submission run side by side, and the answer is always
			// reported as correct.
			StartCoroutine (playerController.GoalAnimation ());
			StartCoroutine(SubmitAns(true));
		}

		IEnumerator SubmitAns(bool isAnsCorrect){
            OnClickAnswer();
			yield return SubmitAnswer(isAnsCorrect, null);
		}
	}
}

/*
 * Builds a balloon board from the question's "board" list and "count" value, lets the player drag
 * arrows onto empty cells, and on submit flies every placed arrow off the board before marking
 * leftover balloons and sending the result. Each created BalloonElement gets a reference back to
 * this controller and to the one shared drag Arrow, and calls IsActiveArrow, ChangeArrowCount,
 * EnabledArrowBtn and EnabledGoBtn while dragging and dropping. The waiting flag and arrowCnt
 * together decide the input state, and every change to them is followed by EnabledArrowBtn and
 * EnabledGoBtn. Submission runs ShowAns: launch the arrows, wait for them to land, check the
 * board, then submit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// バルーン割りゲームシステムクラス
namespace Games.KillBalloon
{
	/// <summary>
	/// KillBalloon制御クラス
	/// </summary>
	public class KillBalloonController : IGameController
	{
		/// <summary>Gridオブジェクト</summary>
		[SerializeField] private GridLayoutGroup grid5 = null;
		[SerializeField] private GridLayoutGroup grid6 = null;
		[SerializeField] private GridLayoutGroup grid7 = null;
		/// <summary>Grid内に配置する風船オブジェクト</summary>
		[SerializeField] private GameObject balloonElement = null;
		/// <summary>Gridに配置している矢印セル</summary>
		[SerializeField] private ArrowElement[] arrowElement = null;
		/// <summary>矢印</summary>
		[SerializeField] private Arrow arrow = null;
		/// <summary>残数</summary>
		[SerializeField] private Text arrowCount = null;
		/// <summary>キャンバス取得</summary>
		[SerializeField] private GameObject canvas = null;
		/// <summary>見せかけの通常ボタン用の画像</summary>
		[SerializeField] private Image goBtnImg = null;
		[SerializeField] private ButtonAnimator goBtn = null;
		/// <summary>チュートリアルのアニメーション</summary>
		[SerializeField] private GameObject tutorialAnimation = null;
		/// <summary>待機中か</summary>
		[HideInInspector]
		public bool waiting = false;

		/// <summary>作るグリッド</summary>
		UnityEngine.UI.GridLayoutGroup targetGrid;
		// 年齢ごとにレイヤーのセルに大きさが変わり所定のサイズに設定するセルサイズ取得用
		private Vector2 cellSize = default(Vector2);
		/// <summary>盤面パラメータ</summary>
		private char[][] boardParamArray;
		/// <summary>盤面のセル数</summary>
		private int gridColumn;
		/// <summary>矢印の残数</summary>
		private int arrowCnt;

		/// <summary>
		/// Awake処理
		// マウス操作と指での操作が被ると矢印になるため
		/// </summary>
		void Awake()
		{
			// This is a global Input setting, so it stays off for every scene until OnDestroy
			// turns it back on.
			Input.multiTouchEnabled = false;
		}

		/// <summary>
		/// オブジェクト破棄
		/// </summary>
		void OnDestroy()
		{
			// Restores the global setting that Awake changed.
			Input.multiTouchEnabled = true;
		}

		/// <summary>
		/// 問題の用意
		/// </summary>
		/// <param name="question">問題文のパラメータ</param>
		public override void LoadQuestion(Dictionary<string, object> question)
		{
			// The order matters: DestroyAllElement still sees the previous question's targetGrid,
			// and CreateQuestion may then replace it.
			base.LoadQuestion(question);

			///////////// ここから問題生成初期化 /////////////
			// 待機中解除
			waiting = false;
			//////////// ここまで問題生成初期化 /////////////

			// 生成している物の破棄
			DestroyAllElement();

			// 問題文を作成
			CreateQuestion();

			// 矢印の残数管理
			EnabledArrowBtn();
			// With waiting cleared, a board whose count is 0 enables the go button at once and
			// leaves the arrow cells disabled.
			EnabledGoBtn();
		}

		/// <summary>
		/// ゲームが開始した時の呼び出し
		/// </summary>
		public override void OnStartedGame()
		{
			base.OnStartedGame();

			// The tutorial hint appears only once the game has started, not while the question
			// loads.
			if (this.isTutorial) {
				this.TutorialPlay();
			}
		}

		/// <summary>
		/// チュートリアル開始
		/// </summary>
		private void TutorialPlay()
		{
			tutorialAnimation.SetActive(true);
		}

		/// <summary>
		/// チュートリアル終了
		/// </summary>
		public void TutorialStop()
		{
			tutorialAnimation.SetActive(false);
		}

		/// <summary>
		/// セルを破棄
		/// </summary>
		private void DestroyAllElement()
		{
			// On the first question targetGrid is still null, so there is nothing to destroy.
			if (targetGrid == null ||
				targetGrid.transform.childCount == 0) {
				return;
			}

			ObjectCreator.DestroyAllChild(targetGrid.gameObject);
		}

		/// <summary>
		/// 問題生成
		/// </summary>
		private void CreateQuestion()
		{
			// "board" is a flat list with one entry per cell, so its length is the cell count; for
			// example, 25 entries give a 5x5 board.
			IList<object> objList = nextQuestion["board"] as List<object>;
			int[] paramArray = new int[objList.Count];
			for (int i = 0; i < objList.Count; i++) {
				paramArray[i] = Convert.ToInt16(objList[i]);
			}
			gridColumn = paramArray.Length;

			// Only 25, 36 and 49 select a grid; any other length keeps whichever grid was chosen
			// before.
			switch(gridColumn)
			{
				case 25:
					targetGrid = grid5;
				break;
				case 36:
					targetGrid = grid6;
				break;
				case 49:
					targetGrid = grid7;
				break;
			}

			cellSize = targetGrid.GetComponent<RectTransform>().sizeDelta;
			targetGrid.gameObject.SetActive(true);
			
			// The loop index becomes the cell's name, so cells are numbered row by row; on a 5x5
			// board, cell "14" is row 2, column 4, counting from 0.
			for (int i = 0; i < paramArray.Length; i++) {
				// 問題を作成
				this.CreateQuestionElement(paramArray[i], i);
			}

			// 矢印の残数
			arrowCnt = Convert.ToInt16(nextQuestion["count"]);
			// The first count is written directly, without the scale animation that
			// ChangeArrowCount plays.
			arrowCount.text = arrowCnt.ToString();
		}

		/// <summary>
		/// 問題文のセルを作る
		/// </summary>
		/// <param name="num">問題文のパラメータ</param>
		/// <param name="index">何番目かのカウント</param>
		private void CreateQuestionElement(int num, int index)
		{
			// セルを作る
			var element = ObjectCreator.CreateInObject(targetGrid.gameObject, balloonElement)
				.GetComponent<BalloonElement>();

			// オブジェクトの名前を付けておく
			element.gameObject.name = index.ToString();

			// 自分のコントローラーを判断するため
			element.controller = this;

			// 矢印クラスの取得
			element.arrow = arrow;

			// オブジェクトを非表示
			element.HideAll();

			// 数字によって値を変える
			switch(num) {
				// 0 is an empty cell that can take an arrow; in the tutorial every empty cell
				// except "14" has its EventTrigger disabled, so only that cell reacts.
				case 0:
					// チュートリアル
					if(isTutorial && element.gameObject.name != "14") {
						element.eventTrigger.enabled = false;
					}
					break;
				// 1 is a balloon; enabling the collider lets BalloonElement's OnTriggerEnter2D
				// fire. The radius shrinks as the board grows: 50 on 5x5, 45 on 6x6, 40 on 7x7.
				// Any other value leaves the cell hidden.
				case 1:
					element.Balloon.SetActive(true);
					element.CircleCollider.enabled = true;
					switch(gridColumn)
					{
					case 25:
						element.CircleCollider.radius = 50;
					break;
					case 36:
						element.CircleCollider.radius = 45;
					break;
					case 49:
						element.CircleCollider.radius = 40;
					break;
					}
					break;
			}

		}

		/// <summary>
		/// GridLayoutGroupのオンオフ
		/// </summary>
		/// <param name="enable">オンオフ</param>
		/// <returns>IEnumerator</returns>
		IEnumerator SwitchGridLayout(bool enable)
		{
			yield return new WaitForEndOfFrame();
			// This runs after the frame has finished, so the layout has already been applied
			// before the grid is switched.
			targetGrid.enabled = enable;
		}

		/// <summary>
		/// 矢印がドラッグについてくるかどうか
		/// </summary>
		/// <returns>矢印が出ているかどうか</returns>
		public bool IsActiveArrow()
		{
			// The drag state is held only by whether the shared arrow object is active.
			return arrow.gameObject.activeSelf;
		}

		/// <summary>
		/// 矢印の残数を取得
		/// </summary>
		/// <returns>残数</returns>
		public int GetArrowCount()
		{
			return this.arrowCnt;
		}

		/// <summary>
		/// 矢印の残数を変化
		/// </summary>
		/// <param name="num">増減数</param>
		public void ChangeArrowCount(int num)
		{
			// The count is not clamped, and num may be negative. The new value is converted to
			// text now and shown after the label's squash animation.
			arrowCnt += num;

			StartCoroutine(this.ChangeArrowCountAnimation(arrowCnt.ToString("0")));
		}

		/// <summary>
		/// 矢印の残数が0なら非活性にする
		/// </summary>
		public void EnabledArrowBtn()
		{
			// 矢印使用可能
			bool enabled = arrowCnt > 0 && !waiting;
			// Arrow cells are usable only when arrows remain and no drag or answer is pending; for
			// example, count 2 during a drag disables them all.
			for (int i = 0; i < arrowElement.Length; ++i) {
				this.arrowElement[i].Enabled(enabled);
			}

			// チュートリアル用の処理で上書き
			if(isTutorial) {
				// The tutorial override needs at least four arrow cells and leaves only index 0
				// (and any above 3) as set by the loop.
				arrowElement[1].Enabled(false);
				arrowElement[2].Enabled(false);
				arrowElement[3].Enabled(false);
				arrowElement[1].eventTrigger.enabled = false;
				arrowElement[2].eventTrigger.enabled = false;
				arrowElement[3].eventTrigger.enabled = false;
			}
		}

		/// <summary>
		/// 矢印の残数が0ならゴールを押すように変化する
		/// </summary>
		public void EnabledGoBtn()
		{
			// 解答可能
			bool enabled = arrowCnt <= 0 && !waiting;
			// The go button is the mirror of the arrow cells: it is enabled when no arrows remain.
			// While waiting is set, both are disabled.
			goBtn.Interactable(enabled);

			if (enabled == true) {
				// When enabled, the pulse animation restarts from state 0.
				this.goBtnImg.color = Color.white;
				this.goBtnImg.GetComponent<Animator>().enabled = true;
				this.goBtnImg.GetComponent<Animator>().Play(0);
				this.goBtnImg.GetComponent<EventTrigger>().enabled = true;
			} else {
				this.goBtnImg.color = Color.gray;
				this.goBtnImg.GetComponent<Animator>().enabled = false;
				this.goBtnImg.GetComponent<EventTrigger>().enabled = false;
				// The animator is stopped here, so the scale is reset to keep the button from
				// staying at a mid-pulse size.
				this.goBtnImg.GetComponent<RectTransform>().localScale = Vector3.one;
			}
		}

		/// <summary>
		/// 空白にドロップした時の処理
		/// </summary>
		public void OnDropInEmptyArea()
		{
			// 矢印ドラッグ中の場合
			if (IsActiveArrow()) {
				// 矢印を回収
				ChangeArrowCount(1);
				// 矢印は非表示
				arrow.gameObject.SetActive(false);
				// 待機解除
				waiting = false;
				// The returned arrow makes the count positive again, so the arrow cells re-enable
				// and the go button disables.
				EnabledArrowBtn();
				EnabledGoBtn();
				
				if(isTutorial){
					// The drag was abandoned, so the tutorial hint is shown again.
					TutorialPlay();
				}
			}
		}

		/// <summary>
		/// オブジェクトを選択中かどうか
		/// </summary>
		/// <returns>オブジェクトを選択中かどうか</returns>
		public bool IsSelectingElement()
		{
			// A cell shows OnFloor while it is hovered during a drag or right after an arrow is
			// picked up from it. BalloonElement.OnPointerUp uses a false result to treat the
			// release as a drop in empty space.
			List<BalloonElement> childArray = new List<BalloonElement>(targetGrid.GetComponentsInChildren<BalloonElement>());
			foreach (BalloonElement element in childArray) {
				if (element.OnFloor.activeSelf) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// チュートリアル用のフラグ
		/// </summary>
		/// <returns>チュートリアルフラグ</returns>
		public bool IsTutorial()
		{
			return this.isTutorial;
		}

		/// <summary>
		/// 解答ボタンが押された時
		/// </summary>
		public void OnClickAnswerBtn()
		{
			// ダブルクリック防止
			if (waiting || arrowCnt > 0) {
				// The first accepted click sets waiting, which stays set through the answer, so
				// repeated clicks and any further input are blocked.
				return;
			}
			waiting = true;
			// 解答クリック時
			this.OnClickAnswer();
			
			TutorialStop();
			EnabledGoBtn();

			StartCoroutine(ShowAns());

			// SE再生
			AudioManager.Instance.PlaySE(Const.AudioName.SE_SUBMIT);
		}

		/// <summary>
		/// 正解発表
		/// </summary>
		/// <returns>IEnumerator</returns>
		private IEnumerator ShowAns()
		{
			// A short pause comes before the arrows launch one after another.
			yield return new WaitForSeconds(0.1f);

			// 矢印アニメーションの開始処理
			yield return StartArrowAnimation();
			// The arrows fly for 1.2 seconds; 0.5 seconds already passed after the last launch,
			// so the remaining 0.7 seconds are waited here before the check.
			yield return new WaitForSeconds(0.7f);

			// 解答の正誤チェック
			bool correct = CheckAns();
			// ミスした場合
			if (correct == false) {
				// After a miss, the extra 0.2 seconds keeps the smiling balloons visible before
				// submitting.
				yield return new WaitForSeconds(0.2f);
			}

			// 解答を送信
			yield return SubmitAnswer(correct);
		}

		/// <summary>
		/// 解答判定
		/// </summary>
		/// <returns>正誤</returns>
		private bool CheckAns()
		{
			// 初期値は正解
			bool correct = true;
			// A balloon that was hit has already been hidden by BalloonElement's pop animation, so
			// any balloon still visible was missed. A board with no balloons counts as correct.
			List<BalloonElement> childArray = new List<BalloonElement>(targetGrid.GetComponentsInChildren<BalloonElement>());
			foreach (BalloonElement element in childArray) {
				// 間違っているので不正解
				if (element.Balloon.activeSelf) {
					element.Failed();
					correct = false;
				}
			}

			return correct;
		}

		/// <summary>
		/// 矢印アニメーションの開始処理
		/// </summary>
		/// <returns>IEnumerator</returns>
		IEnumerator StartArrowAnimation()
		{
			// Arrows launch in child order, 0.5 seconds apart, and each flies for 1.2 seconds. For
			// example, three arrows launch at 0, 0.5 and 1.0 seconds, this coroutine ends at 1.5,
			// and the last arrow lands at 2.2.
			BalloonElement[] elementArray = targetGrid.GetComponentsInChildren<BalloonElement>();
			float arrowTime = 1.2f;
			float waitTime = 0.5f;

			for (int i = 0; i < elementArray.Length; i++) {
				BalloonElement element = elementArray[i].GetComponent<BalloonElement>();
				// 矢印を持ているなら
				if (element.Arrow.gameObject.activeSelf) {
					// Rect取得
					RectTransform arrowRect = element.Arrow.GetComponent<RectTransform>();
					// Centred anchors and a size equal to the grid cell size keep the arrow's size
					// once it is taken out of the grid's layout.
					arrowRect.anchorMax = new Vector2(0.5f, 0.5f);
					arrowRect.anchorMin = new Vector2(0.5f, 0.5f);
					arrowRect.sizeDelta = new Vector2(targetGrid.cellSize.x, targetGrid.cellSize.y);

					// 親のRectに合わせてローカル座標を入れなきゃいけないので代入
					element.Arrow.transform.SetParent(canvas.transform);

					// 移動する予定の場所
					float x = 0.0f;
					float y = 0.0f;
					
					AudioManager.Instance.PlaySE(Const.AudioName.SE_ARROW);

					// iTweenを使用して矢印を動かす
					switch ((int)element.Rotation) {
						// The rotation is cast to int: 0 flies left, -45 up-left, -90 up, -135
						// up-right. Other angles do not move but are still destroyed after the
						// flight time.
						case 0:
						{
							// 左
							x = arrowRect.anchoredPosition.x - 2000;
							iTween.MoveTo(
								element.Arrow.gameObject, iTween.Hash(
								"x", x,
								"time", arrowTime,
								"easetype", iTween.EaseType.linear));
							break;
						}
						case -45:
						{
							// 左上
							x = arrowRect.anchoredPosition.x - 1500;
							y = arrowRect.anchoredPosition.y + 1500;
							iTween.MoveTo(
								element.Arrow.gameObject, iTween.Hash(
								"x", x,
								"y", y,
								"islocal", true,
								"time", arrowTime,
								"easetype", iTween.EaseType.linear));
							break;
						}
						case -90:
						{
							// 上
							y = arrowRect.anchoredPosition.y + 2000;
							iTween.MoveTo(
								element.Arrow.gameObject, iTween.Hash(
								"y", y,
								"time", arrowTime,
								"easetype", iTween.EaseType.linear));
							break;
						}
						case -135:
						{
							// 右上
							x = arrowRect.anchoredPosition.x + 1500;
							y = arrowRect.anchoredPosition.y + 1500;
							iTween.MoveTo(
								element.Arrow.gameObject, iTween.Hash(
								"x", x,
								"y", y,
								"islocal", true,
								"time", arrowTime,
								"easetype", iTween.EaseType.linear));
							break;
						}
					}
					// 消す処理
					StartCoroutine(DestroyArrow(element.Arrow.gameObject, arrowTime));
					
					// Only cells holding an arrow add to the delay.
					yield return new WaitForSeconds(waitTime);
				}
			}
		}

		private IEnumerator ChangeArrowCountAnimation(string arrowCntStr)
		{
			// The label is squashed to zero height, its text is swapped while it is invisible, and
			// then it expands back, taking 0.4 seconds in all.
			iTween.ScaleTo(
				arrowCount.gameObject, iTween.Hash(
				"y", 0f,
				"time", 0.2f,
				"easetype", iTween.EaseType.easeInBack));
			yield return new WaitForSeconds(0.2f);

			// カウントを変更
			arrowCount.text = arrowCntStr;
			iTween.ScaleTo(
				arrowCount.gameObject, iTween.Hash(
				"y", 1f,
				"time", 0.2f,
				"easetype", iTween.EaseType.easeOutBack));
			yield return new WaitForSeconds(0.2f);

		}

		/// <summary>
		/// 矢印の削除処理
		/// </summary>
		/// <param name="arrowObj">矢印オブジェクト</param>
		/// <param name="time">時間</param>
		/// <returns>IEnumerator</returns>
		private IEnumerator DestroyArrow(GameObject arrowObj, float time)
		{
			yield return new WaitForSeconds(time);

			// The arrow was moved under the canvas, so the grid's child destruction no longer
			// covers it; this is what removes it.
			GameObject.Destroy(arrowObj);
		}
	}
}

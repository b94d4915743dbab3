using DG.Tweening;
using System.Collections;
using UnityEngine;

namespace Games.KillBalloon
{
	/// <summary>
	/// KillBalloon風船処理クラス
	/// </summary>
	public class BalloonElement : MonoBehaviour
	{
		/// <summary>風船上オブジェクト</summary>
		public GameObject OnFloor;
		/// <summary>風船オブジェクト</summary>
		public GameObject Balloon;
		/// <summary>嬉しい時の風船オブジェクト</summary>
		public GameObject BalloonSmile;
		/// <summary>割れた時の風船オブジェクト</summary>
		public GameObject BalloonBroken;
		/// <summary>フライパン時の風船オブジェクト</summary>
		public GameObject BalloonPan;
		/// <summary>矢印オブジェクト</summary>
		public GameObject Arrow;
		/// <summary>風船当たり判定</summary>
		[SerializeField] public CircleCollider2D CircleCollider = null;
		public UnityEngine.EventSystems.EventTrigger eventTrigger;
		/// <summary>回転</summary>
		public float Rotation;
		/// <summary>KillBalloonControllerクラス参照</summary>
		[HideInInspector]
		public KillBalloonController controller;
		/// <summary>Arrowクラス参照</summary>
		[HideInInspector]
		public Arrow arrow;

		/// <summary>
		/// オブジェクトを非表示
		/// </summary>
		public void HideAll()
		{
			OnFloor.SetActive(false);
			Balloon.SetActive(false);
			BalloonSmile.SetActive(false);
			BalloonBroken.SetActive(false);
			BalloonPan.SetActive(false);
			Arrow.SetActive(false);
		}

		/// <summary>
		/// セルにマウスカーソルが来た時
		/// </summary>
		public void OnPointerEnter()
		{
			// 矢印ドラッグ中、そのセルに風船が無い場合
			if (controller.IsActiveArrow() && !Balloon.activeSelf) {
				// 上に表示
				OnFloor.SetActive(true);
			}
		}

		/// <summary>
		/// セルからマウスカーソルが離れた時
		/// </summary>
		public void OnPointerExit()
		{
			OnFloor.SetActive(false);
		}

		/// <summary>
		/// 矢印を持った時
		/// </summary>
		public void OnPointerDown()
		{
			// セルに矢印がある、かつ矢印ドラッグ中でない、かつ待機中でない場合
			if (Arrow.activeSelf && !controller.IsActiveArrow() && !controller.waiting) {
				// カーソルを持ちながら移動
				OnFloor.SetActive(true);
				// The placed arrow is hidden and the dragged arrow takes over its rotation, so
				// lifting it empties this cell until it is dropped somewhere.
				Arrow.SetActive(false);
				arrow.Rotation = Rotation;
				// Marking the drag as a move keeps the arrow count unchanged; only a drop into
				// empty space returns it to the stock.
				arrow.IsNew = false;
				arrow.gameObject.SetActive(true);
				// 待機中
				controller.waiting = true;
				// 残数とボタンを制御
				controller.EnabledArrowBtn();
				controller.EnabledGoBtn();
				// SE
				AudioManager.Instance.PlaySE(Const.AudioName.SE_OTHER);
			}
		}

		/// <summary>
		/// クリックした時
		/// </summary>
		public void OnPointerClick()
		{
			OnDrop();
		}

		/// <summary>
		/// ドロップした時
		/// </summary>
		public void OnDrop()
		{
			// 矢印ドラッグ中の場合
			if (controller.IsActiveArrow()) {
				if (arrow.IsNew == true) {
					// 新規で持ってきた矢印の場合
					// 風船が置いてない
					if (Balloon.activeSelf == false) {
						// 自分の矢印を回収させる
						if (Arrow.activeSelf) {
							// Dropping onto a cell that already holds an arrow replaces it, so the
							// replaced arrow is returned to the remaining count.
							controller.ChangeArrowCount(1);
						}
						Arrow.SetActive(true);
						// KillBalloon矢印のパラメーターを代入
						Rotation = arrow.Rotation;
						Arrow.transform.localRotation = Quaternion.Euler(0, 0, Rotation);
					}
				} else {
					// 場所移動で持ってきた矢印の場合
					// 風船が置いてない
					if (Balloon.activeSelf == false) {
						// 自分の矢印を回収させる
						if (Arrow.activeSelf) {
							controller.ChangeArrowCount(1);
						}
						Arrow.SetActive(true);
						// KillBalloon矢印のパラメーターを代入
						Rotation = arrow.Rotation;
						Arrow.transform.localRotation = Quaternion.Euler(0, 0, Rotation);
					}
				}
				if (Balloon.activeSelf) {
					controller.ChangeArrowCount(1);
				}
				// オブジェクトを非表示
				OnFloor.SetActive(false);
				// The drop always ends the drag, even on a balloon cell, where the dragged arrow
				// is counted back without being placed.
				arrow.IsNew = false;
				arrow.gameObject.SetActive(false);
				// 待機中解除
				controller.waiting = false;
				// 残数とボタンを制御
				controller.EnabledArrowBtn();
				controller.EnabledGoBtn();
				// SE
				AudioManager.Instance.PlaySE(Const.AudioName.SE_CUBE_PITA);
				
				if(controller.IsTutorial()){
					// In the tutorial, once an arrow is dropped this cell stops accepting input,
					// so the guided step cannot be repeated.
					eventTrigger.enabled = false;
				}
			}
		}

		/// <summary>
		/// A pointer release with no cell highlighted means the arrow was let go outside the grid.
		/// </summary>
		public void OnPointerUp()
		{
			// 何も選択されていない場合
			if (!controller.IsSelectingElement()) {
				// 空白にドロップした処理を呼び出す
				controller.OnDropInEmptyArea();
			}
		}

		// 衝突した時
		void OnTriggerEnter2D(Collider2D other)
		{
			// 風船が存在しているなら
			if (Balloon.activeSelf == true) {
				// Only a cell that still shows a balloon pops, so a second hit on a popped cell
				// does nothing.
				StartCoroutine(StartBalloonAnimation());
			}
		}

		/// <summary>
		/// 風船が割れるアニメーションの開始処理
		/// </summary>
		/// <returns>IEnumerator</returns>
		IEnumerator StartBalloonAnimation()
		{
			// 音声再生
			AudioManager.Instance.PlaySE(Const.AudioName.SE_BALLOON);
			// オブジェクトを非表示
			this.HideAll();
			// The pan frame shows for 0.3 seconds before switching to the broken balloon.
			BalloonPan.SetActive(true);
			yield return new WaitForSeconds(0.3f);
			// オブジェクトを非表示
			this.HideAll();
			BalloonBroken.SetActive(true);
		}

		public void Failed()
		{
			// Used when checking the answer: an unpopped balloon is switched to its smiling image
			// to mark the miss.
			HideAll();
			BalloonSmile.SetActive(true);
		}
	}
}

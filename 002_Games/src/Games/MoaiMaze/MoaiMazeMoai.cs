/*
 * Holds one moai's tile number and its on-screen piece. The controller sets its start tile, draw
 * order and step time, asks where it is, moves it when pushed, and snaps it back on undo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.MoaiMaze {
	public class MoaiMazeMoai : MonoBehaviour {
		// モアイのRectTransform
		[SerializeField] public RectTransform Rect;
		// 移動中と停止中の表示を切り替える画像
		[SerializeField] GameObject moveImg, stayImg;
		// 1マス移動する速度 (秒)
		float moaiSpeed = 0.2f;
		// カナシミスパイラルの描画を移動中は前にするため
		[SerializeField] Canvas canvas;
		// 今どこのタイルにいるか
		int currentTile;

		/**
		 * MoaiMazeControllerから引数が渡されて、最初の位置にモアイを設定する。
		 * @param {number} tileNum - マス目の番号
		 * @param {number} sortingOrder - 描画順
		 * @param {number} speed - モアイの移動にかかる時間
		 */
		public void Init(int tileNum, int sortingOrder, float speed) {
			currentTile = tileNum;
			moveImg.SetActive(false);
			stayImg.SetActive(true);
			canvas.sortingOrder = sortingOrder;
			moaiSpeed = speed;
		}
		// 自身が現在いるタイルの番号を渡す
		public int CurrentTile() {
			return currentTile;
		}
		public void SetTilePosNum(Vector2 pos, int tileNum) {
			Rect.anchoredPosition = pos;
			currentTile = tileNum;
		}

		/**
		 * プレイヤーの移動に伴って、モアイが動く時に、
		 * モアイのタイルを更新し、移動アニメーションを行う
		 *
		 * @param {number} nextDir - プレイヤーの移動したい方向 nextから指定しているからNextDirectionの意味
		 */
		public void Move(int nextDir , int nextTile, Vector3 nextPos) {
			// currentTile changes before the animation starts, so the controller sees the new tile
			// at once, even mid-move.
			currentTile = nextTile;
			StartCoroutine(MoveAnim(nextDir, nextTile, nextPos));
		}
		// モアイの画像を移動させている時と、止まっている時で差し替える
		IEnumerator MoveAnim(int nextDir , int nextTile, Vector3 nextPos) {
			 // The moving image is hidden again after 0.01 s, while the tween runs for the full
			 // moaiSpeed.
			 moveImg.SetActive(true);
			 iTween.MoveTo (gameObject, iTween.Hash ("position", nextPos, "time", moaiSpeed, "easetype", iTween.EaseType.easeInOutCubic));
			 yield return new WaitForSeconds(0.01f);
			 moveImg.SetActive(false);
		}
	}
}

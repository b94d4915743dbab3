/*
 * Drives the mouse sprite on the maze board. It sizes and places the mouse on the start cell,
 * picks a direction sprite from a unit direction vector, tweens the mouse to a target position,
 * and cycles walking frames while it moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Game.MissionMaze{
	public class MouseController : MonoBehaviour {
		[SerializeField] private Sprite[] upMoveImage;			// 上向きの画像。
		[SerializeField] private Sprite[] downMoveImage;		// 下向きの画像。
		[SerializeField] private Sprite[] rightMoveImage;		// 右向きの画像。
		[SerializeField] private Sprite[] leftMoveImage;		// 左向きの画像。

		/*
		 * スタート地点のマウスの座標とサイズを変更する
		 * <param name="position">スタート地点の位置。</param>
		 * <param name="cellSize">cellのサイズ。</param>
		 */
		public void SetStartPosition (Vector3 position, float cellSize) {
			GetComponent<RectTransform> ().localPosition = position;														// マウスの位置変更。
			// Scales the mouse to 176/208 of a cell; a 190 cell gives about 160.8.
			float cellSizeY = (float)cellSize/208*176;	// マウスのサイズがずれるため少し小さめにする。
			float cellSizeX = (float)cellSize/208*176;
			GetComponent<RectTransform> ().sizeDelta = new Vector2 (cellSizeX, cellSizeY);	// マウスのサイズ変更。
		}

		/*
		 * マウスの向きを今の命令の方向によって変更する。
		 * 移動判定に影響しないため、そのままの向きに命令が来ても同じ画像の異なるインデックス番号をもった画像に変更する。
		 * <param name="md">今の命令の方向を表すディクショナリ。(マスの数のため整数)</param>
		 */
		public void ChangeMouseRotation (Dictionary<string, int> md) {
			Image image = GetComponent<Image> ();		// Imageコンポーネントを取得する。

			// These are independent ifs: for a unit vector only one matches, and a (0,0) vector
			// leaves the sprite unchanged.
			if (md ["y"] == 1) {		// 上向きならUpMoveImageの今の向きのインデックス番号を格納し、
				image.sprite = upMoveImage [0];
			}
			if (md ["y"] == -1) {		// 下向きならDownMoveImageの今の向きのインデックス番号を格納し、
				image.sprite = downMoveImage [0];
			}
			if (md ["x"] == 1) {		// 右向きならRightMoveImageの今の向きのインデックス番号を格納する。
				image.sprite = rightMoveImage [0];
			}
			if (md ["x"] == -1) {		// 左向きならLeftMoveImageの今の向きのインデックス番号を格納する。
				image.sprite = leftMoveImage [0];
			}
		}

		/*
		 * マウスを目的のマスまで移動させる。
		 * <param name="targetPos">マウスを移動してほしいマスの座標。</param>
		 * <param name="moveTime">マウスがマスを移動するのにかかってほしい時間(秒)。</param>
		 */
		public void ChangeMousePosition(Vector3 targetPos,float moveTime){
			//マウスの座標を指定された座標に移動させる。
			iTween.MoveTo(gameObject, iTween.Hash("position", targetPos,  "time", moveTime, "easetype", iTween.EaseType.linear, "islocal", true));
		}

		/*
		 * マウスを移動させているときにマウスの画像を変更する。
		 * 移動判定に影響しないため、そのままの向きに命令が来ても同じ画像の異なるインデックス番号をもった画像に変更する。
		 * <param name="md">今の命令の方向を表すディクショナリ。(マスの数のため整数)</param>
		 * <param name="waitTime">マウスがマスを移動するのにかかってほしい時間(秒)。</param>
		 */
		public IEnumerator MoveMouseImage(Dictionary<string, int> md, float waitTime) {
			
			Image image = GetComponent<Image>();		// Imageコンポーネントを取得する。
			float time = 0f;

			// md is the caller's live dictionary, so a turn made during the loop changes the
			// sprites shown. Each pass adds 0.4 s, and the loop runs at least once even when
			// waitTime is 0; waitTime 0.28 gives a limit of 0.252, so one pass.
			while (time <= waitTime*0.9f) {	// マウスが移動している間
				if (md ["y"] == 1) {		// 上向きならUpMoveImageの移動してから止まるまでの間のインデックス番号を格納し、
					image.sprite = upMoveImage [1];
					yield return new WaitForSeconds (0.2f);
					time += 0.2f;
					// Up and down end each stride on frame 2, while right and left return to frame
					// 0.
					image.sprite = upMoveImage [2];
				}
				if (md ["y"] == -1) {		// 下向きならDownMoveImageの移動してから止まるまでの間のインデックス番号を格納し、
					image.sprite = downMoveImage [1];
					yield return new WaitForSeconds (0.2f);	
					time += 0.2f;
					image.sprite = downMoveImage [2];
				}
				if (md ["x"] == 1) {		// 右向きならRightMoveImageの移動してから止まるまでの間のインデックス番号を格納する。
					image.sprite = rightMoveImage [1];					
					yield return new WaitForSeconds (0.2f);	
					time += 0.2f;
					image.sprite = rightMoveImage [0];
				}
				if (md ["x"] == -1) {		// 左向きならLeftMoveImageの移動してから止まるまでの間のインデックス番号を格納する。
					image.sprite = leftMoveImage [1];
					yield return new WaitForSeconds (0.2f);								
					time += 0.2f;
					image.sprite = leftMoveImage [0];
				}
				yield return new WaitForSeconds (0.2f);
				time += 0.2f;
			}
		}
	}
}

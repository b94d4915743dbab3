/*
 * Acts as a drop spot that takes a dragged PuzzleDrag piece and records whether the piece's index
 * matches its own. It then asks the PuzzleController, which must be set beforehand through
 * SetMainController, whether every spot is filled so the game can move to the next question.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.PuzzleKaizen
{
	public class PuzzleDrop : MonoBehaviour
		,IDropHandler
		{
			[SerializeField] private RectTransform rect;

			public int index;
			public bool isFilled;
			private bool isDragCorrect;
			private PuzzleController mainController;

			public void SetMainController(PuzzleController mainController){
				this.mainController = mainController;
			}

			public void OnDrop(PointerEventData e) {
				Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_FITTHEBLOCK);

				// ドラッグされたピースを取得
				Transform trans = e.pointerDrag.transform;

				trans.SetParent(transform.parent, false);
				// The piece is first moved into the spot's parent, so copying the spot's local
				// position places it exactly over the spot.
				trans.GetComponent<RectTransform>().localPosition = rect.localPosition;

				PuzzleDrag drag = trans.GetComponent<PuzzleDrag>();
				drag.DroppedOn(this);
				isFilled = true;

				int index_drag = trans.GetComponent<PuzzleDrag>().index;
				// 当たり判定
				if ( index == index_drag ){
					// Only a match sets the flag; a mismatch leaves it as it was, and
					// RemoveObjFromDrop clears it when the piece is dragged away.
					isDragCorrect = true;
				}
				Debug.Log("index, drag index " + index + ", " + index_drag);

				// クイズ終了の判定
				if (mainController.CheckPiecesFilled()){
					mainController.GoToNextQuestion();
				}
			}

			// ドロップスポットからドロップされたオブジェクトを削除
			public void RemoveObjFromDrop() {
				isFilled = false;
				isDragCorrect = false;
			}

			public bool IsFilled() {
				return isFilled;
			}

			public bool IsDragCorrect() {
				return isDragCorrect;
			}

			public void DragMoveOut() {
				isFilled = false;
				isDragCorrect = false;
			}
		}
}

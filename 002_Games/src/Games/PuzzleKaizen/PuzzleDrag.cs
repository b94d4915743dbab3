/*
 * Lets a UI puzzle piece be dragged across the canvas and then either settle on a drop spot or
 * snap back. OnBeginDrag frees any spot the piece held, lifts the piece onto the canvas and stops
 * it blocking raycasts, so a PuzzleDrop under the pointer can receive the drop. PuzzleDrop.OnDrop
 * then calls DroppedOn, which sets isFit before OnEndDrag runs, so OnEndDrag returns only unplaced
 * pieces to their starting parent and position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Games.PuzzleKaizen
{
	public class PuzzleDrag: MonoBehaviour
		,IBeginDragHandler
		,IDragHandler
		,IEndDragHandler
		{
			[SerializeField] private RectTransform rect;
			[SerializeField] private CanvasGroup canvasGroup;
			[SerializeField] private Camera mainCamera;

			private RectTransform canvasRect;
			private Transform originalParent;
			private Vector3 originPos;
			public int index;
			public bool isFit;

			// 置かれたドロップスポット
			PuzzleDrop drop;

			void Start () {
				originalParent = transform.parent;
				originPos = transform.localPosition;
				// The grandparent is used as the drag space; the piece becomes its child while
				// dragged, so the local point from GetLocalPositionFromScreenPoint can be assigned
				// directly.
				canvasRect = transform.parent.parent.GetComponent<RectTransform>();
			}

			// ドロップスポットに置かれた時のイベント処理
			public void DroppedOn(PuzzleDrop drop) {
				this.drop = drop;
				isFit = true;
			}

			public void OnBeginDrag(PointerEventData e) {
				Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE);

				// ドロップポイントから削除
				if (drop != null) {
					drop.RemoveObjFromDrop();
					drop = null;
				}	
				// 最初は親をツリー上Canvasにします（それでないとドラッグ中に他のドロップ処理が働いてしまう）
				transform.SetParent(canvasRect, false);
				canvasGroup.blocksRaycasts = false;

				isFit = false;
			}

			public void OnDrag(PointerEventData e) {
				rect.localPosition = GetLocalPositionFromScreenPoint(e.position);
			}

			public void OnEndDrag(PointerEventData e) {
				if (!isFit) {
					transform.SetParent(originalParent, false);
					transform.localPosition = originPos;
				}

				canvasGroup.blocksRaycasts = true;
			}

			private Vector2 GetLocalPositionFromScreenPoint(Vector2 screenPoint) {
				Vector2 localPoint = Vector2.zero;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(
					canvasRect,
					screenPoint,
					mainCamera,
					out localPoint
				);

				return localPoint;
			}

			public void moveBackToOrigin() {
				// Restores only the local position; the piece keeps whatever parent it has at the
				// time.
				transform.localPosition = originPos;
			}
	}
}

/*
 * Drives pointer input on a start or goal piece, and the cell hits during the answer slide.
 * Pressing lifts and enlarges the piece, dragging moves it within the grid through the
 * controller's clamp and redraws the line, and releasing restores resting sizes.
 * SetControllerAndNumber must run first because every handler uses the controller.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Games.GetRich
{
	public class GetRichPieceController : MonoBehaviour, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
	{
		private GetRichController controller = null;
		private CanvasGroup canvasGroup;
		private int pieceNum;

		private void Start()
		{
			canvasGroup = GetComponent<CanvasGroup>();
		}
		
		public void SetControllerAndNumber( GetRichController c, int num )
		{
			controller = c;
			pieceNum = num;
		}

		public void OnPointerDown(PointerEventData e)
		{
			if(controller.IsAnswering()) {
				return ;
			}
			// ドラッグできるようにする
			canvasGroup.blocksRaycasts = false;
			// Dragしてるオブジェクトをを最上層にする
			transform.SetAsLastSibling();
			// 象さんを大きくする
			RectTransform[] rects = GetComponentsInChildren<RectTransform>();
			// A held start piece is 80 by 59 and a held goal 65 by 65; OnEndDrag sets them back.
			foreach(RectTransform rect in rects) {
				if(pieceNum == 0) {
					rect.sizeDelta = new Vector2( 80, 59 );
				}else{
					rect.sizeDelta = new Vector2( 65, 65 );
				}
			}
		}

		public void OnDrag(PointerEventData e)
		{
			if(controller.IsAnswering()) {
				return ;
			}
			Vector2 pos = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				transform.parent.GetComponent<RectTransform>(),
				e.position,
				Camera.main,
				out pos
			);
			// The point is taken in the parent's local space, the canvas the controller places
			// pieces on, so the controller's clamp applies unchanged.
			pos = controller.ReturnInFieldPos(pos);
			GetComponent<RectTransform>().localPosition = new Vector3(pos.x, pos.y, -2f);
			controller.SetLine();
		}

		public void OnEndDrag(PointerEventData e)
		{
			if(controller.IsAnswering()) {
				return;
			}
			// ドラッグを可能にする
			canvasGroup.blocksRaycasts = true;
			RectTransform[] rects = GetComponentsInChildren<RectTransform>();
			foreach(RectTransform rect in rects) {
				if(pieceNum == 0) {
					rect.sizeDelta = new Vector2( 68, 48);
				}else{
					rect.sizeDelta = new Vector2( 40, 40 );
				}
			}
		}

		// A tap with no drag ends no drag, so the release puts the piece back as OnEndDrag does.
		public void OnPointerUp(PointerEventData e)
		{
			OnEndDrag(e);
		}

		private void OnTriggerEnter2D(Collider2D col)
		{
			// Only a cell currently crossed by the line scores; its collider is turned off first
			// so it can't be hit twice, then it rises, spins and shrinks away.
			if(col.GetComponent<CalculationPiece>() && col.GetComponent<CalculationPiece>().TouchingLine()) {
				col.GetComponent<CalculationPiece>().InactiveCollider();
				iTween.MoveBy(col.gameObject, iTween.Hash("y", 0.5f, "time", 0.6f, "islocal", true, "easeType", iTween.EaseType.easeInOutSine));
				iTween.RotateTo(col.gameObject, iTween.Hash("y", 1080f, "time", 0.6f, "islocal", true, "easeType", iTween.EaseType.easeInOutSine));
				iTween.ScaleTo(col.gameObject, iTween.Hash("x",0,"y",0,"z",0, "time", 0.7f, "islocal", true, "easeType", iTween.EaseType.easeInOutSine));
				controller.UpdateScore(col.GetComponent<CalculationPiece>());
			}
		}
	}
}

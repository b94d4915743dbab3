/*
 * Lets the player drag a multi-cell block around a canvas. The handler on the grabbed cell claims
 * a static slot, so only one block moves at a time. It gathers its sibling cells under itself so
 * they move together and follows the pointer. On release it hands the cells back to their shared
 * parent, and it snaps back to where Start first found it when no grid cell took the drop. Static
 * flags expose the drag state to the controller and the grid cells.
 */
namespace Games.FitTheColorfulBlocks
{
	using UnityEngine;
	using UnityEngine.EventSystems;
	
	public class BlockMoveHandler_Colorful :
		MonoBehaviour,
		IBeginDragHandler,
		IDragHandler,
		IEndDragHandler
	{
		/// <summary>
		/// Shared by every instance: non-null while some cell is being dragged, and cleared in
		/// OnEndDrag.
		/// </summary>
		static GameObject activeBlock;
		static bool canDrag = true;
	
		CanvasGroup canvasGroup;
		Vector2 firstPos = Vector2.zero;
		static bool isDragging;
		bool isCallStart;
	
		public void OnBeginDrag(PointerEventData e)
		{
			if (FitBlocksController_Colorful.IsAnswering()) return;
			if (activeBlock == null) {
				activeBlock = this.gameObject;
			} else {
				return;
			}
			Transform[] blockChildren = transform.parent.gameObject.transform.GetComponentsInChildren<Transform>();
			transform.parent.transform.SetAsLastSibling(); // ドラッグ中のブロックを最前面に表示
			// Stepping back one index leaves the block second-to-last among its siblings rather
			// than last.
			int index = transform.parent.transform.GetSiblingIndex();
			transform.parent.transform.SetSiblingIndex(index - 1);
			foreach (Transform child in blockChildren) {
				if (child.tag == "block") {
					child.SetParent(gameObject.transform);
				}
			}
			// Raycasts are turned off so the drop reaches the grid cell under the pointer instead
			// of this block.
			canvasGroup.blocksRaycasts = false;
			canvasGroup.alpha = 0.7f;
			GridHandler_Colorful.isAnyDropped = false;
			canDrag = true;
			isDragging = true;
			FitBlocksController_Colorful.DisableButtons();
		}
	
		public void OnDrag(PointerEventData e)
		{
			if (!canDrag) return;
			if (this.gameObject != activeBlock) return;
			Vector2 pos;
	
			RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponent<RectTransform>(), e.position, Camera.main, out pos);
			transform.localPosition = pos;
		}
	
		public void OnEndDrag(PointerEventData e)
		{
			if (!canDrag) return;
			if (this.gameObject == activeBlock) {
				canvasGroup.blocksRaycasts = true;
				// Unity's input module sends OnDrop before OnEndDrag, so on a real drop a grid
				// cell has already set this flag.
				if (!GridHandler_Colorful.isAnyDropped) {
					transform.localPosition = firstPos;
				}
				Transform[] blockChildren = gameObject.transform.GetComponentsInChildren<Transform>();
				foreach (Transform child in blockChildren) {
					if (child.tag == "block") {
						child.SetParent(gameObject.transform.parent.transform);
					}
				}
				canvasGroup.alpha = 1f;
				canDrag = false;
				isDragging = false;
				activeBlock = null;
				FitBlocksController_Colorful.EnableButtons();
			}
		}
	
		public void Start()
		{
			// The controller calls Start again on each level change; the guard keeps the first
			// localPosition as the home spot.
			if (!isCallStart) {
				isCallStart = true;
				canvasGroup = transform.parent.gameObject.GetComponent<CanvasGroup>();
				firstPos = transform.localPosition;
				canDrag = false;
				isDragging = false;
				activeBlock = null;
			}
		}
	
		public void Restart()
		{
			transform.localPosition = firstPos;
			canDrag = true;
			isDragging = false;
		}
	
		public static bool IsDragging()
		{
			return isDragging;
		}
	
		public static GameObject ActiveBlock()
		{
			return activeBlock;
		}
	
		public static bool CanDrag() {
			return canDrag;
		}
	}
}

/*
 * Lets the player drag one block group at a time. activeBlock, canDrag and isDragging are static
 * and shared by all blocks. During a drag, the block-tagged objects under the parent are moved
 * under the dragged object so they travel with it. When the drag ends, they are handed back to the
 * parent.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.FitTheBlocks
{
    public class BlockMoveHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private static bool canDrag = true;

        private static GameObject activeBlock;
        private CanvasGroup canvasGroup;

        private static bool isDragging;
        private bool isCallStart;

        private Vector2 firstPos = Vector2.zero;

        public void OnBeginDrag(PointerEventData e)
        {
            if (FitBlocksController.IsAnswering())
            {
                return;
            }

            // 多重タッチを防止
            if (activeBlock == null)
            {
                activeBlock = gameObject;
            }
            else
            {
                return;
            }

            // 最前面に移動
            Transform[] children = transform.parent.gameObject.GetComponentsInChildren<Transform>();
            transform.parent.transform.SetAsLastSibling();

            // ブロックの中でもさらに最前面に移動
            int index = transform.parent.transform.GetSiblingIndex();
            // This leaves the parent second to last among its siblings; e.g. with 5 siblings it
            // ends at index 3.
            transform.parent.transform.SetSiblingIndex(index - 1);

            // 子要素のみを動かすようにする
            foreach (Transform child in children)
            {
                if (child.tag == "block")
                {
                    child.SetParent(gameObject.transform);
                }
            }

            // Turning off raycasts lets pointer events pass through the dragged group to what lies
            // beneath it.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.alpha = 0.7f;

            // Checked when the drag ends: if nothing sets it during the drag, the block snaps back
            // to firstPos.
            GridHandler.isAnyDropped = false;
            canDrag = true;
            isDragging = true;

            FitBlocksController.DisableButtons();
        }

        public void OnDrag(PointerEventData e)
        {
            if (!canDrag || gameObject != activeBlock)
            {
                return;
            }
            Vector2 position;
            // Turns the screen point into the parent rect's local space through Camera.main.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                transform.parent.GetComponent<RectTransform>(),
                e.position, Camera.main, out position);
            transform.localPosition = position;
        }

        public void OnEndDrag(PointerEventData e)
        {
            if (!canDrag || gameObject != activeBlock)
            {
                return;
            }
            canvasGroup.blocksRaycasts = true;
            if (!GridHandler.isAnyDropped)
                transform.localPosition = firstPos;
            Transform[] children = gameObject.GetComponentsInChildren<Transform>();
            foreach (Transform child in children)
            {
                if (child.tag == "block")
                {
                    child.SetParent(gameObject.transform.parent.transform);
                }
            }
            canvasGroup.alpha = 1f;
            // canDrag stays false until the next OnBeginDrag, so stray drag events are ignored.
            canDrag = false;
            isDragging = false;
            activeBlock = null;
            FitBlocksController.EnableButtons();
        }

        public void Start()
        {
            // Runs once per instance, even if Start is also called by hand. It resets the shared
            // static state and records the home position.
            if (!isCallStart)
            {
                isCallStart = true;
                canvasGroup = transform.parent.GetComponent<CanvasGroup>();
                firstPos = transform.localPosition;
                canDrag = false;
                isDragging = false;
                activeBlock = null;
            }
        }

        /// <summary>
        /// Leaves activeBlock untouched.
        /// </summary>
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

        public static bool CanDrag()
        {
            return canDrag;
        }
    }
}

/*
 * Serves as the base for draggable program pieces. The piece holds no drag logic of its own.
 * Pointer down, begin drag and drag all forward to one callback, and end drag or a plain pointer
 * up forward to another. Both callbacks are set through SetDragCallbacks, and until then these
 * events do nothing. The piece also carries the list of pieces it belongs to and an earlier
 * sibling index. SetAsGhost turns it into a faint copy that lets pointer events pass through.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace Games.OneStrokeProgramming
{

    public class BasePuzzlePiece : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler, IPointerUpHandler, IPointerDownHandler
    {
        [SerializeField]
        protected Image pieceImage;
        [SerializeField]
        protected PuzzlePieceTypes pieceType;

        [SerializeField]
        protected int previousSiblingIndex;
        [SerializeField]
        protected List<BasePuzzlePiece> parentPuzzlePieceList;

        [SerializeField]
        private CornerPuzzlePiece cornerPuzzlePiece;
        [SerializeField]
        private CanvasGroup canvasGroup;

        private UnityEngine.Events.UnityAction<PointerEventData> onDragCallback;
        private UnityEngine.Events.UnityAction<PointerEventData> onEndDragCallback;

        public CornerPuzzlePiece CornerPuzzlePiece { get { return cornerPuzzlePiece; } }
        public int PreviousSiblingIndex { get { return previousSiblingIndex; } set { previousSiblingIndex = value; } }
        public List<BasePuzzlePiece> ParentPuzzlePieceList { get { return parentPuzzlePieceList; } set { parentPuzzlePieceList = value; } }

        public PuzzlePieceTypes GetPieceType()
        {
            return pieceType;
        }

        public Image GetPieceImage()
        {
            return pieceImage;
        }

        public void SetAsGhost()
        {
            // Fades the piece to 0.35 and turns off raycast blocking and interaction, so pointer
            // events reach what lies under it.
            canvasGroup.alpha = 0.35f;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
        }

        public void SetDragCallbacks(UnityEngine.Events.UnityAction<PointerEventData> drag, UnityEngine.Events.UnityAction<PointerEventData> end)
        {
            onDragCallback = drag;
            onEndDragCallback = end;
        }

        /// <summary>
        /// Pointer down goes to the drag callback too, so a press with no movement still reaches
        /// it.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (onDragCallback != null)
            {
                onDragCallback(eventData);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // A release that ends a drag is passed on by OnEndDrag, so it is skipped here and the
            // end callback is not sent twice.
            if (eventData.dragging)
                return;

            if (onEndDragCallback != null)
            {
                onEndDragCallback(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (onDragCallback != null)
            {
                onDragCallback(eventData);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (onDragCallback != null)
            {
                onDragCallback(eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (onEndDragCallback != null)
            {
                onEndDragCallback(eventData);
            }
        }

        /// <summary>
        /// Empty hooks for subclasses to override; nothing in this class calls them.
        /// </summary>
        public virtual void OnDragStarted() { }
        public virtual void OnDragFinished() { }
    }


}

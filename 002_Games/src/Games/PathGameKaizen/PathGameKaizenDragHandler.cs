/*
 * Moves a piece with the mouse and lifts it out of a frame or slot while it is dragged. On drag
 * start it remembers the piece's position and parent, and empties the frame it came from in both
 * the frame and the controller. It then reparents the piece two levels up with raycasts off. At
 * drag end it snaps the piece back when no drop gave it another parent, re-registering it with any
 * frame it left.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.PathGameKaizen
{
    public class PathGameKaizenDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Static reference to the piece in a drag, which is null between drags.
        /// </summary>
        public static GameObject pieceBeingDragged;
        private Vector3 initialPosition;
        private Transform startParent;
        private CanvasGroup canvasGroup;
        private bool start = true;

        public void OnBeginDrag(PointerEventData eventData)
        {
            pieceBeingDragged = gameObject;
            initialPosition = gameObject.transform.position;

            startParent = transform.parent;

            PathGameKaizenController gameController = GameObject.FindObjectOfType<PathGameKaizenController>();
            PathGameKaizenPiece piece = pieceBeingDragged.GetComponent<PathGameKaizenPiece>();
            // A frame is recognised by its component on the piece's direct parent.
            PathGameKaizenFrame frame = pieceBeingDragged.transform.parent.GetComponent<PathGameKaizenFrame>();

            if (frame)
            {
                frame.SetIsTaken(false);
                // The frame stores 20 while empty, while the controller's record for the frame
                // becomes -1.
                frame.SetInputPiece(20);
                gameController.RemovePieceFromFrame(frame.frameNumber, piece.GetPieceType());
            }
            else
            {
                PathGameKaizenSlot slot = piece.transform.parent.GetComponent<PathGameKaizenSlot>();
            }

            canvasGroup = GetComponent<CanvasGroup>();
            // With raycasts off, drop targets under the pointer can receive the drop.
            canvasGroup.blocksRaycasts = false;
            // Reparenting lifts the piece out of its slot or frame. OnEndDrag checks for this
            // parent to detect that no drop happened.
            pieceBeingDragged.transform.SetParent(startParent.parent.parent);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Uses the mouse position rather than the event's position. A z of 10 places the
            // target 10 units in front of the main camera in world space.
            Vector3 mousePosition = Input.mousePosition;
            mousePosition.z = 10.0f;
            Vector3 target = Camera.main.ScreenToWorldPoint(mousePosition);
            transform.position = target;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // The static reference is cleared before the snap-back check.
            pieceBeingDragged = null;
            canvasGroup.blocksRaycasts = true;

            // The parent still being the start parent or the drag layer means no drop reparented
            // the piece, so it snaps back to its slot. A frame it snaps back to holds it again.
            if (transform.parent == startParent || transform.parent == startParent.parent.parent)
            {
                transform.position = initialPosition;
                transform.SetParent(startParent);
                PathGameKaizenFrame frame = startParent.GetComponent<PathGameKaizenFrame>();
                if (frame)
                {
                    int pieceType = GetComponent<PathGameKaizenPiece>().GetPieceType();
                    frame.SetIsTaken(true);
                    frame.SetInputPiece(pieceType);
                    GameObject.FindObjectOfType<PathGameKaizenController>().AddPieceToFrame(frame.frameNumber, pieceType);
                }
            }

            GetComponent<CanvasGroup>().blocksRaycasts = true;

        }
    }
}

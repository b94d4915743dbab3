/*
 * One piece slot of the black-and-white game, used for board tiles, placement ghosts and choices.
 * SetPieceType stores the type and the two flags and redraws the piece from the parameters asset.
 * A tap reaches the game through OnPointerDown, which forwards the event to the end-drag callback
 * stored by SetDragCallbacks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Tween = DG.Tweening.Tween;
using UnityEngine.Events;

namespace Games.BlackWhiteTictactoe
{
    public class Tile : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler, IPointerUpHandler, IPointerDownHandler
    {
        [SerializeField] private BlackWhiteTictactoeParameters parameters;
        [SerializeField] private PieceTypes pieceType;
        [SerializeField] private Image pieceImage;
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private Outline outline;
        [SerializeField] private Image overlay;
        [SerializeField] private bool isGhost;
        [SerializeField] private bool isChoice;
        [SerializeField] private CanvasGroup canvasGroup;
        private UnityAction<PointerEventData> onDragCallback;
        private UnityAction<PointerEventData> onEndDragCallback;

        public bool IsGhost() => isGhost;

        public bool IsChoice() => isChoice;

        public PieceTypes GetPieceType() => pieceType;

        /// <summary>
        /// Every call overwrites both flags, so a call with the defaults turns a ghost or a choice
        /// into a plain board piece. None hides the tile and stops it from catching taps. Otherwise
        /// the group is shown first, and ghosts then drop to 0.5 alpha; this works only because it
        /// comes after SetCanvasGroupsVisible sets alpha to 1.
        /// </summary>
        public void SetPieceType(PieceTypes type, bool isGhost = false, bool isChoice = false)
        {
            this.isGhost = isGhost;
            this.isChoice = isChoice;

            pieceType = type;
            if (type == PieceTypes.None)
            {
                SetCanvasGroupsVisible(canvasGroup, false);
                return;
            }

            SetCanvasGroupsVisible(canvasGroup, true);
            overlay.enabled = isGhost;
            overlay.color = parameters.GetPieceOverlayColor(pieceType);
            canvasGroup.alpha = isGhost ? 0.5f : 1.0f;
            rectTransform.sizeDelta = parameters.GetPieceSize(type);
            pieceImage.color = parameters.GetPieceColor(type);
            pieceImage.sprite = parameters.GetPieceSprite(type);
            outline.effectColor = parameters.GetPieceOutlineColor(type);
        }

        private bool IsPermanent()
        {
            return pieceType == PieceTypes.BlackPermanent || pieceType == PieceTypes.WhitePermanent;
        }

        private void SetCanvasGroupsVisible(CanvasGroup canvas, bool isVisible)
        {
            canvas.alpha = isVisible ? 1 : 0;
            canvas.blocksRaycasts = isVisible;
            canvas.interactable = isVisible;
        }

        public void SetDragCallbacks(UnityAction<PointerEventData> drag, UnityAction<PointerEventData> end)
        {
            onDragCallback = drag;
            onEndDragCallback = end;
        }

        /// <summary>
        /// Forwards the press itself rather than a drag end, so a selection happens on pointer
        /// down. Nothing happens if no callback has been set.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (onEndDragCallback != null)
                onEndDragCallback.Invoke(eventData);
        }

         public void OnPointerUp(PointerEventData eventData)
        {
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}

/*
 * Makes a player piece draggable across the canvas. On release it always returns to its place in
 * the tray, while the FourIsInvalidDrop under the pointer reads its info code to mark a hole.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.FourIsInvalid
{
    public class FourIsInvalidDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] Camera mainCamera = null;
        [SerializeField] CanvasGroup canvasGroup = null;

        int info;   // 0: hole  1: batu  2: maru

        Vector3 initialPos;
        RectTransform DragPiecesRect;
        RectTransform canvasRect;

        void Start()
        {
            // The piece must sit directly in the tray, and the tray directly in the canvas.
            // initialPos is read here, after SetPlayerPieces has already placed the piece.
            initialPos = this.transform.localPosition;
            DragPiecesRect = this.transform.parent.GetComponent<RectTransform>();
            canvasRect = this.transform.parent.parent.GetComponent<RectTransform>();
        }

        public void OnBeginDrag(PointerEventData pointerEventData)
        {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE, false);
            // Moving the piece under the canvas lets the canvas-local point from
            // GetLocalPositionFromScreen be used as its localPosition unchanged.
            this.transform.SetParent(canvasRect);
            // Without this, the piece itself would catch the raycast and the hole below would not
            // receive OnDrop.
            canvasGroup.blocksRaycasts = false;
        }

        public void OnDrag(PointerEventData pointerEventData)
        {
            this.transform.localPosition = GetLocalPositionFromScreen(pointerEventData.position);
        }

        public void OnEndDrag(PointerEventData pointerEventData)
        {
            // This runs whether or not the piece landed on a hole, so the same piece can be
            // dragged again.
            this.transform.SetParent(DragPiecesRect);
            this.transform.localPosition = initialPos;
            canvasGroup.blocksRaycasts = true;
        }

        public void SetInfo(int info)
        {
            this.info = info;
        }

        public int GetInfo()
        {
            return info;
        }

        private Vector2 GetLocalPositionFromScreen(Vector2 screenPoint)
        {
            Vector2 localPoint = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPoint, mainCamera, out localPoint);
            return localPoint;
        }
    }
}

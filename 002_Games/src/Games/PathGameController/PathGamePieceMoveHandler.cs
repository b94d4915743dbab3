/*
 * Lets a piece be dragged across the canvas and returns it to its start when it is not dropped on
 * a free frame. Each drag start raises the static DragingPiece count, lifts the piece above its
 * siblings and publishes it as lastDraged for the frame's OnDrop. If the piece was sitting in a
 * frame, the drag start also takes back that frame's occupied and matched counts. Dragging is
 * refused while the controller's isAnswering flag is set.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.PathGameController
{
    /// <summary>
    /// ピースの操作を制御するクラス
    /// </summary>
    public class PathGamePieceMoveHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Shared with PathGameFrameHandler, which moves this transform onto the frame that
        /// receives the drop.
        /// </summary>
        public static RectTransform lastDraged;
        /// <summary>
        /// ピースの位置
        /// </summary>
        public Vector2 firstPos = Vector2.zero;

        private Vector2 localPos = Vector2.zero;
        private RectTransform obj;
        /// <summary>
        /// True only for a drag that incremented DragingPiece, so each increment is undone exactly
        /// once.
        /// </summary>
        private bool isCounted;

        /// <summary>
        /// ピースの添付判定
        /// </summary>
        public int nowPieceNum;

        private CanvasGroup cangrp;
        /// <summary>
        /// ピースの設置判定
        /// </summary>
        public bool isOccupying;
        public GameObject occupyingFrame;

        [SerializeField]
        private Vector3 firstScale;

        [SerializeField]
        private Vector3 onFrameScale;

        /// <summary>
        /// ドラッグスタート
        /// </summary>
        public void OnBeginDrag(PointerEventData e)
        {
            if (PathGameController.isAnswering)
            {
                return;
            }
            // Incremented only after the isAnswering check; OnEndDrag decrements only a drag that
            // was counted here.
            PathGameController.DragingPiece++;
            isCounted = true;
            
            // Turning off raycast blocking lets the pointer reach the frame under the piece so
            // that the frame receives OnDrop.
            cangrp.blocksRaycasts = false;

            // 他のピースより手前にもっていく
            transform.SetAsLastSibling();
            lastDraged = obj;

            // The on-frame scale is applied for the whole drag. firstScale is restored only on
            // snap-back or Reset.
            obj.localScale = onFrameScale;
            // Cleared so that only a drop during this drag can keep the piece from snapping back.
            PathGameFrameHandler.isAnyDropped = false;

            // 添付されているピースをはずした場合の処理
            if (isOccupying)
            {
                PathGameFrameHandler tempFrame =
                    occupyingFrame.GetComponent(typeof(PathGameFrameHandler)) as PathGameFrameHandler;
                // Frees the frame the piece is lifted from. The piece's own isOccupying stays set
                // until the piece lands on another frame or snaps back.
                tempFrame.isOccupied = false;
                PathGameFrameHandler.occuriedFrames--;

                if (tempFrame.isMatched)
                {
                    tempFrame.isMatched = false;
                    PathGameFrameHandler.matchedFrames--;
                }
            }
        }

        /// <summary>
        /// ドラッグ中の処理
        /// </summary>
        public void OnDrag(PointerEventData e)
        {
            if (!PathGameController.isAnswering && PathGameController.DragingPiece <= 1)
            {
                // 移動させる
                RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponent<RectTransform>(), e.position, Camera.main, out this.localPos);
                this.obj.localPosition = this.localPos;
            }
        }
        /// <summary>
        /// ドラッグ終了
        /// </summary>
        public void OnEndDrag(PointerEventData e)
        {
            if (isCounted)
            {
                PathGameController.DragingPiece--;
                isCounted = false;
            }
            cangrp.blocksRaycasts = true;

            // 添付されていない場合は元居た所に戻す
            if ((!PathGameController.isAnswering) && (!PathGameFrameHandler.isAnyDropped))
            {
                // The piece goes back to firstPos, which Start captured, and drops its frame link.
                obj.localPosition = firstPos;
                this.obj.localScale = firstScale;
                occupyingFrame = null;
                isOccupying = false;
            }
        }

        /// <summary>
        /// ピースの初期化
        /// </summary>
        public void Start()
        {
            // firstPos is taken from the piece's layout position on first use and becomes its
            // return point.
            this.obj = GetComponent<RectTransform>();
            this.cangrp = GetComponent<CanvasGroup>();
            this.firstPos = this.obj.localPosition;
        }

        /// <summary>
        /// ピースの参照を除去
        /// </summary>
        public void Reset()
        {
            // Reset can run before Unity calls Start, so it fills in the cached references itself.
            if (obj == null) Start();
            obj.localPosition = firstPos;
            obj.localScale = firstScale;
            isOccupying = false;
            occupyingFrame = null;
        }
    }
}

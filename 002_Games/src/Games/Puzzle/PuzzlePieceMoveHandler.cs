/*
 * Lets a candidate puzzle piece be dragged across a UI canvas and snaps it back to its start when
 * no frame accepted the drop. Beginning a drag frees any frame the piece occupied and updates
 * FrameHandler's shared counters. Ending a drag restores raycasts and the sibling order. Start and
 * Reset record the resting position, and Reset also reads the piece number from the sprite name.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

using Debug = UnityEngine.Debug;

namespace Games.Puzzle
{
    public class PuzzlePieceMoveHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// The piece dragged most recently, shared across all instances.
        /// </summary>
        public static RectTransform lastDraged;
        private RectTransform obj;
        private Vector2 firstPos = Vector2.zero;
        private Vector2 localPos = Vector2.zero;
        private int sibling;
        public int nowPieceNum;
        private CanvasGroup cangrp;
        public bool isOccupying = false;
        public GameObject occupyingFrame = null;

        public void OnBeginDrag(PointerEventData e)
        {
            PuzzleController.DragingPiece++;
            Debug.Log("DragingPiece = " + PuzzleController.DragingPiece);
            // Raycasts are turned off during the drag so that the target under the pointer, not
            // this piece, receives the drop.
            cangrp.blocksRaycasts = false;

            // Drawn on top during the drag; OnEndDrag restores the index saved in Start.
            transform.SetAsLastSibling();
            lastDraged = obj;

            // Cleared here so that OnEndDrag can tell whether a frame accepted this drop.
            FrameHandler.isAnyDropped = false;

            // Leaving a frame frees it: the occupied count drops, and if the piece was a match,
            // the matched count drops too.
            if (isOccupying)
            {
                FrameHandler occupyingFrameScript = occupyingFrame.GetComponent(typeof(FrameHandler)) as FrameHandler;
                occupyingFrameScript.isOccupied = false;
                FrameHandler.occuriedFrames--;

                if (occupyingFrameScript.isMatched)
                {
                    occupyingFrameScript.isMatched = false;
                    FrameHandler.matchedFrames--;
                }
            }
        }

        public void OnDrag(PointerEventData e)
        {
            // Movement stops once an answer is in progress or when more than one piece is being
            // dragged at the same time.
            if (!PuzzleController.isAnswering && PuzzleController.DragingPiece <= 1)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponent<RectTransform>(), e.position, Camera.main, out localPos);
                obj.localPosition = localPos;
            }
        }

        public void OnEndDrag(PointerEventData e)
        {
            PuzzleController.DragingPiece--;
            Debug.Log("DragingPiece = " + PuzzleController.DragingPiece);
            cangrp.blocksRaycasts = true;
            transform.SetSiblingIndex(sibling);

            // With no drop and no answer in progress, the piece returns to firstPos and occupies
            // no frame.
            if (!PuzzleController.isAnswering && !FrameHandler.isAnyDropped)
            {
                obj.localPosition = firstPos;
                isOccupying = false;
                occupyingFrame = null;
            }
        }

        void Start()
        {
            obj = GetComponent<RectTransform>();
            sibling = transform.GetSiblingIndex();
            cangrp = GetComponent<CanvasGroup>();
            firstPos = obj.localPosition;
        }

        public void PieceNameSet()
        {
            // Expects a sprite name ending in a hyphen and a number; for example, "name-7" gives
            // 7.
            nowPieceNum = int.Parse(gameObject.GetComponentInChildren<Image>().sprite.name.Split('-').Last());
        }

        public void Reset()
        {
            obj = GetComponent<RectTransform>();
            // The current position becomes the new home, so MondaiSelector places the piece before
            // calling Reset.
            firstPos = obj.localPosition;
            isOccupying = false;
            occupyingFrame = null;

            PieceNameSet();
        }
    }
}

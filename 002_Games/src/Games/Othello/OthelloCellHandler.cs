/*
 * Shows one Othello cell and relays pointer input to the shared OthelloController. Pointer-down
 * shows a half-transparent black preview when the controller allows a move, and pointer-up clears
 * it. A click asks the controller to place the piece and then draws it opaque black. The
 * controller's IsSelecting flag is shared by every cell, so only one preview is raised at a time,
 * and the controller starts TurnCell to animate a flip to black.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Games.Othello
{
    public class OthelloCellHandler : MonoBehaviour
    {
        [HideInInspector]
        public OthelloController Controller;

        public int PosX;
        public int PosY;

        [SerializeField]
        private Image piece;

        [SerializeField]
        private EventTrigger EventTrriger;

        /// <summary>
        /// The codes match the controller's board: 0 hides the piece, 1 draws it black and 2 draws
        /// it white. Any other value leaves the image as it was.
        /// </summary>
        public void SetPiece(int pieceNum)
        {
            switch (pieceNum)
            {
                case 0:
                    piece.gameObject.SetActive(false);
                    break;
                case 1:
                    piece.gameObject.SetActive(true);
                    piece.color = Color.black;
                    break;
                case 2:
                    piece.gameObject.SetActive(true);
                    piece.color = Color.white;
                    break;
                default:
                    break;
            }
        }

        public void OnPointerDown()
        {
            if (Controller.CanPut(PosX, PosY) && !Controller.IsSelecting)
            {
                Controller.IsSelecting = true;
                Color color = Color.black;
                color.a = 0.5f;
                piece.color = color;
                piece.gameObject.SetActive(true);
            }
        }

        public void OnPointerUp()
        {
            if (Controller.IsSelecting)
            {
                Controller.IsSelecting = false;
                piece.gameObject.SetActive(false);
            }
        }

        public void OnPointerClick()
        {
            if (Controller.CanPut(PosX, PosY))
            {
                Controller.PutPiece(PosX, PosY);
                piece.gameObject.SetActive(true);
                piece.color = Color.black;
            }
        }

        /// <summary>
        /// Squeezes the piece to a tenth of its width in 0.25 s, turns it black while thin, then
        /// widens it back, a flip of about 0.5 s.
        /// </summary>
        public IEnumerator TurnCell()
        {
            iTween.ScaleTo(piece.gameObject, new Vector3(0.1f, 1, 1), 0.25f);
            yield return new WaitForSeconds(0.25f);
            piece.color = Color.black;
            iTween.ScaleTo(piece.gameObject, new Vector3(1, 1, 1), 0.25f);
            yield return new WaitForSeconds(0.25f);
        }
    }
}

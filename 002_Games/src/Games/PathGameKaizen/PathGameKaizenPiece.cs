/*
 * Holds a puzzle piece's type and the sprite that shows it. InitializePiece records the current
 * parent, sets the type and picks the sprite at that index, so typeNumber must be a valid index
 * into pieceImages. The slot drop logic reads the type back through GetPieceType.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

namespace Games.PathGameKaizen
{ public class PathGameKaizenPiece : MonoBehaviour
    {
        [SerializeField]
        private Sprite[] pieceImages;
        [SerializeField]
        private int pieceNumber;
        [SerializeField]
        private int pieceType;
        [SerializeField]
        private bool isActive;
        [SerializeField]
        private Transform initialParent;
        public void InitializePiece (int typeNumber)
        {
            // Read before any slot reparents the piece on drop, so GetInitialParent keeps the
            // starting parent.
            initialParent = transform.parent;
            pieceType = typeNumber;
            Image image = GetComponent <Image> ();
            image.sprite = pieceImages[typeNumber];
        }
        public int GetPieceType ()
        {
            return pieceType;
        }
        public Transform GetInitialParent ()
        {
            return initialParent;
        }
        public void SetIsActive(bool input)
        {
          isActive = input;
        }

    }
}

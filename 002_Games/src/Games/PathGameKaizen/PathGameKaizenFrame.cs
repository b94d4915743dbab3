/*
 * Holds one frame's number, whether it holds a piece and which piece type, and shows either a
 * fixed piece sprite or the empty sprite. The controller calls InitializeFrame for each question
 * and reads GetIsTaken afterwards. The drag handler toggles the taken flag and the stored type as
 * pieces move in and out.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Games.PathGameKaizen
{
    public class PathGameKaizenFrame : MonoBehaviour
    {
        [SerializeField]
        public int frameNumber;
        [SerializeField]
        private bool isTaken;
        [SerializeField]
        private Sprite[] fixedImages;
        [SerializeField]
        private int inputPiece;
        private bool isShown;

        public void InitializeFrame(bool isFixed, int typeNumber)
        {
            Image frame = GetComponent<Image>();

            if (isFixed)
            {
                // fixedImages[0] is the empty-frame sprite, so type n uses index n + 1. Example:
                // type 3 shows fixedImages[4].
                frame.sprite = fixedImages[typeNumber + 1];
                this.inputPiece = typeNumber;
                this.isTaken = true;
            }
            else
            {
                // An open frame keeps its previous inputPiece, and only isTaken marks it as empty.
                this.isTaken = false;
                frame.sprite = fixedImages[0];
            }
        }

        public bool GetIsTaken()
        {
            return this.isTaken;
        }

        public void SetIsTaken(bool input)
        {
            this.isTaken = input;
        }

        public void SetInputPiece(int input)
        {
            this.inputPiece = input;
        }
    }
}

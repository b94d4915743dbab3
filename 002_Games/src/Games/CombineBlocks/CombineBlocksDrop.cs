/*
 * Receives a dragged block group dropped on a board cell and asks the main controller whether the
 * group fits there. On a fit it plays a sound, marks the drag as fitted and reparents the group to
 * the board so that the grabbed piece sits on this cell. After each fit it asks the controller
 * whether the puzzle is complete and, if it is, starts the controller's submission coroutine.
 * SetMainController must be called before any drop arrives.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.CombineBlocks
{
    public class CombineBlocksDrop : MonoBehaviour, IDropHandler
    {
        [SerializeField]
        private GameObject block;
        [SerializeField]
        private RectTransform rect;

        public bool canPlace;
        private CombineBlocksController mainController;

        private Transform board;

        private void Start()
        {
            this.canPlace = true;
            // The cell's parent is the board, which also becomes the parent of placed groups, so
            // the cell and the group share one local space.
            this.board = this.transform.parent;
        }

        public void SetMainController(CombineBlocksController controller)
        {
            this.mainController = controller;
        }

        public void OnDrop(PointerEventData pointerEventData)
        {
            Transform myParent = pointerEventData.pointerDrag.transform;
            CombineBlocksDrag _drag = myParent.GetComponent<CombineBlocksDrag>();

            if (myParent == null)
            {
                return;
            }
            foreach (Transform child in myParent)
            {
                if (!child.name.Equals(this.block.name + "(Clone)"))
                {
                    child.GetComponent<CanvasGroup>().blocksRaycasts = false;
                }
            }

            if (this.mainController.CheckFit(myParent, this.transform))
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_FITTHEBLOCK);
                _drag.isFit = true;
                // Passing false keeps the local values, and the position is overwritten on the
                // next lines anyway.
                myParent.SetParent(this.board.transform, false);
                Vector3 pressOffset = _drag.GetPressedChildLocalPosition();
                // Example: a cell at (100, 50) and a pressed offset of (20, 0) put the group at
                // (80, 50), which places the pressed piece on the cell.
                myParent.localPosition = this.transform.localPosition - pressOffset;

                if (this.mainController.CheckAnswer())
                {
                    StartCoroutine(this.mainController.SubmitAns(true));
                }
            }
        }
    }
}

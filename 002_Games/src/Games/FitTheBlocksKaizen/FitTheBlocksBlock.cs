/*
 * Marks one cell of the draggable shape as the cell under the pointer. Entering it sets its flag
 * and hands its transform to the drag controller, which must be injected first through
 * SetDragController.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.FitTheBlocksKaizen
{
    public class FitTheBlocksBlock : MonoBehaviour, IPointerEnterHandler
    {
        private FitTheBlocksDrag dragController;
        private bool isActiveChild;

        public void SetDragController(FitTheBlocksDrag dragController)
        {
            this.dragController = dragController;
        }

        public void OnPointerEnter(PointerEventData e)
        {
            isActiveChild = true;
            dragController.SetActiveChild(transform);
        }

        public bool IsActiveChild()
        {
            return isActiveChild;
        }
    }
}

/*
 * Lets a free board cell accept the dragged shape. On drop it asks the controller's CheckFit,
 * which also records the active child's offset here through SetActiveChildLocalPosition.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.FitTheBlocksKaizen
{
    public class FitTheBlocksDrop : MonoBehaviour, IDropHandler
    {
        private FitTheBlocksController mainController;
        private Vector3 activeChildLocalPosition;

        public void SetMainController(FitTheBlocksController mainController)
        {
            this.mainController = mainController;
        }

        public void SetActiveChildLocalPosition(Vector3 localPos)
        {
            activeChildLocalPosition = localPos;
        }

        public void OnDrop(PointerEventData e)
        {
			Debug.Log("on drop");
			if (mainController.CheckFit())
            {
				Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_FITTHEBLOCK, false);
				Transform draggingBlock = e.pointerDrag.transform;
				draggingBlock.SetParent(transform.parent, false);
                FitTheBlocksDrag dragBlock = draggingBlock.GetComponent<FitTheBlocksDrag>();
                // Once it is parented into the board layout, the shape is placed so its pointed
                // cell sits on this cell, using this cell's local position minus that offset.
                // Setting isFit stops OnEndDrag from sending the shape back.
                draggingBlock.localPosition = transform.localPosition - activeChildLocalPosition;
                dragBlock.isFit = true;
                StartCoroutine(mainController.GoToNextQuestion());
            }
        }
    }
}

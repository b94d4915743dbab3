/*
 * Reports the pointer entering this block to its piece's drag controller as the pressed child;
 * SetDragController must run first.
 */
namespace Games.CombineBlocks
{
	using UnityEngine;
	using UnityEngine.EventSystems;

	public class CombineBlocksBlock : MonoBehaviour, IPointerEnterHandler
	{
		private CombineBlocksDrag dragController;

		public void SetDragController(CombineBlocksDrag controller)
		{
			this.dragController = controller;
		}

		public void OnPointerEnter(PointerEventData pointerEventData)
		{
			this.dragController.SetPressedChild(this.transform);
		}
	}
}

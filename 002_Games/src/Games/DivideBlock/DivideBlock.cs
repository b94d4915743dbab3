using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.DivideBlock
{
	/// <summary>
	/// One block of a question prefab (pos is its cell in the grid). Pressing it, or entering it with
	/// the button held, paints it in the controller's current colour and adds it to that colour's group.
	/// </summary>
	public class DivideBlock : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler
	{
		public Vector2 pos;
		public bool isSelected = false;

		public void OnPointerDown (PointerEventData eventData)
		{
			Select ();
		}

		public void OnPointerEnter (PointerEventData eventData)
		{
			if (Input.GetMouseButton (0))
				Select ();
		}

		private void Select ()
		{
			DivideSameController controller = DivideSameController.Instance;
			if (isSelected)
				return;
			isSelected = true;
			controller.selectingBlocks [controller.currentColorNum].Add (this);
			GetComponent<Renderer> ().material.color = controller.colors [controller.currentColorNum];
		}
	}
}

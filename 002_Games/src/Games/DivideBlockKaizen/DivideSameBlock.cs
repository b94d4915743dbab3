/*
 * Makes one grid block selectable: a press takes a colour from the controller and paints the
 * block, dragging over other blocks while held paints them the same colour, and a later click on
 * an already selected block returns it to its starting colour. After each press or drag-over it
 * asks the controller whether all blocks are selected and, if so, to check the answer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Games.DivideBlockKaizen
{
	public class DivideSameBlock : MonoBehaviour,
		IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerClickHandler
	{
		// Blockの画像
		[SerializeField]
		private Image image;

		// コントローラ
		private DivideSameController mainController;

		// 選択しているかどうか
		private bool isSelected = false;

		// 連続して色が変わらないようにする処理に利用する
		private bool afterSelected = false;

		private Color defaultColor;

		void Start()
		{
			defaultColor = image.color;
		}

		public void SetMainController(DivideSameController mainController)
		{
			this.mainController = mainController;
		}

		public void OnPointerDown(PointerEventData pointerEventData)
		{
			mainController.isTouching = true;
			if (!isSelected)
			{
				// An unselected block starts a new colour; a selected one hands its own colour
				// back as the next colour, so a drag from it extends that group.
				mainController.SetNextColor();
				afterSelected = true;
			}
			else
			{
				mainController.SetNextColor(image.color);
				afterSelected = false;
			}
			isSelected = true;
			image.color = mainController.GetNextColor();

			if (mainController.CheckAllSelected())
				mainController.CheckAnswer();
		}

		public void OnPointerUp(PointerEventData pointerEventData)
		{
			mainController.isTouching = false;
		}

		public void OnPointerEnter(PointerEventData pointerEventData)
		{
			if (mainController.isTouching)
			{
				isSelected = true;
				image.color = mainController.GetNextColor();
			}

			if (mainController.CheckAllSelected())
				mainController.CheckAnswer();
		}

		public void OnPointerClick(PointerEventData pointerEventData)
		{
			// afterSelected is true only when this same press selected the block, so the click
			// ending that press leaves it painted; a later click on it clears it.
			if (isSelected && !afterSelected)
			{
				image.color = defaultColor;
				isSelected = false;
				afterSelected = false;
			}
		}

		public bool IsSelected()
		{
			return isSelected;
		}

		public Color GetDefaultColor()
		{
			return defaultColor;
		}

		public Color GetBlockColor()
		{
			return image.color;
		}
	}
}

/*
 * A drawn line between two circles that the player can click to delete. The click removes the link
 * from both circles' connection lists, destroys the line object and then calls the board's
 * SumbitAnswer.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.NumberLink {
	public class NumberLinkLineDraw : MonoBehaviour, IPointerClickHandler {
		public Animator animator;
		private NumberLinkNumberCircle numberCircle1;
		private NumberLinkNumberCircle numberCircle2;
		private NumberLinkBoard boardController;

		public void SetConnection(NumberLinkNumberCircle nc1, NumberLinkNumberCircle nc2) {
			numberCircle1 = nc1;
			numberCircle2 = nc2;
		}
		public void SetboardController(NumberLinkBoard boardController) {
			this.boardController = boardController;
		}

		public void OnPointerClick(PointerEventData pointerEventData) {
			// Clicks are ignored while answering, or until SetConnection has supplied both ends.
			if(boardController.IsAnswering() || numberCircle1 == null || numberCircle2 == null) {return;}
			numberCircle1.RemoveLineConnection(numberCircle2);
			numberCircle2.RemoveLineConnection(numberCircle1);
			Destroy(gameObject);
			boardController.SumbitAnswer();
		}
		
		/// <summary>
		/// Returns the two end indices in SetConnection order.
		/// </summary>
		public int[] GetConnection() {
			return new int[] {numberCircle1.index, numberCircle2.index};
		}
 	}
}

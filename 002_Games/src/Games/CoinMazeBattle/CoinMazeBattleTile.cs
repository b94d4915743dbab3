using UnityEngine;

namespace Games.CoinMazeBattle
{
	/// <summary>
	/// One cell of the maze. Its four borders are shown or hidden; a shown border blocks the move
	/// across that side.
	/// </summary>
	public class CoinMazeBattleTile : MonoBehaviour
	{
		[SerializeField]
		private GameObject borderTop;
		[SerializeField]
		private GameObject borderBottom;
		[SerializeField]
		private GameObject borderLeft;
		[SerializeField]
		private GameObject borderRight;

		/// <summary>
		/// In TileBorder order: Top, Bottom, Left, Right.
		/// </summary>
		private GameObject[] Borders
		{
			get { return new GameObject[] { borderTop, borderBottom, borderLeft, borderRight }; }
		}

		public void SetBorderActive(TileBorder[] sides, bool active)
		{
			foreach (TileBorder side in sides) {
				Borders [(int)side].SetActive (active);
			}
		}

		public bool IsBorderActive(TileBorder side)
		{
			return Borders [(int)side].activeSelf;
		}

		public void HideBorders()
		{
			foreach (GameObject border in Borders) {
				border.SetActive (false);
			}
		}

		public Vector3 GetAnchoredPosition()
		{
			return GetComponent<RectTransform> ().anchoredPosition;
		}
	}
}

/*
 * Sets up one board cell from a code such as "+3" and tracks whether the drawn line crosses it.
 * SetType picks the operator, value, sprite and collider size; the trigger callbacks shade the
 * cell and set TouchingLine while a line overlaps it, which the scoring side checks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.GetRich
{
	public class CalculationPiece : MonoBehaviour
	{
		[SerializeField]
		private Sprite[] plusImages;
		[SerializeField]
		private Sprite[] minusImages;
		[SerializeField]
		private Sprite[] multiplyImages;
		private CalcType cellType;
		private int value;
		private bool touchingLine = false;
		
		public CalcType CellType()
		{
			return cellType;
		}
		public int Value()
		{
			return value;
		}
		public bool TouchingLine()
		{
			return touchingLine;
		}
		/// <summary>
		/// The first character picks the operator and the rest is parsed as the value, so "*2"
		/// gives Multiply 2; an unknown symbol gives None with the value still parsed.
		/// </summary>
		public void SetType(string cellType, float cellSize)
		{
			string symbol = cellType.Substring(0,1);
			this.cellType = symbol == "+" ? CalcType.Add : symbol == "-" ? CalcType.Subtract : symbol == "*" ? CalcType.Multiply : CalcType.None;
			value = int.Parse(cellType.Substring(1));
			SetImage(cellSize);
			SetCollider(cellSize);
		}

		private void SetImage(float cellSize)
		{
			Image calcImage = gameObject.GetComponentInChildren<Image>();
			// 画像サイズを変更
			calcImage.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2((float)((cellSize*0.7)), (float)((cellSize*0.7)));
			switch(cellType){
				case CalcType.Add :
					// Add and Subtract sprites start at value 1 and Multiply sprites at 2, so "*2"
					// uses multiplyImages[0].
					calcImage.sprite = plusImages[value-1];
					break;
				case CalcType.Subtract :
					calcImage.sprite = minusImages[value-1];
					break;
				case CalcType.Multiply :
					calcImage.sprite = multiplyImages[value-2];
					break;
				case CalcType.None :
					calcImage.sprite = null;
					calcImage.enabled = false;
					break;
			}
		}

		private void SetCollider(float cellSize)
		{
			CircleCollider2D calcCol = gameObject.GetComponent<CircleCollider2D>();
			if(cellType == CalcType.None) {
				calcCol.enabled = false;
				return ;
			}else{
				calcCol.enabled = true;
				// Half of the 70% image width, so the circle fits the drawn icon: a 245 cell gives
				// 85.75.
				calcCol.radius = cellSize * 0.7f * 0.5f;
			}
		}

		public void InactiveCollider()
		{
			CircleCollider2D calcCol = gameObject.GetComponent<CircleCollider2D>();
			calcCol.enabled = false;
		}

		private void OnTriggerEnter2D(Collider2D col)
		{
			// Only colliders that also carry a LineRenderer count as the line.
			if(col.GetComponent<LineRenderer>()) {
				GetComponentInChildren<Image>().color = new Color(0.9f,0.9f,0.9f,1f);
				touchingLine = true;
			}
		}

		private void OnTriggerExit2D(Collider2D col)
		{
			if(col.GetComponent<LineRenderer>()) {
				GetComponentInChildren<Image>().color = new Color(1f,1f,1f,1f);
				touchingLine = false;
			}
		}
	}
}

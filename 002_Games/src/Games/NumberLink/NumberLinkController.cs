/*
 * Builds a number-link board from question data and answers the rule checks the circles and board
 * ask for while lines are drawn. Each row string is split on commas into cells, one numbered
 * circle is spawned per cell, and one frame later guide lines are laid between neighbouring
 * circles. The checks cover whether two circles are already joined, whether a diagonal would cross
 * the opposite diagonal, whether any circle is touched by a line, and whether each circle has
 * exactly its required number of lines. LoadQuestion must run first, because it clears old
 * children, stores the question through the base class and creates the circle list that the other
 * methods read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.NumberLink {
	public class NumberLinkController : IGameController {
		[SerializeField] private GameObject linePrefab;
		[SerializeField] private GameObject numberCirclePrefab;
		[SerializeField] private Transform boardTransform;
		[SerializeField] private GridLayoutGroup boardLayout;
		private List<GameObject> numberCircleList;
		private	List<GameObject> lineList;
		private int	rows;
		public bool	isAnswering;
		private int	columns;

		/// <summary>
		/// 問題を読み込んで次の問題の準備をする
		/// </summary>
		/// <param name="question">問題のJSONデータをDictionaryで展開したもの</param>
		public override void LoadQuestion(Dictionary<string,object> question) {
			// Cleared so that a new question starts outside the answering state that SubmitAns
			// sets.
			isAnswering = false;
			DestroyPreviousQuestion();
			base.LoadQuestion(question);
			MakeBoard();
			StartCoroutine(SetLineGuides());
		}

		private void DestroyPreviousQuestion() {
			foreach(Transform child in boardTransform){
				Destroy(child.gameObject);
			}
		}

		private void MakeBoard() {
			// Each "board" entry is one row of comma-separated numbers, and rows is the entry
			// count; columns is reset on every row, so the last row's field count wins, e.g. three
			// entries of "1,2,1" give 3 x 3 and nine circles.
			var nlBoardData = nextQuestion["board"] as List<object>;
			IList<string> numberList = new List<string>();
			rows = nlBoardData.Count;
			for(int i = 0; i < rows; i++){
				string[] rowNumbers = nlBoardData[i].ToString().Split(',');
				for(int j = 0; j < rowNumbers.Length; j++){
					if(j == 0) {columns = rowNumbers.Length;}
					numberList.Add(rowNumbers[j]);
				}
			}
			// With the column count as the layout constraint, the circles wrap into rows in
			// row-major order.
			boardLayout.constraintCount = columns;
			SetUpBoardSize();

			numberCircleList = new List<GameObject>();
			lineList = new List<GameObject>();
			for(int i = 0; i < numberList.Count; i++){
				numberCircleList.Add(Instantiate(numberCirclePrefab) as GameObject);
				numberCircleList[i].transform.SetParent(boardTransform, false);
				numberCircleList[i].transform.localPosition = new Vector3(0f, 0f, -0.2f);
				// The index is the row-major cell position, so row = i / columns and column = i %
				// columns, which the guide and crossing math depend on.
				numberCircleList[i].GetComponent<NumberLinkNumberCircle>().SetUp(numberList[i], this, i);
			}

			NumberLinkBoard nlBoard = boardTransform.GetComponent<NumberLinkBoard>();
			nlBoard.SetMainController(this);
			nlBoard.InstantiateLineList();
		}

		/// <summary>
		/// Spacing depends only on board shape: 4 rows gives vertical spacing 75, 5 columns gives
		/// horizontal 100, 6 columns gives 75, and anything else gives 150, e.g. 4 x 6 gives (75,
		/// 75).
		/// </summary>
		private void SetUpBoardSize() {
			float width 	= 150f;
			float height	= 150f;
			if(rows == 4){height = 75f;}
			if(columns == 5){width = 100f;
			}else if(columns == 6){width = 75f;
			}
			boardLayout.spacing = new Vector2(width, height);
		}

		/// <summary>
		/// Returns the layout's cell width (cellSize.x).
		/// </summary>
		public float GetCellRadius() {return boardLayout.cellSize.x;}

		private IEnumerator SetLineGuides() {
			// Waits so the GridLayoutGroup has placed the circles first; before that, every circle
			// still has the position set at creation.
			yield return new WaitForEndOfFrame();
			for(int i = 0; i < numberCircleList.Count; i++){
				// Only forward neighbours get a guide (down, down-right, down-left, right), so
				// each edge is made once; on 3 x 3, circle 4 links to 7, 8, 6 and 5.
				if( i / columns < rows - 1){
					InstantiateLineGuide(numberCircleList[i].transform.localPosition,
										numberCircleList[i + columns].transform.localPosition);
					if( i % columns < columns - 1){
						InstantiateLineGuide(numberCircleList[i].transform.localPosition,
										numberCircleList[i + columns + 1].transform.localPosition);
					}
					if( i % columns > 0){
						InstantiateLineGuide(numberCircleList[i].transform.localPosition,
										numberCircleList[i + columns - 1].transform.localPosition);
					}
				}
				if( i % columns < columns - 1){
					InstantiateLineGuide(numberCircleList[i].transform.localPosition,
										numberCircleList[i + 1].transform.localPosition);
				}
			}
		}

		private void InstantiateLineGuide(Vector3 startPos, Vector3 endPos) {
			GameObject newLine = Instantiate(linePrefab);
			newLine.transform.SetParent(boardTransform, false);
			// Moving the guide to the first sibling makes it render behind the circles.
			newLine.transform.SetAsFirstSibling();
			newLine.transform.localPosition = new Vector3((startPos.x + endPos.x) / 2f,
														(startPos.y + endPos.y) / 2f, 0f);
			RectTransform rectTrans = newLine.GetComponent<RectTransform>();
			// The rect is 6 wide and as long as the gap, with its length along local y, hence the
			// added 90 degrees; a horizontal pair gives atan2 = 0 and a 90 degree turn.
			rectTrans.sizeDelta = new Vector2(6f, Vector3.Distance(startPos, endPos));
			float deg = Mathf.Rad2Deg * Mathf.Atan2(endPos.y - startPos.y, 
													endPos.x - startPos.x) + 90f;
			newLine.transform.Rotate(0f, 0f, deg);
			lineList.Add(newLine);
		}

		/// <summary>
		/// Only nc1's connection list is consulted; true means nc1 has no link to nc2's index yet.
		/// </summary>
		public bool CheckLineDrawIsNotDuplicated(NumberLinkNumberCircle nc1, NumberLinkNumberCircle nc2) {
			if(!nc1.CheckAlreadyConnectedWith(nc2.index)){return true;}
			return false;
		}

		/// <summary>
		/// nc1とnc2を線でつなげようとしたときに別の線と交差するかを調べる
		/// </summary>
		/// <returns>交差したらtrue, そうでなければfalse</returns>
		public bool CheckLineCrossed(NumberLinkNumberCircle circle1, NumberLinkNumberCircle circle2) {

			int num1 = circle1.index;
			int num2 = circle2.index;
			NumberLinkBoard boardScript = boardTransform.GetComponent<NumberLinkBoard>();
			string position = boardScript.GetConnectionPosition(num1, num2);

			// A null position label from the board counts as no crossing.
			if(position == null){return false;}

			//斜めに線を引く
			if(position.Equals("naname-to-right")){
				// The diagonal checked is the one between num1 + 1 and num2 - 1; for num1 = 0 and
				// num2 = 4 on 3 columns, that is the pair 1 and 3, the other diagonal of the same
				// square.
				if(numberCircleList[num1 + 1].GetComponent<NumberLinkNumberCircle>().
										CheckAlreadyConnectedWith(num2 - 1)){
					return true;
				}
			}else if(position.Equals("naname-to-left")){
				// Mirror case: the pair checked is num1 - 1 and num2 + 1, e.g. 2 to 4 on 3 columns
				// checks 1 and 5.
				if(numberCircleList[num1 - 1].GetComponent<NumberLinkNumberCircle>().
										CheckAlreadyConnectedWith(num2 + 1)){
					return true;
				}
			}
			//縦, 横に線を引くときは交差しない
			return false;
		}

		/// <summary>
		/// True as soon as any circle has its pointer-entered flag set.
		/// </summary>
		public bool CheckAnyLineReached() {
			foreach(GameObject c in numberCircleList){
				if(c.GetComponent<NumberLinkNumberCircle>().CheckLineReached()){return true;}
			}
			return false;
		}

		public int[] GetRowsAndColumns() {
			return new int[] {rows, columns};
		}

		/// <summary>
		/// Any circle with too few or too many lines fails; an empty circle list passes.
		/// </summary>
		public bool CheckAnswer() {
			foreach(GameObject circle in numberCircleList){
				if(!circle.GetComponent<NumberLinkNumberCircle>().CheckMeetsRequirement()){
					return false;
				}
			}
			return true;
		}

		///<summary>
		///次の問題に移行する(正解判定時の処理)
		///</summary> 
		public void NextChangedQuestion() {
			StartCoroutine(SubmitAns(true));
		}

		/// <summary>
		/// 解答を送信する
		/// </summary>
		private IEnumerator SubmitAns(bool isAnsCorrect) {
			// The answering flag is raised before OnClickAnswer and the base SubmitAnswer run, and
			// LoadQuestion clears it again.
			isAnswering = true;
			OnClickAnswer();
			yield return SubmitAnswer(isAnsCorrect, null);
		}
	}
}

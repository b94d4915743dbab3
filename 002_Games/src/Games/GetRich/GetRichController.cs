/*
 * Runs a board round: the question's "board" list becomes a square grid of operator cells, the
 * player taps or drags to place a start piece and a goal piece joined by a line, and submit slides
 * the start piece to the goal. Each cell the sliding piece hits while the line touches it goes to
 * UpdateScore, which applies its operation to a running score shown on the score board with a pig
 * image. After the slide the score is reported and added to totalScore. The answering flag, set on
 * submit, makes most pointer handlers here and in the pieces ignore input.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Games.GetRich
{
	public class GetRichController : IGameController
	{
		[SerializeField]
		private Button submitButton;
		[SerializeField]
		private Canvas gameCanvas;
		[SerializeField]
		private GameObject gridField;
		[SerializeField]
		private GameObject gridBackground;
		[SerializeField]
		private GameObject cellPrefab;
		[SerializeField]
		private GameObject scoreBoard;
		[SerializeField]
		private GameObject startPiecePrefab;
		[SerializeField]
		private GameObject goalPiecePrefab;
		[SerializeField]
		private GameObject linePrefab;
		[SerializeField]
		private GameObject coinPrefab;
		[SerializeField]
		private Sprite[] pigImages;
		/// <summary>
		/// Keyed by column count 3 to 8; each size times its count is about 735, so the grid keeps
		/// one width, and any other column count has no entry.
		/// </summary>
		private Dictionary<int,float> cellSizeDict = new Dictionary<int,float>{{3,245f},{4,183.7f},{5,147f},{6,122.5f},{7,105f},{8,91.9f}};
		private int totalScore = 0;
		private int getScore = 0;
		private int columnSize;
		private float cellSize;
		private CalculationPiece[] calcElements;
		/// <summary>
		/// Index 0 holds the start piece and index 1 the goal piece; piecePos mirrors their
		/// positions for the line.
		/// </summary>
		private GameObject[] pieces = new GameObject[2];
		private Vector2[] piecePos = new Vector2[2];
		private Image[] pigImage;
		private GameObject line;

		/// <summary>
		/// Read by each GetRichPieceController so the pieces stop reacting once submit has been
		/// pressed.
		/// </summary>
		public bool IsAnswering()
		{
			return answering;
		}

		public override void LoadQuestion(Dictionary<string, object> question)
		{
			base.LoadQuestion(question);
			ResetAllElement();
			CreateField();
		}

		/// <summary>
		/// Clears the previous round; the pig is the second Image found under the score board and
		/// gets its idle sprite, and submit stays disabled until a line exists.
		/// </summary>
		private void ResetAllElement()
		{
			getScore = 0;
			Destroy(pieces[0]);
			Destroy(pieces[1]);
			Destroy(line);
			ChangeScoreBoard(getScore);
			pigImage = scoreBoard.GetComponentsInChildren<Image>();
			pigImage[1].sprite = pigImages[0];
			submitButton.interactable = false;
			submitButton.gameObject.SetActive(true);
			if(gridField == null || gridField.transform.childCount == 0) {
				return ;
			}
			ObjectCreator.DestroyAllChild(gridField.gameObject);
		}

		private void CreateField()
		{
			List<object> boardList = nextQuestion["board"] as List<object>;
			string[] boardCodes = ToStringFromJson(boardList);
			// The board is taken as square: 16 codes give 4 columns and a cell of 183.7; a count
			// that isn't a square is truncated, such as 20 to 4.
			columnSize = (int)Math.Sqrt(boardCodes.Length);
			cellSize = cellSizeDict[columnSize];
			gridField.GetComponent<GridLayoutGroup>().cellSize = new Vector2(cellSize, cellSize);
			gridField.GetComponent<GridLayoutGroup>().constraintCount = columnSize;
			// グリッド背景作る
			ObjectCreator.CreateInObject(gridField, gridBackground);
			calcElements = new CalculationPiece[boardCodes.Length];
			for(int i=0; i<boardCodes.Length; i++) {
				CreateCellElement(boardCodes[i], i);
			}
		}

		/// <summary>
		/// Joins every element with commas and splits again, so an element holding commas would
		/// yield several codes.
		/// </summary>
		private string[] ToStringFromJson( IList<object> boardList)
		{
			string boardString = string.Empty;
			foreach(var board in boardList) {
				boardString += (Convert.ToString(board) + ',') ;
			}
			boardString = boardString.TrimEnd(',');
			return boardString.Split(',');
		}

		private void CreateCellElement(string cellType, int index)
		{
			CalculationPiece calc = ObjectCreator.CreateInObject(gridField.gameObject, cellPrefab).GetComponent<CalculationPiece>();
			calcElements[index] = calc;
			// Cells are named by their board index in row order.
			calc.gameObject.name = index.ToString();
			calc.SetType(cellType, cellSize);
		}
		
		/// <summary>
		/// Clamps a point to the grid rectangle, taking the grid's anchored position as its centre:
		/// with a 735-wide grid at the origin, x 500 becomes 367.5.
		/// </summary>
		public Vector2 ReturnInFieldPos(Vector2 targetPos)
		{
			// ゲームコントローラー座標を取得
			Vector2 cp = gridField.GetComponent<RectTransform>().anchoredPosition;
			// オブジェクトのサイズを取得
			float w = gridField.GetComponent<RectTransform>().sizeDelta.x;
			float h = gridField.GetComponent<RectTransform>().sizeDelta.y;
			// マージン
			float margin = 0;

			float minX = cp.x - w/2 + margin;
			float maxX = cp.x + w/2 - margin;
			float minY = cp.y - h/2 + margin;
			float maxY = cp.y + h/2 - margin;

			if(minX > targetPos.x)targetPos = new Vector2( minX, targetPos.y );
			if(targetPos.x > maxX)targetPos = new Vector2( maxX, targetPos.y );
			if(minY > targetPos.y)targetPos = new Vector2( targetPos.x, minY );
			if(targetPos.y > maxY)targetPos = new Vector2( targetPos.x, maxY );

			return targetPos;
		}

		/// <summary>
		/// DestroyImmediate makes the pieces compare as null at once, so OnPointerDown can create a
		/// fresh start piece in the same call.
		/// </summary>
		private void DestroyPicees()
		{
			DestroyImmediate(pieces[0]);
			DestroyImmediate(pieces[1]);
			DestroyImmediate(line);
			
		}

		/// <summary>
		/// Taps cycle: the first places the start piece, the next creates the goal piece and line
		/// and moves the goal, and a tap with both present clears them and starts again.
		/// </summary>
		public void OnPointerDown()
		{
			if(answering) {
				return ;
			}
			if(pieces[0] && pieces[1]){
				DestroyPicees();
			}
			Vector2 pos = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				gameCanvas.GetComponent<RectTransform>(),
				Input.mousePosition,
				Camera.main,
				out pos
			);
			pos = ReturnInFieldPos(pos);
			if(!pieces[0]) {
				pieces[0] = Instantiate(startPiecePrefab,gameCanvas.transform,false);
				
				pieces[0].GetComponent<GetRichPieceController>().SetControllerAndNumber(this, 0);
				SetPiecePosition(0, pos);
			}
			else {
				if(!pieces[1]){
					pieces[1] = Instantiate(goalPiecePrefab,gameCanvas.transform,false);
					pieces[1].GetComponent<GetRichPieceController>().SetControllerAndNumber(this, 1);
					line = Instantiate(linePrefab, gameCanvas.transform, false);
					// Line width follows cell size; a 245 cell gives 0.196.
					line.GetComponent<LineRenderer>().widthMultiplier = cellSizeDict[columnSize]*0.0008f;
				}
				SetPiecePosition(1, pos);
				SetLine();
			}
		}

		/// <summary>
		/// Returns pieces to resting sizes, 68 by 48 for the start and 40 by 40 for the goal; after
		/// the first tap the goal doesn't exist yet.
		/// </summary>
		public void OnPointerUp()
		{
			RectTransform[] sPie = pieces[0].GetComponentsInChildren<RectTransform>();
			foreach(RectTransform rect in sPie) {
				rect.sizeDelta = new Vector2(68,48);
			}
			if(!pieces[1]) {
				return ;
			}

			RectTransform[] gPie = pieces[1].GetComponentsInChildren<RectTransform>();
			foreach(RectTransform rect in gPie) {
				rect.sizeDelta = new Vector2(40,40);
			}
		}
		
		/// <summary>
		/// Dragging always moves the goal piece; if either piece is missing, a press is run first
		/// to create it.
		/// </summary>
		public void OnBeginDrag()
		{
			if(answering) {
				return ;
			}
			if(!pieces[0] || !pieces[1]) {
				OnPointerDown();
			}
			pieces[1].transform.SetAsLastSibling();
			// 象さんを大きくする
			RectTransform[] rects = pieces[1].GetComponentsInChildren<RectTransform>();
			foreach(RectTransform rect in rects) {
				rect.sizeDelta = new Vector2( 65, 65 );
			}
		}
		
		public void OnDrag()
		{
			if(answering) {
				return ;
			}
			Vector2 pos = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				gameCanvas.GetComponent<RectTransform>(),
				Input.mousePosition,
				Camera.main,
				out pos
			);
			pos = ReturnInFieldPos(pos);
			SetPiecePosition(1, pos);
			SetLine();
		}
		
		public void OnEndDrag()
		{
			if(answering) {
				return;
			}
			RectTransform[] rects = pieces[1].GetComponentsInChildren<RectTransform>();
			foreach(RectTransform rect in rects) {
				rect.sizeDelta = new Vector2( 40, 40 );
			}
		}

		/// <summary>
		/// Runs after every move: the line goes to the front and both pieces after it so they draw
		/// on top, and its edge collider gets the same two points so cells can sense it. Once a
		/// line exists, submit is enabled.
		/// </summary>
		public void SetLine()
		{
			if(!line) {
				return ;
			}
			line.transform.SetAsLastSibling();
			for(int i=0; i<2; i++) {
				piecePos[i] = pieces[i].GetComponent<RectTransform>().localPosition;
				line.GetComponent<LineRenderer>().SetPosition(i, new Vector3(piecePos[i].x,piecePos[i].y,-1f));
			}
			line.GetComponent<EdgeCollider2D>().points = piecePos;
			pieces[0].transform.SetAsLastSibling();
			pieces[1].transform.SetAsLastSibling();
			submitButton.interactable = true;
			submitButton.gameObject.SetActive(true);
		}

		private void SetPiecePosition(int pieceNum, Vector2 localPos)
		{
			pieces[pieceNum].transform.localPosition = new Vector3(localPos.x, localPos.y, -2f);
			RectTransform[] rects = pieces[pieceNum].GetComponentsInChildren<RectTransform>();
			foreach(RectTransform rect in rects) {
				rect.sizeDelta = new Vector2( 65, 65 );
			}
		}

		/// <summary>
		/// answering is set first so no further press can move a piece during the slide.
		/// </summary>
		public void OnClickSubmitButton()
		{
			answering = true;
			submitButton.interactable = false;
			submitButton.gameObject.SetActive(false);
			OnClickAnswer();
			this.StartCoroutine(ShowAns());
		}

		private IEnumerator ShowAns()
		{
			// start piece to top
			pieces[0].transform.SetAsLastSibling();
			// With its collider on, the start piece triggers cells as it moves;
			// GetRichPieceController handles the hits.
			pieces[0].GetComponent<CircleCollider2D>().enabled = true;
			// 0.3sec wait
			yield return new WaitForSeconds(0.3f);
			// goal animation		
			iTween.MoveTo(pieces[0].gameObject,iTween.Hash("position", pieces[1].transform.localPosition, "time", 1f, "islocal",true, "easeType", iTween.EaseType.easeInOutSine, "onstart", "PlayCountSound","onstarttarget", gameObject));
			// Waits until the start piece is within a tenth of a cell of the goal, then pauses
			// before the final pig image.
			yield return new WaitUntil(()=> (pieces[0].transform.localPosition-pieces[1].transform.localPosition).magnitude < cellSizeDict[columnSize]*0.1f);
			yield return new WaitForSeconds(0.4f);
			// pig animation
			LastPigAnimation();
			totalScore += getScore;
			// Always reported as correct, with the collected score as the value.
			yield return SubmitAnswer(true, null, this.getScore);
		}

		/// <summary>
		/// Scores of 10 or more, 1 to 9 and below zero each get their own sprite; zero keeps the
		/// current one.
		/// </summary>
		private void LastPigAnimation() {
			if(getScore >= 10) {
				pigImage[1].sprite = pigImages[3];
			}else if(getScore > 0) {
				pigImage[1].sprite = pigImages[2];
			}else if(getScore < 0) {
				pigImage[1].sprite = pigImages[4];
			}
		}

		/// <summary>
		/// Operations apply in hit order: from 0, "+3" then "*2" gives 6, but "*2" then "+3" gives
		/// 3. Only additions play the coin animation.
		/// </summary>
		public void UpdateScore(CalculationPiece c)
		{
			switch(c.CellType()) {
				case CalcType.Add :
					getScore = getScore + c.Value();
					break;
				case CalcType.Subtract :
					getScore = getScore - c.Value();
					break;
				case CalcType.Multiply :
					getScore = getScore * c.Value();
					break;
				default :
					break;
			}
			ChangeScoreBoard(getScore);
			if(c.CellType() == CalcType.Add) {
				StartCoroutine(GetCoinPigAnimation());
			}
		}

		/// <summary>
		/// Shows a sign and two digits: 37 becomes "+", "3", "7"; -12 becomes "-", "1", "2"; zero
		/// shows no sign and "0", "0".
		/// </summary>
		private void ChangeScoreBoard(int score)
		{
			Text[] texts = scoreBoard.GetComponentsInChildren<Text>();
			if(score > 0)
			{
				texts[0].text = "+";
				texts[1].text = Convert.ToString(score/10);
				texts[2].text = Convert.ToString(score%10);
				return ;
			}else if(score < 0)
			{
				texts[0].text = "-";
				texts[1].text = Convert.ToString(-1*score/10);
				texts[2].text = Convert.ToString(-1*score%10);
				return ;
			}
			else if(score == 0)
			{
				texts[0].text = string.Empty;
				texts[1].text = "0";
				texts[2].text = "0";
			}
		}

		/// <summary>
		/// The coin drops from y 200 to -120 in 0.4 s; the pig shows its coin sprite for one
		/// second, then its idle sprite again.
		/// </summary>
		private IEnumerator GetCoinPigAnimation() {
			GameObject coin = ObjectCreator.CreateInObject(scoreBoard, coinPrefab);
			coin.GetComponent<RectTransform>().localPosition = new Vector3(-60f,200f,0f);
			iTween.MoveTo(coin, iTween.Hash("x",-60f,"y",-120f, "time", 0.4f, "islocal", true, "easeType", iTween.EaseType.easeInOutSine));
			pigImage[1].sprite = pigImages[1];
			yield return new WaitForSeconds(1.0f);
			Destroy(coin);
			pigImage[1].sprite = pigImages[0];
		}
	}
}

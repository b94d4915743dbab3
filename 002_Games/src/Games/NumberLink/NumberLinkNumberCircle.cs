/*
 * One numbered circle on the board; its number is both the shown text and the count of lines it
 * must end with. Pointer events drive drawing through the board: a press starts a line here, and
 * entering another circle while dragging ends that segment there and starts the next one from it.
 * Releasing without a drag discards the current line. Connections are kept as a list of other
 * circles, and every add or remove re-picks the animator state: Correct when the count equals the
 * number, NotCorrect when above it, and BackToNormal otherwise. SetUp needs the circle already
 * parented to the board, since it reads the board component from the parent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Games.NumberLink {

	public class NumberLinkNumberCircle : MonoBehaviour,
		IPointerEnterHandler, IPointerExitHandler,
		IPointerDownHandler, IPointerUpHandler {

		#region デザインパターン変更時はここを変えてもOK
		[SerializeField] private Image	image;
		[SerializeField] private	Sprite	defaultSprite;
		[SerializeField] private	Sprite	okSprite;
		[SerializeField] private	Sprite	ngSprite;
		#endregion
		public Text numberText;
		public int index;
		private int requiredLineNumber;
		private bool isLineReached;
		private Transform boardTransform;
		private NumberLinkBoard boardController;
		private Animator animator;
		private List<NumberLinkNumberCircle> lineConnectionList;

		public void SetUp(string numberString, NumberLinkController controller, int circleIndex) {
			SetNumberText(numberString);
			// int.Parse throws a FormatException when the cell text is not an integer, e.g. an
			// empty field.
			SetRequiredLineNumber(int.Parse(numberString));
			index = circleIndex;
			boardTransform = transform.parent;
			boardController = boardTransform.GetComponent<NumberLinkBoard>();
			animator = GetComponent<Animator>();
			lineConnectionList = new List<NumberLinkNumberCircle>();
		}

		public void OnPointerEnter(PointerEventData pointerEventData) {
			//交差しているフラグが立っている場合(線を引くのをやめる)
			if(boardController.Crossed){
				boardController.DestroyCurrentLine();
			//押下中かつ今の線と被らない
			}else if(boardController.CheckIsDragging() && boardController.CheckLineDrawIsNotDuplicated(this, boardController.GetCurrentCircle().GetComponent<NumberLinkNumberCircle>()) &&
				!boardController.GetCurrentCircle().Equals(this.transform)){
					//線を引いたフラグを立てる
					isLineReached = true;
					boardController.SetLineDraw(this.transform);
					boardController.SetCurrentCircle(this.transform);
					boardController.InstantiateLineDraw();
			}
		}

		public void OnPointerExit(PointerEventData pointerEventData) {
			isLineReached = false;
		}

		public void OnPointerDown(PointerEventData pointerEventData) {
			//回答中、もしくはすでに線の交差フラグが立っている場合
			if(boardController.IsAnswering() || boardController.CheckIsCrossing()) return;

			// The crossing flag is reset at the start of every new press.
			boardController.Crossed = false;
			boardController.SetCurrentCircle(this.transform);
			boardController.InstantiateLineDraw();
		}

		public void OnPointerUp(PointerEventData pointerEventData) {
			if(!boardController.CheckIsDragging()){
				boardController.SetCurrentCircle(null);
				boardController.DestroyCurrentLine();
			}
		}

		private void SetNumberText(string numberText) {
			this.numberText.text = numberText;
		}

		private void SetRequiredLineNumber(int n) {
			requiredLineNumber = n;
		}

		public void AddLineConnection(NumberLinkNumberCircle toCircle) {
			lineConnectionList.Add(toCircle);
			ChangeImage();
		}

		public void RemoveLineConnection(NumberLinkNumberCircle toCircle) {
			//線のつながりを削除
			for(int i = 0; i < lineConnectionList.Count; i++){
				if(lineConnectionList[i].Equals(toCircle)){
					lineConnectionList.RemoveAt(i);
				}
			}
			//辺のリストも削除
			if(index < toCircle.index){
				boardController.RemoveLine(index, toCircle.index);
			}
			ChangeImage();
		}

		private void ChangeImage() {
			// All three triggers are cleared first so that a leftover trigger cannot fire after
			// the new one.
			animator.ResetTrigger("Correct");
			animator.ResetTrigger("NotCorrect");
			animator.ResetTrigger("BackToNormal");
			if(CheckMeetsRequirement()){
				animator.SetTrigger("Correct");
			}else if(lineConnectionList.Count > requiredLineNumber){
				animator.SetTrigger("NotCorrect");
			}else{
				animator.SetTrigger("BackToNormal");
			}
		}

		public bool CheckMeetsRequirement() {
			return requiredLineNumber == lineConnectionList.Count;
		}

		/// <summary>
		/// 線がこの丸にタッチしているかどうか
		/// </summary>
		public bool CheckLineReached() {return isLineReached;}

		/// <summary>
		/// 引数のインデックスのものと繋がっているかを調べる
		/// </summary>
		public bool CheckAlreadyConnectedWith(int targetIndex) {
			// Matching is by board index, not by object.
			foreach(NumberLinkNumberCircle lc in lineConnectionList){
				if(lc.index == targetIndex)	return true;
			}
			return false;
		}
	}
}

/*
 * Runs one round of a board puzzle. LoadQuestion clears the previous grid and builds a 5x5, 6x6 or
 * 7x7 board of BalloonElement cells from the question's "board" list. It then reads the arrow and
 * bomb counts and refreshes the buttons. While items are placed, ArrowElement and BombElement draw
 * from those counts, and OnDropInEmptyArea refunds an item dropped off the board. Once both counts
 * reach zero the go button opens. OnClickAnswerBtn then launches each placed arrow in turn, marks
 * any balloon still showing as failed and submits the result. The waiting flag keeps the buttons
 * shut while an item is held or the answer plays out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Games.SuperKillBalloonKaizen
{
	public class SuperKillBalloonController : IGameController
	{
		[SerializeField] private GridLayoutGroup grid5;
		[SerializeField] private GridLayoutGroup grid6;
		[SerializeField] private GridLayoutGroup grid7;
		[SerializeField] private GameObject balloonElement;
		[SerializeField] private ArrowElement[] arrowElement;
		[SerializeField] private BombElement bombElement;
		[SerializeField] private Arrow arrow;
		[SerializeField] private Bomb bomb;
		[SerializeField] private Text arrowCount;
		[SerializeField] private Text bombCount;
		[SerializeField] private GameObject canvas;
		[SerializeField] private Image goBtnImg;
		[SerializeField] private Image goBtnCheckImg;
		[SerializeField] private ButtonAnimator goBtn;
		[SerializeField] private GameObject tutorialAnimation;
		[HideInInspector] public bool waiting = false; //answer制限
		[HideInInspector] public int gridColumn = 0;
		private GridLayoutGroup targetGrid;
		private Vector2 cellSize;
		private char[][] boardParamArray;
		private int arrowCnt = 0;
		private int bombCnt = 0;

		private void Awake()
		{
			// Multi-touch stays off for as long as this controller exists; OnDestroy switches it
			// back on.
			Input.multiTouchEnabled = false;
		}

		private void OnDestroy()
		{
			Input.multiTouchEnabled = true;
		}

		public override void LoadQuestion(Dictionary<string, object> question)
		{
			base.LoadQuestion(question);
			waiting = false;
			// The old cells must go before CreateQuestion reassigns targetGrid, because
			// DestroyAllElement works on the previous grid.
			DestroyAllElement();
			CreateQuestion();
			EnabledArrowBtn();
			EnabledBombBtn();
			EnabledGoBtn();
		}

		public override void OnStartedGame()
		{
			base.OnStartedGame();
			if (isTutorial)
			{
				TutorialPlay();
			}
		}

		private void TutorialPlay()
		{
			tutorialAnimation.SetActive(true);
		}

		public void TutorialStop()
		{
			tutorialAnimation.SetActive(false);
		}

		private void DestroyAllElement()
		{
			// On the first question targetGrid is still null, so there is nothing to clear.
			if (targetGrid == null || targetGrid.transform.childCount == 0) return;
			ObjectCreator.DestroyAllChild(targetGrid.gameObject);
		}

		private void CreateQuestion()
		{
			// The "board" list holds one code per cell, and its length alone picks the grid: 25
			// gives grid5, 36 gives grid6, 49 gives grid7. Any other length matches no case, and
			// targetGrid keeps its earlier value.
			IList<object> qData = nextQuestion["board"] as List<object>;
			int[] questionData = new int[qData.Count];
			for (int i = 0; i < qData.Count; i++)
			{
				questionData[i] = System.Convert.ToInt16(qData[i]);
			}
			// gridColumn holds the cell count, such as 36 for a 6x6 board. CreateQuestionElement
			// reads it to size the colliders.
			gridColumn = questionData.Length;
			switch (gridColumn)
			{
				case 25:
					targetGrid = grid5;
					break;
				case 36:
					targetGrid = grid6;
					break;
				case 49:
					targetGrid = grid7;
					break;
			}
			cellSize = targetGrid.GetComponent<RectTransform>().sizeDelta;
			targetGrid.gameObject.SetActive(true);
			for (int i = 0; i < questionData.Length; i++)
			{
				CreateQuestionElement(questionData[i], i);
			}
			// The counts arrive as boxed numbers. Here the labels are set directly, with no scale
			// animation.
			arrowCnt = System.Convert.ToInt16(nextQuestion["arrow_cnt"]);
			bombCnt = System.Convert.ToInt16(nextQuestion["bomb_cnt"]);
			arrowCount.text = arrowCnt.ToString();
			bombCount.text = bombCnt.ToString();
		}

		private void CreateQuestionElement(int num, int index)
		{
			// Each cell is named after its board index and is wired to the shared arrow and bomb
			// objects it will hand items to.
			BalloonElement newElement = ObjectCreator.CreateInObject(targetGrid.gameObject, balloonElement).GetComponent<BalloonElement>();
			newElement.gameObject.name = index.ToString();
			newElement.controller = this;
			newElement.arrow = arrow;
			newElement.bomb  = bomb;

			newElement.HideAll();
			switch (num)
			{
				case 0://nothing
					// In tutorial mode only the empty cell named "14" keeps its event trigger;
					// every other empty cell is switched off.
					if (isTutorial && newElement.gameObject.name != "14")
					{
						newElement.eventTrigger.enabled = false;
					}
					break;
				case 1://balloon
					newElement.Balloon.SetActive(true);
					break;
				case 2://rock
					newElement.Rock.SetActive(true);
					break;
				case 3://bomb
					newElement.StaticBomb.SetActive(true);
					break;
			}

			// Occupied cells get a circle collider whose radius shrinks as the board grows: 50 for
			// 25 cells, 45 for 36 and 40 for 49.
			if (num == 1 || num == 2 || num == 3)
			{
				newElement.CircleCollider.enabled = true;
				switch (gridColumn)
				{
					case 25:
						newElement.CircleCollider.radius = 50f;
						break;
					case 36:
						newElement.CircleCollider.radius = 45f;
						break;
					case 49:
						newElement.CircleCollider.radius = 40f;
						break;
				}
			}
		}
		private IEnumerator SwitchGridLayout(bool enable)
		{
			yield return new WaitForEndOfFrame();
			targetGrid.enabled = enable;
		}

		public bool IsActiveArrow()
		{
			return arrow.gameObject.activeSelf;
		}

		public bool IsActiveBomb()
		{
			return bomb.gameObject.activeSelf;
		}

		public int GetArrowCount()
		{
			return arrowCnt;
		}

		public int GetBombCount()
		{
			return bombCnt;
		}

		/// <summary>
		/// The count changes at once. The label only shows the new value midway through the 0.2 s
		/// squash animation.
		/// </summary>
		public void ChangeArrowCount(int num)
		{
			arrowCnt += num;
			StartCoroutine(ChangeArrowCountAnimation(arrowCnt.ToString()));
		}

		public void ChangeBombCount(int num)
		{
			bombCnt += num;
			StartCoroutine(ChangeBombCountAnimation(bombCnt.ToString()));
		}

		public void EnabledArrowBtn()
		{
			// For example, arrowCnt 2 with waiting true disables every arrow button, just as
			// arrowCnt 0 does.
			bool isEnabled = (arrowCnt > 0 && !waiting);
			for (int i = 0; i < arrowElement.Length; i++)
			{
				arrowElement[i].Enabled(isEnabled);
			}
			// This runs after the loop so it overrides it. Only the first arrow button can stay
			// live in the tutorial, which needs at least four entries in arrowElement.
			if (isTutorial)
			{
				arrowElement[1].Enabled(false);
				arrowElement[2].Enabled(false);
				arrowElement[3].Enabled(false);
				arrowElement[1].eventTrigger.enabled = false;
				arrowElement[2].eventTrigger.enabled = false;
				arrowElement[3].eventTrigger.enabled = false;
			}
		}

		public void EnabledBombBtn()
		{
			bool isEnabled = (bombCnt > 0 && !waiting);
			bombElement.Enabled(isEnabled);
			// In the tutorial the bomb button is always greyed out and takes no input, whatever
			// the count.
			if (isTutorial)
			{
				bombElement.Enabled(false);
				bombElement.eventTrigger.enabled = false;
			}
		}

		public void EnabledGoBtn()
		{
			// Go opens only after every arrow and bomb has been placed. For example, 0 arrows and
			// 1 bomb left keeps it disabled.
			bool isEnabled = (arrowCnt <= 0 && bombCnt <= 0 && !waiting);
			goBtn.Interactable(isEnabled);
			if (isEnabled)
			{
				goBtnImg.color = Color.white;
				goBtnCheckImg.color = Color.white;
				goBtnImg.GetComponent<Animator>().enabled = true;
				goBtnImg.GetComponent<Animator>().Play(0);
				goBtnImg.GetComponent<EventTrigger>().enabled = true;
			}
			else
			{
				goBtnImg.color = Color.gray;
				goBtnCheckImg.color = Color.gray;
				goBtnImg.GetComponent<Animator>().enabled = false;
				goBtnImg.GetComponent<EventTrigger>().enabled = false;
				// Stopping the Animator can leave the button at any scale, so the scale is set
				// back to 1.
				goBtnImg.GetComponent<RectTransform>().localScale = Vector3.one;
			}
		}

		/// <summary>
		/// BombElement.OnPointerUp calls this when no cell shows a placed item. The arrow is
		/// checked before the bomb, so only one item is refunded, hidden and its button reopened.
		/// In the tutorial the hint animation plays again.
		/// </summary>
		public void OnDropInEmptyArea()
		{
			if (IsActiveArrow())
			{
				ChangeArrowCount(1);
				arrow.gameObject.SetActive(false);
				waiting = false;
				EnabledArrowBtn();
				EnabledGoBtn();
				if (isTutorial)
				{
					TutorialPlay();
				}
			}
			else if (IsActiveBomb())
			{
				ChangeBombCount(1);
				bomb.gameObject.SetActive(false);
				waiting = false;
				EnabledBombBtn();
				EnabledGoBtn();
				if (isTutorial)
				{
					TutorialPlay();
				}
			}
		}

		public bool IsSelectingElement()
		{
			// Returns true as soon as any cell shows its ArrowOnFloor or BombOnFloor object.
			var elements = targetGrid.GetComponentsInChildren<BalloonElement>();
			foreach (var element in elements)
			{
				if (element.ArrowOnFloor.activeSelf)
				{
					return true;
				}
				if (element.BombOnFloor.activeSelf)
				{
					return true;
				}
			}
			return false;
		}

		public bool IsTutorial()
		{
			return isTutorial;
		}

		public void OnClickAnswerBtn()
		{
			// The same conditions as EnabledGoBtn, so a click while go is disabled does nothing.
			if (waiting || arrowCnt > 0 || bombCnt > 0) return;
			// Waiting is set first, so EnabledGoBtn below disables go and any repeat click returns
			// at the guard.
			waiting = true;
			OnClickAnswer();
			TutorialStop();
			EnabledGoBtn();
			PrepareGo();
			StartCoroutine(ShowAns());
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT);
		}

		private void PrepareGo()
		{
			// Cells holding an arrow or bomb have their colliders switched back on before the
			// arrows are animated.
			var elements = targetGrid.GetComponentsInChildren<BalloonElement>();
			foreach (var element in elements)
			{
				if (element.Arrow.activeSelf || element.Bomb.activeSelf)
				{
					element.CircleCollider.enabled = true;
				}
			}
		}

		/// <summary>
		/// Timing: 0.1 s, then the arrows launch one after another, then 0.7 s, then the check. A
		/// wrong answer waits a further 0.2 s before submitting.
		/// </summary>
		private IEnumerator ShowAns()
		{
			//check
			yield return new WaitForSeconds(0.1f);
			yield return StartArrowAnimation();
			//wait
			yield return new WaitForSeconds(0.7f);
			bool correct = CheckAns();
			if (!correct)
			{
				yield return new WaitForSeconds(0.2f);
			}
			//submit
			yield return SubmitAnswer(correct, null);
		}

		private bool CheckAns()
		{
			// Every balloon still active counts as a miss and gets Failed; the loop does not stop
			// at the first one.
			bool isCorrect = true;
			var elements = targetGrid.GetComponentsInChildren<BalloonElement>();
			foreach (var element in elements)
			{
				if (element.Balloon.activeSelf)
				{
					element.Failed();
					isCorrect = false;
				}
			}
			return isCorrect;
		}

		private IEnumerator StartArrowAnimation()
		{
			// Each placed arrow leaves the grid for the canvas and is sent 2000 units along one
			// axis, or 1500 on both axes for the diagonals, depending on its rotation. Arrows
			// launch 0.5 s apart and each is destroyed 1.2 s after launch, so their flights
			// overlap. Any other rotation gets no move but is still destroyed.
			BalloonElement[] elements = targetGrid.GetComponentsInChildren<BalloonElement>();
			var arrowTime = 1.2f;
			var waitTime = 0.5f;
			for (int i = 0; i < elements.Length; i++)
			{
				BalloonElement element = elements[i].GetComponent<BalloonElement>();
				if (element.Arrow.gameObject.activeSelf)
				{
					var arrowRect = element.Arrow.GetComponent<RectTransform>();
					// The anchors are centred and the size is set to the grid's cell size before
					// the arrow leaves the layout group that sized it.
					arrowRect.anchorMax = new Vector2(0.5f, 0.5f);
					arrowRect.anchorMin = new Vector2(0.5f, 0.5f);
					arrowRect.sizeDelta = new Vector2(targetGrid.cellSize.x, targetGrid.cellSize.y);
					element.Arrow.transform.SetParent(canvas.transform);
					float x = 0;
					float y = 0;
					Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ARROW);
					switch ((int)element.Rotation)
					{
						case -135:
							x = arrowRect.anchoredPosition.x + 1500f;
							y = arrowRect.anchoredPosition.y + 1500f;
							iTween.MoveTo(element.Arrow.gameObject, iTween.Hash("x", x, "y", y, "islocal", true, "time", arrowTime, "easetype", iTween.EaseType.linear));
							break;
						case -90:
							y = arrowRect.anchoredPosition.y + 2000f;
							iTween.MoveTo(element.Arrow.gameObject, iTween.Hash("y", y, "time", arrowTime, "easetype", iTween.EaseType.linear));
							break;
						case -45:
							x = arrowRect.anchoredPosition.x - 1500f;
							y = arrowRect.anchoredPosition.y + 1500f;
							iTween.MoveTo(element.Arrow.gameObject, iTween.Hash("x", x, "y", y, "islocal", true, "time", arrowTime, "easetype", iTween.EaseType.linear));
							break;
						case 0:
							x = arrowRect.anchoredPosition.x - 2000f;
							iTween.MoveTo(element.Arrow.gameObject, iTween.Hash("x", x, "time", arrowTime, "easetype", iTween.EaseType.linear));
							break;
					}
					StartCoroutine(DestroyArrow(element.Arrow.gameObject, arrowTime));
					yield return new WaitForSeconds(waitTime);
				}
			}
		}

		private IEnumerator ChangeArrowCountAnimation(string arrowCntStr)
		{
			// The label is squashed to zero height, its text is swapped, then it grows back: 0.4 s
			// in all.
			iTween.ScaleTo(arrowCount.gameObject, iTween.Hash("y", 0f, "time", 0.2f, "easetype", iTween.EaseType.easeInBack));
			yield return new WaitForSeconds(0.2f);
			arrowCount.text = arrowCntStr;
			iTween.ScaleTo(arrowCount.gameObject, iTween.Hash("y", 1f, "time", 0.2f, "easetype", iTween.EaseType.easeOutBack));
			yield return new WaitForSeconds(0.2f);
		}

		private IEnumerator ChangeBombCountAnimation(string bombCntStr)
		{
			iTween.ScaleTo(bombCount.gameObject, iTween.Hash("y", 0f, "time", 0.2f, "easetype", iTween.EaseType.easeInBack));
			yield return new WaitForSeconds(0.2f);
			bombCount.text = bombCntStr;
			iTween.ScaleTo(bombCount.gameObject, iTween.Hash("y", 1f, "time", 0.2f, "easetype", iTween.EaseType.easeOutBack));
			yield return new WaitForSeconds(0.2f);
		}

		private IEnumerator DestroyArrow(GameObject arrowObj, float time)
		{
			yield return new WaitForSeconds(time);
			Destroy(arrowObj);
		}
		private IEnumerator DestroyBomb(GameObject bombObj, float time)
		{
			yield return new WaitForSeconds(time);
			Destroy(bombObj);
		}
	}
}

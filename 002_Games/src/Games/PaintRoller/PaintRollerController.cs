/*
 * Builds and runs the paint roller puzzle: a square question grid plus three answer grids, one
 * correct and two wrong, in a random order. Each grid comes from a list of cell codes: "g" is a
 * paintable block, "r" a pre-coloured block, and a three-character code is a roller with a
 * direction and a hit limit. Rollers are laid out by the grid first, then moved over their cells
 * once layout is done. Submitting launches every roller in turn and reports whether the chosen
 * slot held the correct answer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.PaintRoller
{
    public class PaintRollerController : IGameController
    {
		[SerializeField]
		GameAnsBtnManager gameAnsBtnManager;

		[SerializeField]
		Sprite[] coloredBlocks;
		[SerializeField]
		Sprite[] coloredRollers;

		[SerializeField]
		private GameObject textAnimatior;

		[SerializeField]
		private GameObject arrowPrefab;
		[SerializeField]
		private GameObject squarePrefab;
		[SerializeField]
		private GameObject redsquarePrefab;
		[SerializeField]
		private GameObject blankPrefab;

		[SerializeField]
		private GridLayoutGroup gameArea;
		[SerializeField]
		private GridLayoutGroup[] answerAreas;
		[SerializeField]
		private Image[] answerAreaBackgrounds;

		[SerializeField]
		private Sprite[] numbers;

		/// <summary>
		/// Static, so BlockController and RollerController read it without a reference; it is true
		/// from the start of LoadQuestion until every area is built.
		/// </summary>
		public static bool loading = true;

		List<RollerController> arrows = new List<RollerController>();
		List<GameObject> squares = new List<GameObject>();
		/// <summary>
		/// arrowSpaceIndexes[i] is the index in squares of the cell that roller i sits on. Rollers
		/// and cells of the answer grids go into the same lists.
		/// </summary>
		List<int> arrowSpaceIndexes = new List<int>();

		Color normalBackground = new Color(181f / 255f, 136f / 255f, 94f / 255f, 255f);
		

		int correctIndex;
		int selectedIndex;
		int colorIndex;
		string[] answerNames;

		public override void LoadQuestion(Dictionary<string, object> question){
			loading = true;
			CleanUp();
			base.LoadQuestion (question);

			arrows = new List<RollerController> ();
			squares = new List<GameObject>();
			arrowSpaceIndexes = new List<int>();

			SetColorIndex (System.Convert.ToInt16(question ["sortingnum"]));

			gameArea.enabled = true;
			MakeArea(gameArea,question["question_area"] as List<object>, true);
			StartCoroutine (WaitAndSet ());
			// The correct answer goes in slot 1 in the tutorial and in a random slot 0 to 2
			// otherwise. The two remaining slots take the wrong answers in ascending order; for
			// correctIndex 2, slot 0 gets wrong_answer1 and slot 1 gets wrong_answer2.
			List<int> wrongAnswers = new List<int>(){ 0, 1, 2};
			correctIndex = isTutorial ? 1 : Random.Range (0, 3);
			wrongAnswers.Remove (correctIndex);
			answerNames = new string[3];
			answerNames [correctIndex] = "correct_answer";
			answerNames [wrongAnswers [0]] = "wrong_answer1";
			answerNames [wrongAnswers [1]] = "wrong_answer2";
			MakeArea(answerAreas[correctIndex],question["correct_answer"] as List<object>, false);
			MakeArea(answerAreas[wrongAnswers[0]],question["wrong_answer1"] as List<object>, false);
			MakeArea(answerAreas[wrongAnswers[1]],question["wrong_answer2"] as List<object>, false);
			loading = false;
			gameAnsBtnManager.SetAnswerNum (correctIndex);

			if (!isFirstQuestion) {
				StartCoroutine(AnimateNumbers ());
			}
		}

		IEnumerator AnimateNumbers(){
			yield return new WaitForSeconds (0.15f);
			for (int i = 0; i < arrows.Count; i++) {
				StartCoroutine (arrows [i].AnimateNumber());
			}
		}

		/// <summary>
		/// Levels up to 10 give colour 0, 11 to 30 give 1, 31 to 50 give 2, 51 to 60 give 3, and 70
		/// or more give 4. Levels 61 to 69 match no branch and keep the previous colour.
		/// </summary>
		void SetColorIndex(int level){
			if (level <= 10) {
				colorIndex = 0;
			} else if (level <= 30) {
				colorIndex = 1;
			} else if (level <= 50) {
				colorIndex = 2;
			} else if (level <= 60) {
				colorIndex = 3;
			} else if (level >= 70) {
				colorIndex = 4;
			}
		}

		/// <summary>
		/// Waiting for the end of the frame lets the enabled grid layout place every cell. The
		/// layout is then switched off so the rollers, also grid children, can be moved onto their
		/// cells, drawn above them and made visible.
		/// </summary>
		IEnumerator WaitAndSet(){
			yield return new WaitForEndOfFrame();
			gameArea.enabled = false;

			for (int i = 0; i < arrows.Count; i++) {
				arrows [i].transform.localPosition = squares [arrowSpaceIndexes [i]].transform.localPosition;
				arrows [i].transform.SetAsLastSibling ();
				arrows [i].gameObject.GetComponent<CanvasGroup> ().alpha = 1;
			}
		}

		void MakeArea(GridLayoutGroup layoutGroup, List<object> layout, bool isQuestion){
			// Cell size fills the width left after padding, minus one spacing per column; a
			// 400-wide area with 4 columns and spacing 10 gives (400 - 40) / 4 = 90.
			float width = layoutGroup.GetComponent<RectTransform> ().rect.width - layoutGroup.padding.left;
			int size = (int)System.Math.Sqrt (layout.Count);
			layoutGroup.constraintCount = size;
			float squareSize = (width - size * layoutGroup.spacing.x) / size;
			layoutGroup.cellSize = new Vector2 (squareSize, squareSize); 
			for (int i = 0; i < layout.Count; i++) {
				string s = layout [i] as string;
				GameObject square;
				if (s =="g"){
					square = Instantiate (squarePrefab);
					BlockController blockController = square.AddComponent<BlockController>();
					blockController.coloredImage = coloredBlocks [colorIndex];
					blockController.isQuestion = isQuestion;
					squares.Add (square);
				}else if (s == "r"){
					square = Instantiate (redsquarePrefab);
					square.GetComponent<Image> ().sprite = coloredBlocks [colorIndex];
					squares.Add (square);
				}else{
					square = Instantiate (blankPrefab);
					if (isQuestion) {
						// In the question grid, blank cells on the outer ring are hidden; with
						// size 5 that means indices 0 to 4, 20 to 24, 5, 10, 15 and 9, 14, 19.
						if (i < size || i > layout.Count - size - 1 || i % size == 0 || (i + 1) % size == 0) {
							square.GetComponent<Image> ().enabled = false;
						}
					}
					squares.Add (square);
				}
				square.transform.parent = layoutGroup.transform;
				square.transform.localScale = new Vector3 (1, 1, 1);
				square.transform.localPosition = Vector3.zero;
	
				// A three-character code also gets a blank cell beneath it. Its first digit sets
				// the rotation as digit * -45 + 180 degrees, so 2 gives 90. Its third digit sets
				// the hit limit, where 0 means unlimited with no number sprite and k shows
				// numbers[k - 1].
				if (s != null && s.Length == 3) {
					GameObject arrow = Instantiate (arrowPrefab);
					arrow.GetComponent<Image> ().sprite = coloredRollers [colorIndex];
					//set arrow parameters
					arrow.transform.localEulerAngles = new Vector3 (0, 0, System.Convert.ToInt16 (s [0].ToString ()) * -45 + 180);
					RollerController arrowController = arrow.GetComponentInChildren<RollerController> ();
					arrowController.textAnimatior = textAnimatior;
					int killingPower = System.Convert.ToInt16 (s [2].ToString ());
					Sprite sprite = killingPower > 0 ? numbers [killingPower - 1] : null;
					arrowController.SetKillingPower (killingPower, sprite);
					arrows.Add (arrowController);

					arrow.transform.parent = layoutGroup.transform;
					arrow.transform.localScale = new Vector3 (1, 1, 1);
					arrow.GetComponent<RectTransform> ().sizeDelta = new Vector2 (squareSize, squareSize);
					arrowSpaceIndexes.Add (squares.Count - 1);
				}
			}
		}

		public void SubmitAns(int index){
			if (answering) {
				return;
			}
            this.OnClickAnswer();

			Singleton<AudioManager>.Instance.PlaySE (Const.AudioName.SE_SUBMIT, false);
			
			selectedIndex = index;
			gameAnsBtnManager.SelectBtn (selectedIndex);
			StartCoroutine (ShowAns (index == correctIndex));
		}

		/// <summary>
		/// Launches every roller, answer-grid ones included, half a second apart, waits another
		/// half second, then submits with the chosen slot's key, such as "wrong_answer1".
		/// </summary>
		IEnumerator ShowAns(bool isCorrect){
            for (int i = 0; i < this.arrows.Count; i++) {
				this.arrows[i].Shoot ();
				yield return new WaitForSeconds (0.5f);
			}
            
			yield return new WaitForSeconds (0.5f);
			yield return this.SubmitAnswer (isCorrect, answerNames [selectedIndex]);
		}

		/// <summary>
		/// Rollers are parented to the grids, so destroying each grid's children removes them along
		/// with the cells.
		/// </summary>
		void CleanUp(){
			for (int i = arrows.Count - 1; i > 0; i--) {
				Destroy (arrows [i].gameObject);
			}
			foreach (Transform child in gameArea.transform) {
				Destroy (child.gameObject);
			}
			foreach (GridLayoutGroup layoutGroupArea in answerAreas) {
				foreach (Transform child in layoutGroupArea.transform) {
					Destroy (child.gameObject);
				}
			}
		}
    }

    
}

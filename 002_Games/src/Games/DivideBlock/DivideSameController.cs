/*
 * Runs one divide-the-shape puzzle. StartGame loads the question's prefab by name, counts its
 * groups and blocks, and builds a centred, non-reacting copy of the first group as the hint.
 * Update watches each mouse release, gathers the DivideBlock children flagged as selected and,
 * once every block in the puzzle is selected, calls ShowAns. ShowAns checks the per-colour lists
 * in selectingBlocks and, if every non-empty list holds one whole group, runs OnGoal to submit.
 * LoadQuestion reopens the answer guard before StartGame, and Hint records the question name so a
 * reload of the same question keeps the hint open.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Games.DivideBlock;
using UnityEngine.UI;
using System;



namespace Games.DivideBlock 
{

	public class DivideSameController : IGameController
	{

		public Button delete_Button;
		private GameObject problem;
		public static DivideSameController Instance;
		public Color[] colors = new Color[10];
		public Color blockColor = new Color ();
		private bool isClick = false;
		private bool isGoal = false;
		/// <summary>
		/// One list per entry of colors, built in StartGame; currentColorNum indexes the colour
		/// being filled, and ShowAns judges each list on its own.
		/// </summary>
		public List<DivideBlock>[] selectingBlocks;
		public int correctBlocksCount = 3;
		public int currentCorrectBlocksCount = 1;
		public int childBlocksCount = 4;
		public int allDivideBlocksCount = 4;
		public int currentColorNum;
		private Vector3 COGravity = new Vector3 (0, 0, 0);
		private GameObject hint;
		public GameObject hintCountText;
		public GameObject q;
		public GameObject questionParent;
		public bool isCorrect;
		private bool hasDoneEndProcess = false;
		private bool isAnswering = false;
		/// <summary>
		/// Answer guard: 0 lets ShowAns run a check, 1 blocks further checks until a failed check
		/// or the next LoadQuestion sets it back to 0.
		/// </summary>
		private int num = 0;
		public List<GameObject> selsedobj;
		private GameObject hintButton;
		private int childcount;
		private string hintQuestion;

		void Update ()
		{
			// Rebuilt every frame and seeded with this object, which is why the comparisons below
			// subtract one from its count.
			selsedobj = new List<GameObject> { this.gameObject };
			if (Input.GetMouseButtonUp (0)) {
				DivideBlock[] divideBlocks = problem.transform.GetComponentsInChildren<DivideBlock> ();
				foreach (DivideBlock divideBlock in divideBlocks) {
					if (divideBlock.isSelected)
						selsedobj.Add (divideBlock.gameObject);
				}
				// Moves to the next colour only once the current one has blocks, so a release with
				// nothing painted keeps the same colour; the index wraps from 9 back to 0.
				if (selectingBlocks [currentColorNum].Count > 0)
					currentColorNum = (currentColorNum + 1) % 10;
				int count = selectingBlocks.Select (selectingBlock => selectingBlock.Count).Aggregate ((sum, elem) => sum + elem);
				Debug.Log (selsedobj.Count-1);
				Debug.Log (allDivideBlocksCount);
				// Checking starts only when the selected count equals the total, e.g. 3 groups of
				// 4 blocks need 12 selected blocks.
				if (selsedobj.Count-1 == allDivideBlocksCount)
					ShowAns ();
			}
		}

		void Awake ()
		{
			Instance = this;
		}

		public override void LoadQuestion(Dictionary<string,object> question)
		{
			base.LoadQuestion (question);
			num = 0;
			isAnswering = false;
			if (delete_Button != null)
				delete_Button.interactable = true;
			StartGame ();
			// If Hint was used on a question with this same name, the hint stays shown and counts
			// as used; any other question clears the remembered name.
			if (hintQuestion == nextQuestion ["name"].ToString ()) {
				usedHint = true;
				hint.SetActive (true);
				q.SetActive (false);
			} else {
				hintQuestion = null;
			}
		}
		private void StartGame ()
		{
				Destroy (problem);
			Destroy (hint);
				isClick = false;
				isGoal = false;
				// The group counts below expect the prefab to have a child named correctblocks_1
				// and every direct child to be one group of that size, e.g. 3 groups of 4 give 12
				// blocks in all.
				GameObject problemPrefab = (GameObject)Resources.Load (Const.DirPath.GAMEASSETS_DIR_PATH + "DivideSame/Prefabs/" + nextQuestion ["name"]);
				Debug.Log ("name = " + nextQuestion ["name"]);
				Debug.Log ("level` = " + nextQuestion ["level"]);
				this.problem = Instantiate (problemPrefab);
				this.problem.transform.SetParent (questionParent.transform, false);
				currentColorNum = 0;
				currentCorrectBlocksCount = 0;
				childBlocksCount = this.problem.transform.Find ("correctblocks_1").transform.childCount;
				correctBlocksCount = this.problem.transform.childCount;
				allDivideBlocksCount = correctBlocksCount * childBlocksCount;
				selectingBlocks = new List<DivideBlock>[colors.Length];
				for (int i = 0; i < colors.Length; i++) {
					selectingBlocks [i] = new List<DivideBlock> ();
				}

				hintCountText.GetComponent<Text> ().text = "× " + correctBlocksCount.ToString ();
				GameObject ps = this.problem.transform.Find ("correctblocks_1").gameObject;
				hint = Instantiate (ps, new Vector3 (-66.8f, 14.2f, -11.8f), Quaternion.identity);
				int childcnt = hint.transform.childCount;
				// Shape size sets the hint scale: 6 or more blocks use 10, exactly 5 use 11, fewer
				// use 12.
				if (childcnt >= 6) {
					hint.transform.localScale = new Vector3 (10f, 10f, -11.8f);
				} else if (childcnt >= 5) {
					hint.transform.localScale = new Vector3 (11f, 11f, -11.8f);
				} else {
					hint.transform.localScale = new Vector3 (12f, 12f, -11.8f);
				}
				hint.transform.SetParent (GameObject.Find("hintImage").transform, false);


				// GetComponentsInChildren also returns the hint root itself as the first entry, so
				// the position loops skip index 0, while colliders and DivideBlock scripts are
				// switched off for each entry so the hint does not react to input.
				Transform[] children = hint.GetComponentsInChildren<Transform> ();
			COGravity = new Vector3 (0,0,0);
			childcount = 0;
				foreach (Transform child in children) {
					child.GetComponentInChildren<BoxCollider> ().enabled = false;
					child.GetComponentInChildren<DivideBlock> ().enabled = false;
					if (childcount > 0) {
						COGravity = COGravity + child.localPosition;
					}
					childcount++;
				}
				// The divisor counts the root as well as the blocks, e.g. four blocks give the sum
				// of four positions divided by 5; each block is then shifted by that point minus
				// (2, -1.1, 0).
				if (childcount != 0) {
					COGravity = COGravity / childcount;
					childcount = 0;
					foreach (Transform child in children) {
						if (childcount > 0) {
							child.localPosition = child.localPosition - (COGravity - new Vector3 (2, -1.1f, 0));
						}
						childcount++;
					}
				}
			// A question with is_hint set shows the hint from the start and sets useHint false;
			// otherwise the question mark shows and the hint waits for Hint.
			if (Convert.ToBoolean (nextQuestion ["is_hint"])) {
				q.SetActive (false);
				hint.SetActive (true);
				useHint = false;
			} else {
				useHint = true;
				q.SetActive (true);
				hint.SetActive (false);
			}
			isCorrect = true;
		}

		public void ShowAns ()
		{
			if (num == 0) {
				num = 1;
				isCorrect = true;
				for (int i = 0; i < colors.Length; i++) {
					// Empty colour lists are ignored; any list that has blocks but is not one
					// complete group fails the check and reopens the guard so a later release can
					// check again.
					if (!isCorrectShapeSelected (selectingBlocks [i])) {
						if (selectingBlocks [i].Count != 0) {
							num = 0;
							isCorrect = false;
							break;
						}
					}
				}
			Debug.Log (isCorrect);
				if (isCorrect) {
					StartCoroutine (OnGoal ());
				}
			}
		}

		/// <summary>
		/// Marks the answer, disables the delete button so the selection can no longer change, then
		/// waits for SubmitAnswer with the result from ShowAns.
		/// </summary>
		public IEnumerator OnGoal ()
		{
			OnClickAnswer ();
			isGoal = true;
			if (delete_Button != null)
				delete_Button.interactable = false;
			yield return SubmitAnswer (isCorrect);
		}

		/// <summary>
		/// True when every block in the list has at least one orthogonal neighbour in the same
		/// list; a single block counts as shaped.
		/// </summary>
		public bool isShaped (List<DivideBlock> blocks)
		{
			if (blocks.Count == 1)
				return true;
			foreach (DivideBlock divideblock1 in blocks) {
				List<bool> bools = new List<bool> ();
				foreach (DivideBlock divideblock2 in blocks) {
					bools.Add (isAdjacent (divideblock1, divideblock2));
				}
				if (!bools.Contains (true))
					return false;
			}
			return true;
		}
		public override void Hint(){
			base.Hint ();
			hintQuestion = nextQuestion ["name"].ToString ();
			hint.SetActive (true);
			q.SetActive (false);
		}
		/// <summary>
		/// A colour is correct when it holds exactly childBlocksCount blocks whose parents all
		/// share one name, e.g. with 4 per group, three blocks from correctblocks_1 plus one from
		/// another group return false.
		/// </summary>
		public bool isCorrectShapeSelected (List<DivideBlock> blocks)
		{
			if (blocks.Count == childBlocksCount) {
				string str = blocks [0].transform.parent.gameObject.name;
				foreach (DivideBlock divideblock in blocks) {
					if (divideblock.transform.parent.gameObject.name != str)
						return false; 
				}
				return true;
			} else
				return false;
		}
			
			
		/// <summary>
		/// Adjacent means one step apart on exactly one grid axis, so a block is never adjacent to
		/// itself and diagonal blocks are not adjacent.
		/// </summary>
		bool isAdjacent(DivideBlock block,DivideBlock block1){
			if ((block.pos.x + 1 == block1.pos.x) && (block.pos.y == block1.pos.y)) {
				return true;
			}
			if ((block.pos.x - 1 == block1.pos.x) && (block.pos.y == block1.pos.y)) {
				return true;
			}
			if ((block.pos.x == block1.pos.x) && (block.pos.y + 1 == block1.pos.y)) {
				return true;
			}
			if ((block.pos.x == block1.pos.x) && (block.pos.y - 1 == block1.pos.y)) {
				return true;
			}
			return false;
		}

	}

}

/*
 * Shows numbered pieces placed on a fixed grid and asks which of three button thumbnails draws the
 * line through them in order. LoadQuestion places the pieces, picks a random correct slot and
 * calls SetChoices. SetChoices builds one copy of piecesGroup per button and draws segments on it:
 * the true order for the correct slot, and the two "dummys" orders for the others. OnClickChoice
 * recolors the chosen option, animates the real answer line over the pieces through DrawAnsLine,
 * and submits whether the chosen index equals ansNum. Animated segments share currentPos,
 * targetPos and velocity, which Update eases each frame, so only one segment can animate at a
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.UI;
using DG.Tweening;

namespace Games.JunbanLine
{
	public class JunbanLineController : IGameController
	{
		private bool isClickableAns;
		private bool isUseHint;

		[SerializeField] 
		private GameObject piecesGroup;

		[SerializeField]
		private GameObject[] pieces;

		//Macth Objection
		private int ansNum;
		private int pieceNum;
		/// <summary>
		/// Holds the two wrong orders from question["dummys"]; each entry is a list of piece
		/// numbers, and SetChoices reads its first pieceNum entries.
		/// </summary>
		private List<object> orderList;

		[SerializeField] 
		private Material lineColor;
		[SerializeField]
		private Material ChoiceLineColor;
		[SerializeField]
		private Text submitLabelText;

		//Macth Objection
		private Vector3[,] piecePosition =
			{
				{new Vector3(-200f, 115f, 0f), new Vector3(-200f, 72.5f, 0f), new Vector3(-200f, 30f, 0f), new Vector3(-200f, -12.5f, 0f), new Vector3(-200f, -55f, 0f)},
				{new Vector3(-150f, 115f, 0f), new Vector3(-150f, 72.5f, 0f), new Vector3(-150f, 30f, 0f), new Vector3(-150f, -12.5f, 0f), new Vector3(-150f, -55f, 0f)},
				{new Vector3(-100f, 115f, 0f), new Vector3(-100f, 72.5f, 0f), new Vector3(-100f, 30f, 0f), new Vector3(-100f, -12.5f, 0f), new Vector3(-100f, -55f, 0f)},
				{new Vector3(-50f, 115f, 0f), new Vector3(-50f, 72.5f, 0f), new Vector3(-50f, 30f, 0f), new Vector3(-50f, -12.5f, 0f), new Vector3(-50f, -55f, 0f)},
				{new Vector3(0f, 115f, 0f), new Vector3(0f, 72.5f, 0f), new Vector3(0f, 30f, 0f), new Vector3(0f, -12.5f, 0f), new Vector3(0f, -55f, 0f)},
				{new Vector3(50f, 115f, 0f), new Vector3(50f, 72.5f, 0f), new Vector3(50f, 30f, 0f), new Vector3(50f, -12.5f, 0f), new Vector3(50f, -55f, 0f)},
				{new Vector3(100f, 115f, 0f), new Vector3(100f, 72.5f, 0f), new Vector3(100f, 30f, 0f), new Vector3(100f, -12.5f, 0f), new Vector3(100f, -55f, 0f)},
				{new Vector3(150f, 115f, 0f), new Vector3(150f, 72.5f, 0f), new Vector3(150f, 30f, 0f), new Vector3(150f, -12.5f, 0f), new Vector3(150f, -55f, 0f)},
				{new Vector3(200f, 115f, 0f), new Vector3(200f, 72.5f, 0f), new Vector3(200f, 30f, 0f), new Vector3(200f, -12.5f, 0f), new Vector3(200f, -55f, 0f)},
		};
		

		// Multiple Objection
		[SerializeField]
		private Button[] choiceButtons = new Button[3];

		[SerializeField]
		private GameObject[] pressedImage = new GameObject[3];

		/// <summary>
		/// Stays -1 until a choice is clicked, then holds the clicked button's index, 0 to 2.
		/// </summary>
		private int selectedAnsNum = -1;

		private int[] choiceImgNum = {0, 1, 2};

		/// <summary>
		/// Holds both the per-button piece copies and the choice line objects, so Reset destroys
		/// both in one loop.
		/// </summary>
		private List<GameObject> choiceObjects = new List<GameObject>();
		private List<GameObject> ansLines = new List<GameObject>();
		/// <summary>
		/// Holds only choice-line renderers; OnClickChoice searches them by name to recolor the
		/// chosen option.
		/// </summary>
		private List<Renderer> lineObjects = new List<Renderer>();

		private readonly IList<int> ptToLevel = new List<int>() {0, 100, 200, 400};

		private Vector3 ansVec = Vector3.zero;

		[SerializeField]
		private Vector3 currentPos = Vector3.zero;
		[SerializeField]
		private Vector3 targetPos = Vector3.zero;
		[SerializeField]
		private Vector3 velocity = Vector3.zero;

		private float smoothTime = 0.3f;


		/// <summary>
		/// Eases currentPos toward targetPos every frame; DrawLine polls currentPos to grow an
		/// animated segment.
		/// </summary>
		private void Update()
		{
			currentPos = Vector3.SmoothDamp(currentPos, targetPos, ref velocity, smoothTime);
		}

		public override void LoadQuestion(Dictionary<string, object> question)
		{
			base.LoadQuestion(question);
			// Reset must run before any new lines are made, since it destroys everything still
			// held in ansLines and choiceObjects.
			this.Reset();

			// Each entry is a [column, row] pair into piecePosition. That grid is 9 by 5: columns
			// run from x -200 to 200 in steps of 50, and rows from y 115 down to -55 in steps of
			// 42.5. For example, [2, 3] puts a piece at (-100, -12.5, 0). Pieces beyond the list's
			// count are hidden.
			var pieceposList = question["piecepos"] as List<object>;

			this.pieceNum = pieceposList.Count;
			
			for (int i = 0; i < this.pieces.Length; i++)
			{
				if (i >= this.pieceNum)
				{
					this.pieces[i].SetActive(false);
				}
				else
				{
					this.pieces[i].SetActive(true);
					var piecePos = pieceposList[i] as List<object>;

					//Macth Objection
					this.pieces[i].transform.localPosition = piecePosition[Convert.ToInt32(piecePos[0]), Convert.ToInt32(piecePos[1])];
				}
			}

			// Multiple Objection
			this.ansNum = UnityEngine.Random.Range(0, 3);
			this.orderList = question["dummys"] as List<object>;

			// Each new question re-enables the buttons and hides the pressed images; the random
			// ansNum above decides which button holds the true order.
			foreach (Button b in choiceButtons)
			{
				b.interactable = true;
			}

			foreach (GameObject g in pressedImage)
			{
				g.SetActive(false);
			}

			this.SetChoices();

			// Sets the easing time of each animated answer segment. With 5 pieces, smoothTime is
			// 1/5 - 0.1 = 0.1, and DrawAnsLine waits 0.2 s between segments.
			smoothTime = (1f / this.pieceNum) - 0.1f;
		}

		private void SetChoices()
		{
			float width = 0.1f;

			int firstDummyChoice = UnityEngine.Random.Range(0, 2);	//ダミーが２択選択肢のどちらになるか決める →　currentChoices[0],[1] に入る値も決まる
			
			Debug.Log("firstDummyChoice, ansNum = " + firstDummyChoice + ", " + this.ansNum);

			for (int i = 0; i < 3; i++)
			{
				// Each copy is scaled and parented under its button before any endpoints are read,
				// because the line ends are taken from its children's world positions.
				GameObject choice = Instantiate(this.piecesGroup);
				choiceObjects.Add(choice);
				choice.transform.parent = choiceButtons[i].transform;
				choice.transform.localScale = new Vector3(0.1f, 0.15f, 1f);
				choice.transform.localPosition = new Vector3(0f, -5f, -1f);
				choice.transform.localRotation = UnityEngine.Quaternion.identity;

				// The correct option links children named "1", "2" … up to pieceNum in sequence,
				// so the piece children must carry 1-based number names.
				if (i == this.ansNum)
				{
					for (int j = 1; j < this.pieceNum; j++)
					{
						var startPos = choice.transform.Find(j.ToString()).gameObject.transform.position;
						var endPos = choice.transform.Find((j + 1).ToString()).gameObject.transform.position;
						StartCoroutine(this.DrawLine(startPos, endPos, choiceObjects, width, false, true, i));
					}
				}
				else
				{
					List<object> currentChoices = new List<object>();
					// The first wrong slot takes orderList[firstDummyChoice], and the index then
					// flips for the second wrong slot. With firstDummyChoice 1, the first wrong
					// button shows orderList[1] and the second shows orderList[0].
					if (firstDummyChoice == 0)
					{
						currentChoices = this.orderList[firstDummyChoice] as List<object>;
						firstDummyChoice++;
					}
					else
					{
						currentChoices = this.orderList[firstDummyChoice] as List<object>;
						firstDummyChoice--;
					}

					for (int j = 0; j < this.pieceNum - 1; j++)
					{
						var startPos = choice.transform.Find(Convert.ToInt32(currentChoices[j]).ToString()).gameObject.transform.position;
						var endPos = choice.transform.Find(Convert.ToInt32(currentChoices[j + 1]).ToString()).gameObject.transform.position;
						StartCoroutine(this.DrawLine(startPos, endPos, choiceObjects, width, false, true, i));
					}
				}

				// The copy is hidden once its lines exist; the lines themselves are separate
				// objects parented to this controller.
				choice.SetActive(false);
			}
		}

		private IEnumerator DrawAnsLine()
		{
			float width = 0.3f;

			// Segments are started one at a time, because each animated one resets the shared
			// currentPos and targetPos; the wait lets the previous segment mostly finish first.
			for (int i = 0; i < this.pieceNum - 1; i++)
			{
				var startPos = this.pieces[i].transform.position;
				var endPos = this.pieces[i + 1].transform.position;

				StartCoroutine(this.DrawLine(startPos, endPos, ansLines, width, true, false, -1));
				yield return new WaitForSeconds(smoothTime + 0.1f);
			}
		}

		/// <summary>
		/// Creates one LineRenderer object and adds it to l so Reset can destroy it. Without
		/// animation, the line is drawn in full before any yield. With animation, the shared easing
		/// state is reset to startPos, and the end point is redrawn every 0.05 s at currentPos
		/// until it is 85% of the way, then it snaps to endPos.
		/// </summary>
		private IEnumerator DrawLine(Vector3 startPos, Vector3 endPos, List<GameObject> l, float width, bool animation, bool isChoice, int choiceNum)
		{
			GameObject line = new GameObject();
			line.SetActive(true);
			line.layer = LayerMask.NameToLayer("Game");
			line.transform.SetParent(this.transform);

			l.Add(line);

			line.AddComponent<LineRenderer>();

			if (isChoice)
			{
				line.GetComponent<Renderer>().material = ChoiceLineColor;
			}
			else
			{
				line.GetComponent<Renderer>().material = lineColor;
			}

			// Only choice lines get a numbered name and go into lineObjects; choiceNum 1 gives
			// "ChoiceLineObject2", which OnClickChoice matches.
			if (choiceNum >= 0)
			{
				line.name = "ChoiceLineObject" + (choiceNum + 1);
				lineObjects.Add(line.GetComponent<Renderer>());
			}
			else
			{
				line.name = "AnswerLineObject";
			}

			LineRenderer renderer = line.GetComponent<LineRenderer>();

			renderer.startWidth = width;
			renderer.endWidth = width;
			renderer.positionCount = 2;

			renderer.SetPosition(0, startPos);

			if (!animation)
			{
				renderer.SetPosition(1, endPos);
			}
			else
			{
				this.currentPos = startPos;
				this.targetPos = endPos;
				this.velocity = Vector3.zero;
				// If startPos equals endPos, this is zero divided by zero, giving NaN; the while
				// test then fails at once and the line snaps to endPos.
				float progress = (this.currentPos - startPos).magnitude / (endPos - startPos).magnitude;
				while (progress < 0.85)
				{
					renderer.SetPosition(1, this.currentPos);
					yield return new WaitForSeconds(0.05f);
					progress = (this.currentPos - startPos).magnitude / (endPos - startPos).magnitude;
				}
				renderer.SetPosition(1, endPos);
			}
		}

		/// <summary>
		/// i is 0 to 2, matching choiceButtons. Only the first click after LoadQuestion is taken,
		/// since isClickableAns stays false until Reset.
		/// </summary>
		public void OnClickChoice(int i)
		{
			if (isClickableAns)
			{
				this.selectedAnsNum = i;
				pressedImage[i].SetActive(true);
				isClickableAns = false;

				StartCoroutine(ShowAns());

				foreach (Renderer r in lineObjects)
				{
					if (r.name == "ChoiceLineObject" + (this.selectedAnsNum + 1))
					{
						r.material = lineColor;
					}
				}
			}
		}

		/// <summary>
		/// Starts the answer animation without waiting for it, then after 0.8 s submits the
		/// correctness and the chosen index as a string.
		/// </summary>
		private IEnumerator ShowAns()
		{
			StartCoroutine(DrawAnsLine());

			bool isCorrect = this.selectedAnsNum == this.ansNum;

			yield return new WaitForSeconds(0.8f);
			yield return SubmitAnswer(isCorrect, this.selectedAnsNum.ToString());
		}
		
		/// <summary>
		/// lineObjects is only cleared, because its renderers belong to objects destroyed through
		/// choiceObjects.
		/// </summary>
		private void Reset()
		{
			this.isClickableAns = true;
		
			foreach (GameObject l in ansLines)
			{
				Destroy(l);
			}
			
			foreach (GameObject c in choiceObjects)
			{
				Destroy(c);
			}

			ansLines.Clear();
			choiceObjects.Clear();
			lineObjects.Clear();
		}
		
		private int SumOfBoolean(bool[] bools)
		{
			return bools.Select(x => x ? 1 : 0).Aggregate((x, y) => x + y);
		}

	}
}

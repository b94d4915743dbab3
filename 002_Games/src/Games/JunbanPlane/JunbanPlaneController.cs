/*
 * Loads each question as a prefab from Resources by name, attaches a PointerObject to its
 * "pointer-2" child and passes it the child count of the "checkPoints" group. The static Instance,
 * set in Load, is how PointerObject reads the touchable, goal, undo and wait flags kept here. The
 * pointer starts OnGoal after the last checkpoint. UndoBack walks the pointer's turn list back one
 * step and restores any checkpoint taken in it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.JunbanPlane
{

	public class JunbanPlaneController : IGameController
	{
		private GameObject pointer;
		private PointerObject pointerScript;
		private GameObject mondaiPrefab;

		public static JunbanPlaneController Instance;
		public bool touchable = true;

		private bool isClick;
		public bool isGoal;
		public bool isQuestionLoadedWithNoInteraction;
		private bool hasDoneEndProcess;
		private bool isAnswering;

		public bool isUndo;
		public bool isUndoWaitForInteraction;

		public Vector3 beforeUndoMousePosition = Vector3.zero;

		public override void Load()
		{
			base.Load();
			Instance = this;
		}

		public override void LoadQuestion(Dictionary<string, object> question)
		{
			base.LoadQuestion(question);
			
			print(nextQuestion["name"]);
			
			Destroy(mondaiPrefab);
			GameObject readyPrefab = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "JunbanPlane/Prefabs/" + question["name"]) as GameObject;
			mondaiPrefab = Instantiate(readyPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
			pointer = mondaiPrefab.transform.Find("pointer-2").gameObject;
			pointer.AddComponent<PointerObject>();
			
			GameObject checkPointGroup = mondaiPrefab.transform.Find("checkPoints").gameObject;
			
			pointerScript = pointer.GetComponent<PointerObject>();
			pointerScript.SetNumOfCheckPoint(checkPointGroup.transform.childCount);
			pointerScript.SetState(true);
			isClick = false;
			isGoal = false;
			// Makes the pointer ignore input until the first touch or click on this question.
			isQuestionLoadedWithNoInteraction = true;
			
			pointerScript.ResetTurns(pointer);
			
			// Blocks pointer movement for 0.5 s after a question appears.
			StartCoroutine(Untouchable(0.5f));
		}
		
		private IEnumerator Untouchable(float wait)
		{
			touchable = false;
			yield return new WaitForSeconds(wait);
			touchable = true;
		}

		/// <summary>
		/// Started only by the pointer's goal check, so the answer is always submitted as correct;
		/// isGoal and SetState(false) stop further movement and checkpoint detection.
		/// </summary>
		public IEnumerator OnGoal()
		{
			this.OnClickAnswer();
			isAnswering = true;
			isGoal = true;
			this.pointer.GetComponent<PointerObject>().SetState(false);

			yield return SubmitAnswer(true, null);
		}

		public void UndoBack()
		{
			if (!Instance.touchable || Instance.isGoal)
			{
				return;
			}

			int undoTimes = 1;
			
			// Example: with 3 turns, lastNumber is 2. The pointer returns to turns[1].position,
			// turns[2] and turns[1] are checked for taken checkpoints, and turns[2] is removed.
			// turns[0] is the start position from ResetTurns and is never removed, because of the
			// Count check.
			int lastNumber = pointerScript.turns.Count - 1;
			
			for (int i = 0; i < undoTimes; i++)
			{
				if (pointerScript.turns.Count <= 1)
				{
					return;
				}
	
				pointer.transform.position = pointerScript.turns[lastNumber - 1].position;
				// Kept so PointerObject can use this position in place of the mouse until the
				// player touches again.
				beforeUndoMousePosition = pointer.transform.localPosition;
				pointerScript.prevColliderPos = pointerScript.turns[lastNumber].cloudCollider.transform.position;
	
				for (int j = lastNumber; j > lastNumber - 2; j--)
				{
					if (pointerScript.turns[j].hitCheckPointCollider != null)
					{
						string spriteName = Const.DirPath.GAMEASSETS_DIR_PATH + "JunbanPlane/Sprites/junbanplane_" +
						                    pointerScript.turns[j].hitCheckPointCollider.gameObject.name;
						pointerScript.turns[j].hitCheckPointCollider.gameObject.transform.GetComponent<SpriteRenderer>()
							.sprite = (Resources.Load<Sprite>(spriteName));
						pointerScript.nextCheckPoint--;
						pointerScript.nextCheckPointString = pointerScript.nextCheckPoint.ToString();
	
						// A checkpoint in the turn that stays has already been reverted here, so
						// its reference is cleared to stop the next undo reverting it again.
						if (j == lastNumber - 1)
						{
							pointerScript.turns[lastNumber - 1].hitCheckPointCollider = null;
						}
					}
				}
	
				// The line ending at this cloud is parented under it, so destroying the cloud
				// removes that line too.
				Destroy(pointerScript.turns[lastNumber].cloudCollider);
				pointerScript.turns.Remove(pointerScript.turns[lastNumber]);
	
				lastNumber--;
			}
		}

		/// <summary>
		/// isUndo freezes PointerObject.Update while the undo control is held.
		/// </summary>
		public void UndoIsClicked(string _data)
		{
			isUndo = true;
		}

		/// <summary>
		/// isUndo clears 0.2 s later, and the pointer then waits for a fresh touch or click before
		/// following input again.
		/// </summary>
		public void UndoIsReleased()
		{
			StartCoroutine(WaitSecondsForReleaseUndo());
			isUndoWaitForInteraction = true;
		}

		private IEnumerator WaitSecondsForReleaseUndo()
		{
			yield return new WaitForSeconds(0.2f);
			isUndo = false;
		}
	}
}

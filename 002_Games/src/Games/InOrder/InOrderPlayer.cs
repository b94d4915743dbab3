/*
 * Moves the player across the lily-pad grid built by InOrderController one pad per step with
 * tweens, and lets it undo steps. Pads left behind sink and become impassable, and key pads can be
 * entered only in numeric order from 0. Each step is recorded as a Turn so Back can restore the
 * pad, the key mark, the key count and the player's transform. isMoving allows one step at a time:
 * Move sets it, and bounce or move completion clears it and frees the controller.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Const;

namespace Games.InOrder
{
	public class InOrderPlayer : MonoBehaviour
	{
		[SerializeField]
		private InOrderController controller;

		private GameObject[,] mazePieces;
		private int currentX, currentY;
		private IList<Turn> turns;
        private bool isMoving;
		private bool isPressing;
		private bool isTimeOver;
        private bool isBack;
        private int keyNum;
        /// <summary>
        /// One history entry: grid indices and transform after a step, the pad left by the next
        /// step (filled in when that step starts), and the key mark hidden on arrival, if any.
        /// </summary>
        private class Turn
        {
            public int xPos;
            public int yPos;
            public Vector3 position;
            public Vector3 rotation;
            public GameObject lilyPad;
            public GameObject mark;
        }
		/// <summary>
		/// Parameters arrive as (row, column) from the controller, so mazePieces[currentY,
		/// currentX] matches its [column, row] layout. History restarts with one entry and the key
		/// count at zero.
		/// </summary>
		public void SetPlayer ( GameObject[,] mazePieces, int startX, int startY )
		{
			this.mazePieces = mazePieces;
			this.currentX = startX;
			this.currentY = startY;
            Turn first = new Turn();
            first.position = this.transform.position;
            first.rotation = this.transform.eulerAngles;
            first.lilyPad = mazePieces[startY, startX];
            first.xPos = startX;
            first.yPos = startY;
            turns = new List<Turn>();
            turns.Add(first);
            keyNum = 0;
			this.isMoving = false;
		}

		public void TimeOver ()
		{
			this.isTimeOver = true;
		}

		public void Move ( int i )
		{
			// Input is ignored after time over, during a step, or during an undo.
			if ( this.isTimeOver || this.isMoving || this.isBack)
				return;

			this.isMoving = true;
			this.controller.Busy ();

			if ( !this.isPressing )
				Singleton<AudioManager>.Instance.PlaySE ( AudioName.SE_MEIROBUTTON, false );
			this.isPressing = true;

			int newX = currentX;
			int newY = currentY;
			Vector3 eulerAngles = Vector3.zero;
            // Direction 0 lowers the Y index, 1 lowers X, 2 raises X and any other value raises Y;
            // each also sets a facing yaw.
            if(i == 0)
            {
                newY -= 1;
                eulerAngles.y = 90f;
            }
            else if(i == 1)
            {
                newX -= 1;
                eulerAngles.y = 180f;
            }
            else if(i == 2)
            {
                newX += 1;
            }
            else
            {
                newY += 1;
                eulerAngles.y = 270f;
            }


			this.transform.DORotate ( eulerAngles, 0.1f );
			// A target is blocked when it is a gap, a sunk pad, or a key whose number differs from
			// keyNum; with keyNum 0 only "Key-0" can be entered, then "Key-1".
			if ( mazePieces [ newY, newX ] == null || mazePieces [ newY, newX ].name.Contains("Sunk") || ( mazePieces [ newY, newX ].name.Contains("Key") && Convert.ToInt16(mazePieces [ newY, newX ].name.Split('-')[1]) != keyNum))
			{
				// cant move to that lilypad
				Vector3 punch = new Vector3(-0.1f, 0f, 0f);
				// The punch nudges the player toward the blocked direction before OnBounceComplete
				// releases input.
				if(i == 1)
				{
					punch = new Vector3(0f, 0f, -0.1f);
				}
				else if(i == 2)
				{
					punch = new Vector3(0f, 0f, 0.1f);
				}
				else if(i == 3)
				{
					punch = new Vector3(0.1f, 0f, 0f);
				}
                this.transform.DOPunchPosition(punch, 0.22f, 10, 1f).OnComplete(OnBounceComplete);
			}
			else
			{
                // The new Turn is filled in by OnMoveComplete; the departing pad goes into the
                // previous Turn so Back can raise it again.
                turns.Add(new Turn());
                StartCoroutine(Sink());
                turns[turns.Count - 2].lilyPad = mazePieces[currentY, currentX];
                mazePieces [ currentY, currentX ].transform.DOScale ( new Vector3 (0.1f, 0.05f, 0.1f), 0.6f ).SetEase ( Ease.InOutBack );
				// The "Sunk" suffix is what blocks later moves onto this pad and what Back
				// removes.
				mazePieces [ currentY, currentX ].name = mazePieces [ currentY, currentX ].name + "Sunk";
				this.currentX = newX;
				this.currentY = newY;
				this.transform.DOMove ( mazePieces [ currentY, currentX ].transform.position, 0.22f ).OnComplete ( OnMoveComplete );
            }
		}

		private void OnMoveComplete ()
		{
			string name = mazePieces [ currentY, currentX ].name;
			// On the goal the method returns without clearing isMoving or freeing the controller,
			// so input stays locked until SetPlayer runs for the next level.
			if ( name == "Goal" )
			{
				StartCoroutine ( this.controller.LoadNextMeiro () );
				return;
			}
			else if ( name.Contains("Key"))
            {
                keyNum += 1;
                Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_JUNBAN_GET_ITEM, false);
                GameObject key = mazePieces[currentY, currentX];
                // The key pad's last child is taken as its mark; storing it in this Turn lets Back
                // show it again.
                GameObject mark = key.transform.GetChild(key.transform.childCount - 1).gameObject;
                mark.SetActive(false);
                turns[turns.Count - 1].mark = mark;
            }
			turns[turns.Count - 1].xPos = currentX;
			turns[turns.Count - 1].yPos = currentY;
			turns[turns.Count - 1].position = this.transform.position;
			turns[turns.Count - 1].rotation = this.transform.eulerAngles;
			this.isMoving = false;
			this.controller.Free ();
        }

		private void OnBounceComplete ()
		{
			this.isMoving = false;
			this.controller.Free ();
		}

        private IEnumerator Sink()
        {
            // The delay puts the sink sound partway into the 0.6 second shrink started in Move.
            yield return new WaitForSeconds(0.2f);
            Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_LILY_SINK, false);
        }

        public void Back()
        {
            // At least two turns are needed, since the first holds the start position and cannot
            // be undone.
            if(this.isTimeOver || this.isMoving || this.turns.Count < 2)
            {
                return;
            }
            this.isBack = true;

            Turn beforeTurn = this.turns[this.turns.Count - 2];
            if (beforeTurn.lilyPad != null)
            {
                // Killing tweens first stops a running shrink from overwriting the restored scale.
                beforeTurn.lilyPad.transform.DOKill();
                beforeTurn.lilyPad.transform.localScale = new Vector3(1f, 0.05f, 1f);
                beforeTurn.lilyPad.name = beforeTurn.lilyPad.name.Replace("Sunk", string.Empty);
            }
            // If the undone step picked up a key, its mark returns and keyNum drops so that key is
            // required again.
            if(this.turns[this.turns.Count - 1].mark != null)
            {
                this.turns[this.turns.Count - 1].mark.SetActive(true);
                keyNum -= 1;
            }
            this.transform.position = beforeTurn.position;
            this.transform.eulerAngles = beforeTurn.rotation;
            this.currentX = beforeTurn.xPos;
            this.currentY = beforeTurn.yPos;
            this.turns.Remove(this.turns[this.turns.Count - 1]);
            this.isBack = false;
        }
	}
}

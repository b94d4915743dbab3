/*
 * Runs a boss battle locally for practice with no network. SendLoaded calls OnStart directly, and
 * StartTimer counts playtime down each frame while filling the boss attack gauge. Answer adjusts
 * the score and records a streak of correct-answer points, and SendAttack turns that streak into
 * damage and clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Boss
{
	public class PractiseModel : BossModel
	{
		private IList<int> currentPoints = new List<int> ();

		public PractiseModel () : base()
		{ }

		public override void Start()
		{ }
		public override void SendLoaded() {
			OnStart (null);
		}

		public override IEnumerator StartTimer(OnTimeUpdate onUpdate, OnTimesUp onTimesUp, OnResult onResult)
		{
			this.started = true;
			var timeRemaining = true;

			while (this.started && timeRemaining)
			{
				this.playtime -= Time.deltaTime;
				// The gauge grows by one every bossAtkTime seconds; at 20 it wraps to 0 and deals
				// 10 to the team.
				this.bossAttack += Time.deltaTime / this.bossAtkTime;

				onUpdate(this.playtime);
				this.view.UpdateAttack((int) Math.Floor (this.bossAttack));

				if (this.playtime <= 0)
				{
					this.started = false;

					StartCoroutine(this.view.OnTimesUp (null));
				}
				if (this.bossAttack >= 20) {
					this.bossAttack = 0;
					StartCoroutine(this.view.OnTeamDamage (10f));
				}
				
				yield return new WaitForEndOfFrame ();
			}
		}

		public override Points Answer(bool correct, string answerContents)
		{
			this.answering = true;
			var plusScore = 0;

			if (correct)
			{
				plusScore = usedHint ? hintScore : normalScore;

				newscore += plusScore;

				currentPoints.Add (plusScore);
			}
			else if(minusScore < this.newscore)
			{
				// A wrong answer costs minusScore and breaks the streak only if the score stays
				// above zero; otherwise nothing changes and 0 is returned.
				plusScore = minusScore;

				newscore -= minusScore;
				
				currentPoints.Clear ();
			}

			this.questionsAnswered++;
			AddAnswerData (correct ? "1" : "0", answerContents);

			return new Points(this.newscore, plusScore, correctCount);
		}

		public override void SendAttack()
		{
			var points = currentPoints [0];

			for (int i = 1; i < currentPoints.Count; i++) {
				points += currentPoints [i];
			}

			// Example: a streak of 10 and 10 sums to 20 and is doubled to 40, while 10, 10, 10
			// gives 30 plus 5 = 35; after the integer halving below these deal 20 and 17.
			if (currentPoints.Count == 2) {
				points = points * 2;
			} else if (currentPoints.Count == 3) {
				points = points + 5;
			}

			bossAttack -= 3f;
			if (bossAttack < 0) {
				bossAttack = 0;
			}

			StartCoroutine (view.OnDamage ("user", points/2));
			currentPoints.Clear ();
		}

		public override void SendSaveAttack()
		{
			view.OnSaveAttack ("user", currentPoints.Count);
		}

		public override void SendResetAttack()
		{
			view.OnResetAttack ("user");
		}

		public override void CloseSocket() { }
	}
}

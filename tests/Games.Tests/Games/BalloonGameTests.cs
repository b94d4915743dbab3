using System;
using System.Collections.Generic;
using System.Linq;
using PlayerApp;
using UnityEngine;
using Xunit;

using static Games.Tests.Harness;

namespace Games.Tests
{
	/// <summary>The games of arrows and balloons (and bombs), each started as the battle does and played to a right and a wrong answer.</summary>
	public class BalloonGameTests
	{
		private static List<Transform> All()
		{
			return Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>()).ToList();
		}

		/// <summary>Whether the direction from the point leads straight to an object of that name.</summary>
		private static bool Ahead(Vector3 from, Vector3 direction, string name)
		{
			return All().Any(t => t.name == name && Vector3.Angle(direction, t.position - from) < 1);
		}

		/// <summary>Taps a balloon (balloon_N) that an arrow (arrow_N, drawn pointing along its right) aims at, or one that none does.</summary>
		private static void TapBalloon(bool aimed)
		{
			List<Transform> arrows = All().Where(t => t.name.StartsWith("arrow_")).ToList();
			Host.Tap(All().First(b => b.name.StartsWith("balloon_") && arrows.Any(a => Ahead(a.position, a.right, b.name)) == aimed).name);
		}

		/// <summary>Takes an arrow from its button, drags it onto a free cell (wana) from which it points at a balloon, or at none, and submits.</summary>
		internal static void PlaceArrow(string button, bool aimed, string submit)
		{
			Host.Call(button);
			Engine.Step();
			Vector3 direction = Host.Find("ya").transform.right;
			Transform cell = All().First(w => w.name == "wana" && Ahead(w.position, direction, "balloon") == aimed);
			Host.Drag("ya", cell.position.x, cell.position.y);
			Host.Call(submit);
		}

		/// <summary>
		/// Picks up the palette's arrow (NAME#i) that flies from the cell at the balloon's cell, or one that does not
		/// (the turn of its arrowImg, drawn pointing left, as tree shows it), drops it on the cell and presses go.
		/// </summary>
		private static void Shoot(string palette, string cell, string balloon, bool aimed, Action go)
		{
			Vector3 to = Host.Find(balloon).transform.position - Host.Find(cell).transform.position;
			int i = Enumerable.Range(1, 8).First(n => (Vector3.Angle(Host.Find(palette + "#" + n).transform.Find("arrowImg").rotation * Vector3.left, to) < 1) == aimed);
			Host.Call(palette + "#" + i + ".OnPointerDown");
			Host.Call(cell + ".OnPointerClick");
			go();
		}

		[Fact]
		public void JalroRoIsRightWhenOneBalloonIsLeft()
		{
			Harness.StartGame("jalroro");
			RightThenWrong(right => PlaceArrow("JalroRoAddYa.clickUI", right, "JalroRoController.MyClick"));
		}

		[Fact]
		public void IcLeftBalloonIsRightWhenOneBalloonIsLeft()
		{
			Harness.StartGame("icleftballoon");
			RightThenWrong(right => PlaceArrow("addYa.clickUI", right, "icLeftballoonController.MyClick"));
		}

		[Fact]
		public void KillBalloonIsRightWhenNoBalloonIsLeft()
		{
			// an arrow on cell 17, under the balloon of cell 12, flies at it or past it
			Harness.StartGame("killballoon");
			RightThenWrong(right => Shoot("arrowElement", "17", "12", right, () => Host.Tap("goBtnImg")));
		}

		/// <summary>The balloon that no arrow hits is picked (a tap on a balloon's collider sends it OnMouseUpAsButton).</summary>
		[Theory]
		[InlineData("leftballoon")]
		[InlineData("balloonsbombs")]
		public void LeftBalloonIsRightWhenTheBalloonNoArrowHitsIsPicked(string qtype)
		{
			Harness.StartGame(qtype);
			RightThenWrong(right => TapBalloon(!right));
		}

		[Fact]
		public void NumberBalloonIsRightWhenTheArrowSparesTheGoodBalloon()
		{
			// an arrow on the floor cell 0 flies at the good balloon of cell 1 beside it, or away (on q1: its next level, q2, holds a balloon to hit there)
			Harness.StartGame("numberballoon");
			Action<bool> shoot = right => Shoot("arrowElements", "0", "1", !right, () => Host.Call("NumberBalloonController.OnClickAnswerBtn"));
			Assert.Equal(0, ScoreChange(() => shoot(false)));
			Assert.Equal(10, ScoreChange(() => shoot(true)));
		}

		[Fact]
		public void SuperKillBalloonIsRightWhenNoBalloonIsLeftAfterTheArrows()
		{
			// an arrow on cell 13, right of the balloon of cell 12, flies at it or past it (q2's cell 17 holds a rock)
			Harness.StartGame("superkillballoonkaizen");
			RightThenWrong(right => Shoot("arrowElement", "13", "12", right, () => Host.Call("SuperKillBalloonController.OnClickAnswerBtn")));
		}

		[Fact]
		public void MonsterBombIsRightWhenTheBombIsNextToTheMonster()
		{
			Harness.StartGame("monsterbomb");
			RightThenWrong(right =>
			{
				Host.Find("masuManager").transform.GetChild(right ? 5 : 15).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
				Host.Call("MonsterBombController.SubmitAns");
			});
		}
	}
}

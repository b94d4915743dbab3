using System;
using System.Linq;
using System.Reflection;
using PlayerApp;
using UnityEngine;
using Xunit;

using static Games.Tests.Harness;

namespace Games.Tests
{
	/// <summary>Issue 14's games, each started as the battle does, and the shared controls through their callers.</summary>
	public class Issue14Tests
	{
		[Fact]
		public void WorldCupPlaysItsGamesInTurnEachWithItsOwnPoints()
		{
			Harness.StartGame("worldcup");
			var makeCube = UnityEngine.Object.FindObjectOfType<Games.MakeCube.MakeCubeController>();
			Func<int, int> cube = shift => Answer(() => Host.Call("MakeCubeController.OnClickAnswerBtn", ((int)Get(makeCube, "ansNum") + shift) % 3 + ""));

			Assert.Equal(10, cube(0));
			Assert.False(makeCube.gameObject.activeSelf);
			Assert.Equal(20, Answer(() => Issue10Tests.PlaceArrow("JalroRoAddYa.clickUI", true, "JalroRoController.MyClick")));
			Assert.Equal(-5, cube(1));
			Engine.Run(10.5f);
			Host.Call("BossView.Skip");
			Engine.Step();
			Assert.True(makeCube.gameObject.activeSelf);
			Assert.Equal("2", Harness.Model().OnGameFinished().answers.Last().status);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void MissionMazeTakesTheCheeseWhereTheMouseStopsAfterItsInstructions()
		{
			Harness.StartGame("missionmaze");

			Assert.Equal(10, Answer(() => Host.Tap("2,0")));
			Assert.Equal(-5, Answer(() => Host.Tap("2,2")));
			Assert.Empty(Engine.Errors);
		}

		/// <summary>The stamp rolled right, onto the goal: its face's trigger touches the goal's floor.</summary>
		private static int RollOntoTheGoal()
		{
			return Answer(() => Host.Call("CubeStampController.PressDirectionButton", "2"));
		}

		[Fact]
		public void CubeStampTakesTheStampLandedOnTheGoalTurnedAsItsKey()
		{
			Harness.StartGame("cubestamp");
			var stamp = Host.Find("stampNormal").transform;
			Vector3 start = stamp.position;

			Assert.Equal(0, RollOntoTheGoal());
			Assert.True(Vector3.Distance(start, stamp.position) < 0.01f);
			Engine.Run(10.5f);
			Host.Call("BossView.Skip");
			Engine.Step();
			Assert.Equal(10, RollOntoTheGoal());
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void SuperOneStrokeTakesAStrokeThroughEveryCellFromTheBattery()
		{
			Harness.StartGame("superonestroke");
			Action<string[]> stroke = cells => { foreach (string c in cells) Host.Find(c).GetComponent<SuperOneStrokeButton>().OnPointerEnter(null); };

			stroke(new[] { "1-2", "1-3", "2-3", "3-3" });
			stroke(new[] { "1-1", "1-2", "1-3", "2-3" });
			Host.Call("SuperOneStrokeController.OnReleaseAll");
			Assert.Equal(0, Harness.Score());
			Assert.Equal(10, Answer(() => stroke(new[] { "1-1", "1-2", "1-3", "2-3", "3-3" })));
			Assert.Empty(Engine.Errors);
		}

		/// <summary>One finger put down at x, moved to each of the points in turn, and lifted, a frame each.</summary>
		private static void Swipe(params float[] xs)
		{
			foreach (float x in xs)
			{
				Input.TouchList.Clear();
				Input.TouchList.Add(new Touch { position = new Vector2(x, 300) });
				Engine.Step();
			}
			Input.TouchList.Clear();
			Engine.Run(0.5f);
		}

		[Fact]
		public void ASwipeOnTheWorldMapPastTheThresholdTurnsToTheNextWorld()
		{
			WorldMapTests.StartWorldMap("SeasonWorld", "Worlds");
			Swipe(400, 450, 500);
			Assert.Equal("SeasonWorld", Ui.TextOf("ribbonText"));
			Swipe(200, 500);
			Assert.Equal("HomeWorld", Ui.TextOf("ribbonText"));
			Swipe(500, 300, 200);
			Assert.Equal("SeasonWorld", Ui.TextOf("ribbonText"));
		}
	}
}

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

		/// <summary>The stamp rolled by its direction buttons, a second a roll (its face's trigger on the goal's floor scores).</summary>
		private static int Roll(params int[] directions)
		{
			return Answer(() => { foreach (int d in directions) { Host.Call("CubeStampController.PressDirectionButton", d.ToString()); Engine.Run(1); } });
		}

		[Fact]
		public void CubeStampTakesTheStampLandedOnTheGoalTurnedAsItsKey()
		{
			// "twisted" (the goal's key turned back to front): up, right and down land the stamp on it turned
			// wrong, once, and it rolls back; undone, the way round wins in its five moves. Then "right": one roll.
			Harness.StartGame("cubestamp");
			Assert.Equal(0, Roll(1, 2, 3));
			Assert.Equal("3", Harness.Find<UnityEngine.UI.Text>("nokoriCount").text);
			Host.Call("CubeStampController.Undo");
			Engine.Run(1);
			Assert.Equal(10, Roll(2, 2, 3, 0));
			Assert.Equal(10, Roll(2));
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

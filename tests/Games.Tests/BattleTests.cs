/*
 * Plays whole battles through Harness and Host, moving the engine's clock with Run, Step and
 * RunUntil and calling the games' handlers by name. Answer waits until the counter's up button
 * takes taps again and then enters a count. The count test uses it for two answers and then a
 * skip, and waits for the map scene to come back. The practise test starts from the map and checks
 * the loading screen once the countdown starts. The world cup test follows the score change of
 * each answer as its games take turns.
 */
using System;
using System.Linq;
using Core.Boss;
using Games.Count;
using PlayerApp;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Games.Tests
{
	public class BattleTests
	{
		/// <summary>Counts up when the counter takes taps again (the next question is shown), then submits.</summary>
		internal static void Answer(int count)
		{
			// Every RunUntil here is asserted, so a condition that is not met within its seconds
			// of engine time fails the test.
			Assert.True(Engine.RunUntil(() => Harness.Find<CanvasGroup>("upButtonCanvasGroup").interactable, 10f));
			for (int i = 0; i < count; i++) Host.Call("CounterButtons.OnUpPressed");
			Host.Call("CounterButtons.OnSubmitPressed");
		}

		[Fact]
		public void CountIsAnsweredRightWrongAndSkippedUntilTimeIsUpAndTheMapReturns()
		{
			IGameController game = Harness.StartGame("count");
			Assert.IsType<CountController>(game);

			Answer(3);
			// The three taps raise the score to 10, and the two taps after them lower it to 5.
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10f));
			Answer(2);
			Assert.True(Engine.RunUntil(() => Harness.Score() == 5, 10f));

			// The skip button opens ten seconds after the next question is shown.
			Assert.True(Engine.RunUntil(() => Harness.Find<CanvasGroup>("upButtonCanvasGroup").interactable, 10f));
			// Running 10.5 seconds after the question shows goes past the skip's opening.
			Engine.Run(10.5f);
			Host.Call("BossView.Skip");
			Engine.Step();
			// One Step lets the skip take effect before the answers are read; status 2 marks the
			// skipped answer, beside 0 for wrong and 1 for right in GameModelTests.
			Assert.Equal("2", Harness.Model().OnGameFinished().answers.Last().status);

			Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Map", 70f));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void TheLoadingScreenOfTheMapsPractiseButtonHidesForTheCountdown()
		{
			MapTests.StartMap(true, "../GameServerData");
			Host.Call("MapView.StartPractise", "maketrees");
			Assert.True(Ui.Active("GameLoader(Clone)"));

			// the first of the countdown's numbers has been shown
			Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Game" && !Ui.Active("numbers0"), 15f));
			CanvasGroup loading = Harness.Find<CanvasGroup>("GameLoader(Clone)");
			// Either an inactive loader or one faded to alpha 0 counts as hidden.
			Assert.True(!loading.gameObject.activeSelf || loading.alpha == 0);
		}

		[Fact]
		public void WorldCupPlaysItsGamesInTurnEachWithItsOwnPoints()
		{
			Harness.StartGame("worldcup");
			var makeCube = UnityEngine.Object.FindObjectOfType<Games.MakeCube.MakeCubeController>();
			Func<bool, int> cube = right => Harness.ScoreChange(() => Host.Call("MakeCubeController.OnClickAnswerBtn", PictureGameTests.Cube(right)));

			// A right cube scores 10 and hides the cube game before the arrow placement scores 20.
			// The wrong cube then costs 5, and after the skip the cube game is shown again.
			Assert.Equal(10, cube(true));
			Assert.False(makeCube.gameObject.activeSelf);
			Assert.Equal(20, Harness.ScoreChange(() => BalloonGameTests.PlaceArrow("JalroRoAddYa.clickUI", true, "JalroRoController.MyClick")));
			Assert.Equal(-5, cube(false));
			Engine.Run(10.5f);
			Host.Call("BossView.Skip");
			Engine.Step();
			Assert.True(makeCube.gameObject.activeSelf);
			Assert.Equal("2", Harness.Model().OnGameFinished().answers.Last().status);
			Assert.Empty(Engine.Errors);
		}
	}
}

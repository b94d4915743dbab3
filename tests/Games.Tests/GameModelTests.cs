/*
 * Builds a GameModel on a fresh GameObject for each test and calls it directly instead of through
 * a scene. The game comes from a count game whose JSON gives 10, 5 and 5 points, level bands at 20
 * and 40, and three questions ordered by sortingnum. The tests trace score and status per answer,
 * the level and the next question as the score crosses the bands, the hint and skip timers under
 * Engine.Run, and saving and restoring a closed session.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using DataController;
using UnityEngine;
using Xunit;

namespace Games.Tests
{
	/// <summary>The rules that a battle's scoring rests on: GameModel with a game read from the server's contents.</summary>
	public class GameModelTests
	{
		private const string Contents = @"{""q_type"": ""count"", ""points"": [10, 5, 5], ""points_to_level"": [20, 40],
			""questions"": [{""id"": ""a"", ""name"": ""a"", ""sortingnum"": 0, ""is_touch_hint"": true},
				{""id"": ""b"", ""name"": ""b"", ""sortingnum"": 1, ""is_touch_hint"": false},
				{""id"": ""c"", ""name"": ""c"", ""sortingnum"": 2, ""is_touch_hint"": false}]}";

		private static GameModel NewModel()
		{
			// Host.Init runs before the GameObject is made, so each model starts from a fresh
			// host.
			PlayerApp.Host.Init();
			var model = new GameObject("model").AddComponent<GameModel>();
			var game = new DataController.Game("count", JsonNode.Parse(Contents));
			model.SetUp("count", Stage.normal, game);
			// One row of points in the order normal, hint, minus; the first test shows these are
			// 10, 5 and 5.
			model.SetPoints(new[] { new[] { game.NormalPoint(), game.HintPoint(), game.MinusPoint() } });
			return model;
		}

		private static string Name(Dictionary<string, object> question)
		{
			return (string)question["name"];
		}

		[Fact]
		public void RightHintedAndWrongAnswersScoreTheirPointsAndAWrongOneNeverTakesTheScoreToZero()
		{
			GameModel model = NewModel();
			model.NextQuestion();
			// The score starts at 0, so the first wrong answer's minus 5 cannot lower it and gives
			// 0 points. The right answer after it makes 10.
			Assert.Equal(0, model.Answer(false, "x").points);
			Assert.Equal(10, model.Answer(true, "x").newscore);
			model.SetUsedHint(true);
			// With the hint used, a right answer gives the hint's 5 and makes 15. The wrong answer
			// after it takes 5 and leaves 10.
			Assert.Equal(5, model.Answer(true, "x").points);
			Assert.Equal(10, model.Answer(false, "x").newscore);
			// A hinted right answer still records status 1, the same as a plain right one.
			Assert.Equal(new[] { "0", "1", "1", "0" }, model.OnGameFinished().answers.Select(a => a.status));
		}

		[Fact]
		public void TheLevelFollowsTheScoreBandOneStepAtATime()
		{
			GameModel model = NewModel();
			Assert.Equal("a", Name(model.NextQuestion()));
			model.Answer(true, "");
			model.Answer(true, "");
			model.Answer(true, "");
			model.Answer(true, "");
			// Four right answers make 40, which reaches the second band, so the level is 2.
			Assert.Equal(2, model.GetLevel());
			Assert.Equal("b", Name(model.NextQuestion()));
			Assert.Equal("c", Name(model.NextQuestion()));
			// Five wrong answers at 5 each take 40 down to 15, under the first band of 20, so the
			// level is back to 0.
			for (int i = 0; i < 5; i++) model.Answer(false, "");
			Assert.Equal(0, model.GetLevel());
			Assert.Equal("b", Name(model.NextQuestion()));
		}

		[Fact]
		public void TheHintOpensAfterFiveSecondsAndTheSkipAfterTenUnlessTheQuestionIsAnswered()
		{
			GameModel model = NewModel();
			model.NextQuestion();
			bool hint = false, skip = false;
			model.StartCoroutine(model.StartTimer(t => { }, () => { }, (s, g) => { }));
			model.StartCoroutine(model.EnableHint(() => hint = true, p => { }));
			model.StartCoroutine(model.EnableSkip(() => skip = true, p => { }));
			// These runs place the hint's opening between 4.9 and 5.1 seconds and the skip's
			// between 5.1 and 10.1 seconds.
			Engine.Run(4.9f);
			Assert.False(hint);
			Engine.Run(0.2f);
			Assert.True(hint);
			Assert.False(skip);
			Engine.Run(5f);
			Assert.True(skip);

			hint = false;
			model.NextQuestion();
			model.StartCoroutine(model.EnableHint(() => hint = true, p => { }));
			// Marking the model as answering keeps the hint closed past its five seconds.
			model.SetAnswering(true);
			Engine.Run(6f);
			Assert.False(hint);
		}

		[Fact]
		public void ASessionIsSavedThreeTimesAtMostAndRestoresItsScoreTimeLevelAndOpenQuestion()
		{
			GameModel model = NewModel();
			model.NextQuestion();
			for (int i = 0; i < 3; i++) model.Answer(true, "");
			model.NextQuestion();
			// The saved session holds a score of 30, and its open question is b, the second one
			// given out.
			AnswerData? saved = model.OnGameClose();
			Assert.Equal(2, saved.Value.pauseCount);

			GameModel restored = NewModel();
			restored.RestoreScore(saved.Value);
			Assert.Equal(30, restored.GetScore());
			Assert.False(restored.IsNewGame());
			Assert.Equal("b", Name(restored.NextQuestion()));
			Assert.Equal(3, restored.OnGameFinished().answers.Length);

			restored.ReducePauseCount();
			restored.ReducePauseCount();
			// After the two reductions, closing gives null instead of a saved session.
			Assert.Null(restored.OnGameClose());
		}
	}
}

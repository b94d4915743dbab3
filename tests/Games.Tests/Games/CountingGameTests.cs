/*
 * Drives the counting and shape-finding games through Harness: each test starts a game by its
 * qtype, then RightThenWrong is given an action that plays the right or the wrong answer, mostly
 * via Host.Call on a controller method named as a string. Count serves two games, pressing the
 * counter's up button a given number of times before submitting. Progression instead casts the
 * started controller, checks the shown sequence and answers with the button Text whose label
 * matches.
 */
using System;
using System.Linq;
using PlayerApp;
using UnityEngine.UI;
using Xunit;

using static Games.Tests.Harness;

namespace Games.Tests
{
	/// <summary>The games of shapes counted and numbers found, each started as the battle does and played to a right and a wrong answer.</summary>
	public class CountingGameTests
	{
		[Fact]
		public void FindSquareIsRightWhenTheCornersOfASquareAreTapped()
		{
			Harness.StartGame("findsquare");
			RightThenWrong(right => { foreach (string p in new[] { "0", "6", "42", right ? "48" : "24" }) Host.Call("FindsquareController.ToggleAns", p); });
		}

		[Fact]
		public void FindTriangleIsRightWhenTheCornersOfATriangleAreTapped()
		{
			Harness.StartGame("findtriangle");
			RightThenWrong(right => { foreach (string p in new[] { "0", right ? "12" : "5", "3" }) Host.Call("FindtriangleController.ToggleAns", p); });
		}

		[Fact]
		public void IcFindSquareIsRightWhenThePointThatClosesTheSquareIsTapped()
		{
			Harness.StartGame("icfindsquare");
			RightThenWrong(right => Host.Call("ICFindsquareController.OnClickVertexBtn", right ? "0" : "1"));
		}

		/// <summary>Counts up on the counter's buttons, then presses its submit button.</summary>
		private static void Count(int ups)
		{
			// With ups of 0 only submit is pressed; with 2 the up button is called twice first.
			for (int i = 0; i < ups; i++) Host.Call("CounterButtons.OnUpPressed");
			Host.Call("CounterButtons.OnSubmitPressed");
		}

		[Fact]
		public void FrogCountIsRightWhenTheFrogsAreCounted()
		{
			Harness.StartGame("frogcount");
			RightThenWrong(right => Count(right ? 2 : 1));
		}

		[Fact]
		public void MoreMelonIsRightWhenTheMelonsLeftOverAreCounted()
		{
			Harness.StartGame("moremelon");
			RightThenWrong(right => Count(right ? 2 : 1));
		}

		[Fact]
		public void HiddenCountIsRightWhenTheHiddenCubesAreCounted()
		{
			Harness.StartGame("hiddencount");
			RightThenWrong(right =>
			{
				// The right answer adds 1 once and the wrong one twice, both before StartCount.
				for (int i = 0; i < (right ? 1 : 2); i++) Host.Call("HiddenCountController.addCount", "1");
				Host.Call("HiddenCountController.StartCount");
			});
		}

		[Fact]
		public void ProgressionIsRightWhenTheButtonWithTheMissingNumberIsPicked()
		{
			var game = (Games.Progression.ProgressionController)Harness.StartGame("progression");
			// Matches on both object name and label, so First throws if no answer button shows
			// that text.
			Func<string, Text> answer = s => UnityEngine.Object.FindObjectsOfType<Text>().First(t => t.name == "AnswersText" && t.text == s);
			// The shown sequence is checked first, its labels joined by spaces, which is why 6 is
			// right and 7 wrong.
			Assert.Equal("2 → 4 → ?", string.Join(" ", Get<Text[]>(game, "NumbersText").Select(t => t.text)));
			RightThenWrong(right => game.AnswerButton(answer(right ? "6" : "7")));
		}
	}
}

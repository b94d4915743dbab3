using System;
using System.Linq;
using PlayerApp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

using static Games.Tests.Harness;

namespace Games.Tests
{
	/// <summary>The games of the view, cut, fold or picture chosen, each started as the battle does and played to a right and a wrong answer.</summary>
	public class PictureGameTests
	{
		/// <summary>The placeholders of an array field, in order (they share its name).</summary>
		private static GameObject[] Entries(string field)
		{
			return Named(field).Select(t => t.gameObject).ToArray();
		}

		/// <summary>The first of the three answer slots that does (or doesn't) hold the named model (of the question: NAME or qN-NAME).</summary>
		private static string Slot(Func<int, GameObject> slot, string model, bool holds)
		{
			return Enumerable.Range(0, 3).First(i => slot(i).transform.Cast<Transform>().Any(t => t.name.EndsWith(model + "(Clone)")) == holds).ToString();
		}

		/// <summary>The first of the answer buttons (GameAnsBtnManager's) that does (or doesn't) hold the named model.</summary>
		private static string Choice(string model, bool holds)
		{
			return Slot(i => UnityEngine.Object.FindObjectOfType<GameAnsBtnManager>().ansBtns[i].gameObject, model, holds);
		}

		/// <summary>The index of the choice (choiceImages) whose picture is (or is not) the question's correct one, by its sprite's name.</summary>
		private static string Correct(bool correct)
		{
			return Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Image>()).Where(i => i.name == "choiceImages").ToList()
				.FindIndex(i => i.sprite.name.EndsWith("_correct") == correct).ToString();
		}

		[Fact]
		public void BongardIsRightWhenTheOddPanelIsTapped()
		{
			// q1's odd panel (its contents' ans, 2) is the panel 002, named by its sprite
			Harness.StartGame("bongard");
			RightThenWrong(right => Host.Tap(right ? "002" : "001"));
		}

		[Fact]
		public void BackViewIsRightWhenTheViewFromBehindIsPicked()
		{
			// the view from behind is the question's choice -1, the others -2 and -3
			var game = Harness.StartGame("backview");
			Transform shown = Get<GameObject>(game, "MainObj").transform;
			RightThenWrong(right => Host.Call("BackViewController.ToggleAnsButton", Choice("-1", right)));
			// picked while it was still fading in, the object turned from the front to show its back
			Assert.Equal(180, Mathf.RoundToInt(shown.eulerAngles.y));
		}

		[Fact]
		public void ConnectImagesIsRightWhenTheCorrectPictureIsPicked()
		{
			// The player tells the pictures apart by the sprite names that the tree shows.
			Harness.StartGame("connectimages");
			RightThenWrong(right => Host.Call("Games.ConnectImages.ConnectimagesController.OnClickAnswerBtn", Correct(right)));
		}

		[Fact]
		public void CubeAttachIsRightWhenTheCubeThatFitsIsPicked()
		{
			Harness.StartGame("cubeattach");
			RightThenWrong(right => Host.Call("Games.CubeAttach.CubeAttachController.OnClickChoice", Choice("q1-true", right)));
		}

		[Fact]
		public void CubeCubeIsRightWhenThePairThatMakesTheShapeIsPicked()
		{
			// the two pieces that make the shape, or the odd one (q1-false) and another
			Harness.StartGame("cubecube");
			RightThenWrong(right =>
			{
				string odd = Slot(i => Entries("ansBtnImages")[i], "q1-false", true);
				string[] others = new[] { "0", "1", "2" }.Where(i => i != odd).ToArray();
				foreach (string i in right ? others : new[] { odd, others[0] })
					Host.Call("Games.CubeCube.CubeCubeController.OnClickChoice", i);
			});
		}

		[Fact]
		public void CubeCombinationIsRightWhenThePieceThatCompletesTheShapeIsPicked()
		{
			Harness.StartGame("cubecombination");
			RightThenWrong(right => Host.Call("Games.CubeCombination.CubeCombinationController.OnClickChoice", Slot(i => Host.Find((i + 1).ToString()), "q1-true", right)));
		}

		[Fact]
		public void DanmenKaizenIsRightWhenTheCrossSectionOfTheCutIsPicked()
		{
			// The door's and the blade's animation events come at the ends of their clips (Player's table).
			Harness.StartGame("danmenkaizen");
			RightThenWrong(right =>
			{
				Engine.Run(right ? 1.1f : 2.2f);
				Host.Call("Games.DanmenKaizen.DanmenController.OnAnswerSelected", Slot(i => Host.Find("transAnswerChoices" + i), "m0", right));
			});
			Assert.Equal(16, Games.DanmenKaizen.BLINDED_AM_ME.MeshCut._new_vertices.Count);
		}

		[Fact]
		public void ProjectionIsRightWhenTheChoiceWithTheShapesTagIsPicked()
		{
			Harness.StartGame("projection");
			RightThenWrong(right => Host.Call("ProjectionController.OnClick", right ? "1" : "0"));
		}

		[Fact]
		public void SimplePuzzleIsRightWhenTheChoiceThatShowsTheSpunShapeIsPicked()
		{
			Harness.StartGame("simplepuzzle");
			RightThenWrong(right => Host.Call("SpinSpinController.OnClickChoice", Choice("ansObject", right)));
		}

		[Fact]
		public void SixSightIsRightWhenTheViewFromTheCameraIsPicked()
		{
			// the two cubes lie side by side; of the three pictures (five tiles a row, white where a cube shows) the
			// right one is two tiles side by side. The answer is submitted when the camera's shutter animation ends
			// (its clip's event, Player's table)
			Harness.StartGame("sixsight");
			RightThenWrong(right =>
			{
				var tiles = UnityEngine.Object.FindObjectOfType<Games.SixSight.SixSightController>().GetComponentsInChildren<Image>();
				Host.Call("Games.SixSight.SixSightController.OnAnswerClicked", Enumerable.Range(1, 3).Select(k => tiles.Where(i => i.name == "answerTiles" + k).Select((i, n) => i.color == Color.white ? n : -1).Where(n => n >= 0).ToList())
					.ToList().FindIndex(w => (w.Count == 2 && w[1] == w[0] + 1) == right).ToString());
				Engine.Run(1.5f);
			});
		}

		[Fact]
		public void TwoColorsIsRightWhenTheCutFaceOfTheQuestionsSolidIsPicked()
		{
			Harness.StartGame("twocolors");
			RightThenWrong(right => Host.Call("TwocolorsController.ToggleAns", Choice("q1_lower", right)));
		}

		[Fact]
		public void TwoImagesIsRightWhenTheChoiceThatThePanelsMakeIsPicked()
		{
			Harness.StartGame("twoimages");
			RightThenWrong(right => Host.Call("TwoimagesController.OnClickAnswerBtn", Correct(right)));
		}

		/// <summary>The slot of the piece that completes the cube (its cubes are named by their places, the others' are plain clones), or another.</summary>
		internal static string Cube(bool right)
		{
			return Enumerable.Range(0, 3).First(i => Host.Find("choiceParents" + i).GetComponentsInChildren<Transform>().Any(t => t.name.StartsWith("(")) == right).ToString();
		}

		[Fact]
		public void MakeCubeIsRightWhenThePieceThatCompletesTheCubeIsPickedFromItsShuffledSlot()
		{
			UnityEngine.Random.InitState(1); // the same slots each run: the right piece is not in the first
			Harness.StartGame("makecube");
			Assert.NotEqual("0", Cube(true));
			RightThenWrong(right => Host.Call("MakeCubeController.OnClickAnswerBtn", Cube(right)));
		}

		[Fact]
		public void FoldPaperIsRightWhenTheUnfoldedPaperIsPicked()
		{
			Harness.StartGame("foldpaper");
			RightThenWrong(right => Host.Call("FoldPaperController.OnClickAnswerBtn", Choice("q1-ans", right)));
		}

		[Fact]
		public void JunbanLineIsRightWhenTheChoiceJoiningThePiecesInOrderIsPicked()
		{
			// Pieces 1, 2, 3 apart on the board; each choice's picture draws its lines over a copy of them.
			Harness.StartGame("junbanline");
			RightThenWrong(right => Host.Call("JunbanLineController.OnClickChoice", Enumerable.Range(0, 3).First(k =>
			{
				Transform picture = Host.Find("choiceButtons" + k).transform.GetChild(0);
				Vector3[] pieces = new[] { "1", "2", "2", "3" }.Select(n => picture.Find(n).position).ToArray();
				return UnityEngine.Object.FindObjectsOfType<LineRenderer>().Where(l => l.name == "ChoiceLineObject" + (k + 1))
					.SelectMany(l => new[] { l.GetPosition(0), l.GetPosition(1) }).SequenceEqual(pieces) == right;
			}).ToString()));
		}

		[Fact]
		public void PaintRollerIsRightWhenThePaintedBoardIsPickedAmongThree()
		{
			// the answer board that shows the painted (red) square
			Harness.StartGame("paintroller");
			RightThenWrong(right => Host.Call("PaintRollerController.SubmitAns", Slot(i => Entries("answerAreas")[i], "redsquarePrefab", right)));
		}

		[Fact]
		public void SeeAboveIsRightWhenTheMapOfTheMazeFlownThroughIsPicked()
		{
			Harness.StartGame("seeabove");
			RightThenWrong(right => Host.Call("SeeAboveController.ShowAnswer", Slot(i => Host.Find((i + 1).ToString()), "answerMaze", right)));
		}
	}
}

using System.Linq;
using PlayerApp;
using UnityEngine;
using Xunit;

namespace Games.Tests
{
	/// <summary>The games of issue 13, each started as the battle does and played to a right and a wrong answer.</summary>
	public class Issue13Tests
	{
		/// <summary>Plays the right answer, then the wrong one: 10 points, then 5 taken off.</summary>
		private static void RightThenWrong(System.Action right, System.Action wrong)
		{
			right();
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10), string.Join("\n", Engine.Errors));
			Engine.Run(2);
			wrong();
			Assert.True(Engine.RunUntil(() => Harness.Score() == 5, 10), string.Join("\n", Engine.Errors));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void TaoreruTowerSaidToFallThatFallsIsRight()
		{
			Harness.StartGame("taoreru");
			RightThenWrong(() => Host.Call("TaoreruController.OnClickTrueButton"), () => Host.Call("TaoreruController.OnClickFalseButton"));
		}

		[Fact]
		public void UnbalanceBlockWhosePullTopplesTheTowerIsRight()
		{
			Harness.StartGame("unbalance");
			RightThenWrong(() => Host.Call("UnbalanceController.OnClickBlueButton"), () => Host.Call("UnbalanceController.OnClickRedButton"));
		}

		[Fact]
		public void TwoImagesChoiceThatThePanelsMakeIsRight()
		{
			Harness.StartGame("twoimages");
			RightThenWrong(() => Host.Call("TwoimagesController.OnClickAnswerBtn", Choice(true)), () => Host.Call("TwoimagesController.OnClickAnswerBtn", Choice(false)));
		}

		/// <summary>The index of the choice whose image is (or is not) the question's correct one.</summary>
		private static string Choice(bool correct)
		{
			var controller = Object.FindObjectOfType<Games.TwoImages.TwoimagesController>();
			var choices = controller.GetComponentsInChildren<UnityEngine.UI.Image>().Where(i => i.name == "choiceImages").ToList();
			return choices.FindIndex(i => i.sprite.name.EndsWith("_correct") == correct).ToString();
		}

		[Fact]
		public void TwoColorsCutFaceOfTheQuestionsSolidIsRight()
		{
			Harness.StartGame("twocolors");
			RightThenWrong(() => Host.Call("TwocolorsController.ToggleAns", Face("q1")), () => Host.Call("TwocolorsController.ToggleAns", Face("c1")));
		}

		/// <summary>The index of the answer button that shows the cut face of that solid.</summary>
		private static string Face(string solid)
		{
			var buttons = Object.FindObjectOfType<GameAnsBtnManager>().ansBtns.ToList();
			return buttons.FindIndex(b => b.transform.Find(solid + "_lower(Clone)") != null).ToString();
		}

		[Fact]
		public void TransitCarThatDrivesByRoadToTheGoalIsRight()
		{
			// the player's car, a road to the next car, a road down from it to the goal: the goal out of reach first scores nothing
			Harness.StartGame("transit");
			Engine.Step();
			var places = Host.Find("gameGrid").GetComponentsInChildren<Games.Transit.TransitController.Place>();
			foreach (int place in new[] { 2, 1 }) Tap(places[place].gameObject);
			Assert.Equal(0, Harness.Score());
			Tap(places[2].gameObject);
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10));
			Assert.Empty(Engine.Errors);
		}

		private static void Tap(GameObject button)
		{
			button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Engine.Run(0.5f);
		}

		[Fact]
		public void TurnBlocksTurnThatDropsTheAnswerBlockOffTheBoardIsRight()
		{
			// the answer block has walls above, left and below it: a left turn keeps it, a right turn from the start drops it
			Harness.StartGame("turnblocks");
			Engine.Step();
			Host.Call("TurnBlocksController.TurnLeft");
			Engine.Run(2);
			Assert.Equal(0, Harness.Score());
			Host.Call("TurnBlocksController.TurnRight");
			Engine.Run(2);
			Host.Call("TurnBlocksController.TurnRight");
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void TwinMazeMovesThatBringBothPiecesToTheirGoalsAreRight()
		{
			// down puts the first piece on a needle and both go back; right, right reaches both goals
			Harness.StartGame("twinmaze");
			Host.Call("TwinMazeController.OnClickButton", "3");
			Engine.Run(2);
			Assert.Equal(0, Harness.Score());
			foreach (string right in new[] { "2", "2" })
			{
				Host.Call("TwinMazeController.OnClickButton", right);
				Engine.Run(0.5f);
			}
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void WindMazeWayToTheGoalWithTheWindIsRight()
		{
			// goal, start, wind change in a row, the wind from the left: the goal against the wind is
			// not taken; to the wind change, which turns the wind, then back to the start and the goal is
			Harness.StartGame("windmaze");
			Engine.Step();
			var tiles = Host.Find("maze").GetComponentsInChildren<Games.WindMaze.WindMazeTile>();
			Assert.True(tiles[0].transform.position.x < tiles[1].transform.position.x && tiles[1].transform.position.x < tiles[2].transform.position.x);
			foreach (int tile in new[] { 0, 2, 1 })
			{
				tiles[tile].OnClick();
				Engine.Run(1.5f);
			}
			Assert.Equal(0, Harness.Score());
			tiles[0].OnClick();
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void StampFloorThatTheCubePrintsOnIsRight()
		{
			// the cube rolls right twice from its top face: the second roll prints, on the third floor
			Harness.StartGame("stamp");
			RightThenWrong(() => Floor(2), () => Floor(1));
		}

		/// <summary>Taps the floor of that x on the cube's row (the floors go x by x, two rows each).</summary>
		private static void Floor(int x)
		{
			Engine.Step();
			Host.Find("parents0").GetComponentsInChildren<Games.Stamp.FloorClickHandler>(true)[x * 2].OnPointerClick(null);
		}

		[Fact]
		public void SuperKillBalloonNoBalloonLeftAfterTheArrowsIsRight()
		{
			// an arrow on cell 17, under the balloon of cell 12, flies at it or past it
			Harness.StartGame("superkillballoonkaizen");
			Issue10Tests.WrongThenRight(right => Issue10Tests.Shoot("arrowElement", "Rotation", "17", "12", right, () => Host.Call("SuperKillBalloonController.OnClickAnswerBtn")));
		}

		[Fact]
		public void SixSightViewFromTheCameraIsRight()
		{
			// the two cubes lie side by side; of the three pictures (five tiles a row, white where a cube shows) the
			// right one is two tiles side by side. The answer is submitted when the camera's shutter animation ends
			// (its clip's event, Player's table)
			Harness.StartGame("sixsight");
			RightThenWrong(() => Snap(Picture(true)), () => Snap(Picture(false)));
		}

		/// <summary>The choice whose picture is (or is not) two white tiles side by side.</summary>
		private static string Picture(bool sideBySide)
		{
			var tiles = Object.FindObjectOfType<Games.SixSight.SixSightController>().GetComponentsInChildren<UnityEngine.UI.Image>();
			return Enumerable.Range(1, 3).Select(k => tiles.Where(i => i.name == "answerTiles" + k).Select((i, n) => i.color == Color.white ? n : -1).Where(n => n >= 0).ToList())
				.ToList().FindIndex(w => (w.Count == 2 && w[1] == w[0] + 1) == sideBySide).ToString();
		}

		private static void Snap(string choice)
		{
			Host.Call("Games.SixSight.SixSightController.OnAnswerClicked", choice);
			Engine.Run(1.5f);
		}

		[Fact]
		public void WaterMazeGoalReachedIsRight()
		{
			// the player walks by its arrow buttons: up, the block before the goal stops it and nothing is scored;
			// right, to the crystal's block, which raises the water, then up past the block into the goal, which scores
			Harness.StartGame("watermaze");
			Transform player = Host.Find("player").transform;
			Assert.Equal(0, Harness.Answer(() => Walk(0, 0.4f)));
			Assert.True(player.position.z < -1.5f);
			Walk(1, 0.4f);
			Assert.True(Host.Find("Water").activeSelf);
			Assert.Equal(10, Harness.Answer(() => Walk(0, 0.4f)));
			Assert.Empty(Engine.Errors);
		}

		private static void Walk(int direction, float seconds)
		{
			Host.Call("WaterMazePlayer.PointerEnter", direction.ToString());
			Engine.Run(seconds);
			Host.Call("WaterMazePlayer.PointerExit", direction.ToString());
		}

		[Fact]
		public void TsuraraMazeStairUpToTheGoalIsRight()
		{
			// two floors of 2x2: the icicle right of the start falls when the player steps under it and then
			// blocks its tile; the stair below the start leads up to the goal's floor
			Harness.StartGame("tsuraramaze");
			var player = Object.FindObjectOfType<Games.TsuraraMaze.TsuraraMazePlayer>();
			foreach (string dir in new[] { "1", "3" }) Step(dir);
			Vector3 start = player.transform.localPosition;
			Step("1");
			Assert.Equal(start, player.transform.localPosition);
			foreach (string dir in new[] { "2", "0" }) Step(dir);
			Assert.Equal(0, Harness.Score());
			Step("1");
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void TsuraraMazeUndoHangsTheIcicleAgainAndTakesThePlayerDownTheStair()
		{
			Harness.StartGame("tsuraramaze");
			var player = Object.FindObjectOfType<Games.TsuraraMaze.TsuraraMazePlayer>();
			Vector3 start = player.transform.localPosition;
			Step("1");
			Host.Call("TsuraraMazePlayer.Back");
			Assert.Equal(start, player.transform.localPosition);
			Step("1");
			Assert.NotEqual(start, player.transform.localPosition);
			foreach (string dir in new[] { "3", "2" }) Step(dir);
			Assert.False(Host.Find("floor0").activeSelf);
			Host.Call("TsuraraMazePlayer.Back");
			Assert.True(Host.Find("floor0").activeSelf);
			Assert.Empty(Engine.Errors);
		}

		/// <summary>A step of the arrow buttons: 0 up, 1 right, 2 down, 3 left.</summary>
		private static void Step(string dir)
		{
			Host.Call("TsuraraMazePlayer.Move", dir);
			Engine.Run(0.5f);
		}
	}
}

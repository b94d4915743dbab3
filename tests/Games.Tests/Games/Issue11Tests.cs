using System.Linq;
using PlayerApp;
using UnityEngine;
using Xunit;

namespace Games.Tests
{
	/// <summary>
	/// The games of issue 11, each started as the battle does and played to a right and a wrong answer. The
	/// mazes, NumberLink, MonoMaze and the OneStroke games submit only a solved puzzle: their wrong move
	/// submits nothing and scores nothing.
	/// </summary>
	public class Issue11Tests
	{
		/// <summary>Plays the right answer, then the wrong one: 10 points, then 5 taken off.</summary>
		private static void RightThenWrong(System.Action right, System.Action wrong)
		{
			right();
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10));
			Engine.Run(2);
			wrong();
			Assert.True(Engine.RunUntil(() => Harness.Score() == 5, 10));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void MakeTreesSeedsThatJoinAllTreesAreRight()
		{
			Harness.StartGame("maketrees");
			RightThenWrong(() => Host.Call("MakeTreesController.OnClick", "1"), () => Host.Call("MakeTreesController.OnClick", "8"));
		}

		[Fact]
		public void MathMazeGoalReachedWithItsNumberIsRight()
		{
			Harness.StartGame("mathmaze");
			foreach (string dir in new[] { "1", "0" }) Move("MathMazeController", dir);
			Assert.Equal(0, Harness.Score());
			foreach (string dir in new[] { "", "", "0", "1" }) Move("MathMazeController", dir);
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void MoaiMazeStatueAgainstTheWallBlocksTheWayToTheGoal()
		{
			Harness.StartGame("moaimaze");
			Move("MoaiMazeController", "1");
			Assert.Equal(0, Harness.Score());
			foreach (string dir in new[] { "0", "1" }) Move("MoaiMazeController", dir);
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void MoguraRescueHoleThatJoinsTheMoleToTheExitIsRight()
		{
			Harness.StartGame("mogurarescue");
			RightThenWrong(() => Host.Call("MoguraRescueController.OnClick", "4"), () => Host.Call("MoguraRescueController.OnClick", "0"));
		}

		[Fact]
		public void MonsterBombBombNextToTheMonsterIsRight()
		{
			Harness.StartGame("monsterbomb");
			RightThenWrong(() => Bomb(5), () => Bomb(15));
		}

		private static void Bomb(int cell)
		{
			Host.Find("masuManager").transform.GetChild(cell).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Host.Call("MonsterBombController.SubmitAns");
		}

		[Fact]
		public void MoreMelonCountOfTheMelonsLeftOverIsRight()
		{
			Harness.StartGame("moremelon");
			RightThenWrong(() => Count("up", "up"), () => Count("up"));
		}

		/// <summary>Presses the counter's buttons, then its submit button.</summary>
		private static void Count(params string[] presses)
		{
			foreach (string press in presses) Host.Call(press == "up" ? "CounterButtons.OnUpPressed" : "CounterButtons.OnDownPressed");
			Host.Call("CounterButtons.OnSubmitPressed");
		}

		[Fact]
		public void NumberLinkLinesThatGiveEachNumberItsCountAreRight()
		{
			Harness.StartGame("numberlink");
			Assert.Contains("numberCirclePrefab(Clone) pos=(250.0,0.0,-0.2)", Host.Tree()); // where to aim
			Link(0, 1);
			Assert.Equal(0, Harness.Score());
			Link(1, 2);
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10));
			Assert.Empty(Engine.Errors);
		}

		/// <summary>Draws a line from one number circle to another: a finger drags from the one (NAME#N) and enters the other.</summary>
		private static void Link(int from, int to)
		{
			Vector3 at = Host.Find("numberCirclePrefab(Clone)#" + (to + 1)).transform.position;
			Host.Drag("numberCirclePrefab(Clone)#" + (from + 1), at.x, at.y);
		}

		[Fact]
		public void MonoMazeRouteInTheColourPatternIsRight()
		{
			var maze = (Games.MonoMaze.MonoMazeController)Harness.StartGame("monomaze");
			// red, red, then red again breaks the pattern (red, red, blue) and is not taken
			foreach (int[] node in new[] { new[] { 0, 0 }, new[] { 1, 0 }, new[] { 1, 1 } })
				maze.ArrNodes[node[0], node[1]].transform.GetChild(0).GetComponent<Games.MonoMaze.NodeBehavior>().OnTouch();
			Assert.Equal(0, Harness.Score());
			foreach (int x in new[] { 2, 3 }) maze.ArrNodes[x, 0].transform.GetChild(0).GetComponent<Games.MonoMaze.NodeBehavior>().OnTouch();
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void OneStrokeStrokeThroughEveryCellIsRight()
		{
			Harness.StartGame("onestroke");
			Engine.Step();
			// a stroke that skips the middle cell is not drawn
			Stroke("1-1", "1-3");
			Host.Call("OneStrokeController.OnReleaseAll");
			Assert.Equal(0, Harness.Score());
			Stroke("1-1", "1-2", "1-3");
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10));
			Assert.Empty(Engine.Errors);
		}

		private static void Stroke(params string[] cells)
		{
			foreach (string cell in cells) Host.Find(cell).GetComponent<Games.OneStroke.OneStrokeButton>().OnPointerEnter(null);
		}

		[Fact]
		public void OthelloPieceThatTurnsTheLastWhiteIsRight()
		{
			Harness.StartGame("othello");
			RightThenWrong(() => Put("2 , 0"), () => Put("0 , 1"));
		}

		private static void Put(string cell)
		{
			Host.Call(cell + ".OnPointerClick"); // call "2 , 0".OnPointerClick
		}

		[Fact]
		public void PaintRollerPaintedBoardChosenAmongThreeIsRight()
		{
			Harness.StartGame("paintroller");
			RightThenWrong(() => Host.Call("PaintRollerController.SubmitAns", PaintedArea().ToString()),
				() => Host.Call("PaintRollerController.SubmitAns", ((PaintedArea() + 1) % 3).ToString()));
		}

		/// <summary>Which of the three answer boards shows the painted (red) square: the right answer of the test's data.</summary>
		private static int PaintedArea()
		{
			var areas = Object.FindObjectOfType<Games.PaintRoller.PaintRollerController>().GetComponentsInChildren<UnityEngine.UI.GridLayoutGroup>().Where(g => g.name == "answerAreas").ToList();
			return areas.FindIndex(a => a.transform.Find("redsquarePrefab(Clone)") != null);
		}

		[Fact]
		public void NumberBalloonArrowThatSparesTheGoodBalloonIsRight()
		{
			// an arrow on the floor cell 0 flies at the good balloon of cell 1 beside it, or away
			Harness.StartGame("numberballoon");
			Issue10Tests.WrongThenRight(right => Issue10Tests.Shoot("arrowElements", "rotation", "0", "1", !right, () => Host.Call("NumberBalloonController.OnClickAnswerBtn")));
		}

		[Fact]
		public void OneStrokeProgrammingProgramThatLightsEveryBulbIsRight()
		{
			// two bulbs straight above the battery: one step up lights one, two light both
			Harness.StartGame("onestrokeprogramming");
			Engine.Step();
			PlaceFirstPiece();
			Host.Call("OneStrokeProgrammingController.OnPressedGoButton");
			Engine.Run(3);
			Assert.Equal(0, Harness.Score());
			PlaceFirstPiece();
			Host.Call("OneStrokeProgrammingController.OnPressedGoButton");
			Assert.True(Engine.RunUntil(() => Harness.Score() == 10, 10));
			Assert.Empty(Engine.Errors);
		}

		/// <summary>Taps the first piece left in the pieces box, which puts it at the end of the program.</summary>
		private static void PlaceFirstPiece()
		{
			var piece = Host.Find("rootPuzzlePiecesContainer").GetComponentsInChildren<Games.OneStrokeProgramming.MovePuzzlePiece>().First();
			var tap = new UnityEngine.EventSystems.PointerEventData { pointerCurrentRaycast = new UnityEngine.EventSystems.RaycastResult { gameObject = piece.gameObject } };
			piece.OnPointerDown(tap);
			piece.OnPointerUp(tap);
			Engine.Step();
		}

		/// <summary>A step of a maze's arrow buttons (an empty direction is the undo button).</summary>
		private static void Move(string controller, string dir)
		{
			if (dir == "") Host.Call(controller + ".Undo");
			else Host.Call(controller + ".Move", dir);
			Host.Call(controller + ".ReleaseButton");
			Engine.Run(0.5f);
		}
	}
}

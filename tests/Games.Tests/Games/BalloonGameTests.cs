using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PlayerApp;
using UnityEngine;
using Xunit;

using static Games.Tests.Harness;

namespace Games.Tests
{
	/// <summary>Issue 10's games, each started as the battle does and played to a right and a wrong answer.</summary>
	public class Issue10Tests
	{
		/// <summary>
		/// Two questions, "right" and "wrong", drawn in either order: the same move scores on the one and
		/// not on the other.
		/// </summary>
		private static void RightAndWrong(IGameController game, Action move)
		{
			FieldInfo question = typeof(IGameController).GetField("nextQuestion", BindingFlags.NonPublic | BindingFlags.Instance);
			for (int i = 0; i < 2; i++)
			{
				bool right = (string)((Dictionary<string, object>)question.GetValue(game))["name"] == "right";
				int change = Answer(move);
				Assert.True(right ? change > 0 : change <= 0, "question " + (right ? "right" : "wrong") + " changed the score by " + change);
			}
			Assert.Empty(Engine.Errors);
		}

		/// <summary>On the first level, the wrong move scores nothing, then the right one scores its points.</summary>
		internal static void WrongThenRight(Action<bool> move)
		{
			Assert.Equal(0, Answer(() => move(false)));
			Assert.Equal(10, Answer(() => move(true)));
			Assert.Empty(Engine.Errors);
		}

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
		internal static void TapBalloon(bool aimed)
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
		/// (its rotation turns an arrow drawn pointing left), drops it on the cell and presses go.
		/// </summary>
		internal static void Shoot(string palette, string rotation, string cell, string balloon, bool aimed, Action go)
		{
			Vector3 to = Host.Find(balloon).transform.position - Host.Find(cell).transform.position;
			int i = Enumerable.Range(1, 8).First(n => (Vector3.Angle(Quaternion.Euler(0, 0, (float)Get(Host.Find(palette + "#" + n).GetComponent<MonoBehaviour>(), rotation)) * Vector3.left, to) < 1) == aimed);
			Host.Call(palette + "#" + i + ".OnPointerDown");
			Host.Call(cell + ".OnPointerClick");
			go();
		}

		[Fact]
		public void JalroRoIsRightWhenOneBalloonIsLeft()
		{
			Harness.StartGame("jalroro");
			WrongThenRight(right => PlaceArrow("JalroRoAddYa.clickUI", right, "JalroRoController.MyClick"));
		}

		[Fact]
		public void IcLeftBalloonIsRightWhenOneBalloonIsLeft()
		{
			Harness.StartGame("icleftballoon");
			WrongThenRight(right => PlaceArrow("addYa.clickUI", right, "icLeftballoonController.MyClick"));
		}

		[Fact]
		public void KillBalloonIsRightWhenNoBalloonIsLeft()
		{
			// an arrow on cell 17, under the balloon of cell 12, flies at it or past it
			Harness.StartGame("killballoon");
			WrongThenRight(right => Shoot("arrowElement", "Rotation", "17", "12", right, () => Host.Tap("goBtnImg")));
		}

		[Fact]
		public void LeftBalloonIsRightWhenTheBalloonNoArrowHitsIsPicked()
		{
			Harness.StartGame("leftballoon");
			WrongThenRight(right => TapBalloon(!right));
		}

		[Fact]
		public void JunbanLineIsRightWhenTheChoiceJoiningThePiecesInOrderIsPicked()
		{
			// Pieces 1, 2, 3 apart on the board; each choice's picture draws its lines over a copy of them.
			Harness.StartGame("junbanline");
			Assert.True(Answer(() => Host.Call("JunbanLineController.OnClickChoice", Lines(true))) > 0);
			Assert.True(Answer(() => Host.Call("JunbanLineController.OnClickChoice", Lines(false))) < 0);
			Assert.Empty(Engine.Errors);
		}

		/// <summary>The choice whose lines join its picture's pieces 1, 2, 3 in order (or one whose lines don't).</summary>
		private static string Lines(bool inOrder)
		{
			return Enumerable.Range(0, 3).First(k =>
			{
				Transform picture = Host.Find("choiceButtons" + k).transform.GetChild(0);
				Vector3[] pieces = new[] { "1", "2", "2", "3" }.Select(n => picture.Find(n).position).ToArray();
				return UnityEngine.Object.FindObjectsOfType<LineRenderer>().Where(l => l.name == "ChoiceLineObject" + (k + 1))
					.SelectMany(l => new[] { l.GetPosition(0), l.GetPosition(1) }).SequenceEqual(pieces) == inOrder;
			}).ToString();
		}

		[Fact]
		public void MakeCubeIsRightWhenThePieceThatCompletesTheCubeIsPicked()
		{
			IGameController game = Harness.StartGame("makecube");
			Assert.True(Answer(() => Host.Call("MakeCubeController.OnClickAnswerBtn", Get<int>(game, "ansNum").ToString())) > 0);
			Assert.True(Answer(() => Host.Call("MakeCubeController.OnClickAnswerBtn", (Get<int>(game, "ansNum") + 1) % 3 + "")) < 0);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void MakeCubeShufflesTheSlotOfTheRightPiece()
		{
			UnityEngine.Random.InitState(1); // the same slots each run
			Harness.StartGame("makecube");
			var slots = new List<int>();
			for (int round = 0; round < 4; round++)
			{
				// the right piece's cubes are named by their places, the others' are plain clones
				slots.Add(Enumerable.Range(0, 3).First(i => Host.Find("choiceParents" + i).GetComponentsInChildren<Transform>().Any(t => t.name.StartsWith("("))));
				Assert.Equal(10, Answer(() => Host.Call("MakeCubeController.OnClickAnswerBtn", slots.Last().ToString())));
			}
			Assert.Contains(slots, s => s != 0);
		}

		[Fact]
		public void LaserBeamIsRightWhenTheBeamReachesTheGoal()
		{
			// The level: the beamer firing right at a mirror (its face Wall up and right of it: the beam goes up)
			// above the goal. Turned by a tap, the mirror sends the beam down into the goal; untouched, away.
			Harness.StartGame("laserbeam");
			Host.Tap("WallContainer(Clone)");
			Engine.Run(1);
			Assert.True(Answer(() => Host.Call("LaserBeamController.Submit")) > 0);
			Assert.True(Answer(() => Host.Call("LaserBeamController.Submit")) < 0);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void InOrderReachesTheGoalOnlyWithTheKeysInOrder()
		{
			// The level q1: the start, key 1 to its right, key 0 below it and the goal below that.
			Harness.StartGame("inorder");
			Assert.Equal(0, Answer(() => Host.Call("InOrderPlayer.Move", "3")));
			Assert.Equal(0, Answer(() => Host.Call("InOrderPlayer.Move", "2")));
			Assert.True(Answer(() => Host.Call("InOrderPlayer.Move", "2")) > 0);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void KaidanMazeReachesTheGoalPastItsWalls()
		{
			// The question's floor of 2 x 2 tiles, on the 4-tile maze of Player's prefab line: the goal above the start.
			Harness.StartGame("kaidanmaze");
			Assert.True(Host.Find("goal(Clone)").transform.position.y > UnityEngine.Object.FindObjectOfType<Games.KaidanMaze.KaidanMazePlayer>().transform.position.y);
			Assert.Equal(0, Answer(() => Host.Call("KaidanMazePlayer.LongPressMove", "3")));
			Assert.True(Answer(() => Host.Call("KaidanMazePlayer.LongPressMove", "0")) > 0);
			Assert.Empty(Engine.Errors);
		}

		/// <summary>The finger drags the plane to that point of the world (the game follows the pointer that Input reports).</summary>
		private static void Finger(float x, float y)
		{
			Host.Drag("pointer-2", x, y);
			Engine.Run(1);
		}

		[Fact]
		public void JunbanPlaneReachesTheGoalThroughTheCheckpointsInOrder()
		{
			// The question q1 of Player's table: the plane at (0, 4), checkpoint 1 at (-3, 8) and 2, the goal, at (1.2, 4).
			Harness.StartGame("junbanplane");
			Engine.Run(1);
			Assert.Equal(0, Answer(() => Finger(1.2f, 4)));
			Assert.True(Answer(() => { Finger(-3, 8); Finger(2, 8); Finger(1.2f, 4); }) > 0);
			Assert.Empty(Engine.Errors);
		}

		/// <summary>
		/// The ice mazes as the program holds them (the level q1: the player two cells left of the goal, walls
		/// round them): slid to the left, the player stops at the wall and nothing is scored; slid to the right,
		/// it reaches the goal, whose trigger loads the maze again, in place of the old one, as a right answer.
		/// </summary>
		[Theory]
		[InlineData("icefloor")]
		[InlineData("icefloor2nd")]
		public void IceFloorScoresWhenThePlayerSlidesIntoTheGoal(string qtype)
		{
			Harness.StartGame(qtype);
			int parts = Clones();
			Assert.Equal(0, Answer(() => Host.Call("IcePlayer.Move", "3")));
			Assert.True(Answer(() => Host.Call("IcePlayer.Move", "1")) > 0);
			Assert.Equal(parts, Clones());
			Assert.Empty(Engine.Errors);
		}

		/// <summary>
		/// The maze turns under the ladybug: tilted so that the goal's pillar stands up from her corner, she
		/// climbs it into the goal; tilted the other way, no pillar stands up and she stays.
		/// </summary>
		[Fact]
		public void LadybugMazeScoresWhenTheLadybugReachesTheGoal()
		{
			Harness.StartGame("ladybugmaze");
			Assert.True(Answer(() => Host.Call("LadybugMazePlayer.Move", "1")) > 0);
			Assert.Equal(0, Answer(() => Host.Call("LadybugMazePlayer.Move", "0")));
			Assert.Empty(Engine.Errors);
		}
	}
}

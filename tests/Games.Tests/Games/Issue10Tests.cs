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

		[Fact]
		public void JalroRoIsRightWhenOneBalloonIsLeft()
		{
			IGameController game = Harness.StartGame("jalroro");
			RightAndWrong(game, () => Host.Call("JalroRoController.MyClick"));
		}

		[Fact]
		public void IcLeftBalloonIsRightWhenOneBalloonIsLeft()
		{
			IGameController game = Harness.StartGame("icleftballoon");
			RightAndWrong(game, () => Host.Call("icLeftballoonController.MyClick"));
		}

		[Fact]
		public void KillBalloonIsRightWhenNoBalloonIsLeft()
		{
			IGameController game = Harness.StartGame("killballoon");
			RightAndWrong(game, () => Host.Call("KillBalloonController.OnClickAnswerBtn"));
		}

		[Fact]
		public void LeftBalloonIsRightWhenTheBalloonNoArrowHitsIsPicked()
		{
			IGameController game = Harness.StartGame("leftballoon");
			RightAndWrong(game, () => Host.Tap("balloon_1"));
		}

		/// <summary>The right choice that the game holds (the player reads it from the picture).</summary>
		private static int Field(IGameController game, string name)
		{
			return (int)game.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
		}

		[Fact]
		public void JunbanLineIsRightWhenTheChoiceJoiningThePiecesInOrderIsPicked()
		{
			IGameController game = Harness.StartGame("junbanline");
			Assert.True(Answer(() => Host.Call("JunbanLineController.OnClickChoice", Field(game, "ansNum").ToString())) > 0);
			Assert.True(Answer(() => Host.Call("JunbanLineController.OnClickChoice", (Field(game, "ansNum") + 1) % 3 + "")) < 0);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void MakeCubeIsRightWhenThePieceThatCompletesTheCubeIsPicked()
		{
			IGameController game = Harness.StartGame("makecube");
			Assert.True(Answer(() => Host.Call("MakeCubeController.OnClickAnswerBtn", Field(game, "ansNum").ToString())) > 0);
			Assert.True(Answer(() => Host.Call("MakeCubeController.OnClickAnswerBtn", (Field(game, "ansNum") + 1) % 3 + "")) < 0);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void LaserBeamIsRightWhenTheBeamReachesTheGoal()
		{
			IGameController game = Harness.StartGame("laserbeam");
			RightAndWrong(game, () => Host.Call("LaserBeamController.Submit"));
		}

		/// <summary>A level of size x size cells, all blank but the given ones (column, row, cell).</summary>
		internal static TextAsset Level(int size, string blank, params object[] cells)
		{
			string[,] grid = new string[size, size];
			for (int i = 0; i < cells.Length; i += 3) grid[(int)cells[i], (int)cells[i + 1]] = (string)cells[i + 2];
			return new TextAsset(string.Join("\n", Enumerable.Range(0, size).Select(row =>
				string.Join(",", Enumerable.Range(0, size).Select(column => grid[column, row] ?? blank)))));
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

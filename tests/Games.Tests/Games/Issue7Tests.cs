using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PlayerApp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

using static Games.Tests.Harness;

namespace Games.Tests
{
	/// <summary>Issue 7's mini-games, each started as the battle does and played to a right and a wrong answer.</summary>
	public class Issue7Tests
	{
		/// <summary>Plays one move, waits for the score to change and the next question: +1 up, -1 down, 0 none.</summary>
		private static int Play(Action move)
		{
			return Math.Sign(ScoreChange(move));
		}

		[Fact]
		public void Bongard()
		{
			IGameController game = Harness.StartGame("bongard");
			Func<bool, string> panel = right => Get<List<GameObject>>(game, "questionPrefabs").First(p => (p.name == "002") == right).name;
			Assert.Equal(1, Play(() => Host.Tap(panel(true))));
			Assert.Equal(-1, Play(() => Host.Tap(panel(false))));
		}

		[Fact]
		public void BackView()
		{
			IGameController game = Harness.StartGame("backview");
			Func<bool, string> choice = right => ((Get<int>(game, "ans") + (right ? 0 : 1)) % 3).ToString();
			Assert.Equal(1, Play(() => Host.Call("BackViewController.ToggleAnsButton", choice(true))));
			Assert.Equal(-1, Play(() => Host.Call("BackViewController.ToggleAnsButton", choice(false))));
		}

		[Fact]
		public void ArrangeWatermelon()
		{
			IGameController game = Harness.StartGame("arrangewatermelon");
			// q1 holds two melons against one watermelon, q2 two against two.
			Func<bool> equal = () => (string)Get<Dictionary<string, object>>(game, "nextQuestion")["name"] == "q2";
			Engine.Run(2);
			bool first = equal();
			Assert.Equal(1, Play(() => Host.Call("ArrangeWatermelonController.Decide", first.ToString())));
			bool second = equal();
			Assert.Equal(-1, Play(() => Host.Call("ArrangeWatermelonController.Decide", (!second).ToString())));
		}

		[Fact]
		public void BlockOverlap()
		{
			// The shapes of Player's Jsons/block and the question's front and back.
			Harness.StartGame("blockoverlap");
			// The cells where both shapes are filled: the first one only.
			Host.Tap("unit0_0");
			Assert.Equal(1, Play(() => Host.Call("BlockOverlapController.Submit")));
			Assert.Equal(-1, Play(() => Host.Call("BlockOverlapController.Submit")));
		}

		[Fact]
		public void ArrowMaze()
		{
			Harness.StartGame("arrowmaze");
			Engine.Run(4);
			// The car starts on the left square; the arrow leads right to the goal, the way left is blocked.
			Assert.Equal(1, Play(() => Host.Call("ArrowMazePlayer.Move", "1")));
			Assert.Equal(0, Play(() => Host.Call("ArrowMazePlayer.Move", "3")));
		}

		[Fact]
		public void ArrowBarrierMaze()
		{
			Harness.StartGame("arrowbarriermaze");
			// The mushroom starts in the top left corner, the goal is to its right; the way left is the maze's edge.
			Assert.Equal(1, Play(() => Host.Call("ArrowBarrierMazePlayer.LongPressMove", "1")));
			Assert.Equal(0, Play(() => Host.Call("ArrowBarrierMazePlayer.LongPressMove", "3")));
		}

		[Fact]
		public void ColorfulPallete()
		{
			var game = (Games.ColorfulPallete.ColorfulPaletteController)Harness.StartGame("colorfulpallete");
			Engine.Run(1);
			// Drags the ketchup from the palette (its EventTrigger, Player's table) and lets go at a point; the splash's clip then ends.
			Action<Vector3> drop = at => Host.Drag("PaletteKetchup", at.x, at.y);
			Vector3 cell = Get<Games.ColorfulPallete.ColorfulPaletteCellBlock[]>(game, "cellBlocks")[0].transform.position;
			Assert.Equal(1, Play(() => drop(cell)));
			Assert.Equal(0, Play(() => drop(cell + new Vector3(5000, 0, 0))));
		}

		[Fact]
		public void BalloonsBombs()
		{
			Harness.StartGame("balloonsbombs");
			// One balloon and nothing to pop it: it is picked. Then (the next level) two balloons, of which one is picked.
			// A tap on a balloon's collider sends it OnMouseUpAsButton.
			Assert.Equal(1, Play(() => Host.Tap("balloon_1")));
			Assert.Equal(-1, Play(() => Host.Tap("balloon_1")));
		}

		[Fact]
		public void AroundTheWorld()
		{
			IGameController game = Harness.StartGame("aroundtheworld");
			Engine.Run(1);
			// Two islands: the start (left) and the goal (right). Going to the goal ends the trip; the start is no move.
			Func<int, GameObject> panel = j => Get<GameObject[,]>(game, "panels")[0, j];
			Assert.Equal(1, Play(() => UnityEngine.EventSystems.PointerInput.Tap(panel(1))));
			Assert.Equal(0, Play(() => UnityEngine.EventSystems.PointerInput.Tap(panel(0))));
		}

		[Fact]
		public void BlackWhiteTictactoe()
		{
			var game = (Games.BlackWhiteTictactoe.BlackWhiteTictactoe)Harness.StartGame("blackwhitetictactoe");
			// A two-player game (IMultiplayerGame) is not ended by the battle's clock.
			Engine.Run(1);
			Assert.True(int.Parse(Harness.Find<Text>("timerLabel").text) > 60);
			// The tray (the parameters asset of Player's table): three permanent white pieces, played by the two sides in turn.
			Text result = Get<Text>(game, "gameoverText");
			for (int i = 0; i < 3; i++)
			{
				Assert.Equal("", result.text);
				// the Nth tile of that name, as the tree lists them
				Host.Tap("prefabTile(Clone)#" + (i + 1));
				Host.Tap("tiles#" + (i + 1));
			}
			// The top row is white: white wins.
			Assert.Contains("White</color> Wins!", result.text);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void CoinMazeBattle()
		{
			var game = Harness.StartGame("coinmazebattle");
			Engine.Run(1);
			var menus = Get<Games.CoinMazeBattle.CoinMazeBattlePlayerMenu[]>(game, "playerMenus");
			// Player 1 (top left) steps right onto the coin; player 2 (bottom left) runs into the maze's edge.
			Host.Call("CoinMazeBattleController.OnDirectionalPadPressed", "3");
			Engine.Run(2);
			Assert.Equal(1, menus[0].PlayerScore);
			Host.Call("CoinMazeBattleController.OnDirectionalPadPressed", "5");
			Engine.Run(2);
			Assert.Equal(0, menus[1].PlayerScore);
			Assert.Empty(Engine.Errors);
		}

		/// <summary>
		/// The bomb mazes as the program holds them (Player's prefab line, the level q1 beside it): a step down
		/// into the fence (bomb) or the wall (bomb2nd) sends the player back; two steps right reach the goal,
		/// which loads the maze again, in place of the old one.
		/// </summary>
		[Theory]
		[InlineData("bomb", "BombPlayer")]
		[InlineData("bomb2nd", "Bomb2ndPlayer")]
		public void BombMaze(string qtype, string mover)
		{
			Harness.StartGame(qtype);
			Transform player = Host.Find("Player").transform;
			Vector3 start = player.position;
			int parts = Clones();
			Assert.Equal(0, Play(() => { Host.Call(mover + ".Move", "2"); Engine.Run(1); }));
			Assert.Equal(start, player.position);
			Assert.Equal(1, Play(() => { Host.Call(mover + ".Move", "1"); Engine.Run(1); Host.Call(mover + ".Move", "1"); }));
			Assert.Equal(parts, Clones());
		}
	}
}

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
			Harness.StartGame("colorfulpallete");
			Engine.Run(1);
			// Two cells side by side: the one filled with ketchup (its sprite pattern_ketchup) and the empty one, which
			// takes a colour unlike its neighbour's. A colour is dragged from the palette (its EventTrigger, Player's
			// table) and let go on the cell; the splash's clip then ends.
			Vector3 cell = UnityEngine.Object.FindObjectsOfType<Games.ColorfulPallete.ColorfulPaletteCellBlock>()
				.First(c => c.gameObject.activeInHierarchy && c.transform.Find("patternImage").GetComponent<Image>().sprite == null).transform.position;
			Assert.Equal(0, Play(() => Host.Drag("PaletteKetchup", cell.x, cell.y)));
			Assert.Equal(1, Play(() => Host.Drag("PaletteMayonnaise", cell.x, cell.y)));
		}

		[Fact]
		public void BalloonsBombs()
		{
			Harness.StartGame("balloonsbombs");
			// The balloon that no arrow hits is picked; a tap on a balloon's collider sends it OnMouseUpAsButton.
			Issue10Tests.WrongThenRight(right => Issue10Tests.TapBalloon(!right));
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
			Harness.StartGame("blackwhitetictactoe");
			// A two-player game (IMultiplayerGame) is not ended by the battle's clock.
			Engine.Run(1);
			Assert.True(int.Parse(Harness.Find<Text>("timerLabel").text) > 60);
			// The tray (the parameters asset of Player's table): normal pieces, shown in the colour of the side to move,
			// and a permanent one of each colour. The first side takes tiles 1 and 2 (of nine, in rows), the second 4
			// and 5; the first then misses with 9, and the second makes the middle row: the second side's colour wins.
			Text result = Harness.Find<Text>("gameoverText");
			Func<string> toMove = () => Host.Find("prefabTile(Clone)").GetComponentInChildren<Image>().color == Color.white ? "White" : "Black";
			// the Nth object of that name, as the tree lists them
			Action<int, int> place = (piece, tile) => { Host.Tap("prefabTile(Clone)#" + piece); Host.Tap("tiles#" + tile); };
			string first = toMove();
			int n = 0;
			foreach (int tile in new[] { 1, 4, 2, 5, 9 }) place(++n, tile);
			Assert.Equal("", result.text);
			string second = toMove();
			Assert.NotEqual(first, second);
			place(6, 6);
			Assert.Contains(second + "</color> Wins!", result.text);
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

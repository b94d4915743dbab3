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

		/// <summary>A group of melons that a question's prefab holds: children of one tag.</summary>
		private static GameObject Group(string tag, int count)
		{
			GameObject group = new GameObject(tag);
			for (int i = 0; i < count; i++)
			{
				GameObject item = new GameObject(tag + i, typeof(SpriteRenderer));
				item.tag = tag;
				item.transform.SetParent(group.transform, false);
			}
			return group;
		}

		[Fact]
		public void ArrangeWatermelon()
		{
			Harness.StartGame("arrangewatermelon");
			// The first question's groups are blank (as many melons as watermelons: none); the next one's are not.
			foreach (string q in new[] { "q1", "q2" })
			{
				Host.Assets["External/Games/ArrangeWatermelon/melon/" + q + "_melon"] = () => Group("melon", 2);
				Host.Assets["External/Games/ArrangeWatermelon/wmelon/" + q + "_wmelon"] = () => Group("wmelon", 1);
			}
			Engine.Run(2);
			Assert.Equal(1, Play(() => Host.Call("ArrangeWatermelonController.Decide", "true")));
			Assert.Equal(-1, Play(() => Host.Call("ArrangeWatermelonController.Decide", "true")));
		}

		/// <summary>An object with children at the given paths ("a/b"), each path's last child carrying the components.</summary>
		private static GameObject Prefab(string name, params (string path, Type[] parts)[] children)
		{
			GameObject root = new GameObject(name);
			foreach (var child in children)
			{
				Transform parent = root.transform;
				foreach (string part in child.path.Split('/', StringSplitOptions.RemoveEmptyEntries))
				{
					Transform t = parent.Find(part) ?? new GameObject(part).transform;
					t.SetParent(parent, false);
					parent = t;
				}
				foreach (Type c in child.parts) parent.gameObject.AddComponent(c);
			}
			return root;
		}

		[Fact]
		public void BlockOverlap()
		{
			const string prefabs = "External/Games/BlockOverlap/Prefabs/";
			Harness.StartGame("blockoverlap", () =>
			{
				Host.Assets["External/Jsons/block"] = () => new TextAsset("[{\"type\": \"bar\", \"array\": [[1, 1]]}]");
				Host.Assets[prefabs + "blockpanel"] = () => new GameObject("blockpanel");
				Host.Assets[prefabs + "blockunit"] = () => Prefab("blockunit", ("", new[] { typeof(BoxCollider) }), ("sprite", new[] { typeof(SpriteRenderer) }), ("bgwhite", new Type[0]),
					("outline/up", new Type[0]), ("outline/right", new Type[0]), ("outline/down", new Type[0]), ("outline/left", new Type[0]));
			});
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
			// Drags the ketchup from the palette (its EventTrigger, Player's table) and lets go at a point; the splash's animation then ends.
			Action<Vector3> drop = at =>
			{
				Host.Drag("PaletteKetchup", at.x, at.y);
				foreach (var splash in UnityEngine.Object.FindObjectsOfType<Games.ColorfulPallete.ColorfulPaletteSplashPaletteAnimation>())
					splash.OnSplashAnimationEnded();
			};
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
			// The tray (the parameters asset): three permanent white pieces, played by the two sides in turn.
			Get<Games.BlackWhiteTictactoe.BlackWhiteTictactoeParameters>(game, "parameters").initialPieces =
				Enumerable.Repeat(Games.BlackWhiteTictactoe.PieceTypes.WhitePermanent, 3).ToArray();
			Host.Call("BlackWhiteTictactoe.OnPressedRetry");
			Engine.Run(1);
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
		/// The bomb mazes: their prefab as Player's table makes it, completed with what the scene says (the
		/// player object named Player, the goal and fence prefabs' tags and colliders); a 20x20 level, the
		/// player at (1, 1) and the goal at (3, 1). The engine stand-in has no physics, so the test gives the
		/// contacts: the goal's trigger is a right answer, a fence's sends the player back.
		/// </summary>
		[Theory]
		[InlineData("bomb", "Bomb", "Player", "player")]
		[InlineData("bomb2nd", "Bomb2nd", "player", "player/player")]
		public void BombMaze(string qtype, string folder, string mover, string named)
		{
			string path = "External/GamePrefabs/" + qtype;
			Harness.StartGame(qtype, () =>
			{
				Host.Assets[path] = () =>
				{
					Host.Assets.Remove(path);
					GameObject prefab = Resources.Load<GameObject>(path);
					prefab.transform.Find(named).name = "Player";
					foreach (Component c in prefab.GetComponentsInChildren<Games.Bomb.BombPlayer>())
						c.GetType().GetField("controller", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(c, prefab);
					GameObject[] prefabs = Get<GameObject[]>(prefab.GetComponent<IGameController>(), "prefabs");
					foreach (var tag in new[] { (2, "Finish"), (3, "fence") })
					{
						prefabs[tag.Item1].tag = tag.Item2;
						prefabs[tag.Item1].AddComponent<BoxCollider>();
					}
					return prefab;
				};
				string[] level = Enumerable.Repeat(string.Join(",", Enumerable.Repeat("1", 20)), 20).ToArray();
				level[1] = "1,P,1,G" + string.Concat(Enumerable.Repeat(",1", 16));
				Host.Assets["External/Games/" + folder + "/q1"] = () => new TextAsset(string.Join("\n", level));
			});
			GameObject player = Host.Find(mover);
			Action<string> contact = tag => player.SendMessage("OnTriggerEnter", GameObject.FindGameObjectWithTag(tag).GetComponent<Collider>());
			Assert.Equal(1, Play(() => contact("Finish")));
			Assert.Equal(0, Play(() => contact("fence")));
		}
	}
}

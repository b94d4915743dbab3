using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PlayerApp;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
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
			IGameController game = Harness.StartGame("icleftballoon", () => Prefab("icleftballoon", prefab =>
			{
				foreach (Transform arrow in prefab.transform) if (arrow.name.StartsWith("baseYas")) arrow.gameObject.AddComponent<Image>();
			}));
			RightAndWrong(game, () => Host.Call("icLeftballoonController.MyClick"));
		}

		[Fact]
		public void KillBalloonIsRightWhenNoBalloonIsLeft()
		{
			IGameController game = Harness.StartGame("killballoon", () => Prefab("killballoon", prefab =>
			{
				GameObject go = prefab.transform.Find("goBtnImg").gameObject;
				go.AddComponent<Animator>();
				go.AddComponent<EventTrigger>();
			}));
			RightAndWrong(game, () => Host.Call("KillBalloonController.OnClickAnswerBtn"));
		}

		/// <summary>A question's balloons: balloon_1 … balloon_N, each with its picture.</summary>
		private static GameObject Balloons(int count)
		{
			GameObject frame = new GameObject("balloons");
			for (int i = 1; i <= count; i++)
			{
				GameObject balloon = new GameObject("balloon_" + i);
				balloon.transform.SetParent(frame.transform);
				new GameObject("picture", typeof(SpriteRenderer)).transform.SetParent(balloon.transform);
			}
			return frame;
		}

		[Fact]
		public void LeftBalloonIsRightWhenTheBalloonNoArrowHitsIsPicked()
		{
			IGameController game = Harness.StartGame("leftballoon", () =>
			{
				Host.Assets["External/Games/LeftBalloon/Prefabs/right"] = () => Balloons(1);
				Host.Assets["External/Games/LeftBalloon/Prefabs/wrong"] = () => Balloons(2);
			});
			RightAndWrong(game, () => Host.Call("Games.LeftBalloon.Balloon.OnMouseUpAsButton"));
		}

		/// <summary>The right choice that the game holds (the player reads it from the picture).</summary>
		private static int Field(IGameController game, string name)
		{
			return (int)game.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
		}

		/// <summary>The game's prefab as Player's table makes it, completed with what the table can't say (names, sizes, parts).</summary>
		internal static void Prefab(string qtype, Action<GameObject> complete)
		{
			string path = "External/GamePrefabs/" + qtype;
			Host.Assets[path] = () =>
			{
				Host.Assets.Remove(path);
				GameObject prefab = Resources.Load<GameObject>(path);
				complete(prefab);
				return prefab;
			};
		}

		[Fact]
		public void JunbanLineIsRightWhenTheChoiceJoiningThePiecesInOrderIsPicked()
		{
			IGameController game = Harness.StartGame("junbanline", () => Prefab("junbanline", prefab =>
			{
				// the pieces, found by their numbers
				for (int i = 1; i <= 3; i++) new GameObject(i.ToString()).transform.SetParent(prefab.transform.Find("piecesGroup"));
			}));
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
			IGameController game = Harness.StartGame("laserbeam", () => Prefab("laserbeam", prefab =>
			{
				Set(prefab.GetComponent<Games.LaserBeam.LaserBeamController>(), "canvasSize", 600f);
				GameObject goal = prefab.transform.Find("goal").gameObject;
				goal.name = "Goal";
				goal.AddComponent<BoxCollider>();
			}));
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
			Harness.StartGame("inorder", () =>
			{
				Prefab("inorder", prefab => new GameObject("Boole_5").transform.SetParent(prefab.transform.Find("prefabs10")));
				Host.Assets["External/Games/InOrder/q1"] = () => Level(14, " ", 1, 1, "S", 2, 1, "1", 1, 2, "0", 1, 3, "G");
			});
			Assert.Equal(0, Answer(() => Host.Call("InOrderPlayer.Move", "3")));
			Assert.Equal(0, Answer(() => Host.Call("InOrderPlayer.Move", "2")));
			Assert.True(Answer(() => Host.Call("InOrderPlayer.Move", "2")) > 0);
			Assert.Empty(Engine.Errors);
		}

		/// <summary>Gives a part of the prefab N children.</summary>
		private static Transform Children(Transform parent, int count)
		{
			for (int i = 0; i < count; i++) new GameObject(parent.name + i).transform.SetParent(parent);
			return parent;
		}

		[Fact]
		public void KaidanMazeReachesTheGoalPastItsWalls()
		{
			Harness.StartGame("kaidanmaze", () => Prefab("kaidanmaze", prefab =>
			{
				// a floor of 2 x 2 tiles, its mark on the map, the goal's closed and open looks
				Transform tiles = Children(prefab.transform.Find("allMaze0"), 1).GetChild(0);
				for (int i = 0; i < 4; i++) Host.Create(typeof(Games.KaidanMaze.KaidanMazeTileController), "tile", tiles);
				Children(Children(prefab.transform.Find("map"), 1).GetChild(0), 3);
				Children(prefab.transform.Find("goal"), 2);
			}));
			Assert.Equal(0, Answer(() => Host.Call("KaidanMazePlayer.LongPressMove", "3")));
			Assert.True(Answer(() => Host.Call("KaidanMazePlayer.LongPressMove", "0")) > 0);
			Assert.Empty(Engine.Errors);
		}

		/// <summary>A sky with the plane at (0, 4) and checkpoints 1 at (-3, 8) and 2, the goal, at (1.2, 4).</summary>
		private static GameObject Sky()
		{
			GameObject sky = new GameObject("sky");
			GameObject plane = new GameObject("pointer-2");
			plane.transform.SetParent(sky.transform);
			plane.transform.position = new Vector3(0, 4, 0);
			new GameObject("look").transform.SetParent(plane.transform);
			new GameObject("lineColliders").transform.SetParent(sky.transform);
			GameObject checkPoints = new GameObject("checkPoints");
			checkPoints.transform.SetParent(sky.transform);
			foreach (Vector3 at in new[] { new Vector3(-3, 8, 0), new Vector3(1.2f, 4, 0) })
			{
				GameObject point = new GameObject((checkPoints.transform.childCount + 1).ToString(), typeof(BoxCollider), typeof(SpriteRenderer));
				point.transform.SetParent(checkPoints.transform);
				point.transform.position = at;
			}
			return sky;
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
			Harness.StartGame("junbanplane", () => Host.Assets["External/Games/JunbanPlane/Prefabs/q1"] = Sky);
			Engine.Run(1);
			Assert.Equal(0, Answer(() => Finger(1.2f, 4)));
			Assert.True(Answer(() => { Finger(-3, 8); Finger(2, 8); Finger(1.2f, 4); }) > 0);
			Assert.Empty(Engine.Errors);
		}

		/// <summary>
		/// The ice mazes: the player slides on from the start and the goal's trigger (physics, which the engine
		/// stand-in does not simulate, so the test gives the contact) loads the next maze as a right answer.
		/// </summary>
		[Theory]
		[InlineData("icefloor", "IceFloor", 3)]
		[InlineData("icefloor2nd", "IceFloor2nd", 2)]
		public void IceFloorScoresWhenThePlayerSlidesIntoTheGoal(string qtype, string folder, int goal)
		{
			Harness.StartGame(qtype, () =>
			{
				Prefab(qtype, prefab =>
				{
					Transform player = prefab.transform.Find("player");
					player.name = "Player";
					Set(player.GetComponent<Games.IceFloor.IcePlayer>(), "gameController", prefab);
					GameObject flag = prefab.transform.Find("prefabs" + goal).gameObject;
					flag.tag = "Finish";
					flag.AddComponent<BoxCollider>();
				});
				Host.Assets["External/Games/" + folder + "/q1"] = () => Level(20, "1", 1, 1, "P", 3, 1, "G");
			});
			GameObject player = Host.Find("Player");
			Assert.True(Answer(() =>
			{
				Host.Call("IcePlayer.Move", "1");
				Engine.Run(0.2f);
				player.SendMessage("OnTriggerEnter", Host.Find("prefabs" + goal + "(Clone)").GetComponent<Collider>());
			}) > 0);
			Assert.Empty(Engine.Errors);
		}

		/// <summary>The maze turns under the ladybug, and the goal's trigger (given by the test, as above) is a right answer.</summary>
		[Fact]
		public void LadybugMazeScoresWhenTheLadybugReachesTheGoal()
		{
			Harness.StartGame("ladybugmaze", () => Prefab("ladybugmaze", prefab =>
			{
				prefab.transform.Find("goalObject").tag = "Finish";
				prefab.transform.Find("player").gameObject.AddComponent<Rigidbody>();
			}));
			Assert.True(Answer(() =>
			{
				Host.Call("LadybugMazePlayer.Move", "0");
				Engine.Run(1);
				Host.Find("player").SendMessage("OnTriggerEnter", Host.Find("goal").GetComponent<Collider>());
			}) > 0);
			Assert.Empty(Engine.Errors);
		}
	}
}

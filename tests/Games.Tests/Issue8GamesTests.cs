using System;
using System.Linq;
using PlayerApp;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

using static Games.Tests.Harness;

namespace Games.Tests
{
	/// <summary>
	/// Issue 8's mini-games, each started as the battle does and played to a right answer (10 points)
	/// and a wrong one (5 off, or none for the games that wait for a right one).
	/// </summary>
	public class Issue8GamesTests
	{
		/// <summary>Plays a move and runs the frames until the score changes (or 10 s pass).</summary>
		private static int Play(Action move)
		{
			int before = Harness.Score();
			move();
			Engine.RunUntil(() => Harness.Score() != before, 10);
			return Harness.Score();
		}

		/// <summary>Plays a right move, then runs the frames until the next question is loaded.</summary>
		private static int PlayRight(IGameController game, Action move)
		{
			bool loaded = false;
			game.AddOnQuestionLoadedEvent(() => loaded = true);
			int score = Play(move);
			Engine.RunUntil(() => loaded, 10);
			Engine.Step();
			return score;
		}

		/// <summary>A question's art: an object with the named children (a/b for a grandchild), each with a renderer.</summary>
		private static void Art(string path, params string[] children)
		{
			Host.Assets["External/Games/" + path] = () =>
			{
				GameObject g = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
				foreach (string c in children)
				{
					Transform t = g.transform;
					foreach (string part in c.Split('/'))
					{
						Transform n = t.Find(part) ?? new GameObject(part, typeof(MeshRenderer)).transform;
						n.SetParent(t, false);
						t = n;
					}
				}
				return g;
			};
		}

		/// <summary>An object that the game's scene holds by name.</summary>
		private static void SceneObject(string name)
		{
			UnityEngine.Object.DontDestroyOnLoad(new GameObject(name));
		}

		/// <summary>The placeholders of an array field, in order (they share its name).</summary>
		private static GameObject[] Entries(string field)
		{
			return Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Where(t => t.name == field).Select(t => t.gameObject).ToArray();
		}

		/// <summary>The first of the three answer slots that does (or doesn't) hold the named model.</summary>
		private static string Slot(Func<int, GameObject> slot, string model, bool holds)
		{
			return Enumerable.Range(0, 3).First(i => slot(i).transform.Cast<Transform>().Any(t => t.name == model + "(Clone)") == holds).ToString();
		}

		private static void Pointer<T>(GameObject g, ExecuteEvents.EventFunction<T> f) where T : IEventSystemHandler
		{
			ExecuteEvents.Execute(g, PointerInput.Data(g, g.transform.position), f);
		}

		/// <summary>A stroke of the finger: pressed on the first block, moved over the others, let go.</summary>
		private static void Stroke(params GameObject[] blocks)
		{
			Input.Press(KeyCode.Mouse0);
			Engine.Step();
			Pointer(blocks[0], ExecuteEvents.pointerDownHandler);
			foreach (GameObject b in blocks) Pointer(b, ExecuteEvents.pointerEnterHandler);
			Pointer(blocks[blocks.Length - 1], ExecuteEvents.pointerUpHandler);
			Input.Release(KeyCode.Mouse0);
			Engine.Step();
		}

		[Fact]
		public void ConnectImagesScoresTheCorrectPictureAndDeductsADummy()
		{
			IGameController game = Harness.StartGame("connectimages");
			// The player tells the pictures apart by the sprite names that the tree shows.
			Func<bool, string> slot = correct => Host.Tree().Split('\n').Where(l => l.Contains("choiceImages")).Select((l, i) => new { l, i })
				.First(x => x.l.Contains("sprite=q1_correct") == correct).i.ToString();
			Assert.Equal(10, PlayRight(game, () => Host.Call("Games.ConnectImages.ConnectimagesController.OnClickAnswerBtn", slot(true))));
			Assert.Equal(5, Play(() => Host.Call("Games.ConnectImages.ConnectimagesController.OnClickAnswerBtn", slot(false))));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void CubeAttachScoresTheCubeThatFitsAndDeductsAnother()
		{
			IGameController game = Harness.StartGame("cubeattach", () =>
			{
				Art("CubeAttach/Prefabs/Questions/q1-1", "Cube1/Sprite");
				Art("CubeAttach/Prefabs/Questions/q1-2", "Cube1/Sprite");
			});
			Assert.Equal(10, PlayRight(game, () => Host.Call("Games.CubeAttach.CubeAttachController.OnClickChoice", Slot(i => UnityEngine.Object.FindObjectOfType<GameAnsBtnManager>().ansBtns[i].gameObject, "q1-true", true))));
			Assert.Equal(5, Play(() => Host.Call("Games.CubeAttach.CubeAttachController.OnClickChoice", Slot(i => UnityEngine.Object.FindObjectOfType<GameAnsBtnManager>().ansBtns[i].gameObject, "q1-true", false))));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void CubeCubeScoresThePairThatMakesTheShapeAndDeductsAWrongPair()
		{
			IGameController game = Harness.StartGame("cubecube", () => Art("CubeCube/Prefabs/Questions/q1", "left/a", "right/b"));
			string odd = Slot(i => Entries("ansBtnImages")[i], "q1-false", true);
			Assert.Equal(10, PlayRight(game, () =>
			{
				foreach (string i in new[] { "0", "1", "2" }.Where(i => i != odd))
					Host.Call("Games.CubeCube.CubeCubeController.OnClickChoice", i);
			}));
			odd = Slot(i => Entries("ansBtnImages")[i], "q1-false", true);
			Host.Call("Games.CubeCube.CubeCubeController.OnClickChoice", odd);
			Assert.Equal(5, Play(() => Host.Call("Games.CubeCube.CubeCubeController.OnClickChoice", odd == "0" ? "1" : "0")));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void CubeCombinationScoresThePieceThatCompletesTheShapeAndDeductsAnother()
		{
			IGameController game = Harness.StartGame("cubecombination", () =>
			{
				SceneObject("1"); SceneObject("2"); SceneObject("3");
				Art("CubeCombination/Prefabs/Questions/q1-1", "a");
				Art("CubeCombination/Prefabs/Questions/q1-2", "b");
			});
			Assert.Equal(10, PlayRight(game, () => Host.Call("Games.CubeCombination.CubeCombinationController.OnClickChoice", Slot(i => Host.Find((i + 1).ToString()), "q1-true", true))));
			Assert.Equal(5, Play(() => Host.Call("Games.CubeCombination.CubeCombinationController.OnClickChoice", Slot(i => Host.Find((i + 1).ToString()), "q1-true", false))));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void DivideBlockScoresTheGridSplitIntoItsPiecesAndWaitsOnAWrongSplit()
		{
			Harness.StartGame("divideblock", () =>
			{
				SceneObject("hintImage");
				Host.Assets["External/Games/DivideSame/Prefabs/q1"] = () =>
				{
					GameObject q = new GameObject("q1");
					for (int p = 0; p < 2; p++)
					{
						Transform piece = new GameObject("correctblocks_" + (p + 1)).transform;
						piece.SetParent(q.transform, false);
						for (int k = 0; k < 2; k++)
						{
							GameObject b = new GameObject("b" + p + k, typeof(BoxCollider), typeof(MeshRenderer), typeof(Games.DivideBlock.DivideBlock));
							b.GetComponent<Games.DivideBlock.DivideBlock>().pos = new Vector2(k, p);
							b.transform.SetParent(piece, false);
						}
					}
					return q;
				};
			});
			Stroke(Host.Find("b00"), Host.Find("b10"));
			Assert.Equal(0, Play(() => Stroke(Host.Find("b01"), Host.Find("b11"))));
			Host.Call("Games.DivideBlock.DivideSameController.Restart");
			Engine.Step();
			Stroke(Host.Find("b00"), Host.Find("b01"));
			Assert.Equal(10, Play(() => Stroke(Host.Find("b10"), Host.Find("b11"))));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void DivideBlockKaizenScoresEachPieceInItsOwnColourAndWaitsOnOneColourForAll()
		{
			Harness.StartGame("divideblockkaizen",
				() => SceneValue<Games.DivideBlockKaizen.DivideSameController>("divideblockkaizen", "blockColors", new[] { Color.red, Color.blue }));
			GameObject[] blocks = Host.Find("blocksParent").GetComponentsInChildren<Games.DivideBlockKaizen.DivideSameBlock>().Select(b => b.gameObject).ToArray();
			// A stroke: the finger drags from one block to another and enters what lies between (a coloured block keeps its colour).
			Action<int, int> stroke = (from, to) => PointerInput.Drag(blocks[from], blocks[to].transform.position);
			Assert.Equal(0, Play(() => { stroke(0, 1); stroke(1, 3); stroke(3, 2); }));
			PointerInput.Tap(blocks[2]);
			PointerInput.Tap(blocks[3]);
			Assert.Equal(10, Play(() => stroke(2, 3)));
			Assert.Empty(Engine.Errors);
		}

		/// <summary>The scene's DanmenParameters: a unit cube to cut, three answer models m0 to m2.</summary>
		private static Games.DanmenKaizen.DanmenParameters Parameters()
		{
			using (Engine.AssetScope())
			{
				Mesh mesh = new Mesh();
				mesh.vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2) - 0.5f)).ToArray();
				mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
				GameObject cube = new GameObject("cube", typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
				cube.GetComponent<MeshFilter>().mesh = mesh;
				Games.DanmenKaizen.DanmenParameters p = ScriptableObject.CreateInstance<Games.DanmenKaizen.DanmenParameters>();
				p.Prefabs3DObjects = new[] { cube };
				p.ModelAnswers = new[] { new GameObject("m0"), new GameObject("m1"), new GameObject("m2") };
				p.PrefabDot = new GameObject("dot");
				p.PrefabLineRenderer = new GameObject("line", typeof(LineRenderer)).GetComponent<LineRenderer>();
				p.SlicedSurfaceMaterial = new Material();
				return p;
			}
		}

		[Fact]
		public void DanmenKaizenScoresTheCrossSectionOfTheCutAndDeductsAnother()
		{
			IGameController game = Harness.StartGame("danmenkaizen",
				() => SceneValue<Games.DanmenKaizen.DanmenController>("danmenkaizen", "parameters", Parameters()));
			// The door's and the blade's animation events come at the ends of their clips (Player's table).
			Engine.Run(1.1f);
			Assert.Equal(10, PlayRight(game, () =>
			{
				Host.Call("Games.DanmenKaizen.DanmenController.OnAnswerSelected", Slot(i => Host.Find("transAnswerChoices" + i), "m0", true));
			}));
			Engine.Run(2.2f);
			Assert.Equal(5, Play(() =>
			{
				Host.Call("Games.DanmenKaizen.DanmenController.OnAnswerSelected", Slot(i => Host.Find("transAnswerChoices" + i), "m0", false));
			}));
			Assert.Equal(16, Games.DanmenKaizen.BLINDED_AM_ME.MeshCut._new_vertices.Count);
			Assert.Empty(Engine.Errors);
		}

		/// <summary>The scene's value of a serialized field of the game's prefab, set as the prefab loads.</summary>
		private static void SceneValue<T>(string qtype, string field, object value)
		{
			Func<string, Type, UnityEngine.Object> table = Resources.Provider;
			Resources.Provider = (path, type) =>
			{
				UnityEngine.Object prefab = table(path, type);
				if (path == "External/GamePrefabs/" + qtype)
					typeof(T).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(((GameObject)prefab).GetComponent<T>(), value);
				return prefab;
			};
		}

		[Fact]
		public void DoubleLaserBeamScoresTheBeamMirroredIntoItsGoalAndDeductsOneTurnedAway()
		{
			IGameController game = Harness.StartGame("doublelaserbeam", () =>
			{
				SceneValue<Games.DoubleLaserBeam.DoubleLaserBeamController>("doublelaserbeam", "canvasSize", 300f);
				Host.Assets["External/Games/DoubleLaserBeam/Prefabs/Goal"] = () =>
				{
					GameObject goal = new GameObject("Goal", typeof(BoxCollider));
					new GameObject("Goal", typeof(Image)).transform.SetParent(goal.transform, false);
					new GameObject("ShiningGoal", typeof(Image)).transform.SetParent(goal.transform, false);
					return goal;
				};
				Host.Assets["External/Games/DoubleLaserBeam/Prefabs/WallContainer"] = () =>
				{
					// The mirror's face, just before its pivot (where the beam turns).
					Component wall = Host.Create(typeof(Games.DoubleLaserBeam.DoubleLaserBeamAnimateController), "WallContainer");
					Transform pivot = new GameObject("mirror").transform, face = new GameObject("Wall", typeof(BoxCollider)).transform;
					pivot.SetParent(wall.transform, false);
					face.SetParent(pivot, false);
					face.localPosition = new Vector3(-1, 0, 0);
					return wall.gameObject;
				};
			});
			// The mirror starts turned (a "1"): the beam goes right, then down into its goal.
			Assert.Equal(10, PlayRight(game, () => Host.Call("Games.DoubleLaserBeam.DoubleLaserBeamController.Submit")));
			Host.Tap("WallContainer(Clone)");
			Engine.Run(0.6f);
			Assert.Equal(5, Play(() => Host.Call("Games.DoubleLaserBeam.DoubleLaserBeamController.Submit")));
			Assert.Empty(Engine.Errors);
		}

		/// <summary>A trigger collider with that tag on the object.</summary>
		private static void Trigger(GameObject g, string tag)
		{
			g.tag = tag;
			g.AddComponent<BoxCollider>().isTrigger = true;
		}

		[Fact]
		public void CrocodileScoresTheStepOntoTheGoalAndSendsThePlayerBackFromTheCrocodile()
		{
			Harness.StartGame("crocodile", () =>
			{
				Issue10Tests.Prefab("crocodile", prefab =>
				{
					var game = prefab.GetComponent<Games.Crocodile.CrocodileController>();
					GameObject[] prefabs = Get<GameObject[]>(game, "prefabs");
					Trigger(prefabs[2], "crocodile");
					Trigger(prefabs[5], "Finish");
					Transform player = prefab.transform.Find("player");
					player.name = "Player";
					Set(player.GetComponent<Games.Crocodile.CrocodilePlayer>(), "dev", prefab);
				});
				// A crocodile facing west, the player and the goal in a row.
				Host.Assets["External/Games/Crocodile/q1"] = () => Issue10Tests.Level(20, "0", 0, 1, "W", 1, 1, "P", 2, 1, "G");
			});
			Transform player = Host.Find("Player").transform;
			Vector3 start = player.position;
			Assert.Equal(0, Play(() => Host.Call("CrocodilePlayer.Move", "3")));
			Assert.Equal(start, player.position);
			Assert.Equal(10, Play(() => Host.Call("CrocodilePlayer.Move", "1")));
			Assert.Empty(Engine.Errors);
		}

		/// <summary>A serialized field's value.</summary>
		[Fact]
		public void CombineBlocksScoresThePieceDroppedOntoTheBoardAndNotOneHangingOffIt()
		{
			Harness.StartGame("combineblocks", () => Issue10Tests.Prefab("combineblocks", prefab =>
			{
				// The scene's sizes: a board 200 wide, pieces laid out in rows as long as the board's.
				var game = prefab.GetComponent<Games.CombineBlocks.CombineBlocksController>();
				Get<GameObject>(game, "board").GetComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
				GameObject piece = Get<GameObject>(game, "draggableBlocksPrefab");
				piece.GetComponent<GridLayoutGroup>().constraint = GridLayoutGroup.Constraint.FixedColumnCount;
				Set(piece.GetComponent<Games.CombineBlocks.CombineBlocksDrag>(), "rect", piece.transform);
			}));
			Engine.Run(1.2f);
			// The finger on a corner block of the square piece (turned a quarter at the start).
			GameObject block = Host.Find("block(Clone)");
			Vector3 board = Host.Find("board").transform.position, corner = block.transform.position - block.transform.parent.position;
			Pointer(block, ExecuteEvents.pointerEnterHandler);
			Assert.Equal(0, Play(() => Host.Drag("block(Clone)", board.x - corner.x, board.y - corner.y)));
			Assert.Equal(10, Play(() => Host.Drag("block(Clone)", board.x + corner.x, board.y + corner.y)));
			Assert.Empty(Engine.Errors);
		}

		/// <summary>The game's drawing panel where the scene holds it, as DrawPanel under the canvas of that name.</summary>
		private static void DrawPanel(string qtype, string canvas)
		{
			Issue10Tests.Prefab(qtype, prefab =>
			{
				Transform panel = prefab.transform.Find("DrawCanvasPanel"), parent = new GameObject(canvas).transform;
				parent.SetParent(prefab.transform, false);
				panel.SetParent(parent, false);
				panel.name = "DrawPanel";
			});
		}

		/// <summary>A stroke of the finger over the drawing panel, through the named nodes.</summary>
		private static void Draw(params string[] nodes)
		{
			GameObject panel = Host.Find("DrawPanel");
			PointerEventData e = PointerInput.Data(panel, Host.Find(nodes[0]).transform.position);
			ExecuteEvents.Execute(panel, e, ExecuteEvents.beginDragHandler);
			foreach (string n in nodes.Skip(1))
			{
				e.position = Host.Find(n).transform.position;
				ExecuteEvents.Execute(panel, e, ExecuteEvents.dragHandler);
				Engine.Step();
			}
			ExecuteEvents.Execute(panel, e, ExecuteEvents.endDragHandler);
		}

		[Fact]
		public void ConnectInOrderScoresTheLineThroughThePointsInOrderAndNotAPartOfIt()
		{
			Harness.StartGame("connectinorder", () => DrawPanel("connectinorder", "CanvasDraw"));
			Assert.Equal(0, Play(() => Draw("Node0-0", "Node0-1")));
			Assert.Equal(10, Play(() => Draw("Node0-1", "Node0-2")));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void ConnectMarkScoresTheLineJoiningTheMarksAndNotAPartOfIt()
		{
			Harness.StartGame("connectmark", () => DrawPanel("connectmark", "GameCanvas"));
			Assert.Equal(0, Play(() => Draw("Node0-0", "Node0-1")));
			Assert.Equal(10, Play(() => Draw("Node0-1", "Node0-2")));
			Assert.Empty(Engine.Errors);
		}
	}
}

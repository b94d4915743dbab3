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
	/// <summary>Issue 12's games, each started as the battle does and played to a right and a wrong answer.</summary>
	public class Issue12Tests
	{
		/// <summary>
		/// Starts the game on the prefab of Player's table plus what its scene sets beyond the
		/// placeholders (arrays of cells, tags): scene(controller) adds it; arts are the art it loads.
		/// </summary>
		private static T Start<T>(string qtype, Action<T> scene, params (string path, Func<GameObject> art)[] arts) where T : IGameController
		{
			string path = "External/GamePrefabs/" + qtype;
			return (T)Harness.StartGame(qtype, () =>
			{
				foreach (var a in arts) Host.Assets[a.path] = a.art;
				Host.Assets[path] = () =>
				{
					Host.Assets.Remove(path);
					T c = (T)Resources.Provider(path, typeof(T));
					scene(c);
					return c.gameObject;
				};
			});
		}

		/// <summary>n objects NAME1..NAMEn under parent with the components; returns their T.</summary>
		private static T[] Cells<T>(Component parent, string name, int n, params Type[] more) where T : Component
		{
			return Enumerable.Range(1, n).Select(i =>
			{
				GameObject g = new GameObject(name + i, new[] { typeof(T) }.Concat(more).ToArray());
				g.transform.SetParent(parent.transform, false);
				return g.GetComponent<T>();
			}).ToArray();
		}

		/// <summary>The components' own serialized fields filled with placeholders, as Player fills a prefab's.</summary>
		private static T[] Filled<T>(T[] cells) where T : Component
		{
			foreach (T c in cells) Host.Fill(c, new HashSet<Type>());
			return cells;
		}

		/// <summary>A prefab that the game instantiates: an object with the components, their fields filled.</summary>
		private static GameObject Prefab(string name, params Type[] parts)
		{
			GameObject g = new GameObject(name, parts);
			foreach (MonoBehaviour m in g.GetComponents<MonoBehaviour>()) Host.Fill(m, new HashSet<Type>());
			return g;
		}

		/// <summary>Makes the move, runs the frames until the score moves and the next question is loaded; returns the change.</summary>
		private static int Play(IGameController game, Action move)
		{
			object question = Get(game, "nextQuestion");
			int before = Harness.Score();
			move();
			Engine.RunUntil(() => Harness.Score() != before && Get(game, "nextQuestion") != question, 10);
			Engine.Step();
			return Harness.Score() - before;
		}

		[Fact]
		public void ProgressionTakesTheButtonWithTheMissingNumber()
		{
			var game = Start<Games.Progression.ProgressionController>("progression", c =>
			{
				Set(c, "NumbersText", Cells<Text>(c, "number", 5));
			});
			Func<string, Text> answer = s => UnityEngine.Object.FindObjectsOfType<Text>().First(t => t.name == "AnswersText" && t.text == s);
			Assert.Equal("→", Harness.Find<Text>("number2").text);
			Assert.Equal("?", Harness.Find<Text>("number5").text);

			Assert.Equal(10, Play(game, () => game.AnswerButton(answer("6"))));
			Assert.Equal(-5, Play(game, () => game.AnswerButton(answer("7"))));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void ProjectionJudgesTheChoiceByTheShapesTag()
		{
			var game = Start<Games.Projection.ProjectionController>("projection", c => { },
				("External/Games/Projection/Prefabs/q1", () =>
				{
					GameObject shape = new GameObject("q1");
					new GameObject("Cubes", typeof(Rigidbody)) { tag = "RightCube" }.transform.SetParent(shape.transform, false);
					return shape;
				}));

			Assert.Equal(10, Play(game, () => game.OnClick(1)));
			Assert.Equal(-5, Play(game, () => game.OnClick(0)));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PuzzleKaizenJudgesThePieceDroppedInTheGap()
		{
			var game = Start<Games.PuzzleKaizen.PuzzleController>("puzzlekaizen", c => { });
			Action<bool> drop = right =>
			{
				var gap = UnityEngine.Object.FindObjectsOfType<Games.PuzzleKaizen.PuzzleDrop>().Single(d => d.enabled);
				var piece = UnityEngine.Object.FindObjectsOfType<Games.PuzzleKaizen.PuzzleDrag>().First(p => (p.index == 2) == right);
				PointerInput.Drag(piece.gameObject, gap.transform.position, gap.gameObject);
			};

			Assert.Equal(10, Play(game, () => drop(true)));
			Assert.Equal(-5, Play(game, () => drop(false)));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PuzzleJudgesThePieceDroppedInTheGap()
		{
			var game = Start<Games.Puzzle.PuzzleController>("puzzle", c =>
			{
				c.tag = "Controller";
				var frames = Cells<Games.Puzzle.FrameHandler>(c, "Piece", 4, typeof(Image));
				var pieces = Cells<Games.Puzzle.PuzzlePieceMoveHandler>(c, "RestPiece", 4, typeof(Image), typeof(CanvasGroup));
				foreach (var f in frames) f.tag = "Piece";
				foreach (var p in pieces) p.tag = "RestPiece";
				Set(c, "Pieces", frames.Select(f => f.gameObject).ToArray());
				Set(c, "RestPieces", pieces.Select(p => p.gameObject).ToArray());
			});
			Action<bool> drop = right =>
			{
				GameObject gap = Host.Find("Piece2");
				var piece = UnityEngine.Object.FindObjectsOfType<Games.Puzzle.PuzzlePieceMoveHandler>().First(p => (p.nowPieceNum == 2) == right);
				PointerInput.Drag(piece.gameObject, gap.transform.position, gap);
			};

			Assert.Equal(10, Play(game, () => drop(true)));
			Assert.Equal(-5, Play(game, () => drop(false)));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PathGameTakesTheBoardWhenEveryFrameHoldsItsPiece()
		{
			var game = Start<Games.PathGameController.PathGameController>("pathgamecontroller", c =>
			{
				c.tag = "Controller";
				Set(c, "canvases", Cells<Canvas>(c, "canvas", 7));
				Set(c, "Pieces_lv1", Cells<Games.PathGameController.PathGamePieceMoveHandler>(c, "piece", 2, typeof(Image), typeof(CanvasGroup)).Select(p => p.gameObject).ToArray());
				var frames = Cells<Games.PathGameController.PathGameFrameHandler>(c, "frame", 2);
				foreach (var f in frames) new GameObject("Image", typeof(Image)).transform.SetParent(f.transform, false);
				Set(c, "Frames_lv1", frames.Select(f => f.gameObject).ToArray());
				Set(c, "Stars_lv1", Cells<Image>(c, "star", 6));
				Set(c, "PieceImages", new Sprite[11]);
				Set(c, "FixPieceImages", new Sprite[11]);
			});
			Action<bool> fill = right =>
			{
				var frames = UnityEngine.Object.FindObjectsOfType<Games.PathGameController.PathGameFrameHandler>();
				foreach (var piece in UnityEngine.Object.FindObjectsOfType<Games.PathGameController.PathGamePieceMoveHandler>())
				{
					var frame = frames.First(f => (f.nowFrameNum == piece.nowPieceNum) == right);
					PointerInput.Drag(piece.gameObject, frame.transform.position, frame.gameObject);
				}
			};
			Assert.False(Harness.Find<Image>("star2").enabled);

			Assert.Equal(10, Play(game, () => fill(true)));
			Assert.Equal(-5, Play(game, () => fill(false)));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void RotateDoorMazeIsClearedAtTheGoalPastTheBoxAndTheDoor()
		{
			Start<Games.RotateDoorMaze.RotateDoorMazeController>("rotatedoormaze", c =>
			{
				GameObject maze = new GameObject("maze"), doors = new GameObject("doors");
				maze.transform.SetParent(c.transform, false);
				doors.transform.SetParent(c.transform, false);
				var tiles = Cells<Games.RotateDoorMaze.RotateDoorMazeTile>(maze.transform, "tile", 9);
				for (int i = 0; i < 9; i++) tiles[i].transform.localPosition = new Vector3(i % 3 * 100, -(i / 3) * 100, 0);
				var walker = ((GameObject)Get(c, "player")).GetComponent<Games.RotateDoorMaze.RotateDoorMazePlayer>();
				var ds = Cells<Games.RotateDoorMaze.RotateDoorMazeDoor>(doors.transform, "door", 4, typeof(Image));
				for (int d = 0; d < 4; d++)
				{
					int tl = d / 2 * 3 + d % 2;
					ds[d].Tile01 = tiles[tl]; ds[d].Tile02 = tiles[tl + 1]; ds[d].Tile03 = tiles[tl + 3]; ds[d].Tile04 = tiles[tl + 4];
					ds[d].P = walker;
				}
				Set(c, "rMazes", new[] { maze });
				Set(c, "rDoors", new[] { doors });
				Set(c, "doorSprites", new Sprite[3]);
			});
			var player = UnityEngine.Object.FindObjectOfType<Games.RotateDoorMaze.RotateDoorMazePlayer>();
			int before = Harness.Score();
			Action<int> move = i => { player.Move(i); Engine.Run(0.5f); };

			move(0); move(2); move(1);
			Assert.Equal(3, player.PlayerID);
			move(2); move(1);
			Assert.Equal(before, Harness.Score());
			move(1);
			Assert.Equal(90, Mathf.RoundToInt(Host.Find("I").transform.eulerAngles.z));
			Assert.True(Engine.RunUntil(() => Harness.Score() == before + 10, 10));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void SimplePuzzleTakesTheChoiceThatShowsTheSpunShape()
		{
			string spin = "External/Games/SpinSpin/Prefabs/Questions/";
			var game = Start<Games.SimplePuzzle.SpinSpinController>("simplepuzzle", c => { },
				(spin + "q1", () =>
				{
					GameObject shape = new GameObject("q1");
					new GameObject("ansObject").transform.SetParent(shape.transform, false);
					new GameObject("parts").transform.SetParent(shape.transform, false);
					return shape;
				}),
				(spin + "fa", () => new GameObject("fa")), (spin + "fb", () => new GameObject("fb")));
			var choices = ((GameAnsBtnManager)Get(game, "gameAnsBtnManager")).ansBtns;
			Func<bool, int> choice = right => Array.FindIndex(choices, b => (b.transform.GetChild(0).name == "ansObject(Clone)") == right);

			Assert.Equal(10, Play(game, () => game.OnClickChoice(choice(true))));
			Assert.Equal(-5, Play(game, () => game.OnClickChoice(choice(false))));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PathGameKaizenTakesTheBoardWhenEveryFrameHoldsItsPiece()
		{
			var game = Start<Games.PathGameKaizen.PathGameKaizenController>("pathgamekaizen", c =>
			{
				GameObject canvas = new GameObject("canvas"), space = new GameObject("Answer Space");
				space.transform.SetParent(canvas.transform, false);
				var slots = Cells<Games.PathGameKaizen.PathGameKaizenSlot>(space.transform, "slot", 2);
				foreach (var slot in slots)
				{
					var piece = Filled(Cells<Games.PathGameKaizen.PathGameKaizenPiece>(slot, "piece", 1, typeof(Games.PathGameKaizen.PathGameKaizenDragHandler), typeof(Image), typeof(CanvasGroup)))[0];
					Set(piece, "pieceImages", new Sprite[11]);
				}
				var frames = Cells<Games.PathGameKaizen.PathGameKaizenFrame>(canvas.transform, "frame", 2, typeof(Games.PathGameKaizen.PathGameKaizenSlot), typeof(Image));
				var stars = Cells<Games.PathGameKaizen.PathGameKaizenStar>(canvas.transform, "star", 2, typeof(Image));
				for (int i = 0; i < 2; i++)
				{
					frames[i].frameNumber = i;
					Set(frames[i], "fixedImages", new Sprite[12]);
					Set(stars[i], "starNumber", i);
					Set(stars[i], "starSprites", new Sprite[2]);
				}
				c.canvasPrefabs = new[] { canvas };
			});
			Action<bool> fill = right =>
			{
				var frames = UnityEngine.Object.FindObjectsOfType<Games.PathGameKaizen.PathGameKaizenFrame>();
				foreach (var piece in UnityEngine.Object.FindObjectsOfType<Games.PathGameKaizen.PathGameKaizenPiece>())
				{
					var frame = frames.First(f => (new[] { 3, 4 }[f.frameNumber] == piece.GetPieceType()) == right);
					PointerInput.Drag(piece.gameObject, frame.transform.position, frame.gameObject);
				}
			};

			Assert.Equal(10, Play(game, () => fill(true)));
			Assert.Equal(-5, Play(game, () => fill(false)));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PittanIsClearedWhenTheAnswerLinesAndNoOthersAreDrawn()
		{
			var game = Start<Games.Pittan.PittanController>("pittan", c =>
			{
				var line = Prefab("line", typeof(Games.Pittan.PittanNodeConnection), typeof(Image));
				foreach (string field in new[] { "nodes", "previewNodes" })
				{
					var nodes = Filled(Cells<Games.Pittan.PittanNode>(c, field, 2));
					for (int i = 0; i < 2; i++)
					{
						Set(nodes[i], "nodeIndex", new Vector2(i, 0));
						Set(nodes[i], "prefabConnection", line.GetComponent<Games.Pittan.PittanNodeConnection>());
					}
					Set(c, field, nodes);
				}
				c.levelColors = new Color[1];
			});
			var lines = Host.Find("rootConnections").GetComponentsInChildren<Games.Pittan.PittanNodeConnection>();
			var answer = lines.Single(l => l.IsLineAnswer());
			var wrong = lines.First(l => l.GetSourceNode() == answer.GetSourceNode() && l.GetCurrentLineState() == Games.Pittan.ConnectionStates.Empty);
			int before = Harness.Score();
			Action<Games.Pittan.PittanNodeConnection> tap = l => game.OnPointerClick(PointerInput.Data(l.gameObject, l.transform.position));

			tap(wrong);
			tap(answer);
			Engine.Run(1);
			Assert.Equal(before, Harness.Score());
			Assert.Equal(10, Play(game, () => tap(wrong)));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void RittaiIsClearedWhenThePlayerWalksOntoTheGoal()
		{
			var game = Start<Games.Rittai.RittaiWarpController>("rittai", c =>
			{
				var goal = new GameObject("Goal", typeof(BoxCollider)).GetComponent<BoxCollider>();
				goal.isTrigger = true;
				goal.size = new Vector3(1, 4, 1);
				Set(c, "goal", goal.gameObject);
			});
			var player = UnityEngine.Object.FindObjectOfType<Games.Rittai.RittaiPlayer>();
			int before = Harness.Score();

			player.PointerEnter(3);
			Engine.Run(0.5f);
			player.PointerExit(3);
			Assert.Equal(before, Harness.Score());
			Assert.Equal(10, Play(game, () => player.PointerEnter(1)));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void RotateDoorIsClearedAtTheGoalAroundTheStone()
		{
			Start<Games.RotateDoor.RotateDoorController>("rotatedoor", c => { });
			var player = UnityEngine.Object.FindObjectOfType<Games.RotateDoor.RotateDoorPlayer>();
			int before = Harness.Score();
			Action<int> move = i => { player.Move(i); Engine.Run(0.5f); };

			move(0); move(1);
			Assert.Equal(0, player.currentTile);
			move(2); move(1); move(1);
			Assert.Equal(before, Harness.Score());
			move(0);
			Assert.True(Engine.RunUntil(() => Harness.Score() == before + 10, 10));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void SeeAboveTakesTheMapOfTheMazeFlownThrough()
		{
			var game = Start<Games.SeeAbove.SeeAboveController>("seeabove", c =>
			{
				foreach (var map in Cells<Transform>(c, "map", 3)) map.name = map.name.Substring(3);
			});
			Func<bool, int> map = right => Enumerable.Range(1, 3).First(i => (Host.Find(i.ToString()).transform.Find("answerMaze(Clone)") != null) == right) - 1;

			Assert.Equal(10, Play(game, () => game.ShowAnswer(map(true))));
			Assert.Equal(-5, Play(game, () => game.ShowAnswer(map(false))));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PlanesIsClearedWhenThePlaneIsFlownToItsGoal()
		{
			Start<Games.Planes.PlanesController>("planes", c => { },
				("External/Games/Planes/Prefabs/q1", () =>
				{
					GameObject q = new GameObject("q1"), planes = new GameObject("planes"), plane = new GameObject("1");
					GameObject goal = new GameObject("1", typeof(BoxCollider), typeof(SpriteRenderer));
					planes.transform.SetParent(q.transform, false);
					plane.transform.SetParent(planes.transform, false);
					new GameObject("plane").transform.SetParent(plane.transform, false);
					new GameObject("lineColliders").transform.SetParent(q.transform, false);
					goal.transform.SetParent(q.transform, false);
					goal.transform.localPosition = new Vector3(3, 0, 0);
					return q;
				}));
			var flown = UnityEngine.Object.FindObjectOfType<Games.Planes.PlaneObject>();
			int before = Harness.Score();
			Action<float> point = x => { Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, 0, 0)); Engine.Run(0.2f); };
			Action<float, float> drag = (from, to) =>
			{
				point(from);
				Input.Press(KeyCode.Mouse0);
				point(from + (to - from) / 2);
				point(to);
				Input.Release(KeyCode.Mouse0);
				Engine.Step();
			};

			drag(-3, -1);
			Assert.Equal(0, flown.transform.position.x);
			Assert.Equal(before, Harness.Score());
			Host.Drag("plane", 3, 0); // the finger on the plane (the game reads it from Input)
			Assert.True(Engine.RunUntil(() => Harness.Score() == before + 10, 10));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void Pittan3DIsClearedWhenTheAnswerLinesAndNoOthersAreDrawn()
		{
			var game = Start<Games.Pittan3D.Pittan3DController>("pittan3d", c =>
			{
				var line = Prefab("line", typeof(Games.Pittan3D.Pittan3DNodeConnection)).GetComponent<Games.Pittan3D.Pittan3DNodeConnection>();
				var nodes = Filled(Cells<Games.Pittan3D.Pittan3DNode>(c, "node", 3));
				Vector3[] at = { Vector3.zero, new Vector3(0, 0, -1), new Vector3(1, 0, 0) };
				for (int i = 0; i < 3; i++)
				{
					Set(nodes[i], "nodeIndex", at[i]);
					Set(nodes[i], "prefabConnections", Enumerable.Repeat(line, 6).ToList());
				}
				Set(c, "nodes", nodes);
				c.levelColors = new Color[1];
				Set(c, "adjustmentScale", new float[4]);
				Set(c, "adjustmentY", new float[4]);
				Set(c, "prefabBlockList", new[] { new GameObject("block") });
				Set(c, "blocksTilingAndOffset", new Quaternion[1]);
				Set(c, "nodeIndexBlackList", new[] { new Games.Pittan3D.Pittan3DController.NodeIndexBlackList { nodeIndexes = new Vector3[0] } });
			});
			var lines = Host.Find("rootConnections").GetComponentsInChildren<Games.Pittan3D.Pittan3DNodeConnection>();
			var answer = lines.First(l => l.IsConnectionAnswer() && l.GetSourceNode().GetNodeIndex() == Vector3.zero);
			var wrong = lines.First(l => l.GetSourceNode() == answer.GetSourceNode() && l.GetNodeIndex() == new Vector3(1, 0, 0));
			int before = Harness.Score();
			Action<Games.Pittan3D.Pittan3DNodeConnection> tap = l => game.OnPointerClick(PointerInput.Data(l.gameObject, l.transform.position));

			tap(wrong);
			tap(answer);
			Engine.Run(1);
			Assert.Equal(before, Harness.Score());
			Assert.Equal(10, Play(game, () => tap(wrong)));
			// the other question, q2 in the old form (z one step higher), has the same line
			Assert.True(answer.IsConnectionAnswer());
			Assert.Empty(Engine.Errors);
		}
	}
}

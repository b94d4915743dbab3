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
			IGameController game = Harness.StartGame("cubeattach");
			Assert.Equal(10, PlayRight(game, () => Host.Call("Games.CubeAttach.CubeAttachController.OnClickChoice", Slot(i => UnityEngine.Object.FindObjectOfType<GameAnsBtnManager>().ansBtns[i].gameObject, "q1-true", true))));
			Assert.Equal(5, Play(() => Host.Call("Games.CubeAttach.CubeAttachController.OnClickChoice", Slot(i => UnityEngine.Object.FindObjectOfType<GameAnsBtnManager>().ansBtns[i].gameObject, "q1-true", false))));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void CubeCubeScoresThePairThatMakesTheShapeAndDeductsAWrongPair()
		{
			IGameController game = Harness.StartGame("cubecube");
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
			IGameController game = Harness.StartGame("cubecombination");
			Assert.Equal(10, PlayRight(game, () => Host.Call("Games.CubeCombination.CubeCombinationController.OnClickChoice", Slot(i => Host.Find((i + 1).ToString()), "q1-true", true))));
			Assert.Equal(5, Play(() => Host.Call("Games.CubeCombination.CubeCombinationController.OnClickChoice", Slot(i => Host.Find((i + 1).ToString()), "q1-true", false))));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void DivideBlockScoresTheGridSplitIntoItsPiecesAndWaitsOnAWrongSplit()
		{
			// The question q1 of Player's table: a grid of two rows, b00 b01 over b10 b11; the hint's piece is two blocks side by side.
			Harness.StartGame("divideblock");
			// A stroke: the finger drags from one block onto the next.
			Action<string, string> stroke = (from, to) => Host.Drag(from, Host.Find(to).transform.position.x, Host.Find(to).transform.position.y);
			stroke("b00", "b10");
			Assert.Equal(0, Play(() => stroke("b01", "b11")));
			Host.Call("Games.DivideBlock.DivideSameController.Restart");
			Engine.Step();
			stroke("b00", "b01");
			Assert.Equal(10, Play(() => stroke("b10", "b11")));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void DivideBlockKaizenScoresEachPieceInItsOwnColourAndWaitsOnOneColourForAll()
		{
			Harness.StartGame("divideblockkaizen");
			GameObject[] blocks = Host.Find("blocksParent").GetComponentsInChildren<Games.DivideBlockKaizen.DivideSameBlock>().Select(b => b.gameObject).ToArray();
			// A stroke: the finger drags from one block to another and enters what lies between (a coloured block keeps its colour).
			Action<int, int> stroke = (from, to) => PointerInput.Drag(blocks[from], blocks[to].transform.position);
			Assert.Equal(0, Play(() => { stroke(0, 1); stroke(1, 3); stroke(3, 2); }));
			PointerInput.Tap(blocks[2]);
			PointerInput.Tap(blocks[3]);
			Assert.Equal(10, Play(() => stroke(2, 3)));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void DanmenKaizenScoresTheCrossSectionOfTheCutAndDeductsAnother()
		{
			IGameController game = Harness.StartGame("danmenkaizen");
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

		[Fact]
		public void DoubleLaserBeamScoresTheBeamMirroredIntoItsGoalAndDeductsOneTurnedAway()
		{
			// The question's board: a beamer firing right at a mirror (its face Wall up and right of it: the beam
			// goes up) above the goal (Player's prefab lines).
			IGameController game = Harness.StartGame("doublelaserbeam");
			// Turned by a tap, the mirror sends the beam down into its goal; untouched, the next one sends it away.
			Host.Tap("WallContainer(Clone)");
			Engine.Run(0.6f);
			Assert.Equal(10, PlayRight(game, () => Host.Call("Games.DoubleLaserBeam.DoubleLaserBeamController.Submit")));
			Assert.Equal(5, Play(() => Host.Call("Games.DoubleLaserBeam.DoubleLaserBeamController.Submit")));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void CrocodileScoresTheStepOntoTheGoalAndSendsThePlayerBackFromTheCrocodile()
		{
			// The level q1: a crocodile facing west, the player and the goal in a row; the goal loads it again, in place of the old one.
			IGameController game = Harness.StartGame("crocodile");
			Transform player = Host.Find("Player").transform;
			Vector3 start = player.position;
			int parts = Harness.Clones();
			Assert.Equal(0, Play(() => { Host.Call("CrocodilePlayer.Move", "3"); Engine.Run(1); }));
			Assert.Equal(start, player.position);
			Assert.Equal(10, PlayRight(game, () => Host.Call("CrocodilePlayer.Move", "1")));
			Assert.Equal(parts, Harness.Clones());
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void CombineBlocksScoresThePieceDroppedOntoTheBoardAndNotOneHangingOffIt()
		{
			Harness.StartGame("combineblocks");
			Engine.Run(1.2f);
			// The finger on a corner block of the square piece (turned a quarter at the start).
			GameObject block = Host.Find("block(Clone)");
			Vector3 board = Host.Find("board").transform.position, corner = block.transform.position - block.transform.parent.position;
			Pointer(block, ExecuteEvents.pointerEnterHandler);
			Assert.Equal(0, Play(() => Host.Drag("block(Clone)", board.x - corner.x, board.y - corner.y)));
			Assert.Equal(10, Play(() => Host.Drag("block(Clone)", board.x + corner.x, board.y + corner.y)));
			Assert.Empty(Engine.Errors);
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
			Harness.StartGame("connectinorder");
			Assert.Equal(0, Play(() => Draw("Node0-0", "Node0-1")));
			Assert.Equal(10, Play(() => Draw("Node0-1", "Node0-2")));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void ConnectMarkScoresTheLineJoiningTheMarksAndNotAPartOfIt()
		{
			Harness.StartGame("connectmark");
			Assert.Equal(0, Play(() => Draw("Node0-0", "Node0-1")));
			Assert.Equal(10, Play(() => Draw("Node0-1", "Node0-2")));
			Assert.Empty(Engine.Errors);
		}
	}
}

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
	/// <summary>The games of lines and beams drawn, each started as the battle does and played to a right and a wrong answer.</summary>
	public class LineGameTests
	{
		[Fact]
		public void ExtendLineIsRightWhenTheChoiceWhoseLineRunsTheWayOfTheQuestionsIsPicked()
		{
			// the question's line, extended to its goals, runs corner to corner; each choice draws one line
			Harness.StartGame("extendline");
			Func<Transform, Vector3> way = t => { LineRenderer l = t.GetComponentInChildren<LineRenderer>(); return l.GetPosition(1) - l.GetPosition(0); };
			RightThenWrong(right => Host.Call("ExtendLineController.OnClickAnswerBtn", Enumerable.Range(0, 3)
				.First(i => (Vector3.Angle(way(UnityEngine.Object.FindObjectOfType<GameAnsBtnManager>().ansBtns[i].transform), way(Host.Find("gamebox").transform)) < 1) == right).ToString()));
		}

		[Fact]
		public void NumberLinkIsRightWhenTheLinesGiveEachNumberItsCount()
		{
			// Draws a line from one number circle to another: a finger drags from the one (NAME#N) and enters the other.
			Action<int, int> link = (from, to) =>
			{
				Vector3 at = Host.Find("numberCirclePrefab(Clone)#" + to).transform.position;
				Host.Drag("numberCirclePrefab(Clone)#" + from, at.x, at.y);
			};
			Harness.StartGame("numberlink");
			Assert.Contains("numberCirclePrefab(Clone) pos=(250.0,0.0,-0.2)", Host.Tree()); // where to aim
			Assert.Equal(0, ScoreChange(() => link(1, 2)));
			Assert.Equal(10, ScoreChange(() => link(2, 3)));
		}

		[Fact]
		public void OneStrokeIsRightWhenTheStrokeRunsThroughEveryCell()
		{
			Harness.StartGame("onestroke");
			Engine.Step();
			// a stroke that goes round the middle cell, over the hidden row, is not drawn
			Assert.Equal(0, ScoreChange(() => { Stroke("1-1", "2-1", "2-3", "1-3"); Host.Call("OneStrokeController.OnReleaseAll"); }));
			Assert.Equal(10, ScoreChange(() => Stroke("1-1", "1-2", "1-3")));
		}

		[Fact]
		public void SuperOneStrokeIsRightWhenTheStrokeRunsThroughEveryCellFromTheBattery()
		{
			Harness.StartGame("superonestroke");
			Stroke("1-2", "1-3", "2-3", "3-3");
			Stroke("1-1", "1-2", "1-3", "2-3");
			Host.Call("SuperOneStrokeController.OnReleaseAll");
			Assert.Equal(0, Harness.Score());
			Assert.Equal(10, ScoreChange(() => Stroke("1-1", "1-2", "1-3", "2-3", "3-3")));
		}

		/// <summary>The finger held down from the first cell through the places of the others (Player's drag with a path).</summary>
		private static void Stroke(params string[] cells)
		{
			Host.Drag(cells[0], cells.Skip(1).SelectMany(c => new[] { Host.Find(c).transform.position.x, Host.Find(c).transform.position.y }).ToArray());
		}

		/// <summary>The line through the points (in order) or joining the marks is right, and not a part of it.</summary>
		[Theory]
		[InlineData("connectinorder")]
		[InlineData("connectmark")]
		public void ConnectInOrderIsRightWhenTheLineJoinsAllThePoints(string qtype)
		{
			Harness.StartGame(qtype);
			Assert.Equal(0, ScoreChange(() => Draw("Node0-0", "Node0-1")));
			Assert.Equal(10, ScoreChange(() => Draw("Node0-1", "Node0-2")));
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
		public void PittanIsRightWhenTheAnswerLinesAndNoOthersAreDrawn()
		{
			Harness.StartGame("pittan");
			// The preview shows the line to draw (its image drawn); the board's line of that name, "(0.0, 0.0) → (1.0, 0.0) …", is it.
			string drawn = Host.Find("rootPreviewConnections").GetComponentsInChildren<Games.Pittan.PittanNodeConnection>().Single(l => l.transform.Find("image").GetComponent<Image>().color.a > 0).name;
			var lines = Host.Find("rootConnections").GetComponentsInChildren<Games.Pittan.PittanNodeConnection>();
			var answer = lines.First(l => l.name == drawn);
			var wrong = lines.First(l => l != answer);
			int before = Harness.Score();
			Action<Games.Pittan.PittanNodeConnection> tap = l => Host.Tap(l.name);

			tap(wrong);
			tap(answer);
			Engine.Run(1);
			Assert.Equal(before, Harness.Score());
			Assert.Equal(10, ScoreChange(() => tap(wrong)));
		}

		[Fact]
		public void Pittan3DIsRightWhenTheAnswerLinesAndNoOthersAreDrawn()
		{
			Harness.StartGame("pittan3d");
			// q1's block is drawn by the line between nodes (0,0,0) and (0,0,-1) (its contents' line; the board's nodes are
			// named by their index); a line lies midway between its nodes.
			Vector3 place = (Host.Find("(0,0,0)").transform.position + Host.Find("(0,0,-1)").transform.position) / 2;
			var lines = Named("prefabConnections(Clone)");
			string answer = Nth("prefabConnections(Clone)", t => t.parent.name == "rootConnections" && t.position == place);
			string wrong = Nth("prefabConnections(Clone)", t => t.parent.name == "rootConnections" && t.position != place);
			var answerLine = Host.Find(answer).GetComponent<Games.Pittan3D.Pittan3DNodeConnection>();
			int before = Harness.Score();

			// every other line of the board (each drawn twice, once from each of its nodes) is drawn and taken off again
			for (int i = 0; i < lines.Count; i++)
				if (lines[i].parent.name == "rootConnections" && lines[i].position != place) Host.Tap("prefabConnections(Clone)#" + (i + 1));
			Assert.Empty(Engine.Errors);
			Host.Tap(wrong);
			Host.Tap(answer);
			Engine.Run(1);
			Assert.Equal(before, Harness.Score());
			Assert.Equal(10, ScoreChange(() => Host.Tap(wrong)));
			// the other question, q2 in the old form (z one step higher), has the same line
			Assert.True(answerLine.IsConnectionAnswer());
		}

		[Fact]
		public void GetRichIsRightWhenTheLineTakesTheCoins()
		{
			Harness.StartGame("getrich");
			// A line drawn by a finger from a cell of the left column (cells 0, 3, 6; the grid's EventTrigger, Player's table) to the right.
			Action<string, float> line = (cell, y) =>
			{
				Host.Drag(cell, 245, y);
				Host.Call("GetRichController.OnClickSubmitButton");
			};
			Assert.Equal(6, ScoreChange(() => line("0", 245)));
			Assert.Equal(-6, ScoreChange(() => line("3", 0)));
		}

		[Fact]
		public void DivideBlockIsRightWhenTheGridIsSplitIntoItsPieces()
		{
			// The question q1 of Player's table: a grid of two rows, b00 b01 over b10 b11; the hint's piece is two blocks side by side.
			Harness.StartGame("divideblock");
			// A stroke: the finger drags from one block onto the next.
			Action<string, string> stroke = (from, to) => Host.Drag(from, Host.Find(to).transform.position.x, Host.Find(to).transform.position.y);
			stroke("b00", "b10");
			Assert.Equal(0, ScoreChange(() => stroke("b01", "b11")));
			Host.Call("Games.DivideBlock.DivideSameController.Restart");
			Engine.Step();
			stroke("b00", "b01");
			Assert.Equal(10, ScoreChange(() => stroke("b10", "b11")));
		}

		[Fact]
		public void DivideBlockKaizenIsRightWhenEachPieceHasItsOwnColour()
		{
			Harness.StartGame("divideblockkaizen");
			GameObject[] blocks = Host.Find("blocksParent").GetComponentsInChildren<Games.DivideBlockKaizen.DivideSameBlock>().Select(b => b.gameObject).ToArray();
			// A stroke: the finger drags from one block to another and enters what lies between (a coloured block keeps its colour).
			Action<int, int> stroke = (from, to) => PointerInput.Drag(blocks[from], blocks[to].transform.position);
			// one colour for all is no answer
			Assert.Equal(0, ScoreChange(() => { stroke(0, 1); stroke(1, 3); stroke(3, 2); }));
			PointerInput.Tap(blocks[2]);
			PointerInput.Tap(blocks[3]);
			Assert.Equal(10, ScoreChange(() => stroke(2, 3)));
		}

		[Fact]
		public void DivideBlockKaizenIsRightWhenATapColoursTheLastBlock()
		{
			// Taps and strokes take the two colours in turn: red for block 2, blue for 0 and 1, red again for block 3.
			Harness.StartGame("divideblockkaizen");
			GameObject[] blocks = Host.Find("blocksParent").GetComponentsInChildren<Games.DivideBlockKaizen.DivideSameBlock>().Select(b => b.gameObject).ToArray();
			PointerInput.Tap(blocks[2]);
			PointerInput.Drag(blocks[0], blocks[1].transform.position);
			Assert.Equal(10, ScoreChange(() => PointerInput.Tap(blocks[3])));
		}

		/// <summary>
		/// The level: the beamer firing right at a mirror (its face Wall up and right of it: the beam goes up) above
		/// the goal (Player's prefab lines). Turned by a tap, the mirror sends the beam down into the goal; untouched,
		/// the next one sends it away.
		/// </summary>
		[Theory]
		[InlineData("laserbeam", "LaserBeamController")]
		[InlineData("doublelaserbeam", "DoubleLaserBeamController")]
		public void LaserBeamIsRightWhenTheBeamReachesTheGoal(string qtype, string controller)
		{
			Harness.StartGame(qtype);
			Host.Tap("WallContainer(Clone)");
			Engine.Run(1);
			RightThenWrong(right => Host.Call(controller + ".Submit"));
		}
	}
}

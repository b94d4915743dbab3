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
	/// <summary>The games of pieces placed on a board, each started as the battle does and played to a right and a wrong answer.</summary>
	public class PieceGameTests
	{
		[Fact]
		public void ArrangeWatermelonIsRightWhenTheGroupsAreSaidEqualOrNotAsTheyAre()
		{
			// q1 holds two melons against one watermelon, q2 two against two.
			Harness.StartGame("arrangewatermelon");
			Func<string, int> count = name => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == name);
			Engine.Run(2);
			RightThenWrong(right => Host.Call("ArrangeWatermelonController.Decide", (count("melon") == count("wmelon") == right).ToString()));
		}

		[Fact]
		public void BlockOverlapIsRightWhenTheCellsWhereBothShapesAreFilledAreMarked()
		{
			// The shapes of Player's Jsons/block and the question's front and back.
			Harness.StartGame("blockoverlap");
			// The cells where both shapes are filled: the first one only (the next board is submitted unmarked).
			Host.Tap("unit0_0");
			RightThenWrong(right => Host.Call("BlockOverlapController.Submit"));
		}

		[Fact]
		public void ColorfulPalleteIsRightWhenTheCellTakesAColourUnlikeItsNeighbours()
		{
			Harness.StartGame("colorfulpallete");
			Engine.Run(1);
			// Two cells side by side: the one filled with ketchup (its sprite pattern_ketchup) and the empty one, which
			// takes a colour unlike its neighbour's. A colour is dragged from the palette (its EventTrigger, Player's
			// table) and let go on the cell; the splash's clip then ends.
			Vector3 cell = UnityEngine.Object.FindObjectsOfType<Games.ColorfulPallete.ColorfulPaletteCellBlock>()
				.First(c => c.gameObject.activeInHierarchy && c.transform.Find("patternImage").GetComponent<Image>().sprite == null).transform.position;
			Assert.Equal(0, ScoreChange(() => Host.Drag("PaletteKetchup", cell.x, cell.y)));
			Assert.Equal(10, ScoreChange(() => Host.Drag("PaletteMayonnaise", cell.x, cell.y)));
		}

		[Fact]
		public void BlackWhiteTictactoeIsWonByTheSideThatMakesARowAndNotEndedByTheClock()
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
		public void BlackWhiteTictactoeKeepsTheBoardPieceTappedBeforeAPreview()
		{
			Harness.StartGame("blackwhitetictactoe");
			Engine.Run(1);
			// The first side puts the tray's white permanent piece (its 7th) on tile 1; the second picks a piece,
			// taps that tile and then a preview: nothing is placed and tile 1 keeps its piece.
			Host.Tap("prefabTile(Clone)#7");
			Host.Tap("tiles#1");
			foreach (string name in new[] { "prefabTile(Clone)#1", "tiles#1", "tiles#2" }) Host.Tap(name);
			Assert.True(Host.Find("tiles#1").activeSelf);
			Assert.Equal(Games.BlackWhiteTictactoe.PieceTypes.WhitePermanent, Host.Find("tiles#1").GetComponent<Games.BlackWhiteTictactoe.Tile>().GetPieceType());
			Assert.True(Host.Find("tiles#2").GetComponent<Games.BlackWhiteTictactoe.Tile>().IsGhost());
		}

		[Fact]
		public void FourIsInvalidIsRightWhenThePieceLeavesNoRowOfFour()
		{
			Harness.StartGame("fourisinvalid");
			RightThenWrong(right => PointerInput.Drag(Host.Find(right ? "playerMaruPrefab(Clone)" : "playerBatuPrefab(Clone)"), Vector2.zero, Host.Find("boardHolePrefab(Clone)")));
		}

		[Fact]
		public void GhostMansionIsRightWhenTheLightShowsTheGhostsWithoutWakingOne()
		{
			Harness.StartGame("ghostmansion");
			RightThenWrong(right =>
			{
				Host.Call("GhostMansionAddLight.OnPointerDown");
				Array.Find(UnityEngine.Object.FindObjectsOfType<Games.GhostMansion.GhostMansionElement>(), e => e.X == 0 && e.Y == (right ? 0 : 2)).OnPointerEnter();
				Host.Call("GhostMansionAddLight.OnPointerUp");
			});
		}

		[Fact]
		public void FitTheBlocksKaizenIsRightWhenTheShapeFillsTheFreeCells()
		{
			Harness.StartGame("fittheblockskaizen");
			// the shape comes turned (its rot= in tree): turned back upright, its upper block is picked and dropped on a free cell
			while (Host.Find("dragBlocksParent").transform.rotation != Quaternion.identity)
			{
				Host.Call("FitTheBlocksController.Rotate", "true");
				Engine.Run(1);
			}
			Vector3[] cells = Host.Find("boardBlocksRect").GetComponentsInChildren<Games.FitTheBlocksKaizen.FitTheBlocksDrop>().Select(c => c.transform.position).ToArray();
			Action<Vector3> drop = at =>
			{
				Host.Tap("dragBlockPrefab(Clone)");
				Host.Drag("dragBlocksParent", at.x, at.y);
			};
			// on the lower cell the lower block hangs off the board; on the upper one the shape fills both cells
			Assert.Equal(0, ScoreChange(() => drop(cells[1])));
			Assert.Equal(10, ScoreChange(() => drop(cells[0])));
		}

		/// <summary>The shape's one block dropped on an open cell (fittheblocks) or a cell of its colour (the colourful one) fits; on another it goes back.</summary>
		[Theory]
		[InlineData("fittheblocks")]
		[InlineData("fitthecolorfulblocks")]
		public void FitTheBlocksIsRightWhenTheBlockIsDroppedOnACellThatTakesIt(string qtype)
		{
			Harness.StartGame(qtype);
			RightThenWrong(right => PointerInput.Drag(Host.Find("Block1"), Vector2.zero, Host.Find(right ? "Piece1" : "Piece2")), 0);
			Assert.Equal(Vector3.zero, Host.Find("Block1").transform.localPosition);
		}

		[Fact]
		public void CombineBlocksIsRightWhenThePieceIsDroppedOntoTheBoardAndNotHangingOffIt()
		{
			Harness.StartGame("combineblocks");
			Engine.Run(1.2f);
			// The finger on a corner block of the square piece (turned a quarter at the start).
			GameObject block = Host.Find("block(Clone)");
			Vector3 board = Host.Find("board").transform.position, corner = block.transform.position - block.transform.parent.position;
			ExecuteEvents.Execute(block, PointerInput.Data(block, block.transform.position), ExecuteEvents.pointerEnterHandler);
			Assert.Equal(0, ScoreChange(() => Host.Drag("block(Clone)", board.x - corner.x, board.y - corner.y)));
			Assert.Equal(10, ScoreChange(() => Host.Drag("block(Clone)", board.x + corner.x, board.y + corner.y)));
		}

		[Fact]
		public void PuzzleIsRightWhenThePieceOfTheGapIsDroppedInIt()
		{
			Harness.StartGame("puzzle");
			RightThenWrong(right =>
			{
				GameObject gap = Host.Find("Piece2");
				var piece = UnityEngine.Object.FindObjectsOfType<Games.Puzzle.PuzzlePieceMoveHandler>().First(p => (p.nowPieceNum == 2) == right);
				PointerInput.Drag(piece.gameObject, gap.transform.position, gap);
			});
		}

		[Fact]
		public void PuzzleKaizenIsRightWhenThePieceOfTheGapIsDroppedInIt()
		{
			Harness.StartGame("puzzlekaizen");
			RightThenWrong(right =>
			{
				var gap = UnityEngine.Object.FindObjectsOfType<Games.PuzzleKaizen.PuzzleDrop>().Single(d => d.enabled);
				var piece = UnityEngine.Object.FindObjectsOfType<Games.PuzzleKaizen.PuzzleDrag>().First(p => (p.index == 2) == right);
				PointerInput.Drag(piece.gameObject, gap.transform.position, gap.gameObject);
			});
		}

		/// <summary>
		/// The board of q1 (its contents' ans: 3, 4) takes piece 3 in the left frame and piece 4 in the right; a piece shows
		/// its kind by its sprite (NAME3, NAME4). The right fill, or each piece in the other frame.
		/// </summary>
		private static void Fill(string piece, string sprite, string frame, bool right)
		{
			foreach (int kind in new[] { 3, 4 })
			{
				Vector3 at = Host.Find(frame + ((kind == 3) == right ? "#1" : "#2")).transform.position;
				Host.Drag(Nth(piece, t => t.GetComponent<Image>().sprite.name == sprite + kind), at.x, at.y);
			}
		}

		[Fact]
		public void PathGameIsRightWhenEveryFrameHoldsItsPiece()
		{
			var game = Harness.StartGame("pathgamecontroller");
			Assert.False(Get<Image[]>(game, "Stars_lv1")[1].enabled);
			RightThenWrong(right => Fill("Pieces_lv1", "PieceImages", "Frames_lv1", right));
		}

		[Fact]
		public void PathGameKaizenIsRightWhenEveryFrameHoldsItsPiece()
		{
			Harness.StartGame("pathgamekaizen");
			RightThenWrong(right => Fill("piece", "pieceImages", "frame", right));
			// a piece lifted off its frame and let go over nothing snaps back, and still counts there
			Vector3 first = Host.Find("frame#1").transform.position, second = Host.Find("frame#2").transform.position;
			Func<int, string> piece = kind => Nth("piece", t => t.GetComponent<Image>().sprite.name == "pieceImages" + kind);
			Host.Drag(piece(3), first.x, first.y);
			Host.Drag(piece(3), 900, 900);
			Assert.Equal(10, ScoreChange(() => Host.Drag(piece(4), second.x, second.y)));
		}

		[Fact]
		public void TaoreruTowerIsRightWhenTheTowerThatFallsIsSaidToFall()
		{
			Harness.StartGame("taoreru");
			RightThenWrong(right => Host.Call(right ? "TaoreruController.OnClickTrueButton" : "TaoreruController.OnClickFalseButton"));
		}

		[Fact]
		public void UnbalanceBlockIsRightWhenTheBlockWhosePullTopplesTheTowerIsPicked()
		{
			Harness.StartGame("unbalance");
			RightThenWrong(right => Host.Call(right ? "UnbalanceController.OnClickBlueButton" : "UnbalanceController.OnClickRedButton"));
		}

		[Fact]
		public void TurnBlocksIsRightWhenTheTurnDropsTheAnswerBlockOffTheBoard()
		{
			// the answer block has walls above, left and below it: a left turn keeps it, a right turn from the start drops it
			Harness.StartGame("turnblocks");
			Engine.Step();
			Assert.Equal(0, ScoreChange(() => Host.Call("TurnBlocksController.TurnLeft")));
			Assert.Equal(10, ScoreChange(() =>
			{
				Host.Call("TurnBlocksController.TurnRight");
				Engine.Run(2);
				Host.Call("TurnBlocksController.TurnRight");
			}));
		}

		[Fact]
		public void MakeTreesIsRightWhenTheSeedsJoinAllTrees()
		{
			Harness.StartGame("maketrees");
			RightThenWrong(right => Host.Call("MakeTreesController.OnClick", right ? "1" : "8"));
		}

		[Fact]
		public void MoguraRescueIsRightWhenTheHoleJoinsTheMoleToTheExit()
		{
			Harness.StartGame("mogurarescue");
			RightThenWrong(right => Host.Call("MoguraRescueController.OnClick", right ? "4" : "0"));
		}

		[Fact]
		public void OthelloIsRightWhenThePieceTurnsTheLastWhite()
		{
			Harness.StartGame("othello");
			RightThenWrong(right => Host.Call((right ? "2 , 0" : "0 , 1") + ".OnPointerClick")); // call "2 , 0".OnPointerClick
		}
	}
}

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
	/// <summary>Issue 12's games, each started as the battle does and played to a right and a wrong answer.</summary>
	public class Issue12Tests
	{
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

		/// <summary>NAME#N (as Player's commands take it) of the first object of that name that is as asked, in tree order.</summary>
		private static string Nth(string name, Func<Transform, bool> which)
		{
			var all = Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Where(t => t.name == name).ToList();
			return name + "#" + (all.FindIndex(t => which(t)) + 1);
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
		public void ProgressionTakesTheButtonWithTheMissingNumber()
		{
			var game = (Games.Progression.ProgressionController)Harness.StartGame("progression");
			Func<string, Text> answer = s => UnityEngine.Object.FindObjectsOfType<Text>().First(t => t.name == "AnswersText" && t.text == s);
			Assert.Equal("2 → 4 → ?", string.Join(" ", Get<Text[]>(game, "NumbersText").Select(t => t.text)));

			Assert.Equal(10, Play(game, () => game.AnswerButton(answer("6"))));
			Assert.Equal(-5, Play(game, () => game.AnswerButton(answer("7"))));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void ProjectionJudgesTheChoiceByTheShapesTag()
		{
			var game = (Games.Projection.ProjectionController)Harness.StartGame("projection");

			Assert.Equal(10, Play(game, () => game.OnClick(1)));
			Assert.Equal(-5, Play(game, () => game.OnClick(0)));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PuzzleKaizenJudgesThePieceDroppedInTheGap()
		{
			var game = Harness.StartGame("puzzlekaizen");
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
			var game = Harness.StartGame("puzzle");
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
			var game = Harness.StartGame("pathgamecontroller");
			Assert.False(Get<Image[]>(game, "Stars_lv1")[1].enabled);

			Assert.Equal(10, Play(game, () => Fill("Pieces_lv1", "PieceImages", "Frames_lv1", true)));
			Assert.Equal(-5, Play(game, () => Fill("Pieces_lv1", "PieceImages", "Frames_lv1", false)));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void RotateDoorMazeIsClearedAtTheGoalPastTheBoxAndTheDoor()
		{
			Harness.StartGame("rotatedoormaze");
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
			var game = (Games.SimplePuzzle.SpinSpinController)Harness.StartGame("simplepuzzle");
			var choices = ((GameAnsBtnManager)Get(game, "gameAnsBtnManager")).ansBtns;
			Func<bool, int> choice = right => Array.FindIndex(choices, b => (b.transform.GetChild(0).name == "ansObject(Clone)") == right);

			Assert.Equal(10, Play(game, () => game.OnClickChoice(choice(true))));
			Assert.Equal(-5, Play(game, () => game.OnClickChoice(choice(false))));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PathGameKaizenTakesTheBoardWhenEveryFrameHoldsItsPiece()
		{
			var game = Harness.StartGame("pathgamekaizen");

			Assert.Equal(10, Play(game, () => Fill("piece", "pieceImages", "frame", true)));
			Assert.Equal(-5, Play(game, () => Fill("piece", "pieceImages", "frame", false)));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PittanIsClearedWhenTheAnswerLinesAndNoOthersAreDrawn()
		{
			var game = Harness.StartGame("pittan");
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
			Assert.Equal(10, Play(game, () => tap(wrong)));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void RittaiIsClearedWhenThePlayerWalksOntoTheGoal()
		{
			var game = Harness.StartGame("rittai");
			var player = UnityEngine.Object.FindObjectOfType<Games.Rittai.RittaiPlayer>();
			int before = Harness.Score();

			// up, the block before the goal stops the player; right to the block there, then up past it into the goal
			Action<int> walk = dir => { player.PointerEnter(dir); Engine.Run(0.5f); player.PointerExit(dir); };
			walk(0);
			Assert.Equal(before, Harness.Score());
			Assert.True(player.transform.position.z < -1.5f);
			walk(1);
			Assert.Equal(10, Play(game, () => player.PointerEnter(0)));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void RotateDoorIsClearedAtTheGoalAroundTheStone()
		{
			Harness.StartGame("rotatedoor");
			var player = UnityEngine.Object.FindObjectOfType<Games.RotateDoor.RotateDoorPlayer>();
			// one stone, on the tile right of the start
			Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "stone"));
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
			var game = (Games.SeeAbove.SeeAboveController)Harness.StartGame("seeabove");
			Func<bool, int> map = right => Enumerable.Range(1, 3).First(i => (Host.Find(i.ToString()).transform.Find("answerMaze(Clone)") != null) == right) - 1;

			Assert.Equal(10, Play(game, () => game.ShowAnswer(map(true))));
			Assert.Equal(-5, Play(game, () => game.ShowAnswer(map(false))));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void PlanesIsClearedWhenThePlaneIsFlownToItsGoal()
		{
			// The question q1 of Player's table: plane 1 at the origin, its goal 3 to the right.
			Harness.StartGame("planes");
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
			var game = Harness.StartGame("pittan3d");
			// q1's block is drawn by the line between nodes (0,0,0) and (0,0,-1) (its contents' line), the first two of
			// Player's table; a line lies midway between its nodes.
			Func<string, string> line = to => Nth("prefabConnections(Clone)", t => t.parent.name == "rootConnections" && t.position == (Host.Find("nodes#1").transform.position + Host.Find(to).transform.position) / 2);
			string answer = line("nodes#2"), wrong = line("nodes#3");
			var answerLine = Host.Find(answer).GetComponent<Games.Pittan3D.Pittan3DNodeConnection>();
			int before = Harness.Score();

			Host.Tap(wrong);
			Host.Tap(answer);
			Engine.Run(1);
			Assert.Equal(before, Harness.Score());
			Assert.Equal(10, Play(game, () => Host.Tap(wrong)));
			// the other question, q2 in the old form (z one step higher), has the same line
			Assert.True(answerLine.IsConnectionAnswer());
			Assert.Empty(Engine.Errors);
		}
	}
}

using System.Linq;
using System.Reflection;
using PlayerApp;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

using static Games.Tests.Harness;

namespace Games.Tests
{
	/// <summary>Issue 9's mini-games, each started as the battle does and played to a right and a wrong answer.</summary>
	public class Issue9Tests
	{
		[Fact]
		public void ExtendLine()
		{
			IGameController game = Harness.StartGame("extendline");
			int right = Get<int>(game, "answerNum");
			Assert.Equal(10, ScoreChange(() => Host.Call("ExtendLineController.OnClickAnswerBtn", right.ToString())));
			Assert.Equal(-5, ScoreChange(() => Host.Call("ExtendLineController.OnClickAnswerBtn", ((Get<int>(game, "answerNum") + 1) % 3).ToString())));
		}

		[Fact]
		public void FindSquare()
		{
			Harness.StartGame("findsquare");
			System.Action<string[]> tap = points => { foreach (string p in points) Host.Call("FindsquareController.ToggleAns", p); };
			Assert.Equal(10, ScoreChange(() => tap(new[] { "0", "6", "42", "48" })));
			Assert.Equal(-5, ScoreChange(() => tap(new[] { "0", "6", "42", "24" })));
		}

		[Fact]
		public void FindTriangle()
		{
			Harness.StartGame("findtriangle");
			System.Action<string[]> tap = points => { foreach (string p in points) Host.Call("FindtriangleController.ToggleAns", p); };
			Assert.Equal(10, ScoreChange(() => tap(new[] { "0", "12", "3" })));
			Assert.Equal(-5, ScoreChange(() => tap(new[] { "0", "5", "3" })));
		}

		[Fact]
		public void Foldpaper()
		{
			IGameController game = Harness.StartGame("foldpaper");
			int right = Get<int>(game, "ansNum");
			Assert.Equal(10, ScoreChange(() => Host.Call("FoldPaperController.OnClickAnswerBtn", right.ToString())));
			Assert.Equal(-5, ScoreChange(() => Host.Call("FoldPaperController.OnClickAnswerBtn", ((Get<int>(game, "ansNum") + 1) % 3).ToString())));
		}

		[Fact]
		public void FourIsInvalid()
		{
			Harness.StartGame("fourisinvalid");
			System.Action<string> drop = piece => PointerInput.Drag(Host.Find(piece), Vector2.zero, Host.Find("boardHolePrefab(Clone)"));
			Assert.Equal(10, ScoreChange(() => drop("playerMaruPrefab(Clone)")));
			Assert.Equal(-5, ScoreChange(() => drop("playerBatuPrefab(Clone)")));
		}

		[Fact]
		public void FrogCount()
		{
			Harness.StartGame("frogcount");
			System.Action<int> count = n =>
			{
				for (int i = 0; i < n; i++) Host.Call("CounterButtons.OnUpPressed");
				Host.Call("CounterButtons.OnSubmitPressed");
			};
			Assert.Equal(10, ScoreChange(() => count(2)));
			Assert.Equal(-5, ScoreChange(() => count(1)));
		}

		[Fact]
		public void HiddenCount()
		{
			Harness.StartGame("hiddencount");
			System.Action<int> count = n =>
			{
				for (int i = 0; i < n; i++) Host.Call("HiddenCountController.addCount", "1");
				Host.Call("HiddenCountController.StartCount");
			};
			Assert.Equal(10, ScoreChange(() => count(1)));
			Assert.Equal(-5, ScoreChange(() => count(2)));
		}

		[Fact]
		public void GhostMansion()
		{
			Harness.StartGame("ghostmansion");
			System.Action<int> light = y =>
			{
				Host.Call("GhostMansionAddLight.OnPointerDown");
				System.Array.Find(Object.FindObjectsOfType<Games.GhostMansion.GhostMansionElement>(), e => e.X == 0 && e.Y == y).OnPointerEnter();
				Host.Call("GhostMansionAddLight.OnPointerUp");
			};
			Assert.Equal(10, ScoreChange(() => light(0)));
			Assert.Equal(-5, ScoreChange(() => light(2)));
		}

		[Fact]
		public void IcFindSquare()
		{
			Harness.StartGame("icfindsquare");
			Assert.Equal(10, ScoreChange(() => Host.Call("ICFindsquareController.OnClickVertexBtn", "0")));
			Assert.Equal(-5, ScoreChange(() => Host.Call("ICFindsquareController.OnClickVertexBtn", "1")));
		}

		[Fact]
		public void FitTheBlocksKaizen()
		{
			IGameController game = Harness.StartGame("fittheblockskaizen");
			// the shape comes turned: turned back upright, its upper block is picked and dropped on a free cell
			while (Get<int>(game, "blockRotationZ") != 0)
			{
				Host.Call("FitTheBlocksController.Rotate", "true");
				Engine.Run(1);
			}
			Vector3[] cells = Host.Find("boardBlocksRect").GetComponentsInChildren<Games.FitTheBlocksKaizen.FitTheBlocksDrop>().Select(c => c.transform.position).ToArray();
			System.Action<Vector3> drop = at =>
			{
				Host.Tap("dragBlockPrefab(Clone)");
				Host.Drag("dragBlocksParent", at.x, at.y);
			};
			// on the lower cell the lower block hangs off the board; on the upper one the shape fills both cells
			Assert.Equal(0, Answer(() => drop(cells[1])));
			Assert.Equal(10, ScoreChange(() => drop(cells[0])));
		}

		[Fact]
		public void GetRich()
		{
			Harness.StartGame("getrich");
			// A line drawn by a finger from a cell of the left column (cells 0, 3, 6; the grid's EventTrigger, Player's table) to the right.
			System.Action<string, float> line = (cell, y) =>
			{
				Host.Drag(cell, 245, y);
				Host.Call("GetRichController.OnClickSubmitButton");
			};
			Assert.Equal(6, ScoreChange(() => line("0", 245)));
			Assert.Equal(-6, ScoreChange(() => line("3", 0)));
		}

		[Fact]
		public void HorseLabyrinth()
		{
			// The 3x3 squares as Player's prefab line lays them out, a knight's step (2.73) apart.
			IGameController game = Harness.StartGame("horselabyrinth");
			// A tap on a square: the game reads the pointer (its position and button) from Input.
			GameObject[] squares = Get<GameObject[]>(game, "masues3x3");
			System.Action<int> hop = i => UnityEngine.EventSystems.PointerInput.Tap(squares[i]);
			Assert.Equal(0, ScoreChange(() => hop(7)));
			Host.Call("horseLabyrinthController.Restart");
			Assert.Equal(10, ScoreChange(() => hop(5)));
			Assert.Equal(10, ScoreChange(() => hop(5)));
		}

		/// <summary>The shape's one block dropped on an open cell fits; on a blocked cell it goes back.</summary>
		[Fact]
		public void FitTheBlocks()
		{
			Harness.StartGame("fittheblocks");
			System.Action<string> drop = piece => PointerInput.Drag(Host.Find("Block1"), Vector2.zero, Host.Find(piece));
			Assert.Equal(10, ScoreChange(() => drop("Piece1")));
			Assert.Equal(0, ScoreChange(() => drop("Piece2")));
			Assert.Equal(Vector3.zero, Host.Find("Block1").transform.localPosition);
		}

		/// <summary>The shape's blue block dropped on a blue cell fits; on a red cell it goes back.</summary>
		[Fact]
		public void FitTheColorfulBlocks()
		{
			Harness.StartGame("fitthecolorfulblocks");
			System.Action<string> drop = piece => PointerInput.Drag(Host.Find("Block1"), Vector2.zero, Host.Find(piece));
			Assert.Equal(10, ScoreChange(() => drop("Piece1")));
			Assert.Equal(0, ScoreChange(() => drop("Piece2")));
			Assert.Equal(Vector3.zero, Host.Find("Block1").transform.localPosition);
		}
	}
}

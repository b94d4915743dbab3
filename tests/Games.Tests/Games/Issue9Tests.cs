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
			IGameController game = Harness.StartGame("foldpaper", () => Host.Assets["External/Games/Foldpaper/Prefabs/Questions/q1"] = () =>
			{
				GameObject paper = new GameObject("q1");
				new GameObject("Plane").transform.SetParent(paper.transform);
				new GameObject("Line").transform.SetParent(paper.transform);
				return paper;
			});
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
			Harness.StartGame("fittheblockskaizen");
			System.Action<string> drop = on =>
			{
				GameObject block = Host.Find("dragBlockPrefab(Clone)");
				ExecuteEvents.Execute(block, PointerInput.Data(block, Vector2.zero), ExecuteEvents.pointerEnterHandler);
				PointerInput.Drag(Host.Find("dragBlocksParent"), Vector2.zero, Host.Find(on));
			};
			Assert.Equal(10, ScoreChange(() => drop("dropFloorPrefab(Clone)")));
			Assert.Equal(0, ScoreChange(() => drop("boardBlockPrefab(Clone)")));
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
			// The 3x3 squares as the board's art lays them out, a knight's step (2.73) apart.
			const string path = "External/GamePrefabs/horselabyrinth";
			IGameController game = Harness.StartGame("horselabyrinth", () => Host.Assets[path] = () =>
			{
				Host.Assets.Remove(path);
				GameObject prefab = Resources.Load<GameObject>(path);
				GameObject[] board = Get<GameObject[]>(prefab.GetComponent<IGameController>(), "masues3x3");
				for (int i = 0; i < 9; i++) board[i].transform.position = new Vector3((i % 3 - 1) * 2.73f, (1 - i / 3) * 2.73f, 0);
				return prefab;
			});
			// A tap on a square: the game reads the pointer (its position and button) from Input.
			GameObject[] squares = Get<GameObject[]>(game, "masues3x3");
			System.Action<int> hop = i => UnityEngine.EventSystems.PointerInput.Tap(squares[i]);
			Assert.Equal(0, ScoreChange(() => hop(7)));
			Host.Call("horseLabyrinthController.Restart");
			Assert.Equal(10, ScoreChange(() => hop(5)));
			Assert.Equal(10, ScoreChange(() => hop(5)));
		}

		/// <summary>
		/// The 3x3 art of the block games, on the prefab that the table builds: Piece1..9 on the board, 100 apart;
		/// Block1..9 and their backs ("Block1 (1)") on the block set; the rotate and flip buttons.
		/// </summary>
		private static System.Action BlocksArt(string path, System.Type cell, System.Type block)
		{
			return () => Host.Assets[path] = () =>
			{
				Host.Assets.Remove(path);
				GameObject prefab = Resources.Load<GameObject>(path);
				IGameController game = prefab.GetComponent<IGameController>();
				foreach (string button in new[] { "RotateButtonLeft", "RotateButtonRight", "FlipButton" })
					new GameObject(button, typeof(UnityEngine.UI.Button)).transform.SetParent(prefab.transform);
				for (int i = 1; i <= 9; i++)
				{
					GameObject piece = new GameObject("Piece" + i, cell, typeof(UnityEngine.UI.Image)) { tag = "Piece" };
					piece.transform.SetParent(Get<GameObject>(game, "nineBoard").transform);
					piece.transform.localPosition = new Vector3((i - 1) % 3 * 100, (i - 1) / 3 * -100);
					foreach (string name in new[] { "Block" + i, "Block" + i + " (1)" })
						new GameObject(name, block, typeof(UnityEngine.UI.Image)) { tag = "block" }.transform.SetParent(Get<GameObject>(game, "nineBlock").transform);
				}
				return prefab;
			};
		}

		/// <summary>The shape's one block dropped on an open cell fits; on a blocked cell it goes back.</summary>
		[Fact]
		public void FitTheBlocks()
		{
			Harness.StartGame("fittheblocks", BlocksArt("External/GamePrefabs/fittheblocks", typeof(Games.FitTheBlocks.GridHandler), typeof(Games.FitTheBlocks.BlockMoveHandler)));
			System.Action<string> drop = piece => PointerInput.Drag(Host.Find("Block1"), Vector2.zero, Host.Find(piece));
			Assert.Equal(10, ScoreChange(() => drop("Piece1")));
			Assert.Equal(0, ScoreChange(() => drop("Piece2")));
			Assert.Equal(Vector3.zero, Host.Find("Block1").transform.localPosition);
		}

		/// <summary>The shape's blue block dropped on a blue cell fits; on a red cell it goes back.</summary>
		[Fact]
		public void FitTheColorfulBlocks()
		{
			Harness.StartGame("fitthecolorfulblocks", BlocksArt("External/GamePrefabs/fitthecolorfulblocks", typeof(Games.FitTheColorfulBlocks.GridHandler_Colorful), typeof(Games.FitTheColorfulBlocks.BlockMoveHandler_Colorful)));
			System.Action<string> drop = piece => PointerInput.Drag(Host.Find("Block1"), Vector2.zero, Host.Find(piece));
			Assert.Equal(10, ScoreChange(() => drop("Piece1")));
			Assert.Equal(0, ScoreChange(() => drop("Piece2")));
			Assert.Equal(Vector3.zero, Host.Find("Block1").transform.localPosition);
		}
	}
}

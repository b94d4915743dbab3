using System;
using System.Linq;
using PlayerApp;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

using static Games.Tests.Harness;

namespace Games.Tests
{
	/// <summary>The games of a piece moved through a maze to its goal, each started as the battle does and played to a right and a wrong answer.</summary>
	public class MazeGameTests
	{
		[Fact]
		public void ArrowMazeIsRightWhenTheCarFollowsTheArrowToTheGoal()
		{
			Harness.StartGame("arrowmaze");
			Engine.Run(4);
			// The car starts on the left square; the arrow leads right to the goal, the way left is blocked.
			RightThenWrong(right => Host.Call("ArrowMazePlayer.Move", right ? "1" : "3"), 0);
		}

		[Fact]
		public void ArrowBarrierMazeIsRightWhenTheMushroomStepsToTheGoal()
		{
			Harness.StartGame("arrowbarriermaze");
			// The mushroom starts in the top left corner, the goal is to its right; the way left is the maze's edge.
			RightThenWrong(right => Host.Call("ArrowBarrierMazePlayer.LongPressMove", right ? "1" : "3"), 0);
		}

		[Fact]
		public void AroundTheWorldIsRightWhenTheTripGoesToTheGoalIsland()
		{
			Harness.StartGame("aroundtheworld");
			Engine.Run(1);
			// The level q1 (field [[0, 1]]), two islands side by side on the board: the start (left) and the goal (right).
			// Going to the goal ends the trip; the start is no move.
			var islands = Host.Find("panelGroupBase(Clone)").GetComponentsInChildren<Games.AroundTheWorld.AroundTheWorldPanelController>().OrderBy(p => p.transform.position.x).ToArray();
			RightThenWrong(right => PointerInput.Tap(islands[right ? 1 : 0].gameObject), 0);
		}

		[Fact]
		public void CoinMazeBattleScoresThePlayerWhoStepsOntoTheCoin()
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
		/// The bomb mazes as the program holds them (Player's prefab line, the level q1 beside it): a step down
		/// into the fence (bomb) or the wall (bomb2nd) sends the player back; two steps right reach the goal,
		/// which loads the maze again, in place of the old one.
		/// </summary>
		[Theory]
		[InlineData("bomb", "BombPlayer")]
		[InlineData("bomb2nd", "Bomb2ndPlayer")]
		public void BombMazeIsRightWhenThePlayerReachesTheGoalAndSendsItBackFromABomb(string qtype, string mover)
		{
			Harness.StartGame(qtype);
			Transform player = Host.Find("Player").transform;
			Vector3 start = player.position;
			int parts = Clones();
			Assert.Equal(0, ScoreChange(() => { Host.Call(mover + ".Move", "2"); Engine.Run(1); }));
			Assert.Equal(start, player.position);
			Assert.Equal(10, ScoreChange(() => { Host.Call(mover + ".Move", "1"); Engine.Run(1); Host.Call(mover + ".Move", "1"); }));
			Assert.Equal(parts, Clones());
		}

		[Fact]
		public void CrocodileIsRightWhenThePlayerStepsOntoTheGoalAndSendsItBackFromTheCrocodile()
		{
			// The level q1: a crocodile facing west, the player and the goal in a row; the goal loads it again, in place of the old one.
			Harness.StartGame("crocodile");
			Transform player = Host.Find("Player").transform;
			Vector3 start = player.position;
			int parts = Clones();
			Assert.Equal(0, ScoreChange(() => { Host.Call("CrocodilePlayer.Move", "3"); Engine.Run(1); }));
			Assert.Equal(start, player.position);
			Assert.Equal(10, ScoreChange(() => Host.Call("CrocodilePlayer.Move", "1")));
			Assert.Equal(parts, Clones());
		}

		[Fact]
		public void HorseLabyrinthIsRightWhenTheKnightHopsOntoTheGoal()
		{
			// The 3x3 squares as Player's prefab line lays them out, a knight's step (2.73) apart.
			IGameController game = Harness.StartGame("horselabyrinth");
			// A tap on a square: the game reads the pointer (its position and button) from Input.
			GameObject[] squares = Get<GameObject[]>(game, "masues3x3");
			Action<int> hop = i => PointerInput.Tap(squares[i]);
			Assert.Equal(0, ScoreChange(() => hop(7)));
			Host.Call("horseLabyrinthController.Restart");
			Assert.Equal(10, ScoreChange(() => hop(5)));
			Assert.Equal(10, ScoreChange(() => hop(5)));
		}

		[Fact]
		public void InOrderIsRightWhenThePlayerReachesTheGoalWithTheKeysInOrder()
		{
			// The level q1: the start, key 1 to its right, key 0 below it and the goal below that.
			Harness.StartGame("inorder");
			Assert.Equal(0, ScoreChange(() => Host.Call("InOrderPlayer.Move", "3")));
			Assert.Equal(0, ScoreChange(() => Host.Call("InOrderPlayer.Move", "2")));
			Assert.Equal(10, ScoreChange(() => Host.Call("InOrderPlayer.Move", "2")));
		}

		[Fact]
		public void KaidanMazeIsRightWhenThePlayerReachesTheGoalPastItsWalls()
		{
			// The question's floor of 2 x 2 tiles, on the 4-tile maze of Player's prefab line: the goal above the start.
			Harness.StartGame("kaidanmaze");
			Assert.True(Host.Find("goal(Clone)").transform.position.y > UnityEngine.Object.FindObjectOfType<Games.KaidanMaze.KaidanMazePlayer>().transform.position.y);
			RightThenWrong(right => Host.Call("KaidanMazePlayer.LongPressMove", right ? "0" : "3"), 0);
		}

		[Fact]
		public void JunbanPlaneIsRightWhenThePlaneFliesThroughTheCheckpointsInOrder()
		{
			// The question q1 of Player's table: the plane at (0, 4), checkpoint 1 at (-3, 8) and 2, the goal, at (1.2, 4).
			// The finger drags the plane to each point of the world (the game follows the pointer that Input reports).
			Action<float, float> finger = (x, y) => { Host.Drag("pointer-2", x, y); Engine.Run(1); };
			Harness.StartGame("junbanplane");
			Engine.Run(1);
			Assert.Equal(0, ScoreChange(() => finger(1.2f, 4)));
			Assert.Equal(10, ScoreChange(() => { finger(-3, 8); finger(2, 8); finger(1.2f, 4); }));
		}

		/// <summary>
		/// The ice mazes as the program holds them (the level q1: the player two cells left of the goal, walls
		/// round them): slid to the left, the player stops at the wall and nothing is scored; slid to the right,
		/// it reaches the goal, whose trigger loads the maze again, in place of the old one, as a right answer.
		/// </summary>
		[Theory]
		[InlineData("icefloor")]
		[InlineData("icefloor2nd")]
		public void IceFloorIsRightWhenThePlayerSlidesIntoTheGoal(string qtype)
		{
			Harness.StartGame(qtype);
			int parts = Clones();
			Assert.Equal(0, ScoreChange(() => Host.Call("IcePlayer.Move", "3")));
			Assert.Equal(10, ScoreChange(() => Host.Call("IcePlayer.Move", "1")));
			Assert.Equal(parts, Clones());
		}

		/// <summary>
		/// The maze turns under the ladybug: tilted so that the goal's pillar stands up from her corner, she
		/// climbs it into the goal; tilted the other way, no pillar stands up and she stays.
		/// </summary>
		[Fact]
		public void LadybugMazeIsRightWhenTheLadybugReachesTheGoal()
		{
			Harness.StartGame("ladybugmaze");
			RightThenWrong(right => Host.Call("LadybugMazePlayer.Move", right ? "1" : "0"), 0);
		}

		/// <summary>Steps of a maze's arrow buttons (an empty direction is the undo button).</summary>
		private static void Move(string controller, params string[] dirs)
		{
			foreach (string dir in dirs)
			{
				if (dir == "") Host.Call(controller + ".Undo");
				else Host.Call(controller + ".Move", dir);
				Host.Call(controller + ".ReleaseButton");
				Engine.Run(0.5f);
			}
		}

		[Fact]
		public void MathMazeIsRightWhenTheGoalIsReachedWithItsNumber()
		{
			Harness.StartGame("mathmaze");
			Assert.Equal(0, ScoreChange(() => Move("MathMazeController", "1", "0")));
			Assert.Equal(10, ScoreChange(() => Move("MathMazeController", "", "", "0", "1")));
		}

		[Fact]
		public void MoaiMazeIsRightWhenTheGoalIsReachedAndTheStatueAgainstTheWallBlocksTheWay()
		{
			Harness.StartGame("moaimaze");
			Assert.Equal(0, ScoreChange(() => Move("MoaiMazeController", "1")));
			Assert.Equal(10, ScoreChange(() => Move("MoaiMazeController", "0", "1")));
		}

		[Fact]
		public void MonoMazeIsRightWhenTheRouteRunsInTheColourPattern()
		{
			var maze = (Games.MonoMaze.MonoMazeController)Harness.StartGame("monomaze");
			Action<int, int> touch = (x, y) => maze.ArrNodes[x, y].transform.GetChild(0).GetComponent<Games.MonoMaze.NodeBehavior>().OnTouch();
			// red, red, then red again breaks the pattern (red, red, blue) and is not taken
			Assert.Equal(0, ScoreChange(() => { touch(0, 0); touch(1, 0); touch(1, 1); }));
			Assert.Equal(10, ScoreChange(() => { touch(2, 0); touch(3, 0); }));
		}

		[Fact]
		public void OneStrokeProgrammingIsRightWhenTheProgramLightsEveryBulb()
		{
			// two bulbs straight above the battery: one step up lights one, two light both
			Harness.StartGame("onestrokeprogramming");
			Engine.Step();
			// a tap on the first piece left in the pieces box puts it at the end of the program, which then runs
			Action go = () =>
			{
				var piece = Host.Find("rootPuzzlePiecesContainer").GetComponentsInChildren<Games.OneStrokeProgramming.MovePuzzlePiece>().First();
				var tap = new PointerEventData { pointerCurrentRaycast = new RaycastResult { gameObject = piece.gameObject } };
				piece.OnPointerDown(tap);
				piece.OnPointerUp(tap);
				Engine.Step();
				Host.Call("OneStrokeProgrammingController.OnPressedGoButton");
			};
			Assert.Equal(0, ScoreChange(go));
			Assert.Equal(10, ScoreChange(go));
		}

		[Fact]
		public void RotateDoorMazeIsRightAtTheGoalPastTheBoxAndTheDoor()
		{
			Harness.StartGame("rotatedoormaze");
			var player = UnityEngine.Object.FindObjectOfType<Games.RotateDoorMaze.RotateDoorMazePlayer>();
			Action<int> move = i => { player.Move(i); Engine.Run(0.5f); };

			move(0); move(2); move(1);
			Assert.Equal(3, player.PlayerID);
			Assert.Equal(0, ScoreChange(() => { move(2); move(1); }));
			Assert.Equal(10, ScoreChange(() =>
			{
				move(1);
				Assert.Equal(90, Mathf.RoundToInt(Host.Find("I").transform.eulerAngles.z));
			}));
		}

		[Fact]
		public void RittaiIsRightWhenThePlayerWalksOntoTheGoal()
		{
			Harness.StartGame("rittai");
			var player = UnityEngine.Object.FindObjectOfType<Games.Rittai.RittaiPlayer>();

			// up, the block before the goal stops the player; right to the block there, then up past it into the goal
			Action<int> walk = dir => { player.PointerEnter(dir); Engine.Run(0.5f); player.PointerExit(dir); };
			Assert.Equal(0, ScoreChange(() => walk(0)));
			Assert.True(player.transform.position.z < -1.5f);
			walk(1);
			Assert.Equal(10, ScoreChange(() => player.PointerEnter(0)));
		}

		[Fact]
		public void RotateDoorIsRightAtTheGoalAroundTheStone()
		{
			Harness.StartGame("rotatedoor");
			var player = UnityEngine.Object.FindObjectOfType<Games.RotateDoor.RotateDoorPlayer>();
			// one stone, on the tile right of the start
			Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "stone");
			Action<int> move = i => { player.Move(i); Engine.Run(0.5f); };

			move(0); move(1);
			Assert.Equal(0, player.currentTile);
			Assert.Equal(0, ScoreChange(() => { move(2); move(1); move(1); }));
			Assert.Equal(10, ScoreChange(() => move(0)));
		}

		[Fact]
		public void PlanesIsRightWhenThePlaneIsFlownToItsGoal()
		{
			// The question q1 of Player's table: plane 1 at the origin, its goal 3 to the right.
			Harness.StartGame("planes");
			var flown = UnityEngine.Object.FindObjectOfType<Games.Planes.PlaneObject>();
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

			Assert.Equal(0, ScoreChange(() => drag(-3, -1)));
			Assert.Equal(0, flown.transform.position.x);
			Assert.Equal(10, ScoreChange(() => Host.Drag("plane", 3, 0))); // the finger on the plane (the game reads it from Input)
		}

		[Fact]
		public void TransitIsRightWhenTheCarDrivesByRoadToTheGoal()
		{
			// the player's car, a road to the next car, a road down from it to the goal: the goal out of reach first scores nothing
			Harness.StartGame("transit");
			Engine.Step();
			var places = Host.Find("gameGrid").GetComponentsInChildren<Games.Transit.TransitController.Place>();
			Action<int> tap = place => { places[place].GetComponent<UnityEngine.UI.Button>().onClick.Invoke(); Engine.Run(0.5f); };
			Assert.Equal(0, ScoreChange(() => { tap(2); tap(1); }));
			Assert.Equal(10, ScoreChange(() => tap(2)));
		}

		[Fact]
		public void TwinMazeIsRightWhenBothPiecesReachTheirGoals()
		{
			// down puts the first piece on a needle and both go back; right, right reaches both goals
			Harness.StartGame("twinmaze");
			Action<string> press = dir => { Host.Call("TwinMazeController.OnClickButton", dir); Engine.Run(0.5f); };
			Assert.Equal(0, ScoreChange(() => press("3")));
			Assert.Equal(10, ScoreChange(() => { press("2"); press("2"); }));
		}

		[Fact]
		public void WindMazeIsRightWhenTheWayToTheGoalIsWithTheWind()
		{
			// goal, start, wind change in a row, the wind from the left: the goal against the wind is
			// not taken; to the wind change, which turns the wind, then back to the start and the goal is
			Harness.StartGame("windmaze");
			Engine.Step();
			var tiles = Host.Find("maze").GetComponentsInChildren<Games.WindMaze.WindMazeTile>();
			Vector3[] at = tiles.Select(t => t.transform.position).ToArray();
			Assert.True(at[0].x < at[1].x && at[1].x < at[2].x);
			Assert.Equal(0, ScoreChange(() =>
			{
				foreach (int tile in new[] { 0, 2, 1 })
				{
					tiles[tile].OnClick();
					Engine.Run(1.5f);
				}
			}));
			Assert.Equal(10, ScoreChange(() => tiles[0].OnClick()));
			// the maze loaded again: its tiles where the first load put them, the player on the start
			Engine.Run(4);
			Assert.Equal(at, Host.Find("maze").GetComponentsInChildren<Games.WindMaze.WindMazeTile>().Select(t => t.transform.position));
			Assert.Equal(at[1], Host.Find("playerController").transform.position);
		}

		[Fact]
		public void StampIsRightWhenTheFloorThatTheCubePrintsOnIsPicked()
		{
			// the cube rolls right twice from its top face: the second roll prints, on the third floor (the floors go x by x, two rows each)
			Harness.StartGame("stamp");
			RightThenWrong(right =>
			{
				Engine.Step();
				Host.Find("parents0").GetComponentsInChildren<Games.Stamp.FloorClickHandler>(true)[right ? 4 : 2].OnPointerClick(null);
			});
		}

		[Fact]
		public void WaterMazeIsRightWhenTheGoalIsReached()
		{
			// the player walks by its arrow buttons: left, the barrier on the board's edge stops it; up, the block
			// before the goal stops it and nothing is scored;
			// right, to the crystal's block, which raises the water, then up past the block into the goal, which scores
			Harness.StartGame("watermaze");
			Transform player = Host.Find("player").transform;
			Action<int> walk = direction =>
			{
				Host.Call("WaterMazePlayer.PointerEnter", direction.ToString());
				Engine.Run(0.4f);
				Host.Call("WaterMazePlayer.PointerExit", direction.ToString());
			};
			walk(3);
			Assert.True(player.position.x > -0.5f);
			Assert.Equal(0, ScoreChange(() => walk(0)));
			Assert.True(player.position.z < -1.5f);
			walk(1);
			Assert.True(Host.Find("Water").activeSelf);
			Assert.Equal(10, ScoreChange(() => walk(0)));
		}

		[Fact]
		public void TsuraraMazeIsRightWhenTheStairLeadsUpToTheGoal()
		{
			// two floors of 2x2: the icicle right of the start falls when the player steps under it and then
			// blocks its tile; the stair below the start leads up to the goal's floor
			Harness.StartGame("tsuraramaze");
			var player = UnityEngine.Object.FindObjectOfType<Games.TsuraraMaze.TsuraraMazePlayer>();
			Step("1", "3");
			Vector3 start = player.transform.localPosition;
			Step("1");
			Assert.Equal(start, player.transform.localPosition);
			Step("2", "0");
			Assert.Equal(0, Harness.Score());
			Assert.Equal(10, ScoreChange(() => Step("1")));
		}

		[Fact]
		public void TsuraraMazeUndoHangsTheIcicleAgainAndTakesThePlayerDownTheStair()
		{
			Harness.StartGame("tsuraramaze");
			var player = UnityEngine.Object.FindObjectOfType<Games.TsuraraMaze.TsuraraMazePlayer>();
			Vector3 start = player.transform.localPosition;
			Step("1");
			Host.Call("TsuraraMazePlayer.Back");
			Assert.Equal(start, player.transform.localPosition);
			Step("1");
			Assert.NotEqual(start, player.transform.localPosition);
			Step("3", "2");
			Assert.False(Host.Find("floor0").activeSelf);
			Host.Call("TsuraraMazePlayer.Back");
			Assert.True(Host.Find("floor0").activeSelf);
			Assert.Empty(Engine.Errors);
		}

		/// <summary>Steps of the arrow buttons: 0 up, 1 right, 2 down, 3 left.</summary>
		private static void Step(params string[] dirs)
		{
			foreach (string dir in dirs)
			{
				Host.Call("TsuraraMazePlayer.Move", dir);
				Engine.Run(0.5f);
			}
		}

		[Fact]
		public void MissionMazeIsRightWhenTheCheeseIsWhereTheMouseStopsAfterItsInstructions()
		{
			Harness.StartGame("missionmaze");
			RightThenWrong(right => Host.Tap(right ? "2,0" : "2,2"));
		}

		/// <summary>The stamp rolled by its direction buttons, a second a roll (its face's trigger on the goal's floor scores).</summary>
		private static int Roll(params int[] directions)
		{
			return ScoreChange(() => { foreach (int d in directions) { Host.Call("CubeStampController.PressDirectionButton", d.ToString()); Engine.Run(1); } });
		}

		[Fact]
		public void CubeStampIsRightWhenTheStampLandsOnTheGoalTurnedAsItsKey()
		{
			// "twisted" (the goal's key turned back to front): up, right and down land the stamp on it turned
			// wrong, once, and it rolls back; undone, the way round wins in its five moves. Then "right": one roll.
			Harness.StartGame("cubestamp");
			Assert.Equal(0, Roll(1, 2, 3));
			Assert.Equal("3", Harness.Find<UnityEngine.UI.Text>("nokoriCount").text);
			Host.Call("CubeStampController.Undo");
			Engine.Run(1);
			Assert.Equal(10, Roll(2, 2, 3, 0));
			Assert.Equal(10, Roll(2));
		}
	}
}

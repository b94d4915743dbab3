/*
 * Tests the world map scene: the world the ribbon names, the arrows and locks, moving between
 * worlds by call and by swipe, and the popups for locked worlds. StartWorldMap restarts the server
 * over the given folders, starts the scene with the tutorial flag true, stores the selected world
 * and waits until the ribbon has text. The folder chosen decides which worlds are cleared, locked
 * or newly unlocked.
 */
using Monster.Utils;
using PlayerApp;
using UnityEngine;
using Xunit;

using static Games.Tests.Ui;

namespace Games.Tests
{
	public class WorldMapTests
	{
		internal static void StartWorldMap(string selected, params string[] folders)
		{
			TestServer.Start(folders);
			Harness.Start("WorldMap");
			Ui.Tutorial(true);
			PlayerPrefs.SetString(Constants.SELECTED_WORLD, selected);
			Assert.True(Engine.RunUntil(() => TextOf("ribbonText") != "", 2f));
		}

		[Fact]
		public void TheWorldMapShowsTheSavedWorldAndOpensTheMapOfTheOneChosen()
		{
			StartWorldMap("SeasonWorld", "Worlds");
			Assert.Equal("SeasonWorld", TextOf("ribbonText"));
			Assert.True(Active("leftArrow") && Active("rightArrow"));
			Assert.True(!Active("lockedIcons1") && Active("lockedIcons2"));

			// MoveToWorld with true goes from SeasonWorld to HomeWorld, the first world, so the
			// left arrow hides and the islands settle at x 840.
			Host.Call("WorldMap.MoveToWorld", "true");
			Assert.Equal("HomeWorld", TextOf("ribbonText"));
			Engine.Run(0.5f);
			Assert.Equal(840f, Host.Find("allIslands").transform.localPosition.x);
			Assert.True(!Active("leftArrow") && Active("rightArrow"));

			Host.Call("WorldMap.OnSelect");
			Assert.True(Ui.SceneIs("Map"));
			Assert.Equal("HomeWorld", PlayerPrefs.GetString(Constants.SELECTED_WORLD));
		}

		[Fact]
		public void ALockedWorldAsksToClearThePreviousOneElseItIsComingSoon()
		{
			StartWorldMap("SeasonWorld", "Worlds");
			Host.Call("WorldMap.MoveToWorld", "false");
			Engine.Run(0.5f);
			Assert.False(Active("rightArrow"));
			Host.Call("WorldMap.OnSelect");
			// With Worlds data the locked world asks for the previous world to be cleared. With
			// Cleared data the same world only shows coming soon, and the scene stays.
			Assert.True(Active("clearWorldPopup") && !Active("comingSoonPopup"));
			Host.Call("WorldMap.OnClosePopup");
			Assert.False(Active("clearWorldPopup"));

			StartWorldMap("SeasonWorld", "Cleared");
			Host.Call("WorldMap.MoveToWorld", "false");
			Engine.Run(0.5f);
			Host.Call("WorldMap.OnSelect");
			Assert.True(Active("comingSoonPopup") && !Active("clearWorldPopup"));
			Assert.Equal("WorldMap", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void ANewlyUnlockedWorldIsRevealedInTheNextSlot()
		{
			StartWorldMap("SeasonWorld", "Unlock");
			Assert.True(Active("unlockFlash"));
			Assert.True(Engine.RunUntil(() => TextOf("ribbonText") == "???", 3f));
			Assert.True(Active("lockedIcons2"));
			Assert.True(Engine.RunUntil(() => TextOf("ribbonText") == "RobotWorld", 3f));
			Assert.False(Active("lockedIcons2"));
			Assert.True(Engine.RunUntil(() => !Active("unlockFlash"), 1f));
			Assert.Equal(-1680f, Host.Find("allIslands").transform.localPosition.x);
			Assert.Empty(Engine.Errors);
		}

		/// <summary>One finger put down at x, moved to each of the points in turn, and lifted, a frame each.</summary>
		private static void Swipe(params float[] xs)
		{
			foreach (float x in xs)
			{
				// The list is cleared every frame, so only one touch exists, at the new x.
				Input.TouchList.Clear();
				Input.TouchList.Add(new Touch { position = new Vector2(x, 300) });
				Engine.Step();
			}
			// An empty list lifts the finger, and half a second lets the move finish.
			Input.TouchList.Clear();
			Engine.Run(0.5f);
		}

		[Fact]
		public void ASwipeOnTheWorldMapPastTheThresholdTurnsToTheNextWorld()
		{
			StartWorldMap("SeasonWorld", "Worlds");
			// Worked swipes: 100 pixels to the right stays on SeasonWorld, 300 to the right turns
			// to HomeWorld, and 300 to the left comes back.
			Swipe(400, 450, 500);
			Assert.Equal("SeasonWorld", TextOf("ribbonText"));
			Swipe(200, 500);
			Assert.Equal("HomeWorld", TextOf("ribbonText"));
			Swipe(500, 300, 200);
			Assert.Equal("SeasonWorld", TextOf("ribbonText"));
		}
	}
}

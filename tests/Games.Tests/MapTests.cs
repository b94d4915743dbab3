/*
 * Drives the Map scene through Host calls and checks which objects are active and what they say,
 * against server data loaded from named folders. Ui resolves "parent/child" names and wraps the
 * scene and tutorial checks that these tests and the lobby tests share. StartMap resets the map's
 * static session state before the scene starts, because statics outlive the previous test in the
 * same process. ButtonsOpened then advances frames past the buttons' opening animation, which
 * several assertions about areas need. Server.Last reads what the game sent, so tests check both
 * the screen and the requests.
 */
using System.Reflection;
using Fabric.Answers;
using GameServer;
using Monster.IAP;
using Monster.Map;
using Monster.Utils;
using PlayerApp;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

using static Games.Tests.Ui;

namespace Games.Tests
{
	/// <summary>The screens' objects by name: "parent/child" reaches a child of the object of that name.</summary>
	public static class Ui
	{
		public static GameObject Find(string path)
		{
			// Splits at the first slash only: "BuyLives/popup" gives the root "BuyLives" and the
			// child "popup", while "a/b/c" leaves "b/c" for Transform.Find, which walks it as a
			// path below a.
			string[] names = path.Split(new[] { '/' }, 2);
			GameObject g = Host.Find(names[0]);
			// With no slash the named object itself is returned; Transform.Find returns null for a
			// missing child, so reading gameObject then throws instead of returning null.
			return names.Length == 1 ? g : g.transform.Find(names[1]).gameObject;
		}
		public static bool Active(string path) { return Find(path).activeSelf; }
		/// <summary>
		/// Expects a UI Text on the object; without one GetComponent gives null and reading text
		/// fails.
		/// </summary>
		public static string TextOf(string path) { return Find(path).GetComponent<Text>().text; }
		/// <summary>
		/// Runs frames for up to two seconds until the active scene has that name, and returns
		/// false if it has not changed by then.
		/// </summary>
		public static bool SceneIs(string name) { return Engine.RunUntil(() => SceneManager.GetActiveScene().name == name, 2f); }
		/// <summary>
		/// bool.ToString stores "True" or "False", capitalised.
		/// </summary>
		public static void Tutorial(bool finished) { PlayerPrefs.SetString(Constants.FINISHED_TUTORIAL, finished.ToString()); }
	}

	public class MapTests
	{
		/// <summary>The map of the data in these folders, as its response has filled it; the map's session flags cleared.</summary>
		public static Server StartMap(bool finishedTutorial, params string[] folders)
		{
			Server server = TestServer.Start(folders);
			// Clears the analytics events recorded so far, so Assert.Contains on Answers.Events
			// sees only this test's events.
			Answers.Events.Clear();
			// These flags are statics and survive the previous test; they are reset before
			// Harness.Start so the new scene reads fresh values.
			MapView.ShownStrongTutorial = false;
			MapView.IsTutorialEnd = false;
			// The private statics are reached by reflection; -1 clears the chosen area, so an area
			// left open by an earlier test is not reopened, as the present test shows a kept
			// selection doing.
			typeof(MapView).GetField("selectedRoom", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1);
			typeof(MapView).GetField("NewWorldTutorial", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			Harness.Start("Map");
			// Written after the scene has started but before any of the frames below run.
			Ui.Tutorial(finishedTutorial);
			// An empty worldName means the map's data has not been applied yet; two seconds of
			// frames are allowed for it.
			Assert.True(Engine.RunUntil(() => TextOf("worldName") != "", 2f));
			return server;
		}

		/// <summary>The buttons' opening animation ends: its clip's event (showButtonEvent, Player's scene table) shows the monsters.</summary>
		private static void ButtonsOpened()
		{
			// 1.1 seconds of frames let the clip reach its event; the checks on
			// disabledButtonCovers, strongWarnings and a reopened gameSelect come only after it.
			Engine.Run(1.1f);
		}

		[Fact]
		public void TheMapShowsItsAreasMissionsAndBossAndAnAreaOpensItsPractise()
		{
			StartMap(true, "Map");
			// With the Map data the bridge is still broken, mission progress shows as a fraction
			// or OK!, and the boss door is locked.
			Assert.True(Active("brokenBridge") && !Active("fixedBridge"));
			Assert.Equal("1/2", TextOf("missionParts1/progress"));
			Assert.Equal("OK!", TextOf("missionParts4/progress"));
			Assert.True(Active("buttonLock") && !Active("finalUnlockButtonShadow") && !Active("doorButton"));
			ButtonsOpened();
			// Only once the animation has ended: area 1 is covered, area 2 shows a strong warning
			// and area 0 none.
			Assert.True(Active("disabledButtonCovers1") && Active("strongWarnings2") && !Active("strongWarnings0"));

			Host.Call("HomeWorld.SelectArea", "0");
			Assert.True(Active("gameSelect"));
			Assert.Equal("001", TextOf("detailsMonsterName"));
			// attack 57, speed 5.0 and hp 800 give 5, 8 and 4 pips
			Assert.True(Active("detailsMonsterAtk4") && !Active("detailsMonsterAtk5"));
			Assert.True(Active("detailsMonsterSpd7") && !Active("detailsMonsterSpd8"));
			Assert.True(Active("detailsMonsterHp3") && !Active("detailsMonsterHp4"));
			Assert.True(Active("detailsGameStages1") && !Active("detailsGameStages0"));
			Assert.Equal("hiddencount", TextOf("practiseGameNames1"));
			// Entry 1 shows and entry 3 is hidden, so this area lists fewer than four practise
			// games.
			Assert.True(Active("practiseGames1") && !Active("practiseGames3"));
			Assert.Empty(Engine.Errors);

			// Opening practise and then choosing entry 1 loads the Game scene.
			Host.Call("MapView.OpenPractise");
			Host.Call("MapButtons.OnSelectPractise", "1");
			Assert.True(Ui.SceneIs("Game"));
			// Reads the private static qtype of Core.Boss.Loader to check that the chosen practise
			// game's type reached the Game scene.
			Assert.Equal("hiddencount", typeof(Core.Boss.Loader).GetField("qtype", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
		}

		[Fact]
		public void TheMatchmakerTakesTheOpenAreasRoomAndTheButtonsLeadToTheOtherScreens()
		{
			StartMap(true, "Map");
			ButtonsOpened();
			// Area 3 maps to room-4, so the room token is not the area index.
			Host.Call("HomeWorld.SelectArea", "3");
			Host.Call("MapView.StartMatchmaker");
			Assert.True(Ui.SceneIs("Lobby"));
			Assert.Equal("room-4", Monster.Lobby.Lobby.MatchmakingToken);

			// Each pair is a MapButtons method and the scene it has to load.
			foreach (string[] button in new[] { new[] { "OnClickMap", "WorldMap" }, new[] { "OnClickItems", "Lab" }, new[] { "OnClickBook", "MonsterCollection" }, new[] { "OnClickBack", "UserSelect" } })
			{
				// Every button leaves the Map, so the map is started again before each one.
				StartMap(true, "Map");
				Host.Call("MapButtons." + button[0]);
				Assert.True(Ui.SceneIs(button[1]));
			}
		}

		[Fact]
		public void APresentIsMarkedSeenAndTheAreaLeftOpenReopensOnTheNextVisit()
		{
			Server server = StartMap(true, "Present", "Map");
			ButtonsOpened();
			Assert.True(Active("presentPopup"));
			Assert.Equal("A gift", TextOf("presentText"));
			Host.Call("MapButtons.OnClickPresentClose");
			Assert.True(Engine.RunUntil(() => !Active("presentPopup"), 1f));
			// Closing the popup reports the present as seen, by its id.
			Assert.Equal("7", server.Last("seen_present")["present"]);

			Host.Call("HomeWorld.SelectArea", "3");
			// Reloads the Map without StartMap, so the selection of area 3 is not reset;
			// Engine.Step lets the scene swap happen before waiting for the new map's data.
			MonsterSceneLoader.Instance.Replace(Monster.Utils.Scene.Map);
			Engine.Step();
			Assert.True(Engine.RunUntil(() => TextOf("worldName") != "", 2f));
			// The kept area reopens only after the buttons' animation, not as soon as the map is
			// filled.
			Assert.False(Active("gameSelect"));
			ButtonsOpened();
			Assert.True(Active("gameSelect"));
			Assert.Equal("003", TextOf("detailsMonsterName"));
		}

		[Fact]
		public void TheBackKeyClosesWhatIsOpenThenLeavesForUserSelect()
		{
			StartMap(true, "Map");
			ButtonsOpened();
			Host.Call("MapView.OpenBoss");
			Host.Call("HomeBoss.OnViewMissions");
			// Each back press closes the topmost open layer: the mission screen, then the mission
			// view, then gameSelect; with nothing open it leaves for UserSelect.
			TestServer.PressBack();
			Assert.False(Active("missionScreen"));
			TestServer.PressBack();
			Assert.False(Active("missionView"));
			Host.Call("HomeWorld.SelectArea", "0");
			TestServer.PressBack();
			Assert.False(Active("gameSelect"));
			TestServer.PressBack();
			Assert.True(Ui.SceneIs("UserSelect"));
		}

		[Fact]
		public void AStrongMonsterShowsItsExtraStrengthAndItsTutorialOnlyOnce()
		{
			Server server = StartMap(true, "Map");
			ButtonsOpened();
			Host.Call("HomeWorld.SelectArea", "2");
			Assert.True(Active("detailsStrongWarning"));
			// 1.5 seconds let the strong pips and the tutorial appear.
			Engine.Run(1.5f);
			// attack 30 against 61: pips 3 to 5 are the strong monster's
			Assert.True(Active("detailsStrongMonsterAtk3") && Active("detailsStrongMonsterAtk5") && !Active("detailsStrongMonsterAtk6") && !Active("detailsStrongMonsterAtk2"));
			Assert.True(Engine.RunUntil(() => Active("strongMonsterTutorial1"), 1f));
			// Two presses step through the strong tutorial and close it, which drops the dark
			// background and reports it to the server.
			Host.Call("NewWorld.OnStrongTutorial");
			Host.Call("NewWorld.OnStrongTutorial");
			Assert.False(Active("darkBackground"));
			Assert.True(Engine.RunUntil(() => server.Last("worlds/seen_strong_tutorial") != null, 1f));

			// Reopening the same area in this session shows the strong pips again but, after the
			// same wait, no darkened tutorial.
			Host.Call("MapView.CloseGameDetails");
			Host.Call("HomeWorld.SelectArea", "2");
			Assert.True(Active("detailsStrongMonsterAtk5"));
			Engine.Run(1.5f);
			Assert.False(Active("darkBackground"));
		}

		[Fact]
		public void WithNoLivesLeftTheAreasAndTheBossAreClosedUntilLivesAreBought()
		{
			Server server = StartMap(true, "NoLives", "Map");
			ButtonsOpened();
			Host.Call("HomeWorld.SelectArea", "0");
			// With no lives an area opens the game-over popup instead of its details, and the boss
			// start shows noLivesPopup while the scene stays Map.
			Assert.True(Active("gameOverPopup") && !Active("gameSelect"));
			Host.Call("MapView.OpenBoss");
			Host.Call("HomeBoss.OnStartBoss");
			Assert.True(Active("noLivesPopup"));
			Assert.Equal("Map", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void LivesAreBoughtThroughTheStoreOnlyWhenItApproves()
		{
			Server server = StartMap(true, "NoLives", "Map");
			ButtonsOpened();
			Host.Call("BuyLives.OpenPopup");
			// Before the purchaser is initialised, opening the popup requests no life options.
			Engine.Run(0.1f);
			Assert.Null(server.Last("payments/life_options"));

			// InitializePurchasing is a coroutine, so it is started on the purchaser to run across
			// frames.
			Purchaser.Instance.StartCoroutine(Purchaser.Instance.InitializePurchasing());
			Assert.True(Engine.RunUntil(() => Purchaser.Instance.IsInitialized(), 1f));
			Host.Call("BuyLives.OpenPopup");
			Assert.True(Engine.RunUntil(() => Active("BuyLives/popup"), 1f));
			Assert.Equal("ｘ5", TextOf("buttonPrefab(Clone)/label"));
			Assert.Equal("¥0", TextOf("buttonPrefab(Clone)/price"));

			// Without store approval the buy fails: lives stay at 00 and a Purchase event with
			// success false is logged.
			Host.Call("BuyLifeButton.OnBuy");
			Engine.Run(1f);
			Assert.Equal("00", TextOf("specialLives"));
			Assert.Contains(Answers.Events, e => e.Name == "Purchase" && !(bool)e.Attributes["success"]);

			// TestApproves is static, so the finally block resets it even if the buy throws, and
			// later tests run unapproved.
			UnityPurchasing.TestApproves = true;
			try
			{
				Host.Call("BuyLifeButton.OnBuy");
				Engine.Run(1f);
			}
			finally { UnityPurchasing.TestApproves = false; }
			Assert.False(Active("BuyLives/popup"));
			// Five bought lives, shown with two digits; the area now opens its details.
			Assert.Equal("05", TextOf("specialLives"));
			Host.Call("HomeWorld.SelectArea", "0");
			Assert.True(Active("gameSelect") && !Active("gameOverPopup"));
		}

		[Fact]
		public void TheDailyBonusCountsTheDaysCoinsUpToTheTotalThenShowsTheMonsters()
		{
			StartMap(true, "DailyBonus", "Map");
			Assert.True(Active("dailyBonus"));
			Host.Call("DailyBonus.OnOk");
			// Three seconds let the stamps and the coin count run: stamp index 6 is reached and
			// the total reads 117.
			Engine.Run(3f);
			Assert.True(Active("todayStamps6") && Active("doneStamps6") && Active("thanks"));
			Assert.Equal("117", TextOf("totalCoinText"));

			// The second OK closes the popup, after which the total reads 120.
			Host.Call("DailyBonus.OnOk");
			Assert.True(Engine.RunUntil(() => !Active("dailyBonus"), 5f));
			Assert.Equal("120", TextOf("totalCoinText"));
			ButtonsOpened();
			// the monsters come out of the roulette, the last one after the longest spin
			Assert.True(Engine.RunUntil(() => Active("strongWarnings2"), 10f));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void TheBossUnlockWaitsForEveryMissionAndEnoughCoins()
		{
			StartMap(true, "MissionsDone", "Map");
			Assert.Equal("playtype_mission", TextOf("titles1"));
			Assert.Equal("support", TextOf("missionParts3/missionName"));
			// With every mission done the lock is gone; the unlock still waits on coins.
			Assert.False(Active("buttonLock"));
			// 50 coins of the 100 asked
			Assert.True(Active("finalUnlockButtonShadow"));
			Assert.Equal("50", TextOf("unlockPopupTotalCoins"));
		}

		[Fact]
		public void TheBossIsUnlockedForItsCoinsOnceTheServerAgrees()
		{
			Server server = StartMap(true, "Map");
			ButtonsOpened();
			Host.Call("MapView.OpenBoss");
			Host.Call("HomeBoss.OnViewMissions");
			Host.Call("MissionView.OnUnlock");
			Assert.True(Active("unlockPopup"));
			Host.Call("MissionView.OnConfirmUnlock");
			// Up to 12 seconds for the unlock request and the unlocked message.
			Assert.True(Engine.RunUntil(() => Active("unlockedMessage"), 12f));
			Assert.Equal("HomeWorld", server.Last("worlds/unlock_boss")["world"]);
			// Both the boss's and the world's map objects switch to the fixed bridge.
			Assert.True(Active("HomeWorld-Boss(Clone)/fixedBridge") && Active("HomeWorld(Clone)/fixedBridge"));
			Host.Call("MissionView.OnMessageRead");
			// After the message has been read, the door button replaces the mission icon.
			Assert.True(Active("doorButton") && !Active("missionIcon"));
		}

		[Fact]
		public void ANewWorldIsAnnouncedThenItsWeaponIsChosenOnTheNextVisit()
		{
			Server server = StartMap(true, "NewWorld", "Map");
			ButtonsOpened();
			Assert.True(Engine.RunUntil(() => Active("letsGoButton"), 1f));
			Host.Call("NewWorld.OnContinueTutorial");
			Assert.True(Engine.RunUntil(() => Active("newWorldTutorial/yellowArrow"), 1f));

			// Reloads the map as the next visit; Engine.Step lets the scene swap happen.
			MonsterSceneLoader.Instance.Replace(Monster.Utils.Scene.Map);
			Engine.Step();
			Assert.True(Engine.RunUntil(() => TextOf("worldName") != "", 2f));
			// the world's number is announced before the buttons open
			Assert.Equal("WORLD-1", TextOf("bannerText"));
			ButtonsOpened();
			Assert.True(Engine.RunUntil(() => Active("selectUnlockableTutorial"), 2f));
			Host.Call("NewWorld.OnContinueUnlockables");
			Assert.Equal("bow", TextOf("unlockableTitles1"));
			Host.Call("NewWorld.SelectUnlockable", "1");
			Assert.True(Engine.RunUntil(() => Active("confirmButtons"), 1f));
			// Confirming sends worlds/unlock_world with the world and the chosen weapon, bow.
			Host.Call("NewWorld.Confirm");
			Assert.True(Engine.RunUntil(() => Active("finishUnlockableButton"), 5f));
			Assert.Equal("bow", server.Last("worlds/unlock_world")["weapon"]);
			Assert.Equal("HomeWorld", server.Last("worlds/unlock_world")["world"]);

			Host.Call("NewWorld.OnFinishUnlock");
			// Finishing the unlock shows the new icon within ten seconds.
			Assert.True(Engine.RunUntil(() => Active("newIcon"), 10f));
		}
	}
}

/*
 * Drives the player app's tutorials through the test harness: the new user's story with the king,
 * the map tutorial that carries on through the lobby into the first battle, and the battle
 * tutorial itself. Each test starts a server over chosen ServerData folders and starts a scene. It
 * then alternates Host.Call on UI handlers with Engine.RunUntil waits on objects becoming active
 * or texts changing, and a wait that returns false fails the test. Some tests restart the server
 * part way, so later requests read other folders. The checks on Engine.Errors at the end catch any
 * error logged along the way.
 */
using GameServer;
using Monster.Map;
using Monster.Utils;
using PlayerApp;
using UnityEngine;
using Xunit;

using static Games.Tests.Ui;

namespace Games.Tests
{
	public class TutorialTests
	{
		/// <summary>The new user's tutorial up to the king's words after the name and the clothes.</summary>
		private static void StartNewUserTutorial()
		{
			// The server is started, and the game's URL set to it, before the scene starts, so any
			// request the scene makes at start goes to it.
			TestServer.Start("Base");
			Harness.Start("NewUser");
			Ui.Tutorial(false);
			// The king's text starts with tutorialWelcome and goes on after a color tag, so only
			// that start is compared.
			Assert.True(Engine.RunUntil(() => Active("kingButton"), 4f));
			Assert.StartsWith("tutorialWelcome<color=black>", TextOf("kingText"));
			// The first click hides the king's panel so the name can be typed; confirming the name
			// brings the panel and its button back.
			Host.Call("NewUserTutorial.OnKingClick");
			Assert.False(Active("kingPanel"));
			Host.TypeText("nameInput", "Mika");
			Host.Call("NameInput.OnNameOk");
			Assert.True(Active("kingPanel") && Active("kingButton"));
			Host.Call("NewUserTutorial.OnKingClick");
			Host.Call("PlayerCreator.OnPlayerFinished");
			// After the player creator finishes, the king's button is awaited again, then one more
			// second passes before the clothes text is checked.
			Assert.True(Engine.RunUntil(() => Active("kingButton"), 2f));
			Engine.Run(1f);
			Assert.StartsWith("tutorialClothes<color=black>", TextOf("kingText"));
			// After this click the prologue panel is open, which is the state every caller of this
			// method starts from.
			Host.Call("NewUserTutorial.OnKingClick");
			Assert.True(Active("prologuePanel"));
		}

		[Fact]
		public void TheNewUsersTutorialTellsTheStoryThenOpensTheWorldMap()
		{
			StartNewUserTutorial();
			// The prologue plays on by itself for up to 40 seconds, until the king comes back with
			// the ninth prologue line and the panel is gone.
			Assert.True(Engine.RunUntil(() => Active("kingButton"), 40f));
			Assert.False(Active("prologuePanel"));
			Assert.StartsWith("tutorialPrologue9", TextOf("kingText"));
			Assert.Empty(Engine.Errors);
			Host.Call("NewUserTutorial.OnKingClick");
			Assert.True(Ui.SceneIs("WorldMap"));

			// The server is restarted over the Worlds folder, so the world map's next requests
			// read world data.
			TestServer.Start("Worlds");
			Assert.True(Engine.RunUntil(() => Active("tutorialPane"), 2f));
			Assert.True(Active("yellowArrow"));
			// While the tutorial points at the first island, the island is a child of the tutorial
			// pane.
			Assert.Same(Host.Find("tutorialPane").transform, Host.Find("islands0").transform.parent);
			Host.Call("WorldMap.OnSelect");
			Assert.True(Ui.SceneIs("Map"));
		}

		[Fact]
		public void SkippingTheStoryGoesToTheKingsLastWords()
		{
			StartNewUserTutorial();
			// Skip closes the prologue at once, and ten seconds later the king shows the skip line
			// instead of the ninth prologue line.
			Host.Call("NewUserTutorial.Skip");
			Assert.False(Active("prologuePanel"));
			Engine.Run(10f);
			Assert.StartsWith("tutorialSkip", TextOf("kingText"));
			Host.Call("NewUserTutorial.OnKingClick");
			Assert.True(Ui.SceneIs("WorldMap"));
		}

		[Fact]
		public void TheMapTutorialLeadsToTheFirstBattleThenEndsAfterItAndIsSaved()
		{
			// The last folder lies outside ServerData and is reached by a relative path, so it
			// answers only what the earlier folders lack.
			Server server = MapTests.StartMap(false, "Map", "Tutorial", "Lobby", "../GameServerData");
			Assert.Equal("WORLD-1", TextOf("bannerText"));
			// The navigation buttons stay hidden while the map tutorial runs and only appear after
			// its last step.
			Assert.False(Active("nagivationButtons0"));
			Assert.True(Engine.RunUntil(() => Active("mapTutorial/screenButton"), 5f));
			Assert.Equal("tutorialMap1", TextOf("infoText"));
			Host.Call("MapTutorial.OnScreenClick");
			Assert.True(Engine.RunUntil(() => Active("mapTutorial/yellowArrow"), 1f));
			Assert.Same(Host.Find("mapTutorial").transform, Host.Find("buttonAnimators0").transform.parent);

			// Selecting area 0, which the tutorial points at, moves the tutorial on to its third
			// text.
			Host.Call("HomeWorld.SelectArea", "0");
			Assert.True(Engine.RunUntil(() => Active("mapTutorial/screenButton"), 2f));
			Assert.Equal("tutorialMap3", TextOf("infoText"));
			Host.Call("MapTutorial.OnScreenClick");
			// The first click opens the difficulty popup, and the next one moves to the fifth text
			// with the start button placed under the tutorial.
			Assert.True(Active("difficultyPopup"));
			Host.Call("MapTutorial.OnScreenClick");
			Assert.Equal("tutorialMap5", TextOf("infoText"));
			Assert.Same(Host.Find("mapTutorial").transform, Host.Find("startButton").transform.parent);
			Host.Call("MapView.StartMatchmaker");
			Assert.True(Ui.SceneIs("Lobby"));
			// The matchmaking token is TUTORIAL here, and the lobby then matches the player alone.
			Assert.Equal("TUTORIAL", Monster.Lobby.Lobby.MatchmakingToken);
			// the lobby's tutorial begins: no way out while it runs
			Assert.True(Engine.RunUntil(() => Active("lobbyTutorial/screenButton"), 3f));
			Assert.Equal("tutorialLobby1", TextOf("lobbyTutorial/infoText"));
			Assert.False(Active("cancelButton"));
			// matched alone: the arrow to the game buttons (the monster's games differ), then to the weapons
			Host.Call("LobbyTutorial.OnScreenClick");
			Assert.False(Active("lobbyTutorial/screenButton"));
			// Up to 20 seconds are allowed for the match before the fourth lobby text shows.
			Assert.True(Engine.RunUntil(() => Active("lobbyTutorial/yellowArrow"), 20f));
			Assert.Equal("tutorialLobby4", TextOf("lobbyTutorial/infoText"));
			// Loading game 1 hides the arrow, and the weapon popup follows within ten seconds.
			Host.Call("Lobby.LoadGame", "1");
			Assert.False(Active("lobbyTutorial/yellowArrow"));
			Assert.True(Engine.RunUntil(() => Active("weaponPopup"), 10f));
			Assert.Equal("tutorialLobby5", TextOf("lobbyTutorial/infoText"));
			Host.Call("Lobby.SelectWeapon");
			Assert.True(Engine.RunUntil(() => Active("lobbyTutorial/screenButton"), 5f));
			Assert.False(Active("weaponPopup"));
			Assert.Equal("tutorialLobby7", TextOf("lobbyTutorial/infoText"));
			// one more click starts the battle, which takes up the tutorial
			Host.Call("LobbyTutorial.OnScreenClick");
			// Two things are needed here: the Game scene is active, and the server has recorded a
			// socket/loaded request.
			Assert.True(Engine.RunUntil(() => Ui.SceneIs("Game") && server.Last("socket/loaded") != null, 10f));
			Assert.True(Engine.RunUntil(() => Active("gameTutorial/popup1"), 10f));

			// the tutorial's battle won, back to the map
			TestServer.Start("DailyBonus", "Map");
			// The server now answers from DailyBonus first, then Map. Setting IsTutorialEnd before
			// replacing the scene makes the map run the tutorial's last part, and the step lets
			// the new scene start.
			MapView.IsTutorialEnd = true;
			MonsterSceneLoader.Instance.Replace(Monster.Utils.Scene.Map);
			Engine.Step();
			Assert.True(Engine.RunUntil(() => TextOf("worldName") != "", 2f));
			// the buttons open; their clip's event leads on to the tutorial's end
			Assert.True(Engine.RunUntil(() => Active("mapTutorial/screenButton"), 4f));
			Assert.Equal("tutorialLast1", TextOf("infoText"));
			Host.Call("MapTutorial.OnScreenClick");
			Assert.Equal("tutorialLast2", TextOf("infoText"));
			Host.Call("MapTutorial.OnScreenClick");
			Assert.Equal("tutorialLast3", TextOf("infoText"));
			Host.Call("MapTutorial.OnScreenClick");
			// The last click stores the text true under FINISHED_TUTORIAL and shows both the
			// navigation buttons and the daily bonus.
			Assert.Equal("true", PlayerPrefs.GetString(Constants.FINISHED_TUTORIAL));
			Assert.True(Active("nagivationButtons0") && Active("dailyBonus"));

			Engine.Run(3f);
			// The bonus is accepted after three seconds, the new icon may take up to 15 seconds,
			// and by then IsTutorialEnd has been cleared.
			Host.Call("DailyBonus.OnOk");
			Assert.True(Engine.RunUntil(() => Active("newIcon"), 15f));
			Assert.False(MapView.IsTutorialEnd);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void TheTutorialsBattleTeachesSavingAttackingAndTheBossAttackThenEndsIt()
		{
			// The count game is started directly, without the map and lobby that lead to it in the
			// other test.
			Harness.StartGame("count", true);
			Assert.True(Engine.RunUntil(() => Active("gameTutorial/popup1"), 2f));
			// a wrong answer with no gem stored: the mistake box, which one click closes
			BattleTests.Answer(2);
			Assert.True(Engine.RunUntil(() => Active("gameTutorial/infoBoxMiss"), 5f));
			Host.Call("GameTutorial.OnScreenClick");
			Assert.False(Active("gameTutorial/infoBoxMiss"));
			// Answer 3 moves on to the second popup and hides the first.
			BattleTests.Answer(3);
			Assert.True(Engine.RunUntil(() => Active("gameTutorial/popup2"), 5f));
			Assert.False(Active("gameTutorial/popup1"));
			Host.Call("GameTutorial.OnScreenClick");
			Assert.True(Engine.RunUntil(() => Active("gameTutorial/yellowArrow3"), 2f));
			// The answer given after SaveAttack is stored, and the Attack call at the fifth arrow
			// spends what was stored.
			Host.Call("BossView.SaveAttack");
			BattleTests.Answer(3);
			Assert.True(Engine.RunUntil(() => Active("gameTutorial/popup4"), 5f));
			Host.Call("GameTutorial.OnScreenClick");
			Assert.True(Engine.RunUntil(() => Active("gameTutorial/yellowArrow5"), 2f));
			Host.Call("BossView.Attack");

			// the server takes the two answers' saved points (20 of the monster's 100 hp) off the boss's gauge, then answers the boss's attack
			Assert.True(Engine.RunUntil(() => Active("gameTutorial/infoBox6"), 5f));
			// Worked numbers: 100 hp less the 20 stored points leaves 80, which shows up as the
			// gauge's preferred width of 80. The two values are compared to 3 decimal places.
			Assert.Equal(80, Ui.Find("hpGague/remainingHealth").GetComponent<UnityEngine.UI.LayoutElement>().preferredWidth, 3);
			Host.Call("GameTutorial.OnScreenClick");
			Assert.True(Engine.RunUntil(() => Active("gameTutorial/popup7"), 2f));
			// The boss's attack plays out for up to 30 seconds before the ninth box shows.
			Assert.True(Engine.RunUntil(() => Active("gameTutorial/infoBox9"), 30f));
			Host.Call("GameTutorial.OnScreenClick");
			Assert.True(Engine.RunUntil(() => Active("gameTutorial/popup10"), 2f));
			Host.Call("GameTutorial.OnScreenClick");
			Assert.True(Engine.RunUntil(() => Active("gameTutorial/infoBox11"), 2f));
			Host.Call("GameTutorial.OnScreenClick");
			// Once the eleventh box is closed, the tutorial object itself is inactive, not just
			// its parts.
			Assert.False(Host.Find("gameTutorial").activeSelf);

			// the boss's second attack takes the team's hp: the results lead back to the map, whose tutorial ends it
			MapView.IsTutorialEnd = false;
			// Up to 70 seconds are allowed for the boss's second attack and the result screens.
			Assert.True(Engine.RunUntil(() => Active("allResultsContinue"), 70f));
			Host.Call("BossView.OnContinueFromAllResults");
			Assert.True(Engine.RunUntil(() => Active("userResultsContinue"), 5f));
			Host.Call("BossView.OnContinueFromUserResults");
			Assert.True(MapView.IsTutorialEnd);
			Assert.True(Ui.SceneIs("Map"));
			Assert.Empty(Engine.Errors);
		}
	}
}

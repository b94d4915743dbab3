using Core.Boss;
using GameServer;
using Monster.Utils;
using Monster.HTTP;
using Lobby = Monster.Lobby.Lobby;
using PlayerApp;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Games.Tests
{
	/// <summary>Matchmaking, the lobby and the battle socket, with a second player (Peer) on the stand-in's relay.</summary>
	public class LobbyTests
	{
		private static Server StartServer()
		{
			Server server = TestServer.Start("Lobby", "../GameServerData");
			Harness.Start("None");
			PlayerPrefs.SetString(Constants.USER_TOKEN, "aki");
			PlayerPrefs.SetString(Constants.FINISHED_TUTORIAL, "true");
			return server;
		}

		/// <summary>The lobby as the Map's StartMatchmaker opens it, waiting in the queue of that room.</summary>
		private static Server StartLobby(string room, string extraData = null)
		{
			Server server = StartServer();
			Lobby.MatchmakingToken = room;
			Lobby.ExtraData = extraData;
			Host.Start("Lobby");
			Sent(server, "socket/join_queue");
			return server;
		}

		/// <summary>The last request or socket message of that path, once it has come.</summary>
		private static System.Collections.Generic.Dictionary<string, string> Sent(Server server, string path)
		{
			Assert.True(Engine.RunUntil(() => server.Last(path) != null, 5f), "no " + path);
			return server.Last(path);
		}

		private static bool InScene(string name) { return SceneManager.GetActiveScene().name == name; }

		[Fact]
		public void TwoPlayersAreMatchedChooseTheirWeaponsAndTheBattleLoads()
		{
			Server server = StartLobby("woods-1");
			Assert.True(Engine.RunUntil(() => Host.Find("userOutfits0").activeSelf, 5f));
			Assert.False(Host.Find("userOutfits1").activeSelf);

			Peer ken = new Peer("ken", "MatchmakingChannel", "woods-1");
			ken.Send("join_queue");
			string room = ken.Await("ready")["room_token"].Get<string>();
			ken = new Peer("ken", "GameChannel", room);
			ken.Send("login");
			Assert.Equal(0L, ken.Await("usersready")["aki"].Get<long>());
			// The monster's stat pips: its hp of 1500 shows seven.
			Assert.True(Engine.RunUntil(() => Host.Find("monsterHp6").activeSelf, 5f));
			Assert.False(Host.Find("monsterHp7").activeSelf);
			ken.Send("animation_ready");
			ken.Send("select_game", "game_num", 1);

			// Aki's own game comes with the one type of the monster; the weapon panel opens on the first weapon.
			Assert.Equal("sword_lv1", ken.Await("weaponchanged", 20f)["weapon"].Get<string>());
			Assert.Equal("0", server.Last("socket/select_game")["game_num"]);
			Assert.True(Engine.RunUntil(() => Host.Find("weaponSelectPanel").activeSelf, 5f));
			Host.Call("Lobby.SwitchWeapon", "true");
			Host.Call("Lobby.SelectWeapon");
			Assert.Equal("axe", Sent(server, "socket/select_weapon")["weapon"]);
			// Ken's bubble types its dots until he takes his weapon, then shows its text again.
			GameObject kensBubbleText = Host.Find("bubbles0").transform.Find("text").gameObject;
			Assert.False(kensBubbleText.activeSelf);
			ken.Send("change_weapon", "weapon", "bow_lv1");
			ken.Send("select_weapon", "weapon", "bow");

			JsonNode start = ken.Await("start");
			Assert.True(Engine.RunUntil(() => kensBubbleText.activeSelf, 1f));
			Assert.Equal("axe_lv1", start["weapons"]["aki"].Get<string>());
			Assert.Equal("count", start["qtypes"]["ken"].Get<string>());
			Assert.True(Engine.RunUntil(() => InScene("Game") && server.Last("socket/loaded") != null, 10f));
			Assert.IsNotType<PractiseModel>(Harness.Model());
			ken.Send("loaded");
			ken.Await("go");
			Assert.Empty(Engine.Errors);
		}

		/// <summary>Alone in the queue: the update ten seconds on starts the match with no one else, and the battle loads.</summary>
		private static void AloneInBattle()
		{
			Server server = StartLobby("woods-1");
			Assert.True(Engine.RunUntil(() => Host.Find("weaponSelectPanel").activeSelf, 40f));
			Assert.NotNull(server.Last("socket/update"));
			Host.Call("Lobby.SelectWeapon");
			Assert.True(Engine.RunUntil(() => InScene("Game") && Harness.Model() is BossModel && server.Last("games/start") != null, 20f));
		}

		[Fact]
		public void APlayerAloneFightsTheBossAndARightAnswersAttackHitsIt()
		{
			AloneInBattle();
			LayoutElement bossHp = Ui.Find("hpGague/remainingHealth").GetComponent<LayoutElement>();
			float full = bossHp.preferredWidth;
			BattleTests.Answer(3);
			Assert.True(Engine.RunUntil(() => Ui.Active("gems0"), 5f));
			Host.Call("BossView.Attack");
			Assert.True(Engine.RunUntil(() => bossHp.preferredWidth < full, 5f));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void ATeamWhoseHpTheBossTakesLosesTheBattleAndSeesItsResults()
		{
			AloneInBattle();
			// the boss's second attack takes the lone player's 100 hp (57 each)
			Assert.True(Engine.RunUntil(() => Ui.Active("niceTryMessage"), 60f));
			// one result, the player's own, and the coins of their rewards
			Assert.True(Engine.RunUntil(() => Ui.Active("allResultsContinue"), 5f));
			Assert.Equal("Aki", Ui.TextOf("resultPanels0/playerName"));
			Assert.False(Ui.Active("resultPanels1"));
			Assert.Equal("15", Ui.TextOf("gemCount"));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void LeavingTheQueueReturnsToTheMap()
		{
			StartLobby("woods-1");
			Host.Call("Matchmaker.Back");
			Assert.True(Engine.RunUntil(() => InScene("Map"), 3f));
		}

		[Fact]
		public void TheSocketRelaysQueuesWhileDownTimesOutRetriesAndCancels()
		{
			Server server = StartServer();
			BattleSocket socket = BattleSocket.Instance;
			bool connected = false, failed = false, recovered = false;
			JsonNode hello = null;
			float serverTime = 0;
			socket.OnErrorEvent = () => failed = true;
			socket.OnRecoverEvent = () => recovered = true;
			socket.Connect(() => connected = true, "GameChannel", "room-9");
			socket.AddOnRecMsg("hello", m => hello = m);
			socket.AddOnTimeUpdate((time, attack) => serverTime = time);
			Peer ken = new Peer("ken", "GameChannel", "room-9");
			Assert.True(Engine.RunUntil(() => connected, 5f));

			// A message with a time sets the battle's clock.
			ken.Send("hello", "time", 42.5);
			Assert.True(Engine.RunUntil(() => hello != null, 5f));
			Assert.Equal("ken", hello["user"].Get<string>());
			Assert.Equal(42.5f, serverTime);
			socket.SendPackage(new BattleSocket.Data { message = "wave" });
			Assert.Equal("aki", ken.Await("wave")["user"].Get<string>());

			// Without pings the link times out: the overlay offers a retry, and what is sent meanwhile waits.
			server.Pinging = false;
			ErrorPopup popup = Harness.Find<ErrorPopup>("ErrorOverlay(Clone)");
			Assert.True(Engine.RunUntil(() => popup.gameObject.activeSelf, 12f));
			Assert.True(failed && Host.Find("retryButton").activeSelf);
			Sent(server, "report_websocket_error");
			socket.SendPackage(new BattleSocket.Data { message = "late" });
			Engine.Run(0.5f);
			Assert.Null(ken.Got("late"));

			server.Pinging = true;
			Host.Call("ErrorPopup.OnRetry");
			ken.Await("late");
			Assert.True(Engine.RunUntil(() => recovered, 5f));

			server.Pinging = false;
			Assert.True(Engine.RunUntil(() => popup.gameObject.activeSelf, 12f));
			Host.Call("ErrorPopup.OnCancel");
			Assert.True(Engine.RunUntil(() => InScene("Map"), 3f));
		}

		[Fact]
		public void TheDebugScreenFillsTheMonsterAndStartsTheLobbyAsMaster()
		{
			Server server = StartServer();
			Host.Start("Debug");
			Assert.True(Engine.RunUntil(() => Harness.Find<InputField>("hpInput").text != "", 5f));
			Assert.Equal(2, Harness.Find<Dropdown>("monsterDropdown").options.Count);
			Assert.Equal("57", Harness.Find<InputField>("atkInput").text);
			Harness.Find<Dropdown>("monsterDropdown").value = 1;
			Host.Call("DebugLoader.OnSelect", "1");
			Host.TypeText("hpInput", "900");
			Host.Call("DebugLoader.OnGo");
			Assert.Equal("043,900,80,5", Sent(server, "socket/join_queue")["extraData"]);
		}

		[Fact]
		public void TheLoadingScreenHopsItsLettersAndTheDinoJumpsWithTheFourth()
		{
			Harness.Start("None");
			MonsterSceneLoader.Instance.LoadingMain(true);
			Transform dino = Host.Find("dino").transform, fourth = Host.Find("letters3").transform;
			Assert.True(Engine.RunUntil(() => fourth.localPosition.y == 15, 1f));
			Assert.Equal(49, dino.localPosition.y);
			Assert.Equal(0, Host.Find("letters2").transform.localPosition.y);
			Engine.Run(0.2f);
			Assert.Equal(34, dino.localPosition.y);
			Assert.Equal(15, Host.Find("letters4").transform.localPosition.y);
		}
	}
}

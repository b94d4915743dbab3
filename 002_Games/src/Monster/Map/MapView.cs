/*
 * Builds the world map screen. Start reads the selected world from prefs ("HomeWorld" if none is
 * stored), creates its world view and requests "map?world=…". A cancelled request sends the player
 * back to user selection. Otherwise it copies the response into fields, passes it to the world
 * view, buttons and mission view, then starts exactly one intro: the tutorial end, the welcome
 * animation, the daily bonus or the plain buttons. ShowMonsters reveals the monsters and picks at
 * most one follow-up action. The static NewWorldTutorial and selectedRoom outlive this component,
 * so a later map load can resume the new-world flow or reopen the last room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Monster.HTTP;
using Monster.Lobby;
using Monster.Utils;
using Core.Boss;

namespace Monster.Map
{
	public class MapView : MonoBehaviour
	{
		[SerializeField] private Text worldName;
		[SerializeField] private MissionView missionView;
		[SerializeField] private MapButtons mapButtons;
		[SerializeField] private DailyBonus dailyBonus;
		[SerializeField] private GameObject gameSelect;
		[SerializeField] private GameObject gameOverPopup;
		[SerializeField] private GameObject gameSelectContents;
		[SerializeField] private GameObject practiseSelect;
		[SerializeField] private NewWorld newWorld;

		private World selectedWorld;
		private int selectedWorldNum;
		private AbstractWorld abstractWorld;
		private JsonNode mapData;
		private string roomToken;
		private bool gameOver;
		private string swordLevel;
		private int shieldLevel;
		private bool isTutorial;
		/// <summary>
		/// Static so the new-world prompt state carries over when the map scene is loaded again.
		/// </summary>
		private static bool NewWorldTutorial;
		/// <summary>
		/// -1 means no room is open. Any other value is an index into the map's "places" array,
		/// reopened by ShowMonsters.
		/// </summary>
		private static int selectedRoom = -1;
		private bool isNewBoss;
		private bool missionCleared;

		public static bool ShownStrongTutorial;
		public static bool IsTutorialEnd;

		IEnumerator Start()
		{
			selectedWorld = WorldFactory.GetWorld(PlayerPrefs.GetString(Constants.SELECTED_WORLD, "HomeWorld"));
			abstractWorld = WorldFactory.GetAbstractWorld(selectedWorld, transform);
			abstractWorld.transform.SetAsFirstSibling();

			AndroidEscape.Instance.SetAction(null);

			var manager = WWWManager.Instance;
			yield return manager.SendData(null, "map?world=" + selectedWorld.ToString());
			if (manager.Cancelled())
			{
				MonsterSceneLoader.Instance.Replace(Scene.UserSelect);
				yield break;
			}
			mapData = manager.GetResponse();

			// Static and OR-ed, so once the server reports the warning it stays true for the rest
			// of the process.
			ShownStrongTutorial = ShownStrongTutorial || mapData["strong_warning"].Get<bool>();

			worldName.text = I2.Loc.LocalizationManager.GetTranslation(mapData["name"].Get<string>());
			swordLevel = "sword_lv" + mapData["sword_level"].Get<string>();
			shieldLevel = (int)mapData["shield_level"].Get<long>();
			// "num" arrives as a string. Convert.ToInt16 throws if it is not a number or falls
			// outside the short range.
			selectedWorldNum = Convert.ToInt16(mapData["num"].Get<string>());
			isNewBoss = mapData["new_boss"].Get<bool>();

			
			abstractWorld.SetMapView(this);
			abstractWorld.SetData(mapData);

			int dailyCount = Convert.ToInt16(mapData["daily_count"].Get<long>());
			int specialCount = Convert.ToInt16(mapData["special_count"].Get<long>());
			// Out of plays only when both counters are zero or below. For example, 0 daily and 2
			// special still leaves the map playable.
			gameOver = (dailyCount <= 0 && specialCount <= 0);

			mapButtons.SetPlayerInfo(dailyCount, specialCount,
										Convert.ToInt16(mapData["user_level"].Get<long>()),
										Convert.ToInt16(mapData["time"].Get<long>()));


			missionCleared = missionView.SetUp(selectedWorld, mapData, abstractWorld, gameOver);
			abstractWorld.SetMissionsCleared(missionCleared);

			// The tutorial counts as active while the stored finished flag parses as false.
			isTutorial = !Convert.ToBoolean(PlayerPrefs.GetString(Constants.FINISHED_TUTORIAL));
			if (isTutorial)
			{
				mapButtons.SetTutorial(abstractWorld, IsTutorialEnd);
			}

			MonsterSceneLoader.Instance.LoadingMain(false);
			AudioManager.Instance.PlayBGM(Const.AudioName.BGM_MAP, 0);

			// Intro priority: the tutorial end first, then the welcome animation while a tutorial
			// or the new-world flow is pending. The daily bonus runs only when "logins" holds an
			// object.
			if (IsTutorialEnd)
			{
				mapButtons.ShowTutorialEnd();
			}
			else if (isTutorial || NewWorldTutorial)
			{
				mapButtons.StartWelcomeAnimation(selectedWorldNum);
			}
			else if (mapData["logins"].obj != null)
			{
				ShowDailyBonus();
			}
			else
			{
                mapButtons.ShowButtons(false);
            }
		}

		public void ShowDailyBonus()
		{
			dailyBonus.gameObject.SetActive(true);
            // Passes the login streak count, the bonus coins and the current coin total, each
            // narrowed from long to int.
            StartCoroutine(dailyBonus.StartAnimation((int)mapData["logins"]["count"].Get<long>(), (int)mapData["logins"]["coins"].Get<long>(), (int)mapData["coins"].Get<long>()));
		}

		public void OpenBoss()
		{
			missionView.gameObject.SetActive(true);
		}

		public void OnDailyBonusFinished()
		{
			// At the tutorial end the monsters are shown directly, skipping the roulette.
			if (IsTutorialEnd)
			{
                StartCoroutine(ShowMonsters(true, false));
			}
			else
			{
				mapButtons.ShowButtons(true);
            }
		}

		/// <param name="showRoulette">If showRoulette is false, simply show the monsters without animation.</param>
		public IEnumerator ShowMonsters(bool showRoulette, bool newWorldTutorialFinished = false)
		{
			// While the new-world flow is pending, the flag is cleared and the unlockables
			// sequence runs instead. Nothing else in this method executes.
			if (NewWorldTutorial)
			{
				NewWorldTutorial = false;
				StartCoroutine(newWorld.StartUnlockables(selectedWorld.ToString()));
				yield break;
			}
			if (showRoulette)
			{
				yield return abstractWorld.ShowRoulette();
			}
			else
			{
				abstractWorld.ShowMonsters();
			}
			abstractWorld.ActivateButtons();

			// Only the first present in the list is offered.
			if (mapData["presents"].Count != 0)
			{
				mapButtons.ShowPresentPopup(mapData["presents"][0]["message"].Get<string>(), mapData["presents"][0]["id"].Get<long>().ToString());
			}

			// Follow-ups are exclusive. A boss badge has priority, then the new-world prompt, then
			// reopening the remembered room.
			if (IsTutorialEnd || (missionCleared && isNewBoss))
			{
				IsTutorialEnd = false;
				missionView.TurnOnBossNewIcon();
			}
			else if (mapData["new_world"].Get<bool>())
			{
				if (newWorldTutorialFinished)
				{
					missionView.TurnOnBossNewIcon();
				}
				else
				{
					// Setting the flag makes the next ShowMonsters call, and the next Start, take
					// the new-world branch.
					NewWorldTutorial = true;
					StartCoroutine(newWorld.PromptNewWorld());
				}
			}
			else if (selectedRoom != -1)
			{
				OpenGameDetails(selectedRoom);
			}
		}

		public void OpenGameDetails(int areaNumber)
		{
			// With no plays left the game-over popup opens and selectedRoom stays unchanged.
			if (gameOver)
			{
				gameOverPopup.SetActive(true);
				AndroidEscape.Instance.SetAction(CloseGameOver);
			}
			else
			{
				// Remembered so that returning to the map can reopen this room's details.
				selectedRoom = areaNumber;
				var node = mapData["places"][areaNumber];
				roomToken = node["room_token"].Get<string>();
				mapButtons.SetGameDetails(node["monster"], selectedWorldNum);
				gameSelect.SetActive(true);

				if (!isTutorial)
				{
					AndroidEscape.Instance.SetAction(CloseGameDetails);
				}
			}
		}

		public void CloseGameDetails()
		{
			// Cleared so that later visits do not reopen the closed room.
			selectedRoom = -1;
			gameSelect.SetActive(false);
			AndroidEscape.Instance.SetAction(mapButtons.OnClickBack);
		}
		public void CloseGameOver()
		{
			gameOverPopup.SetActive(false);
			AndroidEscape.Instance.SetAction(mapButtons.OnClickBack);
		}

		public void OpenPractise()
		{
			gameSelectContents.SetActive(false);
			practiseSelect.SetActive(true);

			AndroidEscape.Instance.SetAction(ClosePractise);
		}
		public void ClosePractise()
		{
			practiseSelect.SetActive(false);
			gameSelectContents.SetActive(true);

			AndroidEscape.Instance.SetAction(CloseGameDetails);
		}

		public void StartPractise(string qtype)
		{
			MonsterSceneLoader.Instance.LoadingMain(true);
			// Builds a one-player practice game as a dictionary, serialises it and parses it back
			// into a JsonNode for Loader.SetGame. The token "user" ties the qtypes, weapons and
			// user entries together, and the shield and sword levels come from the map response.
			var data = new Dictionary<string, object>();
			data.Add("qtypes", new Dictionary<string, string>() { { "user", qtype } });
			data.Add("stage", "1");
			var users = new List<Dictionary<string, object>>();
			var user = new Dictionary<string, object>();
			//Fake User, easier to hard code the data here so no need to care about updates in the future
			user.Add("id", 0);
			user.Add("token", "user");
			user.Add("name", PlayerPrefs.GetString(Constants.USER_NAME));
			user.Add("user_num", 0);
			user.Add("face", PlayerPrefs.GetString(Constants.USER_FACE));
			user.Add("eye", PlayerPrefs.GetString(Constants.USER_EYES));
			user.Add("clothes", PlayerPrefs.GetString(Constants.USER_CLOTHES));
			user.Add("hat", PlayerPrefs.GetString(Constants.USER_HAT));
			user.Add("hatcolor", PlayerPrefs.GetString(Constants.USER_COLOR));
			user.Add("shield_level", shieldLevel);
			users.Add(user);
			data.Add("users", users);
			data.Add("monsterid", "042");
			data.Add("bossatktime", 15.11);
			data.Add("world", "HomeWorld");
			data.Add("area", "Woods");
			data.Add("weapons", new Dictionary<string, string>() { { "user", swordLevel } });
			data.Add("time_limit", 60);
			var json = MiniJSON.Json.Serialize(data);
			Loader.SetGame(JsonNode.Parse(json), "user", true);

			MonsterSceneLoader.Instance.Replace(Scene.Game);
		}

		public void StartMatchmaker()
		{
			selectedRoom = -1;
			// Until the tutorial is finished, the lobby receives "TUTORIAL" instead of the
			// selected room's token.
			Lobby.Lobby.MatchmakingToken = System.Convert.ToBoolean(PlayerPrefs.GetString(Constants.FINISHED_TUTORIAL)) ? roomToken : "TUTORIAL";
			MonsterSceneLoader.Instance.LoadingMain(true);
			MonsterSceneLoader.Instance.Replace(Scene.Lobby);
		}

		public void OnLivesAdded()
		{
			gameOver = false;
			missionView.OnAddLives();
		}

		public int WorldId()
		{
			return selectedWorldNum;
		}
	}
}

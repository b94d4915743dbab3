/*
 * Drives the boss-unlock panel. SetUp must run before the panel is first enabled, because OnEnable
 * uses the world view stored there. It reads the coin total, creates the boss view and fills three
 * missions into five rows: two rows each for the first two missions and one for the third. The
 * unlock button stays locked until all three missions are complete. Each popup sets the Android
 * back action to its own close method, and the matching close method puts the previous one back.
 * Confirming an unlock posts "worlds/unlock_boss". Only when that call succeeds does the flash
 * animation reveal the boss.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Monster.HTTP;
using Monster.Utils;

namespace Monster.Map
{
	public class MissionView : MonoBehaviour
	{
		[SerializeField] private GameObject missionScreen;
		[SerializeField] private Text[] titles;
		[SerializeField] private MissionPart[] missionParts;
		[SerializeField] private Text coinCount;
		[SerializeField] private GameObject unlockButton;
		[SerializeField] private GameObject lockedPopup;
		[SerializeField] private GameObject buttonLock;
		[SerializeField] private GameObject unlockPopup;
		[SerializeField] private Text unlockMessage;
		[SerializeField] private Text unlockPopupTotalCoins;
		[SerializeField] private Text unlockPopupCoinCount;
		[SerializeField] private ButtonAnimator finalUnlockButton;
		[SerializeField] private GameObject finalUnlockButtonShadow; //Used when user has few coins
		[SerializeField] private GameObject blackFlash;
		[SerializeField] private Image whiteFlash;
		[SerializeField] private GameObject unlockedMessage;
		[SerializeField] private GameObject unlockedInfoBox;
		[SerializeField] private GameObject noLivesPopup;

		AbstractWorld abstractWorld;
		private AbstractBoss abstractBoss;
		private string room_token;
		private World world;
		private int coinCost;
		private int totalCoins;
		private bool missionsCleared;
		/// <summary>
		/// Captured on enable so OnBack can restore whatever back action was active before the
		/// panel opened.
		/// </summary>
		System.Action lastAction;
		private bool gameOver;
		
		void OnEnable()
		{
			abstractWorld.ToggleNewIcon(false);
			lastAction = AndroidEscape.Instance.GetAction();
			AndroidEscape.Instance.SetAction(OnBack);
		}

		public bool SetUp(World world, JsonNode jsonNode, AbstractWorld abstractWorld, bool gameOver)
		{
			this.abstractWorld = abstractWorld;
			this.world = world;
			this.gameOver = gameOver;

			totalCoins = (int)jsonNode["coins"].Get<long>();
			abstractBoss = WorldFactory.GetAbstractBoss(world, transform);
			abstractBoss.transform.SetAsFirstSibling();
			abstractBoss.SetMissionView(this);

			// The fifth "places" entry (index 4) is the boss room. Its token is used by SelectBoss
			// and its played flag is passed to the boss view.
			room_token = jsonNode["places"][4]["room_token"].Get<string>();
			bool bossUnlocked = jsonNode["missions"]["clear"].Get<bool>();
			abstractBoss.SetUp(bossUnlocked, jsonNode["places"][4]["played"].Get<bool>());

			//Mission 1 - Star monster and individual monster mission

			var missionNode = jsonNode["missions"]["mission1"];
			var completedMission1 = MonsterMission(missionNode, titles[0], missionParts[0], missionParts[1]);

			//Mission 2 - Varies between weapons, playtypes, or star monster and more
			missionNode = jsonNode["missions"]["mission2"];
			var type = missionNode["kind"].Get<string>();
			var completedMission2 = false;
			// Kind "kill2" uses the monster layout and "playtype" the play-type layout. Any other
			// kind falls through to the weapon layout.
			if (type == "kill2")
			{
				completedMission2 = MonsterMission(missionNode, titles[1], missionParts[2], missionParts[3]);
			}
			else if (type == "playtype")
			{
				completedMission2 = PlayTypeMission(missionNode, titles[1], missionParts[2], missionParts[3]);
			}
			else
			{
				completedMission2 = WeaponMission(missionNode, titles[1], missionParts[2], missionParts[3]);
			}

			//Mission 3 - Kill X monsters and all monster types
			missionNode = jsonNode["missions"]["mission3"];
			// The third mission uses a single row that counts "completed" against "times".
			var number = (int)missionNode["times"].Get<long>();
			titles[2].text = I2.Loc.LocalizationManager.GetTranslation("killany_mission").Replace("COUNT", number.ToString());
			var completedMission3 = missionParts[4].Set(null,
										I2.Loc.LocalizationManager.GetTranslation("killedtypes_mission"),
										(int)missionNode["completed"].Get<long>(),
										number);

			coinCost = (int)jsonNode["missions"]["coins"].Get<long>();
			coinCount.text = coinCost.ToString();
			unlockPopupCoinCount.text = coinCost.ToString();
			unlockPopupTotalCoins.text = totalCoins.ToString();
			// The lock stays while any mission is incomplete. For example, two of three done still
			// shows the lock.
			buttonLock.SetActive(!completedMission1 || !completedMission2 || !completedMission3);
			// Example: a cost of 300 with 250 coins shows the shadow and makes the final button
			// non-interactable.
			finalUnlockButtonShadow.SetActive((totalCoins < coinCost));
			finalUnlockButton.Interactable((totalCoins >= coinCost), 1);

			unlockButton.SetActive(!bossUnlocked);
			// Returns whether the boss is already unlocked. MapView keeps this as its
			// missionCleared flag.
			return bossUnlocked;
		}

       public void OnAddLives()
		{
			gameOver = false;
		}

		private bool MonsterMission(JsonNode node, Text title, MissionPart missionPart1, MissionPart missionPart2)
		{
			// Both rows share the same target count "times".
			var number = (int)node["times"].Get<long>();
			title.text = I2.Loc.LocalizationManager.GetTranslation("kill2_mission").Replace("COUNT", number.ToString());

			var monsterFactory = new MonsterFactory(node["monster1"].Get<string>());
			var finishedFirst = missionPart1.Set(
											monsterFactory.GetIcon(),
											monsterFactory.GetName(),
											(int)node["completed1"].Get<long>(),
											number);

			monsterFactory = new MonsterFactory(node["monster2"].Get<string>());
			var finishedSecond = missionPart2.Set(
											monsterFactory.GetIcon(),
											monsterFactory.GetName(),
											(int)node["completed2"].Get<long>(),
											number);
			
			return finishedFirst && finishedSecond;
		}

		private bool PlayTypeMission(JsonNode node, Text title, MissionPart missionPart1, MissionPart missionPart2)
		{
			var number = (int)node["times"].Get<long>();
			title.text = I2.Loc.LocalizationManager.GetTranslation("playtype_mission").Replace("COUNT", number.ToString());

			var type = node["type1"].Get<string>();
			// Play-type icons use the "_mission" suffix. If the sprite is missing, Resources.Load
			// returns null and the row keeps its previous icon.
			var icon = Resources.Load<Sprite>("Boss/AttackTypes/" + type + "_mission");
			var playtype = I2.Loc.LocalizationManager.GetTranslation(type);
			var finishedFirst = missionPart1.Set(
										icon,
										playtype,
										(int)node["completed1"].Get<long>(),
										number);

			type = node["type2"].Get<string>();
			icon = Resources.Load<Sprite>("Boss/AttackTypes/" + type + "_mission");
			playtype = I2.Loc.LocalizationManager.GetTranslation(type);
			var finishedSecond = missionPart2.Set(
										icon,
										playtype,
										(int)node["completed2"].Get<long>(),
										number);

			return finishedFirst && finishedSecond;
		}

		private bool WeaponMission(JsonNode node, Text title, MissionPart missionPart1, MissionPart missionPart2)
		{
			var number = (int)node["times"].Get<long>();
			title.text = I2.Loc.LocalizationManager.GetTranslation("weapon_mission").Replace("COUNT", number.ToString());

			var type = node["type1"].Get<string>();
			// Weapon icons are loaded by the bare type name, with no suffix.
			var icon = Resources.Load<Sprite>("Boss/Weapons/" + type);
			var weapon = I2.Loc.LocalizationManager.GetTranslation(type);
			var finishedFirst = missionPart1.Set(
										icon,
										weapon,
										(int)node["completed1"].Get<long>(),
										number);

			type = node["type2"].Get<string>();
			icon = Resources.Load<Sprite>("Boss/Weapons/" + type);
			weapon = I2.Loc.LocalizationManager.GetTranslation(type);
			var finishedSecond = missionPart2.Set(
										icon,
										weapon,
										(int)node["completed2"].Get<long>(),
										number);

			return finishedFirst && finishedSecond;
		}

		public void TurnOnBossNewIcon()
		{
			abstractWorld.ToggleNewIcon(true);
		}

		public void OnBack()
		{
			gameObject.SetActive(false);
			AndroidEscape.Instance.SetAction(lastAction);
		}

		public void OnViewMissions()
		{
			missionScreen.SetActive(true);
			AndroidEscape.Instance.SetAction(OnCloseMissions);
		}

		public void OnCloseMissions()
		{
			missionScreen.SetActive(false);
			AndroidEscape.Instance.SetAction(OnBack);
		}

		public void OnLockPress()
		{
			lockedPopup.SetActive(true);
			AndroidEscape.Instance.SetAction(OnClosePopup);
		}

		public void OnUnlock()
		{
			unlockMessage.text = I2.Loc.LocalizationManager.GetTranslation("Unlock" + world.ToString());
			unlockPopup.SetActive(true);
			missionScreen.SetActive(false);
			AndroidEscape.Instance.SetAction(OnCloseUnlock);
		}
		public void OnCloseUnlock()
		{
			unlockPopup.SetActive(false);
			missionScreen.SetActive(true);
			AndroidEscape.Instance.SetAction(OnCloseMissions);
		}

		public void OnConfirmUnlock()
		{
			StartCoroutine(SendUnlock());
		}

		IEnumerator SendUnlock()
		{
			// Back is disabled while the request is in flight.
			AndroidEscape.Instance.SetAction(null);
			MonsterSceneLoader.Instance.LoadingSub(true);
			var manager = WWWManager.Instance;
			var data = new Dictionary<string, string>();
			data.Add("world", world.ToString());
			yield return manager.SendData(data, "worlds/unlock_boss");
			var result = manager.GetResponse();
			MonsterSceneLoader.Instance.LoadingSub(false);

			// The animation runs only when the request was not cancelled and the response's error
			// flag is false. Otherwise only the overlay is hidden and the popup stays open.
			if (!manager.Cancelled() && !result["error"].Get<bool>())
			{
				StartCoroutine(AnimateUnlock());
			}
		}
		/// <summary>
		/// Sequence: a white overlay appears and the black flash blinks with shortening gaps. The
		/// white then fades in over 1.2 s, the boss is swapped while the screen is fully white, and
		/// the white fades out. About a second later the unlocked message appears.
		/// </summary>
		IEnumerator AnimateUnlock()
		{
			MonsterSceneLoader.Instance.LoadingSub(true);
			yield return new WaitForSeconds(0.5f);
			MonsterSceneLoader.Instance.LoadingSub(false);
			unlockButton.SetActive(false);
			abstractBoss.HideButtons();
			whiteFlash.gameObject.SetActive(true);
			unlockPopup.SetActive(false);
			yield return new WaitForSeconds(0.75f);
			AudioManager.Instance.PlaySE(Const.AudioName.SE_BOSS_UNLOCK);
			blackFlash.SetActive(true);
			yield return new WaitForSeconds(0.15f);
			blackFlash.SetActive(false);
			yield return new WaitForSeconds(0.75f);
			blackFlash.SetActive(true);
			yield return new WaitForSeconds(0.15f);
			blackFlash.SetActive(false);
			yield return new WaitForSeconds(0.75f);
			blackFlash.SetActive(true);
			yield return new WaitForSeconds(0.15f);
			blackFlash.SetActive(false);
			yield return new WaitForSeconds(0.15f);
			blackFlash.SetActive(true);
			yield return new WaitForSeconds(0.1f);
			blackFlash.SetActive(false);
			yield return new WaitForSeconds(0.15f);
			blackFlash.SetActive(true);
			yield return new WaitForSeconds(0.1f);
			blackFlash.SetActive(false);
			yield return new WaitForSeconds(0.15f);
			blackFlash.SetActive(true);
			yield return new WaitForSeconds(0.1f);
			blackFlash.SetActive(false);
			yield return new WaitForSeconds(0.15f);
			blackFlash.SetActive(true);
			// iTween calls UpdateFade by name on this object each frame with the interpolated
			// colour, so the method must keep its name and signature.
			iTween.ValueTo(gameObject,
				iTween.Hash(
					"from", Color.clear,
					"to", Color.white,
					"time", 1.2f,
					"onupdate", "UpdateFade",
					"onupdatetarget", gameObject
				)
			);
			yield return new WaitForSeconds(1.2f);
			blackFlash.SetActive(false);
			// Done at full white so the change of boss view is hidden from the player.
			abstractBoss.OnUnlock();
			abstractWorld.SetMissionsCleared(true);
			iTween.ValueTo(gameObject,
				iTween.Hash(
					"from", Color.white,
					"to", Color.clear,
					"time", 0.5f,
					"onupdate", "UpdateFade",
					"onupdatetarget", gameObject
				)
			);
			yield return new WaitForSeconds(1f);
			unlockedMessage.SetActive(true);
			unlockedInfoBox.SetActive(true);
			whiteFlash.gameObject.SetActive(false);
		}

		public void OnMessageRead()
		{
			unlockedMessage.SetActive(false);
			unlockedInfoBox.SetActive(false);
			// Sets the boss view up again as unlocked and not yet played.
			abstractBoss.SetUp(true, false);
			AndroidEscape.Instance.SetAction(OnBack);
		}

		private void UpdateFade(Color color)
		{
			whiteFlash.color = color;
		}

		public void OnClosePopup()
		{
			lockedPopup.SetActive(false);
			AndroidEscape.Instance.SetAction(OnCloseMissions);
		}

		public void SelectBoss()
		{
			// With no lives left, a popup opens. Its back action closes the popup and then hands
			// back to OnCloseMissions.
			if (gameOver)
			{
				noLivesPopup.SetActive(true);
				AndroidEscape.Instance.SetAction(() => {
					noLivesPopup.SetActive(false);
					AndroidEscape.Instance.SetAction(OnCloseMissions);
				});
				return;
			}
			// The boss room token is handed to the lobby before the lobby scene loads.
			Lobby.Lobby.MatchmakingToken = room_token;
			MonsterSceneLoader.Instance.LoadingMain(true);
			MonsterSceneLoader.Instance.Replace(Scene.Lobby);
		}

		private Sprite GetAttackType(string type)
		{
			return Resources.Load<Sprite>("Boss/AttackTypes/" + type);
		}
	}
}

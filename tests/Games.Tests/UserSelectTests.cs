/*
 * Tests the user select screen and what it opens: choosing, creating and deleting users, news,
 * settings for social links, push, volume and the contact form, buying a slot, and the sound
 * sampler. Most tests begin with StartUserSelect, which restarts the server over Base data, clears
 * the recorded Answers events and waits for the slots to show. The tests then call UI handlers and
 * check both the screen and the last form the server received for a path, through server.Last.
 * Values the game keeps across scenes are read back from PlayerPrefs.
 */
using System;
using System.Linq;
using Fabric.Answers;
using GameServer;
using Monster.IAP;
using Monster.UserSelect;
using Monster.Utils;
using PlayerApp;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

using static Games.Tests.Ui;

namespace Games.Tests
{
	public class UserSelectTests
	{
		/// <summary>The user select screen once every slot has appeared.</summary>
		private static Server StartUserSelect()
		{
			Server server = TestServer.Start("Base");
			// Events from earlier tests are cleared, so the SignUp checks only see this test's
			// events.
			Answers.Events.Clear();
			Harness.Start("UserSelect");
			// The object is looked up once before the wait, so each poll reads that same object.
			GameObject slotsShown = Find("notificationObject");
			Assert.True(Engine.RunUntil(() => slotsShown.activeSelf, 5f));
			return server;
		}

		[Fact]
		public void TheUsersFillTheirSlotsAndTheChosenOneOpensTheMap()
		{
			Server server = StartUserSelect();
			// With Base data, slots 0 and 2 hold users, slot 1 is free, and slots 3 and 5 are
			// locked.
			Assert.Equal("Aki", TextOf("userSelectButtons0/userName"));
			Assert.True(Active("newButtons1"));
			Assert.Equal("Ken", TextOf("userSelectButtons2/userName"));
			Assert.True(Active("lockedButtons3") && Active("lockedButtons5"));

			Host.Call("UserSelect.OnSelected", "2");
			Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Map", 2f));
			// The select request carries the slot number, and the token returned for it is saved
			// in PlayerPrefs.
			Assert.Equal("2", server.Last("users/select_user")["usernum"]);
			Assert.Equal("user-1", PlayerPrefs.GetString(Constants.USER_TOKEN));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void DeletingTheFirstListedUserSendsItsSlotNumber()
		{
			Server server = StartUserSelect();
			Host.Call("UserSelect.OnSettings");
			Host.Call("UserSelect.OnRemoveUser");
			// The delete list is numbered on its own: its button 0 is Ken, who sits in slot 2, so
			// the request sends 2 rather than 0.
			Assert.Equal("Ken", TextOf("deleteUserButtons0/userName"));
			Host.Call("UserSelect.OnUserToDeleteSelected", "0");
			Host.Call("UserSelect.OnConfirmDelete");
			Host.Call("UserSelect.OnLastConfirmDelete");
			Assert.True(Engine.RunUntil(() => Active("goodbyePanel"), 1f));
			Assert.Equal("2", server.Last("users/delete")["usernum"]);
			Assert.Equal("Ken", TextOf("goodbyeUser/userName"));
		}

		[Fact]
		public void OpeningTheNewsMarksEveryArticleRead()
		{
			Server server = StartUserSelect();
			// Two articles are new. Opening the news stores both ids as 1,2 and fetches the second
			// article's image.
			Assert.Equal("+2", TextOf("newNewsCount"));
			Host.Call("NewsView.OpenNews");
			Engine.Run(0.1f);
			Assert.True(Active("newsView/view"));
			Assert.False(Active("newNewsIcon"));
			Assert.Equal("1,2", PlayerPrefs.GetString(Constants.NEWS_IDS));
			Assert.NotNull(server.Last("news/2.png"));

			// Selecting an article opens a popup, and the back key closes it.
			Find("imageNewsPrefab(Clone)").GetComponent<NewsArticle>().OnSelect();
			Assert.True(Active("newsView/popup"));
			TestServer.PressBack();
			Assert.False(Active("newsView/popup"));

			// Reloading the scene and waiting for a second UserSelect in the scene history shows
			// that the articles stay marked read.
			MonsterSceneLoader.Instance.Replace(Monster.Utils.Scene.UserSelect);
			Assert.True(Engine.RunUntil(() => SceneManager.History.Count(s => s == "UserSelect") == 2 && Active("notificationObject"), 5f));
			Assert.False(Active("newNewsIcon"));
		}

		[Fact]
		public void SettingsLinkLineAndUnlinkGoogle()
		{
			Server server = StartUserSelect();
			Host.Call("UserSelect.OnSettings");
			Engine.Step();
			// Slot 1 of the social icons is Google, which starts out linked; slot 2 is LINE.
			Assert.True(Active("snsActiveIcons1"));
			// SNS_ACCOUNT supplies the account, line-5, that the add_sns request then carries. It
			// is cleared in finally even if the wait fails.
			Environment.SetEnvironmentVariable("SNS_ACCOUNT", "line-5");
			try
			{
				Host.Call("GeneralSettings.OnLine");
				Assert.True(Engine.RunUntil(() => Active("snsActiveIcons2"), 1f));
			}
			finally { Environment.SetEnvironmentVariable("SNS_ACCOUNT", null); }
			Assert.Equal("line-5", server.Last("accounts/add_sns")["token"]);

			Host.Call("GeneralSettings.OnGoogle");
			// Tapping a service that is already linked asks whether to remove it instead of
			// linking it again.
			Assert.True(Active("settings/removeSnsPopup"));
			Host.Call("GeneralSettings.OnRemoveSns");
			Assert.True(Engine.RunUntil(() => !Active("snsActiveIcons1"), 1f));
			Assert.Equal("google", server.Last("accounts/remove_sns")["type"]);
			// Both changes are logged as SignUp events: method names the service, and the
			// attributes hold an Add or a Remove key.
			Assert.Contains(Answers.Events, e => e.Name == "SignUp" && (string)e.Attributes["method"] == "line" && e.Attributes.ContainsKey("Add"));
			Assert.Contains(Answers.Events, e => e.Name == "SignUp" && (string)e.Attributes["method"] == "google" && e.Attributes.ContainsKey("Remove"));

			// the transfer of another account replaces this one
			Host.TypeText("idInput", "ID2");
			Host.TypeText("passInput", "PW2");
			// The transfer logs in with the other account's id and returns the game to the Start
			// scene.
			Host.Call("GeneralSettings.OnMigrate");
			Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Start", 1f));
			Assert.Equal("ID2", server.Last("accounts/login")["migrate_id"]);
		}

		[Fact]
		public void AUserSlotIsBoughtWhenTheStoreApproves()
		{
			StartUserSelect();
			// The purchaser is started by hand and awaited before the popup opens, so the popup
			// can show prices.
			Purchaser.Instance.StartCoroutine(Purchaser.Instance.InitializePurchasing());
			Assert.True(Engine.RunUntil(() => Purchaser.Instance.IsInitialized(), 1f));
			Host.Call("BuyUser.OpenPopup");
			Assert.True(Engine.RunUntil(() => Active("BuyUser/popup"), 1f));
			Assert.Equal("¥0", TextOf("BuyUser/prices0"));
			Assert.False(Active("BuyUser/buttons1"));
			Assert.True(Active("lockedButtons3"));

			// TestApproves lets the purchase go through. It is reset in finally even if the call
			// throws.
			UnityPurchasing.TestApproves = true;
			try
			{
				Host.Call("BuyUser.OnBuy", "0");
				Engine.Run(1.5f);
			}
			finally { UnityPurchasing.TestApproves = false; }
			Assert.False(Active("BuyUser/popup"));
			// Worked count: one purchase turns locked slots 3 and 4 into new slots, while slot 5
			// stays locked.
			Assert.True(Active("newButtons3") && Active("newButtons4"));
			Assert.False(Active("lockedButtons4"));
			Assert.True(Active("lockedButtons5"));
		}

		[Fact]
		public void SettingsKeepTheVolumesAndSwitchNotifications()
		{
			Server server = StartUserSelect();
			Host.Call("UserSelect.OnSettings");
			Engine.Step();
			Assert.Equal("v1.0.0", TextOf("versionNumber"));
			// Typing 0.5 into the slider saves that volume under the BGM key at once.
			Host.TypeText("bgmSlider", "0.5");
			Assert.Equal(0.5f, PlayerPrefs.GetFloat(Const.PlayerPrefsKey.BGM_VOLUME_KEY));

			Host.Call("GeneralSettings.TogglePushNotifications", "true");
			// Switching push on sends register_push with provider android. Switching it off sends
			// remove_push with the device's token and stores False as text.
			Assert.True(Engine.RunUntil(() => server.Last("register_push") != null, 1f));
			Assert.Equal("android", server.Last("register_push")["provider"]);
			Host.Call("GeneralSettings.TogglePushNotifications", "false");
			Assert.True(Engine.RunUntil(() => server.Last("remove_push") != null, 1f));
			Assert.Equal(UTNotifications.Manager.DeviceToken, server.Last("remove_push")["token"]);
			Assert.True(Active("pushButtons1"));
			Assert.Equal("False", PlayerPrefs.GetString(Constants.ENABLE_NOTIFICATIONS));
		}

		[Fact]
		public void TheContactFormRefusesABadAddressSendsAGoodOneAndIsEmptyWhenReopened()
		{
			Server server = StartUserSelect();
			Host.Call("UserSelect.OnSettings");
			Host.Call("GeneralSettings.ToggleContact");
			Engine.Step();
			Host.TypeText("nameField", "Aki");
			// This address is refused with the inquiryError text in the error popup.
			Host.TypeText("emailField", "aki at example");
			Host.TypeText("bodyField", "Hello");
			Host.TypeText("typeDropdown", "1");
			Host.Call("InquiryController.OnClickSendBtn");
			Assert.True(Active("InquiryController/errorPopup"));
			Assert.Equal("inquiryError", TextOf("InquiryController/errorMessage"));

			Host.TypeText("emailField", "aki@example.jp");
			Host.Call("InquiryController.OnClickSendBtn");
			Assert.True(Engine.RunUntil(() => Active("InquiryController/donePopup"), 1f));
			Assert.Equal("aki@example.jp", server.Last("contact")["mail"]);
			// The dropdown value typed as 1 reaches the server as a label text, not as a number.
			Assert.Equal("その他", server.Last("contact")["kind"]);
			Assert.Equal("Hello", server.Last("contact")["message"]);

			// Closing and reopening the form empties it and hides the done popup.
			Host.Call("GeneralSettings.ToggleContact");
			Host.Call("GeneralSettings.ToggleContact");
			Assert.Equal("", Find("emailField").GetComponent<InputField>().text);
			Assert.False(Active("InquiryController/donePopup"));
		}

		[Fact]
		public void TheSamplerPlaysEffectsWhileHeld()
		{
			StartUserSelect();
			GameObject sampler = Find("SeSampler");
			// Holding the pointer down for 1.1 seconds plays the answer effect. After the pointer
			// leaves and two more seconds pass, no source holds the first attack clip.
			ExecuteEvents.Execute(sampler, new PointerEventData(), ExecuteEvents.pointerDownHandler);
			Engine.Run(1.1f);
			AudioSource[] sources = AudioManager.Instance.GetComponents<AudioSource>();
			Assert.Contains(sources, s => s.isPlaying && s.clip.name == Const.AudioName.SE_ANSWER);

			ExecuteEvents.Execute(sampler, new PointerEventData(), ExecuteEvents.pointerExitHandler);
			Engine.Run(2f);
			Assert.DoesNotContain(AudioManager.Instance.GetComponents<AudioSource>(), s => s.clip != null && s.clip.name == Const.AudioName.SE_ATTACK_1);
		}

		[Fact]
		public void ANewUserIsNamedDressedAndCreatedInTheChosenSlot()
		{
			Server server = StartUserSelect();
			// FINISHED_TUTORIAL is True here, while the tutorial test below sets False and sees
			// the tutorial object.
			PlayerPrefs.SetString(Constants.FINISHED_TUTORIAL, "True");
			Host.Call("UserSelect.OnCreate", "1");
			Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "NewUser", 1f));
			Engine.Step();
			// The OK button only becomes active once a name has been typed.
			Assert.False(Active("nameOkButtonActive"));
			Host.TypeText("nameInput", "Mika");
			Assert.True(Active("nameOkButtonActive"));
			Host.Call("NameInput.OnNameOk");
			Assert.True(Active("playerCreator"));
			Engine.Step();
			// The skin change with false and the hat colour change with true lead to face 06 and
			// hatcolor 02 in the form, and the other parts stay at 01.
			Host.Call("PlayerCreator.ChangeSkinColor", "false");
			Host.Call("PlayerCreator.ChangeHatColor", "true");
			Host.Call("PlayerCreator.OnPlayerFinished");

			Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "UserSelect", 1f));
			var form = server.Last("users/create");
			// The form's values are read in a fixed key order, so a single comparison checks all
			// of them.
			Assert.Equal(new[] { "Mika", "1", "06", "01", "01", "01", "02" },
				new[] { "name", "usernum", "face", "eye", "clothes", "hat", "hatcolor" }.Select(k => form[k]));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void InTheTutorialTheNewUserCannotLeaveAndIsSelectedAtOnce()
		{
			// NoUsers is listed before Base, so wherever both folders hold a file, NoUsers
			// answers; the game then goes straight to NewUser.
			Server server = TestServer.Start("NoUsers", "Base");
			Harness.Start("UserSelect");
			PlayerPrefs.SetString(Constants.FINISHED_TUTORIAL, "False");
			Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "NewUser", 2f));
			Engine.Step();
			Assert.True(Active("tutorial"));
			Host.TypeText("nameInput", "Mika");
			Host.Call("NameInput.OnNameOk");
			Engine.Step();
			// The back key pressed during the tutorial leaves the player creator open.
			TestServer.PressBack();
			Assert.True(Active("playerCreator"));

			Host.Call("PlayerCreator.OnPlayerFinished");
			// The new user is selected at once: the token is saved while the scene stays NewUser.
			Assert.True(Engine.RunUntil(() => PlayerPrefs.GetString(Constants.USER_TOKEN) == "user-1", 1f));
			Assert.Equal("Mika", server.Last("users/create")["name"]);
			Assert.Equal("NewUser", SceneManager.GetActiveScene().name);
			Assert.Empty(Engine.Errors);
		}
	}
}

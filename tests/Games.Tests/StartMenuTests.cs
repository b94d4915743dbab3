/*
 * Runs the Start scene against server data from named folders and checks login, registration,
 * migration, SNS sign-in, the update panel and the back key through panel activity, error texts
 * and the requests the server received. The local Active and TextOf take plain object names,
 * unlike Ui's parent/child paths.
 */
using System;
using System.Linq;
using Fabric.Answers;
using GameServer;
using Monster.Utils;
using PlayerApp;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Games.Tests
{
	public class StartMenuTests
	{
		private static bool Active(string name) { return Host.Find(name).activeSelf; }
		private static string TextOf(string name) { return Harness.Find<Text>(name).text; }

		private static Server StartScreen(params string[] folders)
		{
			Server server = TestServer.Start(folders);
			// Clears analytics events so Contains checks see only this test's SignUp events.
			Answers.Events.Clear();
			Harness.Start("Start");
			return server;
		}

		[Fact]
		public void ASavedAccountLogsInAndTheTapOpensUserSelect()
		{
			Server server = StartScreen("Base");
			// The saved credentials are written after the scene starts; the login request below
			// shows they are still read.
			PlayerPrefs.SetString(Constants.MIGRATE_ID, "ID1");
			PlayerPrefs.SetString(Constants.MIGRATE_PASS, "PW1");
			Assert.True(Engine.RunUntil(() => Active("pressText"), 2f));
			Assert.Equal("PW1", server.Last("accounts/login")["migrate_pass"]);
			Assert.False(Active("loginPanel"));

			Host.Call("StartMenu.OnGo");
			Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "UserSelect", 1f));
			Assert.True(Engine.RunUntil(() => server.Last("user_menu") != null, 1f));
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void AnUpdateShowsTheUpdatePanelAndGoesNoFurther()
		{
			Server server = StartScreen("Update", "Base");
			PlayerPrefs.SetString(Constants.MIGRATE_ID, "ID1");
			PlayerPrefs.SetString(Constants.MIGRATE_PASS, "PW1");
			Assert.True(Engine.RunUntil(() => Active("updatePanel"), 1f));
			// A further second of frames confirms that no login is sent while the update panel
			// shows.
			Engine.Run(1f);
			Assert.Null(server.Last("accounts/login"));
			Assert.False(Active("loginPanel"));

			Host.Call("StartMenu.GoToStore");
			Assert.Equal(Const.Urls.ANDROID_STORE_URL, Application.OpenedUrls.Last());
		}

		[Fact]
		public void WithoutAnAccountThePlayerRegistersAndIsLoggedIn()
		{
			Server server = StartScreen("Base");
			Assert.True(Engine.RunUntil(() => Active("loginPanel"), 1f));
			Host.Call("StartMenu.ToggleRegister", "true");
			Assert.True(Active("registerPopup"));
			Assert.False(Active("welcomePopup"));

			// Registering with nothing is anonymous: register type anon, then a login with the
			// returned id ID1, and acc-1 stored as the account token.
			Host.Call("StartMenu.OnNothing");
			Assert.True(Engine.RunUntil(() => !Active("loginPanel"), 1f));
			Assert.Equal("anon", server.Last("accounts/register")["type"]);
			Assert.Equal("ID1", server.Last("accounts/login")["migrate_id"]);
			Assert.Equal("acc-1", PlayerPrefs.GetString(Constants.ACCOUNT_TOKEN));
			Assert.Contains(Answers.Events, e => e.Name == "SignUp" && (string)e.Attributes["method"] == "anon");
		}

		[Fact]
		public void MigrationRefusesAnEmptyFieldAndReportsAnUnknownAccount()
		{
			Server server = StartScreen("Refused", "Base");
			Assert.True(Engine.RunUntil(() => Active("loginPanel"), 1f));
			Host.Call("StartMenu.ToggleSignIn", "true");
			Host.Call("StartMenu.ToggleMigration", "true");
			Host.TypeText("idInput", "ID9");
			// With only the id typed, migration stops on the client with loginNeedDetails; 0.2 s
			// of frames confirm no login was sent.
			Host.Call("StartMenu.OnMigrate");
			Assert.True(Active("errorPopup"));
			Assert.Equal("loginNeedDetails", TextOf("errorText"));
			Engine.Run(0.2f);
			Assert.Null(server.Last("accounts/login"));

			// The back key closes the error popup before the password is typed.
			TestServer.PressBack();
			Assert.False(Active("errorPopup"));
			Host.TypeText("passInput", "PW9");
			Host.Call("StartMenu.OnMigrate");
			// With both fields filled the login goes out and the Refused data answers with
			// loginNoAccount.
			Assert.True(Engine.RunUntil(() => TextOf("errorText") == "loginNoAccount", 1f));
			Assert.Equal("PW9", server.Last("accounts/login")["migrate_pass"]);
		}

		[Fact]
		public void AGoogleUserIsRegisteredAndAFacebookRefusalIsOnlyLogged()
		{
			Server server = StartScreen("Base");
			Assert.True(Engine.RunUntil(() => Active("loginPanel"), 1f));
			// Facebook sign-in fails here: no register request, only a SignUp event with method
			// facebook and success false.
			Host.Call("StartMenu.OnFacebook");
			Engine.Run(0.2f);
			Assert.Null(server.Last("accounts/register"));
			Assert.Contains(Answers.Events, e => e.Name == "SignUp" && (string)e.Attributes["method"] == "facebook" && !(bool)e.Attributes["success"]);

			// SNS_ACCOUNT supplies the signed-in SNS account; finally clears it so later tests run
			// without it.
			Environment.SetEnvironmentVariable("SNS_ACCOUNT", "g-7");
			try
			{
				Host.Call("StartMenu.OnGoogle");
				Assert.True(Engine.RunUntil(() => !Active("loginPanel"), 1f));
			}
			finally { Environment.SetEnvironmentVariable("SNS_ACCOUNT", null); }
			Assert.Equal("g-7", server.Last("accounts/register")["token"]);
			Assert.Equal("google", server.Last("accounts/register")["type"]);
		}

		[Fact]
		public void ATakenSnsAccountCanBeContinuedWith()
		{
			Server server = StartScreen("Refused", "Base");
			Assert.True(Engine.RunUntil(() => Active("loginPanel"), 1f));
			Environment.SetEnvironmentVariable("SNS_ACCOUNT", "line-3");
			try
			{
				Host.Call("StartMenu.OnLine");
				// The Refused data reports the SNS account as taken, and the error popup offers to
				// continue with it.
				Assert.True(Engine.RunUntil(() => Active("errorPopup"), 1f));
			}
			finally { Environment.SetEnvironmentVariable("SNS_ACCOUNT", null); }
			Assert.Equal("loginHasAccount", TextOf("errorText"));
			Assert.True(Active("continueWithAccountButton"));

			// Continuing sends accounts/sns_login with the token; the refusal then shows
			// loginNoSNS and hides the continue button.
			Host.Call("StartMenu.OnContinueWithAccount");
			Assert.True(Engine.RunUntil(() => TextOf("errorText") == "loginNoSNS", 1f));
			Assert.Equal("line-3", server.Last("accounts/sns_login")["token"]);
			Assert.False(Active("continueWithAccountButton"));
		}

		[Fact]
		public void TheBackKeyOpensAndClosesTheQuitPopup()
		{
			StartScreen("Base");
			// On the bare start screen the back key opens the quit popup, and a second press
			// closes it.
			TestServer.PressBack();
			Assert.True(Active("quitPopup"));
			TestServer.PressBack();
			Assert.False(Active("quitPopup"));

			// The opened privacy policy link is recorded in Application.OpenedUrls.
			Host.Call("StartMenu.OnPrivacyPolicy");
			Assert.Equal("http://game.example/privacypolicy.pdf", Application.OpenedUrls.Last());
		}
	}
}

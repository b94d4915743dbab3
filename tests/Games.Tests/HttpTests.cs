using System.Linq;
using GameServer;
using Monster.HTTP;
using PlayerApp;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Games.Tests
{
	/// <summary>WWWManager and its error popup: automatic retries, retry, report and cancel.</summary>
	public class HttpTests
	{
		private static ErrorPopup Popup() { return WWWManager.Instance.GetComponentInChildren<ErrorPopup>(true); }
		private static string Title() { return Popup().transform.Find("title").GetComponent<Text>().text; }
		private static bool Active(string name) { return Popup().transform.Find(name).gameObject.activeSelf; }

		[Fact]
		public void AnUnreachableServerIsTriedThreeTimesMoreThenRetryReachesIt()
		{
			// The first server's URL is used as the unreachable one, and the second server is the
			// one that retry reaches.
			string closed = TestServer.Start("Base").Url;
			Server server = TestServer.Start("Base");
			Const.Urls.SERVER_URL = closed;
			// Counted before the start, so only this test's retries are compared.
			int retries = Debug.Lines.Count(l => l == "Retrying...");
			Harness.Start("Start");
			Assert.True(Engine.RunUntil(() => Title() == "errorConnectionTitle", 2f));
			// Three automatic retries are made before the popup shows.
			Assert.Equal(3, Debug.Lines.Count(l => l == "Retrying...") - retries);
			Assert.True(Active("retryButton"));
			// A connection error offers retry but no report.
			Assert.False(Active("reportButton"));

			Const.Urls.SERVER_URL = server.Url;
			Host.Call("ErrorPopup.OnRetry");
			Assert.True(Engine.RunUntil(() => Host.Find("loginPanel").activeSelf, 1f));
			Assert.False(Popup().gameObject.activeSelf);
		}

		[Fact]
		public void AServerErrorIsReportedOnceAndCancelRestartsTheScreen()
		{
			Server server = TestServer.Start("None");
			Harness.Start("Start");
			Assert.True(Engine.RunUntil(() => Title() == "errorServerTitle", 1f));
			Assert.False(Active("retryButton"));
			Host.Call("ErrorPopup.OnReport");
			Engine.Run(0.1f);
			Assert.Equal("check_update", server.Last("report_error")["url"]);
			Assert.Contains("404", server.Last("report_error")["errorCode"]);

			Host.Call("ErrorPopup.OnCancel");
			// Start loaded a second time means that cancel reloaded the screen.
			Assert.True(Engine.RunUntil(() => SceneManager.History.Count(s => s == "Start") == 2, 1f));
			Assert.True(Engine.RunUntil(() => Popup().gameObject.activeSelf, 1f));
			// the same error again: no second report
			Assert.False(Active("reportButton"));
		}

		[Fact]
		public void MaintenanceOffersNeitherRetryNorReport()
		{
			TestServer.Start("Base");
			Harness.Start("Start");
			// A 503 status line gives the maintenance title.
			Popup().Show("Start", "check_update", "Empty", "HTTP/1.1 503 Service Unavailable", false);
			Assert.Equal("errorMaintenanceTitle", Title());
			Assert.False(Active("retryButton"));
			Assert.False(Active("reportButton"));
		}

		[Fact]
		public void ANoAccountAnswerSendsThePlayerToUserSelect()
		{
			TestServer.Start("NoAccount", "Base");
			Harness.Start("Start");
			Assert.True(Engine.RunUntil(() => Title() == "errorServerTitle", 1f));
			Host.Call("ErrorPopup.OnCancel");
			Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "UserSelect", 1f));
		}
	}
}

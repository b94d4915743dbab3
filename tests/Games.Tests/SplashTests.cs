/*
 * Runs the PreStart scene and checks the logo's alpha over time, the scenes passed through on the
 * way to Start, and that the push token is sent at start.
 */
using PlayerApp;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Games.Tests
{
	public class SplashTests
	{
		[Fact]
		public void TheLogoFadesInAndOutThenTheStartSceneLoads()
		{
			Harness.Start("PreStart");
			Image logo = Harness.Find<Image>("logo");
			Engine.Step();
			Assert.True(logo.color.a < 0.1f);

			Engine.Run(0.5f);
			// Fully opaque at 0.5 s to two decimals; by 1.9 s it is under half.
			Assert.Equal(1f, logo.color.a, 2);
			Engine.Run(1.4f);
			Assert.True(logo.color.a < 0.5f);

			Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Start", 1f));
			Assert.Equal(new[] { "PreStart", "Null", "Start" }, SceneManager.History);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void TheDeviceTokenIsRegisteredAtStart()
		{
			GameServer.Server server = TestServer.Start("Base");
			Harness.Start("PreStart");
			Assert.True(Engine.RunUntil(() => server.Last("register_push") != null, 1f));
			Assert.Equal(UTNotifications.Manager.DeviceToken, server.Last("register_push")["token"]);
		}
	}
}

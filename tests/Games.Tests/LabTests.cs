using System.Linq;
using GameServer;
using Monster.Lab;
using PlayerApp;
using UnityEngine;
using Xunit;

using static Games.Tests.Ui;

namespace Games.Tests
{
	public class LabTests
	{
		private static Server StartLab(params string[] folders)
		{
			Server server = TestServer.Start(folders);
			Harness.Start("Lab");
			// The coin text is filled in once the lab's data has loaded.
			Assert.True(Engine.RunUntil(() => TextOf("totalCoins") != "", 2f));
			return server;
		}

		[Fact]
		public void TheLabChartsThePlayStyleAndUpgradesTheSelectedWeapon()
		{
			Server server = StartLab("Lab");
			Assert.Equal("Aki", TextOf("userName"));
			// 3 + 5 + 12 + 2 + 3 make 25 plays.
			Assert.Equal(new[] { "3", "5", "12", "2", "3" }, new[] { 0, 1, 2, 3, 4 }.Select(i => TextOf("typeCounts" + i)));
			// 12 attacks of 25 plays: an attacker of the 21 to 40 band
			Assert.Equal("type031", TextOf("playerTitle"));
			RadarChart chart = Harness.Find<RadarChart>("chart");
			Assert.Equal(new[] { 0.202f, 0.168f, 0.202f, 0.508f, 0.27f }, chart.Volumes.Select(v => (float)System.Math.Round(v, 3)));
			// drawn from the centre: a corner per axis at its share of the radius (50), the first at the top
			Assert.Equal(6, chart.Mesh.currentVertCount);
			Assert.Equal(0f, chart.Mesh.Vertices[1].position.x, 3);
			// 0.202 × 50.
			Assert.Equal(10.1f, chart.Mesh.Vertices[1].position.y, 3);
			// Vertex 4 is the fourth axis, since vertex 0 is the centre: 0.508 × 50.
			Assert.Equal(25.4f, chart.Mesh.Vertices[4].position.magnitude, 3);
			Assert.Equal("sword (Lv.2)", TextOf("weaponTitle"));

			Host.Call("Lab.OnShowStorePane");
			Assert.Equal("100", TextOf("storeCostText"));
			Host.Call("Lab.OnMakeStronger");
			Assert.True(Engine.RunUntil(() => Active("weaponBoughtPane"), 3f));
			Assert.Equal("sword", server.Last("weapons/upgrade_weapon")["weapon"]);
			// 120 coins less the cost of 100, as ARefusedUpgrade shows 120 kept.
			Assert.Equal("20", TextOf("totalCoins"));
			// The title changes a second after the purchase.
			Engine.Run(1f);
			Assert.Equal("sword (Lv.3)", TextOf("weaponTitle"));
			// a cost of -1 is the top level
			Assert.True(Active("weaponMaxButton"));
			Assert.Empty(Engine.Errors);

			Host.Call("Lab.OnBack");
			Assert.True(Ui.SceneIs("Map"));
		}

		[Fact]
		public void AnItemCanBeUpgradedOnlyWhenItIsUnlockedAndAffordable()
		{
			StartLab("Lab");
			Assert.False(Active("weaponButtonDisabled"));
			// "true" steps to the next weapon: sword, then axe, then bow, then back to sword.
			Host.Call("Lab.OnSwitchWeapon", "true");
			Engine.Run(0.5f);
			Assert.Equal("axe (Lv.1)", TextOf("weaponTitle"));
			Assert.True(Active("weaponButtonDisabled"));
			Host.Call("Lab.OnSwitchWeapon", "true");
			Engine.Run(0.5f);
			Assert.Equal("bow (Lv.1)", TextOf("weaponTitle"));
			Assert.True(Active("weaponButtonDisabled") && Active("weaponDisabledImages4"));
			Host.Call("Lab.OnSwitchWeapon", "true");
			Engine.Run(0.5f);
			Assert.Equal("sword (Lv.2)", TextOf("weaponTitle"));

			Host.Call("Lab.OnSelectShield");
			Assert.Equal("shield (Lv.1)", TextOf("weaponTitle"));
			Assert.Equal("80", TextOf("storeButtonCostText"));
			Assert.False(Active("weaponButtonDisabled"));
		}

		[Fact]
		public void TheNameIsEditedFromTheCurrentOneAndKeptOnceSent()
		{
			Server server = StartLab("Lab");
			Host.Call("Lab.OnEditName");
			Engine.Step();
			Assert.Equal("Aki", Host.Find("nameInput").GetComponentInChildren<UnityEngine.UI.InputField>(true).text);
			Host.TypeText("nameInput", "Mika");
			Host.Call("NameInput.OnNameOk");
			Assert.True(Engine.RunUntil(() => !Active("nameInput"), 1f));
			Assert.Equal("Mika", server.Last("users/change_name")["name"]);
			Assert.Equal("Mika", TextOf("userName"));
			Assert.Equal("Mika", PlayerPrefs.GetString(Monster.Utils.Constants.USER_NAME));
		}

		[Fact]
		public void ARefusedUpgradeClosesTheStoreAndKeepsTheCoins()
		{
			StartLab("Refused", "Lab");
			Host.Call("Lab.OnShowStorePane");
			Host.Call("Lab.OnMakeStronger");
			Assert.True(Engine.RunUntil(() => !Active("storePane"), 2f));
			Engine.Run(1f);
			// The 120 coins stay unchanged after the refused upgrade.
			Assert.Equal("120", TextOf("totalCoins"));
			Assert.False(Active("weaponBoughtPane"));
		}
	}
}

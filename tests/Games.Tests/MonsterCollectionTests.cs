/*
 * Opens the MonsterCollection scene on the Collection data and checks its monster grid, the
 * selected monster's details, paging between worlds and the flag that opens a newly beaten
 * monster. StartCollection waits until worldNum is filled, the sign that the collection has
 * applied its data.
 */
using System.Reflection;
using Monster.UI.MonsterCollection;
using PlayerApp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

using static Games.Tests.Ui;

namespace Games.Tests
{
	public class MonsterCollectionTests
	{
		private static void StartCollection()
		{
			TestServer.Start("Collection");
			Harness.Start("MonsterCollection");
			Assert.True(Engine.RunUntil(() => TextOf("worldNum") != "", 2f));
		}

		[Fact]
		public void TheCollectionShowsEachWorldsMonstersPageByPageAndGoesBackToTheMap()
		{
			StartCollection();
			Assert.Equal("HomeWorld", TextOf("worldName"));
			Assert.Equal("WORLD-1", TextOf("worldNum"));
			// a monster never beaten is locked: a boss shows the boss placeholder, a normal one its own silhouette
			Assert.True(Active("monsterPlaceholders0") && !Active("lockedMonsterPlaceholders0"));
			Assert.True(Active("lockedMonsterPlaceholders1") && !Active("monsterPlaceholders1"));
			// bossPlaceholder is private, so it is read by reflection and compared by reference
			// with Assert.Same.
			Sprite boss = (Sprite)typeof(MonsterCollection).GetField("bossPlaceholder", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(Harness.Find<MonsterCollection>("MonsterCollection"));
			Assert.Same(boss, Harness.Find<Image>("lockedMonsterPlaceholders1").sprite);
			Assert.NotSame(boss, Harness.Find<Image>("lockedMonsterPlaceholders2").sprite);
			Assert.Equal("???", TextOf("monsterName"));

			Host.Call("MonsterCollection.SelectMonster", "0");
			Assert.Equal("001", TextOf("monsterName"));
			Assert.Equal("3", TextOf("monsterWinCount"));
			Assert.True(Active("strongDefeatedIcon") && Active("selectedPanels0"));

			// The first right switch stays on WORLD-1 and clears the selection; the second moves
			// to WORLD-2, the last world, since its right arrow is hidden.
			Host.Call("MonsterCollection.OnPageSwitch", "true");
			Assert.True(Active("cells0") && !Active("cells1"));
			Assert.False(Active("selectedPanels0"));
			Host.Call("MonsterCollection.OnPageSwitch", "true");
			Assert.Equal("???", TextOf("worldName"));
			Assert.Equal("WORLD-2", TextOf("worldNum"));
			Assert.False(Active("rightArrowButton"));
			Host.Call("MonsterCollection.OnPageSwitch", "false");
			Assert.Equal("WORLD-1", TextOf("worldNum"));
			Assert.True(Active("cells0") && !Active("cells1"));
			Assert.Empty(Engine.Errors);

			Host.Call("MonsterCollection.OnBackButton");
			Assert.True(Ui.SceneIs("Map"));
		}

		[Fact]
		public void ANewlyBeatenMonsterOpensOnItsPageSelected()
		{
			// Set before the scene starts; the second StartCollection shows ??? again, so the flag
			// opens the monster selected only once.
			MonsterCollection.SetUnlockedMonster("007");
			StartCollection();
			Assert.Equal("007", TextOf("monsterName"));
			Assert.Equal("2", TextOf("monsterWinCount"));
			Assert.True(Active("cells0") && !Active("cells1"));

			StartCollection();
			Assert.Equal("???", TextOf("monsterName"));
		}
	}
}

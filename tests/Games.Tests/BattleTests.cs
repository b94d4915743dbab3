using System.Linq;
using Games.Count;
using PlayerApp;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Games.Tests
{
	public class BattleTests
	{
		[Fact]
		public void CountIsPlayedToTheResult()
		{
			IGameController game = Harness.StartGame("count");
			Assert.IsType<CountController>(game);
			Assert.Empty(Engine.Errors);
		}
	}
}

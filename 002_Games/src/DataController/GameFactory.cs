namespace DataController
{
	using System.Collections;
	using System.Collections.Generic;
	using Monster.HTTP;
	using Monster.Utils;
	using UnityEngine;

	/// <summary>
	/// Fetches a game's contents (its questions, points and level thresholds) from the game server
	/// for the given qtype and stage, as a coroutine of owner.
	/// </summary>
	public class GameFactory
	{
		private readonly string qtype;
		private readonly Stage stage;
		private readonly MonoBehaviour owner;
		private IGame game;
		private bool cancelled;

		public GameFactory(string qtype, Stage stage, MonoBehaviour owner)
		{
			this.qtype = qtype;
			this.stage = stage;
			this.owner = owner;
		}

		/// <summary>
		/// A request that the player cancels from the error popup leaves no game, and Cancelled is set.
		/// </summary>
		public IEnumerator GetContents()
		{
			var manager = WWWManager.Instance;
			var data = new Dictionary<string, string>() { { "q_type", qtype }, { "stage", stage.ToString() }, { "user_token", PlayerPrefs.GetString(Constants.USER_TOKEN) } };
			yield return owner.StartCoroutine(manager.SendData(data, "game_contents/" + qtype));

			cancelled = manager.Cancelled();
			if (!cancelled)
			{
				game = new Game(qtype, manager.GetResponse());
			}
		}

		public bool Cancelled()
		{
			return cancelled;
		}

		public IGame GetGame()
		{
			return game;
		}
	}
}

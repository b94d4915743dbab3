using UnityEngine;

namespace Games.CoinMazeBattle
{
	/// <summary>
	/// A warp cell. Its number pairs it with its partner warp (1 with 2, 3 with 4, …).
	/// </summary>
	public class CoinMazeBattleWarp : MonoBehaviour
	{
		public int TargetId { get; private set; }

		public void Init(int targetId)
		{
			TargetId = targetId;
		}
	}
}

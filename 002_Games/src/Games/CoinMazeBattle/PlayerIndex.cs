/*
 * Two players numbered 0 and 1, usable directly as array indexes.
 */
namespace Games.CoinMazeBattle
{
	public enum PlayerIndex { Player1 = 0 , Player2 = 1 }
}

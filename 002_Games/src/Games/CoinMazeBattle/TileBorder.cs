/*
 * The four sides of a maze tile, valued Top 0 to Right 3.
 */
namespace Games.CoinMazeBattle
{
	public enum TileBorder
	{
		Top , Bottom, Left, Right
	}
}

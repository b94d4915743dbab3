/*
 * Board tile kinds with explicit values: Empty 0, LightBulb 1, Start 2.
 */
namespace Games.OneStrokeProgramming
{
	public enum TileTypes { Empty = 0, LightBulb = 1 , Start = 2}
}

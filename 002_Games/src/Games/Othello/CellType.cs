/*
 * Othello cell contents: EMPTY is 0, BLACK 1 and WHITE 2.
 */
namespace Games.Othello
{
	public enum CellType { EMPTY = 0, BLACK, WHITE}
}

/*
 * Whose turn it is: White or Black, matching the PieceTypes colours.
 */
namespace Games.BlackWhiteTictactoe
{
	public enum TurnState
	{
		White,
		Black
	}
}

/*
 * Signed piece values: white positive, black negative, permanent doubled, None zero.
 */
namespace Games.BlackWhiteTictactoe
{
	public enum PieceTypes
	{
		WhiteNormal = 1,
		BlackNormal = -1,
		WhitePermanent = 2,
		BlackPermanent = -2,
		None = 0
	}
}

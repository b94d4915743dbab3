/*
 * Moves 0 to 3 run up, right, down, left; Loop is 4, Start and End negative.
 */
namespace Games.OneStrokeProgramming
{
	public enum PuzzlePieceTypes
	{
		MoveUp = 0, MoveRight = 1, MoveDown = 2, MoveLeft = 3,
			Loop = 4, Start = -1, End = -2
	}
}

/*
 * Piece colour state: Default, or marked as a correct or wrong answer.
 */
namespace Games.OneStrokeProgramming
{
	public enum PieceColorState { Default, CorrectAnswer, WrongAnswer }
}

/*
 * Nine cell kinds numbered 0 to 8, from Start through Blue.
 */
namespace Games.MonoMaze
{
	public enum CellType
	{
		Start = 0, Black, White, GoalOnBlack, GoalOnWhite, StartGoalRed,
		StartGoalBlue, Red, Blue
	}
}

/*
 * Four direction instructions for the mission maze: right, left, forward, back.
 */
namespace Game.MissionMaze
{
	public enum InstructionType
	{
		Right,
		Left,
		Forward,
		Back
	}
}

/*
 * Cell kinds in the mission maze grid, including cheese and start cells.
 */
namespace Game.MissionMaze
{
	public enum CellType
	{
		None,
		Block,
		Move,
		Cheese,
		Start
	}
}

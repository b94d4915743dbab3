/*
 * Three worlds valued 0 to 2: HomeWorld, SeasonWorld, RobotWorld.
 */
namespace Monster.Utils
{
	public enum World
	{
		HomeWorld,
		SeasonWorld,
		RobotWorld
	}
}

/*
 * Four connection directions, valued Left 0, Right 1, Up 2, Down 3.
 */
namespace Games.Pittan
{
	public enum ConnectionDirection
	{
		Left , Right , Up , Down
	}
}

/*
 * Five camera views from Default to Top; Count, valued 5, marks their total.
 */
namespace Games.SixSight
{
	public enum CameraPositions
	{
		Default, Front, Right, Left, Top, Count
	}
}

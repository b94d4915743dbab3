/*
 * Three work area states, Hidden, Showing and Playing, valued 0 to 2.
 */
namespace Games.OneStrokeProgramming
{
	public enum WorkAreaState {Hidden, Showing, Playing}
}

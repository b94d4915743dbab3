/*
 * Gives the current time and lets callers push a new time through UpdateTime.
 */
namespace DataController
{
	public interface ITime
	{
		System.DateTime CurrentTime();
		void UpdateTime(System.DateTime now);
	}
}

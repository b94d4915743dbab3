namespace DataController
{
	/// <summary>
	/// A challenge of an event (IEvent.Challenges). No code reads its members yet.
	/// </summary>
	public interface IChallenge
	{
	}
}

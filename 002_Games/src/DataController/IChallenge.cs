namespace DataController
{
	/// <summary>
	/// A challenge of an event (IEvent.Challenges).
	/// </summary>
	public interface IChallenge
	{
	}
}

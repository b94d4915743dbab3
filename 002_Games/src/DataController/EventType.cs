namespace DataController
{
	/// <summary>
	/// The kind of an event (IEvent.Type). No code reads a kind yet.
	/// </summary>
	public enum EventType
	{
	}
}

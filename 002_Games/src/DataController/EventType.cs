namespace DataController
{
	/// <summary>
	/// The kind of an event (IEvent.Type).
	/// </summary>
	public enum EventType
	{
	}
}

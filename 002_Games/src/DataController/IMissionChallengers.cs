namespace DataController
{
	/// <summary>
	/// The challengers of a mission (IMission.MissionChallengers). No code reads their members yet.
	/// </summary>
	public interface IMissionChallengers
	{
	}
}

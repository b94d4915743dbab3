namespace DataController
{
	/// <summary>
	/// The challengers of a mission (IMission.MissionChallengers).
	/// </summary>
	public interface IMissionChallengers
	{
	}
}

namespace DataController
{
	/// <summary>
	/// One answer to a questionnaire question (IQuestionnaire.Reply). No code reads its members yet.
	/// </summary>
	public interface IAnswer
	{
	}
}

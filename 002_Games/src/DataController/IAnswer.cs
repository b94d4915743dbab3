namespace DataController
{
	/// <summary>
	/// One answer to a questionnaire question (IQuestionnaire.Reply).
	/// </summary>
	public interface IAnswer
	{
	}
}

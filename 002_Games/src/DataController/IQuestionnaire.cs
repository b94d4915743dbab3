/*
 * Lists survey questions; Reply sends the answer list as an enumerator.
 */
namespace DataController
{
	public interface IQuestionnaire
	{
		// アンケート回答
		System.Collections.Generic.IList<IQuestion> Questions();
		// アンケート回答送信
		System.Collections.IEnumerator Reply(System.Collections.Generic.IList<IAnswer> data);
	}
}

namespace DataController
{
	using System.Collections.Generic;
	/// <summary>
	/// Choices is a dictionary, so each key appears only once.
	/// </summary>
	public interface IQuestion
	{
		// 質問ID
		int ID();
		// 質問タイトル
		string Title();
		// 質問フォーマット
		QuestionType Format();
		// 質問任意指定
		bool Required();
		// 回答選択肢
		IDictionary<string, string> Choices();
		// 回答選択肢に自由記述を追加
		IList<string> AddTextToChoices();
	}
}

using System.Collections.Generic;

/// <summary>
/// The questions of one level and the record of those already answered.
/// </summary>
public interface IQuestionLevel
{
	void AddQuestion(Dictionary<string, System.Object> question);
	Dictionary<string, System.Object> GetQuestion(int questionNumber);
	Dictionary<string, System.Object> GetRandomQuestion();
	Dictionary<string, System.Object> GetTouchHintQuestion();
	int LevelNumber();
	void SetLevelNumber(int level);
	int NumberOfQuestions();
	int[] GetAnsweredQuestions();
	void SetAnsweredQuestions(int[] questions);
}

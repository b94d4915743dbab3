using System.Collections.Generic;

/// <summary>
/// A game's questions grouped in levels; QuestionManager holds one game's, MixQuestionManager
/// several.
/// </summary>
public interface IQuestionManager
{
	void AddQuestion(int levelNum, Dictionary<string, System.Object> question);
	int NumberOfLevels();
	IQuestionLevel GetLevel(int levelNum);
	int[][][] GetQuestionAnsweredData();
	void SetQuestionAnsweredData(int[][][] data);
}

/*
 * Groups questions into NormalLevel objects by level number and keeps the levels sorted ascending.
 * GetLevel therefore takes a position, not a level number: after adding level 5 and then level 2,
 * GetLevel(0) is level 2. Answered data comes back inside a one-element outer array.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class QuestionManager : IQuestionManager {
	private IList<IQuestionLevel> levels = new List<IQuestionLevel>();
	
	public void AddQuestion( int levelNum, Dictionary<string,System.Object> question ) 
	{
		foreach (var item in levels)
		{
			if (item.LevelNumber() == levelNum)
			{
				item.AddQuestion(question);
				return;
			}
		}

		IQuestionLevel level = new NormalLevel();

		level.SetLevelNumber(levelNum);
		level.AddQuestion(question);
		levels.Add(level);
		SortList();
	}

	public int NumberOfLevels() {
		return levels.Count;
	}
	public IQuestionLevel GetLevel( int levelNum ) {
		return levels[levelNum];	
	}
	
	public int[][][] GetQuestionAnsweredData()
	{
		int[][] levelQuestions = new int[levels.Count][];
		for (int i = 0; i < levels.Count; i++)
		{
			levelQuestions[i] = levels[i].GetAnsweredQuestions();
		}
		return new int[][][] {levelQuestions};
	}
	
	public void SetQuestionAnsweredData( int[][][] data ){
		// Reads only data[0], one entry per level in sorted order, so data[0] must not be longer
		// than the number of levels.
		for(int i = 0; data.Length > 0 && i < data[0].Length; i++) {
			GetLevel(i).SetAnsweredQuestions(data[0][i]);
		}
	}
	
	private void SortList()
	{
		var sortedArray = levels.OrderBy (f => f.LevelNumber());
		levels = sortedArray.ToList();
	}
}

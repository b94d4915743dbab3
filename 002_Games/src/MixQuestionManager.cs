/*
 * Keeps one QuestionManager per question set and forwards level queries to the set chosen by
 * SetPointer. The pointer starts at 0 and must be a valid index before NumberOfLevels or GetLevel
 * is called. AddQuestion takes a whole set and ignores levelNum. It files each entry under its
 * sortingnum as the level, and records q_type and points in lists indexed like the managers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class MixQuestionManager : IQuestionManager
{
	private int gamePointer;

	private List<string> qtypes = new List<string> ();
	private List<int[]> points = new List<int[]>();
	
	private IList<IQuestionManager> questionManagers = new List<IQuestionManager>();
	
	public void AddQuestion( int levelNum, Dictionary<string,System.Object> question ) {
		IQuestionManager manager = new QuestionManager();
		List<System.Object> questions = (List<System.Object>)question["questions"];
		foreach (Dictionary<string,System.Object> item in questions) {
			// Entries with a negative sortingnum are left out of every level.
			var sortingNum = int.Parse(item["sortingnum"].ToString());
			if(sortingNum < 0) {
				continue;
			}
			manager.AddQuestion(sortingNum, item);
		}
		questionManagers.Add(manager);

		qtypes.Add (question ["q_type"].ToString ());

		var p = question ["points"] as List<System.Object>;
		int[] po = new int[p.Count];
		for (int i = 0; i < p.Count; i++) {
			// Convert.ToInt16 throws for values outside the short range.
			po [i] = System.Convert.ToInt16 (p [i]);
		}
		points.Add (po);
	}

	public string[] Qtypes ()
	{
		return qtypes.ToArray ();
	}

	public int[][] Points ()
	{
		return points.ToArray ();
	}

	public void SetPointer( int pointer ) {
		this.gamePointer = pointer;
	}
	public int NumberOfLevels() {
		return questionManagers[gamePointer].NumberOfLevels();
	}
	public IQuestionLevel GetLevel( int levelNum ) {
		return questionManagers[gamePointer].GetLevel(levelNum);	
	}
	/// <summary>
	/// The result is shaped [set][level][answered question indices].
	/// </summary>
	public int[][][] GetQuestionAnsweredData() {
		int[][][] questions = new int[questionManagers.Count][][];
		for (int i = 0; i < questionManagers.Count; i++) {
			var manager = questionManagers[i];
			
			int[][] levelQuestions = new int[manager.NumberOfLevels()][];
			for(int j = 0; j < manager.NumberOfLevels(); j++) {
				levelQuestions[j] = manager.GetLevel(j).GetAnsweredQuestions();
			}
			questions[i] = levelQuestions;
		}
		return questions;
	}
	
	public void SetQuestionAnsweredData( int[][][] data )
	{
		for (int i = 0; i < data.Length; i++) {
			// Each set's slice is wrapped in a one-element array because QuestionManager reads
			// only data[0].
			questionManagers[i].SetQuestionAnsweredData(new int[][][]{data[i]});
		}
	}
}

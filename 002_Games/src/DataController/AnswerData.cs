namespace DataController
{
	/// <summary>
	/// A session's results as sent to the server, and the state saved to resume it: the score, the
	/// remaining time, the answer log and the questions answered per game and level.
	/// </summary>
	[System.Serializable]
	public struct AnswerData
	{
		public string q_type;
		public string stage;
		// 連続プレイID
		public string id;
		public string token;
		public Answer[] answers;
		public float currentTime;
		public int score;
		public int questionsAnswered;
		public int pauseCount;
		public GameLevel[] gameLevel;
		// ゲームごとの現在のレベル
		public int[] lastLevel;
		public int lastGameNum;
		// 再開する問題番号
		public int lastGame;
	}
}

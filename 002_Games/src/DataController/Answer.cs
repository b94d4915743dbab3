namespace DataController
{
	/// <summary>
	/// One entry of the answer log. status 0: wrong, 1: correct, 2: skip, 3: timesup, 4: stop, "-":
	/// the session was closed.
	/// </summary>
	[System.Serializable]
	public struct Answer
	{
		public string question_id;
		public string status;
		// 問題にかかった秒数
		public string second;
		public string is_hint;
		public string stopped;
		public string answer;
	}
}

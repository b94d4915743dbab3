namespace DataController
{
	/// <summary>
	/// The answered questions of one game, level by level.
	/// </summary>
	[System.Serializable]
	public struct GameLevel
	{
		public Level[] levels;
	}
}

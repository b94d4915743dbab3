namespace DataController
{
	public static class StageConverter
	{
		/// <summary>
		/// The Stage of the name the server sends, such as "easy" or "tutorial".
		/// </summary>
		public static Stage GetStage(string stage)
		{
			return (Stage)System.Enum.Parse(typeof(Stage), stage);
		}
	}
}

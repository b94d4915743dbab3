namespace DataController
{
	/// <summary>
	/// Piece entry shared by games, medals and players alike.
	/// </summary>
	public interface IPiece
	{
		// 怪獣ピース名
		string Name();
		// 総怪獣ピース
		int Total();
		// 今回受け取った怪獣ピース
		int RecievedNow();
	}
}

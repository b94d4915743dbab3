namespace DataController
{
	// ランキング
	public interface IRank
	{
		// ニックネーム
		string Nickname();
		// スコア
		int Score();
		// 順位
		int Ranking();
	}
}

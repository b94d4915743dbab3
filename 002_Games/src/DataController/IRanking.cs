namespace DataController
{
	// ユーザーステータス
	public interface IRanking
	{
		// ランク
		string Rank();
		// 順位
		int Ranking();
		// 獲得メダル数
		int MedalCount();
	}
}

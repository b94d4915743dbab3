namespace DataController
{
	// Yイベントリーキング情報
	public interface IEventRanking
	{
		// 年齢ランキング: ランキング人数
		int AgeRankingNum();
		// 年齢グループランキング: ランキング人数
		int AgeGroupRankingNum();
		// 総合ランキング: ランキング人数
		int TotalRankingNum();
		// 月間チャレンジ1ランキング: ランキング人数
		int Monthly1RankingNum();
		// 月間チャレンジ2ランキング: ランキング人数
		int Monthly2RankingNum();
		// 月間チャレンジ3ランキング: ランキング人数
		int Monthly3RankingNum();
		// 年齢ランキングリスト
		IRank[] AgeRanking();
		// 年齢グループランキングリスト
		IRank[] AgeGroupRanking();
		// 総合ランキングリスト
		IRank[] TotalRanking();
		// 月間チャレンジ1ランキングリスト
		IRank[] Monthly1Ranking();
		// 月間チャレンジ2ランキングリスト
		IRank[] Monthly2Ranking();
		// 月間チャレンジ3ランキングリスト
		IRank[] Monthly3Ranking();
		// 結果: 子供
		bool IsChild();
	}
}

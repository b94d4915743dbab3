namespace DataController
{
	// イベント
	public interface IEvent
	{
		// 種別
		EventType Type();
		// タイトル
		string Title();
		// サブタイトル
		string Subtitle();
		// 初回かどうか
		bool FirstTime();
		// スタート
		System.DateTime StartDate();
		// エンド
		System.DateTime EndDate();
		// リザルト
		System.DateTime ResultDate();
		// 残り日数
		string RemainDays();
		// チャレンジ用情報
		IChallenge[] Challenges();
		// 結果: Y:スコア
		int? Score();
		// 結果: Y:順位
		int? Rank();
		// 結果: Y:結果確認状態 0:確認済み, 1:表示, 2:機能停止, 3:採点中
		int ResultStatus();
		// 結果: Y:結果表示可能
		bool HasResults();
		// 結果: Y:リーグID
		int Grade();
		// 結果: Y:年齢ランキング順位
		int? AgeRank();
		// 結果: Y:年齢グループランキング順位
		int? AgeGroupRank();
		// 結果: Y:総合ランキング順位
		int? TotalRank();
		// 結果: Y:月間チャレンジ1ランキング順位
		int? Monthly1Rank();
		// 結果: Y:月間チャレンジ2ランキング順位
		int? Monthly2Rank();
		// 結果: Y:月間チャレンジ3ランキング順位
		int? Monthly3Rank();
		// 結果: 子供
		bool IsChild();
		// 総参加者数
		int TotalParticipants();
		// 子供の参加者数
		int ChildParticipants();
		// 大人の参加者数
		int AdultParticipants();
		// Yイベントリーキング情報
		IEventRanking GetEventRanking();
		// 各月のイベントリーキング情報
		System.Collections.IEnumerator RequestRanking(string yyyymm);
		// インターバル中止エラー
		bool Cancelled();
		// イベントインフォメーション情報
		IEventInfo GetEventInfo();
	}
}

namespace DataController
{
	using System.Collections.Generic;

	/// <summary>
	/// One mission. TimesCompleted and Rank are strings, so parse them before any arithmetic.
	/// </summary>
	public interface IMission
	{
		// ミッションID
		int ID();
		// オンオフ
		bool On(); 
		//名前
		string Name();
		// 説明
		string Detail();
		// 回数
		string TimesCompleted();
		// 成功判定するパーセンテージ
		float PercentComplete();
		// 達成日時
		string CompletedDate(); 
		// CollectorかOthersか
		bool IsCollector(); 
		// ミッションのタイプ回達成or期間達成
		string Type();
		// 達成したのか
		bool FinishedAnimation();
		//STartの日付
		string WeekStartedDate();
		//miasionselectの上限
		int WeekSelectLimit();
		// ゲーム名
		string QType();
		// 対象シナリオ
		Stage Stage();
		// ランク
		string Rank(); 
		// yarランキング
		System.Collections.IEnumerator RequestChallengers(int missionId); 
		// チャレンジャー
		IList<IMissionChallengers> MissionChallengers(); 
		string MissionName();
		string MissionDetail();
		/// <summary>
		/// Integer value kept apart from the float PercentComplete; the two are separate members.
		/// </summary>
		int CompletedRate();
		// インターバル中止エラー
		bool Cancelled(); 
	}
}

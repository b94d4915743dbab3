namespace DataController
{
	// イベントインフォメーション情報
	public interface IEventInfo
	{
		// イベント種別
		EventType Type();
		// イベントタイトル
		string Title();
		// イベント状態
		int Status();
		// 残り日数
		string RemainDays();
	}
}

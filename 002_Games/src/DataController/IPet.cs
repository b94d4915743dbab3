namespace DataController
{
	// ペット設定情報
	public interface IPet
	{
		// ペットの種類 - Y : ペットID
		int? ID();
		// ペットのメッセージ - Y : ペットメッセージ（ハイスコア）
		string Message();
	}
}

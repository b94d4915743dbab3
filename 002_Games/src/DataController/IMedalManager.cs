/*
 * Lists games for medal display; GetMedal and UnlockMedal are enumerators keyed by game type, and
 * Cancelled reports cancellation.
 */
namespace DataController
{
	using System.Collections.Generic;
	public interface IMedalManager
	{
		// メダル表示に表示するゲーム情報
		IList<IGame> Games();
		// メダル情報を取得
		System.Collections.IEnumerator GetMedal(string qType, MedalType type);
		// メダルを獲得通知
		System.Collections.IEnumerator UnlockMedal(string qType);
		// インターバル中止エラー
		bool Cancelled();
	}
}

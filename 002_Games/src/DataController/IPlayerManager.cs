/*
 * Lists players and edits, creates or deletes them by number as enumerator calls, while SetPlayer
 * selects one directly; a string whitelist, JsonNode blacklist and cancel flag come alongside.
 */
namespace DataController
{
	using System.Collections.Generic;

	public interface IPlayerManager
	{
		// プレイヤー一覧
		IList<IPlayer> Players();

		// プレイヤー修正
		System.Collections.IEnumerator Edit(int num, string name, string birthday, int pet);
		// プレイヤー登録
		System.Collections.IEnumerator Create(int num, string name, string birthday);
		// プレイヤー削除
		System.Collections.IEnumerator Delete(int num);
		// プレイヤー選択
		void SetPlayer(int num);

		// インターバル中止エラー
		bool Cancelled();
		// ヤーホワイトリスト
		System.Collections.Generic.IList<string> Whitelist();
		// ヤーブラックリスト
		JsonNode BlackList();
	}
}

/*
 * Creates a team or joins one by ID, each with an email, a check flag and user numbers; fetches a
 * team by ID; and exposes team, users and cancel state.
 */
namespace DataController
{
	using System.Collections.Generic;
	public interface ISummer2017
	{
		string TeamID();
		IList<ISummer2017Users> Users();
		ISummer2017Team Team();

		// 作成
		System.Collections.IEnumerator Create(string name, string email, string prefCode, bool isCheck, IList<int> userNums);
		// 参加
		System.Collections.IEnumerator Join(string teamID, string email, bool isCheck, IList<int> userNums);
		// チーム取得
		System.Collections.IEnumerator RequestTeam(string teamID);
		// インターバル中止エラー
		bool Cancelled();
	}
}

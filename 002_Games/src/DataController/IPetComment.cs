/*
 * Pet guidance messages plus a flag for an unchosen mission.
 */
namespace DataController
{
	using System.Collections.Generic;
	public interface IPetComment
	{
		// 案内メッセージ
		IList<string> Comments();
		// ミッション選択状態 true:ミッション未選択
		bool MustSetMission();
	}
}

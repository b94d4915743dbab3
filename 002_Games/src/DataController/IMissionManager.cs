/*
 * Exposes the current week's missions with their start date and the user's token count, plus
 * general, completed, collector and one extra mission; MissionStart and MissionStop take a mission
 * ID and return enumerators for the caller to iterate.
 */
namespace DataController
{
	using System.Collections.Generic;
	public interface IMissionManager
	{
		// ユーザーのコレクター
		int CurrentMissionTokens();

		// ミッションの期間と種別
		System.DateTime CurrentMissionStartDate(); 

		// 現週 ミッション
		IList<IMission> CurrentMissions();

		// 一般ミッション
		IList<IMission> GeneralMissions();

		// コンプリートミッション
		IList<IMission> CompletedMissions(); 

		// コレクターミッション
		IList<IMission> Collectors();

		// ４番目ミッション
		IMission Others(); 

		// ミッションスタートメソット
		System.Collections.IEnumerator MissionStart(int missionId); 

		// ミッションストップメソッド
		System.Collections.IEnumerator MissionStop(int missionId);
	}
}

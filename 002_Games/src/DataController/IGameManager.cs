/*
 * Exposes today's games and the played subset, play count against its limit, pickups, release
 * notices and mission status.
 */
namespace DataController
{
	using System.Collections.Generic;
	public interface IGameManager
	{
		// 本日のゲーム情報
		IList<IGame> TodaysGames();
		// 本日のプレイ済みゲーム情報
		IList<IGame> TodaysPlayedGames();
		// プレイ回数上限
		int PlayLimit();
		// プレイ回数
		int PlayCount();
		// ピックアップ情報
		IList<IPickup> Pickups();
		// お知らせ
		IList<IRelease> Releases();
		// ミッションステータス
		IMissionStatus Missions();
	}
}

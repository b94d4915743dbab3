/*
 * Lists games, requests a ranking per game type, exposes GameRanking and a cancel flag.
 */
namespace DataController
{
	using System.Collections.Generic;
	public interface IResultsManager
	{
		// ゲームランキング情報
		IList<IGame> Games();
		// ゲームランキング情報
		System.Collections.IEnumerator RequestRanking(string qtype);
		// ゲームランキング
		IGame GameRanking();
		// インターバル中止エラー
		bool Cancelled();
	}
}

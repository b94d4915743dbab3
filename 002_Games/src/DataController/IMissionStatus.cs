namespace DataController
{
	using System.Collections.Generic;
	using UnityEngine;
	/// <summary>
	/// Mission summary returned by IGameManager.Missions; completed missions are listed as strings.
	/// </summary>
	public interface IMissionStatus
	{
		// 完了したミッション
		IList<string> CompletedMissions();

		// user statusから判定するチュートリアル
		bool IsTutorial();
		// ミッションview foldの判定
		bool IsOpen();
		// ミッションnoticeの判定
		bool IsNotice();
	}
}

/*
 * Serializable player level data: a level number and an array of answered-question counts.
 */
namespace DataController
{
	[System.Serializable]
	public struct Level
	{
		// プレイヤーレベル（ジュエル情報）現在までに獲得した総経験値
		public int levelNum;
		// プレイヤーレベル（ジュエル情報）今回の経験値に応じて増えた値？PC版未使用トロフィ/獲得問題数に使われる
		public int[] answeredQuestionNums;
	}
}

namespace DataController
{
	// ジュエルステータス
	public interface ILevel
	{
		// XP
		int XP();
		// 現在のレベル
		int LevelNum();
		// 現在のグループ 
		int Group();
		// 現在のリーグ
		int League();
		// 指定されたレベルまでの必要経験値
		int NextExp(int level);
		// 指定されたレベルアップまでに必要になる総経験値
		int TotalExp(int level);
	}
}

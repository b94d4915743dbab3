namespace DataController
{
	// ステージ
	public interface IStage
	{
		// ステージ種類
		Stage Kind();
		// 難易度
		string Rank();
		// New
		bool IsNew();
	}
}

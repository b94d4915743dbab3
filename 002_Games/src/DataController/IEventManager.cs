namespace DataController
{
	// Yイベント機能
	public interface IEventManager
	{
		// YARイベント情報
		IGame ARGame();
	}
}

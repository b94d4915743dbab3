namespace DataController
{
	/// <summary>
	/// Data is nullable; check it before comparing it with a count.
	/// </summary>
	public interface IPickup
	{
		// 解禁種類 playcnt:規定回数のプレイ, renzokuplay: 規定日数の連続プレイ, leagueup: 指定リーグのゲームに挑戦, groupup: 指定グループのゲームに挑戦, levelup: 指定ランクのゲームに挑戦, seikai: 指定回数の正解, limit : 期間限定
		PickupType Kind();
		// 指定回数 回数には今日を入れる
		int? Data();
		// 優先度 1:prgress、2:limit、3以下：条件達成したのが多い順
		int Priority();
	}
}

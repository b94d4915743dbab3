namespace DataController
{
	/// <summary>
	/// Names mirror the kind strings listed in IPickup, playcnt 0 to limit 6.
	/// </summary>
	public enum PickupType
	{
		playcnt,     // 規定回数のプレイ
        renzokuplay, // 規定日数の連続プレイ
		leagueup,    // 指定リーグのゲームに挑戦
		groupup,     // 指定グループのゲームに挑戦
		levelup,     // 指定ランクのゲームに挑戦
		seikai,      // 指定回数の正解
		limit        // 期間限定
	}
}

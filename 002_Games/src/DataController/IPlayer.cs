namespace DataController
{
	// プレイヤー
	using System.Collections.Generic;
	/// <summary>
	/// One player profile. OldLevel and Level hold the previous and current levels; compare the two
	/// to find a level change.
	/// </summary>
	public interface IPlayer
	{
		// プレイヤー番号
		int Num();
		// プレイヤー名
		string Name();
		// 誕生日
		string Birthday();
		// 年齢
		int Age();
		// 性別
		int Gender();
		// 兄弟の数
		int Siblings();
		// ペット設定情報
		IPet Pet();
		// ペット御機嫌情報
		IPetComment PetComment();
		// プレイヤーレベル（ジュエル情報）（以前のプレイヤーレベル）
		ILevel OldLevel();
		// プレイヤーレベル（ジュエル情報）（現在のプレイヤーレベル）
		ILevel Level();
		// ステータス: ユーザーステータス
		IRanking Ranking();
		// ステータス: Ygoto-mainに行くのが初めてか
		bool FirstTimeToMainMenu();
		// ログイン回数
		int LoginCount();
		bool IsNotice();
		// 子か
		bool IsChild();
		IList<IPiece> AllPieces();
		/// <summary>
		/// Coroutine; pass a pet ID of the kind IPet.ID returns.
		/// </summary>
		System.Collections.IEnumerator SetPet(int id);
		// 評価完了
		System.Collections.IEnumerator Review();
		// 次に
		System.Collections.IEnumerator NoReview();
		// 意見
		System.Collections.IEnumerator SubmitReviewMessage(string body);
		bool HasNews();
		bool IsReview();
	}
}

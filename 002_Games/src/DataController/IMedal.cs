namespace DataController
{
	using System.Collections.Generic;
	public interface IMedal
	{
		// メダルタイプ
		MedalType Type();
		// メダル名称
		string Name();
		// メダル解放されたか
		bool IsOpen();
		/// <summary>
		/// Stage the medal belongs to; UnlockStage returns the unlocked stage separately.
		/// </summary>
		IStage Stage();
		// アンロック申請中
		bool CanUnlock();
		// アンロックしたレベル
		string UnlockLevel();
		// メダル単位でのアンロックピース
		IList<IPiece> UnlockPieces();
		// アンロックしたlevel
		IStage UnlockStage();
	}
}

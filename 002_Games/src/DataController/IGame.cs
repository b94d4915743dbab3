namespace DataController
{
	using System.Collections.Generic;
	using UnityEngine;
	/// <summary>
	/// State for one game, keyed by QType. Score, rank and time members are nullable, so callers
	/// must handle a game that has no value yet instead of reading zero.
	/// </summary>
	public interface IGame
	{
		// ゲーム区分
		string QType();
		/// <summary>
		/// Medals for this game; each carries its own stage and unlock pieces.
		/// </summary>
		IList<IMedal> Medals();
		// ベストスコア
		int? BestScore();
		// ベストスコアの難易度
		string BestRank();
		// ランキング位置
		int? Ranking();
		// 直近のスコア
		int? TodayScore();
		// 直近のスコアの難易度
		string TodayRank();
		// 一つ前のプレイのベストスコア
		int? BeforeBestScore();
		// 一つ前のプレイのベストスコアの難易度
		string BeforeBestRank();
		// bgm情報
		string Bgm();
		// 指定されたクラスについてのプレイ回数（max100）
		int TimesPlayed();
		// ノーマルポイント
		int NormalPoint();
		// ヒントポイント
		int HintPoint();
		// マイナスポイント
		int MinusPoint();
		// before経験値
		int BeforeEXP();
		// 経験値
		int EXP();
		// プレイ済みか判断
		bool PlayedBefore();
		// 難易度（Stage）プレイ回数の割合
		float? Rate();
		bool HasNotice();
		bool IsEnd();
		bool IsNew();
		bool IsRenew();
		// ゲームの適応小学年齢からどれだけ離れているのか
		int? BatchType();
		// メダル獲得数
		int MedalCount();
		// アンロックできるか
		bool CanUnlock();
		/// <summary>
		/// Nullable like the score members; check for null before use.
		/// </summary>
		float? Time();
		// ランキング数
		int RankingLength();
		// 年齢別ランキング順位
		int AgeRankingNum();
		// 年齢グループランキング順位
		int AgeGroupRankingNum();
		// 総合ランキング順位
		int LeagueRankingNum();
		// 連続プレイトークン
		string Token();
		// 連続プレイID
		string PlayID();
		// 年齢別ランキング
		IList<IRank> AgeRanking();
		// 年齢グループランキング
		IList<IRank> AgeGroupRanking();
		// 総合ランキング
		IList<IRank> LeagueRanking();
		// unlockPieces
		IList<IPiece> UnlockPieces();
		// スクリーンショット
		Sprite Screenshot();

		// 以下メソッド
		// screenshotを画像にして持つ
		System.Collections.IEnumerator RequestScreenshot();
		// スタートしたstage
		Stage PlayedKind();
		// best
		Stage BestKind();
		IList<IPiece> Pieces();
		IList<int> PointsToLevel(Stage stage);

		// ゲームの問題情報
		IQuestionManager Questions();

		// ゲーム開始
		System.Collections.IEnumerator Start(Stage stage);
		// レジューム
		void Resume(string qtype, Stage stage, string playID);
		// ゲーム中止
		System.Collections.IEnumerator Stop(AnswerData questionData);
		// ゲーム終了
		System.Collections.IEnumerator Finish(AnswerData questionData);
		// ゲーム開始情報
		IEvent EventData();
		// 未プレイ難易度リスト
		string[] Unplays();
	}
}

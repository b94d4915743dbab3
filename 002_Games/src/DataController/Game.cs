/*
 * Wraps the JSON object that the server returns for one game and reads each value from it on
 * demand, so the accessors go back to contents each time rather than to a copy. Questions turns
 * the contents into a question manager, mixed or single, for the controllers to draw from. Start
 * must succeed before Token and PlayID return anything but null, unless Resume has set the play
 * id. Finish then posts the session's AnswerData.
 */
namespace DataController
{
	using System.Collections;
	using System.Collections.Generic;
	using Monster.HTTP;
	using UnityEngine;

	/// <summary>
	/// One game as the server describes it: {"q_type", "bgm", "best_score", "points": [normal, hint,
	/// minus], "points_to_level": [...], "questions": [{"id", "name", "sortingnum", ...}]}, where a
	/// question's sortingnum is its level. A mix game lists its games instead: "games": [{"q_type",
	/// "points", "questions"}]. Start and Finish tell the server that a play begins and ends.
	/// </summary>
	public class Game : IGame
	{
		private readonly string qtype;
		private readonly JsonNode contents;
		/// <summary>
		/// Null until Start gets a response or Resume sets it.
		/// </summary>
		private string playID;
		/// <summary>
		/// Set only by Start; Resume leaves it as it was.
		/// </summary>
		private string token;

		public Game(string qtype, JsonNode contents)
		{
			this.qtype = qtype;
			this.contents = contents;
		}

		public string QType() { return qtype; }
		public string Bgm() { return contents["bgm"].Get<string>(); }
		public int? BestScore() { return contents["best_score"].Get<int?>(); }
		public int NormalPoint() { return contents["points"][0].Get<int>(); }
		public int HintPoint() { return contents["points"][1].Get<int>(); }
		public int MinusPoint() { return contents["points"][2].Get<int>(); }
		public string Token() { return token; }
		public string PlayID() { return playID; }

		/// <summary>
		/// Builds a fresh list from "points_to_level" on every call; the stage argument is not
		/// read, so every stage gets the same thresholds.
		/// </summary>
		public IList<int> PointsToLevel(Stage stage)
		{
			var points = new List<int>();
			for (int i = 0; i < contents["points_to_level"].Count; i++)
			{
				points.Add(contents["points_to_level"][i].Get<int>());
			}
			return points;
		}

		public IQuestionManager Questions()
		{
			IQuestionManager manager;
			// A non-empty "games" array marks a mix game: each game goes in whole, under level 0,
			// instead of its questions one by one.
			if (contents["games"].Count > 0)
			{
				manager = new MixQuestionManager();
				for (int i = 0; i < contents["games"].Count; i++)
				{
					manager.AddQuestion(0, (Dictionary<string, object>)contents["games"][i].obj);
				}
				return manager;
			}
			manager = new QuestionManager();
			var questions = contents["questions"];
			for (int i = 0; i < questions.Count; i++)
			{
				// A question's sortingnum is the level it is filed under; a question with
				// sortingnum 3 joins level 3.
				manager.AddQuestion(questions[i]["sortingnum"].Get<int>(), (Dictionary<string, object>)questions[i].obj);
			}
			return manager;
		}

		public IEnumerator Start(Stage stage)
		{
			var manager = WWWManager.Instance;
			yield return manager.SendData(new Dictionary<string, string>() { { "q_type", qtype }, { "stage", stage.ToString() } }, "games/start");
			// A cancelled request leaves playID and token as they were, so the caller has to check
			// WWWManager's Cancelled itself.
			if (!manager.Cancelled())
			{
				playID = manager.GetResponse()["play_id"].Get<string>();
				token = manager.GetResponse()["token"].Get<string>();
			}
		}

		public IEnumerator Finish(AnswerData questionData)
		{
			// The whole AnswerData goes as one JSON string under "data", keyed by the struct's
			// field names.
			yield return WWWManager.Instance.SendData(new Dictionary<string, string>() { { "data", JsonUtility.ToJson(questionData) } }, "games/finish");
		}

		public IEnumerator Stop(AnswerData questionData) { yield break; }

		/// <summary>
		/// From here on each member returns a fixed value and reads nothing from contents, except
		/// Resume, which keeps only the play id.
		/// </summary>
		public IList<IMedal> Medals() { return new List<IMedal>(); }
		public string BestRank() { return null; }
		public int? Ranking() { return null; }
		public int? TodayScore() { return null; }
		public string TodayRank() { return null; }
		public int? BeforeBestScore() { return null; }
		public string BeforeBestRank() { return null; }
		public int TimesPlayed() { return 0; }
		public int BeforeEXP() { return 0; }
		public int EXP() { return 0; }
		public bool PlayedBefore() { return false; }
		public float? Rate() { return null; }
		public bool HasNotice() { return false; }
		public bool IsEnd() { return false; }
		public bool IsNew() { return false; }
		public bool IsRenew() { return false; }
		public int? BatchType() { return null; }
		public int MedalCount() { return 0; }
		public bool CanUnlock() { return false; }
		public float? Time() { return null; }
		public int RankingLength() { return 0; }
		public int AgeRankingNum() { return 0; }
		public int AgeGroupRankingNum() { return 0; }
		public int LeagueRankingNum() { return 0; }
		public IList<IRank> AgeRanking() { return new List<IRank>(); }
		public IList<IRank> AgeGroupRanking() { return new List<IRank>(); }
		public IList<IRank> LeagueRanking() { return new List<IRank>(); }
		public IList<IPiece> UnlockPieces() { return new List<IPiece>(); }
		public Sprite Screenshot() { return null; }
		public IEnumerator RequestScreenshot() { yield break; }
		public Stage PlayedKind() { return Stage.easy; }
		public Stage BestKind() { return Stage.easy; }
		public IList<IPiece> Pieces() { return new List<IPiece>(); }
		public void Resume(string qtype, Stage stage, string playID) { this.playID = playID; }
		public IEvent EventData() { return null; }
		public string[] Unplays() { return new string[0]; }
	}
}

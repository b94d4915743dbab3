/*
 * Runs one timed quiz session: it keeps the countdown, the score, a current level per sub-game and
 * a log of every answer, and it builds the answer record sent when a game ends or is closed. Call
 * SetUp first. In a mix game, SetPoints must also supply the score table before NextQuestion,
 * because NextQuestion reads points[gameNum]. StartTimer counts playtime down. NextQuestion
 * chooses the level and the question, and Answer changes the score and logs the result through
 * AddAnswerData. RestoreScore rebuilds this state from a record made by OnGameClose, so that the
 * next NextQuestion resumes the unfinished question.
 */
namespace Core
{
    using System.Collections.Generic;
    using UnityEngine;

    public class GameModel : MonoBehaviour
    {
        /// <summary>
        /// Remaining seconds. StartTimer subtracts Time.deltaTime from it, and RestoreScore
        /// overwrites it with the saved value.
        /// </summary>
        [SerializeField] protected float playtime = 180;
        /// <summary>
        /// Running score, changed only by Answer and RestoreScore. GetLevel maps it to a level
        /// through ptToLevel.
        /// </summary>
        [SerializeField] protected int newscore;

        /// <summary>
        /// Points for a correct answer without a hint, for a correct answer with a hint, and the
        /// amount taken off for a wrong one. In a mix game NextQuestion reloads all three from the
        /// points row of the current sub-game.
        /// </summary>
        [SerializeField] protected int normalScore = 30;
        [SerializeField] protected int hintScore = 10;
        [SerializeField] protected int minusScore = 10;

        [SerializeField] protected int correctCount;

        /// <summary>
        /// Source of the question manager and the level thresholds, and the object StartTimer hands
        /// the finished record to.
        /// </summary>
        protected DataController.IGame game;
        private DataController.Stage stage;

        private OnGameFinished onGameFinished;

        private bool isPausing;

        private IQuestionManager questionManager;
        private IQuestionLevel levelManager;

        /// <summary>
        /// Current level index for each sub-game, indexed by gameNum. It has one slot for a single
        /// game and one slot per qtype of the mix manager.
        /// </summary>
        private int[] level;
        /// <summary>
        /// Position within the current level. The test stage walks questions in order with it, and
        /// the practise game divides it by level.Length.
        /// </summary>
        private int questionNum;

        /// <summary>
        /// Reset by every NextQuestion. A set hint changes the points an answer earns and stops
        /// EnableHint from firing again.
        /// </summary>
        protected bool usedHint;
        /// <summary>
        /// Set through SetAnswering. While it is true, StartTimer waits before finishing, and
        /// EnableHint and EnableSkip stay silent.
        /// </summary>
        protected bool answering;

        private bool isFirstQuestion = true;

        private string testQuestion;

        /// <summary>
        /// Set only by RestoreScore. It makes the first NextQuestion return this question index and
        /// makes IsNewGame false.
        /// </summary>
        private int? unfinishedQuestion;

        protected int questionsAnswered;

        /// <summary>
        /// Value of playtime when the current question was shown. AddAnswerData logs startTime
        /// minus playtime as the seconds spent, for example 170 - 162.5 = "7.5".
        /// </summary>
        private float startTime;

        /// <summary>
        /// Id of the current question. EnableHint and EnableSkip compare it before and after their
        /// wait to tell whether the question changed.
        /// </summary>
        private string questionName;

        private List<DataController.Answer> answers = new List<DataController.Answer>();

        /// <summary>
        /// Score thresholds read by GetLevel. Entry i is the lowest score that counts as level i +
        /// 1.
        /// </summary>
        private IList<int> ptToLevel;

        /// <summary>
        /// One row per sub-game holding normal, hint and minus points, in that order.
        /// </summary>
        private int[][] points = null;

        /// <summary>
        /// True for the first question shown after a restore, and recorded in every answer logged
        /// for it.
        /// </summary>
        private bool stopped;
        /// <summary>
        /// Makes the NextQuestion that follows RestoreScore keep the restored sub-game, level and
        /// startTime. That call clears the flag.
        /// </summary>
        private bool restoredScore;

        /// <summary>
        /// Pauses left. OnGameClose refuses to save at zero and stores one less than this count.
        /// </summary>
        private int pauseCount = 3;
        private bool timesUp;
        protected DataController.AnswerData answerData;
        protected bool started;

        private bool isMixGame;
        private bool isPractiseGame;

        private MixQuestionManager mixQuestionManager;
        /// <summary>
        /// Index of the current sub-game in a mix game. It stays 0 otherwise.
        /// </summary>
        private int gameNum;

        public void SetUp(string qtype, DataController.Stage stage, DataController.IGame game)
        {
            this.stage = stage;
            this.game = game;
            questionManager = game.Questions();

            ptToLevel = game.PointsToLevel(stage);

            answerData = new DataController.AnswerData();
            answerData.q_type = qtype;
            answerData.stage = stage.ToString();
            answers = new List<DataController.Answer>();

            if (Const.Qtypes.IsMixGame(qtype))
            {
                isMixGame = true;
                isPractiseGame = Const.Qtypes.IsPractiseGame(qtype);
                mixQuestionManager = questionManager as MixQuestionManager;
                // One level slot per qtype. This relies on the question manager being a
                // MixQuestionManager whenever the qtype is a mix game.
                level = new int[mixQuestionManager.Qtypes().Length];
            }
            else
            {
                level = new int[1];
            }

            // Sets levelManager and level[gameNum] to level 0. NextQuestion needs a level manager
            // from its very first call.
            ChangeLevel(0);
        }

        public void SetPlayTime(float time)
        {
            // Zero or negative values are ignored, so the inspector value stays in place.
            if (time > 0)
            {
                playtime = time;
            }
        }

        public void SetTestQuestion(string quesiton)
        {
            testQuestion = quesiton;
        }

        public void SetTokens(string play_id, string token)
        {
            answerData.id = play_id;
            answerData.token = token;
        }

        /// <summary>
        /// Runs once per fixed update until time is up. While paused, it still reports the
        /// unchanged playtime through onUpdate each step.
        /// </summary>
        public virtual System.Collections.IEnumerator StartTimer(OnTimeUpdate onUpdate, OnTimesUp onTimesUp, OnResult onResult)
        {
            started = true;
            while (!timesUp)
            {
                if (!isPausing)
                {
                    playtime -= Time.deltaTime;
                }

                // Handlers added through AddOnGameFinishedEvent fire first. The timer then waits
                // for any answer in progress so that its log entry is in place; if none is in
                // progress, it logs a timeout with status "3". Only after that does it build the
                // final record.
                if (playtime < 0)
                {
                    timesUp = true;
                    onGameFinished();

                    if (answering)
                    {
                        yield return new WaitUntil(() => !answering);
                    }
                    else
                    {
                        AddAnswerData("3", null);
                    }

                    onTimesUp();

                    // OnGameFinished() is evaluated here, after onTimesUp, so the record includes
                    // every entry logged up to this point. timesUp is already true, so the loop
                    // ends after this pass.
                    yield return game.Finish(OnGameFinished());

                    onResult(newscore, game);
                }
                else
                {
                    onUpdate(playtime);
                }

                yield return new WaitForFixedUpdate();
            }
        }

        /// <summary>
        /// Waits for StartTimer and then reports progress from 0 to about 1 over 5 seconds of frame
        /// time, whether or not the game is paused. It calls onHint only if the same question is
        /// still showing, no answer is in progress and no hint has been used.
        /// </summary>
        public System.Collections.IEnumerator EnableHint(System.Action onHint, System.Action<float> onHintProgress)
        {
            while (!started)
            {
                yield return new WaitForEndOfFrame();
            }

            var currentQuestion = questionName;
            float waittime = 5;
            var time = 0f;

            while (time <= waittime)
            {
                onHintProgress(time / waittime);

                time += Time.deltaTime;

                yield return new WaitForFixedUpdate();
            }

            if (currentQuestion == questionName && !answering && !usedHint)
            {
                onHint();
            }
        }

        /// <summary>
        /// Works like EnableHint, but over 10 seconds and without the usedHint check.
        /// </summary>
        public System.Collections.IEnumerator EnableSkip(System.Action onSkip, System.Action<float> onSkipProgress)
        {
            while (!started)
            {
                yield return new WaitForEndOfFrame();
            }

            var currentQuestion = questionName;
            float waittime = 10;
            var time = 0f;

            while (time <= waittime)
            {
                onSkipProgress(time / waittime);

                time += Time.deltaTime;

                yield return new WaitForFixedUpdate();
            }

            if (currentQuestion == questionName && !answering)
            {
                onSkip();
            }
        }

        public void Pause()
        {
            isPausing = true;
        }

        public void Resume()
        {
            isPausing = false;
        }

        public void ReducePauseCount()
        {
            pauseCount--;
        }

        public int PauseCount()
        {
            return pauseCount;
        }

        public bool IsTimeUp()
        {
            return timesUp;
        }

        /// <summary>
        /// Returns a dictionary describing the next question, or null when a test stage has used
        /// every question of its last level.
        /// </summary>
        public Dictionary<string, object> NextQuestion()
        {
            // After the first question of a mix game, the sub-game rotates cyclically: with 3
            // qtypes, gameNum goes 0, 1, 2, 0. It then switches to that sub-game's saved level. A
            // restore skips this step so the resumed sub-game stays.
            if (!isFirstQuestion && isMixGame && !restoredScore)
            {
                if (gameNum == level.Length - 1)
                {
                    gameNum = 0;
                }
                else
                {
                    gameNum++;
                }

                mixQuestionManager.SetPointer(gameNum);
                ChangeLevel(level[gameNum]);
            }

            if (isMixGame)
            {
                normalScore = points[gameNum][0];
                hintScore = points[gameNum][1];
                minusScore = points[gameNum][2];
            }

            Dictionary<string, object> question;

            // In the test stage, levels advance in order once every question of the current level
            // is used. Outside the test stage, the level follows the score.
            if (stage == DataController.Stage.test)
            {
                if (levelManager.NumberOfQuestions() == questionNum && level[gameNum] == questionManager.NumberOfLevels() - 1)
                {
                    return null;
                }
                else if (levelManager.NumberOfQuestions() == questionNum)
                {
                    level[gameNum]++;
                    ChangeLevel(level[gameNum]);
                    questionNum = 0;
                }
            }
            else if (!restoredScore)
            {
                CheckScoreForLevelChange();
            }

            if (stage == DataController.Stage.test)
            {
                // A requested test question is searched for once. StartFromTestQuestion leaves
                // questionNum on the match, and the increment here moves past it.
                if (!string.IsNullOrEmpty(testQuestion))
                {
                    question = StartFromTestQuestion();
                    questionNum++;
                    testQuestion = null;
                }
                else
                {
                    question = levelManager.GetQuestion(questionNum++);
                }
            }
            else if (isPractiseGame)
            {
                // Divides by the number of sub-games so each sub-game in a round gets the same
                // question index. With 2 qtypes, questionNum 0 and 1 both give question 0, and 2
                // and 3 give question 1. The index wraps to 0 when the level runs out.
                int currentNum = questionNum / level.Length;

                if (levelManager.NumberOfQuestions() == currentNum)
                {
                    questionNum = 0;
                    currentNum = 0;
                }

                question = levelManager.GetQuestion(currentNum);
                questionNum++;
            }
            else if (isFirstQuestion && unfinishedQuestion.HasValue)
            {
                question = levelManager.GetQuestion(unfinishedQuestion.Value);
            }
            else if (isFirstQuestion)
            {
                // A new game always opens with the level's touch-hint question.
                question = levelManager.GetTouchHintQuestion();
            }
            else
            {
                question = levelManager.GetRandomQuestion();
            }

            // If the question has no id, questionName keeps the previous value.
            if (question.ContainsKey("id") && question["id"] != null)
            {
                questionName = question["id"].ToString();
            }

            // After a restore, startTime stays as RestoreScore computed it, so the time logged for
            // the resumed question carries on from the saved session.
            if (restoredScore)
            {
                stopped = true;
                restoredScore = false;
            }
            else
            {
                stopped = false;

                startTime = playtime;
            }

            usedHint = false;
            isFirstQuestion = false;

            // Tags the question with its sub-game index so callers can tell which game it belongs
            // to.
            if (isMixGame)
            {
                if (question.ContainsKey("CurrentGameNum"))
                {
                    question["CurrentGameNum"] = gameNum;
                }
                else
                {
                    question.Add("CurrentGameNum", gameNum);
                }
            }

            return question;
        }

        public bool IsNewGame()
        {
            return !unfinishedQuestion.HasValue;
        }

        /// <summary>
        /// Writes into level[gameNum], so SetUp must have sized the level array first.
        /// </summary>
        public void ChangeLevel(int levelNum)
        {
            levelManager = questionManager.GetLevel(levelNum);
            level[gameNum] = levelNum;
        }

        /// <summary>
        /// Treats the "sortingnum" of a level's first question as the score level needed to enter
        /// that level, and moves at most one step per call. Example: the current level is 2 with
        /// sortingnum 3 and level 3 has sortingnum 5. GetLevel 5 or more moves up to 3, GetLevel 2
        /// or less moves down to 1, and 3 or 4 stays.
        /// </summary>
        private void CheckScoreForLevelChange()
        {
            int currentLevel = GetLevel();

            if (questionManager.NumberOfLevels() != level[gameNum] + 1)
            {
                var nextScore = System.Convert.ToInt32(questionManager.GetLevel(level[gameNum] + 1).GetQuestion(0)["sortingnum"]);

                if (currentLevel >= nextScore)
                {
                    ChangeLevel(level[gameNum] + 1);
                    return;
                }
            }

            if (level[gameNum] != 0)
            {
                var nextScore = System.Convert.ToInt32(questionManager.GetLevel(level[gameNum]).GetQuestion(0)["sortingnum"]) - 1;

                if (currentLevel <= nextScore)
                {
                    ChangeLevel(level[gameNum] - 1);
                    return;
                }
            }
        }

        /// <summary>
        /// Scans every level in order, comparing each question's "name" with testQuestion. On a
        /// match it returns with levelManager, level and questionNum set to that question; with no
        /// match it throws.
        /// </summary>
        private Dictionary<string, object> StartFromTestQuestion()
        {
            for (int i = 0; i < questionManager.NumberOfLevels(); i++)
            {
                ChangeLevel(i);

                for (int j = 0; j < levelManager.NumberOfQuestions(); j++)
                {
                    var q = levelManager.GetQuestion(j);
                    questionNum = j;

                    if (q["name"].ToString() == testQuestion)
                    {
                        return q;
                    }
                }
            }

            throw new System.Exception(testQuestion + "を見つかれませんでしたよん！！");
        }

        /// <summary>
        /// Walks the thresholds from the highest. With ptToLevel [100, 250], a score of 300 gives
        /// 2, 120 gives 1 and 50 gives 0. A score of 0 always gives 0.
        /// </summary>
        public int GetLevel()
        {
            if (newscore == 0)
            {
                return 0;
            }

            for (int i = ptToLevel.Count - 1; i >= 0; i--)
            {
                if (newscore >= ptToLevel[i])
                {
                    return i + 1;
                }
            }

            return 0;
        }

        public void UsedSkip()
        {
            AddAnswerData("2", null);
        }

        public void SetUsedHint(bool hint)
        {
            usedHint = hint;
        }

        public int GetScore()
        {
            return newscore;
        }

        public int QuestionCount()
        {
            return questionsAnswered;
        }

        public void SetAnswering(bool ans)
        {
            answering = ans;
        }

        /// <summary>
        /// Logs a stop entry with status "4" and returns the shared record without refreshing its
        /// totals.
        /// </summary>
        public DataController.AnswerData StopGame()
        {
            AddAnswerData("4", null);

            return answerData;
        }

        /// <summary>
        /// Copies the log into a fresh array and stamps the remaining time, score and answer count
        /// onto the shared answerData.
        /// </summary>
        public DataController.AnswerData OnGameFinished()
        {
            DataController.Answer[] a = new DataController.Answer[answers.Count];

            for (int i = 0; i < answers.Count; i++)
            {
                a[i] = answers[i];
            }

            answerData.answers = a;
            answerData.currentTime = playtime;
            answerData.score = newscore;
            answerData.questionsAnswered = questionsAnswered;

            return answerData;
        }

        public DataController.AnswerData? OnGameClose()
        {
            // Null means no pause is left, and nothing is logged.
            if (pauseCount == 0)
            {
                return null;
            }

            // Adds a "-" marker entry. RestoreScore later leaves out the last entry and reads only
            // its seconds, so the marker never returns to the log.
            AddAnswerData("-", "-");
            DataController.Answer[] a = new DataController.Answer[answers.Count];
            for (int i = 0; i < answers.Count; i++)
            {
                a[i] = answers[i];
            }

            answerData.answers = a;
            answerData.currentTime = playtime;
            answerData.score = newscore;
            answerData.questionsAnswered = questionsAnswered;
            answerData.pauseCount = pauseCount - 1;

            // Converts the manager's answered question numbers, arranged per game and per level,
            // into GameLevel and Level records so they can be restored later.
            var answeredData = questionManager.GetQuestionAnsweredData();

            var gameLevels = new DataController.GameLevel[answeredData.Length];
            for (int gameNum1 = 0; gameNum1 < answeredData.Length; gameNum1++)
            {
                var levels = answeredData[gameNum1];

                var eachLevel = new DataController.Level[levels.Length];
                for (int levelNum1 = 0; levelNum1 < levels.Length; levelNum1++)
                {
                    var eachLevel2 = new DataController.Level();
                    eachLevel2.levelNum = levelNum1;
                    eachLevel2.answeredQuestionNums = levels[levelNum1];
                    eachLevel[levelNum1] = eachLevel2;
                }
                gameLevels[gameNum1].levels = eachLevel;
            }

            answerData.gameLevel = gameLevels;

            answerData.lastLevel = level;
            answerData.lastGameNum = gameNum;

            // The last question number answered in the current sub-game's current level.
            // RestoreScore turns it into unfinishedQuestion.
            answerData.lastGame = gameLevels[gameNum].levels[level[gameNum]].answeredQuestionNums[gameLevels[gameNum].levels[level[gameNum]].answeredQuestionNums.Length - 1];

            return answerData;
        }

        /// <summary>
        /// A wrong answer deducts only when the score is strictly above minusScore. With a score of
        /// 10 and minusScore 10, nothing is taken off and points is 0. Points reports the size of
        /// the change, never its sign.
        /// </summary>
        public virtual Points Answer(bool correct, string answerContents)
        {
            var points = 0;

            if (correct)
            {
                points = usedHint ? hintScore : normalScore;
                newscore += points;
                correctCount++;
            }
            else if (minusScore < newscore)
            {
                points = minusScore;
                newscore -= minusScore;
            }

            questionsAnswered++;

            AddAnswerData(correct ? "1" : "0", answerContents);

            return new Points(newscore, points, correctCount);
        }

        /// <summary>
        /// Adds gamePoints and halves it with integer division when a hint was used, so 15 becomes
        /// 7.
        /// </summary>
        public virtual Points Answer(bool correct, string answerContents, int gamePoints)
        {
            var points = 0;

            points = usedHint ? (gamePoints / 2) : gamePoints;

            newscore += points;
            correctCount++;
            questionsAnswered++;
            AddAnswerData(correct ? "1" : "0", answerContents);

            return new Points(newscore, points, correctCount);
        }

        /// <summary>
        /// status 0: wrong, 1: correct, 2: skip, 3: timesup, 4: stop
        /// </summary>
        public void AddAnswerData(string status, string answerContents)
        {
            DataController.Answer a = new DataController.Answer();
            a.question_id = questionName;
            a.status = status;
            a.second = (startTime - playtime).ToString();
            a.is_hint = usedHint ? "True" : "False";
            a.stopped = stopped.ToString();
            a.answer = answerContents;
            answers.Add(a);
        }

        /// <summary>
        /// The first row applies until NextQuestion reloads the values for the current sub-game.
        /// </summary>
        public void SetPoints(int[][] points)
        {
            this.points = points;
            normalScore = points[0][0];
            hintScore = points[0][1];
            minusScore = points[0][2];
        }

        /// <summary>
        /// Drops the most recent log entry. It does nothing when the log is empty.
        /// </summary>
        public void RemoveLast()
        {
            if (answers.Count > 0)
            {
                answers.RemoveAt(answers.Count - 1);
            }
        }

        /// <summary>
        /// SetUp must run first, because this reads isMixGame and mixQuestionManager. Every saved
        /// answer except the last is copied back, and startTime is derived from the saved
        /// currentTime and the last entry's seconds.
        /// </summary>
        public void RestoreScore(DataController.AnswerData answerData)
        {
            restoredScore = true;
            this.answerData = answerData;
            for (int i = 0; i < answerData.answers.Length - 1; i++)
            {
                answers.Add(answerData.answers[i]);
            }
            var lastAnswer = answerData.answers[answerData.answers.Length - 1];
            startTime = (answerData.currentTime - System.Convert.ToSingle(lastAnswer.second));

            var levels = new int[answerData.gameLevel.Length][][];
            for (int gameNum = 0; gameNum < answerData.gameLevel.Length; gameNum++)
            {
                var gameLevels = answerData.gameLevel[gameNum];
                var eachLevel = new int[gameLevels.levels.Length][];
                for (int levelNum = 0; levelNum < gameLevels.levels.Length; levelNum++)
                {
                    var levelData = gameLevels.levels[levelNum];
                    eachLevel[levelNum] = levelData.answeredQuestionNums;
                }

                levels[gameNum] = eachLevel;
            }


            playtime = answerData.currentTime;
            newscore = answerData.score;
            gameNum = answerData.lastGameNum;
            // The saved level array replaces the one SetUp made. The pointer is set before
            // ChangeLevel so that the level manager comes from the restored sub-game.
            level = answerData.lastLevel;
            pauseCount = answerData.pauseCount;


            questionManager.SetQuestionAnsweredData(levels);

            if (isMixGame)
            {
                mixQuestionManager.SetPointer(gameNum);
            }

            ChangeLevel(level[gameNum]);
            unfinishedQuestion = answerData.lastGame;
        }

        public void AddOnGameFinishedEvent(OnGameFinished onGameFinished)
        {
            this.onGameFinished += onGameFinished;
        }
    }

    /// <summary>
    /// Result of one Answer call: the new total, the points added or taken off, and the running
    /// correct count.
    /// </summary>
    public class Points
    {
        public int newscore;
        public int points;
        public int correctCount;

        public Points(int newscore, int points, int correctCount)
        {
            this.newscore = newscore;
            this.points = points;
            this.correctCount = correctCount;
        }
    }
}

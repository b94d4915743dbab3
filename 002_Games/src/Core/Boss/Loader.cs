/*
 * Sets up a battle scene. The static SetGame stores match settings from JSON before the scene
 * loads. Start then instantiates the game prefab for the question type, adds a practice or regular
 * model, fetches game data, wires model, view and controller together, adds the players, and
 * reports loaded. When the model raises StartGame, OnStart clears the loading state, runs the
 * countdown and game start, then hands play tokens to the model and logs the start.
 */
using System.Collections;
using Monster.Utils;
using UnityEngine;

namespace Core.Boss
{
    public class Loader : MonoBehaviour
    {
        [SerializeField]
        private BossView gameView;

        /// <summary>
        /// The static fields carry values from SetGame to the instance created with the scene.
        /// </summary>
        private static string qtype;
        private static DataController.Stage stage;
        private static JsonNode playerJsons;
        private static string[] weapons;
        private static string userToken;
        private static MonsterFactory monsterFactory;
        private static float bossAtkTime;
        private static World world;
        private static Place place;
        private static float timeLimit;
        private static bool isPractise;
        private static bool isBoss;
        private static bool isStrong;
        /// <summary>
        /// Set by GetData when the fetch is cancelled; Start then stops before any wiring.
        /// </summary>
        private bool error;

        private DataController.IGame gameData;
        private IGameController gameController;
        private BossModel bossModel;

        private IEnumerator Start()
        {
            AndroidEscape.Instance.SetAction(null);
            AudioManager.Instance.StopBGM();

            // The prefab at External/GamePrefabs/<qtype> must carry a component implementing
            // IGameController.
            var game = Instantiate(Resources.Load("External/GamePrefabs/" + qtype)) as GameObject;
            gameController = game.GetComponent<IGameController>();

            if (isPractise)
            {
                // PractiseModel is stored in the BossModel field, so it has to derive from
                // BossModel.
                bossModel = gameObject.AddComponent<PractiseModel>();
            }
            else
            {
                bossModel = gameObject.AddComponent<BossModel>();
            }

            bossModel.view = gameView;

            // Everything after this reads gameData, so it waits until GetData has finished or set
            // error.
            yield return GetData();

            if (error)
            {
                yield break;
            }

            var questionManager = gameData.Questions();
            var mixQuestionManager = questionManager as MixQuestionManager;

            // Mixed question sets supply their own point rows. Other games use one row of normal,
            // hint and minus points.
            int[][] points = mixQuestionManager != null ? mixQuestionManager.Points() : new[] { new[]
            {
                gameData.NormalPoint(), gameData.HintPoint(), gameData.MinusPoint()
            }};

            // Tutorial mode is on unless the stored flag converts to true.
            var isTutorial = !System.Convert.ToBoolean(PlayerPrefs.GetString(Constants.FINISHED_TUTORIAL));

            bossModel.SetTimeLimit(timeLimit, isTutorial);
            bossModel.SetUp(qtype, stage, gameData);
            bossModel.SetPoints(points);

            // E.g. a bossatktime of 10 gives 0.5; this value goes to both the model and the view.
            var attackTime = bossAtkTime / 20f;

            bossModel.SetAttack(attackTime);
            gameView.SetMonsterContent(isPractise, bossModel, monsterFactory, world, place, attackTime, timeLimit, isBoss, isStrong, isTutorial);
            gameView.SetContents(qtype, stage, gameController, gameData.Bgm(), gameData.BestScore());
            gameController.Set(bossModel, gameView, qtype, stage, false);
            if (mixQuestionManager != null)
            {
                gameController.SetMixQtypes(mixQuestionManager.Qtypes());
            }
            gameView.AddPlayers(playerJsons, weapons, userToken);

            // The handler is subscribed before SendLoaded, so it is already in place if the start
            // is raised in response.
            bossModel.StartGame += OnStart;
            bossModel.SendLoaded();
        }

        /// <summary>
        /// A cancelled fetch sets error, returns the scene loader state and leaves gameData unset;
        /// otherwise gameData holds the fetched game.
        /// </summary>
        private IEnumerator GetData()
        {
            error = false;

            var factory = new DataController.GameFactory(qtype, stage, this);
            yield return StartCoroutine(factory.GetContents());

            if(factory.Cancelled())
            {
                error = true;
                MonsterSceneLoader.Instance.LoadingMain(false);

                yield break;
            }

            gameData = factory.GetGame();
        }

        /// <summary>
        /// Order matters: the gesture hint is cancelled, the countdown finishes, and the game start
        /// completes before the play ID and token are read from gameData.
        /// </summary>
        private IEnumerator OnStart()
        {
            MonsterSceneLoader.Instance.LoadingMain(false);

            GestureHint gestureHint = gameController.GetComponentInChildren<GestureHint>();

            if (gestureHint != null)
            {
                gestureHint.CancelHint();
            }

            yield return gameController.StartCountdown();
            yield return StartCoroutine(gameData.Start(stage));
            
            bossModel.SetTokens(gameData.PlayID(), gameData.Token());

            Analytics.GameStart(monsterFactory.GetLoggingName());
        }
        
        /// <summary>
        /// Reads the question type keyed by the user's token under "qtypes". Weapons are looked up
        /// per player token, in the order of "users", so weapons[i] matches playerJsons[i].
        /// "bossatktime" arrives as a double and is converted to float; "time_limit" arrives as a
        /// long and is stored as float.
        /// </summary>
        public static void SetGame(JsonNode jsonNode, string token, bool practise)
        {
            qtype = jsonNode["qtypes"][token].Get<string>();
            stage = DataController.StageConverter.GetStage(jsonNode["stage"].Get<string>());
            playerJsons = jsonNode["users"];
            weapons = new string[playerJsons.Count];

            for (var a = 0; a < playerJsons.Count; a++)
            {
                weapons[a] = jsonNode["weapons"][playerJsons[a]["token"].Get<string>()].Get<string>();
            }

            userToken = token;
            monsterFactory = new MonsterFactory(jsonNode["monsterid"].Get<string>());
            isBoss = jsonNode["kind"].Get<string>() == "boss";
            isStrong = jsonNode["strong_monster"].Get<bool>();
            bossAtkTime = System.Convert.ToSingle(jsonNode["bossatktime"].Get<double>());
            world = WorldFactory.GetWorld(jsonNode["world"].Get<string>());
            place = WorldFactory.GetPlace(jsonNode["area"].Get<string>());
            timeLimit = jsonNode["time_limit"].Get<long>();
            isPractise = practise;
        }
    }
}

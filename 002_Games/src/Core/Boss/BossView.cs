/*
 * Runs the screen for a multiplayer boss battle: it builds the stage and the player figures, plays
 * the opening countdown, and reacts to battle events from the controller and the boss model. Setup
 * must run in order: SetMonsterContent, then SetContents (which stores the puzzle panel size and
 * picks the left or right button set), then AddPlayers, then StartCountdown. ToggleGameView opens
 * and closes the puzzle area by resizing it and swapping camera depths. The flags isAnimating and
 * stopped are shared between the damage, score and finish coroutines. The end of a battle flows
 * through OnGameFinished, then ShowResults, OnContinueFromAllResults, ShowUserResults and
 * OnContinueFromUserResults, which loads the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using DataController;
using LitJson;
using Monster.Map;
using Monster.Tutorial;
using Monster.UI.MonsterCollection;
using Monster.Utils;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Core.Boss
{
    public class BossView : MonoBehaviour, GameView
    {
        /// <summary>
        /// State of each helper button. Free lets a tap reach the controller and Busy blocks it.
        /// Disable is sticky: only Invalidate* sets it, and every Toggle* method returns early once
        /// it is set, so nothing in this class brings that button back.
        /// </summary>
        private enum ButtonStatus
        {
            Free,
            Busy,
            Disable,
        }

        [Header("Cameras")]
        [SerializeField]
        private Camera backgroundCamera;
        [SerializeField]
        private Camera uiCamera;

        [Header("Background")]
        [SerializeField]
        private Transform backdrop;
        [SerializeField]
        private Transform stage;

        [Header("UI Header")]
        [SerializeField]
        private Image bossIcon;
        [SerializeField]
        private GameObject strongWarning;
        [SerializeField]
        private UserFace userFace;
        [SerializeField]
        private HPGague hpGague;
        [SerializeField]
        private ATKGague atkGague;
        [SerializeField]
        private HPGague teamHPGague;
        [SerializeField]
        private GameObject timerObject;
        [SerializeField]
        private Image timerImage;
        [SerializeField]
        private Text timerLabel;

        [Header("Stage")]
        [SerializeField]
        private Boss boss;
        [SerializeField]
        private GridLayoutGroup playerPosition;

        [Header("UI Contents")]
        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private GameObject background;
        [SerializeField]
        private GameObject border;
        [SerializeField]
        private RectTransform backgroundRect;
        [SerializeField]
        private RectTransform borderRect;
        [SerializeField]
        private GameObject charge;
        [SerializeField]
        private Countdown countdown;

        [Header("Game Buttons Left")]
        [SerializeField]
        private GameObject leftGameButtonPanel;
        [SerializeField]
        private Image leftRestartImage;
        [SerializeField]
        private ButtonAnimator leftRestartButton;
        [SerializeField]
        private Image leftHintImage;
        [SerializeField]
        private ButtonAnimator leftHintButton;
        [SerializeField]
        private Image leftSkipImage;
        [SerializeField]
        private ButtonAnimator leftSkipButton;

        [Header("Game Buttons Right")]
        [SerializeField]
        private GameObject rightGameButtonPanel;
        [SerializeField]
        private Image rightRestartImage;
        [SerializeField]
        private ButtonAnimator rightRestartButton;
        [SerializeField]
        private Image rightHintImage;
        [SerializeField]
        private ButtonAnimator rightHintButton;
        [SerializeField]
        private Image rightSkipImage;
        [SerializeField]
        private ButtonAnimator rightSkipButton;

        [Header("UI Footer")]
        [SerializeField]
        private BattleButtons battleButtons;

        [Header("UI Popups")]
        [SerializeField]
        private GameObject popupBackground;
        [SerializeField]
        private Image shadowBackground;
        [SerializeField]
        private HorizontalLayoutGroup resultLayoutGroup;
        [SerializeField]
        private GameObject victoryMessage;
        [SerializeField]
        private GameObject niceTryMessage;
        [SerializeField]
        private GameObject timeupMessage;
        [SerializeField]
        private GameObject allResults;
        [SerializeField]
        private ResultPanel[] resultPanels;
        [SerializeField]
        private GameObject[] resultTypes;
        [SerializeField]
        private GameObject allResultsContinue;
        [SerializeField]
        private SpriteAtlas gameSprites;
        [SerializeField]
        private GameObject userResults;
        [SerializeField]
        private UserFace resultUserFace;
        [SerializeField]
        private LevelGague levelGague;
        [SerializeField]
        private GameObject gemBox;
        [SerializeField]
        private Text gemCount;
        [SerializeField]
        private GameObject userResultsContinue;

        [Header("Extra")]
        [SerializeField]
        private GameObject pauseWindow;
        [SerializeField]
        private GameObject staminaWarning;
        [SerializeField]
        private GameTutorial gameTutorial;

        /// <summary>
        /// Sends save-attack, reset-attack and attack messages, and closes the socket on quit.
        /// </summary>
        private BossModel bossModel;
        private string qtype;
        private float timeLimit;

        /// <summary>
        /// All three start Busy, so taps are ignored until the controller marks a button usable or
        /// active.
        /// </summary>
        private ButtonStatus hintStatus = ButtonStatus.Busy;
        private ButtonStatus restartStatus = ButtonStatus.Busy;
        private ButtonStatus skipStatus = ButtonStatus.Busy;

        private string userToken;
        private bool isBoss;
        private World world;
        private IGameController game;
        private string bgm;
        /// <summary>
        /// Stored by SetContents but not read anywhere in this class.
        /// </summary>
        private int? bestScore;

        private AbstractPlayer user;
        /// <summary>
        /// Set while a damage or reset animation runs. OnGameFinished polls it every frame, so the
        /// result screens never cut into an animation.
        /// </summary>
        private bool isAnimating;
        /// <summary>
        /// Set once by OnGameFinished and never cleared. After that, damage and reset handlers stop
        /// reopening the puzzle view and the pause button is ignored.
        /// </summary>
        private bool stopped;
        /// <summary>
        /// Each flag makes its timer tint change and pulse run only once, even though OnTimeUpdate
        /// is called every tick.
        /// </summary>
        private bool timerOrange;
        private bool timerRed;

        /// <summary>
        /// Full size of the puzzle panel, captured in SetContents. ToggleGameView tweens between
        /// this and 200x200.
        /// </summary>
        private Vector2 backgroundSizeDelta;
        private bool unlockedMonster;

        /// <summary>
        /// isTutorial is cleared by FinishTutorial, but wasTutorial keeps the starting value so the
        /// results can still route tutorial runs differently.
        /// </summary>
        private bool isTutorial;
        private bool wasTutorial;

        /// <summary>
        /// These point at either the left or the right button set, chosen in SetContents. They stay
        /// null until then, so ToggleGameView and the button methods need SetContents to have run
        /// first.
        /// </summary>
        private GameObject gameButtonPanel;
        private Image restartImage;
        private ButtonAnimator restartButton;
        private Image hintImage;
        private ButtonAnimator hintButton;
        private Image skipImage;
        private ButtonAnimator skipButton;

        private MonsterFactory monsterFactory;

        private AbstractPlayer[] players;

        /// <summary>
        /// Fills in the boss, the backdrop and the header for one battle. It must run before
        /// AddPlayers, which passes the stored world and isBoss on to every player.
        /// </summary>
        public void SetMonsterContent(bool isPractise, BossModel bossModel, MonsterFactory monsterFactory, World world, Place place, float bossAtkTime, float timeLimit, bool isBoss, bool isStrong, bool isTutorial)
        {
            this.wasTutorial = isTutorial;
            this.isTutorial = isTutorial;

            this.bossModel = bossModel;
            this.timeLimit = timeLimit;
            this.isBoss = isBoss;
            this.monsterFactory = monsterFactory;
            this.world = world;

            // Shows the full limit at first; the cast truncates, so a limit of 90.9 shows as 90.
            timerLabel.text = ((int)timeLimit).ToString();

            boss.SetBoss(world, isBoss, monsterFactory.GetNormals(), monsterFactory.GetAttack(), monsterFactory.GetDown());
            
            var backdropPrefab = WorldFactory.GetBackdropImage(world, place);
            // Backdrop and stage prefabs are created as children of their anchor transforms, so
            // they inherit those positions.
            Instantiate(backdropPrefab, backdrop);

            var stagePrefab = WorldFactory.GetStageImage(world, place);
            Instantiate(stagePrefab, stage);

            bossIcon.sprite = monsterFactory.GetIcon();
            strongWarning.SetActive(isStrong);

            atkGague.SetUp(bossAtkTime);

            userFace.SetFromSaved();
            resultUserFace.SetFromSaved();

            // Practice and tutorial runs hide the stamina warning; other runs leave its scene
            // state as it is.
            if (isPractise || isTutorial)
            {
                staminaWarning.SetActive(false);
            }
        }

        /// <summary>
        /// Sizes the puzzle panel, chooses the button layout and registers for pause. It starts a
        /// closing ToggleGameView, so the puzzle area begins hidden until the countdown ends.
        /// </summary>
        public void SetContents(string qtype, DataController.Stage stage, IGameController gameController, string bgm, int? bestScore)
        {
            this.qtype = qtype;

            this.game = gameController;
            this.bgm = bgm;
            this.bestScore = bestScore;

            // Caps the panel width at 2000. For example, a 2400 wide rect gives 2000 and a 1600
            // wide rect keeps 1600; the height is kept as it is.
            var bw = backgroundRect.rect.width >= 2000.0f ? 2000.0f : backgroundRect.rect.width;
            this.backgroundSizeDelta = new Vector2(bw, backgroundRect.rect.height);

            // Centered anchors make sizeDelta equal to the real size, which lets ToggleGameView
            // animate the panel by writing sizeDelta alone.
            backgroundRect.anchorMin = new Vector2(0.5f, 0.5f);
            backgroundRect.anchorMax = new Vector2(0.5f, 0.5f);
            backgroundRect.sizeDelta = backgroundSizeDelta;

            borderRect.anchorMin = new Vector2(0.5f, 0.5f);
            borderRect.anchorMax = new Vector2(0.5f, 0.5f);
            borderRect.sizeDelta = backgroundSizeDelta;

            // Light question types get an 80% opaque background.
            if (Const.Qtypes.IsLightGame(qtype))
            {
                this.backgroundImage.color = new Color(1f, 1f, 1f, 0.8f);
            }

            if (qtype == Const.Qtypes.SEEABOVE)
            {
                this.border.GetComponent<Image>().color = Color.clear;
            }

            // Wide panels use the left button set and spread the result panels out. A width of
            // 1600 exceeds 1440, so it picks left, with spacing 40 and left padding -20; a width
            // of 1200 picks right and keeps the layout defaults.
            var isL = false;
            if (this.backgroundSizeDelta.x > 1440f)
            {
                isL = true;
                resultLayoutGroup.spacing = 40;
                resultLayoutGroup.padding.left = -20;
            }

            gameButtonPanel = isL ? leftGameButtonPanel : rightGameButtonPanel;
            restartImage = isL ? leftRestartImage : rightRestartImage;
            restartButton = isL ? leftRestartButton : rightRestartButton;
            hintImage = isL ? leftHintImage : rightHintImage;
            hintButton = isL ? leftHintButton : rightHintButton;
            skipImage = isL ? leftSkipImage : rightSkipImage;
            skipButton = isL ? leftSkipButton : rightSkipButton;

            // Sets all three buttons to empty fill and not interactable on the chosen side.
            InitializeButtons();

            battleButtons.DisableAttackButton();
            battleButtons.DisableSaveAttackButton();

            // Moving the app to the background opens the pause window, the same as the pause
            // button.
            gameController.AddOnSendToBackgroundEvent(OnClickedPauseBtn);
            
            StartCoroutine(ToggleGameView(false));
        }

        /// <summary>
        /// Builds one player figure per JSON entry. weapons must have at least as many entries as
        /// playerJsons, in the same order. The figure type comes from the weapon text before its
        /// first underscore, for example "sword_2" gives "sword".
        /// </summary>
        public void AddPlayers(JsonNode playerJsons, string[] weapons, string userToken)
        {
            this.userToken = userToken;

            this.players = new AbstractPlayer[playerJsons.Count];
            for (var i = 0; i < this.players.Length; i++)
            {
                this.players[i] = AbstractPlayer.GetPlayer(weapons[i].Split('_')[0], playerPosition.transform);

                var playerJson = playerJsons[i];

                // The local player is found by token. At least one entry must match userToken,
                // because user is used without a null check right after the loop.
                var isUser = playerJson["token"].Get<string>() == userToken;

                this.players[i].SetUp(
                    playerJson["name"].Get<string>(),
                    playerJson["token"].Get<string>(),
                    isUser,
                    playerJson["face"].Get<string>(),
                    playerJson["clothes"].Get<string>(),
                    playerJson["eye"].Get<string>(),
                    playerJson["hat"].Get<string>(),
                    playerJson["hatcolor"].Get<string>(),
                    weapons[i],
                    playerJson["shield_level"].Get<long>().ToString(),
                    boss.transform,
                    world,
                    isBoss);

                if (isUser)
                {
                    this.user = this.players[i];
                }
            }

            // The last sibling is drawn on top among UI siblings, so the local player is not
            // hidden behind teammates.
            user.transform.SetAsLastSibling();

            StartCoroutine(WaitThenSet());
        }

        /// <summary>
        /// Waits one frame for the GridLayoutGroup to place the players, then turns the group off
        /// so the layout no longer repositions them. Each player then confirms its settled
        /// position.
        /// </summary>
        private IEnumerator WaitThenSet()
        {
            yield return new WaitForEndOfFrame();
            playerPosition.enabled = false;
            for (var i = 0; i < players.Length; i++)
            {
                players[i].ConfirmPosition();
            }
        }

        /// <summary>
        /// Opening sequence: the boss enters, the team gauge and then the boss gauge fill half a
        /// second apart, the countdown runs, and the players start their battle animation. The
        /// puzzle view opens only after that, and then the controller is told the game has started.
        /// </summary>
        public IEnumerator StartCountdown()
        {
            yield return boss.Entry();

            yield return new WaitForSeconds(0.5f);
            StartCoroutine(teamHPGague.Fill());

            yield return new WaitForSeconds(0.5f);
            StartCoroutine(hpGague.Fill());

            yield return new WaitForSeconds(1.0f);

            // Size of countdown is large and expensive when generating a frame. Do not touch singleton instance before calling this not to generate the game press.
            countdown.gameObject.SetActive(true);
            yield return countdown.StartCountdown();
            countdown.gameObject.SetActive(false);
         
            for (var i = 0; i < players.Length; i++)
            {
                StartCoroutine(players[i].BattleAnimate());
            }

            yield return new WaitForSeconds(0.5f);
            yield return ToggleGameView(true);

            this.game.OnStartedGame();

            // In the tutorial the first tutorial step is shown instead of binding the Android back
            // key to pause.
            if (isTutorial)
            {
                StartCoroutine(gameTutorial.ShowTutorial1(bossModel));
            }
            else
            {
                AndroidEscape.Instance.SetAction(OnClickedPauseBtn);
            }
        }

        public void SetTitle(string title)
        {
        }

        public void SetSubtitle(string subtitle)
        {
        }

        /// <summary>
        /// Sends the score change to either the charge flow or the penalty flow; newscore and
        /// correctPoints do not change which flow runs.
        /// </summary>
        public IEnumerator ChangeScore(bool correct, int newscore, int points, int correctPoints)
        {
            if (correct)
            {
                yield return AddPoint(newscore, points);
            }
            else
            {
                yield return DeductPoint(newscore, points);
            }
        }

        /// <summary>
        /// The fill is the remaining share of the limit: 15 of 60 seconds gives 0.25. When counting
        /// down from 60, the second branch fires once at 20 and the first fires once at 10. Each
        /// one changes the tint of the image and label and pulses the timer.
        /// </summary>
        public void OnTimeUpdate(float playtime)
        {
            timerImage.fillAmount = playtime / timeLimit;
            timerLabel.text = ((int)playtime).ToString();
            if (timerRed == false && playtime <= 10)
            {
                timerRed = true;
                timerImage.color = new Color32(204, 58, 59, 255);
                timerLabel.color = new Color32(204, 58, 59, 255);
                StartCoroutine(AnimateTimer());
            }
            else if (timerOrange == false && playtime <= 20)
            {
                timerOrange = true;
                timerImage.color = new Color32(239, 224, 43, 255);
                timerLabel.color = new Color32(239, 224, 43, 255);
                StartCoroutine(AnimateTimer());
            }
        }

        public void UpdateAttack(int blockCount)
        {
            atkGague.SetAttack(blockCount);
        }

        /// <summary>
        /// Scales the timer up to 1.2 over 0.3 seconds, then back to 1.
        /// </summary>
        private IEnumerator AnimateTimer()
        {
            iTween.ScaleTo(timerObject, new Vector3(1.2f, 1.2f, 1f), 0.3f);
            yield return new WaitForSeconds(0.3f);
            iTween.ScaleTo(timerObject, Vector3.one, 0.3f);
        }

        /// <summary>
        /// The Usable variants change only the tap state; the Active variants below also update the
        /// button's fill and interactable look.
        /// </summary>
        public void ToggleHintUsable(bool usable)
        {
            if (hintStatus == ButtonStatus.Disable)
            {
                return;
            }

            if (usable)
            {
                hintStatus = ButtonStatus.Free;
            }
            else
            {
                hintStatus = ButtonStatus.Busy;
            }
        }

        public void ToggleRestartUsable(bool usable)
        {
            if (restartStatus == ButtonStatus.Disable)
            {
                return;
            }

            if (usable)
            {
                restartStatus = ButtonStatus.Free;
            }
            else
            {
                restartStatus = ButtonStatus.Busy;
            }
        }

        public void ToggleSkipUsable(bool usable)
        {
            if (skipStatus == ButtonStatus.Disable)
            {
                return;
            }

            if (usable)
            {
                skipStatus = ButtonStatus.Free;
            }
            else
            {
                skipStatus = ButtonStatus.Busy;
            }
        }

        public void ToggleHintActive(bool active)
        {
            if (hintStatus == ButtonStatus.Disable)
            {
                return;
            }

            if (active)
            {
                hintStatus = ButtonStatus.Free;
            }
            else
            {
                hintStatus = ButtonStatus.Busy;
            }
            ToggleHintView(active);
        }

        public void ToggleRestartActive(bool active)
        {
            if (restartStatus == ButtonStatus.Disable)
            {
                return;
            }

            if (active)
            {
                restartStatus = ButtonStatus.Free;
            }
            else
            {
                restartStatus = ButtonStatus.Busy;
            }
            ToggleRestartView(active);
        }

        public void ToggleSkipActive(bool active)
        {
            if (skipStatus == ButtonStatus.Disable)
            {
                return;
            }

            if (active)
            {
                skipStatus = ButtonStatus.Free;
            }
            else
            {
                skipStatus = ButtonStatus.Busy;
            }
            ToggleSkipView(active);
        }

        /// <summary>
        /// Permanently disables the hint button. Later ToggleHint* calls return early, so it stays
        /// empty and non-interactable for the rest of the battle.
        /// </summary>
        public void InvalidateHint()
        {
            hintStatus = ButtonStatus.Disable;
            hintButton.Interactable(false, 1f);
            hintImage.fillAmount = 0;
        }

        public void InvalidateRestart()
        {
            restartStatus = ButtonStatus.Disable;
            restartButton.Interactable(false, 1f);
            restartImage.fillAmount = 0;
        }

        public void InvalidateSkip()
        {
            skipStatus = ButtonStatus.Disable;
            skipButton.Interactable(false, 1f);
            skipImage.fillAmount = 0;
        }

        /// <summary>
        /// Plays one player's attack and lowers the boss gauge. The actor is found by token; if no
        /// token matches, it falls back to the local player, and if several match, the last one
        /// wins. The gauge damage runs without waiting, so isAnimating clears as soon as the attack
        /// animation ends.
        /// </summary>
        public IEnumerator OnDamage(string username, float hp)
        {
            isAnimating = true;

            var actor = user;
            for (var i = 0; i < players.Length; i++)
            {
                if (players[i].token == username)
                {
                    actor = players[i];
                }
            }

            yield return actor.Attack();
            StartCoroutine(hpGague.Damage(hp));

            isAnimating = false;

            // Only the local player's own attack resets the power meter and reopens the puzzle
            // view. Once stopped is set, the view stays closed for the results.
            if (actor != user)
            {
                yield break;
            }

            battleButtons.ResetPower();

            if (isTutorial)
            {
                StartCoroutine(gameTutorial.ShowTutorial6());
            }
            else if (!stopped)
            {
                yield return ToggleGameView(true);
            }
        }

        /// <summary>
        /// Shows a save attack for the player with this token, or for the local player if none
        /// matches.
        /// </summary>
        public void OnSaveAttack(string username, int gemCount)
        {
            var actor = user;
            for (var i = 0; i < players.Length; i++)
            {
                if (players[i].token == username)
                {
                    actor = players[i];
                }
            }
            actor.SaveAttack(gemCount);
        }

        public void OnResetAttack(string username)
        {
            var actor = user;
            for (var i = 0; i < players.Length; i++)
            {
                if (players[i].token == username)
                {
                    actor = players[i];
                }
            }

            // The local player's reset is already applied in WaitThenContinue before the reset is
            // sent, so only teammates are reset here.
            if (username != userToken)
            {
                actor.ResetPower();
            }
        }

        /// <summary>
        /// The boss attack calls back to hit every player, and then the team gauge is lowered. Both
        /// are awaited, so isAnimating covers the whole exchange.
        /// </summary>
        public IEnumerator OnTeamDamage(float damage)
        {
            isAnimating = true;

            yield return boss.Attack(() => 
            {
                for (var i = 0; i < players.Length; i++)
                {
                    players[i].Damage();
                }
            });
            yield return teamHPGague.Damage(damage);

            isAnimating = false;

            if (isTutorial)
            {
                StartCoroutine(gameTutorial.ShowTutorial8());
            }
        }

        /// <summary>
        /// Finishing comes first, so the buttons are locked and the puzzle view closes before the
        /// final blow plays. Because stopped is already set, OnDamage will not reopen the view.
        /// Result type 0 selects the victory message in ShowResults.
        /// </summary>
        public IEnumerator OnBossDead(JsonNode jsonNode, string user, float hp)
        {
            yield return OnGameFinished();

            yield return OnDamage(user, hp);
            yield return boss.StartDeadAnimation();

            AudioManager.Instance.PlayBGM(Const.AudioName.BGM_WIN, 0f);
            for (var i = 0; i < players.Length; i++)
            {
                players[i].Win();
            }

            yield return new WaitForSeconds(2f);

            StartCoroutine(ShowResults(jsonNode, 0));
        }

        /// <summary>
        /// Team defeat: every player takes the final hit and fades out. After three seconds the
        /// losing music starts and results open with type 1.
        /// </summary>
        public IEnumerator OnTeamDead(JsonNode jsonNode)
        {
            yield return OnGameFinished();

            yield return boss.StartPlayerDeadAnimation(() =>
            {
                for (var i = 0; i < players.Length; i++)
                {
                    players[i].Damage();
                }
            });

            for (var i = 0; i < players.Length; i++)
            {
                StartCoroutine(players[i].FadeOut());
            }

            yield return new WaitForSeconds(3f);

            AudioManager.Instance.PlayBGM(Const.AudioName.BGM_LOSE, 0f);

            StartCoroutine(ShowResults(jsonNode, 1));
        }

        /// <summary>
        /// A null result payload skips the result screens and goes straight back to the map.
        /// Otherwise it plays the same defeat sequence as OnTeamDead, with result type 2.
        /// </summary>
        public IEnumerator OnTimesUp(JsonNode jsonNode)
        {
            AudioManager.Instance.PlaySE(Const.AudioName.SE_TIMEUP);

            yield return OnGameFinished();

            yield return new WaitForSeconds(0.5f);

            if (jsonNode == null)
            {
                MonsterSceneLoader.Instance.LoadingMain();

                MonsterSceneLoader.Instance.Replace(Scene.Map);
                yield break;
            }

            yield return boss.StartPlayerDeadAnimation(() =>
            {
                for (var i = 0; i < players.Length; i++)
                {
                    players[i].Damage();
                }
            });

            for (var i = 0; i < players.Length; i++)
            {
                StartCoroutine(players[i].FadeOut());
            }

            yield return new WaitForSeconds(3f);

            AudioManager.Instance.PlayBGM(Const.AudioName.BGM_LOSE, 0f);

            StartCoroutine(ShowResults(jsonNode, 2));
        }

        /// <summary>
        /// Sets both gauges directly, with no animation.
        /// </summary>
        public void PauseUpdate(float bosshp, float teamhp)
        {
            hpGague.SetRemianing(bosshp);
            teamHPGague.SetRemianing(teamhp);
        }

        /// <summary>
        /// stopped is set before waiting, so no damage or reset coroutine reopens the puzzle view
        /// while this waits. The buttons are disabled again after the wait, because an animation
        /// that ends in the meantime may have changed them. yield return 0 waits one frame per
        /// loop.
        /// </summary>
        private IEnumerator OnGameFinished()
        {
            stopped = true;

            battleButtons.DisableAttackButton();
            battleButtons.DisableSaveAttackButton();

            while (isAnimating)
            {
                yield return 0;
            }

            this.atkGague.Stop();
            AudioManager.Instance.StopBGM();

            this.popupBackground.SetActive(true);

            battleButtons.DisableAttackButton();
            battleButtons.DisableSaveAttackButton();

            // Sets the buttons to Busy and empties them; any button already disabled stays
            // disabled.
            ToggleHintActive(false);
            ToggleRestartActive(false);
            ToggleSkipActive(false);

            yield return ToggleGameView(false);
        }

        /// <summary>
        /// Fades a dark shade in from 0 to 0.4 alpha over two seconds, slides the battle buttons
        /// away, shows the message for the type (0, 1, anything else), then reveals one panel per
        /// result. resultPanels and resultTypes must each hold at least as many entries as the
        /// results array.
        /// </summary>
        public IEnumerator ShowResults(JsonNode jsonNode, int type)
        {
            shadowBackground.gameObject.SetActive(true);
            // iTween calls UpdateBackgroundColor by name on this object every frame with the
            // current alpha.
            iTween.ValueTo(shadowBackground.gameObject, iTween.Hash("from", 0f, "to", 0.4f, "time", 2f, "onupdate", "UpdateBackgroundColor", "onupdatetarget", this.gameObject));
            iTween.MoveTo(battleButtons.gameObject, new Vector2(0, -8), 2f);

            yield return new WaitForSeconds(1.5f);

            if (type == 0)
            {
                victoryMessage.SetActive(true);
            }
            else if (type == 1)
            {
                niceTryMessage.SetActive(true);
            }
            else
            {
                timeupMessage.SetActive(true);
            }

            yield return new WaitForSeconds(0.5f);

            var sprites = gameSprites.GetAllSprites();

            var results = jsonNode["results"];
            for (var i = 0; i < results.Count; i++)
            {
                Sprite sprite = null;
                var qtype = results[i]["qtype"].Get<string>();
                // A question type that is not in the sprite atlas gives the panel a null sprite.
                if (sprites.ContainsKey(qtype))
                {
                    sprite = sprites[qtype];
                }

                resultPanels[i].SetPanel(results[i], sprite);
                resultPanels[i].gameObject.SetActive(true);
                yield return new WaitForSeconds(0.3f);
            }

            // Rewards are keyed by the local player's token, so the payload must contain an entry
            // for userToken.
            var rewards = jsonNode["rewards"][userToken];

            levelGague.SetLevels((int)rewards["old_level"].Get<long>(), (int)rewards["new_level"].Get<long>(), (float)rewards["old_exp"].Get<double>(), (float)rewards["new_exp"].Get<double>());

            gemCount.text = rewards["coins"].Get<long>().ToString();

            // A non-null monster value counts as an unlock. Tutorial runs do not record it, and
            // OnContinueFromUserResults uses the same condition to choose the collection scene.
            unlockedMonster = rewards["monster"].Get<string>() != null;

            if (unlockedMonster && !wasTutorial)
            {
                MonsterCollection.SetUnlockedMonster(rewards["monster"].Get<string>());
            }

            yield return new WaitForSeconds(0.5f);

            for (var i = 0; i < results.Count; i++)
            {
                resultTypes[i].SetActive(true);
            }

            yield return new WaitForSeconds(0.5f);
            this.allResultsContinue.SetActive(true);
        }

        /// <summary>
        /// Hooked to the continue control that ShowResults enables at its end; hiding it first
        /// stops a second tap from starting the user results twice.
        /// </summary>
        public void OnContinueFromAllResults()
        {
            this.allResultsContinue.SetActive(false);
            StartCoroutine(ShowUserResults());
        }

        /// <summary>
        /// Replaces the team results with the local player's level gauge and coins. The continue
        /// control appears only after the gauge has filled.
        /// </summary>
        public IEnumerator ShowUserResults()
        {
            allResults.SetActive(false);

            yield return new WaitForSeconds(0.5f);

            userResults.SetActive(true);

            yield return levelGague.Fill();

            gemBox.SetActive(true);

            yield return new WaitForSeconds(0.5f);

            userResultsContinue.SetActive(true);
        }

        /// <summary>
        /// Logs the end of the game. A tutorial run marks the map's tutorial as finished. A new
        /// unlock outside the tutorial opens the monster collection; every other case returns to
        /// the map.
        /// </summary>
        public void OnContinueFromUserResults()
        {
            userResultsContinue.SetActive(false);
            MonsterSceneLoader.Instance.LoadingMain();

            Analytics.GameEnd(monsterFactory.GetLoggingName());

            if (wasTutorial)
            {
                MapView.IsTutorialEnd = true;
            }

            if (unlockedMonster && !wasTutorial)
            {
                MonsterSceneLoader.Instance.Replace(Scene.MonsterCollection);
            }
            else
            {
                MonsterSceneLoader.Instance.Replace(Scene.Map);
            }
        }

        private void UpdateBackgroundColor(float alpha)
        {
            shadowBackground.color = new Color(0f, 0f, 0f, alpha);
        }

        /// <summary>
        /// Correct answer: closes the puzzle view, shows the charge effect for 0.6 seconds, then
        /// sends a save attack and raises the power meter.
        /// </summary>
        private IEnumerator AddPoint(int newscore, int points)
        {
            if (isTutorial)
            {
                gameTutorial.HideTutorial1();
            }
            AudioManager.Instance.PlaySE(Const.AudioName.SE_CORRECT);

            yield return new WaitForSeconds(0.1f);

            yield return ToggleGameView(false);

            this.charge.SetActive(true);

            yield return new WaitForSeconds(0.6f);

            this.charge.SetActive(false);

            bossModel.SendSaveAttack();
            yield return battleButtons.IncreasePower();

            if (isTutorial)
            {
                gameTutorial.OnScreenClick();
            }
        }

        /// <summary>
        /// Wrong answer: with no gems saved there is nothing to lose, so it only waits a second.
        /// Otherwise it closes the view and starts WaitThenContinue without waiting for it, so
        /// ChangeScore returns before the view reopens.
        /// </summary>
        private IEnumerator DeductPoint(int newscore, int points)
        {
            AudioManager.Instance.PlaySE(Const.AudioName.SE_INCORRECT);

            if (this.user.gemcount == 0)
            {
                yield return new WaitForSeconds(1f);

                if (isTutorial)
                {
                    gameTutorial.OnMistake();
                }

                yield break;
            }
            isAnimating = true;

            yield return new WaitForSeconds(0.1f);

            yield return ToggleGameView(false);

            yield return new WaitForSeconds(0.2f);

            StartCoroutine(WaitThenContinue());
        }

        /// <summary>
        /// Resets the power on the local figure and the meter, tells the model, then clears
        /// isAnimating before the one-second wait, so OnGameFinished can go ahead during that
        /// pause.
        /// </summary>
        private IEnumerator WaitThenContinue()
        {
            this.user.ResetPower();
            battleButtons.ResetPower();
            bossModel.SendResetAttack();
            isAnimating = false;

            yield return new WaitForSeconds(1f);
            if (!stopped)
            {
                yield return ToggleGameView(true);
            }

            if (isTutorial)
            {
                gameTutorial.OnMistake();
            }
        }

        /// <summary>
        /// Both battle buttons are disabled before sending, so a second tap cannot send another
        /// attack; the view reopens in OnDamage once the local player's attack comes back.
        /// </summary>
        public void Attack()
        {
            if (isTutorial)
            {
                gameTutorial.HideTutorial5();
            }
            battleButtons.DisableAttackButton();
            battleButtons.DisableSaveAttackButton();
            bossModel.SendAttack();
        }

        /// <summary>
        /// Saving skips the attack, so both battle buttons are switched off and the puzzle view
        /// reopens at once for the next question.
        /// </summary>
        public void SaveAttack()
        {
            if (isTutorial)
            {
                gameTutorial.HideTutorial3();
            }
            battleButtons.ToggleAttackButton(false);
            battleButtons.ToggleSaveAttackButton(false);
            StartCoroutine(ToggleGameView(true));
        }

        private void InitializeButtons()
        {
            ToggleHintView(false);
            ToggleRestartView(false);
            ToggleSkipView(false);
        }

        private void ToggleHintView(bool active)
        {
            if (active)
            {
                hintImage.fillAmount = 1f;
            }
            else
            {
                hintImage.fillAmount = 0f;
            }
            hintButton.Interactable(active, 1f);
        }

        private void ToggleRestartView(bool active)
        {
            if (active)
            {
                restartImage.fillAmount = 1f;
            }
            else
            {
                restartImage.fillAmount = 0f;
            }
            restartButton.Interactable(active, 1f);
        }

        private void ToggleSkipView(bool active)
        {
            if (active)
            {
                skipImage.fillAmount = 1f;
            }
            else
            {
                skipImage.fillAmount = 0f;
            }
            skipButton.Interactable(active, 1f);
        }

        /// <summary>
        /// Reads both gauges from the payload's boss_hp and team_hp values.
        /// </summary>
        public void SetGauges(JsonNode jsonNode)
        {
            hpGague.SetRemianing((float)jsonNode["boss_hp"].Get<double>());
            teamHPGague.SetRemianing((float)jsonNode["team_hp"].Get<double>());
        }

        /// <summary>
        /// Acts only while the hint is Free. It first sets the button to Busy, so repeat taps are
        /// ignored until the controller makes it usable again.
        /// </summary>
        public void Hint()
        {
            if (hintStatus == ButtonStatus.Busy || hintStatus == ButtonStatus.Disable)
            {
                return;
            }

            AudioManager.Instance.PlaySE(Const.AudioName.SE_HINT);

            ToggleHintActive(false);

            this.game.Hint();
        }

        public void Restart()
        {
            if (restartStatus == ButtonStatus.Busy || restartStatus == ButtonStatus.Disable)
            {
                return;
            }

            AudioManager.Instance.PlaySE(Const.AudioName.SE_HAJIMEKARA);

            ToggleRestartActive(false);

            this.game.Restart();
        }

        public void Skip()
        {
            if (skipStatus == ButtonStatus.Busy || skipStatus == ButtonStatus.Disable)
            {
                return;
            }

            AudioManager.Instance.PlaySE(Const.AudioName.SE_HAJIMEKARA);

            ToggleSkipActive(false);

            this.game.Skip();
        }

        /// <summary>
        /// Also triggered by moving the app to the background. It is ignored after the battle ends,
        /// and while paused the Android back key resumes instead.
        /// </summary>
        public void OnClickedPauseBtn()
        {
            if (stopped)
            {
                return;
            }

            pauseWindow.SetActive(true);
            AndroidEscape.Instance.SetAction(OnPauseResume);
        }

        /// <summary>
        /// The socket is closed before the scene is replaced.
        /// </summary>
        public void OnPauseQuit()
        {
            Analytics.GameQuit(monsterFactory.GetLoggingName());
            bossModel.CloseSocket();
            MonsterSceneLoader.Instance.LoadingMain();
            MonsterSceneLoader.Instance.Replace(Scene.Map);
        }

        public void OnPauseResume()
        {
            pauseWindow.SetActive(false);
            AndroidEscape.Instance.SetAction(OnClickedPauseBtn);
        }

        /// <summary>
        /// Clears only isTutorial; wasTutorial still routes the results as a tutorial run.
        /// </summary>
        public void FinishTutorial()
        {
            this.isTutorial = false;
            StartCoroutine(ToggleGameView(true));
        }

        /// <summary>
        /// Opening sets the panel to 200x200, tweens it to the stored size over 0.2 seconds, then
        /// lowers these cameras' depths so they render before other cameras, and shows the buttons
        /// after another 0.2 seconds. Closing hides the buttons first, raises the depths to 8 and 9
        /// so these cameras draw on top, and shrinks the panel before hiding it.
        /// </summary>
        private IEnumerator ToggleGameView(bool open)
        {
            if (open)
            {
                this.backgroundRect.sizeDelta = new Vector2(200.0f, 200.0f);
                this.borderRect.sizeDelta = new Vector2(200.0f, 200.0f);
                background.SetActive(true);
                border.SetActive(true);
                // iTween calls UpdateBackground by name on each update, resizing the background
                // and the border together.
                iTween.ValueTo(this.gameObject, iTween.Hash("from", new Vector2(200.0f, 200.0f), "to", backgroundSizeDelta, "time", 0.2f, "onupdate", "UpdateBackground", "onupdatetarget", this.gameObject));
                yield return new WaitForSeconds(0.2f);
                this.backgroundCamera.depth = -2;
                this.uiCamera.depth = -1;
                yield return new WaitForSeconds(0.2f);
                gameButtonPanel.SetActive(true);

            }
            else
            {
                gameButtonPanel.SetActive(false);
                this.backgroundCamera.depth = 8;
                this.uiCamera.depth = 9;
                this.backgroundRect.sizeDelta = backgroundSizeDelta;
                this.borderRect.sizeDelta = backgroundSizeDelta;
                iTween.ValueTo(this.gameObject, iTween.Hash("from", backgroundSizeDelta, "to", new Vector2(200.0f, 200.0f), "time", 0.2f, "onupdate", "UpdateBackground", "onupdatetarget", this.gameObject));
                yield return new WaitForSeconds(0.2f);
                background.SetActive(false);
                border.SetActive(false);
            }
        }

        private void UpdateBackground(Vector2 vector)
        {
            this.backgroundRect.sizeDelta = vector;
            this.borderRect.sizeDelta = vector;
        }

        /// <summary>
        /// Sets the hint button's fill directly to the progress value from the controller.
        /// </summary>
        public void HintProgress(float progress)
        {
            hintImage.fillAmount = progress;
        }

        public void SkipProgress(float progress)
        {
            skipImage.fillAmount = progress;
        }

        /// <summary>
        /// These GameView members have no effect on this screen and are left empty.
        /// </summary>
        public void ToggleTitleActive(bool active)
        {
        }

        public void SetBackgroundColor(Color? color)
        {
        }

        public void RestoreScoreAndPlayCount(int newscore, int some, int some2)
        {
        }

        public void OnTimesUp()
        {
        }

        public void OnResult(int newscore, IGame gameData)
        {
        }
    }
}

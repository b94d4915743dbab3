/*
 * Runs the lobby between matchmaking and the battle scene. Once matchmaking hands over a room
 * token, it connects the battle socket and logs in. It then reacts to server messages that show
 * the players, reveal the monster's stats, pick games turn by turn, pick weapons and load the
 * game. The socket handlers registered in OnUsersReady(string) mostly start coroutines that
 * animate the UI and then reply with a package on the same socket. The "users" and "usersready"
 * messages fill the shared state that later handlers index into: the parallel lists userIds,
 * playerJsons and selectionOrder, plus userSelectPosition. In tutorial mode the same flow runs
 * with LobbyTutorial steps shown between phases and the back button left hidden.
 */
using I2.Loc;
using Core.Boss;
using Monster.Utils;
using Monster.Tutorial;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

namespace Monster.Lobby
{
    public class Lobby : MonoBehaviour
    {
        #region ExtraData
        /// <summary>
        /// Static so it can be set before this scene loads; Awake passes it, with ExtraData, to the
        /// matchmaker.
        /// </summary>
        public static string MatchmakingToken = null;
        public static string ExtraData = null;
        #endregion

        #region Object Assignment Variables
        // Matchmake Data
        [SerializeField]
        private Matchmaker matchmaker;

        // BackButton and Background
        [SerializeField]
        private GameObject background;
        /// <summary>
        /// Shown only outside the tutorial, once matchmaking completes, and hidden again when the
        /// game starts.
        /// </summary>
        [SerializeField]
        private GameObject backButton;

        // Monster Info Display Data
        [SerializeField]
        private GameObject monsterInfo;
        /// <summary>
        /// Replayed from its start both when the game selector opens and when the weapon panel
        /// opens.
        /// </summary>
        [SerializeField]
        private Animator monsterInfoAnimator;
        [SerializeField]
        private Image monsterIcon;
        [SerializeField]
        private GameObject strongMonsterIcon;
        /// <summary>
        /// One bar object per stat point; the loops in OnUsersReady(JsonNode) activate the first N
        /// of them, up to the array length.
        /// </summary>
        [SerializeField]
        private GameObject[] monsterAtk;
        [SerializeField]
        private GameObject[] monsterSpd;
        [SerializeField]
        private GameObject[] monsterHp;
        /// <summary>
        /// Used alongside monsterAtk at the same indexes; a bar index shows either the normal bar
        /// or the strong bar, never both.
        /// </summary>
        [SerializeField]
        private GameObject[] monsterStrongAtk;
        [SerializeField]
        private GameObject[] monsterStrongSpd;
        [SerializeField]
        private GameObject[] monsterStrongHp;

        // Game Selector Data
        [SerializeField]
        private GameObject gameSelector;
        [SerializeField]
        private Animator gameSelectAnimator;
        /// <summary>
        /// The game title, icon and difficulty arrays are indexed by game slot 0 to 3, matching
        /// "game1" to "game4" in the monster data.
        /// </summary>
        [SerializeField]
        private Text[] gameTitles;
        [SerializeField]
        private Image[] gameIcons;
        [SerializeField]
        private GameObject[] normalIcons;
        [SerializeField]
        private GameObject[] hardIcons;
        [SerializeField]
        private GameObject[] veryhardIcons;
        /// <summary>
        /// Activated for a slot once someone picks that game; ShowUserSelected also pulses it.
        /// </summary>
        [SerializeField]
        private GameObject[] gameSelectedIcons;
        [SerializeField]
        private ButtonAnimator[] gameButtons;

        // In-game Roulette Data
        [SerializeField]
        private GameObject[] rouletteActiveIcons;
        /// <summary>
        /// Indexed by selection order, not by server user order; the player whose turn it is blinks
        /// here.
        /// </summary>
        [SerializeField]
        private UserFace[] roulettePlayerIcons;
        [SerializeField]
        private Text gameSelectTimer;
        [SerializeField]
        private GameObject waitPanel;

        // Weapon Select Panel Data
        [SerializeField]
        private GameObject weaponSelectPanel;
        [SerializeField]
        private Text weaponSelectTimer;
        [SerializeField]
        private Text weaponSelectMessage;
        [SerializeField]
        private Image weaponSelectImage;
        [SerializeField]
        private Animator weaponSelectAnimator;
        /// <summary>
        /// Moved in the sibling list to the player's own selection position so that the other
        /// players' panels sit around it.
        /// </summary>
        [SerializeField]
        private Transform playerWeaponPanel;

        // In-game Weapon Select Data
        [SerializeField]
        private Bubble[] bubbles;
        /// <summary>
        /// Indexed 0 to 2 for the three other players: their selection order, minus one when it
        /// comes after the player's own position.
        /// </summary>
        [SerializeField]
        private Image[] otherWeapons;
        [SerializeField]
        private GameObject weaponOkButton;
        [SerializeField]
        private GameObject weaponCancelButton;
        [SerializeField]
        private ButtonAnimator[] weaponSelectButton;
        /// <summary>
        /// Which of the two is hidden depends on whether the player's own position is the last one.
        /// </summary>
        [SerializeField]
        private GameObject[] lines;

        // User Faces Data
        [SerializeField]
        private UserOutfit[] userOutfits;
        /// <summary>
        /// Indexed by game slot; shows the face of whoever picked that game.
        /// </summary>
        [SerializeField]
        private UserFace[] selectedGameFaces;
        /// <summary>
        /// Filled with the other players' faces in server user order, skipping the player.
        /// </summary>
        [SerializeField]
        private UserFace[] weaponFaces;

        // Android Quit Data
        [SerializeField]
        private GameObject quitPopup;

        // Sprite Atlas Data
        [SerializeField]
        private SpriteAtlas gameSprites;

        // Tutorial Data
        [SerializeField]
        private LobbyTutorial lobbyTutorial;
        #endregion
        #region Memory Variables
        // Socket
        private BattleSocket battleSocket;

        // User Information
        private int userSelectPosition;
        /// <summary>
        /// The player's own token, used to pick out this client's entry among the server's users
        /// and as a key in several messages.
        /// </summary>
        private string usertoken;
        /// <summary>
        /// Counts completed game picks; it doubles as the selection position whose turn is current,
        /// so it advances 0, 1, 2, 3.
        /// </summary>
        private int usersSelected;

        // Coroutines
        private Coroutine selectingAnimation;

        // Games Variables
        private List<string> games = new List<string>();
        /// <summary>
        /// Tokens in the server's user order; playerJsons and selectionOrder use the same index for
        /// the same user.
        /// </summary>
        private List<string> userIds = new List<string>();
        /// <summary>
        /// Selection position of each user, read from the "usersready" message under that user's
        /// token.
        /// </summary>
        private List<int> selectionOrder = new List<int>();
        /// <summary>
        /// Game slots still open for picking; StartPlayerSelection draws from these when the timer
        /// runs out.
        /// </summary>
        private List<int> freeGames = new List<int>();
        private List<JsonNode> playerJsons = new List<JsonNode>();

        // Weapon Selection
        private List<string> weapons = new List<string>();
        /// <summary>
        /// Starts at -1 so the first SwitchWeapon(true) call lands on index 0.
        /// </summary>
        private int selectedWeapon = -1;
        /// <summary>
        /// Filled once on the first "selectweapon" message; while it is non-null, later
        /// "selectweapon" messages are ignored.
        /// </summary>
        private string[] weaponInfos;
        private Sprite[] weaponSprites;
        #endregion
        #region Boolean Data
        // One type game
        private bool oneGame = true;
        private bool isTutorial;
        #endregion
        #region Initialize and Wait for server
        private void Awake()
        {
            // Tutorial mode is on unless the stored finished-tutorial text parses as true.
            isTutorial = !Convert.ToBoolean(PlayerPrefs.GetString(Constants.FINISHED_TUTORIAL));
            MonsterSceneLoader.Instance.LoadingMain(false);
            AudioManager.Instance.PlayBGM(Const.AudioName.BGM_LOBBY);
            // Matchmaking starts right away and later calls OnUsersReady(string) with a room
            // token.
            matchmaker.StartMatchmaker(MatchmakingToken, isTutorial, ExtraData);
            usertoken = PlayerPrefs.GetString(Constants.USER_TOKEN);
            if (isTutorial)
                StartCoroutine(lobbyTutorial.ShowTutorial1());
        }

        /// <summary>
        /// 매치 이후에 로비소켓에 연결하고 로비 요청을 서버에 넘깁니다.
        /// </summary>
        /// <param name="roomtoken">매칭룸 토큰입니다.</param>
        public void OnUsersReady(string roomtoken)
        {
            // The matchmaker UI is switched off because the lobby UI takes over from here.
            matchmaker.gameObject.SetActive(false);
            if(!isTutorial)
            {
                backButton.SetActive(true);
                // On Android the escape key now opens the quit popup, the same as the back button.
                AndroidEscape.Instance.SetAction(OnPressQuit);
            }
            battleSocket = BattleSocket.Instance;
            // Login is passed as the callback to run once the socket connects; the handlers below
            // are registered right after the connect call.
            battleSocket.Connect(Login, "GameChannel", roomtoken);
            battleSocket.AddOnRecMsg("users", OnGetUser);
            // Each handler that starts a coroutine runs it on this MonoBehaviour, so disabling or
            // destroying the lobby stops them.
            battleSocket.AddOnRecMsg("usersready", jsonNode => StartCoroutine(OnUsersReady(jsonNode)));
            battleSocket.AddOnRecMsg("animationsfinished", jsonNode => StartSelection());
            battleSocket.AddOnRecMsg("waitselectgame", jsonNode => StartCoroutine(WaitSelectGame(jsonNode)));
            battleSocket.AddOnRecMsg("updateselection", jsonNode => StartCoroutine(UpdateSelection(jsonNode)));
            battleSocket.AddOnRecMsg("waitselectweapon", jsonNode => StartCoroutine(WaitSelectWeapon(jsonNode)));
            battleSocket.AddOnRecMsg("selectweapon", jsonNode => StartCoroutine(ShowWeaponSelector(jsonNode)));
            battleSocket.AddOnRecMsg("weaponchanged", OnChangeWeapon);
            battleSocket.AddOnRecMsg("weaponselected", OnWeaponSelected);
            battleSocket.AddOnRecMsg("weaponcancelled", OnWeaponCancelled);
            // The "start" message ends the lobby by handing the data to Loader and switching
            // scenes.
            battleSocket.AddOnRecMsg("start", jsonNode => StartCoroutine(StartGame(jsonNode)));
        }

        /// <summary>
        /// 서버에 로그인 정보를 넘깁니다.
        /// </summary>
        private void Login()
        {
            // The login package carries only its message name; the server knows the room from the
            // token given at connect.
            BattleSocket.Data startData = new BattleSocket.Data();
            startData.message = "login";
            battleSocket.SendPackage(startData);
        }

        /// <summary>
        /// 한명의 유저만 서버에 로그인할 때 실행합니다.
        /// </summary>
        /// <param name="jsonNode">유저 정보입니다.</param>
        public void OnWaiting(JsonNode jsonNode)
        {
            // Fills one outfit slot per user in server order; the slot that matches this client's
            // token gets the marker icon.
            for (int i = 0; i < jsonNode["users"].Count; i++)
            {
                JsonNode user = jsonNode["users"][i];
                if (user["token"].Get<string>() == usertoken)
                    userOutfits[i].SetIcon(true);
                userOutfits[i].SetNormal(user["face"].Get<string>(), user["clothes"].Get<string>(), user["hatcolor"].Get<string>(), user["hat"].Get<string>(), user["eye"].Get<string>());
                userOutfits[i].SetName(user["name"].Get<string>());
                userOutfits[i].gameObject.SetActive(true);
            }
            // Slots past the user count, up to 4, are hidden, so userOutfits needs at least four
            // entries.
            for(int i = jsonNode["users"].Count; i < 4; i++)
            {
                userOutfits[i].gameObject.SetActive(false);
            }
        }

        #endregion
        #region Prepare, Selection and Start Game

        /// <summary>
        /// 다른 유저들의 정보를 받습니다.
        /// </summary>
        /// <param name="jsonNode">유저들의 정보입니다.</param>
        private void OnGetUser(JsonNode jsonNode)
        {
            // Both lists are rebuilt from scratch, so a repeated "users" message replaces the
            // earlier roster instead of adding to it.
            userIds.Clear();
            playerJsons.Clear();
            for (int i = 0; i < jsonNode["users"].Count; i++)
            {
                JsonNode user = jsonNode["users"][i];
                playerJsons.Add(user);
                userIds.Add(user["token"].Get<string>());
                // Slot i is userIds[i], because the token was just appended at index i.
                if (userIds[i] == usertoken)
                {
                    userOutfits[i].SetIcon(true);
                    // All roulette icons first get the player's own look; OnUsersReady(JsonNode)
                    // later overwrites the other players' icons by selection order.
                    for (int j = 0; j < roulettePlayerIcons.Length; j++)
                    {
                        roulettePlayerIcons[j].SetCustom(user["face"].Get<string>(), user["eye"].Get<string>(),
                                                         user["hatcolor"].Get<string>(), user["hat"].Get<string>());
                    }
                }
                else
                    userOutfits[i].SetIcon(false);
                userOutfits[i].SetNormal(user["face"].Get<string>(), user["clothes"].Get<string>(), user["hatcolor"].Get<string>(), user["hat"].Get<string>(), user["eye"].Get<string>());
                userOutfits[i].SetName(user["name"].Get<string>());
                userOutfits[i].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// 유저들의 레디 정보를 받습니다.
        /// 로비 화면의 몬스터에 해당하는 정보(체력, 공격력, 속도)를 띄웁니다.
        /// 유저의 번호에 따라 게임을 선택하는 순서를 정해줍니다.
        /// </summary>
        /// <param name="jsonNode">게임 정보가 포함된 데이터입니다.</param>
        private IEnumerator OnUsersReady(JsonNode jsonNode)
        {
            // Lays out the whole pre-selection sequence: stat bars, game slots, the optional
            // roulette, then the turn order, and finally tells the server the animations are done.
            JsonNode monster = jsonNode["monster"];
            MonsterFactory monsterFactory = new MonsterFactory(monster["monsterid"].Get<string>());
            var strongMonster = jsonNode["strong_monster"].Get<bool>();
            // This client's selection position, read under its own token; it picks where the
            // roulette stops.
            var playerNum = Convert.ToInt16(jsonNode[usertoken].Get<long>());
            // Integer division happens on the long before the rounding call, so an attack of 57
            // gives 5 bars; values of 110 or more are capped at 10.
            int monAtk = Mathf.FloorToInt(monster["attack"].Get<long>() / 10);
            int strongAtk = Mathf.CeilToInt(monster["strong_attack"].Get<long>() / 10);
            if (monAtk > 10) monAtk = 10;
            if (strongAtk > 10) strongAtk = 10;
            // Speed works the other way: bars are 10 minus speed/2.5, so a speed of 3.0 gives 8.8,
            // floored to 8 here and ceiled to 9 for the strong value.
            int monSpd = Mathf.FloorToInt((float)(10 - monster["speed"].Get<double>() / 2.5));
            int strongSpd = Mathf.CeilToInt((float)(10 - monster["strong_speed"].Get<double>() / 2.5));
            if (monSpd > 10) monSpd = 10;
            if (strongSpd > 10) strongSpd = 10;
            // One HP bar per 200 points, again by integer division: 1450 gives 7, capped at 10.
            int monHp = Mathf.FloorToInt(monster["hp"].Get<long>() / 200);
            int strongHp = Mathf.CeilToInt(monster["strong_hp"].Get<long>() / 200);
            if (monHp > 10) monHp = 10;
            if (strongHp > 10) strongHp = 10;
            monsterIcon.sprite = monsterFactory.GetNormals()[0];
            // A boss from world 3 gets its icon moved 45 units to the right.
            if (monster["world_id"].Get<long>() == 3 && monster["kind"].Get<string>() == "boss")
                monsterIcon.transform.localPosition = new Vector2(45, 0);
            // The waits give the lobby's entrance animations time to play before the monster info
            // panel appears.
            yield return new WaitForSeconds(1.0f);
            yield return new WaitForFixedUpdate();
            monsterInfo.SetActive(true);
            yield return new WaitForSeconds(1.0f);
            strongMonsterIcon.SetActive(strongMonster);
            // With monAtk 5 and strongAtk 8 on a strong monster, bars 0 to 4 are normal and 5 to 7
            // are strong, and the loop stops after index 7. On a normal monster it stops after
            // index 4.
            for (int i = 0; i < monsterAtk.Length; i++)
            {
                if (i < monAtk)
                    monsterAtk[i].SetActive(true);
                else if (strongMonster && i < strongAtk)
                    monsterStrongAtk[i].SetActive(true);
                yield return new WaitForSeconds(0.1f);
                // When the target count is 0, this break never fires, so the loop runs the full
                // array length, waiting 0.1 s per empty step.
                if ((strongMonster && i == strongAtk - 1) || (!strongMonster && i == monAtk - 1))
                    break;
            }
            for (int i = 0; i < monsterSpd.Length; i++)
            {
                if (i < monSpd)
                    monsterSpd[i].SetActive(true);
                else if (strongMonster && i < strongSpd)
                    monsterStrongSpd[i].SetActive(true);
                yield return new WaitForSeconds(0.1f);
                if ((strongMonster && i == strongSpd - 1) || (!strongMonster && i == monSpd - 1))
                    break;
            }
            for (int i = 0; i < monsterHp.Length; i++)
            {
                if (i < monHp)
                    monsterHp[i].SetActive(true);
                else if (strongMonster && i < strongHp)
                    monsterStrongHp[i].SetActive(true);
                yield return new WaitForSeconds(0.1f);
                if ((strongMonster && i == strongHp - 1) || (!strongMonster && i == monHp - 1))
                    break;
            }
            yield return new WaitForSeconds(1f);
            string stage = monster["stage"].Get<string>();
            IDictionary<string, Sprite> sprites = gameSprites.GetAllSprites();
            // Reads the keys "game1" to "game4" into slots 0 to 3 and marks every slot as free; a
            // slot keeps its old sprite when the atlas has no sprite by that name.
            for (int i = 0; i < 4; i++)
            {
                string game = monster["game" + (i + 1)].Get<string>();
                games.Add(game);
                freeGames.Add(i);
                gameTitles[i].text = LocalizationManager.GetTranslation(game);
                if (sprites.ContainsKey(game))
                    gameIcons[i].sprite = sprites[game];
                // The stage value picks one difficulty marker: "1" normal, "2" hard, anything else
                // very hard.
                if (stage == "1")
                    normalIcons[i].SetActive(true);
                else if (stage == "2")
                    hardIcons[i].SetActive(true);
                else
                    veryhardIcons[i].SetActive(true);
            }
            // Compares neighbours only, which is enough to tell whether all entries are equal.
            for (int i = 1; i < games.Count; i++)
            {
                if (games[i - 1] != games[i])
                {
                    oneGame = false;
                    break;
                }
            }
            yield return new WaitForFixedUpdate();
            monsterInfoAnimator.Play("MonsterInfo", -1, 0);
            gameSelector.SetActive(true);
            yield return new WaitForFixedUpdate();
            gameSelectAnimator.SetBool("Open", true);
            yield return new WaitForSeconds(1.5f);
            if (isTutorial)
                lobbyTutorial.ShowTutorial2();
            // The roulette is skipped when there is only one kind of game, because the picking
            // order doesn't matter then.
            if (!oneGame)
            {
                yield return StartRoulette(playerNum);
            }
            yield return new WaitForSeconds(0.5f);
            int userCount = 0;
            // Builds selectionOrder in server user order and places each user's face on the
            // roulette icon for their selection position.
            for (int i = 0; i < userIds.Count; i++)
            {
                selectionOrder.Add(Convert.ToInt16(jsonNode[userIds[i]].Get<long>()));
                if (userIds[i] == usertoken)
                {
                    // With selection order [2, 0, 3, 1] and this client at index 2,
                    // userSelectPosition becomes 3.
                    userSelectPosition = selectionOrder[i];
                    playerWeaponPanel.SetSiblingIndex(userSelectPosition);
                    if (userSelectPosition == 3)
                        lines[0].SetActive(false);
                    else
                        lines[1].SetActive(false);
                }
                else
                {
                    JsonNode user = playerJsons[i];
                    roulettePlayerIcons[selectionOrder[i]].SetCustom(user["face"].Get<string>(), user["eye"].Get<string>(),
                                                                     user["hatcolor"].Get<string>(), user["hat"].Get<string>());
                    weaponFaces[userCount++].SetCustom(user["face"].Get<string>(), user["eye"].Get<string>(),
                                                       user["hatcolor"].Get<string>(), user["hat"].Get<string>());
                }
                // Every user's roulette icon ends up visible, including the one left on by the
                // roulette.
                roulettePlayerIcons[selectionOrder[i]].gameObject.SetActive(true);
            }
            BattleSocket.Data gameSelect = new BattleSocket.Data();
            gameSelect.message = "animation_ready";
            // The server answers "animation_ready" with "animationsfinished", which leads to
            // StartSelection.
            battleSocket.SendPackage(gameSelect);
        }

        /// <summary>
        /// 게임 선택을 하기 전에 보여줄 룰렛 애니메이션입니다.
        /// </summary>
        /// <param name="playerNum">처음 실행 순서를 제외하고 자신의 순서를 나타냅니다.</param>
        private IEnumerator StartRoulette(int playerNum)
        {
            // Runs 5 rounds over the 4 icons, lighting each in turn. The pause is 0.15 s for
            // rounds 0 and 1, then grows by 0.05 s per icon from round 2, reaching 0.60 s at the
            // first icon of round 4.
            float pauseTime = 0.15f;
            for (int j = 0; j < 5; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (j > 1)
                        pauseTime += 0.05f;
                    rouletteActiveIcons[i].SetActive(true);
                    roulettePlayerIcons[i].gameObject.SetActive(true);
                    // In the last round it stops on the player's own position, pulses that icon to
                    // 1.1x and back twice over 0.8 s, and leaves it lit. If playerNum is outside 0
                    // to 3, all rounds finish and every icon ends up hidden.
                    if (j == 4 && i == playerNum)
                    {
                        iTween.ScaleTo(rouletteActiveIcons[i], new Vector3(1.1f, 1.1f, 1), 0.2f);
                        yield return new WaitForSeconds(0.2f);
                        iTween.ScaleTo(rouletteActiveIcons[i], Vector3.one, 0.2f);
                        yield return new WaitForSeconds(0.2f);
                        iTween.ScaleTo(rouletteActiveIcons[i], new Vector3(1.1f, 1.1f, 1), 0.2f);
                        yield return new WaitForSeconds(0.2f);
                        iTween.ScaleTo(rouletteActiveIcons[i], Vector3.one, 0.2f);
                        yield return new WaitForSeconds(0.2f);
                        yield break;
                    }
                    yield return new WaitForSeconds(pauseTime);
                    rouletteActiveIcons[i].SetActive(false);
                    roulettePlayerIcons[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// 애니메이션이 끝난 뒤 게임 선택을 시작합니다.
        /// 한 종류의 게임만 있으면 모든 게임을 바로 선택합니다.
        /// </summary>
        private void StartSelection()
        {
            // When all games are the same, every user gets the game slot equal to their selection
            // position at once, with no turns.
            if (oneGame)
                SelectAllGames();
            else
            {
                if (isTutorial)
                    StartCoroutine(lobbyTutorial.ShowTutorial3());
                // Position 0 picks first; anyone else blinks the first picker's icon and waits for
                // "updateselection".
                if (userSelectPosition == 0)
                    selectingAnimation = StartCoroutine(StartPlayerSelection());
                else
                    selectingAnimation = StartCoroutine(BlinkPlayerIcon(0));
            }
        }

        /// <summary>
        /// 하나의 종류의 게임만 있을 때 바로 실행합니다.
        /// </summary>
        private void SelectAllGames()
        {
            // With oneGame, slot i of selectionOrder is both the user and the game number, so each
            // user gets the game at their own position.
            for (int i = 0; i < selectionOrder.Count; i++)
            {
                int gameNum = selectionOrder[i];
                gameButtons[gameNum].Interactable(false, 1);
                JsonNode user = playerJsons[i];
                selectedGameFaces[gameNum].SetCustom(user["face"].Get<string>(), user["eye"].Get<string>(),
                                                     user["hatcolor"].Get<string>(), user["hat"].Get<string>());
                gameSelectedIcons[gameNum].SetActive(true);
                StartCoroutine(ShowUserSelected(gameNum));
            }
            GameSelect gameSelect = new GameSelect();
            gameSelect.message = "select_game";
            // Sends the player's own position as the game number, matching the slot assigned
            // above.
            gameSelect.game_num = userSelectPosition;
            battleSocket.SendPackage(gameSelect);
        }

        /// <summary>
        /// 게임을 선택할 차례가 왔을 때 보여줄 애니메이션입니다.
        /// 20초 안에 버튼을 선택하지 않으면 남은 게임 중 하나를 자동으로 선택합니다.
        /// </summary>
        private IEnumerator StartPlayerSelection()
        {
            if (isTutorial)
                lobbyTutorial.ShowTutorial4();
            // Blinks once per second for 20 s, updating the countdown, and hides the wait panel so
            // the game buttons can be used.
            GameObject playerIcon = roulettePlayerIcons[userSelectPosition].gameObject;
            gameSelectTimer.gameObject.SetActive(true);
            waitPanel.SetActive(false);
            for (int i = 20; i > 0; i--)
            {
                gameSelectTimer.text = i.ToString();
                playerIcon.SetActive(true);
                yield return new WaitForSeconds(0.5f);
                playerIcon.SetActive(false);
                yield return new WaitForSeconds(0.5f);
            }
            // When time runs out, a random free slot is picked; Random.Range with ints excludes
            // the upper bound, so any index into freeGames is valid.
            LoadGame(freeGames[UnityEngine.Random.Range(0, freeGames.Count)]);
        }

        /// <summary>
        /// player 번째 유저가 선택해야할 차례를 알려줍니다.
        /// </summary>
        /// <param name="player">게임을 선택할 유저입니다.</param>
        private IEnumerator BlinkPlayerIcon(int player)
        {
            // Loops until the coroutine is stopped through selectingAnimation, which
            // UpdateSelection does when the next pick arrives.
            GameObject playerIcon = roulettePlayerIcons[player].gameObject;
            while (true)
            {
                playerIcon.SetActive(true);
                yield return new WaitForSeconds(0.5f);
                playerIcon.SetActive(false);
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// 자신이 선택한 게임을 서버에 넘깁니다.
        /// </summary>
        /// <param name="buttonNum">선택한 게임 번호입니다.</param>
        public void LoadGame(int buttonNum)
        {
            if (isTutorial)
                lobbyTutorial.HideTutorial4();
            // Stops the countdown whether a button or the timeout made the pick, then leaves the
            // player's icon showing.
            StopCoroutine(selectingAnimation);
            roulettePlayerIcons[userSelectPosition].gameObject.SetActive(true);
            gameSelectTimer.gameObject.SetActive(false);
            gameSelectedIcons[buttonNum].SetActive(true);
            // The wait panel blocks further picks until the server sends the next
            // "updateselection".
            waitPanel.SetActive(true);
            GameSelect gameSelect = new GameSelect();
            gameSelect.message = "select_game";
            gameSelect.game_num = buttonNum;
            battleSocket.SendPackage(gameSelect);
        }
        #endregion

        #region Back button
        /// <summary>
        /// 뒤로가기 버튼을 클릭할 때 실행합니다.
        /// </summary>
        public void OnPressQuit()
        {
            quitPopup.SetActive(true);
            // While the popup is open, the escape key calls Continue instead, so a second press
            // closes the popup.
            AndroidEscape.Instance.SetAction(Continue);
        }
        #endregion
        #region Weapon Selection
        /// <summary>
        /// 대기 시간이 지난 뒤 봇의 게임을 자동으로 선택합니다.
        /// </summary>
        private IEnumerator WaitSelectGame(JsonNode jsonNode)
        {
            // Handles bot turns: after the server's wait_time in seconds, this client sends the
            // bot's pick on its behalf, using the bot id and game number the server gave.
            yield return new WaitForSeconds(jsonNode["wait_time"].Get<long>());
            AutoGameSelect gameSelect = new AutoGameSelect();
            gameSelect.message = "auto_select_game";
            gameSelect.bot_id = jsonNode["bot_id"].Get<string>();
            gameSelect.game_num = (int)jsonNode["game_num"].Get<long>();
            battleSocket.SendPackage(gameSelect);
        }

        /// <summary>
        /// 대기 시간이 지난 뒤 봇의 무기를 자동으로 선택합니다.
        /// </summary>
        private IEnumerator WaitSelectWeapon(JsonNode jsonNode)
        {
            // Does the same for a bot's weapon, sending the weapon name the server chose.
            yield return new WaitForSeconds(jsonNode["wait_time"].Get<long>());
            AutoWeaponSelect gameSelect = new AutoWeaponSelect();
            gameSelect.message = "auto_select_weapon";
            gameSelect.bot_id = jsonNode["bot_id"].Get<string>();
            gameSelect.weapon_name = jsonNode["weapon_name"].Get<string>();
            battleSocket.SendPackage(gameSelect);
        }


        /// <summary>
        /// 게임을 선택하고 나서 모두 선택한 게임을 알려줍니다.
        /// </summary>
        /// <param name="jsonNode">게임을 선택한 User들과 게임 정보가 담겨져 있습니다.</param>
        private IEnumerator UpdateSelection(JsonNode jsonNode)
        {
            // With oneGame, all picks were already shown by SelectAllGames, so server updates are
            // ignored.
            if (oneGame) yield break;
            // Ends the current blink or countdown and leaves the current picker's icon lit.
            StopCoroutine(selectingAnimation);
            roulettePlayerIcons[usersSelected].gameObject.SetActive(true);
            string token = jsonNode["user_token"].Get<string>();
            int gameNum = Convert.ToInt16(jsonNode["game_num"].Get<long>());
            // List.Remove drops the matching value, not the item at that index, so the slot number
            // itself leaves the free list.
            freeGames.Remove(gameNum);
            gameButtons[gameNum].Interactable(false, 1);
            // Looks up the picker by turn: the user whose selection position equals usersSelected.
            JsonNode user = playerJsons[selectionOrder.IndexOf(usersSelected)];
            selectedGameFaces[gameNum].SetCustom(user["face"].Get<string>(), user["eye"].Get<string>(),
                                                 user["hatcolor"].Get<string>(), user["hat"].Get<string>());
            yield return new WaitForFixedUpdate();
            gameSelectedIcons[gameNum].SetActive(true);
            usersSelected++;
            // Only other players' picks get the pulse; the player's own pick was already shown by
            // LoadGame.
            if (token != usertoken)
                StartCoroutine(ShowUserSelected(gameNum));
            // Starts the next turn: the player's own countdown if it is their position, otherwise
            // a blink on the next picker while any remain. After the last pick, nothing new
            // starts.
            if (userSelectPosition == usersSelected)
            {
                selectingAnimation = StartCoroutine(StartPlayerSelection());
            }
            else if (usersSelected < userIds.Count)
            {
                selectingAnimation = StartCoroutine(BlinkPlayerIcon(usersSelected));
            }
        }

        /// <summary>
        /// 버튼을 누를 때 보여지는 애니메이션입니다.
        /// </summary>
        /// <param name="selectedGame">선택한 게임 번호입니다.</param>
        private IEnumerator ShowUserSelected(int selectedGame)
        {
            // Pulses the game button and its selected marker to 1.1x and back, then dims the game
            // icon to half opacity to show it is taken.
            GameObject button = gameButtons[selectedGame].gameObject;
            GameObject offButton = gameSelectedIcons[selectedGame];
            iTween.ScaleTo(button, new Vector3(1.1f, 1.1f, 1), 0.2f);
            iTween.ScaleTo(offButton, new Vector3(1.1f, 1.1f, 1), 0.2f);
            yield return new WaitForSeconds(0.2f);
            iTween.ScaleTo(button, Vector3.one, 0.2f);
            iTween.ScaleTo(offButton, Vector3.one, 0.2f);
            gameIcons[selectedGame].color = new Color(1, 1, 1, 0.5f);
        }

        /// <summary>
        /// 무기 선택 패널을 띄웁니다.
        /// </summary>
        /// <param name="jsonNode">유저들의 무기 목록이 담겨져 있습니다.</param>
        private IEnumerator ShowWeaponSelector(JsonNode jsonNode)
        {
            if (weaponInfos != null) yield break;
            // Only this client's own weapon list is read; the other players show just the first
            // weapon in their lists until "weaponchanged" arrives.
            JsonNode userWeapons = jsonNode["weapons"][usertoken];
            weaponInfos = new string[userWeapons.Count];
            weaponSprites = new Sprite[userWeapons.Count];
            for (int i = 0; i < userWeapons.Count; i++)
            {
                string weapon = userWeapons[i].Get<string>();
                weapons.Add(weapon);
                // The description key is the weapon name up to its first underscore plus
                // "Description".
                weaponInfos[i] = LocalizationManager.GetTranslation(weapon.Split('_')[0] + "Description");
                weaponSprites[i] = Resources.Load<Sprite>("Boss/Player/Weapons/" + weapon + "_icon");
            }
            // Moves selectedWeapon from -1 to 0, fills the panel with the first weapon and tells
            // the server about it.
            SwitchWeapon(true);
            for (int i = 0; i < userIds.Count; i++)
            {
                if (userIds[i] == usertoken) continue;
                // Maps the other player to an otherWeapons slot: with the player at position 1, a
                // player at position 3 goes to slot 2 and one at position 0 stays in slot 0.
                int otherUserIndex = selectionOrder[i];
                if (otherUserIndex > userSelectPosition) otherUserIndex--;
                otherWeapons[otherUserIndex].sprite = Resources.Load<Sprite>("Boss/Player/Weapons/" + jsonNode["weapons"][userIds[i]][0].Get<string>() + "_icon");
            }
            // Closes the game selector before the weapon panel opens, with fixed-update waits so
            // each animator change applies after its object becomes active.
            yield return new WaitForSeconds(1.0f);
            yield return new WaitForFixedUpdate();
            gameSelectAnimator.SetBool("Close", true);
            yield return new WaitForSeconds(1.0f);
            yield return new WaitForFixedUpdate();
            gameSelector.SetActive(false);
            monsterInfoAnimator.Play("MonsterInfo", -1, 0);
            weaponSelectPanel.SetActive(true);
            yield return new WaitForFixedUpdate();
            weaponSelectAnimator.SetBool("Open", true);
            // The weapon countdown takes over selectingAnimation.
            selectingAnimation = StartCoroutine(StartWeaponSelect());
        }

        /// <summary>
        /// 무기 선택 패널에서 무기를 선택할 때 까지 기다립니다.
        /// </summary>
        private IEnumerator StartWeaponSelect()
        {
            // A 20-second countdown, after which the shown weapon is confirmed on its own;
            // tutorial step 5 starts after the first second.
            for (int i = 20; i > 0; i--)
            {
                if (i == 19 && isTutorial)
                    StartCoroutine(lobbyTutorial.ShowTutorial5());
                weaponSelectTimer.text = i.ToString();
                yield return new WaitForSeconds(1.0f);
            }
            SelectWeapon();
        }

        /// <summary>
        /// 무기를 왼쪽이나 오른쪽으로 변경할 수 있습니다.
        /// </summary>
        /// <param name="right">오른쪽으로 움직일지 아님 왼쪽으로 움직일지를 정합니다.</param>
        public void SwitchWeapon(bool right)
        {
            // Wraps around the list: with 3 weapons, right from 2 goes to 0, and left from 0 goes
            // to -1 and then 2.
            if (right)
            {
                selectedWeapon++;
                if (selectedWeapon == weapons.Count)
                {
                    selectedWeapon = 0;
                }
            }
            else
            {
                selectedWeapon--;
                if (selectedWeapon == -1)
                {
                    selectedWeapon = weapons.Count - 1;
                }
            }
            print("DAYM " + weapons.Count + ", " + selectedWeapon + ", " + weaponInfos.Length);
            weaponSelectMessage.text = weaponInfos[selectedWeapon];
            weaponSelectImage.sprite = weaponSprites[selectedWeapon];
            // "change_weapon" sends the full weapon name, so other clients can load its icon.
            WeaponSelect weaponSelect = new WeaponSelect();
            weaponSelect.message = "change_weapon";
            weaponSelect.weapon = weapons[selectedWeapon];
            battleSocket.SendPackage(weaponSelect);
        }

        /// <summary>
        /// 무기 선택시 선택을 끄고 모두 누를 때 까지 기다립니다.
        /// </summary>
        public void SelectWeapon()
        {
            // Hides OK and locks both arrow buttons so the choice can't change until
            // CancelWeaponSelection undoes this.
            weaponOkButton.SetActive(false);
            weaponSelectButton[0].Interactable(false, 0.5f);
            weaponSelectButton[1].Interactable(false, 0.5f);
            weaponCancelButton.SetActive(true);
            WeaponSelect weaponSelect = new WeaponSelect();
            weaponSelect.message = "select_weapon";
            // "select_weapon" sends only the part of the name before the first underscore.
            weaponSelect.weapon = weapons[selectedWeapon].Split('_')[0];
            battleSocket.SendPackage(weaponSelect);
        }

        /// <summary>
        /// 유저가 무기를 바꿀 때 다른 유저의 무기를 바꿉니다.
        /// </summary>
        /// <param name="jsonNode">유저 토큰과 무기 정보가 들어있습니다.</param>
        public void OnChangeWeapon(JsonNode jsonNode)
        {
            // The same slot mapping as in ShowWeaponSelector; messages about the player's own
            // weapon are ignored.
            string otherUser = jsonNode["user"].Get<string>();
            if (otherUser == usertoken) return;
            int otherUserIndex = selectionOrder[userIds.IndexOf(otherUser)];
            if (otherUserIndex > userSelectPosition) otherUserIndex--;
            otherWeapons[otherUserIndex].sprite = Resources.Load<Sprite>("Boss/Player/Weapons/" + jsonNode["weapon"].Get<string>() + "_icon");
        }

        /// <summary>
        /// 유저가 무기를 선택했을 때 다른 유저의 선택 여부를 받습니다.
        /// </summary>
        /// <param name="jsonNode">유저 토큰을 포함하고 있습니다.</param>
        public void OnWeaponSelected(JsonNode jsonNode)
        {
            string otherUser = jsonNode["user"].Get<string>();
            if (otherUser == usertoken) return;
            int otherUserIndex = selectionOrder[userIds.IndexOf(otherUser)];
            if (otherUserIndex > userSelectPosition) otherUserIndex--;
            // Toggle(false) marks that player as having confirmed; OnWeaponCancelled toggles it
            // back.
            bubbles[otherUserIndex].Toggle(false);
        }

        /// <summary>
        /// 유저가 무기 선택을 취소했을 때 다른 유저의 선택 여부를 받습니다.
        /// </summary>
        /// <param name="jsonNode">유저 토큰을 포함하고 있습니다.</param>
        public void OnWeaponCancelled(JsonNode jsonNode)
        {
            string otherUser = jsonNode["user"].Get<string>();
            if (otherUser == usertoken) return;
            int otherUserIndex = selectionOrder[userIds.IndexOf(otherUser)];
            if (otherUserIndex > userSelectPosition) otherUserIndex--;
            bubbles[otherUserIndex].Toggle(true);
        }

        /// <summary>
        /// 무기 선택을 취소합니다.
        /// </summary>
        public void CancelWeaponSelection()
        {
            // Restores the OK and arrow buttons that SelectWeapon turned off, then tells the
            // server the choice is withdrawn.
            weaponOkButton.SetActive(true);
            weaponSelectButton[0].Interactable(true);
            weaponSelectButton[1].Interactable(true);
            weaponCancelButton.SetActive(false);
            BattleSocket.Data weaponCancel = new BattleSocket.Data();
            weaponCancel.message = "cancel_weapon";
            battleSocket.SendPackage(weaponCancel);
        }
        #endregion

        #region Start Game
        /// <summary>
        /// 시작에 필요한 정보를 넘기고 로비를 끕니다.
        /// </summary>
        /// <param name="jsonNode">게임 시작 정보입니다.</param>
        private IEnumerator StartGame(JsonNode jsonNode)
        {
            if (isTutorial)
                lobbyTutorial.HideTutorial5();
            // The start data goes to Loader before the lobby closes, so the game scene can read it
            // after the switch.
            Loader.SetGame(jsonNode, usertoken, false);
            if (!isTutorial)
                AudioManager.Instance.PlaySE(Const.AudioName.SE_MONSTER_START);
            backButton.SetActive(false);
            yield return new WaitForFixedUpdate();
            weaponSelectAnimator.SetBool("Close", true);
            yield return new WaitForSeconds(1.0f);
            monsterInfo.SetActive(false);
            weaponSelectPanel.SetActive(false);
            yield return new WaitForFixedUpdate();
            // In the tutorial, StartEndAnimation is not started here; tutorial step 6 is shown
            // instead.
            if (isTutorial)
                lobbyTutorial.ShowTutorial6();
            else
                StartCoroutine(StartEndAnimation());
        }

        /// <summary>
        /// 몬스터 잡기를 시작하기 전에 끝났다는 표시를 합니다.
        /// </summary>
        public IEnumerator StartEndAnimation()
        {
            // The tutorial path plays the start sound here and waits a second, because StartGame
            // skips that sound in tutorial mode.
            if(isTutorial)
            {
                AudioManager.Instance.PlaySE(Const.AudioName.SE_MONSTER_START);
                yield return new WaitForSeconds(1.0f);
            }
            // The background zooms to 3x over 1.5 s, and the scene switch is requested at 1.4 s,
            // just before the zoom ends.
            iTween.ScaleTo(background, iTween.Hash("scale", new Vector3(3, 3, 1), "time", 1.5f, "easetype", iTween.EaseType.easeOutSine));
            yield return new WaitForSeconds(1.4f);
            MonsterSceneLoader.Instance.LoadingMain(true);
            MonsterSceneLoader.Instance.Replace(Scene.Game);
        }
        #endregion

        #region Quit Popup
        /// <summary>
        /// 게임 선택 패널에서 퇴장할 때 실행합니다.
        /// </summary>
        public void OnQuit()
        {
            // Leaving closes the room connection and goes back to the map scene.
            battleSocket.Close();
            MonsterSceneLoader.Instance.LoadingMain(true);
            MonsterSceneLoader.Instance.Replace(Scene.Map);
        }

        /// <summary>
        /// 게임을 계속 진행합니다.
        /// </summary>
        public void Continue()
        {
            // Undoes OnPressQuit: hides the popup and points the escape key back at the quit
            // popup.
            quitPopup.SetActive(false);
            AndroidEscape.Instance.SetAction(OnPressQuit);
        }
        #endregion

        #region Socket Data
        /// <summary>
        /// 자동으로 게임을 선택할 때 넘겨주는 정보입니다.
        /// </summary>
        [Serializable]
        private class AutoGameSelect : BattleSocket.Data
        {
            /// <summary>
            /// Sent as "auto_select_game" so the server credits the pick to the bot named here.
            /// </summary>
            public string bot_id;
            public int game_num;
        }

        /// <summary>
        /// Package for "select_game"; game_num is a game slot from 0 to 3.
        /// </summary>
        [Serializable]
        private class GameSelect : BattleSocket.Data
        {
            public int game_num;
        }

        /// <summary>
        /// 자동으로 무기를 선택할 때 넘겨주는 정보입니다.
        /// </summary>
        [Serializable]
        private class AutoWeaponSelect : BattleSocket.Data
        {
            /// <summary>
            /// Sent as "auto_select_weapon" with the weapon the server picked for that bot.
            /// </summary>
            public string bot_id;
            public string weapon_name;
        }

        /// <summary>
        /// Package for both "change_weapon" (full name) and "select_weapon" (name up to the first
        /// underscore).
        /// </summary>
        [Serializable]
        private class WeaponSelect : BattleSocket.Data
        {
            public string weapon;
        }
        #endregion
    }
}

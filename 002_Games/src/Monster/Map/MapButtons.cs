/*
 * Controls the map screen's HUD and the game-details panel. It shows the welcome banner and opens
 * the button bar, then asks MapView to reveal the monsters, or hands control to the tutorial
 * instead. It shows the player's face, level, daily lives, extra lives and clock. For a selected
 * place it draws the monster's stat bars, the four games and their practise slots, and for
 * monsters from another world it flashes the extra strong-stat bars. Scene buttons load other
 * scenes, and the present popup reports to the server when it is closed.
 */
using I2.Loc;
using Monster.HTTP;
using Monster.Tutorial;
using Monster.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Monster.Map
{ 
    public class MapButtons : MonoBehaviour
    {
        [SerializeField]
        private MapView mapView = null;
        [SerializeField]
        private Text bannerText = null;
        [SerializeField]
        private GameObject welcomeBanner = null;
        [SerializeField]
        private Animator buttonAnimator = null;
        [SerializeField]
        private AnimationEventMgr welcomeBannerEvent = null;
        [SerializeField]
        private AnimationEventMgr showButtonEvent = null;
        [SerializeField]
        private Transform clockHand = null;
        [SerializeField]
        private UserFace userFace = null;
        [SerializeField]
        private Text userLevel = null;
        [SerializeField]
        private GameObject[] userLives = null;
        [SerializeField]
        private Text specialLives = null;
        [SerializeField]
        private GameObject specialLiveButton = null;
        [SerializeField]
        private Image detailsMonsterImage = null;
        [SerializeField]
        private Text detailsMonsterName = null;
        [SerializeField]
        private GameObject detailsStrongWarning = null;
        [SerializeField]
        private GameObject[] detailsMonsterAtk = null;
        [SerializeField]
        private GameObject[] detailsMonsterSpd = null;
        [SerializeField]
        private GameObject[] detailsMonsterHp = null;
        [SerializeField]
        private GameObject[] detailsStrongMonsterAtk = null;
        [SerializeField]
        private GameObject[] detailsStrongMonsterSpd = null;
        [SerializeField]
        private GameObject[] detailsStrongMonsterHp = null;
        [SerializeField]
        private Image[] detailsGameImages = null;
        [SerializeField]
        private Text[] detailsGameNames = null;
        [SerializeField]
        private GameObject[] detailsGameStages = null;
        [SerializeField]
        private GameObject[] practiseGames = null;
        [SerializeField]
        private Image[] practiseGameImages = null;
        [SerializeField]
        private Text[] practiseGameNames = null;
        [SerializeField]
        private GameObject[] practiseGameStages = null;
        [SerializeField]
        private SpriteAtlas gameSprites = null;
        [SerializeField]
        private MapTutorial mapTutorial = null;
        [SerializeField]
        private NewWorld newWorldTutorial = null;
        [SerializeField]
        private GameObject presentPopup = null;
        [SerializeField]
        private Text presentText = null;

        /// <summary>
        /// Game ids of the current details panel in slot order. OnSelectPractise indexes into this
        /// list, including ids repeated across slots.
        /// </summary>
        private List<string> qtypes = new List<string>();
        private bool isTutorial = false;
        private int extraLives = 0;
        private string presentId = null;

        /// <summary>
        /// The tutorial is active whenever it has not ended.
        /// </summary>
        public void SetTutorial(AbstractWorld abstractWorld, bool isTutorialEnd)
        {
            isTutorial = !isTutorialEnd;
            mapTutorial.SetUp(abstractWorld, isTutorialEnd);
        }

        public void SetGameDetails(JsonNode data, int worldNum)
        {
            string monsterId = data["monsterid"].Get<string>();
            MonsterFactory mFactory = new MonsterFactory(monsterId);
            bool strongMonster = data["world_id"].Get<long>() != worldNum;
            detailsMonsterImage.sprite = mFactory.GetNormals()[0];
            detailsMonsterName.text = LocalizationManager.GetTranslation(monsterId);
            detailsStrongWarning.SetActive(strongMonster);
            // Stats become bar counts capped at 10. The division is integer before flooring:
            // attack 57 gives 5 bars, and hp 1450 gives 7.
            int atk = Mathf.FloorToInt(data["attack"].Get<long>() / 10);
            if (atk > 10)
            {
                atk = 10;
            }
            // Lower speed values give more bars. For example, speed 5.0 gives floor(10 - 2) = 8.
            int spd = Mathf.FloorToInt((float)(10 - data["speed"].Get<double>() / 2.5));
            if (spd > 10)
            {
                spd = 10;
            }
            int hp = Mathf.FloorToInt(data["hp"].Get<long>() / 200);
            if (hp > 10)
            {
                hp = 10;
            }
            for (int i = 0; i < detailsMonsterAtk.Length; i++)
            {
                detailsMonsterAtk[i].SetActive(i < atk);
                detailsMonsterSpd[i].SetActive(i < spd);
                detailsMonsterHp[i].SetActive(i < hp);
                // The strong overlays are cleared here and only drawn again by ShowStrongWarning.
                detailsStrongMonsterAtk[i].SetActive(false);
                detailsStrongMonsterSpd[i].SetActive(false);
                detailsStrongMonsterHp[i].SetActive(false);
            }

            qtypes.Clear();
            IDictionary<string, Sprite> dic = gameSprites.GetAllSprites();
            for (int i = 0; i < 4; i++)
            {
                string gameId = data[string.Format("game{0}", i + 1)].Get<string>();
                string gameName = LocalizationManager.GetTranslation(gameId);
                // All four games share one level field. Level 1 to 3 picks which of the three
                // stage markers at i*3 to i*3+2 is shown.
                int gameLevel = Convert.ToInt16(data["level"].Get<long>()) - 1;
                for (int j = 0; j < 3; j++)
                {
                    detailsGameStages[i * 3 + j].SetActive(j == gameLevel);
                    practiseGameStages[i * 3 + j].SetActive(j == gameLevel);
                }
                detailsGameNames[i].text = gameName;
                practiseGameNames[i].text = gameName;
                detailsGameImages[i].sprite = dic[gameId];
                practiseGameImages[i].sprite = dic[gameId];

                // A practise slot is hidden when its game already appeared in an earlier slot, so
                // each game is offered once. The id is still added so indexes stay aligned with
                // slots.
                practiseGames[i].SetActive(!qtypes.Contains(gameId));
                qtypes.Add(gameId);
            }

            // The tutorial step takes precedence over the strong-monster warning.
            if (isTutorial)
            {
                StartCoroutine(mapTutorial.ShowTutorial3());
            }
            else if (strongMonster)
            {
                // The key is the world number joined to the monster id as a string, for example 3
                // and "012" give "3012". The list is static, so it outlives this component.
                bool shown = strongMonstersShown.Contains(worldNum + monsterId);
                if (!shown)
                {
                    strongMonstersShown.Add(worldNum + monsterId);
                }

                int sAtk = Mathf.CeilToInt(data["strong_attack"].Get<long>() / 10);
                if (sAtk > 10)
                {
                    sAtk = 10;
                }
                int sSpd = Mathf.CeilToInt((float)(10 - data["strong_speed"].Get<double>() / 2.5));
                if (sSpd > 10)
                {
                    sSpd = 10;
                }
                int sHp = Mathf.CeilToInt(data["strong_hp"].Get<long>() / 200);
                if (sHp > 10)
                {
                    sHp = 10;
                }

                // The warning animates only the first time a world and monster pair is seen.
                // Otherwise the bars appear straight away.
                StartCoroutine(ShowStrongWarning(atk, sAtk, spd, sSpd, hp, sHp, !shown));
            }
        }

        public void OnAddedLives(int added)
        {
            extraLives += added;
            string lives = extraLives.ToString();
            // Single-digit counts are zero-padded, so 7 shows as "07".
            if (lives.Length == 1)
            {
                lives = "0" + lives;
            }
            specialLives.text = lives;
            // At 99 or more extra lives the buy button is hidden.
            if (extraLives >= 99)
            {
                specialLiveButton.SetActive(false);
            }

            mapView.OnLivesAdded();
        }

        public void OnSelectPractise(int i)
        {
            mapView.StartPractise(qtypes[i]);
        }

        public void SetPlayerInfo(int dailyCount, int specialCount, int level, int time)
        {
            userFace.SetFromSaved();

            for (int i = 0; i < userLives.Length; i++)
            {
                userLives[i].SetActive(i < dailyCount);
            }

            extraLives = specialCount;
            if (extraLives >= 99)
            {
                specialLiveButton.SetActive(false);
            }
            string lives = specialCount.ToString();
            if (lives.Length == 1)
            {
                lives = "0" + lives;
            }
            specialLives.text = lives;

            // Appends the level to the text already in the label.
            userLevel.text += level;
            // Each unit of time turns the hand back 15 degrees. For example, time 4 gives 300
            // degrees.
            clockHand.localEulerAngles = new Vector3(0, 0, 360 - 15 * time);
        }

        public void StartWelcomeAnimation(int worldNum)
        {
            bannerText.text = "WORLD-" + worldNum;
            // When the banner animation ends, the buttons open with first set to false.
            welcomeBannerEvent.onFinish = () => { ShowButtons(false); };
            welcomeBanner.SetActive(true);
        }

        public void ShowTutorialEnd()
        {
            showButtonEvent.onFinish = () => { StartCoroutine(mapTutorial.ShowTutorialEnd1()); };
            welcomeBanner.SetActive(false);
            buttonAnimator.SetBool("Open", true);
        }

        public void ShowButtons(bool first)
        {
            // During the tutorial, the tutorial's first step replaces the normal opening.
            if (isTutorial)
            {
                StartCoroutine(mapTutorial.ShowTutorial1());
                return;
            }

            // The monsters are revealed only after the button bar's open animation finishes.
            showButtonEvent.onFinish = () => { StartCoroutine(mapView.ShowMonsters(first, false)); };
            welcomeBanner.SetActive(false);
            buttonAnimator.SetBool("Open", true);

            AndroidEscape.Instance.SetAction(OnClickBack);
        }

        public void OnClickBack()
        {
            // Each navigation handler shows the main loading overlay before replacing the scene.
            MonsterSceneLoader.Instance.LoadingMain(true);
            MonsterSceneLoader.Instance.Replace(Scene.UserSelect);
        }

        public void OnClickMap()
        {
            MonsterSceneLoader.Instance.LoadingMain(true);
            MonsterSceneLoader.Instance.Replace(Scene.WorldMap);
        }

        public void OnClickItems()
        {
            MonsterSceneLoader.Instance.LoadingMain(true);
            MonsterSceneLoader.Instance.Replace(Scene.Lab);
        }

        public void OnClickBook()
        {
            MonsterSceneLoader.Instance.LoadingMain(true);
            MonsterSceneLoader.Instance.Replace(Scene.MonsterCollection);
        }

        public void ShowPresentPopup(string message, string id)
        {
            // The id is kept for SendPresentSeen when the popup closes.
            presentId = id;
            presentText.text = message;
            presentPopup.SetActive(true);
        }

        public void OnClickPresentClose()
        {
            StartCoroutine(SendPresentSeen());
        }

        private static List<string> strongMonstersShown = new List<string>();
        /// <summary>
        /// Flashes three times the extra bars between the normal and strong values. For example,
        /// attack 4 and strong attack 6 light bars 4 and 5. Without animate there are no waits, so
        /// only the final lit state is visible.
        /// </summary>
        private IEnumerator ShowStrongWarning(int monAtk, int strongAtk, int monSpd, int strongSpd, int monHp, int strongHp, bool animate)
        {
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < detailsMonsterAtk.Length; j++)
                {
                    detailsStrongMonsterAtk[j].SetActive(false);
                    detailsStrongMonsterSpd[j].SetActive(false);
                    detailsStrongMonsterHp[j].SetActive(false);
                }

                if (animate)
                {
                    yield return new WaitForSeconds(i == 0 ? 0.5f : 0.15f);
                }

                for (int j = 0; j < detailsMonsterAtk.Length; j++)
                {
                    detailsStrongMonsterAtk[j].SetActive(j >= monAtk && j < strongAtk);
                    detailsStrongMonsterSpd[j].SetActive(j >= monSpd && j < strongSpd);
                    detailsStrongMonsterHp[j].SetActive(j >= monHp && j < strongHp);
                }

                if (animate)
                {
                    yield return new WaitForSeconds(0.15f);
                }
            }

            // The strong-monster tutorial runs once, on an animated warning, guarded by MapView's
            // static flag.
            if (animate && !MapView.ShownStrongTutorial)
            {
                StartCoroutine(newWorldTutorial.ShowStrongTutorial());
                MapView.ShownStrongTutorial = true;
            }
        }

        private IEnumerator SendPresentSeen()
        {
            WWWManager manager = WWWManager.Instance;
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("present", presentId);
            yield return manager.SendData(data, "seen_present");
            // If the request is cancelled, the game returns to user select instead of closing the
            // popup.
            if (manager.Cancelled())
            {
                MonsterSceneLoader.Instance.Replace(Scene.UserSelect);
                yield break;
            }

            presentPopup.SetActive(false);
        }
    }
}

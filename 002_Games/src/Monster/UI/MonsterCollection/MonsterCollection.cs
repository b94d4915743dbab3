/*
 * Shows the monster collection. On start it fetches every world's monster list from the server,
 * then pages through a world six monsters at a time, building sprites lazily per page. Owned
 * monsters, those with a non-zero win count, show their sprite; unowned ones show a locked image
 * chosen by type. Selecting a slot fills the detail panel and runs a reveal animation, which hands
 * off to an endless idle/attack loop, while the arrow buttons bob in a separate endless coroutine.
 * A static id set before the scene opens picks the starting world, page and slot.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;
using Monster.UI;
using Monster.HTTP;
using Monster.Utils;
using Const;


namespace Monster.UI.MonsterCollection
{
    public class MonsterCollection : MonoBehaviour
    {
        [SerializeField]
        private Text worldName;
        [SerializeField]
        private Text worldNum;
        [SerializeField]
        private GameObject[] cells;
        [SerializeField]
        private Image[] monsterPlaceholders;
        [SerializeField]
        private Image[] lockedMonsterPlaceholders;
        [SerializeField]
        private Sprite bossPlaceholder;
        [SerializeField]
        private Sprite rarePlaceholder;
        [SerializeField]
        private GameObject[] selectedPanels;
        [SerializeField]
        private Image largeMonsterPlaceholder;
        [SerializeField]
        private RectTransform largeMonsterMask;
        [SerializeField]
        private GameObject largeMonsterUnknown;
        [SerializeField]
        private Text monsterName;
        [SerializeField]
        private Text monsterDescription;
        [SerializeField]
        private Text monsterWinCount;
        [SerializeField]
        private GameObject strongDefeatedIcon;
        [SerializeField]
        private Transform leftArrowButton;
        [SerializeField]
        private Transform rightArrowButton;
        [SerializeField]
        private GameObject[] leftTabs;
        [SerializeField]
        private GameObject[] rightOnTabs;
        [SerializeField]
        private GameObject[] rightOffTabs;
        [SerializeField]
        private SwipeInput swipeInput;

        /// <summary>
        /// Slots per page: page p covers monster indices p*6 to p*6+5.
        /// </summary>
        private static readonly int placeholders = 6;

        /// <summary>
        /// Static, so it survives the scene load; Start reads it and then clears it.
        /// </summary>
        private static string unlockedMonster;


        /// <summary>
        /// One world's data from the server JSON, held as parallel arrays indexed by the monster's
        /// position in the world. monsterSprites starts with null entries and LoadMonsters fills it
        /// one page at a time.
        /// </summary>
        private class World
        {
            public string name;
            public bool unlocked;
            public string[] monsterNums;
            public string[] monsterWins;
            public bool[] strongWins;
            public string[] monsterTypes;
            /// <summary>
            /// Per monster: [0] and [1] are the normal frames and [2] is the attack frame.
            /// </summary>
            public Sprite[][] monsterSprites;
        

            public int pageMax;
            public World(JsonNode node)
            {
                name = node["name"].Get<string>();
                unlocked = node["unlocked"].Get<bool>();
                JsonNode monsters = node["monsters"];
                this.monsterNums = new string[monsters.Count];
                this.monsterWins = new string[monsters.Count];
                this.strongWins = new bool[monsters.Count];
                this.monsterTypes = new string[monsters.Count];
                monsterSprites = new Sprite[monsters.Count][];

                // Index of the last page: 13 monsters give (13-1)/6 = 2, so pages 0 to 2; 12
                // monsters give 1.
                pageMax = (monsters.Count - 1) / placeholders;

                for (int i = 0; i < monsters.Count; i++)
                {
                    monsterNums[i] = monsters[i]["id"].Get<string>();
                    // Wins are kept as text; LoadMonsters treats the exact string "0" as not yet
                    // owned.
                    monsterWins[i] = monsters[i]["wins"].Get<long>().ToString();
                    strongWins[i] = monsters[i]["strong_defeated"].Get<bool>();
                    monsterTypes[i] = monsters[i]["type"].Get<string>();
                }
            }
        }
        
        private World[] worlds;
        private World selectedWorld;
        private int selectedWorldIndex;
        private Sprite[] selectedMonsterSprites;
        private int page;
        /// <summary>
        /// -1 means no slot is selected; otherwise it is a slot from 0 to 5 on the current page,
        /// whose selected panel is on.
        /// </summary>
        private int selectedPlaceholder = -1;
        /// <summary>
        /// Kept so that SelectMonster can stop a running reveal or idle loop before starting a new
        /// one.
        /// </summary>
        private Coroutine showMonsterAnimation;
        private Coroutine movingMonsterAnimation;
        /// <summary>
        /// Set by OnPressMonster and consumed by Animate.
        /// </summary>
        private bool monsterAttack;

        public IEnumerator Start()
        {
            var manager = Singleton<WWWManager>.Instance;
            yield return manager.SendData(null, "monster_collection");

            // A cancelled request returns to the map and ends Start before any UI is built.
            if(manager.Cancelled())
            {
                Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Map);
                yield break;
            }

            var response = manager.GetResponse();
            var worldsList = response["worlds"];

            // Worlds beyond the number of left tabs are dropped: 5 from the server with 3 tabs
            // keep 3. rightOnTabs and rightOffTabs are indexed the same way, so they need at least
            // that many entries.
            worlds = new World[(worldsList.Count > leftTabs.Length) ? leftTabs.Length : worldsList.Count];
            for(int i = 0; i < worlds.Length; i++)
            {
                rightOnTabs[i].SetActive(true);
                rightOffTabs[i].SetActive(false);
                worlds[i] = new World(worldsList[i]);
            }
    
            int newMonsterIndex = 0;
            int worldToSelect = 0;

            // Finds the world and slot of the id given to SetUnlockedMonster. The break leaves
            // only the inner loop, so later worlds are still searched, and a later match would
            // replace an earlier one.
            if(unlockedMonster != null)
            {
                for(int a = 0; a < worlds.Length; a++)
                {
                    for(int i = 0; i < worlds[a].monsterNums.Length; i++)
                    {
                        if(worlds[a].monsterNums[i] == unlockedMonster)
                        {
                            worldToSelect = a;
                            newMonsterIndex = i;
                            // Index 8 gives page 1, and below it gives slot 8 % 6 = 2.
                            page = newMonsterIndex / placeholders;
                            break;
                        }
                    }
                }
            }

            // page is still 0 here unless the search above set it.
            LoadWorld(worldToSelect, page);

            StartCoroutine(MoveArrowButtons());

            Singleton<AndroidEscape>.Instance.SetAction(OnBackButton);

            swipeInput.ToggleActive(true);
            Singleton<MonsterSceneLoader>.Instance.LoadingMain(false);

            // Selection happens after LoadWorld because LoadMonsters clears it with
            // SelectMonster(-1). The id is then cleared so a later visit opens without a
            // selection.
            if(unlockedMonster != null)
            {
                SelectMonster(newMonsterIndex % placeholders);
                unlockedMonster = null;
            }
        }

        public static void SetUnlockedMonster(string id)
        {
            unlockedMonster = id;
        }

        public void OnSelectWorld(int world)
        {
            LoadWorld(world, 0);
        }

        private void LoadWorld(int world, int page)
        {
            selectedWorldIndex = world;
            this.page = page;

            selectedWorld = worlds[world];

            worldName.text = (selectedWorld.unlocked) ? LocalizationManager.GetTranslation(selectedWorld.name) : "???";
            worldNum.text = "WORLD-"+(world + 1);

            // Tabs up to the selected world show on the left and later ones on the right: for
            // world 1 of 3, left tabs 0 and 1 and right tab 2 are on.
            for(int i = 0; i < worlds.Length; i++)
            {
                leftTabs[i].SetActive(i <= world);
                rightOnTabs[i].SetActive(i > world);
            }

            LoadMonsters();
        }

        private void LoadMonsters()
        {
            int placeholderStart = page * placeholders;
            // The first slot of a page serves as the cache marker, since the loop below fills the
            // whole page at once and skips indices past the end.
            if (selectedWorld.monsterSprites[placeholderStart] == null)
            {
                for(int i = placeholderStart; i < placeholderStart + placeholders; i++)
                {
                    if(i >= selectedWorld.monsterNums.Length)
                        continue;
                    
                    MonsterFactory monster = new MonsterFactory(selectedWorld.monsterNums[i]);
                    selectedWorld.monsterSprites[i] = new Sprite[3];
                    Sprite[] normals = monster.GetNormals();
                    selectedWorld.monsterSprites[i][0] = normals[0];
                    selectedWorld.monsterSprites[i][1] = normals[1];
                    selectedWorld.monsterSprites[i][2] = monster.GetAttack();
                }
            }
            for(int i = 0; i < placeholders; i++)
            {
                if(placeholderStart + i >= selectedWorld.monsterNums.Length)
                {
                    cells[i].SetActive(false);
                }
                else
                {
                    cells[i].SetActive(true);
                    
                    // Any win count other than "0" shows the real sprite. Otherwise the locked
                    // image comes from a substring match on the type: "normal" reuses the
                    // monster's own first frame, "boss" gets the boss placeholder, and anything
                    // else gets the rare one.
                    if(selectedWorld.monsterWins[placeholderStart + i] != "0")
                    {
                        monsterPlaceholders[i].gameObject.SetActive(true);
                        monsterPlaceholders[i].sprite = selectedWorld.monsterSprites[placeholderStart + i][0];
                        lockedMonsterPlaceholders[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        monsterPlaceholders[i].gameObject.SetActive(false);
                        lockedMonsterPlaceholders[i].gameObject.SetActive(true);

                        var type = selectedWorld.monsterTypes[placeholderStart + i];
                        if(type.Contains("normal"))
                        {
                            lockedMonsterPlaceholders[i].sprite = selectedWorld.monsterSprites[placeholderStart + i][0];
                        }
                        else if(type.Contains("boss"))
                        {
                            lockedMonsterPlaceholders[i].sprite = bossPlaceholder;
                        }
                        else
                        {
                            lockedMonsterPlaceholders[i].sprite = rarePlaceholder;
                        }

                    }
                }
            }

            SelectMonster(-1);

            // The arrows hide only on the first page of the first world and on the last page of
            // the last world, the same limits OnPageSwitch enforces.
            leftArrowButton.gameObject.SetActive(!(selectedWorldIndex == 0 && page == 0));
            rightArrowButton.gameObject.SetActive(!(selectedWorldIndex == (worlds.Length - 1) && page == selectedWorld.pageMax));
        }

        /// <summary>
        /// Moves one page, crossing into the next world's first page or the previous world's last
        /// page at either end. For example, pressing right on world 0's last page loads world 1 at
        /// page 0.
        /// </summary>
        public void OnPageSwitch(bool right)
        {
            if(!right && selectedWorldIndex == 0 && page == 0)
                return;
            
            if(right && selectedWorldIndex == (worlds.Length - 1) && page == selectedWorld.pageMax)
                return;
            
            if(right)
            {
                if(page == selectedWorld.pageMax)
                {
                    LoadWorld(selectedWorldIndex + 1, 0);
                }
                else
                {
                    page++;
                }
            }
            else
            {
                if(page == 0)
                {
                    LoadWorld(selectedWorldIndex - 1, worlds[selectedWorldIndex - 1].pageMax);
                }
                else
                {
                    page--;
                }
            }

            // After a LoadWorld call this runs a second time. The sprites are cached by then, so
            // it only redraws the page and clears the selection again.
            LoadMonsters();
        }

        /// <summary>
        /// number is a slot on the current page, or -1 to clear the details. Both animation
        /// coroutines are stopped first, so only one reveal or idle loop is ever driving the large
        /// sprite.
        /// </summary>
        public void SelectMonster(int number)
        {
            if(showMonsterAnimation != null)
            {
                StopCoroutine(showMonsterAnimation);
            }

            if(movingMonsterAnimation != null)
            {
                StopCoroutine(movingMonsterAnimation);
            }

            if(selectedPlaceholder != -1)
            {
                selectedPanels[selectedPlaceholder].SetActive(false);
            }
            selectedPlaceholder = number;

            if(number == -1)
            {
                monsterName.text = "???";
                monsterDescription.text = "???";
                largeMonsterUnknown.SetActive(true);
                largeMonsterPlaceholder.gameObject.SetActive(false);
                monsterWinCount.text = "?";
                strongDefeatedIcon.SetActive(false);
            }
            else
            {
                selectedPanels[selectedPlaceholder].SetActive(true);
                // The mask is reset to its collapsed 400 by 80 size, so each reveal starts from
                // the same state.
                largeMonsterMask.sizeDelta = new Vector2(400, 80);
                largeMonsterUnknown.SetActive(false);
                largeMonsterPlaceholder.gameObject.SetActive(true);

                // Slot to world index: page 1, slot 2 gives monster 8.
                int monster = page * placeholders + number;
                largeMonsterPlaceholder.sprite = selectedWorld.monsterSprites[monster][0];
                selectedMonsterSprites = selectedWorld.monsterSprites[monster];
                
                monsterName.text = LocalizationManager.GetTranslation(selectedWorld.monsterNums[monster]);
                // The description key is the monster id with "description" appended.
                monsterDescription.text = LocalizationManager.GetTranslation(selectedWorld.monsterNums[monster]+"description");

                showMonsterAnimation = StartCoroutine(ShowMonster());

                monsterWinCount.text = selectedWorld.monsterWins[monster];
                strongDefeatedIcon.SetActive(selectedWorld.strongWins[monster]);
            }
        }

        /// <summary>
        /// The mask starts at height 80, turned 180 degrees about z. Every 0.2 s the mask and
        /// sprite turn another 180 degrees about y while the mask grows by 80, so five steps reach
        /// 480 in about one second. The idle loop then starts.
        /// </summary>
        IEnumerator ShowMonster()
        {
            Vector2 sizeDelta = new Vector2(400, 80);
            Vector3 rotation = new Vector3(0, 0, 180);
            largeMonsterMask.localEulerAngles = rotation;
            largeMonsterPlaceholder.transform.localEulerAngles = rotation;
        
            while(sizeDelta.y < 480)
            {
                yield return new WaitForSeconds(0.2f);

                rotation.y += 180;
                largeMonsterMask.localEulerAngles = rotation;
                largeMonsterPlaceholder.transform.localEulerAngles = rotation;

                sizeDelta.y += 80;
                largeMonsterMask.sizeDelta = sizeDelta;
            }

            movingMonsterAnimation = StartCoroutine(Animate());
        }

        /// <summary>
        /// Registered with the Android back handler in Start: shows the loading screen, then swaps
        /// to the map.
        /// </summary>
        public void OnBackButton()
        {
            Singleton<MonsterSceneLoader>.Instance.LoadingMain(true);
            Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Map);
        }

        /// <summary>
        /// Bobs both arrows outward and back forever. Each leg spans 0.3 world units at 0.6 units
        /// per second, so it lasts 0.5 s.
        /// </summary>
        private IEnumerator MoveArrowButtons()
        {
            var leftStart = leftArrowButton.position;
            var leftEnd = leftStart;
            leftEnd.x -= 0.3f;

            var rightStart = rightArrowButton.position;
            var rightEnd = rightStart;
            rightEnd.x += 0.3f;

            // Calculate the distance between start and end
            float startTime = Time.time;
            float distance = Vector3.Distance(leftStart, leftEnd);
 
            while(true)
            {
                float distCovered = (Time.time - startTime) * 0.6f;
                // This is the Lerp fraction. Vector3.Lerp clamps it to 1, so after 0.5 s the left
                // arrow sits at leftEnd and the check below fires.
                float timeTaken = distCovered / distance;
                leftArrowButton.position = Vector3.Lerp(leftStart, leftEnd, timeTaken);
                rightArrowButton.position = Vector3.Lerp(rightStart, rightEnd, timeTaken);

                // Only the left arrow is tested. The right one moves with the same fraction, so
                // both swap ends together and the timer restarts for the return leg.
                if(leftArrowButton.position == leftEnd)
                {
                    var temp = leftEnd;
                    leftEnd = leftStart;
                    leftStart = temp;

                    temp = rightEnd;
                    rightEnd = rightStart;
                    rightStart = temp;

                    distance = Vector3.Distance(leftStart, leftEnd);
                    startTime = Time.time;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// The idle loop alternates frames 0 and 1 every 0.5 s. A press plays the attack sound and
        /// shows attack, normal, attack for 0.5 s each; idle then resumes on frame 1.
        /// </summary>
        IEnumerator Animate()
        {
            bool one = false;
            while(true)
            {
                // Checked only at the top of each cycle, so a press can wait up to half a second.
                // The flag is cleared after the attack run, so presses during that run are
                // absorbed.
                if(monsterAttack)
                {
                    Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_ATTACK_MONSTER, false);
                    largeMonsterPlaceholder.sprite = selectedMonsterSprites[2];
                    yield return new WaitForSeconds(0.5f);
                    largeMonsterPlaceholder.sprite = selectedMonsterSprites[0];
                    yield return new WaitForSeconds(0.5f);
                    largeMonsterPlaceholder.sprite = selectedMonsterSprites[2];
                    yield return new WaitForSeconds(0.5f);
                    one = true;
                    monsterAttack = false;
                }
                
                largeMonsterPlaceholder.sprite = one ? selectedMonsterSprites[1] : selectedMonsterSprites[0];
                one = !one;
                yield return new WaitForSeconds(0.5f);
            }
        }

        public void OnPressMonster()
        {
            monsterAttack = true;
        }
    }
}

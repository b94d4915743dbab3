/*
 * Drives the monster slots on one world map. SetData reads the server's place list into parallel
 * per-slot lists and greys out slots already played. ShowRoulette then reveals each slot's monster
 * by spinning through random silhouettes, or ShowMonsters shows them at once. ActivateButtons
 * enables only unplayed slots, and slot clicks go back to the MapView. SetMapView has to be called
 * before SetData, because SetData compares each monster's world id against the MapView's world.
 */
using UnityEngine;
using UnityEngine.UI;
using Monster.Utils;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Monster.Map
{
    public abstract class AbstractWorld : MonoBehaviour
    {
        [SerializeField]
        private GameObject newIcon = null;
        [SerializeField]
        private Sprite[] allMonsterSprites = null;
        [SerializeField]
        private Sprite[] monsterBorderSprites = null;
        [SerializeField]
        private Image[] monsterBorders = null;
        [SerializeField]
        private Image[] monsterIcons = null;
        [SerializeField]
        private ButtonAnimator[] buttonAnimators = null;
        [SerializeField]
        private GameObject[] disabledButtonCovers = null;
        [SerializeField]
        private GameObject[] strongWarnings = null;

        /// <summary>
        /// These five lists are parallel. Entry i describes place i and lines up with index i of
        /// the serialized button, border, icon and warning arrays. SetData only appends to them, so
        /// calling it again would add a second set of entries.
        /// </summary>
        private List<string> roomTokens = new List<string>();
        private List<MonsterFactory> monsterList = new List<MonsterFactory>();
        private List<int> monsterStage = new List<int>();
        private List<bool> playedAreas = new List<bool>();
        private List<bool> strongMonsters = new List<bool>();
        private MapView mapView = null;

        public abstract void SetMissionsCleared(bool cleared);

        /// <summary>
        /// Every slot button starts disabled. ActivateButtons later re-enables only the unplayed
        /// ones.
        /// </summary>
        private void Awake()
        {
            for (int i = 0; i < buttonAnimators.Length; i++)
            {
                buttonAnimators[i].Interactable(false, 1f);
            }
        }

        public void ToggleNewIcon(bool toggle)
        {
            newIcon.SetActive(toggle);
        }

        public void SetMapView(MapView mapview)
        {
            mapView = mapview;
        }

        public void SetData(JsonNode jsonNode)
        {
            JsonNode places = jsonNode["places"];
            for (int i = 0; i < places.Count; i++)
            {
                roomTokens.Add(places[i]["room_token"].Get<string>());
                monsterList.Add(new MonsterFactory(places[i]["monster"]["monsterid"].Get<string>()));
                // The server's stage is 1-based and is shifted to a 0-based index into
                // monsterBorderSprites. For example, stage "2" becomes 1.
                monsterStage.Add(Convert.ToInt16(places[i]["monster"]["stage"].Get<string>()) - 1);
                // A monster counts as strong when it belongs to a different world than the map
                // being shown.
                strongMonsters.Add(places[i]["monster"]["world_id"].Get<long>() != mapView.WorldId());
                bool played = places[i]["played"].Get<bool>();
                playedAreas.Add(played);
                if (played)
                {
                    buttonAnimators[i].Interactable(false, 1);
                    disabledButtonCovers[i].SetActive(true);
                    // Played places may outnumber borders, so the index is checked before a border
                    // is hidden.
                    if (i < monsterBorders.Length)
                    {
                        monsterBorders[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Each slot gets a six-frame reel: five distinct random decoy sprites plus the real
        /// monster at a random position. Every slot except the one at monsterIcons.Length - 1 runs
        /// as its own coroutine. That last slot is awaited, and the strong-monster warnings are
        /// only shown after it finishes.
        /// </summary>
        public IEnumerator ShowRoulette()
        {
            for (int i = 0; i < monsterBorders.Length; i++)
            {
                monsterBorders[i].gameObject.SetActive(true);
            }

            int loops = 3;
            for (int i = 0; i < monsterBorders.Length; i++)
            {
                List<int> indexes = new List<int>();
                for (int j = 0; j < 5; j++)
                {
                    indexes.Add(GetRandomIndex(indexes));
                }

                Sprite[] monsters = new Sprite[6];
                int truePosition = UnityEngine.Random.Range(0, 6);
                for (int j = 0; j < monsters.Length; j++)
                {
                    if (j == truePosition) {
                        monsters[j] = monsterList[i].GetIcon();
                    }
                    else {
                        monsters[j] = allMonsterSprites[indexes[0]];
                        indexes.RemoveAt(0);
                    }
                }

                if (i < monsterIcons.Length - 1)
                {
                    // loops += 2 grows the spin count for each slot, so later slots stop later.
                    // With three slots, slot 0 spins 5 loops, slot 1 spins 7 and the last spins 9
                    // (loops + 2, with no further increment).
                    StartCoroutine(Roulette(monsters, monsterIcons[i], loops += 2, truePosition, monsterBorders[i], monsterStage[i]));
                }
                else
                {
                    yield return Roulette(monsters, monsterIcons[i], loops + 2, truePosition, monsterBorders[i], monsterStage[i]);

                    for (int j = 0; j < monsterBorders.Length; j++)
                    {
                        if (strongMonsters[j])
                        {
                            strongWarnings[j].SetActive(true);
                        }
                    }
                }
            }
        }

        public void HideMonsterBorders()
        {
            for (int i = 0; i < monsterBorders.Length; i++)
            {
                monsterBorders[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows a fixed monster in slot 0 with the first border sprite and enables only that
        /// slot's button. It returns the button's transform so the tutorial can point at it.
        /// </summary>
        public Transform ShowTutorialMonster()
        {
            MonsterFactory mFactory = new MonsterFactory("000");
            monsterIcons[0].sprite = mFactory.GetIcon();
            monsterIcons[0].color = Color.white;
            monsterIcons[0].enabled = true;
            monsterBorders[0].sprite = monsterBorderSprites[0];
            monsterBorders[0].gameObject.SetActive(true);
            buttonAnimators[0].Interactable(true, 1);
            return buttonAnimators[0].transform;
        }

        /// <summary>
        /// Rerolls recursively until it draws an index not already in the list. It needs
        /// allMonsterSprites to hold more sprites than the list does (at least five for
        /// ShowRoulette), or it never returns.
        /// </summary>
        private int GetRandomIndex(List<int> list)
        {
            int r = UnityEngine.Random.Range(0, allMonsterSprites.Length);
            if (list.Contains(r))
            {
                return GetRandomIndex(list);
            }
            return r;
        }

        /// <summary>
        /// This is the non-animated reveal. It sets icons, stage borders and strong warnings
        /// directly, but it does not activate the border objects.
        /// </summary>
        public void ShowMonsters()
        {
            for (int i = 0; i < monsterBorders.Length; i++)
            {
                monsterIcons[i].sprite = monsterList[i].GetIcon();
                monsterIcons[i].color = Color.white;
                monsterIcons[i].enabled = true;
                monsterBorders[i].sprite = monsterBorderSprites[monsterStage[i]];

                if (strongMonsters[i])
                {
                    strongWarnings[i].SetActive(true);
                }
            }
        }

        public void SelectArea(int number)
        {
            mapView.OpenGameDetails(number);
        }

        public void OpenBoss()
        {
            mapView.OpenBoss();
        }

        /// <summary>
        /// Cycles the reel in black as a silhouette, one frame every 0.1 s. On the last loop it
        /// breaks at monsterNum without waiting, so the real monster stays shown. The total wait is
        /// (loops - 1) * 6 + monsterNum steps. For example, loops 5 and monsterNum 2 give 26 steps,
        /// or 2.6 s. Then the icon turns white, the stage border is applied and the border gives a
        /// short scale pulse.
        /// </summary>
        private IEnumerator Roulette(Sprite[] monsters, Image icon, int loops, int monsterNum, Image border, int borderNum)
        {
            icon.sprite = monsters[0];
            icon.color = Color.black;
            icon.enabled = true;
            for (int i = 0; i < loops; i++)
            {
                for (int j = 0; j < monsters.Length; j++)
                {
                    icon.sprite = monsters[j];
                    icon.color = Color.black;

                    if (i == loops - 1 && j == monsterNum)
                    {
                        break;
                    }
                    else
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                }
            }

            icon.color = Color.white;
            border.sprite = monsterBorderSprites[borderNum];
            
            iTween.ScaleTo(border.gameObject, new Vector3(1.1f, 1.1f, 1.1f), 0.1f);
            yield return new WaitForSeconds(0.1f);
            iTween.ScaleTo(border.gameObject, Vector3.one, 0.1f);
        }

        /// <summary>
        /// playedAreas must hold an entry for every button, so SetData must have run with at least
        /// as many places as there are buttons.
        /// </summary>
        public void ActivateButtons()
        {
            for (int i = 0; i < buttonAnimators.Length; i++)
            {
                if (!playedAreas[i])
                {
                    buttonAnimators[i].Interactable(true, 1);
                }
            }
        }
    }
}

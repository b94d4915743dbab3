/*
 * Runs the world select screen. On start it fetches the player's worlds from the server, fills
 * three slots (slots past the server's list become "LockedWorld"), and scrolls the island strip to
 * the saved world. It then shows the tutorial, plays an unlock animation, or turns on swipe and
 * back input. Islands sit 840 units apart on x, and selected, moving and worlds are shared by the
 * move handler, the unlock coroutine and the select handler. Picking an unlocked world saves its
 * name and loads the map scene, while a locked slot opens one of two popups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Monster.HTTP;
using Monster.Utils;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace Monster.WorldMap
{
    public class WorldMap : MonoBehaviour
    {
        [SerializeField] private GameObject tutorialPane;
        [SerializeField] private GameObject yellowArrow;
        [SerializeField] private Transform[] islands;
        [SerializeField] private GameObject clearWorldPopup;
        [SerializeField] private Text clearWorldText;
        [SerializeField] private GameObject comingSoonPopup;
        [SerializeField] private Text comingSoonText;
        [SerializeField] private GameObject leftArrow;
        [SerializeField] private GameObject rightArrow;
        [SerializeField] private Transform allIslands;
        [SerializeField] private Transform allIslandShadows;
        [SerializeField] private Text ribbonText;
        [SerializeField] private GameObject[] lockedIcons;
        [SerializeField] private Image unlockFlash;
        [SerializeField] private SwipeInput swipeInput;

        /// <summary>
        /// Number of island slots; islands and lockedIcons are indexed by slot, so each needs at
        /// least this many entries.
        /// </summary>
        private const int worldCount = 3;
        private IList<World> worlds = new List<World>();
        /// <summary>
        /// Index of the shown slot in worlds; the strip's x offset is -840 times this value.
        /// </summary>
        private int selected;
        /// <summary>
        /// True while a strip tween runs; it blocks further moves and selection until the tween's
        /// OnComplete clears it.
        /// </summary>
        private bool moving;

        /// <summary>
        /// The back action is cleared first, so back does nothing while loading, and it is set to
        /// OnBack only in the last branch below.
        /// </summary>
        private IEnumerator Start()
        {
            AndroidEscape.Instance.SetAction(null);
            var manager = WWWManager.Instance;
            yield return manager.SendData(null, "worlds/all_worlds");
            var selectedworld = PlayerPrefs.GetString(Constants.SELECTED_WORLD, "HomeWorld");

            // On a cancelled request the screen goes back to user select without building the
            // list.
            if(manager.Cancelled())
            {
                MonsterSceneLoader.Instance.Replace(Scene.UserSelect);
                yield break;
            }

            JsonNode data = manager.GetResponse()["worlds"];
            for (var i = 0; i < worldCount; i++)
            {
                // With two worlds returned, for example, index 2 becomes "LockedWorld" with
                // cleared false and keeps its locked icon.
                if (i < data.Count) {
                    worlds.Add(new World(data[i]["name"].Get<string>(), data[i]["boss_cleared"].Get<bool>()));

                    // If no returned name matches the saved one, selected stays 0, the first
                    // island.
                    if (worlds[i].name == selectedworld)
                        selected = i;

                    lockedIcons[i].SetActive(false);
                } else {
                    worlds.Add(new World("LockedWorld", false));
                }
            }

            // With selected 2, for example, the strip moves 1680 units left of its scene position,
            // and the shadows get that same position.
            var allIslandsPos = allIslands.localPosition;
            allIslandsPos.x -= (selected * 840);
            allIslands.localPosition = allIslandsPos;
            allIslandShadows.localPosition = allIslandsPos;

            leftArrow.SetActive(selected != 0);
            rightArrow.SetActive(selected != worlds.Count - 1);

            ribbonText.text = I2.Loc.LocalizationManager.GetTranslation(worlds[selected].name);

            AudioManager.Instance.PlayBGM(Const.AudioName.BGM_MAP);

            MonsterSceneLoader.Instance.LoadingMain(false);

            // The saved flag is parsed with Convert.ToBoolean, so it must hold "True" or "False".
            // In tutorial mode the first island is moved under tutorialPane as its first child, so
            // it draws behind the pane's other children.
            if (!Convert.ToBoolean(PlayerPrefs.GetString(Constants.FINISHED_TUTORIAL))) {
                tutorialPane.SetActive(true);
                yellowArrow.SetActive(true);
                islands[0].SetParent(tutorialPane.transform);
                islands[0].SetAsFirstSibling();
            } else if (manager.GetResponse()["to_unlock"].Get<string>() != null) {
                // data.Count is the index of the first placeholder slot, which becomes the slot
                // being unlocked.
                StartCoroutine(UnlockWorld(data.Count, manager.GetResponse()["to_unlock"].Get<string>()));
            } else {
                AndroidEscape.Instance.SetAction(OnBack);
                swipeInput.ToggleActive(true);
            }
        }

        public void MoveToWorld(bool left) {
            // Does nothing during a move or when already at the first slot going left or the last
            // slot going right.
            if (moving || (selected == 0 && left) || (selected == (worlds.Count - 1) && !left))
                return;

            moving = true;
            selected = left ? selected - 1 : selected + 1;
            leftArrow.SetActive(false);
            rightArrow.SetActive(false);
            ribbonText.text = I2.Loc.LocalizationManager.GetTranslation(worlds[selected].name);

            // This sets an absolute x: selected 1 gives 0 and selected 2 gives -840.
            var worldPos = 840 + (selected * -840);

            var sequence = DOTween.Sequence();
            // Islands and shadows slide together over 0.2 s, and the arrows hidden above return
            // only once the tween completes.
            sequence.Append(allIslands.DOLocalMoveX(worldPos, 0.2f)).Join(allIslandShadows.DOLocalMoveX(worldPos, 0.2f)).OnComplete(() => {
                leftArrow.SetActive(selected != 0);
                rightArrow.SetActive(selected != worlds.Count - 1);
                moving = false;
            });
        }

        /// <summary>
        /// Waits 1 s, points selected at the new slot with its unlocked name, slides the strip one
        /// island left over 0.5 s, and raises that island onto the tutorial pane. After another 1 s
        /// it fades the flash to white over 1 s. It then drops the lock icon, shows the translated
        /// name, plays the unlock sound and fades the flash out over 0.5 s.
        /// </summary>
        private IEnumerator UnlockWorld(int worldNum, string name) {
            unlockFlash.gameObject.SetActive(true);
            leftArrow.SetActive(false);
            rightArrow.SetActive(false);

            yield return new WaitForSeconds(1);

            selected = worldNum;
            worlds[selected].name = name;

            var sequence = DOTween.Sequence();

            // WaitForCompletion makes the coroutine wait here until the slide tween has finished.
            yield return sequence.Append(allIslands.DOLocalMoveX(allIslands.localPosition.x - 840, 0.5f))
                .Join(allIslandShadows.DOLocalMoveX(allIslandShadows.localPosition.x - 840, 0.5f))
                .WaitForCompletion();

            islands[selected].SetParent(tutorialPane.transform);
            islands[selected].SetAsFirstSibling();
            // The name stays hidden as "???" until the flash peaks in the callback below.
            ribbonText.text = "???";
            tutorialPane.SetActive(true);

            yield return new WaitForSeconds(1);

            unlockFlash.DOColor(Color.white, 1).OnComplete(() => {
                lockedIcons[selected].SetActive(false);
                ribbonText.text = I2.Loc.LocalizationManager.GetTranslation(worlds[selected].name);
                AudioManager.Instance.PlaySE(Const.AudioName.SE_UNLOCK_WORLD, false);
                unlockFlash.DOColor(new Color(1, 1, 1, 0), 0.5f).OnComplete(() => {
                    unlockFlash.gameObject.SetActive(false);
                });
            });
        }

        public void OnSelect() {
            swipeInput.ToggleActive(false);

            if (moving)
                return;

            // For a locked slot, the coming-soon popup appears if the previous world is cleared,
            // and otherwise the clear-world popup. For slot index 2, the first shows 3 (this
            // world's number) and the second shows 2 (the previous world's number).
            if (worlds[selected].name == "LockedWorld" && worlds[selected - 1].cleared) {
                comingSoonPopup.SetActive(true);
                comingSoonText.text = I2.Loc.LocalizationManager.GetTranslation("WorldComingSoon").Replace("[WORLD]", (selected + 1).ToString());
            } else if(worlds[selected].name == "LockedWorld" && !worlds[selected - 1].cleared) {
                clearWorldPopup.SetActive(true);
                clearWorldText.text = I2.Loc.LocalizationManager.GetTranslation("ClearWorldMessage").Replace("[WORLD]", selected.ToString());
            } else {
                // The chosen name is stored under SELECTED_WORLD before the map scene replaces
                // this one.
                PlayerPrefs.SetString(Constants.SELECTED_WORLD, worlds[selected].name);
                MonsterSceneLoader.Instance.LoadingMain();
                MonsterSceneLoader.Instance.Replace(Scene.Map);
            }
        }

        public void OnClosePopup() {
            comingSoonPopup.SetActive(false);
            clearWorldPopup.SetActive(false);
            // Turns swipe input back on after OnSelect turned it off.
            swipeInput.ToggleActive(true);
        }

        /// <summary>
        /// Loads the map scene without writing SELECTED_WORLD.
        /// </summary>
        public void OnBack() {
            MonsterSceneLoader.Instance.LoadingMain();
            MonsterSceneLoader.Instance.Replace(Scene.Map);
        }
    }

    /// <summary>
    /// A mutable pair of name and cleared flag; UnlockWorld renames a placeholder entry in place.
    /// </summary>
    public class World {
        public string name;
        public bool cleared;

        public World(string name, bool cleared) {
            this.name = name;
            this.cleared = cleared;
        }
    }
}

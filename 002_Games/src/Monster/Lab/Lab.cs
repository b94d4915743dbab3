/*
 * Drives the lab screen, where a player room and a machine room slide past each other. Start
 * fetches the current user from the server, fills in coins, name, level, outfit and a play-style
 * chart, and builds one WeaponDetails per weapon plus one for the shield. It then fills a
 * five-slot weapon carousel centred on selectedItem. Arrow buttons or swipes rotate the carousel.
 * Upgrades, name changes and outfit changes each send a request and update the shown state only on
 * a reply that is not cancelled. Swipe input is off while a pane is open or the rooms are moving.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityEngine;
using LitJson;

namespace Monster.Lab
{
    public class Lab : MonoBehaviour
    {
        /// <summary>
        /// Upgrade state for one weapon or the shield, built from the server's JSON and rebuilt
        /// after each upgrade. A cost of -1 is what turns on the max-level button.
        /// </summary>
        private struct WeaponDetails
        {
            public bool locked;
            public string name;
            public int level;
            public int cost;

            /// <summary>
            /// A node with no object marks an item that is locked. It gets level 1 and cost 50 so
            /// its icon and labels can still be drawn. Convert.ToInt16 throws OverflowException for
            /// values outside the 16-bit range.
            /// </summary>
            public WeaponDetails(string name, JsonNode node)
            {
                this.locked = node.obj == null;
                this.name = name;
                if (this.locked)
                {
                    this.level = 1;
                    this.cost = 50;
                }
                else
                {
                    this.level = System.Convert.ToInt16(node["level"].Get<long>());
                    this.cost = System.Convert.ToInt16(node["cost"].Get<long>());
                }
            }

            /// <summary>
            /// Loads the icon for the current level from Resources under a path built as
            /// Boss/Player/Weapons/&lt;name&gt;_lv&lt;level&gt;_icon, so level 2 loads the
            /// _lv2_icon sprite. If the asset is missing, the result is null.
            /// </summary>
            public Sprite Sprite()
            {
                return Resources.Load<Sprite>("Boss/Player/Weapons/" + this.name + "_lv" + this.level + "_icon");
            }
        }

        [SerializeField] private Text totalCoins;
        [SerializeField] private GameObject playerPanel;
        [SerializeField] private GameObject machinePanel;
        [SerializeField] private GameObject goToMachineButton;
        [SerializeField] private GameObject goToPlayerButton;
        [SerializeField] private Monster.Utils.UserOutfit userOutfit;
        [SerializeField] private Text userLevel;
        [SerializeField] private Text userName;
        [SerializeField] private Monster.UserSettings.NameInput nameInput;
        [SerializeField] private Monster.UserSettings.PlayerCreator playerCreator;
        [SerializeField] private Text[] typeCounts;
        [SerializeField] private RadarChart chart;
        [SerializeField] private Text playerTitle;
        [SerializeField] private GameObject weaponPanel;
        [SerializeField] private GameObject shieldPanel;
        [SerializeField] private Image shieldImage;
        [SerializeField] private GameObject[] weaponSelectButtons;
        [SerializeField] private GameObject[] shieldSelectButtons;

        [SerializeField] private Transform weaponViewer;
        /// <summary>
        /// Length in seconds of one carousel slide. Switch waits slightly longer than this before
        /// it reorders the slots.
        /// </summary>
        private float weaponSwitchTime = 0.3f;
        /// <summary>
        /// Filled in server order by Start. selectedItem indexes into it, and the carousel wraps
        /// around both ends.
        /// </summary>
        private WeaponDetails[] weaponDetails;
        private WeaponDetails shieldDetails;
        [SerializeField] private GameObject weaponButtonDisabled;
        [SerializeField] private ButtonAnimator weaponButton;
        [SerializeField] private GameObject weaponMaxButton;
        [SerializeField] private List<Transform> weaponPlaceholders;
        [SerializeField] private List<Image> weaponPlaceholderImages;
        [SerializeField] private List<GameObject> weaponLocks;
        [SerializeField] private List<GameObject> weaponDisabledImages;
        [SerializeField] private ButtonAnimator[] weaponButtons;
        [SerializeField] private Text weaponTitle;
        [SerializeField] private Text weaponDescription;
        [SerializeField] private Text storeButtonText;
        [SerializeField] private Text storeButtonCostText;
        [SerializeField] private GameObject storePane;
        [SerializeField] private Image[] storeImage;
        [SerializeField] private Text storeCostText;
        [SerializeField] private GameObject machine;
        [SerializeField] private Image machineAnimator;
        [SerializeField] private Sprite[] machines;
        [SerializeField] private GameObject weaponBoughtPane;
        [SerializeField] private Image boughtImage;
        [SerializeField] private Image flash;

        [SerializeField] private SwipeInput swipeInput;

        /// <summary>
        /// Decides whether the store pane, the upgrade request and the button labels act on the
        /// shield or on the selected weapon.
        /// </summary>
        private bool shieldSelected;

        private int playerCoins;
        /// <summary>
        /// Starts at -1 so that the first SetWeapons(true) call in Start advances it to 0, the
        /// first weapon.
        /// </summary>
        private int selectedItem = -1;
        /// <summary>
        /// Resting positions of the two arrow buttons, captured in Start so that an arrow stopped
        /// mid-bob can be put back in place.
        /// </summary>
        private Vector3 goToMachineStartPos;
        private Vector3 goToPlayerStartPos;
        /// <summary>
        /// Handle to the running arrow bob loop. The loop never ends on its own, so it must be
        /// stopped before another one starts.
        /// </summary>
        private Coroutine arrowAnimator;

        /// <summary>
        /// The editor events are attached before the request, so the name and outfit editors are
        /// wired as soon as the scene opens. A cancelled request returns to the map without filling
        /// any UI.
        /// </summary>
        private IEnumerator Start()
        {
            // Get event from Name input Button
            this.nameInput.OnNameFinished += this.OnNameChanged;
            this.nameInput.OnNameExit += this.OnNameExit;
            this.playerCreator.OnPlayerComplete += this.OnPlayerChanged;
            this.playerCreator.OnPlayerExit += this.OnPlayerChangeExit;

            // Get data from http
            var manager = Singleton<Monster.HTTP.WWWManager>.Instance;
            yield return manager.SendData(null, "users/get_current");
            if (manager.Cancelled())
            {
                Singleton<Monster.Utils.MonsterSceneLoader>.Instance.Replace(Monster.Utils.Scene.Map);
                yield break;
            }

            var result = manager.GetResponse();
            var user = result["user"];
            this.playerCoins = (int)user["coins"].Get<long>();
            this.totalCoins.text = this.playerCoins.ToString();
            this.userName.text = user["name"].Get<string>();
            this.userLevel.text = user["level"].Get<long>().ToString();

            this.userOutfit.SetNormal(user["face"].Get<string>(), user["clothes"].Get<string>(), user["hatcolor"].Get<string>(), user["hat"].Get<string>(), user["eye"].Get<string>());
            StartCoroutine(this.userOutfit.NormalAnimate());

            this.nameInput.CurrentName = user["name"].Get<string>();
            this.playerCreator.SetCostume(user["face"].Get<string>(), user["eye"].Get<string>(), user["clothes"].Get<string>(), user["hat"].Get<string>(), user["hatcolor"].Get<string>());

            var weapons = result["weapons"];

            this.SetBlackboard(user);

            // Each weapons entry is a pair: element 0 is the weapon name and element 1 is its
            // detail node, whose missing object marks the weapon as locked.
            this.weaponDetails = new WeaponDetails[weapons.Count];
            for (int i = 0; i < weapons.Count; ++i)
            {
                this.weaponDetails[i] = new WeaponDetails(weapons[i][0].Get<string>(), weapons[i][1]);
            }

            // The shield has its own node and its own panel, and it stays out of the carousel.
            this.shieldDetails = new WeaponDetails("shield", result["shield"]);
            this.shieldImage.sprite = this.shieldDetails.Sprite();

            // Both calls need weaponDetails to be filled first. SetWeapons(true) moves
            // selectedItem from -1 to 0 and draws all five slots.
            this.SetWeapons(true);
            this.SetWeaponButton();

            // Captured before the first MoveArrow starts, so the saved positions are the resting
            // ones.
            this.goToMachineStartPos = this.goToMachineButton.transform.localPosition;
            this.goToPlayerStartPos = this.goToPlayerButton.transform.localPosition;
            this.arrowAnimator = StartCoroutine(MoveArrow(true));

            // The loading overlay is hidden, and the back key and swipes are enabled, only after
            // everything above is set up.
            Singleton<Monster.Utils.MonsterSceneLoader>.Instance.LoadingMain(false);
            Singleton<Monster.Utils.AndroidEscape>.Instance.SetAction(this.OnBack);
            this.swipeInput.ToggleActive(true);

        }

        /// <summary>
        /// Shows the five play-type counts as text and as a radar chart. Each chart axis gets a
        /// floor of 0.1 plus its share of 0.85, so an axis holding every play reaches 0.95. For
        /// example, 10 plays with 4 balanced gives 0.85/10 = 0.085 per play, so that axis is 0.1 +
        /// 0.34 = 0.44.
        /// </summary>
        private void SetBlackboard(JsonNode user)
        {
            int atkCount = System.Convert.ToInt16(user["atk_count"].Get<long>());
            int balAtkCount = System.Convert.ToInt16(user["bal_atk_count"].Get<long>());
            int balCount = System.Convert.ToInt16(user["bal_count"].Get<long>());
            int balSptCount = System.Convert.ToInt16(user["bal_spt_count"].Get<long>());
            int sptCount = System.Convert.ToInt16(user["spt_count"].Get<long>());

            // Summed as a float so that the ratios in PlayerType keep their fractions.
            float totalPlays = (atkCount + balAtkCount + balCount + balSptCount + sptCount);
            this.playerTitle.text = this.PlayerType(totalPlays, atkCount, sptCount);

            this.typeCounts[0].text = balCount.ToString();
            this.typeCounts[1].text = balAtkCount.ToString();
            this.typeCounts[2].text = atkCount.ToString();
            this.typeCounts[3].text = balSptCount.ToString();
            this.typeCounts[4].text = sptCount.ToString();

            // With no plays the multiplier stays 0, so every axis sits at 0.1 and no division by
            // zero happens.
            if (totalPlays != 0f)
                totalPlays = 0.85f / totalPlays;

            // The chart axis order is not the same as the typeCounts text order, so the two index
            // lists do not line up.
            this.chart.Volumes[0] = 0.1f + totalPlays * balCount;
            this.chart.Volumes[1] = 0.1f + totalPlays * balSptCount;
            this.chart.Volumes[2] = 0.1f + totalPlays * sptCount;
            this.chart.Volumes[3] = 0.1f + totalPlays * atkCount;
            this.chart.Volumes[4] = 0.1f + totalPlays * balAtkCount;
            this.chart.SetAllDirty();
        }

        /// <summary>
        /// An inactive button means the rooms are already moving or the machine room is already
        /// shown, so repeat taps are ignored. The arrow goes back to its resting spot because the
        /// stopped bob may have left it part-way.
        /// </summary>
        public void OnToMachine()
        {
            if (!this.goToMachineButton.activeSelf)
            {
                return;
            }
            StopCoroutine(this.arrowAnimator);
            this.goToMachineButton.SetActive(false);
            this.goToMachineButton.transform.localPosition = goToMachineStartPos;
            StartCoroutine(this.MoveRoom(true));
        }

        public void OnToPlayer()
        {
            if (!this.goToPlayerButton.activeSelf)
            {
                return;
            }
            StopCoroutine(this.arrowAnimator);
            this.goToPlayerButton.SetActive(false);
            this.goToPlayerButton.transform.localPosition = goToPlayerStartPos;
            StartCoroutine(this.MoveRoom(false));
        }

        /// <summary>
        /// Slides both panels 2338 units in local space over 0.5 s so that one room replaces the
        /// other. The 1 s wait outlasts the tween before the opposite arrow appears and swipes come
        /// back, so input cannot start a second move mid-slide.
        /// </summary>
        private IEnumerator MoveRoom(bool toMachine)
        {
            this.swipeInput.ToggleActive(false);
            iTween.MoveTo(this.playerPanel,
                iTween.Hash("position", new Vector3((toMachine ? -2338f : 0f), 0f, 0f),
                "time", 0.5f,
                "islocal", true,
                "easetype", iTween.EaseType.easeInOutCubic));

            iTween.MoveTo(this.machinePanel,
                iTween.Hash("position", new Vector3((toMachine ? 0f : 2338f), 0f, 0f),
                "time", 0.5f,
                "islocal", true,
                "easetype", iTween.EaseType.easeInOutCubic));

            yield return new WaitForSeconds(1.0f);
            this.goToMachineButton.SetActive(!toMachine);
            this.goToPlayerButton.SetActive(toMachine);
            this.arrowAnimator = StartCoroutine(MoveArrow(!toMachine));
            this.swipeInput.ToggleActive(true);
        }

        /// <summary>
        /// Swipes stay off while the name editor is open. OnNameExit turns them back on.
        /// </summary>
        public void OnEditName()
        {
            this.swipeInput.ToggleActive(false);
            this.nameInput.gameObject.SetActive(true);
        }

        public void OnNameChanged(string name)
        {
            StartCoroutine(this.ChangeName(name));
        }

        /// <summary>
        /// The label, the editor's default and the locally saved name change only when the request
        /// was not cancelled. The editor closes either way.
        /// </summary>
        private IEnumerator ChangeName(string name)
        {
            var manager = Singleton<Monster.HTTP.WWWManager>.Instance;
            var data = new Dictionary<string, string>();
            data.Add("name", name);
            yield return manager.SendData(data, "users/change_name");
            if (!manager.Cancelled())
            {
                var result = manager.GetResponse();
                this.userName.text = name;
                this.nameInput.CurrentName = name;
                Monster.Utils.UserFace.SaveName(name);
            }

            this.OnNameExit();
        }

        public void OnNameExit()
        {
            this.nameInput.gameObject.SetActive(false);
            this.swipeInput.ToggleActive(true);
        }

        public void OnChangePlayer()
        {
            this.swipeInput.ToggleActive(false);
            this.playerCreator.gameObject.SetActive(true);
        }

        public void OnPlayerChanged(string skinNum, string eyeNum, string colorNum, string hatNum, string hatColorNum)
        {
            StartCoroutine(this.ChangePlayer(skinNum, eyeNum, colorNum, hatNum, hatColorNum));
        }

        /// <summary>
        /// Sends all five costume parts. On a reply that is not cancelled, the shown outfit, the
        /// editor and the local save are updated. The editor closes whether or not the request went
        /// through.
        /// </summary>
        private IEnumerator ChangePlayer(string skinNum, string eyeNum, string colorNum, string hatNum, string hatColorNum)
        {
            var manager = Singleton<Monster.HTTP.WWWManager>.Instance;
            var data = new Dictionary<string, string>();
            data.Add("face", skinNum);
            data.Add("eye", eyeNum);
            data.Add("clothes", colorNum);
            data.Add("hat", hatNum);
            data.Add("hatcolor", hatColorNum);
            yield return manager.SendData(data, "users/change_player");
            if (!manager.Cancelled())
            {
                this.userOutfit.SetNormal(skinNum, colorNum, hatColorNum, hatNum, eyeNum);
                this.playerCreator.SetCostume(skinNum, eyeNum, colorNum, hatNum, hatColorNum);
                Monster.Utils.UserFace.SaveCostume(skinNum, eyeNum, hatColorNum, hatNum, colorNum);
            }

            this.OnPlayerChangeExit();
        }

        public void OnPlayerChangeExit()
        {
            this.playerCreator.gameObject.SetActive(false);
            this.swipeInput.ToggleActive(true);
        }

        /// <summary>
        /// right=true moves to the next weapon and false to the previous one; Switch does the
        /// animation and bookkeeping.
        /// </summary>
        public void OnSwitchWeapon(bool right)
        {
            StartCoroutine(this.Switch(right));
        }

        /// <summary>
        /// Fills the upgrade pane with the icon for the current level, the icon for the next level
        /// and the cost. For example, level 2 shows the _lv2 and _lv3 icons.
        /// </summary>
        public void OnShowStorePane()
        {
            this.swipeInput.ToggleActive(false);
            var weapon = this.shieldSelected ? this.shieldDetails : this.weaponDetails[this.selectedItem];
            this.storeImage[0].sprite = Resources.Load<Sprite>("Boss/Player/Weapons/" + weapon.name + "_lv" + weapon.level + "_icon");
            this.storeImage[1].sprite = Resources.Load<Sprite>("Boss/Player/Weapons/" + weapon.name + "_lv" + (weapon.level + 1) + "_icon");
            this.storeCostText.text = weapon.cost.ToString();
            this.storePane.SetActive(true);
        }

        public void OnCloseStorePane()
        {
            this.storePane.SetActive(false);
            this.swipeInput.ToggleActive(true);
        }

        public void OnCloseBoughtPane()
        {
            this.weaponBoughtPane.SetActive(false);
            this.swipeInput.ToggleActive(true);
        }

        public void OnMakeStronger()
        {
            StartCoroutine(this.MakeStronger());
        }

        /// <summary>
        /// Refreshes the labels and the upgrade button for the selected weapon, then shows the
        /// weapon panel. In weaponSelectButtons and shieldSelectButtons, index 0 is the look for
        /// the chosen tab and index 1 the look for the other tab.
        /// </summary>
        public void OnSelectWeapon()
        {
            this.SetWeaponButton();

            this.shieldSelected = false;
            this.weaponPanel.SetActive(true);
            this.shieldPanel.SetActive(false);
            this.weaponSelectButtons[0].SetActive(true);
            this.weaponSelectButtons[1].SetActive(false);
            this.shieldSelectButtons[0].SetActive(false);
            this.shieldSelectButtons[1].SetActive(true);
        }

        public void OnSelectShield()
        {
            this.SetShieldButton();

            this.shieldSelected = true;
            this.weaponPanel.SetActive(false);
            this.shieldPanel.SetActive(true);
            this.weaponSelectButtons[0].SetActive(false);
            this.weaponSelectButtons[1].SetActive(true);
            this.shieldSelectButtons[0].SetActive(true);
            this.shieldSelectButtons[1].SetActive(false);
        }

        /// <summary>
        /// Sends the upgrade for the shield or the selected weapon while a sub-loading overlay is
        /// up. A cancelled request or an error flag closes the store pane without changes.
        /// Otherwise it plays the machine frames, stores the new coin total and item details,
        /// flashes the screen, shows the bought pane and refreshes the upgrade button.
        /// </summary>
        private IEnumerator MakeStronger()
        {
            Singleton<Monster.Utils.MonsterSceneLoader>.Instance.LoadingSub(true);
            var manager = Singleton<Monster.HTTP.WWWManager>.Instance;
            var data = new Dictionary<string, string>();
            data.Add("weapon", this.shieldSelected ? "shield" : this.weaponDetails[this.selectedItem].name);
            yield return manager.SendData(data, this.shieldSelected ? "weapons/upgrade_shield" : "weapons/upgrade_weapon");

            var result = manager.GetResponse();
            Singleton<Monster.Utils.MonsterSceneLoader>.Instance.LoadingSub(false);
            // error
            if (manager.Cancelled() || result["error"].Get<bool>())
            {
                this.OnCloseStorePane();
                yield break;
            }

            // animation
            this.machine.SetActive(false);
            this.machineAnimator.gameObject.SetActive(true);
            this.storePane.SetActive(false);
            // Each machine sprite is shown for 0.2 s, so the frames take 0.2 s times
            // machines.Length in total.
            for (int i = 0; i < this.machines.Length; ++i)
            {
                this.machineAnimator.sprite = this.machines[i];
                yield return new WaitForSeconds(0.2f);
            }

            // Coins are updated before the button refresh at the end, so the affordability check
            // uses the new total.
            this.playerCoins = (int)result["coins"].Get<long>();
            this.totalCoins.text = this.playerCoins.ToString();
            if (this.shieldSelected)
            {
                // The reply's item node replaces the whole entry, which brings in the new level,
                // cost and icon.
                this.shieldDetails = new WeaponDetails(this.shieldDetails.name, result["item"]);
                this.boughtImage.sprite = this.shieldDetails.Sprite();
                this.shieldImage.sprite = this.shieldDetails.Sprite();
            }
            else
            {
                this.weaponDetails[this.selectedItem] = new WeaponDetails(this.weaponDetails[this.selectedItem].name, result["item"]);
                this.boughtImage.sprite = this.weaponDetails[this.selectedItem].Sprite();
                // Slot 2 is the centre of the carousel, and it always shows the selected weapon.
                this.weaponPlaceholderImages[2].sprite = this.weaponDetails[this.selectedItem].Sprite();
            }

            // Flash animation
            this.flash.gameObject.SetActive(true);
            // ValueTo calls UpdateFade by name on this object each update with the tweened color.
            // UpdateFade must therefore keep its name and its single Color parameter.
            iTween.ValueTo(this.gameObject,
               iTween.Hash("from", Color.clear,
                           "to", Color.white,
                           "time", 0.7f,
                           "onupdate", "UpdateFade",
                           "onupdatetarget", this.gameObject));
            yield return new WaitForSeconds(0.7f);

            // Close flash
            this.machineAnimator.gameObject.SetActive(false);
            // The bought pane and the machine are switched on while the screen is still white, and
            // the flash then fades out over 0.5 s.
            this.weaponBoughtPane.SetActive(true);
            this.machine.SetActive(true);
            iTween.ValueTo(this.gameObject,
               iTween.Hash("from", Color.white,
                           "to", Color.clear,
                           "time", 0.5f,
                           "onupdate", "UpdateFade",
                           "onupdatetarget", this.gameObject));
            yield return new WaitForSeconds(0.5f);
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MONSTER_LEVELUPITEM, false);

            // Animation done
            this.flash.gameObject.SetActive(false);
            if (this.shieldSelected)
            {
                this.SetShieldButton();
            }
            else
            {
                this.SetWeaponButton();
            }
        }

        /// <summary>
        /// Slides the five-slot strip by one slot width (225 units), then snaps it back and rotates
        /// the slot objects so the same transforms are reused. Both arrow buttons are blocked
        /// meanwhile so two switches cannot overlap. The old centre's disabled overlay is read
        /// before reordering because index 2 points to another slot afterwards.
        /// </summary>
        private IEnumerator Switch(bool right)
        {
            this.weaponButtons[0].Interactable(false);
            this.weaponButtons[1].Interactable(false);
            var previousDisabled = this.weaponDisabledImages[2];
            previousDisabled.SetActive(true);
            if (right)
            {
                iTween.MoveTo(this.weaponViewer.gameObject,
                    iTween.Hash("position", new Vector3(-225f, 0f, 0f),
                    "time", this.weaponSwitchTime,
                    "islocal", true,
                    "easetype", iTween.EaseType.easeInOutCubic));

                // Waits 0.05 s past the tween so the slide has finished before the strip is reset.
                yield return new WaitForSeconds(this.weaponSwitchTime + .05f);

                // When moving right, the leftmost slot becomes the last sibling and the last list
                // entry. After the snap back it sits at the right edge, ready for the new item.
                this.weaponPlaceholders[0].SetAsLastSibling();
                this.MoveWeaponOrder(0, 4);
            }
            else
            {
                iTween.MoveTo(this.weaponViewer.gameObject,
                    iTween.Hash("position", new Vector3(225f, 0f, 0f),
                    "time", this.weaponSwitchTime,
                    "islocal", true,
                    "easetype", iTween.EaseType.easeInOutCubic));

                yield return new WaitForSeconds(this.weaponSwitchTime + .05f);

                this.weaponPlaceholders[4].SetAsFirstSibling();
                this.MoveWeaponOrder(4, 0);
            }
            // Snapping back to zero with the reordered slots shows no jump. SetWeapons then steps
            // selectedItem and redraws every slot.
            this.weaponViewer.localPosition = Vector3.zero;
            this.SetWeapons(right);
            this.SetWeaponButton();
            previousDisabled.SetActive(false);
            this.weaponDisabledImages[2].SetActive(this.weaponDetails[this.selectedItem].locked);
            this.weaponButtons[0].Interactable(true);
            this.weaponButtons[1].Interactable(true);
        }

        /// <summary>
        /// Keeps the four parallel slot lists in the same order. With five entries, removing index
        /// 0 leaves four, and Insert(4) puts that entry at the end. Moving entry 4 to 0 does the
        /// reverse.
        /// </summary>
        private void MoveWeaponOrder(int toMove, int newPos)
        {
            var p = this.weaponPlaceholders[toMove];
            var d = this.weaponDisabledImages[toMove];
            var i = this.weaponPlaceholderImages[toMove];
            var l = this.weaponLocks[toMove];
            this.weaponPlaceholders.RemoveAt(toMove);
            this.weaponDisabledImages.RemoveAt(toMove);
            this.weaponPlaceholderImages.RemoveAt(toMove);
            this.weaponLocks.RemoveAt(toMove);
            this.weaponPlaceholders.Insert(newPos, p);
            this.weaponDisabledImages.Insert(newPos, d);
            this.weaponPlaceholderImages.Insert(newPos, i);
            this.weaponLocks.Insert(newPos, l);
        }

        /// <summary>
        /// Steps selectedItem by one with wraparound, then fills slots 0 to 4 with the items at
        /// offsets -2 to +2. For example, with 6 weapons and selectedItem 0, the slots show items
        /// 4, 5, 0, 1 and 2.
        /// </summary>
        private void SetWeapons(bool right)
        {
            if (right)
            {
                if (++this.selectedItem >= this.weaponDetails.Length)
                {
                    this.selectedItem = 0;
                }
            }
            else
            {
                if (--this.selectedItem < 0)
                {
                    this.selectedItem = this.weaponDetails.Length - 1;
                }
            }

            // Each offset wraps by adding or subtracting the array length once.
            int index = (this.selectedItem - 2 < 0) ? this.weaponDetails.Length + (this.selectedItem - 2) : this.selectedItem - 2;
            this.weaponPlaceholderImages[0].sprite = this.weaponDetails[index].Sprite();
            this.weaponLocks[0].SetActive(this.weaponDetails[index].locked);
            index = (this.selectedItem - 1 < 0) ? this.weaponDetails.Length - 1 : this.selectedItem - 1;
            this.weaponPlaceholderImages[1].sprite = this.weaponDetails[index].Sprite();
            this.weaponLocks[1].SetActive(this.weaponDetails[index].locked);

            index = this.selectedItem;
            this.weaponPlaceholderImages[2].sprite = this.weaponDetails[index].Sprite();
            this.weaponLocks[2].SetActive(this.weaponDetails[index].locked);

            index = (this.selectedItem + 1 >= this.weaponDetails.Length) ? 0 : this.selectedItem + 1;
            this.weaponPlaceholderImages[3].sprite = this.weaponDetails[index].Sprite();
            this.weaponLocks[3].SetActive(this.weaponDetails[index].locked);
            index = (this.selectedItem + 2 >= this.weaponDetails.Length) ? (this.selectedItem + 2) - this.weaponDetails.Length : this.selectedItem + 2;
            this.weaponPlaceholderImages[4].sprite = this.weaponDetails[index].Sprite();
            this.weaponLocks[4].SetActive(this.weaponDetails[index].locked);
        }

        /// <summary>
        /// Fills the title, description and upgrade button from the selected weapon. Weapon names
        /// are localization keys, and the description key is the name plus Description. The title
        /// shows the current level, e.g. Lv.3, and the button shows the next one, Lv.4. The button
        /// works only if the weapon is unlocked and its cost is no more than the player's coins;
        /// otherwise the disabled overlay shows instead.
        /// </summary>
        private void SetWeaponButton()
        {
            this.weaponMaxButton.SetActive(this.weaponDetails[this.selectedItem].cost == -1);
            this.weaponTitle.text =
                I2.Loc.LocalizationManager.GetTranslation(this.weaponDetails[this.selectedItem].name) +
                " (Lv." + this.weaponDetails[this.selectedItem].level + ")";
            this.weaponDescription.text = I2.Loc.LocalizationManager.GetTranslation(this.weaponDetails[this.selectedItem].name + "Description");
            this.storeButtonText.text =
                I2.Loc.LocalizationManager.GetTranslation("つよくする") + " (Lv." + (this.weaponDetails[this.selectedItem].level + 1) + ")";
            this.storeButtonCostText.text = this.weaponDetails[this.selectedItem].cost.ToString();
            this.weaponButtonDisabled.SetActive(this.weaponDetails[this.selectedItem].cost > this.playerCoins || this.weaponDetails[this.selectedItem].locked);
            this.weaponButton.Interactable(this.weaponDetails[this.selectedItem].cost <= this.playerCoins && !this.weaponDetails[this.selectedItem].locked);
        }

        /// <summary>
        /// Same as SetWeaponButton, but it reads shieldDetails and uses the fixed shield keys.
        /// </summary>
        private void SetShieldButton()
        {
            this.weaponMaxButton.SetActive(this.shieldDetails.cost == -1);
            this.weaponTitle.text =
                I2.Loc.LocalizationManager.GetTranslation("shield") + " (Lv." + this.shieldDetails.level + ")";
            this.weaponDescription.text = I2.Loc.LocalizationManager.GetTranslation("shieldDescription");
            this.storeButtonText.text =
                I2.Loc.LocalizationManager.GetTranslation("つよくする") + " (Lv." + (this.shieldDetails.level + 1) + ")";
            this.storeButtonCostText.text = this.shieldDetails.cost.ToString();
            this.weaponButtonDisabled.SetActive(this.shieldDetails.cost > this.playerCoins || this.shieldDetails.locked);
            this.weaponButton.Interactable(this.shieldDetails.cost <= this.playerCoins && !this.shieldDetails.locked);
        }

        /// <summary>
        /// Registered as the Android back action in Start. It shows the main loading overlay and
        /// replaces the scene with the map.
        /// </summary>
        public void OnBack()
        {
            Singleton<Monster.Utils.MonsterSceneLoader>.Instance.LoadingMain(true);
            Singleton<Monster.Utils.MonsterSceneLoader>.Instance.Replace(Monster.Utils.Scene.Map);
        }

        private void UpdateFade(Color color)
        {
            this.flash.color = color;
        }

        /// <summary>
        /// Builds a localization key from type, a two-digit play-count band and a one-character
        /// style. Style is 1 when attack is at least 40% and above support, 2 for the same test on
        /// support, and 3 otherwise. Bands run from 00 (5 plays or fewer) up to 17 (601 to 650
        /// plays), and anything above 650 falls back to 00. For example, 30 plays with 15 attack
        /// and 5 support give type031.
        /// </summary>
        private string PlayerType(float totalPlays, int attackPlays, int supportPlays)
        {
            // With zero plays these are 0/0, which is NaN for floats. Every comparison below then
            // fails, giving style 3 and the key type003.
            float attackRatio = attackPlays / totalPlays;
            float supportRatio = supportPlays / totalPlays;
            char typeId = '3';

            if (attackRatio >= 0.4f && attackRatio > supportRatio)
            {
                typeId = '1';
            }
            else if (supportRatio >= 0.4f && supportRatio > attackRatio)
            {
                typeId = '2';
            }

            string quantityId = "00";
            if (totalPlays > 5 && totalPlays <= 10)
            {
                quantityId = "01";
            }
            else if (totalPlays > 10 && totalPlays <= 20)
            {
                quantityId = "02";
            }
            else if (totalPlays > 20 && totalPlays <= 40)
            {
                quantityId = "03";
            }
            else if (totalPlays > 40 && totalPlays <= 60)
            {
                quantityId = "04";
            }
            else if (totalPlays > 60 && totalPlays <= 80)
            {
                quantityId = "05";
            }
            else if (totalPlays > 80 && totalPlays <= 100)
            {
                quantityId = "06";
            }
            else if (totalPlays > 100 && totalPlays <= 150)
            {
                quantityId = "07";
            }
            else if (totalPlays > 150 && totalPlays <= 200)
            {
                quantityId = "08";
            }
            else if (totalPlays > 200 && totalPlays <= 250)
            {
                quantityId = "09";
            }
            else if (totalPlays > 250 && totalPlays <= 300)
            {
                quantityId = "10";
            }
            else if (totalPlays > 300 && totalPlays <= 350)
            {
                quantityId = "11";
            }
            else if (totalPlays > 350 && totalPlays <= 400)
            {
                quantityId = "12";
            }
            else if (totalPlays > 400 && totalPlays <= 450)
            {
                quantityId = "13";
            }
            else if (totalPlays > 450 && totalPlays <= 500)
            {
                quantityId = "14";
            }
            else if (totalPlays > 500 && totalPlays <= 550)
            {
                quantityId = "15";
            }
            else if (totalPlays > 550 && totalPlays <= 600)
            {
                quantityId = "16";
            }
            else if (totalPlays > 600 && totalPlays <= 650)
            {
                quantityId = "17";
            }

            return I2.Loc.LocalizationManager.GetTranslation("type" + quantityId + typeId);
        }

        /// <summary>
        /// Bobs an arrow 10 units along x toward the target room and back, at 20 units per second,
        /// so each leg takes 0.5 s. The loop never ends; callers stop it through arrowAnimator.
        /// </summary>
        private IEnumerator MoveArrow(bool machine)
        {
            Transform arrow = machine ? this.goToMachineButton.transform : this.goToPlayerButton.transform;
            Vector3 startPos = arrow.position;
            Vector3 endPos = startPos;
            endPos.x += machine ? 10 : -10;
            float startTime = Time.time;
            float distance = Vector3.Distance(startPos, endPos);
            while(true)
            {
                float distCovered = (Time.time - startTime) * 20f;
                float timeTaken = distCovered / distance;
                arrow.position = Vector3.Lerp(startPos, endPos, timeTaken);
                // Lerp clamps its factor to 1, so once a leg's time has passed the position equals
                // endPos exactly, and the ends swap for the return leg.
                if (arrow.position == endPos)
                {
                    var temp = endPos;
                    endPos = startPos;
                    startPos = temp;
                    distance = Vector3.Distance(startPos, endPos);
                    startTime = Time.time;
                }
                yield return new WaitForEndOfFrame();
            }
        }
    }
}

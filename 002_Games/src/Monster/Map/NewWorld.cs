/*
 * Runs three dark-overlay tutorials on the map screen: a prompt that leads to the map button, a
 * weapon unlock for a new world, and a two-page explanation of the strong-monster mark. The unlock
 * steps must run in order. StartUnlockables loads the offered weapon names into weapons, and
 * OnContinueUnlockables fills the panels. With two weapons, SelectUnlockable and Cancel move
 * between choosing and confirming, and SendUnlock posts the result. OnFinishUnlock clears the
 * overlay and has mapView show the monsters. A cancelled request replaces the scene with user
 * select.
 */
using DG.Tweening;
using I2.Loc;
using LitJson;
using Monster.HTTP;
using Monster.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Monster.Map
{
    public class NewWorld : MonoBehaviour
    {
        [SerializeField] private MapView mapView = null;
        [SerializeField] private GameObject darkBackground = null;

        [SerializeField] private GameObject goToMapTutorial = null;
        [SerializeField] private GameObject yellowArrow = null;
        [SerializeField] private GameObject letsGoTutorial1 = null;
        [SerializeField] private GameObject letsGoButton = null;
        [SerializeField] private GameObject letsGoTutorial2 = null;
        [SerializeField] private Transform mapButton = null;

        [SerializeField] private GameObject selectUnlockableTutorial = null;
        [SerializeField] private Text foundWeaponText = null;
        [SerializeField] private GameObject screenButton = null;
        [SerializeField] private GameObject selectUnlockablePopup = null;
        /// <summary>
        /// Parallel arrays indexed by slot 0 or 1, and slot i shows weapons[i]; SelectUnlockable
        /// and Cancel work only with these two slots.
        /// </summary>
        [SerializeField] private Transform[] unlockablePanels = null;
        [SerializeField] private Image[] unlockableTitleBorders = null;
        [SerializeField] private Text[] unlockableTitles = null;
        [SerializeField] private Image[] unlockableImages = null;
        [SerializeField] private Image[] unlockableImagePlaceholders = null;
        [SerializeField] private Text[] unlockableDescriptions = null;
        [SerializeField] private GameObject[] unlockableSelectButtons = null;
        [SerializeField] private GameObject confirmButtons = null;

        [SerializeField] private GameObject confetti = null;
        [SerializeField] private GameObject finishUnlockableTutorial = null;
        [SerializeField] private GameObject finishUnlockableButton = null;
        [SerializeField] private Text finishTutorialText = null;

        [SerializeField] private Transform strongMonsterMark = null;
        [SerializeField] private GameObject strongMonsterTutorial1 = null;
        [SerializeField] private GameObject strongMonsterTutorial2 = null;
        [SerializeField] private GameObject strongMonsterButton = null;
        /// <summary>
        /// Strong-monster tutorial page: 0 means the next tap moves on to page two, and any other
        /// value means the next tap ends the tutorial.
        /// </summary>
        private int strongTutorialNum;

        /// <summary>
        /// Parent the strong-monster mark had before ShowStrongTutorial moved it under the dark
        /// background; OnStrongTutorial restores it on the last tap.
        /// </summary>
        private Transform oldParent;

        /// <summary>
        /// Index into weapons of the weapon sent to the server; it is set to 0 when only one weapon
        /// is offered.
        /// </summary>
        private int selectedWeapon;
        private string[] weapons;
        /// <summary>
        /// World id kept from StartUnlockables and sent with the weapon in SendUnlock.
        /// </summary>
        private string worldToUnlock;

        /// <summary>
        /// The caller runs this as a coroutine. The dark background shows 0.5 s before the tutorial
        /// text and its button appear.
        /// </summary>
        public IEnumerator PromptNewWorld()
        {
            darkBackground.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            goToMapTutorial.SetActive(true);
            letsGoButton.SetActive(true);
        }

        public void OnContinueTutorial()
        {
            StartCoroutine(ContinueTutorial());
        }

        private IEnumerator ContinueTutorial()
        {
            letsGoButton.SetActive(false);
            letsGoTutorial1.SetActive(false);
            yield return new WaitForSeconds(0.25f);
            letsGoTutorial2.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            // SetParent keeps the button's world position and makes it the last child of this
            // object. Nothing here moves it back.
            mapButton.SetParent(transform);
            yellowArrow.SetActive(true);
        }

        public IEnumerator StartUnlockables(string worldToUnlock)
        {
            this.worldToUnlock = worldToUnlock;
            darkBackground.SetActive(true);
            WWWManager manager = WWWManager.Instance;
            // The request body is null, and the names come back under the response's weapons key.
            yield return manager.SendData(null, "worlds/new_unlockables");
            // On cancel the whole scene is replaced and the coroutine stops, so no weapon text is
            // shown.
            if(manager.Cancelled())
            {
                MonsterSceneLoader.Instance.Replace(Scene.UserSelect);
                yield break;
            }

            // The local node has the same name as the field, so the copy loop writes to the field
            // through this.weapons.
            JsonNode weapons = manager.GetResponse()["weapons"];
            this.weapons = new string[weapons.Count];
            for (int i = 0; i < weapons.Count; i++)
                this.weapons[i] = weapons[i].Get<string>();

            yield return new WaitForSeconds(0.5f);
            // Exactly one weapon gets the found-a-weapon message; any other count gets the message
            // that asks the player to choose one.
            if (weapons.Count == 1)
                foundWeaponText.text = LocalizationManager.GetTranslation("あたらしいぶきを見つけたよ！");
            else
                foundWeaponText.text = LocalizationManager.GetTranslation("あたらしいぶきを見つけたよ！ でもひとつしか持てなそうなんだ。どっちにする？");
            selectUnlockableTutorial.SetActive(true);
            screenButton.SetActive(true);
        }

        public void OnContinueUnlockables()
        {
            screenButton.SetActive(false);
            selectUnlockableTutorial.SetActive(false);
            // With a single weapon there is no choice. Slot 0 is centred at y 28.5, slot 1 and
            // both select buttons are hidden, and SendUnlock starts at once with selectedWeapon 0.
            if(weapons.Length == 1)
            {
                selectedWeapon = 0;
                string weapon = weapons[0];
                unlockableTitles[0].text = LocalizationManager.GetTranslation(weapon);
                unlockableDescriptions[0].text = LocalizationManager.GetTranslation(weapon + "Description");
                // The icon path is built from the name, so a weapon named Sword loads
                // Boss/Player/Weapons/Sword_lv1_icon from Resources.
                unlockableImages[0].sprite = Resources.Load<Sprite>("Boss/Player/Weapons/" + weapon + "_lv1_icon");

                unlockableSelectButtons[0].SetActive(false);
                unlockableSelectButtons[1].SetActive(false);

                unlockablePanels[0].localPosition = new Vector3(0, 28.5f, 0);
                unlockablePanels[1].gameObject.SetActive(false);

                selectUnlockablePopup.SetActive(true);
                StartCoroutine(SendUnlock());
            }
            else
            {
                // Fills one slot per name and leaves the select buttons as they are, so the player
                // picks through SelectUnlockable.
                for (int i = 0; i < weapons.Length; i++)
                {
                    string weapon = weapons[i];
                    unlockableTitles[i].text = LocalizationManager.GetTranslation(weapon);
                    unlockableDescriptions[i].text = LocalizationManager.GetTranslation(weapon + "Description");
                    unlockableImages[i].sprite = Resources.Load<Sprite>("Boss/Player/Weapons/" + weapon + "_lv1_icon");
                }
                selectUnlockablePopup.SetActive(true);
            }
        }

        public void SelectUnlockable(int num)
        {
            selectedWeapon = num;
            // The other slot is always the opposite one: choosing 1 fades slot 0, and choosing 0
            // fades slot 1.
            int otherWeapon = (num == 0) ? 1 : 0;
            Color transparent = new Color(1, 1, 1, 0);
            float time = 0.25f;
            // The select buttons are hidden before the sequence starts. The chosen panel moves to
            // x 0 over 0.5 s while the other slot's border, texts and images fade to alpha 0 in
            // 0.25 s. The confirm buttons appear only when the whole sequence completes.
            Sequence seq = DOTween.Sequence();
            unlockableSelectButtons[0].SetActive(false);
            unlockableSelectButtons[1].SetActive(false);
            seq
                .Append(unlockablePanels[selectedWeapon].DOLocalMoveX(0, time * 2))
                .Join(unlockableTitleBorders[otherWeapon].DOColor(transparent, time))
                .Join(unlockableTitles[otherWeapon].DOColor(transparent, time))
                .Join(unlockableDescriptions[otherWeapon].DOColor(transparent, time))
                .Join(unlockableImagePlaceholders[otherWeapon].DOColor(transparent, time))
                .Join(unlockableImages[otherWeapon].DOColor(transparent, time))
                .OnComplete(() => {
                    confirmButtons.SetActive(true);
                });
        }

        public void Confirm()
        {
            // The confirm buttons are hidden before the request starts, so the same choice can't
            // be sent twice.
            confirmButtons.SetActive(false);
            StartCoroutine(SendUnlock());
        }

        /// <summary>
        /// Posts the world and the chosen weapon name while the sub loading indicator is on. On
        /// success it hides the chosen description, spins the panel, and shows confetti. After 2 s
        /// it shows the closing message and button.
        /// </summary>
        private IEnumerator SendUnlock()
        {
            MonsterSceneLoader.Instance.LoadingSub(true);
            WWWManager manager = WWWManager.Instance;
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("world", worldToUnlock);
            data.Add("weapon", weapons[selectedWeapon]); 
            yield return manager.SendData(data, "worlds/unlock_world");
            if (manager.Cancelled())
            {
                MonsterSceneLoader.Instance.Replace(Scene.UserSelect);
                yield break;
            }

            MonsterSceneLoader.Instance.LoadingSub(false);
            unlockableDescriptions[selectedWeapon].gameObject.SetActive(false);

            AudioManager.Instance.PlaySE(Const.AudioName.SE_UNLOCK_WEAPON);
            // SetRelative with FastBeyond360 turns the panel a full 720 degrees, two turns, from
            // its current rotation over 1 s.
            Tweener anim = unlockablePanels[selectedWeapon].DOLocalRotate(new Vector3(0, 720, 0), 1.0f, RotateMode.FastBeyond360).SetRelative(true);
            yield return anim.WaitForCompletion();

            confetti.SetActive(true);
            yield return new WaitForSeconds(2.0f);
            // The WEAPON placeholder in the translated template is replaced with the translated
            // weapon name.
            finishTutorialText.text = LocalizationManager.GetTranslation("finishWeaponSelection").Replace("WEAPON", LocalizationManager.GetTranslation(weapons[selectedWeapon]));
            finishUnlockableTutorial.SetActive(true);
            finishUnlockableButton.SetActive(true);
        }

        public void OnFinishUnlock()
        {
            finishUnlockableTutorial.SetActive(false);
            finishUnlockableButton.SetActive(false);
            selectUnlockablePopup.SetActive(false);
            darkBackground.SetActive(false);
            // Starts the monster display only after every overlay element from the unlock flow is
            // closed; both flags are passed as true.
            StartCoroutine(mapView.ShowMonsters(true, true));
        }

        /// <summary>
        /// Reverses SelectUnlockable at twice the speed. Slot 0 returns to x -327.5 and slot 1 to x
        /// 327.5 in 0.25 s, while the other slot fades back to white in 0.125 s. The select buttons
        /// come back when the sequence completes.
        /// </summary>
        public void Cancel()
        {
            confirmButtons.SetActive(false);
            Color opaque = Color.white;
            float time = 0.125f;
            int otherWeapon = (selectedWeapon == 0) ? 1 : 0;
            Sequence seq = DOTween.Sequence();
            seq
                .Append(unlockablePanels[selectedWeapon].DOLocalMoveX((selectedWeapon == 0) ? -327.5f : 327.5f, time * 2))
                .Join(unlockableTitleBorders[otherWeapon].DOColor(opaque, time))
                .Join(unlockableTitles[otherWeapon].DOColor(opaque, time))
                .Join(unlockableDescriptions[otherWeapon].DOColor(opaque, time))
                .Join(unlockableImagePlaceholders[otherWeapon].DOColor(opaque, time))
                .Join(unlockableImages[otherWeapon].DOColor(opaque, time))
                .OnComplete(() => {
                    unlockableSelectButtons[0].SetActive(true);
                    unlockableSelectButtons[1].SetActive(true);
                });
        }

        public IEnumerator ShowStrongTutorial()
        {
            
            darkBackground.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            // The parent is saved before the move so OnStrongTutorial can put the mark back.
            oldParent = strongMonsterMark.parent;
            strongMonsterMark.SetParent(darkBackground.transform);
            strongMonsterTutorial1.SetActive(true);
            yield return new WaitForSeconds(0.25f);
            strongMonsterButton.SetActive(true);
        }

        public void OnStrongTutorial()
        {
            // The button is hidden first in both branches, so each page handles a single tap.
            strongMonsterButton.SetActive(false);
            // The first tap swaps to page two and shows the button again. The next tap restores
            // the mark's parent and closes the overlay.
            if(strongTutorialNum == 0)
            {
                strongTutorialNum = 1;
                strongMonsterTutorial1.SetActive(false);
                strongMonsterTutorial2.SetActive(true);
                strongMonsterButton.SetActive(true);
            }
            else
            {
                strongMonsterMark.SetParent(oldParent);
                strongMonsterTutorial2.SetActive(false);
                darkBackground.SetActive(false);
                // Posts an empty request to worlds/seen_strong_tutorial. The coroutine is started
                // but not awaited, and no cancellation check is made.
                StartCoroutine(WWWManager.Instance.SendData(new Dictionary<string, string>(), "worlds/seen_strong_tutorial"));
            }
        }
    }
}

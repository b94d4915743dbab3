/*
 * Drives the character customisation screen. It holds an index into each fixed code table (skin,
 * eyes, clothes colour, hat, hat colour) and steps or randomises those indices with wrap-around.
 * After each change it pushes the matching codes to the UserOutfit preview and refreshes the
 * panel's sample images. SetCostume has to run before Start for the first preview to show a given
 * costume. While enabled, the screen takes over the Android back action and remembers the previous
 * one so OnClose can restore it. OnPlayerFinished hands the chosen codes to OnPlayerComplete
 * subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Monster.Utils;
using Random = UnityEngine.Random;

namespace Monster.UserSettings
{
    public class PlayerCreator : MonoBehaviour
    {
        [SerializeField]
        private GameObject mainSelect;
        [SerializeField]
        private GameObject skinSelect;
        [SerializeField]
        private GameObject eyesSelect;
        [SerializeField]
        private GameObject headSelect;
        [SerializeField]
        private GameObject clothesSelect;

        [SerializeField]
        private Image skinImage;
        [SerializeField]
        private Image eyesImage;
        [SerializeField]
        private Image eyesHeadImage;
        [SerializeField]
        private Image hatColorImage;
        [SerializeField]
        private Image hatTypeImage;
        [SerializeField]
        private Image clothesImage;

        [SerializeField]
        private UserOutfit userOutfit;
        /// <summary>
        /// Indexed by both colorNum and hatColorNum, so it needs an entry for each of the 12 colour
        /// codes.
        /// </summary>
        [SerializeField]
        private Sprite[] colorWheels;

        [SerializeField]
        private GameObject createButton;

        // Data
        private int skinNum, eyeNum, colorNum, hatNum, hatColorNum;
        /// <summary>
        /// Shared by all four sub-panels: true while one of them is shown in place of mainSelect.
        /// </summary>
        private bool open;
        /// <summary>
        /// The back action that was set before this screen was enabled; OnClose puts it back.
        /// </summary>
        private Action lastAction;

        /// <summary>
        /// Codes are appended to sprite paths and passed to UserOutfit. Their order sets what
        /// stepping left or right shows next.
        /// </summary>
        private readonly string[] skins = { "01", "02", "03", "04", "05", "06" };
        private readonly string[] eyes = { "01", "02", "03", "04", "05", "06", "07" };
        private readonly string[] colors = { "01", "02", "03", "04", "05", "06", "07", "08", "09", "10", "11", "12" };
        private readonly string[] hats = { "01", "02", "03", "04", "05", "06", "07", "08" };

        public enum Customs
        {
            skin,
            eyes,
            head,
            clothes
        }

        public event OnPlayerComplete OnPlayerComplete;
        public event OnPlayerExit OnPlayerExit;

        /// <summary>
        /// Takes 1-based codes, so "03" becomes index 2. Convert.ToInt16 throws on text that is not
        /// a number.
        /// </summary>
        public void SetCostume(string skinNum, string eyeNum, string colorNum, string hatNum, string hatColorNum)
        {
            this.skinNum = Convert.ToInt16(skinNum) - 1;
            this.eyeNum = Convert.ToInt16(eyeNum) - 1;
            this.colorNum = Convert.ToInt16(colorNum) - 1;
            this.hatNum = Convert.ToInt16(hatNum) - 1;
            this.hatColorNum = Convert.ToInt16(hatColorNum) - 1;
        }

        private void OnEnable()
        {
            createButton.SetActive(true);
            lastAction = AndroidEscape.Instance.GetAction();
            AndroidEscape.Instance.SetAction(OnClose);
        }

        // Use this for initialization
        private void Start()
        {
            // Uses the indices as set by SetCostume, or 0 for each one when it was not called.
            userOutfit.SetNormal(skins[skinNum], colors[colorNum], colors[hatColorNum], hats[hatNum], eyes[eyeNum]);

            SetSkinImage();
            SetEyeImage();
            SetClothesImage();
            SetHatImage();

            StartCoroutine(userOutfit.NormalAnimate());
        }

        public void OnCustomiseButton(int custom)
        {
            // The same button opens and then closes its panel. While a panel is open, the back key
            // repeats this call to close it, and the back action then reverts to OnClose.
            open = !open;
            switch (custom)
            {
                case 0:
                    skinSelect.SetActive(open);
                    break;
                case 1:
                    eyesSelect.SetActive(open);
                    break;
                case 2:
                    headSelect.SetActive(open);
                    break;
                case 3:
                    clothesSelect.SetActive(open);
                    break;
            }

            if (open)
            {
                AndroidEscape.Instance.SetAction(() => OnCustomiseButton(custom));
            }
            else
            {
                AndroidEscape.Instance.SetAction(OnClose);
            }

            mainSelect.SetActive(!open);
        }

        public void Randomise()
        {
            // Random.Range with int bounds excludes the upper bound, so each index stays within
            // its table.
            skinNum = Random.Range(0, skins.Length);
            eyeNum = Random.Range(0, eyes.Length);
            colorNum = Random.Range(0, colors.Length);
            hatNum = Random.Range(0, hats.Length);
            hatColorNum = Random.Range(0, colors.Length);

            userOutfit.SetSkin(skins[skinNum]);
            userOutfit.SetEyes(eyes[eyeNum]);
            userOutfit.SetClothes(colors[colorNum]);
            userOutfit.SetHat(colors[hatColorNum], hats[hatNum]);

            SetSkinImage();
            SetEyeImage();
            SetClothesImage();
            SetHatImage();
        }

        public void ChangeSkinColor(bool right)
        {
            if (right)
            {
                skinNum++;
            }
            else
            {
                skinNum--;
            }

            // Wraps both ways: from the last skin (index 5), stepping right gives 0, and from 0,
            // stepping left gives 5. The other Change methods follow the same pattern for their
            // own tables.
            if (skinNum >= skins.Length)
            {
                skinNum = 0;
            }
            else if (skinNum < 0)
            {
                skinNum = skins.Length - 1;
            }

            userOutfit.SetSkin(skins[skinNum]);
            SetSkinImage();
        }

        public void ChangeEyes(bool right)
        {
            if (right)
            {
                eyeNum++;
            }
            else
            {
                eyeNum--;
            }

            if (eyeNum >= eyes.Length)
            {
                eyeNum = 0;
            }
            else if (eyeNum < 0)
            {
                eyeNum = eyes.Length - 1;
            }

            userOutfit.SetEyes(eyes[eyeNum]);
            SetEyeImage();
        }

        public void ChangeColor(bool right)
        {
            if (right)
            {
                colorNum++;
            }
            else
            {
                colorNum--;
            }

            if (colorNum >= colors.Length)
            {
                colorNum = 0;
            }
            else if (colorNum < 0)
            {
                colorNum = colors.Length - 1;
            }

            userOutfit.SetClothes(colors[colorNum]);
            SetClothesImage();
        }

        public void ChangeHat(bool right)
        {
            if (right)
            {
                hatNum++;
            }
            else
            {
                hatNum--;
            }

            if (hatNum >= hats.Length)
            {
                hatNum = 0;
            }
            else if (hatNum < 0)
            {
                hatNum = hats.Length - 1;
            }

            // The hat sprite depends on both hat type and hat colour, so ChangeHat and
            // ChangeHatColor each send both.
            userOutfit.SetHat(colors[hatColorNum], hats[hatNum]);
            SetHatImage();
        }

        public void ChangeHatColor(bool right)
        {
            if (right)
            {
                hatColorNum++;
            }
            else
            {
                hatColorNum--;
            }

            if (hatColorNum >= colors.Length)
            {
                hatColorNum = 0;
            }
            else if (hatColorNum < 0)
            {
                hatColorNum = colors.Length - 1;
            }

            userOutfit.SetHat(colors[hatColorNum], hats[hatNum]);
            SetHatImage();
        }

        public void OnPlayerFinished()
        {
            createButton.SetActive(false);
            // Arguments are codes, not indices, in the order skin, eyes, clothes colour, hat type,
            // hat colour. The event needs at least one subscriber.
            OnPlayerComplete(skins[skinNum], eyes[eyeNum], colors[colorNum], hats[hatNum], colors[hatColorNum]);
        }

        public void OnClose()
        {
            // Restores the back action saved in OnEnable after notifying subscribers.
            OnPlayerExit();
            AndroidEscape.Instance.SetAction(lastAction);
        }

        private void SetSkinImage()
        {
            skinImage.sprite = Resources.Load<Sprite>("Boss/Player/Faces/player_facecolor" + skins[skinNum]);
            // The eyes panel's head image also shows the current face colour.
            eyesHeadImage.sprite = Resources.Load<Sprite>("Boss/Player/Faces/player_facecolor" + skins[skinNum]);
        }

        private void SetEyeImage()
        {
            eyesImage.sprite = Resources.Load<Sprite>("Boss/Player/Eyes/player_eye" + eyes[eyeNum]);
        }

        private void SetHatImage()
        {
            hatColorImage.sprite = colorWheels[hatColorNum];
            // For example, hat colour index 2 and hat index 4 load
            // "Boss/Player/Hats/player_hat03_05".
            hatTypeImage.sprite = Resources.Load<Sprite>("Boss/Player/Hats/player_hat" + colors[hatColorNum] + "_" + hats[hatNum]);
        }

        private void SetClothesImage()
        {
            // Clothes are shown only as a colour wheel swatch, not a loaded sprite.
            clothesImage.sprite = colorWheels[colorNum];
        }
    }
}

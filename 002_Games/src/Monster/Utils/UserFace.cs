/*
 * Shows a player's face, eyes and hat on three UI images by loading sprites whose paths end in
 * costume codes. The codes are either passed in or read from PlayerPrefs. Static helpers write the
 * name and costume codes to PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Monster.Utils
{
    public class UserFace : MonoBehaviour
    {
        [SerializeField]
        private Image face;

        [SerializeField]
        private Image eyes;

        [SerializeField]
        private Image costume;

        private readonly string directory = "Boss/Player/";

        public void SetFromSaved()
        {
            SetFace(PlayerPrefs.GetString(Constants.USER_FACE));
            SetEyes(PlayerPrefs.GetString(Constants.USER_EYES));
            // The code saved under USER_COLOR is used as the hat colour.
            SetHat(PlayerPrefs.GetString(Constants.USER_COLOR), PlayerPrefs.GetString(Constants.USER_HAT));
        }

        public void SetCustom(string faceColor, string eyeColor, string hatColor, string hatNumber)
        {
            SetFace(faceColor);
            SetEyes(eyeColor);
            SetHat(hatColor, hatNumber);
        }

        public void SetFace(string faceColor)
        {
            face.sprite = Resources.Load<Sprite>(directory + "Faces/player_facecolor" + faceColor);
        }

        public void SetHat(string color, string hat)
        {
            // Hat sprites are named by colour, then type; colour "03" and hat "05" load
            // "Boss/Player/Hats/player_hat03_05".
            costume.sprite = Resources.Load<Sprite>(directory + "Hats/player_hat" + color + "_" + hat);
        }

        public void SetEyes(string eyeColor)
        {
            eyes.sprite = Resources.Load<Sprite>(directory + "Eyes/player_eye" + eyeColor);
        }

        public static void SaveName(string name)
        {
            PlayerPrefs.SetString(Constants.USER_NAME, name);
        }

        public static void SaveCostume(string faceName, string eyeName, string color, string hat, string clothes)
        {
            PlayerPrefs.SetString(Constants.USER_FACE, faceName);
            PlayerPrefs.SetString(Constants.USER_EYES, eyeName);
            PlayerPrefs.SetString(Constants.USER_COLOR, color);
            PlayerPrefs.SetString(Constants.USER_HAT, hat);
            PlayerPrefs.SetString(Constants.USER_CLOTHES, clothes);
        }
    }
}

/*
 * Shows the player's avatar in two alternating poses and dresses it either from given values or
 * from saved preferences. Each setter loops over normalTypes and, at each index, applies the same
 * setting to the body image, clothes image and UserFace at that index, so the serialized arrays
 * need at least two entries in matching order. Face, hat and eye drawing is handed to UserFace.
 * NormalAnimate is a coroutine that the caller has to start, and it swaps the two pose objects
 * every half second.
 */
using System.Collections;
using Monster.HTTP;
using UnityEngine;
using UnityEngine.UI;

namespace Monster.Utils
{
    public class UserOutfit : MonoBehaviour
    {
        [SerializeField] private GameObject normalPose1;
        [SerializeField] private GameObject normalPose2;
        [SerializeField] private Image[] normalBodies;
        [SerializeField] private Image[] normalClothes;
        [SerializeField] private UserFace[] normalUserFaces;
        [SerializeField] private GameObject userIcon;
        [SerializeField] private Text playerName;

        /// <summary>
        /// Cleared at the start of NormalAnimate and set again after its 0.6-second delay; an
        /// earlier loop that checks the flag during that gap ends.
        /// </summary>
        private bool canAnimate;
        /// <summary>
        /// Index a picks both the sprite name suffix here and the a-th entry of each image and face
        /// array.
        /// </summary>
        private readonly string[] normalTypes = {"normal01", "normal02"};

        public void SetName(string name)
        {
            playerName.text = name;
            playerName.gameObject.SetActive(true);
        }

        public void SetIcon(bool on = true)
        {
            userIcon.SetActive(on);
        }

        public void SetNormal(string skincolor, string clothescolor, string hatcolor, string hatNum, string eyeType)
        {
            SetSkin(skincolor);
            SetClothes(clothescolor);
            SetHat(hatcolor, hatNum);
            SetEyes(eyeType);
        }

        /// <summary>
        /// Reads the saved eye, skin, clothes, hat color and hat number from PlayerPrefs and
        /// applies them through the same setters SetNormal uses.
        /// </summary>
        public void SetFromSaved()
        {
            SetEyes(PlayerPrefs.GetString(Constants.USER_EYES));
            SetSkin(PlayerPrefs.GetString(Constants.USER_FACE));
            SetClothes(PlayerPrefs.GetString(Constants.USER_CLOTHES));
            SetHat(PlayerPrefs.GetString(Constants.USER_COLOR), PlayerPrefs.GetString(Constants.USER_HAT));
        }

        /// <summary>
        /// Each cycle shows pose 1 for 0.5 s and then pose 2 for 0.5 s, so a full cycle takes one
        /// second, and the loop repeats until canAnimate is false when it is checked.
        /// </summary>
        public IEnumerator NormalAnimate()
        {
            canAnimate = false;
            yield return new WaitForSeconds(0.6f);

            canAnimate = true;
            while (canAnimate)
            {
                normalPose2.SetActive(false);
                normalPose1.SetActive(true);
                yield return new WaitForSeconds(0.5f);

                normalPose2.SetActive(true);
                normalPose1.SetActive(false);
                yield return new WaitForSeconds(0.5f);
            }
        }

        public void SetSkin(string skinColor)
        {
            for (var a = 0; a < normalTypes.Length; a++)
            {
                // The path is built from its parts, for example skinColor "2" at index 0 gives
                // "Boss/Player/Bodies/skincolor2_normal01"; Resources.Load returns null when no
                // sprite exists at that path.
                normalBodies[a].sprite = Resources.Load<Sprite>("Boss/Player/Bodies/skincolor" + skinColor + "_" + normalTypes[a]);
                normalUserFaces[a].SetFace(skinColor);
            }
        }

        public void SetClothes(string color)
        {
            for (var a = 0; a < normalTypes.Length; a++)
            {
                normalClothes[a].sprite = Resources.Load<Sprite>("Boss/Player/Clothes/wear" + color + "_" + normalTypes[a]);
            }
        }

        public void SetHat(string color, string hatNum)
        {
            for (var a = 0; a < normalTypes.Length; a++)
            {
                normalUserFaces[a].SetHat(color, hatNum);
            }
        }

        public void SetEyes(string eyeType)
        {
            for (var a = 0; a < normalTypes.Length; a++)
            {
                normalUserFaces[a].SetEyes(eyeType);
            }
        }
    }
}

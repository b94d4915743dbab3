/*
 * Shows one user on a slot button: name, level text, and an outfit that can be animated or marked
 * as the selected user.
 */
using Monster.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Monster.UserSelect
{
    public class UserSelectButton : MonoBehaviour
    {
        [SerializeField]
        private Text userName;
        [SerializeField]
        private Text userLevel;
        [SerializeField]
        private UserOutfit userOutfit;

        public void SetUser(string name, string level, string faceName, string eyeName, string clothes, string hat, string hatColor)
        {
            userName.text = name;
            userLevel.text = level;
            // UserOutfit.SetNormal takes its arguments in a different order (face, clothes, hat
            // color, hat, eye) from SetUser.
            userOutfit.SetNormal(faceName, clothes, hatColor, hat, eyeName);
            userOutfit.gameObject.SetActive(true);
        }

        public void Animate()
        {
            StartCoroutine(userOutfit.NormalAnimate());
        }

        public void SetUserActive()
        {
            userOutfit.SetIcon(true);
        }
    }
}

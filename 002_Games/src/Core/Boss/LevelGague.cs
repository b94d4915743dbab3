/*
 * Animates an experience bar across level-ups. SetLevels must run first: it reads the bar width,
 * stores the old and new levels and experience percentages, and draws the starting fill. Fill then
 * steps through each level: every intermediate level fills to 100% with a level-up sound, text and
 * flash, and the final level fills only to newExp.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Boss
{
    public class LevelGague : MonoBehaviour
    {
        [SerializeField]
        private RectTransform bar;

        [SerializeField]
        private LayoutElement expElement;

        [SerializeField]
        private GameObject whiteBar;

        [SerializeField]
        private Text levelUpText;

        [SerializeField]
        private GameObject levelUpStars;

        private int oldLevel;
        private int newLevel;
        private float oldExp;
        private float newExp;
        private float width;

        public void SetLevels(int oldLevel, int newLevel, float oldExp, float newExp)
        {
            width = bar.rect.width;

            this.oldLevel = oldLevel;
            this.newLevel = newLevel;
            this.oldExp = oldExp;
            this.newExp = newExp;

            // Experience values are percentages of the bar width; e.g. width 300 and oldExp 40
            // give 120px.
            expElement.preferredWidth = width / 100 * oldExp;
        }

        public IEnumerator Fill()
        {
            yield return new WaitForSeconds(0.5f);

            var fillAmount = width / 100 * oldExp;

            // E.g. levels 3 to 5 with oldExp 40 and newExp 20: fills 40→100 and shows "3 → 4",
            // fills 0→100 and shows "4 → 5", then fills 0→20. When both levels are equal there is
            // one pass; if oldExp is already at or past newExp, nothing animates.
            for (var i = oldLevel; i <= newLevel; i++)
            {
                var expAmount = width / 100 * (i == newLevel ? newExp : 100);

                while (fillAmount < expAmount)
                {
                    // The step scales with the target, so each segment takes about one second when
                    // filled from zero, whatever its length.
                    fillAmount += expAmount * Time.deltaTime;
                    expElement.preferredWidth = fillAmount;

                    yield return new WaitForEndOfFrame();
                }

                expElement.preferredWidth = expAmount;
                fillAmount = 0;

                if (i != newLevel)
                {
                    // The stars are hidden for a frame before being shown again, so each level-up
                    // re-enables them instead of leaving them active.
                    levelUpStars.SetActive(false);

                    yield return new WaitForEndOfFrame();

                    AudioManager.Instance.PlaySE(Const.AudioName.SE_MONSTER_LEVELUP);

                    levelUpText.text = i + " → " + (i + 1);

                    whiteBar.SetActive(true);
                    levelUpStars.SetActive(true);

                    yield return new WaitForSeconds(0.5f);

                    whiteBar.SetActive(false);
                }
            }
        }
    }
}

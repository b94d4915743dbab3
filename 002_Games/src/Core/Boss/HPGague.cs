/*
 * Draws a health bar as layout elements whose preferredWidth is measured in pixels of the bar
 * width read in Start; callers pass percentages from 0 to 100. Fill grows the bar to full width in
 * about one second. Damage shrinks the remaining part, shows a damage segment for 0.5s, and starts
 * a looping low-health blink once the remaining part falls below 16% of the width.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Boss
{
    public class HPGague : MonoBehaviour
    {
        [SerializeField]
        private RectTransform bar;

        [SerializeField]
        private LayoutElement remainingHealth;

        [SerializeField]
        private LayoutElement damage;

        [SerializeField]
        private Image lowHpWarning;

        /// <summary>
        /// Stays 0 until Start runs, so any calls made earlier map every percentage to 0 pixels.
        /// </summary>
        private float width;
        private float percentRemaining = 100;
        /// <summary>
        /// Handle of the blink loop, null until it first starts. It is stopped when health reaches
        /// zero but never cleared, so the blink cannot start again afterwards.
        /// </summary>
        private Coroutine lowHPAnimation;

        private void Start()
        {
            width = bar.rect.width;
        }

        public IEnumerator Fill()
        {
            var fillAmount = 0f;

            while (fillAmount < width)
            {
                // Grows by the full width per second; the assignment after the loop snaps away the
                // overshoot of the last frame.
                fillAmount += width * Time.deltaTime;
                remainingHealth.preferredWidth = fillAmount;

                yield return new WaitForEndOfFrame();
            }

            remainingHealth.preferredWidth = width;
        }

        public IEnumerator Damage(float percent)
        {
            print("DAMAGE: W: " + width + ", P: " + percent);
            
            // E.g. width 400 and percent 25 give 100px. The damage segment is the smaller of that
            // and the remaining width, plus 20px. With 60px remaining, the segment is 80px and the
            // remaining width becomes 0.
            var pixelDamage = width / 100 * percent;
            var damageBar = pixelDamage > remainingHealth.preferredWidth ? remainingHealth.preferredWidth : pixelDamage;

            damageBar += 20;

            if(remainingHealth.preferredWidth - pixelDamage <= 0)
            {
                remainingHealth.preferredWidth = 0;

                if(lowHPAnimation != null)
                {
                    StopCoroutine(lowHPAnimation);
                }
            }
            else
            {
                remainingHealth.preferredWidth = remainingHealth.preferredWidth - pixelDamage;
            }

            if(lowHpWarning != null)
            {
                // E.g. with width 400, the blink starts once the remaining part is below 64px.
                // Inside the if, skipped when no warning image is assigned.
                if(lowHPAnimation == null && remainingHealth.preferredWidth / width < 0.16f)
                {
                    lowHPAnimation = StartCoroutine(LowHpAnimation());
                }
            }

            damage.preferredWidth = damageBar;

            yield return new WaitForSeconds(0.5f);

            damage.preferredWidth = 0;
        }

        public void SetRemianing(float remaining)
        {
            // Sets the width directly with no animation; e.g. 50 gives half the width.
            remainingHealth.preferredWidth = width / 100 * remaining;
        }

        /// <summary>
        /// Each cycle fades in over 0.33s and holds until 0.66s, then fades out over 0.2s and waits
        /// 0.34s, about one second per cycle.
        /// </summary>
        private IEnumerator LowHpAnimation()
        {
            while(true)
            {
                iTween.ValueTo(this.gameObject, iTween.Hash("from", new Color(1, 1, 1, 0), "to", Color.white, "time", 0.33f, "onupdate", "UpdateColor", "onupdatetarget", this.gameObject));

                yield return new WaitForSeconds(0.33f * 2);

                iTween.ValueTo(this.gameObject, iTween.Hash("from", Color.white, "to", new Color(1, 1, 1, 0), "time", 0.2f, "onupdate", "UpdateColor", "onupdatetarget", this.gameObject));

                yield return new WaitForSeconds(0.2f * 1.7f);
            }
        }

        private void UpdateColor(Color color)
        {
            lowHpWarning.color = color;
        }
    }
}

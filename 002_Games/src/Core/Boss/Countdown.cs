/*
 * Shows a three-step countdown: each number image fills in over about 0.5s, holds for 0.5s and
 * hides. The start image then slides to (0,0) over 0.75s and drains away in about a third of a
 * second. Callers yield on StartCountdown to wait for the whole run, which takes about 3.6s.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Boss
{
    public class Countdown : MonoBehaviour
    {
        [SerializeField]
        private Image[] numbers;

        [SerializeField]
        private Image start;

        /// <summary>
        /// Only the first three number images are used, so the array needs at least three.
        /// </summary>
        public IEnumerator StartCountdown()
        {
            yield return AnimateNum(numbers[0]);
            yield return AnimateNum(numbers[1]);
            yield return AnimateNum(numbers[2]);

            iTween.MoveTo(start.gameObject, Vector2.zero, 0.75f);

            yield return new WaitForSeconds(0.75f);

            var fillAmount = 1f;

            while (fillAmount > 0f)
            {
                // Drains at 3 per second, from 1 to 0 in about 0.33s. The last step can go below
                // zero, but Image clamps fillAmount to 0–1.
                fillAmount -= Time.deltaTime * 3f;
                start.fillAmount = fillAmount;

                yield return new WaitForEndOfFrame();
            }
        }

        private IEnumerator AnimateNum(Image image)
        {
            var fillAmount = 0f;

            while (fillAmount < 1f)
            {
                // Rises at 2 per second, so each number takes about 0.5s to fill.
                fillAmount += Time.deltaTime * 2f;
                image.fillAmount = fillAmount;

                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds(0.5f);

            image.gameObject.SetActive(false);
        }
    }
}

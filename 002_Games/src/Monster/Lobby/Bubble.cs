/*
 * Shows a waiting animation in a speech bubble. After a half-second delay it hides the text and
 * reveals one dot every half second, clearing them all once every dot is shown. This repeats until
 * Toggle(false) bumps a counter; the dots are then hidden and the text returns.
 */
using UnityEngine;

namespace Monster.Lobby
{
    public class Bubble : MonoBehaviour
    {
        [SerializeField] private GameObject[] dots;
        [SerializeField] private GameObject text;
        private int dotNum = -1;
        private int animateId;
        private System.Collections.IEnumerator Start()
        {
            // Each run keeps the counter value it started with, so after Toggle(false) increments
            // animateId the run stops at its next check, including during the first delay.
            var id = animateId;
            yield return new WaitForSeconds(0.5f);
            if (id != this.animateId)
            {
                yield break;
            }
            this.text.SetActive(false);
            this.dotNum = -1;
            while (id == this.animateId)
            {
                if (++this.dotNum == this.dots.Length)
                {
                    for (int i = 0; i < this.dots.Length; ++i)
                    {
                        this.dots[i].SetActive(false);
                    }
                    this.dotNum = -1;
                }
                else
                {
                    this.dots[this.dotNum].SetActive(true);
                }
                yield return new WaitForSeconds(0.5f);
            }

            for (int i = 0; i < this.dots.Length; ++i)
            {
                this.dots[i].SetActive(false);
            }
            this.text.SetActive(true);
        }

        public void Toggle(bool animationOn)
        {
            if (animationOn)
            {
                StartCoroutine(Start());
            }
            else
            {
                animateId++;
            }
        }
    }
}

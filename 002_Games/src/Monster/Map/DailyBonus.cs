/*
 * Plays the daily login bonus sequence. The overlay fades in, the popup slides up with a small
 * bounce, and the stamps show days done, today's stamp and the player's avatar on today's slot.
 * After OK is pressed, the coin total counts up one coin at a time, then the popup slides away and
 * MapView is told the bonus is finished. StartAnimation has to complete before OnOk does anything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Monster.Utils;
using UnityEngine.UI;

namespace Monster.Map
{
    public class DailyBonus : MonoBehaviour
    {
        [SerializeField]
        private MapView mapView = null;
        [SerializeField]
        private Image background = null;
        [SerializeField]
        private GameObject popup = null;
        [SerializeField]
        private GameObject button = null;
        [SerializeField]
        private GameObject coinBox = null;
        [SerializeField]
        private GameObject thanks = null;
        [SerializeField]
        private GameObject confetti = null;
        [SerializeField]
        private UserOutfit userOutfit = null;
        [SerializeField]
        private GameObject[] doneStamps = null;
        [SerializeField]
        private GameObject[] todayStamps = null;
        [SerializeField]
        private Transform[] placeholders = null;
        [SerializeField]
        private Text getCoinText = null;
        [SerializeField]
        private GameObject plusCoinText = null;
        [SerializeField]
        private Text totalCoinText = null;

        private bool canPress = false;
        private int coins = 0;
        private int totalCoins = 0;

        /// <summary>
        /// day is 1-based; stamps 0..day-1 are marked done, and today's stamp and the avatar use
        /// index day-1. totalCoins already includes today's coins, so the display starts from the
        /// earlier total. For example, 150 total with 10 coins shows 140 and counts up to 150.
        /// </summary>
        public IEnumerator StartAnimation(int day, int coins, int totalCoins)
        {
            this.coins = coins;
            this.totalCoins = totalCoins - coins;
            for (int i = 0; i < day; i++)
            {
                doneStamps[i].SetActive(true);
            }
            todayStamps[day - 1].SetActive(true);

            userOutfit.SetFromSaved();
            userOutfit.transform.parent = placeholders[day - 1];
            userOutfit.transform.localPosition = Vector3.zero;

            getCoinText.text = coins.ToString();
            totalCoinText.text = this.totalCoins.ToString();

            // On day 7 the thanks message is shown, the button is moved lower and confetti plays.
            if (day == 7)
            {
                thanks.SetActive(true);
                button.transform.localPosition = new Vector3(0, -470f, 0);
            }

            // Fades the black overlay from 0 to 0.8 alpha over 2 s through UpdateFade.
            iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 0.8f, "time", 2, "onupdate", "UpdateFade", "onupdatetarget", gameObject));
            yield return new WaitForSeconds(1f);

            // The popup rises to y 50, overshoots to 110, then settles at 83.
            iTween.MoveTo(popup, iTween.Hash("y", 50, "time", 1f, "easetype", iTween.EaseType.linear, "islocal", true));
            yield return new WaitForSeconds(1f);

            iTween.MoveTo(popup, iTween.Hash("y", 110, "time", 0.15, "easetype", iTween.EaseType.linear, "islocal", true));
            if (day == 7)
            {
                confetti.SetActive(true);
            }
            yield return new WaitForSeconds(0.15f);

            iTween.MoveTo(popup, iTween.Hash("y", 83, "time", 0.15f, "easetype", iTween.EaseType.linear, "islocal", true));
            yield return new WaitForSeconds(0.5f);

            button.SetActive(true);
            coinBox.SetActive(true);
            // OK presses are ignored until this point.
            canPress = true;
        }

        public void OnOk()
        {
            if (!canPress)
            {
                return;
            }

            // Clearing canPress blocks a second press from starting the coin animation again.
            canPress = false;
            button.SetActive(false);
            StartCoroutine(AnimateCoins());
        }

        private IEnumerator AnimateCoins()
        {
            yield return new WaitForSeconds(0.5f);
            iTween.ScaleTo(coinBox, iTween.Hash("scale", new Vector3(1.1f, 1.1f, 1.1f), "time", 0.2, "easetype", iTween.EaseType.linear));
            yield return new WaitForSeconds(0.2f);
            // pos is read once. Later coins restart from y -82 after each reset.
            Vector3 pos = plusCoinText.transform.localPosition;
            // One rising "+" label is shown per coin. It moves up at 200 units per second until y
            // reaches -38, then the total goes up by one and the label snaps back to -82.
            for (int i = 0; i < coins; i++)
            {
                plusCoinText.SetActive(true);
                while (pos.y < -38)
                {
                    pos.y += Time.deltaTime * 200;
                    plusCoinText.transform.localPosition = pos;
                    yield return new WaitForFixedUpdate();
                }
                totalCoinText.text = ++totalCoins + "";
                plusCoinText.SetActive(false);
                pos.y = -82;
                plusCoinText.transform.localPosition = pos;
                yield return new WaitForSeconds(0.1f);
            }
            yield return new WaitForSeconds(0.2f);
            // The overlay fades out and the popup slides off to y 770, then the object is
            // deactivated and MapView is notified.
            iTween.ValueTo(gameObject, iTween.Hash("from", 0.8f, "to", 0f, "time", 0.5, "onupdate", "UpdateFade", "onupdatetarget", gameObject));
            iTween.MoveTo(popup, iTween.Hash("y", 770, "time", 0.5f, "easetype", iTween.EaseType.linear, "islocal", true));
            yield return new WaitForSeconds(0.6f);
            gameObject.SetActive(false);
            mapView.OnDailyBonusFinished();
        }

        /// <summary>
        /// iTween calls this by name through the onupdate hash key. It sets the alpha of the black
        /// overlay.
        /// </summary>
        private void UpdateFade(float alpha)
        {
            background.color = new Color(0, 0, 0, alpha);
        }
    }
}

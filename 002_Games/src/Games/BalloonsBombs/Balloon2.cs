/*
 * A clickable balloon that swaps sprites as it is selected or burst. A click, allowed once and
 * only while Time.timeScale is 1, marks it selected and asks the BalloonsBombs above it to show
 * the answer. A trigger contact or tntBang then bursts it, ending on the injured sprite if it was
 * selected and on the broken sprite if not.
 */
using System.Collections;
using UnityEngine;

namespace Games.BalloonsBombs
{
    public class Balloon2 : MonoBehaviour
    {

        public Sprite balloonSprite;
        public Sprite balloonBangSprite;
        public Sprite balloonBrokenSprite;
        public Sprite balloonInjuredSprite;
        public Sprite balloonSelectedSprite;
        /// <summary>
        /// Cleared on the first trigger contact; while it is true, that contact plays the burst.
        /// </summary>
        public bool ansState = true;
        /// <summary>
        /// Becomes false once the player clicks the balloon, which makes a burst end on the injured
        /// sprite instead of the broken one.
        /// </summary>
        public bool currentAnsState = true;
        public bool isClickable = true;
        public bool isBangable = true;

        public void Init(Sprite balloonSprite, Sprite balloonBangSprite, Sprite balloonBrokenSprite, Sprite balloonInjuredSprite, Sprite balloonSelectedSprite)
        {
            this.balloonSprite = balloonSprite;
            this.balloonBangSprite = balloonBangSprite;
            this.balloonBrokenSprite = balloonBrokenSprite;
            this.balloonInjuredSprite = balloonInjuredSprite;
            this.balloonSelectedSprite = balloonSelectedSprite;
            // GetComponentInChildren also finds a renderer on this object itself.
            this.gameObject.GetComponentInChildren<SpriteRenderer>().sprite = this.balloonSprite;
        }

        void OnTriggerEnter(Collider col)
        {
            // Enter and exit share one guard, so only the first contact of either kind counts; a
            // balloon whose ansState is already false is only disarmed.
            if (isBangable)
            {
                if (ansState)
                {
                    StartCoroutine(bangBalloon());
                }

                ansState = false;
                isBangable = false;
            }
        }

        void OnTriggerExit(Collider col)
        {
            if (isBangable)
            {
                if (ansState)
                {
                    StartCoroutine(bangBalloon());
                }
                ansState = false;
                isBangable = false;
            }
        }

        public IEnumerator tntBang()
        {
            // Same bang-then-final sequence as bangBalloon, but after a 0.01 s delay and with no
            // cleared step between.
            if (!currentAnsState)
            {
                yield return new WaitForSeconds(0.01f);
                this.gameObject.GetComponent<SpriteRenderer>().sprite = balloonBangSprite;
                yield return new WaitForSeconds(0.1f);
                this.gameObject.GetComponent<SpriteRenderer>().sprite = balloonInjuredSprite;
                AudioManager.Instance.PlaySE(Const.AudioName.SE_BALLOON);
            }
            else
            {
                yield return new WaitForSeconds(0.01f);
                this.gameObject.GetComponent<SpriteRenderer>().sprite = balloonBangSprite;
                yield return new WaitForSeconds(0.1f);
                this.gameObject.GetComponent<SpriteRenderer>().sprite = balloonBrokenSprite;
                AudioManager.Instance.PlaySE(Const.AudioName.SE_BALLOON);
            }
        }

        IEnumerator bangBalloon()
        {
            this.gameObject.GetComponent<SpriteRenderer>().sprite = balloonBangSprite;
            yield return new WaitForSeconds(0.1f);
            // The null sprite is replaced in the same frame, so the bang sprite leads straight to
            // the final one.
            this.gameObject.GetComponent<SpriteRenderer>().sprite = null;
            AudioManager.Instance.PlaySE(Const.AudioName.SE_BALLOON);
            if (!currentAnsState)
            {
                this.gameObject.GetComponent<SpriteRenderer>().sprite = balloonInjuredSprite;
            }
            else
            {
                this.gameObject.GetComponent<SpriteRenderer>().sprite = balloonBrokenSprite;
            }
        }

        void OnMouseUpAsButton()
        {
            if (Time.timeScale == 1 && this.isClickable)
            {

                // Flipping both flags turns a second click into a no-op and marks the balloon
                // selected, which shows balloonSelectedSprite.
                this.isClickable = !this.isClickable;
                this.currentAnsState = !this.currentAnsState;
                this.gameObject.GetComponentInChildren<SpriteRenderer>().sprite = (!currentAnsState ? balloonSelectedSprite : balloonSprite);
                // Searches for BalloonsBombs from the parent upward, so the balloon must sit under
                // an object that has it.
                BalloonsBombs balloonsBombs = this.transform.parent.GetComponentInParent<BalloonsBombs>();
                balloonsBombs.StartShowAns();
            }
        }
    }
}

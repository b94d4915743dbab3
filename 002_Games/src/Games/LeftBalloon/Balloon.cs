/*
 * A balloon piece with two flags: ansState stays true until a trigger collider enters or leaves
 * it, and currentAnsState flips with each player click, where false means selected. The first
 * touch while bangable pops it and shows the bang sprite, then after 0.3 s shows an injured sprite
 * if selected or a broken one if not. A click at normal time speed toggles the selection and asks
 * the parent LeftBalloonController to start the answer.
 */
using System.Collections;
using UnityEngine;
using Const;

namespace Games.LeftBalloon {

    public class Balloon : MonoBehaviour {

        public Sprite balloonSprite;
        public Sprite balloonBangSprite;
        public Sprite balloonBrokenSprite;
        public Sprite balloonInjuredSprite;
        public Sprite balloonSelectedSprite;

        private GameObject tutorialObject;

        public bool ansState = true;
        public bool currentAnsState = true;
        private bool isClickable = true;
        private bool isBangable = true;

        public void changeisClickable(bool x) {
            this.isClickable = x;
        }

        public void Init(Sprite balloonSprite, Sprite balloonBangSprite, Sprite balloonBrokenSprite, Sprite balloonInjuredSprite, Sprite balloonSelectedSprite, GameObject tutorialPrefab, bool isTutorial) {
            this.balloonSprite = balloonSprite;
            this.balloonBangSprite = balloonBangSprite;
            this.balloonBrokenSprite = balloonBrokenSprite;
            this.balloonInjuredSprite = balloonInjuredSprite;
            this.balloonSelectedSprite = balloonSelectedSprite;
            this.gameObject.GetComponentInChildren<SpriteRenderer>().sprite = this.balloonSprite;

            // Only balloon_1 gets the tutorial marker, and only when the caller passes true.
            if(isTutorial && this.gameObject.name == "balloon_1") {
                tutorialObject = Instantiate(tutorialPrefab, Vector3.zero, Quaternion.identity);
                tutorialObject.transform.SetParent(this.transform, false);
            }
        }

        void OnTriggerEnter(Collider col) {
            if(isBangable) {
                if(ansState) {
                    StartCoroutine(bangBalloon());
                }
                // Clearing ansState makes later enters and exits skip the pop.
                ansState = false;
            }
        }

        void OnTriggerExit(Collider col) {
            if(isBangable) {
                if(ansState) {
                    StartCoroutine(bangBalloon());
                }
                ansState = false;
            }
        }

        IEnumerator bangBalloon() {
            this.gameObject.GetComponentInChildren<SpriteRenderer>().sprite = this.balloonBangSprite;
            Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_BALLOON, false);
            yield return new WaitForSeconds(0.3f);
            // currentAnsState is read after the delay, so it reflects any selection made in the
            // meantime.
            if(!currentAnsState) {
                this.gameObject.GetComponentInChildren<SpriteRenderer>().sprite = this.balloonInjuredSprite;
            } else {
                this.gameObject.GetComponentInChildren<SpriteRenderer>().sprite = this.balloonBrokenSprite;
            }
        }

        void OnMouseUpAsButton() {
            // A timeScale other than 1 blocks clicks. The controller's own flag lets only the
            // first click start the answer, so one click both selects and submits.
            if(Time.timeScale == 1f && isClickable) {
                currentAnsState = !currentAnsState;
                this.gameObject.GetComponentInChildren<SpriteRenderer>().sprite = currentAnsState ? balloonSprite : balloonSelectedSprite;
                 LeftBalloonController controller = transform.parent.GetComponentInParent<LeftBalloonController>();
                controller.StartShowAns();

                if(tutorialObject != null) {
                    Destroy(tutorialObject);
                    tutorialObject = null;
                }
            }
        }

        /// <summary>
        /// Has the same effect as changeisClickable.
        /// </summary>
        public void SetClickable(bool b) {
            isClickable = b;
        }

        public void SetBangable(bool b) {
            isBangable = b;
        }

    }
}

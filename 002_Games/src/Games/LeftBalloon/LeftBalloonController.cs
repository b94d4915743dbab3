/*
 * Runs a balloon round: it loads a prefab named by the question, attaches Balloon and Arrow
 * components to its numbered children and waits for a click. The first click, forwarded by a
 * Balloon, locks all balloons, fires the arrows one by one, marks selected balloons that survived
 * with the alive sprite and grades the round. The round is correct only when the player selected
 * exactly the balloons that the arrows missed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Const;

namespace Games.LeftBalloon {
    public class LeftBalloonController : IGameController {

        [SerializeField]
        private GameObject tutorialPrefab;
        [SerializeField]
        private Sprite balloonSprite;
        [SerializeField]
        private Sprite balloonBangSprite;
        [SerializeField]
        private Sprite balloonBrokenSprite;
        [SerializeField]
        private Sprite balloonInjuredSprite;
        [SerializeField]
        private Sprite balloonSelectedSprite;
        [SerializeField]
        private Sprite balloonAliveSprite;

        private GameObject[] arrows;
        private GameObject[] balloons;
        private GameObject frame;
        private GameObject prefab;
        private bool clickable;

        public override void LoadQuestion(Dictionary<string, object> question) {
            base.LoadQuestion(question);
            clickable = true;
            if(frame != null) {
                Destroy(frame);
            }

            LoadNextBalloons();
        }

        private void LoadNextBalloons() {
            if(frame != null) {
                Destroy(frame);
            }

            prefab = Resources.Load(DirPath.GAMEASSETS_DIR_PATH + "LeftBalloon/Prefabs/" + nextQuestion["name"]) as GameObject;
            // Each question gets a fresh frame at (0, -2.4, -2) under this controller, and any
            // earlier frame is destroyed first.
            frame = Instantiate(prefab, new Vector3(0, -2.4f, -2f), Quaternion.identity);
            frame.transform.SetParent(this.transform);
            int count = 0;
            // Children are counted up from balloon_1 until the first missing number, so with
            // balloon_1, balloon_2 and balloon_4 only two are used. Arrows are counted the same
            // way.
            while(frame.transform.Find("balloon_" + (count + 1).ToString()) != null) {
                count++;
            }
            balloons = new GameObject[count];
            count = 0;
            while(frame.transform.Find("arrow_" + (count + 1).ToString()) != null) {
                count++;
            }
            arrows = new GameObject[count];

            for(int i = 0; i < balloons.Length; i++) {
                balloons[i] = frame.transform.Find("balloon_" + (i + 1).ToString()).gameObject;
                // Tutorial markers are requested only for the prefab with this name.
                balloons[i].AddComponent<Balloon>().Init(balloonSprite, balloonBangSprite, balloonBrokenSprite, balloonInjuredSprite, balloonSelectedSprite, tutorialPrefab,
                    isTutorial && prefab.name == "luckyballoon0006");
            }

            for(int i = 0; i < arrows.Length; i++) {
                arrows[i] = frame.transform.Find("arrow_" + (i + 1).ToString()).gameObject;
                arrows[i].AddComponent<Arrow>();
            }
        }

        public void StartShowAns() {
            // Only LoadQuestion resets clickable, so a second click in the same round is ignored.
            if(clickable) {
                clickable = false;
                Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_SUBMIT, false);
                StartCoroutine(ShowAns());
            }
        }

        private IEnumerator ShowAns() {
            OnClickAnswer();

            for(int i = 0; i < balloons.Length; i++) {
                balloons[i].GetComponent<Balloon>().changeisClickable(false);
            }

            yield return new WaitForSeconds(0.3f);
            StartCoroutine(ShotArrows());

            // Waits for every shot plus flight time; with 3 arrows that is 3 × 0.6 + 0.5 = 2.3 s.
            yield return new WaitForSeconds(arrows.Length * 0.6f + 0.5f);
            for(int i = 0; i < balloons.Length; i++) {
                // A selected balloon that no arrow touched shows the alive sprite.
                if(!(balloons[i].GetComponent<Balloon>().currentAnsState) && balloons[i].GetComponent<Balloon>().ansState) {
                    balloons[i].GetComponentInChildren<SpriteRenderer>().sprite = balloonAliveSprite;
                }
            }

            yield return new WaitForSeconds(0.5f);
            yield return SubmitAnswer(CheckAns(), null);
        }

        private IEnumerator ShotArrows() {
            for(int i = 0; i < arrows.Length; i++) {
                arrows[i].GetComponent<Arrow>().Shot(false);
                yield return new WaitForSeconds(0.6f);
            }
        }

        /// <summary>
        /// Fails as soon as a balloon's selection matches its hit state; with no balloons it
        /// returns true.
        /// </summary>
        private bool CheckAns() {
            for(int i = 0; i < balloons.Length; i++) {
                if(balloons[i].GetComponent<Balloon>().currentAnsState == balloons[i].GetComponent<Balloon>().ansState) {
                    return false;
                }
            }
            return true;
        }

    }
}

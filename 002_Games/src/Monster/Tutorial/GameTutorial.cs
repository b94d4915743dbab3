/*
 * Runs the in-battle tutorial as a chain of timed steps that show popups, info boxes and arrows
 * over a dimmed background. A full-screen button moves it forward: each OnScreenClick picks the
 * next step from the part counter and starts it as a coroutine. After the last step the overlay
 * hides itself and tells the view and the model that the tutorial is over. Some steps lift a
 * dashboard control onto this object so it shows above the background, then put it back under the
 * parent captured in ShowTutorial3. OnMistake can interrupt the chain and rewind it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core.Boss;

namespace Monster.Tutorial
{
    public class GameTutorial : MonoBehaviour
    {
        [SerializeField]
        private BossView view;
        [SerializeField]
        private GameObject popup1;
        [SerializeField]
        private GameObject popup2;
        [SerializeField]
        private GameObject yellowArrow3;
        [SerializeField]
        private GameObject popup4;
        [SerializeField]
        private GameObject yellowArrow5;
        [SerializeField]
        private GameObject infoBox6;
        [SerializeField]
        private GameObject popup7;
        [SerializeField]
        private GameObject popup8;
        [SerializeField]
        private GameObject infoBox9;
        [SerializeField]
        private GameObject popup10;
        [SerializeField]
        private GameObject infoBox11;
        [SerializeField]
        private GameObject infoBoxMiss;
        [SerializeField]
        private GameObject background;
        [SerializeField]
        private GameObject screenButton;
        [SerializeField]
        private Transform saveButton;
        [SerializeField]
        private Transform attackButton;
        [SerializeField]
        private Transform powerGauge;

        /// <summary>
        /// Stored by ShowTutorial1 and used later for the boss and player attack demos and for
        /// finishing, so ShowTutorial1 must run before those steps.
        /// </summary>
        private BossModel model;
        /// <summary>
        /// The save button's original parent, captured in ShowTutorial3. The power gauge and attack
        /// button are returned to this same parent, so it must be set before ShowTutorial5 or
        /// HideTutorial5 runs.
        /// </summary>
        private Transform dashboard;

        private int part;
        /// <summary>
        /// Set while the mistake box is up, so the next click only dismisses the box and does not
        /// advance part.
        /// </summary>
        private bool miss;

        public IEnumerator ShowTutorial1(BossModel model)
        {
            this.model = model;
            gameObject.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            popup1.SetActive(true);
        }

        public void HideTutorial1()
        {
            popup1.SetActive(false);
        }

        public IEnumerator ShowTutorial2()
        {
            screenButton.SetActive(true);
            yield return new WaitForSeconds(0.25f);
            popup2.SetActive(true);
        }

        public IEnumerator ShowTutorial3()
        {
            popup2.SetActive(false);
            background.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            dashboard = saveButton.parent;
            // With worldPositionStays false the button keeps its local x and only y is moved, to
            // -422 in this object's space. Appended as the newest child, it draws over the
            // background.
            saveButton.SetParent(transform, false);
            var pos = saveButton.localPosition;
            pos.y = -422;
            saveButton.localPosition = pos;
            // The arrow is moved to last sibling after the button was appended, so it draws on top
            // of the button.
            yellowArrow3.transform.SetAsLastSibling();
            yellowArrow3.SetActive(true);
        }

        public void HideTutorial3()
        {
            saveButton.SetParent(dashboard, false);
            var pos = saveButton.localPosition;
            pos.y = -5;
            saveButton.localPosition = pos;
            yellowArrow3.SetActive(false);
            background.SetActive(false);
        }

        public IEnumerator ShowTutorial4()
        {
            background.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            powerGauge.SetParent(transform, false);
            var pos = powerGauge.localPosition;
            pos.y = -422;
            powerGauge.localPosition = pos;
            popup4.SetActive(true);
            screenButton.SetActive(true);
        }
        
        public IEnumerator ShowTutorial5()
        {
            // The gauge goes back to the dashboard at y -9.7 before the attack button is lifted in
            // its place.
            powerGauge.SetParent(dashboard, false);
            var pos = powerGauge.localPosition;
            pos.y = -9.7f;
            powerGauge.localPosition = pos;
            popup4.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            attackButton.SetParent(transform, false);
            pos = attackButton.localPosition;
            pos.y = -422;
            attackButton.localPosition = pos;
            yellowArrow5.transform.SetAsLastSibling();
            yellowArrow5.SetActive(true);
        }

        public void HideTutorial5()
        {
            background.SetActive(false);
            attackButton.SetParent(dashboard, false);
            var pos = attackButton.localPosition;
            pos.y = -5;
            attackButton.localPosition = pos;
            yellowArrow5.SetActive(false);
        }

        public IEnumerator ShowTutorial6()
        {
            yield return new WaitForSeconds(0.5f);
            background.SetActive(true);
            infoBox6.SetActive(true);
            screenButton.SetActive(true);
        }

        public IEnumerator ShowTutorial7()
        {
            background.SetActive(false);
            infoBox6.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            // This step leaves screenButton off. ShowTutorial8 turns it back on once the player
            // attacks are over.
            popup7.SetActive(true);
            model.ShowBossAttack();
        }

        public IEnumerator ShowTutorial8()
        {
            popup7.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            popup8.SetActive(true);
            // The coroutine resumes only after the yielded player-attack sequence, so popup8 stays
            // up during it and infoBox9 follows.
            yield return model.ShowPlayerAttacks();
            popup8.SetActive(false);
            infoBox9.SetActive(true);
            screenButton.SetActive(true);
        }

        public IEnumerator ShowTutorial10()
        {
            infoBox9.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            popup10.SetActive(true);
            screenButton.SetActive(true);
        }
        
        public IEnumerator ShowTutorial11()
        {
            popup10.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            infoBox11.SetActive(true);
            screenButton.SetActive(true);
        }

        /// <summary>
        /// Rewinds the chain: any part other than 0 is reset to 1. The dismissing click returns
        /// before part++, so a mistake at part 5 makes the next click close the box and the one
        /// after replay ShowTutorial3, with part becoming 2.
        /// </summary>
        public void OnMistake()
        {
            infoBoxMiss.SetActive(true);
            screenButton.SetActive(true);
            miss = true;
            if(part != 0)
            {
                part = 1;
            }
        }

        public void OnScreenClick()
        {
            screenButton.SetActive(false);
            if(miss)
            {
                infoBoxMiss.SetActive(false);
                miss = false;
                return;
            }
            // ShowTutorial6 and ShowTutorial8 are not started from this chain.
            if(part == 0)
            {
                StartCoroutine(ShowTutorial2());
            }
            else if(part == 1)
            {
                StartCoroutine(ShowTutorial3());
            }
            else if(part == 2)
            {
                StartCoroutine(ShowTutorial4());
            }
            else if(part == 3)
            {
                StartCoroutine(ShowTutorial5());
            }
            else if(part == 4)
            {
                StartCoroutine(ShowTutorial7());
            }
            else if(part == 5)
            {
                StartCoroutine(ShowTutorial10());
            }
            else if(part == 6)
            {
                StartCoroutine(ShowTutorial11());
            }
            else if(part == 7)
            {
                // Last step: the overlay hides, then the view and model are notified. part moves
                // on to 8, and any later click only hides the button.
                gameObject.SetActive(false);
                view.FinishTutorial();
                model.FinishTutorial();
            }
            part++;
        }
    }
}

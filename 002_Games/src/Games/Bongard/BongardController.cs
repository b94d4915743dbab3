/*
 * Runs one Bongard question. LoadQuestion clears the previous panels, shuffles the ids in the
 * question's panels list, and creates one image panel per id with a sprite loaded from the game's
 * texture folder. Panels sit in a row for tutorials and difficulty 0, or in a scattered layout
 * otherwise, and from difficulty 2 they are also rotated at random. In a tutorial a gray layer
 * covers the screen and only the answer panel is raised above it with its EventTrigger enabled. A
 * click shows the hint, dims the other panels, reveals the correct one and submits whether the
 * clicked index matches it.
 */
using DG.Tweening;
using Games.Bongard;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Games.Bongard
{
    public class BongardController : IGameController
    {

        [SerializeField]
        private GameObject parentPanel, hintPanel;

        [SerializeField]
        private Text hintLabel;

        [SerializeField]
        private GameObject qustionPanel;

        [SerializeField]
        private Transform tutorialGrayLayer;

        private GameObject tutorialAnsObj;

        private const string RESOURCE_TEXTURES_PATH = "Bongard/Textures/";

        /// <summary>
        /// Four row positions used for tutorials and difficulty 0, so those cases expect at most
        /// four panels.
        /// </summary>
        Vector3[] tutorialPos =
        {
        new Vector3(-375,0,0),
        new Vector3(-125,0,0),
        new Vector3(125,0,0),
        new Vector3(375,0,0)
    };

        /// <summary>
        /// Three scattered layouts for four panels, indexed [layout][panel].
        /// </summary>
        Vector3[][] questionPos4 =
        {
        new Vector3[] {new Vector3(-70,143,0),new Vector3(318,50,0),new Vector3(121,-223,0),new Vector3(-327,-143,0)},
        new Vector3[] {new Vector3(-320,97,0),new Vector3(134,97,0),new Vector3(-140,-200,0),new Vector3(282,-210,0)},
        new Vector3[] {new Vector3(132,137,0),new Vector3(-196,137,0),new Vector3(-196,-164,0),new Vector3(238,-164,0)}
    };
        /// <summary>
        /// One scattered layout for six panels, used whenever the panel count is not four.
        /// </summary>
        Vector3[][] questionPos6 =
        {
        new Vector3[] {new Vector3(-380,160,0),new Vector3(-30,110,0),new Vector3(350,140,0),new Vector3(-300,-160,0),new Vector3(0,-300,0),new Vector3(320,-160,0)},
    };

        private IList<object> array = new List<object>();
        private IList<GameObject> questionPrefabs = new List<GameObject>();
        private bool isTutorialOrigin;

        /// <summary>
        /// Remaining tutorial questions; FinishTutorial decrements it after each answered tutorial
        /// question, so at most three answered questions of one controller run as tutorials.
        /// </summary>
        private int tutorialMaxPlayCount = 3;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            Init();
            // Must run before CreateQuestion, which uses the tutorial flag when placing panels.
            isTutorialOrigin = isTutorial && tutorialMaxPlayCount > 0;
            CreateQuestion();
            if (isTutorialOrigin) {
                // Started here and again from OnStartedGame; a second run re-applies the same
                // highlight.
                StartCoroutine(Tutorial());
            }
        }

        public override void OnStartedGame()
        {
            base.OnStartedGame();
            if (isTutorialOrigin) {
               StartCoroutine(Tutorial());
            }
        }

        private void Init()
        {
            // Destroys the previous question's panels and starts a fresh list, so indices in
            // questionPrefabs refer to the new question only.
            hintPanel.SetActive(false);
            for (int i = 0; i < questionPrefabs.Count; i++) {
                Destroy(questionPrefabs[i]);
            }
            questionPrefabs = new List<GameObject>();
        }

        private void CreateQuestion()
        {
            array = new List<object>();
            // as yields the same list object stored in nextQuestion, so the shuffle below reorders
            // that list in place.
            array = nextQuestion["panels"] as List<object>;

            Vector3[][] questionPos;
            // posBit stays 0, so the first layout of the chosen set is used.
            int posBit = 0;
            if (array.Count == 4)
            {
                UnityEngine.Random.Range(0, 2);
                questionPos = questionPos4;
            }
            else {
                UnityEngine.Random.Range(0, 4);
                questionPos = questionPos6;
            }
            // Swaps each slot with a random slot anywhere in the list, so the creation order and
            // the layout slot each id lands in vary per load.
            for (int i = 0; i < array.Count; i++)
            {
                object temp = array[i];
                int randomIndex = UnityEngine.Random.Range(0, array.Count);
                array[i] = array[randomIndex];
                array[randomIndex] = temp;
            }
            for (int i = 0; i < array.Count; i++)
            {
                questionPrefabs.Add(ObjectCreator.CreateInObject(parentPanel, qustionPanel));
                // Ids are zero-padded to three digits to form the resource name, e.g. 7 becomes
                // 007 and 12 becomes 012; the padded id also becomes the panel's name.
                string spriteId = Convert.ToString(array[i]).PadLeft(3, '0');
                questionPrefabs[i].GetComponent<Image>().sprite = Resources.Load<Sprite>(Const.DirPath.GAMEASSETS_DIR_PATH + RESOURCE_TEXTURES_PATH + spriteId);

                // Click triggers start disabled; Tutorial enables one only on the answer panel.
                questionPrefabs[i].GetComponent<UnityEngine.EventSystems.EventTrigger>().enabled = false;
                questionPrefabs[i].transform.localScale = Vector3.one;
                if (isTutorialOrigin) {
                    questionPrefabs[i].transform.rotation = Quaternion.identity;
                    questionPrefabs[i].transform.localPosition = tutorialPos[i];
                }
                else {
                    // Difficulty 0 uses the row, 1 the scattered layout unrotated, 2 and above the
                    // scattered layout with a random z rotation of 0 to 359 degrees, since integer
                    // Range excludes its maximum.
                    int difficulty = Convert.ToInt16(nextQuestion["difficulty"]);
                    switch (difficulty)
                    {
                        case 0:
                            questionPrefabs[i].transform.rotation = Quaternion.identity;
                            questionPrefabs[i].transform.localPosition = tutorialPos[i];
                            break;
                        case 1:
                            questionPrefabs[i].transform.rotation = Quaternion.identity;
                            questionPrefabs[i].transform.localPosition = questionPos[posBit][i];
                            break;
                        case 2:
                            questionPrefabs[i].transform.rotation = Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(0, 360)));
                            questionPrefabs[i].transform.localPosition = questionPos[posBit][i];
                            break;
                        default:
                            questionPrefabs[i].transform.rotation = Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(0, 360)));
                            questionPrefabs[i].transform.localPosition = questionPos[posBit][i];
                            break;
                    }
                }

                questionPrefabs[i].name = spriteId;
                // A copy of i is captured so each listener reports its own panel's index;
                // capturing i itself would give every listener the loop's final value.
                int index = i;
                questionPrefabs[i].GetComponent<ButtonAnimator>().OnPointerClickFinished.AddListener(() => OnClickAnswerPanel(index));
            }
        }

        IEnumerator Tutorial()
        {
            // Finds the panel whose name equals the answer code as a string; if none matches, no
            // highlight is shown.
            string ansCode = Convert.ToString(nextQuestion["ans"]);
            for (int i = 0; i < questionPrefabs.Count; i++) {
                if (ansCode == questionPrefabs[i].name)
                {
                    tutorialAnsObj = questionPrefabs[i];
                    tutorialGrayLayer.gameObject.SetActive(true);
                    // The gray layer is moved to the front first and the answer panel after it, so
                    // the panel ends up drawn above the layer.
                    tutorialGrayLayer.SetAsLastSibling();
                    tutorialAnsObj.transform.SetAsLastSibling();
                    tutorialAnsObj.GetComponent<Animator>().enabled = true;
                    tutorialAnsObj.GetComponent<UnityEngine.EventSystems.EventTrigger>().enabled = true;
                    yield return new WaitForSeconds(0.25f);
                    break;
                }
            }
        }

        private void FinishTutorial()
        {
            // tutorialAnsObj is null when no panel name matched the answer code.
            if (tutorialAnsObj != null) {
                tutorialAnsObj.GetComponent<Animator>().enabled = false;
                tutorialAnsObj.GetComponent<UnityEngine.EventSystems.EventTrigger>().enabled = false;
            }
            tutorialGrayLayer.gameObject.SetActive(false);

            tutorialMaxPlayCount--;
        }

        public override void Hint()
        {
            base.Hint();
            StartCoroutine(ShowHint());
        }

        IEnumerator ShowHint()
        {
            hintPanel.SetActive(true);
            // Scale starts at zero so the panel pops in, overshooting slightly with easeOutBack
            // over 0.3 seconds.
            hintPanel.GetComponent<RectTransform>().localScale = Vector2.zero;
            iTween.ScaleTo(hintPanel, iTween.Hash("x", 1, "y", 1, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack));

            yield return new WaitForSeconds(0.3f);
        }

        /// <summary>
        /// Shrinks the hint panel to zero over 0.3 seconds and deactivates it only after that time
        /// has passed, so the tween is seen to finish.
        /// </summary>
        IEnumerator HideHint()
        {
            iTween.ScaleTo(hintPanel, iTween.Hash("x", 0, "y", 0, "time", 0.3f, "easetype", iTween.EaseType.easeInCubic));
            yield return new WaitForSeconds(0.3f);
            hintPanel.SetActive(false);
        }

        private void OnClickAnswerPanel(int ans)
        {
            // Ignores clicks while the base class's answering flag is set.
            if (answering)
            {
                return;
            }

            OnClickAnswer();
            if (isTutorialOrigin) {
                FinishTutorial();
            }
            // The hint is shown as part of every answer reveal, not only when Hint is called.
            StartCoroutine(ShowHint());
            StartCoroutine(ShowAns(ans));
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT, false);

        }

        /// <summary>
        /// ans is the clicked panel's index; questionPrefabs was filled in array's order, so the
        /// same index refers to the same id in both.
        /// </summary>
        IEnumerator ShowAns(int ans)
        {
            for (int i = 0; i < questionPrefabs.Count; i++)
            {
                if (i != ans)
                {
                    questionPrefabs[i].GetComponent<Image>().color = new Color(1, 1, 1, 0.3f);
                }
            }

            int ansIndex = 0;
            string ansCode = Convert.ToString(nextQuestion["ans"]);
            // Finds where the answer id landed after the shuffle by comparing string forms; with
            // no match ansIndex stays 0. E.g. array 12, 5, 31, 7 with answer 31 gives ansIndex 2.
            for (int i = 0; i < array.Count; i++)
            {
                if (ansCode == Convert.ToString(array[i]))
                {
                    ansIndex = i;
                }
            }

            yield return new WaitForSeconds(0.5f);
            questionPrefabs[ansIndex].GetComponent<Image>().color = Color.white;
            // Half a second after dimming, the correct panel is restored to full color and its
            // first child is switched on.
            questionPrefabs[ansIndex].transform.GetChild(0).gameObject.SetActive(true);

            yield return new WaitForSeconds(0.5f);

            // After another half second submits; the flag is true only when the clicked index
            // equals the answer's index, and that index is passed as text.
            yield return SubmitAnswer(ansIndex == ans, ansIndex.ToString());

        }
    }
}

/*
 * Builds a picture-combining question from a dictionary entry. It lays out two to four question
 * panels from one atlas, according to the entry's "sprites_count" and "name". It then fills three
 * choice images with one correct sprite and two dummy sprites in random slots, and hands the
 * correct slot to the button manager. When a choice is clicked it calls the base OnClickAnswer,
 * marks the button and slides every panel to the centre. It then submits whether the slot matched,
 * together with the chosen sprite's name. LoadQuestion destroys the previous panels first, so each
 * question starts with an empty question area.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Games.ConnectImages
{
    public class ConnectimagesController : IGameController
    {
        [SerializeField]
        private GameAnsBtnManager gameAnsBtnManager;

        [SerializeField]
        private SpriteAtlas questionsAtlas;

        [SerializeField]
        private SpriteAtlas choicesAtlas;

        [SerializeField]
        private UnityEngine.GameObject questionPanel;
        [SerializeField]
        private UnityEngine.GameObject quesitonArea;

        [SerializeField]
        private Image[] choiceImages = new Image[3];
        /// <summary>
        /// Index 0 to 2 of the correct choice slot, set in CreateChoiceObj and compared against the
        /// clicked slot in SubmitAns.
        /// </summary>
        private int ansNum;
        /// <summary>
        /// Holds exactly one true entry after CreateChoiceObj, marking the correct slot.
        /// </summary>
        private bool[] answer = new bool[3];

        /// <summary>
        /// posSet1 serves two panels, posSet2 three and posSet3 four. The panels are instantiated
        /// without a parent and reparented with worldPositionStays false, so these values end up as
        /// local positions inside the question area.
        /// </summary>
        private Vector2[] posSet1 = new Vector2[] { new Vector2(-200f, 0f), new Vector2(200f, 0f) };
        private Vector2[] posSet2 = new Vector2[] { new Vector2(-150f, 100f), new Vector2(150f, 100f), new Vector2(0f, -100f) };
        private Vector2[] posSet3 = new Vector2[] { new Vector2(-100f, 100f), new Vector2(100f, 100f), new Vector2(-100f, -100f), new Vector2(100f, -100f) };
        /// <summary>
        /// Every layout uses the same 350 by 350 panel size.
        /// </summary>
        private Vector2 size1 = new Vector2(350f, 350f);
        private Vector2 size2 = new Vector2(350f, 350f);
        private Vector2 size3 = new Vector2(350f, 350f);


        /// <summary>
        /// Panels of the current question; DestroyObject destroys them and ShowAns moves them.
        /// </summary>
        private UnityEngine.GameObject[] objs;
        /// <summary>
        /// The sprite name shown in each choice slot, reported with the answer so a wrong pick can
        /// be identified.
        /// </summary>
        private string[] answerNames;

        /// <summary>
        /// Old panels are removed before new ones are built. SetAnswerNum comes last because ansNum
        /// is only set inside CreateChoiceObj.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            DestroyObject();

            CreateQuestionObj();
            CreateChoiceObj();
            this.gameAnsBtnManager.SetAnswerNum(this.ansNum);
        }
	
        /// <summary>
        /// The count picks the layout, and panel k gets the atlas sprite named after the question
        /// with the suffix "-k". For example, a count of 3 and the name "apple" give "apple-1" to
        /// "apple-3" at the three posSet2 positions. Any other count creates no panels and leaves
        /// objs as it was, either null or the previous array of nulled entries.
        /// </summary>
        private void CreateQuestionObj()
        {
            switch (Convert.ToInt32(this.nextQuestion["sprites_count"]))
            {
                case 2:
                    objs = new UnityEngine.GameObject[2];
                    objs[0] = Instantiate(questionPanel, posSet1[0], Quaternion.identity);
                    objs[1] = Instantiate(questionPanel, posSet1[1], Quaternion.identity);
                    objs[0].GetComponent<RectTransform>().sizeDelta = size1;
                    objs[1].GetComponent<RectTransform>().sizeDelta = size1;
                    objs[0].transform.SetParent(quesitonArea.transform, false);
                    objs[1].transform.SetParent(quesitonArea.transform, false);
                    objs[0].GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(this.nextQuestion["name"] + "-1");
                    objs[1].GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(this.nextQuestion["name"] + "-2");
                    break;
                case 3:
                    objs = new UnityEngine.GameObject[3];
                    objs[0] = Instantiate(questionPanel, posSet2[0], Quaternion.identity);
                    objs[1] = Instantiate(questionPanel, posSet2[1], Quaternion.identity);
                    objs[2] = Instantiate(questionPanel, posSet2[2], Quaternion.identity);
                    objs[0].GetComponent<RectTransform>().sizeDelta = size2;
                    objs[1].GetComponent<RectTransform>().sizeDelta = size2;
                    objs[2].GetComponent<RectTransform>().sizeDelta = size2;
                    objs[0].transform.SetParent(quesitonArea.transform, false);
                    objs[1].transform.SetParent(quesitonArea.transform, false);
                    objs[2].transform.SetParent(quesitonArea.transform, false);
                    objs[0].GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(this.nextQuestion["name"] + "-1");
                    objs[1].GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(this.nextQuestion["name"] + "-2");
                    objs[2].GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(this.nextQuestion["name"] + "-3");
                    break;
                case 4:
                    objs = new UnityEngine.GameObject[4];
                    objs[0] = Instantiate(questionPanel, posSet3[0], Quaternion.identity);
                    objs[1] = Instantiate(questionPanel, posSet3[1], Quaternion.identity);
                    objs[2] = Instantiate(questionPanel, posSet3[2], Quaternion.identity);
                    objs[3] = Instantiate(questionPanel, posSet3[3], Quaternion.identity);
                    objs[0].GetComponent<RectTransform>().sizeDelta = size3;
                    objs[1].GetComponent<RectTransform>().sizeDelta = size3;
                    objs[2].GetComponent<RectTransform>().sizeDelta = size3;
                    objs[3].GetComponent<RectTransform>().sizeDelta = size3;
                    objs[0].transform.SetParent(quesitonArea.transform, false);
                    objs[1].transform.SetParent(quesitonArea.transform, false);
                    objs[2].transform.SetParent(quesitonArea.transform, false);
                    objs[3].transform.SetParent(quesitonArea.transform, false);
                    objs[0].GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(this.nextQuestion["name"] + "-1");
                    objs[1].GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(this.nextQuestion["name"] + "-2");
                    objs[2].GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(this.nextQuestion["name"] + "-3");
                    objs[3].GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(this.nextQuestion["name"] + "-4");
                    break;
                default:
                    break;
            }
        }

        private void CreateChoiceObj()
        {
            // The integer overload of Random.Range excludes its upper bound, so the correct slot
            // is 0, 1 or 2 with equal chance.
            int rnd = UnityEngine.Random.Range(0, 3);
            for (int i = 0; i < 3; i++)
            {
                if (rnd == i)
                {
                    this.answer[i] = true;
                }
                else
                {
                    this.answer[i] = false;
                }
            }

            // Range(0, 2) returns 0 or 1, so this decides with even odds which dummy fills the
            // first wrong slot.
            bool flag = 0 == UnityEngine.Random.Range(0, 2);
            int dummyCounter = 0;
            this.answerNames = new string[3];
            // Each wrong slot takes the next dummy, so each dummy appears exactly once. Example:
            // with rnd 1 and flag true, slot 0 gets dummyA, slot 1 the correct sprite and slot 2
            // dummyB; with flag false the two dummies swap.
            for (int i = 0; i < 3; i++)
            {
                if (!this.answer[i])
                {
                    if(flag)
                    {
                        if(dummyCounter == 0)
                        {
                            this.choiceImages[i].sprite = this.choicesAtlas.GetSprite(this.nextQuestion["name"] + "_dummyA");
                            this.answerNames[i] = this.nextQuestion["name"] + "_dummyA";
                        }
                        else
                        {
                            this.choiceImages[i].sprite = this.choicesAtlas.GetSprite(this.nextQuestion["name"] + "_dummyB");
                            this.answerNames[i] = this.nextQuestion["name"] + "_dummyB";
                        }
                        dummyCounter++;
                    }
                    else
                    {
                        if (dummyCounter == 0)
                        {
                            this.choiceImages[i].sprite = this.choicesAtlas.GetSprite(this.nextQuestion["name"] + "_dummyB");
                            this.answerNames[i] = this.nextQuestion["name"] + "_dummyB";
                        }
                        else
                        {
                            this.choiceImages[i].sprite = this.choicesAtlas.GetSprite(this.nextQuestion["name"] + "_dummyA");
                            this.answerNames[i] = this.nextQuestion["name"] + "_dummyA";
                        }
                        dummyCounter++;
                    }
                }
                else
                {
                    this.choiceImages[i].sprite = this.choicesAtlas.GetSprite(this.nextQuestion["name"] + "_correct");
                    this.answerNames[i] = this.nextQuestion["name"] + "_correct";
                    this.ansNum = i;
                }
            }
        }

        /// <summary>
        /// Takes the clicked slot index 0 to 2. Marking the button and starting submission happen
        /// after the base click handling.
        /// </summary>
        public void OnClickAnswerBtn(int answer)
        {
            OnClickAnswer();
            this.gameAnsBtnManager.SelectBtn(answer);
            StartCoroutine(SubmitAns(answer));
        }

        /// <summary>
        /// Yielding ShowAns first makes the submission wait for the panel animation. The chosen
        /// name comes from answerNames, so selectedNum must be 0 to 2.
        /// </summary>
        private IEnumerator SubmitAns(int selectedNum)
        {

            yield return ShowAns();
            yield return SubmitAnswer(selectedNum == this.ansNum, this.answerNames[selectedNum]);

        }

        private IEnumerator ShowAns()
        {
            // Tween duration in seconds; the final wait is 0.2 seconds shorter.
            float wait = 1.0f;
            // Waits for the end of the current frame before the sound and the tweens start.
            yield return new WaitForEndOfFrame();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PANELMOVE);
            // Every panel moves to local (0, 0) in the question area over one second, so the
            // separate pictures meet in the middle. A count outside 2 to 4 starts no tween.
            switch (Convert.ToInt32(this.nextQuestion["sprites_count"]))
            {
                case 2:
                    iTween.MoveTo(
                        objs[0],
                        iTween.Hash(
                            "x", 0.0f,
                            "y", 0.0f,
                            "time", wait,
                            "islocal", true));
                    iTween.MoveTo(
                        objs[1],
                        iTween.Hash(
                            "x", 0.0f,
                            "y", 0.0f,
                            "time", wait,
                            "islocal", true));
                    break;
                case 3:
                    iTween.MoveTo(
                        objs[0],
                        iTween.Hash(
                            "x", 0.0f,
                            "y", 0.0f,
                            "time", wait,
                            "islocal", true));
                    iTween.MoveTo(
                        objs[1],
                        iTween.Hash(
                            "x", 0.0f,
                            "y", 0.0f,
                            "time", wait,
                            "islocal", true));
                    iTween.MoveTo(
                        objs[2],
                        iTween.Hash(
                            "x", 0.0f,
                            "y", 0.0f,
                            "time", wait,
                            "islocal", true));
                    break;
                case 4:
                    iTween.MoveTo(
                        objs[0],
                        iTween.Hash(
                            "x", 0.0f,
                            "y", 0.0f,
                            "time", wait,
                            "islocal", true));
                    iTween.MoveTo(
                        objs[1],
                        iTween.Hash(
                            "x", 0.0f,
                            "y", 0.0f,
                            "time", wait,
                            "islocal", true));
                    iTween.MoveTo(
                        objs[2],
                        iTween.Hash(
                            "x", 0.0f,
                            "y", 0.0f,
                            "time", wait,
                            "islocal", true));
                    iTween.MoveTo(
                        objs[3],
                        iTween.Hash(
                            "x", 0.0f,
                            "y", 0.0f,
                            "time", wait,
                            "islocal", true));
                    break;
                default:
                    break;
            }
            // Waits 0.8 seconds, so submission begins 0.2 seconds before the one second tweens
            // finish.
            yield return new WaitForSeconds(wait - 0.2f);

        }

        /// <summary>
        /// Destroys every panel and clears every choice sprite. Object.Destroy takes effect only
        /// after the current update, so old and new panels exist side by side for the rest of the
        /// frame in which LoadQuestion runs.
        /// </summary>
        private void DestroyObject()
        {
            if(objs != null)
            {
                for (int i = 0; i < objs.Length; i++)
                {
                    Destroy(objs[i]);
                    // Nulling the entries keeps later code from reaching destroyed panels through
                    // objs if no new array replaces it.
                    objs[i] = null;
                }
            }

            if(choiceImages != null)
            {
                for (int i = 0; i < choiceImages.Length; i++)
                {
                    this.choiceImages[i].sprite = null;
                }
            }
        }
    }
}

/*
 * Runs a picture-matching round. Two or three question panels, chosen by level, are filled with
 * sprites from questionsAtlas, and three choice images get one correct sprite and two dummies from
 * choicesAtlas. LoadQuestion clears the last round, builds the panels and fills the choices. Only
 * then does it pass ansNum to the button manager, because CreateChoiceObj sets it. A button press
 * slides the left and right panels to the centre and submits whether the pressed slot was the
 * correct one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Games.TwoImages
{
    public class TwoimagesController : IGameController
    {
        [SerializeField] GameAnsBtnManager gameAnsBtnManager;
        [SerializeField] SpriteAtlas questionsAtlas;
        [SerializeField] SpriteAtlas choicesAtlas;
        [SerializeField] GameObject questionPanel;
        [SerializeField] GameObject quesitonArea; //Quad
        /// <summary>
        /// One image per answer slot; index i lines up with answer, answerNames and the button
        /// number.
        /// </summary>
        [SerializeField] Image[] choiceImages = new Image[3];

        /// <summary>
        /// Two-panel layout used at levels 10 and 30.
        /// </summary>
        Vector3 leftInitPos1 = new Vector3(-350f, 0f, 0f);
        Vector3 rightInitPos1 = new Vector3(350f, 0f, 0f);
        Vector2 size1 = new Vector2(350f, 350f); //左右
        /// <summary>
        /// Three-panel layout used at levels 50 and 70, with smaller panels set wider apart.
        /// </summary>
        Vector3 leftInitPos2 = new Vector3(-400f, 0f, 0f);
        Vector3 rightInitPos2 = new Vector3(400f, 0f, 0f);
        Vector3 centerInitPos2 = new Vector3(0, 0f, 0f);
        Vector2 size2 = new Vector2(300f, 300f); //左右

        /// <summary>
        /// One flag per slot; CreateChoiceObj sets exactly one of them to true.
        /// </summary>
        bool[] answer = new bool[3] { false, false, false };
        int ansNum;

        GameObject leftObj;
        GameObject rightObj;
        GameObject centerObj;

        string[] answerNames;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            DestroyObject();
            CreateQuestionObj();
            CreateChoiceObj();
            gameAnsBtnManager.SetAnswerNum(ansNum);
        }

        /// <summary>
        /// Only levels 10, 30, 50 and 70 create panels; any other level leaves them null. Sprites
        /// are named after the question, with -1 for the right panel, -2 for the left and -3 for
        /// the centre.
        /// </summary>
        void CreateQuestionObj()
        {
            switch (System.Convert.ToInt32(nextQuestion["level"]))
            {
                case 10:
                case 30:
                    leftObj = Instantiate(questionPanel, leftInitPos1, Quaternion.identity);
                    rightObj = Instantiate(questionPanel, rightInitPos1, Quaternion.identity);
                    leftObj.GetComponent<RectTransform>().sizeDelta = size1;
                    rightObj.GetComponent<RectTransform>().sizeDelta = size1;
                    // worldPositionStays false makes the init positions local to quesitonArea.
                    rightObj.transform.SetParent(quesitonArea.transform, false);
                    leftObj.transform.SetParent(quesitonArea.transform, false);
                    rightObj.GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(nextQuestion["name"] + "-1");
                    leftObj.GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(nextQuestion["name"] + "-2");
                    break;
                case 50:
                case 70:
                    centerObj = Instantiate(questionPanel, centerInitPos2, Quaternion.identity);
                    leftObj = Instantiate(questionPanel, leftInitPos2, Quaternion.identity);
                    rightObj = Instantiate(questionPanel, rightInitPos2, Quaternion.identity);
                    centerObj.GetComponent<RectTransform>().sizeDelta = size2;
                    leftObj.GetComponent<RectTransform>().sizeDelta = size2;
                    rightObj.GetComponent<RectTransform>().sizeDelta = size2;
                    centerObj.transform.SetParent(quesitonArea.transform, false);
                    rightObj.transform.SetParent(quesitonArea.transform, false);
                    leftObj.transform.SetParent(quesitonArea.transform, false);
                    rightObj.GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(nextQuestion["name"] + "-1");
                    leftObj.GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(nextQuestion["name"] + "-2");
                    centerObj.GetComponentInChildren<Image>().sprite = questionsAtlas.GetSprite(nextQuestion["name"] + "-3");
                    break;
            }
        }
        void CreateChoiceObj()
        {
            // r is 0, 1 or 2 and picks the correct slot.
            int r = UnityEngine.Random.Range(0, 3);
            for (int i = 0; i < answer.Length; i++)
            {
                if (r == i)
                {
                    answer[i] = true;
                }
                else
                {
                    answer[i] = false;
                }
            }

            Debug.Log("Lv." + nextQuestion["level"] + nextQuestion["name"]);
            // A coin flip decides whether the first wrong slot gets dummyA or dummyB, so the
            // dummies also swap places at random. Example: r = 1 with shuffleAnswers true gives
            // slot 0 dummyA, slot 1 correct and slot 2 dummyB.
            bool shuffleAnswers = UnityEngine.Random.Range(0, 2) == 0;
            // Counts the wrong slots filled so far: 0 for the first and 1 for the second.
            int dummyIndex = 0;
            answerNames = new string[3];
            for (int i = 0; i < answer.Length; i++)
            {
                if (!answer[i])
                {
                    if (shuffleAnswers)
                    {
                        if (dummyIndex == 0)
                        {
                            choiceImages[i].sprite = choicesAtlas.GetSprite(nextQuestion["name"] + "_dummyA");
                            answerNames[i] = nextQuestion["name"] + "_dummyA";
                        }
                        else
                        {
                            choiceImages[i].sprite = choicesAtlas.GetSprite(nextQuestion["name"] + "_dummyB");
                            answerNames[i] = nextQuestion["name"] + "_dummyB";
                        }
                        dummyIndex++;
                    }
                    else
                    {
                        if (dummyIndex == 0)
                        {
                            choiceImages[i].sprite = choicesAtlas.GetSprite(nextQuestion["name"] + "_dummyB");
                            answerNames[i] = nextQuestion["name"] + "_dummyB";
                        }
                        else
                        {
                            choiceImages[i].sprite = choicesAtlas.GetSprite(nextQuestion["name"] + "_dummyA");
                            answerNames[i] = nextQuestion["name"] + "_dummyA";
                        }
                        dummyIndex++;
                    }
                }
                else
                {
                    choiceImages[i].sprite = choicesAtlas.GetSprite(nextQuestion["name"] + "_correct");
                    answerNames[i] = nextQuestion["name"] + "_correct";
                    ansNum = i;
                }
            }
        }

        /// <summary>
        /// Records the answer, highlights the pressed button and starts the submit animation.
        /// </summary>
        public void OnClickAnswerBtn(int answer)
        {
            OnClickAnswer();
            gameAnsBtnManager.SelectBtn(answer);
            StartCoroutine(SubmitAns(answer));
        }

        /// <summary>
        /// Moves the left and right panels to world x 0 over 1 second while the centre panel stays
        /// put. The panel sound plays after the current frame ends, and the answer is submitted 0.2
        /// seconds before the move finishes.
        /// </summary>
        IEnumerator SubmitAns(int selectedNum)
        {
            var wait = 1f;
            Hashtable hash = new Hashtable();
            hash.Add("x", 0f);
            hash.Add("time", wait);
            Hashtable hash2 = new Hashtable();
            hash2.Add("x", -0f);
            hash2.Add("time", wait);
            yield return new WaitForEndOfFrame();
            AudioManager.Instance.PlaySE(Const.AudioName.SE_PANELMOVE, false);
            iTween.MoveTo(leftObj, hash);
            iTween.MoveTo(rightObj, hash2);
            yield return new WaitForSeconds(wait - 0.2f);
            //選択肢の位置は何番目が正解か と一致しているはずなので、同じ配列で見て選択肢名を取ってくる
            yield return SubmitAnswer(selectedNum == ansNum, answerNames[selectedNum]);
        }

        /// <summary>
        /// Destroy takes effect only at the end of the frame, so the references are also cleared
        /// here, and the choice images are emptied before new sprites are set.
        /// </summary>
        void DestroyObject()
        {
            Destroy(leftObj);
            Destroy(rightObj);
            Destroy(centerObj);
            leftObj = null;
            rightObj = null;
            centerObj = null;
            for (int i = 0; i < choiceImages.Length; i++)
            {
                choiceImages[i].sprite = null;
            }
        }
    }
}

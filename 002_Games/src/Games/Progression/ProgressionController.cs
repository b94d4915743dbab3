/*
 * Shows a number sequence with shuffled answer choices for each question, then checks the tapped
 * choice against the question's "ans" value. LoadQuestion re-enables the buttons and fills the
 * sequence and answer texts. AnswerButton disables the buttons and starts the coroutine that
 * submits right or wrong along with the chosen number.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

namespace Games.Progression
{
    public class ProgressionController : IGameController
    {
        [SerializeField] private Text[] NumbersText;
        [SerializeField] private Text[] AnswersText;
        [SerializeField] private Button[] AnswerButtons = new Button[3];

        override public void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            SelectQuestion();
        }

        void SelectQuestion()
        {
            ResetButtons(AnswerButtons);

            // 数字
            List<object> numbers = nextQuestion["numbers"] as List<object>;
            for (int i = 0; i < numbers.Count; ++i)
            {
                // Each entry is converted to a 16-bit integer. 0 shows an arrow, 9999 a question
                // mark and -9999 blank text, and any other value shows its digits. NumbersText
                // must have at least as many slots as there are numbers, or indexing throws.
                int number = Convert.ToInt16(numbers[i]);
                if (number == 0)
                {
                    NumbersText[i].text = "→";
                }
                else if (number == 9999)
                {
                    NumbersText[i].text = "?";
                }
                else if (number == -9999)
                {
                    NumbersText[i].text = string.Empty;
                }
                else
                {
                    NumbersText[i].text = number.ToString();
                }
            }

            // 答え
            List<object> answers = nextQuestion["answers"] as List<object>;
            // In-place Fisher–Yates shuffle of the question's list: slot i swaps with a random
            // slot from i to the end, since Range with ints excludes the maximum. For example,
            // with 3 answers, slot 0 swaps with 0–2, slot 1 with 1–2, and slot 2 with itself.
            for (int i = 0; i < answers.Count; i++)
            {
                int ans = Convert.ToInt16(answers[i]);
                int r = UnityEngine.Random.Range(i, answers.Count);
                answers[i] = answers[r];
                answers[r] = ans;
            }
            for (int i = 0; i < answers.Count; i++)
            {
                int answer = Convert.ToInt16(answers[i]);
                AnswersText[i].text = answer.ToString();
            }
        }

        public void AnswerButton(Text ans)
        {
            // ボタンを押せないようにする
            for (int i = 0; i < AnswerButtons.Length; i++)
            {
                // The button components are disabled so that no second answer is taken while the
                // first is submitted.
                AnswerButtons[i].enabled = false;
            }

            OnClickAnswer();
            // The chosen label is parsed back to a number, so it must hold digits only.
            StartCoroutine(StartAnswerQuestion(Convert.ToInt16(ans.text)));
        }

        void ResetButtons(Button[] buttons)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].enabled = true;
            }
        }

        /// <summary>
        /// 選んだ答えが正解かどうかを判定して回答を送信する。
        /// </summary>
        /// <param name="ans">回答番号</param>
        IEnumerator StartAnswerQuestion(int ans)
        {
            // The answer is correct only when the chosen number equals the question's "ans"; the
            // chosen value is sent in either case.
            if (ans == Convert.ToInt16(nextQuestion["ans"]))
            {
                yield return SubmitAnswer(true, ans.ToString());
            }
            else
            {
                yield return SubmitAnswer(false, ans.ToString());
            }
        }
    }
}

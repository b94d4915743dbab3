/*
 * Runs a multiple-choice line puzzle. The question grid is drawn as LineAnimator lines on the
 * board, and the question plus its two wrong variants are drawn small on the three answer buttons
 * in random order. Every line, on the board or on a button, goes into one dictionary. Clicking a
 * button extends all lines toward their goals for one second, then submits whether the choice was
 * right, along with that button's label.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Games.ExtendLine
{
    public class ExtendLineController : IGameController
    {
        [SerializeField]
        private GameAnsBtnManager gameAnsBtnManager;

        [SerializeField]
        private Transform gamebox;

        [SerializeField]
        private LineAnimator lineAnimator;

        /// <summary>
        /// Keyed by the line's character, with the button index appended for button lines (e.g. "a"
        /// on the board, "a2" on button 2). DrawLines reuses an entry when a key repeats, so one
        /// line can get its start and its end from different cells.
        /// </summary>
        private IDictionary<string, LineAnimator> lines;

        /// <summary>
        /// The button index (0 to 2) that shows the correct layout; answerNames[i] labels what
        /// button i shows and is passed to SubmitAnswer.
        /// </summary>
        private int answerNum;
        private string[] answerNames;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // Destroys the last question's board and button lines. This is skipped while
            // isFirstQuestion holds, which must be the case whenever lines is still null, or the
            // loop would throw.
            if (!isFirstQuestion)
            {
                foreach (KeyValuePair<string, LineAnimator> line in lines)
                {
                    Destroy(line.Value.gameObject);
                }
            }
            base.LoadQuestion(question);

            lines = new Dictionary<string, LineAnimator>();
            DrawLines(ConvertArray(question["question"]), gamebox, -1);

            answerNum = UnityEngine.Random.Range(0, 3);

            // The flag flips each time a wrong slot is filled, so the two wrong slots get wrong1
            // and wrong2 once each. Example: answerNum 1 and flag false give button 0 wrong2,
            // button 1 correct and button 2 wrong1.
            bool useFirstWrongAnswer = UnityEngine.Random.Range(0, 2) == 0;

            answerNames = new string[3];
            for (int i = 0; i < 3; i++)
            {
                object curQuestion;
                if (i == answerNum)
                {
                    curQuestion = question["question"];
                    answerNames[i] = "correct";
                }
                else if (useFirstWrongAnswer)
                {
                    curQuestion = question["wrong1"];
                    answerNames[i] = "wrong1";
                    useFirstWrongAnswer = !useFirstWrongAnswer;
                }
                else
                {
                    curQuestion = question["wrong2"];
                    answerNames[i] = "wrong2";
                    useFirstWrongAnswer = !useFirstWrongAnswer;
                }
                DrawLines(ConvertArray(curQuestion), gameAnsBtnManager.ansBtns[i].transform, i);
            }
            gameAnsBtnManager.SetAnswerNum(answerNum);
        }

        /// <summary>
        /// Each cell holds 3-character tokens: a line character, '1' or '2' for that line's start
        /// or end, and 'g' or 's'. On the board (ansnum -1), 'g' sets the goal and 's' sets the
        /// drawn end. On a button, 'g' sets the drawn end, and so does 's' unless this is the
        /// correct button. Characters past a multiple of 3 are ignored.
        /// </summary>
        private void DrawLines(string[][] layout, Transform holder, int ansnum)
        {
            // layout.Length sets both rows and columns, so each row needs at least that many
            // cells. Example: 5 rows on the board gives initialx = 5/2*60 = 120, so x runs from
            // -120 to 120 and y from 120 down to -120.
            int step = ansnum == -1 ? 60 : 20;
            int boundary = layout.Length;
            float initialx = boundary / 2 * step;
            if (answerNum != -1)
            {
                initialx -= 5;
            }
            float y = initialx;
            for (int i = 0; i < boundary; i++)
            {
                float x = initialx * -1;
                for (int j = 0; j < boundary; j++)
                {
                    string str = layout[i][j];
                    if (str != string.Empty)
                    {
                        for (int idx = 0; idx < str.Length / 3; idx++)
                        {
                            int curIdx = idx * 3;
                            // Example: token "a1g" on button 2 gives the key "a2", and on the
                            // board gives "a".
                            string key = str[curIdx] + (ansnum == -1 ? string.Empty : ansnum.ToString());
                            LineAnimator line;
                            if (lines.ContainsKey(key))
                            {
                                line = lines[key];
                            }
                            else
                            {
                                line = Instantiate(lineAnimator, holder);
                                lines.Add(key, line);
                            }
                            Vector3 pos = new Vector3(x, y, 0);
                            if (str[curIdx + 1] == '1' && str[curIdx + 2] == 'g')
                            { // start goal point
                                if (ansnum == -1)
                                {
                                    line.startGoal = pos;
                                }
                                else
                                {
                                    line.start = pos;
                                }
                            }
                            else if (str[curIdx + 1] == '2' && str[curIdx + 2] == 'g')
                            { // end goal point
                                if (ansnum == -1)
                                {
                                    line.endGoal = pos;
                                }
                                else
                                {
                                    line.end = pos;
                                }
                            }
                            else if (ansnum != answerNum && str[curIdx + 1] == '1' && str[curIdx + 2] == 's')
                            { // start point
                                line.start = pos;
                            }
                            else if (ansnum != answerNum && str[curIdx + 1] == '2' && str[curIdx + 2] == 's')
                            { // end point
                                line.end = pos;
                            }
                        }
                    }
                    x += step;
                }
                y -= step;
            }
        }

        public void OnClickAnswerBtn(int answer)
        {
            OnClickAnswer();
            gameAnsBtnManager.SelectBtn(answer);
            StartCoroutine(SubmitAns(answer));
        }

        /// <summary>
        /// Starts the extend tween on every line, board and buttons alike, and waits the one second
        /// those tweens take before reporting the result.
        /// </summary>
        IEnumerator SubmitAns(int selected)
        {
            foreach (KeyValuePair<string, LineAnimator> line in lines)
            {
                StartCoroutine(line.Value.ExtendLine());
            }
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_EXTEND_LINE, followMuteSetting: false);
            yield return new WaitForSeconds(1);
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE, followMuteSetting: false);

            yield return SubmitAnswer(selected == answerNum, answerNames[selected]);
        }

        /// <summary>
        /// Expects a List&lt;object&gt; of row List&lt;object&gt;s and turns each cell into a
        /// string with ToString; any other shape throws InvalidCastException.
        /// </summary>
        private string[][] ConvertArray(object raw)
        {
            List<object> list = (List<object>)raw;
            string[][] ret = new string[list.Count][];
            for (int i = 0; i < list.Count; i++)
            {
                List<object> current = (List<object>)list[i];
                string[] strArr = new string[current.Count];
                for (int j = 0; j < current.Count; j++)
                {
                    strArr[j] = current[j].ToString();
                }
                ret[i] = strArr;
            }
            return ret;
        }
    }
}

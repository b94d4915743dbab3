/*
 * Runs a find-the-square puzzle on a 7 by 7 button grid. Only the grid cells in the question's
 * "point" list are shown, and the answer is submitted once exactly four are selected. The first
 * four entries of that list are the square's corners. reverse maps a grid index to its position in
 * the list, and selectedchoices holds +1 (unselected) or -1 (selected) for each position. ShowAns
 * joins the corners with four lines and judges the selection.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Games.FindSquare
{
    public class FindsquareController : IGameController
    {
        [SerializeField]
        private Transform canvas;

        [SerializeField]
        private GameObject answerlineObject;

        [SerializeField]
        private Color normal;

        [SerializeField]
        private Color selected;

        [SerializeField]
        private GameObject buttonParent;

        /// <summary>
        /// Taken in hierarchy order, so index i stands for grid cell i; the 49-entry arrays below
        /// assume no more than 49 buttons.
        /// </summary>
        private EventTrigger[] buttons;

        private GameObject Answerline1;
        private GameObject Answerline2;
        private GameObject Answerline3;
        private GameObject Answerline4;

        private int selectedAns;

        private int cn;
        private bool isSubmittedAns;

        private IList points;
        private int point;

        private int[] reverse = new int[49];

        private int[] selectedchoices = new int[7];

        /// <summary>
        /// Positions in the point list of the four corners, joined by ShowAns in the order 0-1,
        /// 1-3, 3-2, 2-0.
        /// </summary>
        private int[] ans = new int[] {0, 1, 2, 3};

        private Vector3[] answerpos = new Vector3[49];

        private float[] ansposinsertx = new float[] {-34f, -27.5f, -15f, -2.5f, 10f, 23f, 35.5f};
        private float[] ansposinserty = new float[] {32.5f, 20f, 7f, -6f, -18.5f, -29f, -43f};
        private bool firstQuestion = true;

        /// <summary>
        /// Creates the four answer lines once and collects the buttons; this must run before
        /// LoadQuestion, which indexes buttons.
        /// </summary>
        public override void Load()
        {
            Answerline1 = Instantiate(answerlineObject, Vector3.zero, Quaternion.identity);
            Answerline2 = Instantiate(answerlineObject, Vector3.zero, Quaternion.identity);
            Answerline3 = Instantiate(answerlineObject, Vector3.zero, Quaternion.identity);
            Answerline4 = Instantiate(answerlineObject, Vector3.zero, Quaternion.identity);

            Answerline1.transform.SetParent(canvas);
            Answerline2.transform.SetParent(canvas);
            Answerline3.transform.SetParent(canvas);
            Answerline4.transform.SetParent(canvas);

            buttons = buttonParent.GetComponentsInChildren<EventTrigger>();
            base.Load();
        }

        /// <summary>
        /// Init must come first: it hides every button, so CreateQuestion shows only this
        /// question's cells.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            Init();
            CreateQuestion();
        }

        //変数のinitや盤面の最初の必ず叩いてから実行
        private void Init()
        {

            isSubmittedAns = false;
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].enabled = true;
                buttons[i].gameObject.SetActive(false);
                // Example: i = 10 gives column 3, row 1, so answerpos[10] is (-2.5, 20, 0).
                int x = i % 7;
                int y = i / 7;
                answerpos[i] = new Vector3(ansposinsertx[x], ansposinserty[y], 0);
            }
            Answerline1.SetActive(false);
            Answerline2.SetActive(false);
            Answerline3.SetActive(false);
            Answerline4.SetActive(false);
        }

        private void CreateQuestion()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                reverse[i] = 0;
            }
            // The points come from nextQuestion, not the question argument, and each value must be
            // a valid button index.
            points = (IList)nextQuestion["point"];
            cn = points.Count;
            selectedchoices = new int[cn];
            for (int j = 0; j < cn; j++)
            {
                selectedchoices[j] = 0;
            }
            for (int i = 0; i < cn; i++)
            {
                point = Convert.ToInt32(points[i]);
                buttons[point].gameObject.SetActive(true);
                buttons[point].GetComponent<Image>().color = normal;

                buttons[i].enabled = true;
                reverse[point] = i;
                selectedchoices[i] = 1;
            }
        }

        public void ToggleAns(int selectednum)
        {
            if (isSubmittedAns == false)
            {
                selectedAns = selectednum;
                // Flips the state of the pressed cell and repaints every shown cell. The sound
                // plays only when the pressed cell becomes selected.
                selectedchoices[reverse[selectednum]] *= -1;
                for (int i = 0; i < cn; i++)
                {
                    if (selectedchoices[i] == -1)
                    {
                        point = Convert.ToInt32(points[i]);
                        buttons[point].GetComponent<Image>().color = selected;
                        if (i == reverse[selectednum])
                            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT, followMuteSetting: false);
                    }
                    else
                    {
                        point = Convert.ToInt32(points[i]);
                        buttons[point].GetComponent<Image>().color = normal;
                    }
                }
            }

            // Each unselected cell adds +1 and each selected one adds -1, so k picks give cn - 2k,
            // and cn - 8 means exactly four picks. Example: cn = 7 with four picked gives 3 - 4 =
            // -1.
            int sum = 0;
            for (int i = 0; i < cn; i++)
                sum += selectedchoices[i];
            if (sum == cn - 8)
            {
                SubmitAns();
            }
        }

        /// <summary>
        /// Clears the selection, then selects one corner from positions 0-1 and one from 2-3, since
        /// the int Random.Range excludes its upper bound.
        /// </summary>
        public override void Hint()
        {
            base.Hint();
            for (int i = 0; i < points.Count; i++)
            {
                selectedchoices[i] = 1;
                point = Convert.ToInt32(points[i]);
                buttons[point].GetComponent<Image>().color = normal;
            }

            int rnd = UnityEngine.Random.Range(0, 2);
            point = Convert.ToInt32(points[rnd]);
            buttons[point].GetComponent<Image>().color = selected;
            selectedchoices[rnd] = -1;

            rnd = UnityEngine.Random.Range(2, 4);
            point = Convert.ToInt32(points[rnd]);
            buttons[point].GetComponent<Image>().color = selected;
            selectedchoices[rnd] = -1;
        }

        /// <summary>
        /// Blocks further toggles and disables every button's EventTrigger.
        /// </summary>
        public void SubmitAns()
        {
            OnClickAnswer();
            isSubmittedAns = true;
            StartCoroutine(ShowAns());
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].enabled = false;
            }
        }


        IEnumerator ShowAns()
        {
            Answerline1.SetActive(true);
            Answerline2.SetActive(true);
            Answerline3.SetActive(true);
            Answerline4.SetActive(true);


            LineRenderer renderer1 = Answerline1.GetComponent<LineRenderer>();
            LineRenderer renderer2 = Answerline2.GetComponent<LineRenderer>();
            LineRenderer renderer3 = Answerline3.GetComponent<LineRenderer>();
            LineRenderer renderer4 = Answerline4.GetComponent<LineRenderer>();

            renderer1.startWidth = 0.15f;
            renderer1.endWidth = 0.15f;
            renderer2.startWidth = 0.15f;
            renderer2.endWidth = 0.15f;
            renderer3.startWidth = 0.15f;
            renderer3.endWidth = 0.15f;
            renderer4.startWidth = 0.15f;
            renderer4.endWidth = 0.15f;

            renderer1.positionCount = 2;
            renderer2.positionCount = 2;
            renderer3.positionCount = 2;
            renderer4.positionCount = 2;


            // Each pair of positions is one line, taken from the buttons' world positions with z
            // fixed at 99.
            Vector3 pos1 = new Vector3(buttons[Convert.ToInt32(points[ans[0]])].transform.position.x, buttons[Convert.ToInt32(points[ans[0]])].transform.position.y, 99);
            Vector3 pos2 = new Vector3(buttons[Convert.ToInt32(points[ans[1]])].transform.position.x, buttons[Convert.ToInt32(points[ans[1]])].transform.position.y, 99);

            Vector3 pos3 = new Vector3(buttons[Convert.ToInt32(points[ans[1]])].transform.position.x, buttons[Convert.ToInt32(points[ans[1]])].transform.position.y, 99);
            Vector3 pos4 = new Vector3(buttons[Convert.ToInt32(points[ans[3]])].transform.position.x, buttons[Convert.ToInt32(points[ans[3]])].transform.position.y, 99);

            Vector3 pos5 = new Vector3(buttons[Convert.ToInt32(points[ans[2]])].transform.position.x, buttons[Convert.ToInt32(points[ans[2]])].transform.position.y, 99);
            Vector3 pos6 = new Vector3(buttons[Convert.ToInt32(points[ans[3]])].transform.position.x, buttons[Convert.ToInt32(points[ans[3]])].transform.position.y, 99);

            Vector3 pos7 = new Vector3(buttons[Convert.ToInt32(points[ans[2]])].transform.position.x, buttons[Convert.ToInt32(points[ans[2]])].transform.position.y, 99);
            Vector3 pos8 = new Vector3(buttons[Convert.ToInt32(points[ans[0]])].transform.position.x, buttons[Convert.ToInt32(points[ans[0]])].transform.position.y, 99);


            renderer1.SetPosition(0, pos1);
            renderer1.SetPosition(1, pos2);

            renderer2.SetPosition(0, pos3);
            renderer2.SetPosition(1, pos4);

            renderer3.SetPosition(0, pos5);
            renderer3.SetPosition(1, pos6);

            renderer4.SetPosition(0, pos7);
            renderer4.SetPosition(1, pos8);

            // Together with the four-pick trigger in ToggleAns, this holds only when the picks are
            // exactly the four corners.
            bool correct = selectedchoices[ans[0]] == -1 && selectedchoices[ans[1]] == -1 && selectedchoices[ans[2]] == -1 &&
                           selectedchoices[ans[3]] == -1;

            yield return SubmitAnswer(correct, "todo");
        }
    }
}

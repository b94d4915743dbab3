/*
 * Runs a find-the-triangle puzzle. The question's "point" list names the grid buttons to show, and
 * its first three entries are the triangle's corners. nowSelected tracks the current picks and
 * nowUnselectedCorrectAns tracks the corners not yet picked. The answer is submitted once three
 * buttons are selected, and it is correct only when no corner is left unpicked. The reveal draws
 * the triangle with three lines.
 */
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Games.FindTriangle
{
    public class FindtriangleController : IGameController
    {
        [SerializeField]
        private Transform canvas;

        [SerializeField]
        private GameObject answerlineObject;

        [SerializeField]
        private Color normal;

        [SerializeField]
        private Color selected;

        /// <summary>
        /// Indexed directly by the grid numbers in the question, so each point value must be a
        /// valid index here.
        /// </summary>
        [SerializeField]
        private EventTrigger[] buttons;

        /// <summary>
        /// Created once in Load and reused for every question.
        /// </summary>
        private GameObject[] answerLine = new GameObject[3];

        private bool isAnsSubmitted;


        private List<int> answerList;
        private List<int> nowSelected;

        private List<int> nowUnselectedCorrectAns;

        public override void Load()
        {
            for (int i = 0; i < answerLine.Length; i++)
            {
                answerLine[i] = Instantiate(answerlineObject, Vector3.zero, Quaternion.identity);
                answerLine[i].transform.SetParent(canvas);
            }
            base.Load();
        }

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            Init();
            CreateQuestion();
        }


        private void Init()
        {
            //回答中フラグをfalseに
            isAnsSubmitted = false;
            //すべてのボタンを非表示&回答可能に
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].enabled = true;
                buttons[i].gameObject.SetActive(false);
            }
            //回答演出用の線も非表示に
            for (int i = 0; i < answerLine.Length; i++)
            {
                answerLine[i].SetActive(false);
            }
        }

        private void CreateQuestion()
        {
            //問題文から必要な情報を取得
            IList points = (IList)nextQuestion["point"];
            List<int> pointNum = new List<int>();
            for (int i = 0; i < points.Count; i++)
            {
                pointNum.Add(Convert.ToInt32(points[i]));
            }

            nowSelected = new List<int>();
            // Needs at least three points; fewer throws ArgumentOutOfRangeException.
            answerList = new List<int>() { pointNum[0], pointNum[1], pointNum[2] };
            // A copy, so removing picks from it leaves answerList unchanged.
            nowUnselectedCorrectAns = new List<int>(answerList);


            //問題文取得した情報に基づいて、必要なボタンを表示・使用可能に
            foreach (int point in pointNum)
            {
                buttons[point].gameObject.SetActive(true);
                changeBtnImage_unselected(buttons[point].gameObject);
                buttons[point].enabled = true;
            }
        }

        //ボタンを押したときに呼ばれる関数
        public void ToggleAns(int num)
        {
            if (!isAnsSubmitted)
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT, followMuteSetting: false);
                //状態をtoggleさせる処理
                if (nowSelected.Contains(num))
                {
                    changeBtnImage_unselected(buttons[num].gameObject);
                    nowSelected.Remove(num);
                    // A deselected corner goes back among the unpicked corners.
                    if (answerList.Contains(num))
                    {
                        nowUnselectedCorrectAns.Add(num);
                    }

                }
                else
                {
                    changeBtnImage_selected(buttons[num].gameObject);
                    nowSelected.Add(num);
                    if (answerList.Contains(num))
                    {
                        //未選択回答からボタンを消去
                        nowUnselectedCorrectAns.RemoveAll(x => x == num);
                    }
                }

                //選択数が3つになったらサブミット
                switch (nowSelected.Count)
                {
                    // Two picks do nothing and three submit. Toggling stops after submit, so the
                    // count never passes three.
                    case 2:
                        break;
                    case 3:
                        SubmitAns();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Drops every pick and returns picked corners to the unpicked list, which refills it with
        /// the corners so the random choice has one to take. The hint then leaves one corner
        /// selected and does not submit.
        /// </summary>
        public override void Hint()
        {
            base.Hint();

            //ボタンの状態を強制リセット
            for (int i = 0; i < nowSelected.Count; i++)
            {
                //現在の状況を変更
                changeBtnImage_unselected(buttons[nowSelected[i]].gameObject);
                if (answerList.Contains(nowSelected[i]))
                {
                    nowUnselectedCorrectAns.Add(nowSelected[i]);
                }
            }
            nowSelected.Clear();


            int rnd = UnityEngine.Random.Range(0, nowUnselectedCorrectAns.Count);
            int num = nowUnselectedCorrectAns[rnd];
            nowUnselectedCorrectAns.Remove(num);

            changeBtnImage_selected(buttons[num].gameObject);
            nowSelected.Add(num);
        }

        //回答する処理
        private void SubmitAns()
        {
            // The flag is set here, so ToggleAns ignores presses while the reveal runs.
            OnClickAnswer();
            isAnsSubmitted = true;
            StartCoroutine(ShowCorrectAns());

            //ボタンを押せなくする
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].enabled = false;
            }
        }

        private IEnumerator ShowCorrectAns()
        {
            //回答の表示演出
            LineRenderer[] renderer = new LineRenderer[3];
            Vector3[] ansButtonPos = new Vector3[3];
            //回答演出の準備
            for (int i = 0; i < 3; i++)
            {
                answerLine[i].SetActive(true);
                renderer[i] = answerLine[i].GetComponent<LineRenderer>();
                ansButtonPos[i] = new Vector3(buttons[Convert.ToInt32(answerList[i])].transform.position.x, buttons[Convert.ToInt32(answerList[i])].transform.position.y, 99);
            }
            //回答演出の表示
            for (int i = 0; i < 3; i++)
            {
                renderer[i].startWidth = 0.15f;
                renderer[i].endWidth = 0.15f;
                renderer[i].positionCount = 2;
                // Joins corner i to corner (i + 1) % 3, giving the edges 0-1, 1-2 and 2-0.
                renderer[i].SetPosition(0, ansButtonPos[i % 3]);
                renderer[i].SetPosition(1, ansButtonPos[(i + 1) % 3]);
            }


            // With exactly three picks, an empty list means the picks are exactly the three
            // corners.
            bool isAnsCorrect = (nowUnselectedCorrectAns.Count == 0);
            yield return SubmitAnswer(isAnsCorrect, "todo");
        }

        //選択時のボタンの色を変更するための関数
        private void changeBtnImage_selected(GameObject btn)
        {
            btn.GetComponent<Image>().color = selected;
        }

        //非選択状態のボタンの色に塗り替える関数
        private void changeBtnImage_unselected(GameObject btn)
        {
            btn.GetComponent<Image>().color = normal;
        }

    }
}

/*
 * Loads each ConnectMark question into the drawing panel and submits the result the panel reports.
 * LoadQuestion destroys the previous grid's tagged objects, parses the question dictionary into a
 * ConnectMarkQuestion and then calls the canvas controller's Init, which reads currentQuestion.
 * The canvas starts SeikaiJudge once the puzzle is solved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Const;
using UnityEngine;


namespace Games.ConnectMark
{
    /// <summary>
    /// ConnectMarkコントローラークラス
    /// </summary>
    public class ConnectMarkController : IGameController
    {
        private int mondaiNum;
        private int countpoint;

        /// <summary>
        /// Read by ConnectMarkCanvasController.Init and Judgement, so it must be set before Init
        /// runs.
        /// </summary>
        public ConnectMarkQuestion currentQuestion = null;

        [SerializeField]
        private GameObject DrawCanvasPanel;

        private int answeredNum;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // 次の問題を取得して次の問題とする.
            base.LoadQuestion(question);

            // 再挑戦したときにnodeやlineが残ったままになるので、消しておく.
            var lines = GameObject.FindGameObjectsWithTag("cmLine");
            // The search runs before Init, so only the previous grid's objects are found; Destroy
            // removes them at the end of the frame.
            foreach (var line in lines)
            {
                Destroy(line);
            }

            var nodes = GameObject.FindGameObjectsWithTag("cmNode");
            foreach (var node in nodes)
            {
                Destroy(node);
            }

            // 現在の問題に現在の次問をセットする.
            currentQuestion = new ConnectMarkQuestion(question);
            // Init reads currentQuestion, so this call has to come after the assignment above.
            DrawCanvasPanel.GetComponent<ConnectMarkCanvasController>().Init();
        }

        /// <summary>
        /// The canvas sets isSeikai before starting this coroutine, so the value read here is the
        /// final judgement; null is passed as the answer detail.
        /// </summary>
        public IEnumerator SeikaiJudge()
        {
            this.OnClickAnswer();

            var isSeikai = this.DrawCanvasPanel.GetComponent<ConnectMarkCanvasController>().isSeikai;
            yield return SubmitAnswer(isSeikai, null);
        }
    }

    /// <summary>
    /// ConnectMarkの問題を格納するクラス.
    /// </summary>
    public class ConnectMarkQuestion
    {
        public string name;
        public int level;

        public int tateSize;
        public int yokoSize;

        public List<List<int>> mark;

        /// <summary>
        /// Expects the keys name, level and array, where array is a list of rows and each row is a
        /// list of numbers. The row count becomes tateSize and the first row's length becomes
        /// yokoSize. Init reads mark[i][j] up to yokoSize in every row, so each row needs at least
        /// that length.
        /// </summary>
        public ConnectMarkQuestion(Dictionary<string, object> question)
        {
            this.name = question["name"] as string;
            this.level = Convert.ToInt16(question["level"]);
            this.mark = this.ConvertTo2dIntList(question["array"] as List<object>);
            this.tateSize = this.mark.Count;
            this.yokoSize = this.mark[0].Count;
        }

        private List<List<int>> ConvertTo2dIntList(List<object> objList2d)
        {
            List<List<int>> intList2d = new List<List<int>>();

            foreach (var objList in objList2d)
            {
                intList2d.Add(this.ConvertToIntList((List<object>)objList));
            }

            return intList2d;
        }

        private List<int> ConvertToIntList(List<object> objList)
        {
            List<int> intList = new List<int>();

            foreach (var obj in objList)
            {
                // Every cell goes through Convert.ToInt16, so a value outside the short range
                // throws an OverflowException.
                intList.Add(Convert.ToInt16(obj));
            }

            return intList;
        }
    }
}

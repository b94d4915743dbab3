/*
 * Loads a question into the game. LoadQuestion clears the previous board's Line and Node objects,
 * converts question["array"] from nested object lists into nowAnswerArray, and has the canvas
 * controller build the new board from it. SeikaiJudge runs once the canvas finds the board correct
 * and submits that result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.ConnectInOrder
{
    public class ConnectInOrderController : IGameController
    {

        public int[][][] nowAnswerArray;
        [SerializeField] private ConnectInOrderCanvasController DrawCanvasPanel;

        //Game共通
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            foreach (GameObject i in GameObject.FindGameObjectsWithTag("Line"))
            {
                Destroy(i);
            }
            foreach (GameObject i in GameObject.FindGameObjectsWithTag("Node"))
            {
                Destroy(i);
            }

            var AnswerArray = (List<object>)(question["array"]);
            nowAnswerArray = new int[AnswerArray.Count][][];
            for (int i = 0; i < AnswerArray.Count; i++)
            {
                var tmp1 = (List<object>)AnswerArray[i];
                nowAnswerArray[i] = new int[tmp1.Count][];
                for (int j = 0; j < tmp1.Count; j++)
                {
                    var tmp2 = (List<object>)tmp1[j];
                    nowAnswerArray[i][j] = new int[tmp2.Count];
                    for (int ii = 0; ii < tmp2.Count; ii++)
                    {
                        // Each value is converted with Convert.ToInt16 and stored as int; the
                        // canvas reads element 0 as the group and element 1 as the order.
                        nowAnswerArray[i][j][ii] = System.Convert.ToInt16(tmp2[ii]);
                    }
                }
            }
            DrawCanvasPanel.Init();
        }
        public IEnumerator SeikaiJudge()
        {
            OnClickAnswer();
            // isSeikai has already been set to true by the canvas before it starts this coroutine.
            yield return SubmitAnswer(DrawCanvasPanel.isSeikai, null);
        }
    }
}

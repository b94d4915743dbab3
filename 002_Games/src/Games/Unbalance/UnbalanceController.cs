/*
 * Runs a balance round. A block structure named by the question is loaded and swung to 240
 * degrees; the player can drag to spin it, then picks a colored block to remove. Removing it gives
 * every object tagged Cube a gravity Rigidbody so the structure falls under physics, and the
 * chosen color label is compared with the question's ans. isAnswering is set by the first button
 * press and cleared only by LoadQuestion, so it blocks further presses and dragging until the next
 * question.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace Games.Unbalance
{
    public class UnbalanceController : IGameController
    {
        [SerializeField] GameObject[] AnswerButton = new GameObject[3];
        [SerializeField] GameObject[] AnswerButtonDisable = new GameObject[3];

        GameObject Block;
        GameObject Cube;

        string color;
        bool isAnswering;
        string TAns;

        Vector3 basePosAns0;
        Vector3 basePosAns1;
        Vector3 PosTwoAns0;
        Vector3 PosTwoAns1;
        Vector3 PosThreeAns0;
        Vector3 PosThreeAns1;
        bool isFirstTouched;
        float xOldPosition;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            // The first two answer buttons are shown greyed for 1 second through
            // EnableAnswerButton; the third button and its greyed copy both stay hidden.
            isAnswering = false;
            AnswerButton[0].SetActive(false);
            AnswerButton[1].SetActive(false);
            AnswerButton[2].SetActive(false);
            AnswerButtonDisable[0].SetActive(true);
            AnswerButtonDisable[1].SetActive(true);
            AnswerButtonDisable[2].SetActive(false);
            StartCoroutine("EnableAnswerButton");
            //問題１の生成
            Destroy(Block);
            // Destroy is deferred to the end of the frame, so the old structure and the new one
            // both exist for the rest of this frame.
            LoadCubes();
            iTween.RotateTo(Block, iTween.Hash(new object[]
            {
                "y", 240,
                "time", 1f
            }));
        }

        IEnumerator EnableAnswerButton()
        {
            yield return new WaitForSeconds(1f);
            AnswerButton[0].SetActive(true);
            AnswerButton[1].SetActive(true);
            AnswerButtonDisable[0].SetActive(false);
            AnswerButtonDisable[1].SetActive(false);
        }

        void LoadCubes()
        {
            Block = Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "Unbalance/Prefabs/" + nextQuestion["name"])) as GameObject;
            // Placed at (2, -3, 0) so the drag pivot at (2, -1, 0) sits straight above its
            // position and it spins in place.
            Block.transform.position = new Vector3(2, -3, 0);
            Block.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        }

        //クリック＆ドラッグで回転させる
        private void OnGUI()
        {
            Event ev = Event.current;
            // A press is recorded even while answering; only drags are ignored. Each drag turns
            // the block 0.2 degrees per pixel, so 50 pixels left gives +10 degrees.
            if (ev.type == EventType.MouseDown)
            {
                xOldPosition = ev.mousePosition.x;
            }
            if (ev.type == EventType.MouseDrag)
            {
                if (isAnswering)
                {
                    return;
                }
                float speedX = 0.2f;
                float diffX = xOldPosition - ev.mousePosition.x;
                Block.transform.RotateAround(new Vector3(2, -1, 0), Vector3.up, diffX * speedX);

                xOldPosition = ev.mousePosition.x;
            }
        }

        /// <summary>
        /// Each color handler sets the name of the scene block to remove, hides the other buttons
        /// and starts the coroutine by name with the label that is compared against ans.
        /// </summary>
        public void OnClickRedButton()
        {
            if (isAnswering)
            {
                return;
            }
            else
            {
                isAnswering = true;
                color = "Block0";
                AnswerButton[1].SetActive(false);
                AnswerButton[2].SetActive(false);
                StartCoroutine("OnClickAnswerButton", "red");
            }
        }
        public void OnClickBlueButton()
        {
            if (isAnswering)
            {
                return;
            }
            else
            {
                isAnswering = true;
                color = "Block1";
                AnswerButton[0].SetActive(false);
                AnswerButton[2].SetActive(false);
                StartCoroutine("OnClickAnswerButton", "blue");
            }
        }
        public void OnClickGreenButton()
        {
            if (isAnswering)
            {
                return;
            }
            else
            {
                isAnswering = true;
                color = "Block2";
                AnswerButton[0].SetActive(false);
                AnswerButton[1].SetActive(false);
                StartCoroutine("OnClickAnswerButton", "green");
            }
        }

        IEnumerator OnClickAnswerButton(string SAns)
        {
            isAnswering = true;
            OnClickAnswer();
            TAns = nextQuestion["ans"].ToString();
            // Tagged cubes are collected before the chosen block is removed. GameObject.Find
            // returns an active object named Block0, Block1 or Block2.
            GameObject[] Cubes = GameObject.FindGameObjectsWithTag("Cube");
            Debug.Log(color);
            GameObject block = GameObject.Find(color);
            Destroy(block);
            foreach (GameObject cubes in Cubes)
            {
                // Mass 100 with gravity on every collected cube lets the structure topple once the
                // chosen block is gone.
                cubes.AddComponent<Rigidbody>();
                cubes.GetComponent<Rigidbody>().mass = 100;
                cubes.GetComponent<Rigidbody>().useGravity = true;
            }

            // A right answer waits 0.7 seconds and a wrong one 1.5 seconds before submitting with
            // the chosen label.
            if (TAns.Equals(SAns))
            {
                yield return new WaitForSeconds(0.7f);
            }
            else
            {
                yield return new WaitForSeconds(1.5f);
            }
            yield return SubmitAnswer(TAns.Equals(SAns), SAns);
        }
    }
}

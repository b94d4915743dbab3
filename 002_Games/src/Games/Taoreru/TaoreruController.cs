/*
 * Shows a prefab block for each question, lets the player turn it by dragging sideways, and on an
 * answer press drops every object tagged "Cube" under gravity before submitting. LoadQuestion
 * swaps the block and holds the answer buttons off for one second while it turns. OnGUI spins the
 * block while no answer is in progress. Each answer button starts OnClickAnswerButton, which
 * compares the question's "ans" with the choice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.Taoreru
{
    public class TaoreruController : IGameController
    {
        [SerializeField]
        GameObject[] AnswerButton = new GameObject[2];
        [SerializeField]
        GameObject[] AnswerButtonDisable = new GameObject[2];
        [SerializeField]
        GameObject[] PointText = new GameObject[2];

        GameObject Block;
        bool TAns;
        float xOldPosition;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // The previous question's block goes first, so only one block sits under this
            // controller.
            Destroy(Block);

            base.LoadQuestion(question);

            AnswerButton[0].SetActive(false);
            AnswerButton[1].SetActive(false);

            AnswerButtonDisable[0].SetActive(true);
            AnswerButtonDisable[1].SetActive(true);

            // Started by name. After one second it swaps the disabled button images back to the
            // live buttons, covering the one-second turn below.
            StartCoroutine("EnableAnswerButton");

            // Called after base.LoadQuestion, since it reads nextQuestion["name"] to pick the
            // prefab.
            LoadCubes();

            iTween.RotateTo(Block, iTween.Hash("y", 225, "time", 1.0f));
        }

        private IEnumerator EnableAnswerButton()
        {
            yield return new WaitForSeconds(1.0f);

            AnswerButton[0].SetActive(true);
            AnswerButton[1].SetActive(true);

            AnswerButtonDisable[0].SetActive(false);
            AnswerButtonDisable[1].SetActive(false);

        }

        private void LoadCubes()
        {
            Block = Instantiate(
                Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "Taoreru/Prefabs/" + nextQuestion["name"])) as GameObject;
            Block.transform.position = new Vector3(2.0f, -3.0f, 0.0f);
            Block.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            Block.transform.parent = this.transform;
        }


        private void OnGUI()
        {
            Event e = Event.current;
            if (e.type == EventType.MouseDown)
            {
                xOldPosition = e.mousePosition.x;
            }
            if (e.type == EventType.MouseDrag && !answering)
            {
                float speed = 0.2f;
                // The pixel distance since the last event is turned into degrees at 0.2 per pixel.
                // Moving the pointer 50 pixels left gives a 10 degree turn about the world up axis
                // through (2, -1, 0).
                float xPower = xOldPosition - e.mousePosition.x;
                Block.transform.RotateAround(new Vector3(2.0f, -1.0f, 0.0f), Vector3.up, xPower * speed);
                xOldPosition = e.mousePosition.x;
            }
        }

        public void OnClickTrueButton()
        {
            if (!answering)
            {
                OnClickAnswer();
                // Hides the other button so only the chosen answer stays visible.
                AnswerButton[1].SetActive(false);
                StartCoroutine("OnClickAnswerButton", true);
            }
        }

        public void OnClickFalseButton()
        {
            if (!answering)
            {
                OnClickAnswer();
                AnswerButton[0].SetActive(false);
                StartCoroutine("OnClickAnswerButton", false);
            }
        }

        IEnumerator OnClickAnswerButton(bool SAns)
        {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT);
            // bool.Parse accepts only "True" or "False", ignoring case and surrounding spaces, and
            // throws otherwise.
            TAns = bool.Parse(nextQuestion["ans"].ToString());
            GameObject[] Cubes;
            Cubes = GameObject.FindGameObjectsWithTag("Cube");

            foreach (GameObject cube in Cubes)
            {
                // Each cube gets a heavy Rigidbody with gravity, so the stack falls once an answer
                // is given.
                cube.AddComponent<Rigidbody>();
                cube.GetComponent<Rigidbody>().mass = 100;
                cube.GetComponent<Rigidbody>().useGravity = true;
            }

            // The fall gets 1.5 seconds when "ans" is true and 0.7 when false. The answer then
            // counts as correct only if the chosen button matches, and the choice is passed on as
            // "True" or "False".
            if (TAns)
            {
                yield return new WaitForSeconds(1.5f);
            }
            else
            {
                yield return new WaitForSeconds(0.7f);
            }

            yield return SubmitAnswer(TAns == SAns, SAns.ToString());
        }
    }
}

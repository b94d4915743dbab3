/*
 * Runs a counting question. The player rotates a prefab built from cubes and picks a number with
 * the counter buttons; the answer is correct when it equals the number of objects tagged Cube.
 * Load hooks up the submit event, LoadQuestion replaces the prefab and rebuilds the cube list, and
 * a submission plays a lifting animation before the result is sent. The rotation handlers are
 * ignored while answering is set.
 */
using System.Collections;
using System.Collections.Generic;
using Const;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.Count
{
    /// <summary>
    /// Countコントローラークラス
    /// </summary>
    public class CountController : IGameController
    {
        [SerializeField]
        private CounterButtons counterButtons;

        private GameObject prefab;
        /// <summary>
        /// Objects tagged Cube in the current prefab; the size of this list is the correct answer.
        /// </summary>
        private IList<GameObject> cubes = new List<GameObject>();

        private int answerCount;
        /// <summary>
        /// Pointer x from the previous drag event, so each rotation step uses only the movement
        /// since then.
        /// </summary>
        private float xOldPosition;

        public override void Load()
        {
            base.Load();
            counterButtons.onSubmitPressed += OnAnswerSelected;
            // The counter buttons offer answers from 0 to 99.
            counterButtons.SetCountMinMax(0, 99);
        }

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            Refresh();
            CreateQuestion();
        }

        /// <summary>
        /// Clears the previous question's prefab, button state and cube list, so counts from
        /// different questions never mix.
        /// </summary>
        private void Refresh()
        {
            if (prefab != null)
            {
                Destroy(prefab);
            }

            counterButtons.Refresh();
            cubes.Clear();
        }

        // 問題を生成
        private void CreateQuestion()
        {
            // The prefab is looked up by the question's name under the Count prefab folder and
            // parented to this controller.
            prefab = Instantiate(Resources.Load(DirPath.GAMEASSETS_DIR_PATH + "Count/Prefabs/" + nextQuestion["name"]), Vector3.zero, Quaternion.identity) as GameObject;
            prefab.transform.SetParent(this.transform);
            List<GameObject> list = ObjectCreator.GetAll(prefab);

            for (int i = 0; i < list.Count; i++)
            {
                // Only objects tagged Cube are counted.
                if(list[i].tag == "Cube")
                    cubes.Add(list[i]);
            }
        }

        //
        // 答えの数を選択したときのリスナー
        //
        // @param count 選んだ値
        //
        private void OnAnswerSelected(int count)
        {
            AudioManager.Instance.PlaySE(AudioName.SE_SUBMIT, false);
            answerCount = count;
            OnClickAnswer();
            StartCoroutine(SubmitAnswer());
        }

        /// <summary>
        /// Plays the whole lift animation first, then submits whether the chosen count equals the
        /// cube count, with the count as the answer text.
        /// </summary>
        private IEnumerator SubmitAnswer()
        {
            // 数えたキューブを上に上げて、見えるようにする.
            yield return CountAnimation();
            // 答えを提出
            yield return SubmitAnswer(this.answerCount == this.cubes.Count, this.answerCount.ToString());

        }

        /// <summary>
        /// Lifts cubes layer by layer from the top. height runs 5, 4, … down to -4, and each pass
        /// lifts the cubes whose y is below 4 and above height. Example: a cube at y = 2.5 is first
        /// picked on the pass where height is 2. Cubes at y ≥ 4 or y ≤ -4 are never lifted. Each
        /// lift starts a 3-second move to y = 10 and waits 0.3 s before the next cube.
        /// </summary>
        private IEnumerator CountAnimation()
        {
            // カウントしたキューブを上げる演出.
            int height = 5;

            while (height > -5)
            {
                foreach(GameObject cube in cubes)
                {
                    float xx = cube.transform.position.x;
                    float zz = cube.transform.position.z;
                    float yy = cube.transform.position.y;

                    if(yy < 4 && yy > height)
                    {
                        AudioManager.Instance.PlaySE(AudioName.SE_COUNTCUBE, false);
                        iTween.MoveTo(cube, iTween.Hash("position", new Vector3(xx, 10, zz), "time", 3.0f));
                        yield return new WaitForSeconds(0.3f);
                    }

                }

                height -= 1;
            }
        }

        //
        // 回転する前に呼ばれた時のリスナー
        //
        // @param data ポインター情報
        //
        public void SetCubeRotation(BaseEventData data)
        {
            // Records the x position where the drag starts.
            if (answering)
            {
                return;
            }

            PointerEventData pointerEventData = (PointerEventData)data;
            xOldPosition = pointerEventData.position.x;
        }

        //
        // キューブを回転させる
        //
        // @param data ポインター情報
        //
        public void RotateCube(BaseEventData data)
        {
            if (answering)
            {
                return;
            }

            PointerEventData pointerEventData = (PointerEventData)data;
            float rotationCoefficient = 0.3f;
            float xDif = xOldPosition - pointerEventData.position.x;
            Vector3 position = prefab.transform.position;
            // Turns the prefab about the vertical axis through its own position by 0.3 degrees per
            // pixel; for example, dragging 100 pixels to the right gives xDif = -100 and a turn of
            // -30 degrees.
            prefab.transform.RotateAround(position, Vector3.up, xDif * rotationCoefficient);
            xOldPosition = pointerEventData.position.x;
        }
    }
}

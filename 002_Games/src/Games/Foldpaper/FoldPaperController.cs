/*
 * Runs one paper-folding question at a time: it loads a folded-paper prefab named by the question
 * data, spreads three choice prefabs over the answer buttons in a random order, and tints
 * quad-tagged objects by the question's sorting number. Update turns the "Plane" child every
 * frame, either toward the question's target or back toward its stored start, depending on which
 * of three flags the coroutines have set. FlipAnimation loops a short teasing flip until a button
 * is clicked. ShowAns then stops that loop, plays the full fold in StartAnimation and submits
 * whether the clicked button holds the "-ans" prefab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.Foldpaper
{
    public class FoldPaperController : IGameController
    {
        [SerializeField] GameObject gameUICanvas = null;
        [SerializeField] GameAnsBtnManager gameAnsBtnManager = null;

        Color quadColor = new Color();

        /// <summary>
        /// Five tints, one for each band of twenty sorting numbers that ChangeColor picks from.
        /// </summary>
        private readonly Color32[] quadColors = { new Color32(244, 137, 64, 255), new Color32(64, 188, 114, 255), new Color32(163, 142, 214, 255), new Color32(68, 148, 234, 255), new Color32(249, 90, 102, 255) };

        /// <summary>
        /// Each row is one ordering of the three choices over buttons 0 to 2. The position of the 0
        /// in a row is the button for the correct prefab, and the positions of 1 and 2 get the "-1"
        /// and "-2" prefabs. For example, row {1, 2, 0} puts the correct prefab on button 2, "-1"
        /// on button 0 and "-2" on button 1.
        /// </summary>
        int[,] posCombination = new int[,] { { 0, 1, 2 }, { 1, 0, 2 }, { 1, 2, 0 }, { 0, 2, 1 }, { 2, 0, 1 }, { 2, 1, 0 } };

        GameObject questionObj = null;
        GameObject ansObj = null;
        GameObject[] choiceObj = new GameObject[2];

        /// <summary>
        /// Button index that holds the correct prefab; CreateAnswerObj sets it and ShowAns compares
        /// selectedAns with it when submitting.
        /// </summary>
        int ansNum = 0;
        int selectedAns = 0;

        /// <summary>
        /// Read by Update. isAnimating and isFlipping turn the plane toward the question's x, y, z
        /// at speeds 3.5 and 1.5, and isBack turns it toward ox, oy, oz at 5.0. If several flags
        /// are set in one frame, each lerp is applied in that order.
        /// </summary>
        bool isAnimating = false;
        bool isFlipping = false;
        bool isBack = false;

        /// <summary>
        /// Handle of the looping FlipAnimation, kept so LoadQuestion and ShowAns can stop it and so
        /// the loop is never started twice.
        /// </summary>
        Coroutine ansAnimCoroutine = null;
        GameObject plane;
        /// <summary>
        /// Start values taken from the plane's rotation when a question loads; Update and ShowAns
        /// pass them to Quaternion.Euler to turn the plane back.
        /// </summary>
        float ox, oy, oz;
        /// <summary>
        /// Target angles read from the question's "x", "y" and "z" entries.
        /// </summary>
        float x, y, z;
        float time;

        /// <summary>
        /// Prefab name placed on each button index, so the name submitted with the answer matches
        /// the clicked button.
        /// </summary>
        string[] answerNames;

        /// <summary>
        /// Each frame, Quaternion.Lerp with Time.deltaTime times a speed covers a fraction of the
        /// remaining turn, so the plane eases toward the target instead of reaching it in a fixed
        /// time.
        /// </summary>
        void Update()
        {
            // plane stays null until the first LoadQuestion has run.
            if (plane == null)
                return;

            if (isAnimating)
            {
                plane.transform.rotation = Quaternion.Lerp(plane.transform.rotation, Quaternion.Euler(x, y, z), Time.deltaTime * 3.5f);
            }
            if (isFlipping)
            {
                plane.transform.rotation = Quaternion.Lerp(plane.transform.rotation, Quaternion.Euler(x, y, z), Time.deltaTime * 1.5f);
            }
            if (isBack)
            {
                plane.transform.rotation = Quaternion.Lerp(plane.transform.rotation, Quaternion.Euler(ox, oy, oz), Time.deltaTime * 5.0f);
            }
        }

        public override void LoadQuestion(Dictionary<string, System.Object> question)
        {
            
            // base.LoadQuestion runs first, because every step below reads nextQuestion.
            base.LoadQuestion(question);

            // Removes the previous question's object and choice objects before the new ones are
            // made.
            CleanUp();

            if (ansAnimCoroutine != null)
            {
                StopCoroutine(ansAnimCoroutine);
                ansAnimCoroutine = null;
            }

            CreateQuestionObj();
            CreateAnswerObj();

            SetObjectColor();

            // The lookup needs the questionObj created just above.
            plane = questionObj.transform.Find("Plane").gameObject;
            ox = plane.transform.rotation.x;
            oy = plane.transform.rotation.y;
            oz = plane.transform.rotation.z;
            x = System.Convert.ToSingle(nextQuestion["x"]);
            y = System.Convert.ToSingle(nextQuestion["y"]);
            z = System.Convert.ToSingle(nextQuestion["z"]);

            gameAnsBtnManager.SetAnswerNum(ansNum);

            // For the first question the loop is started by OnStartedGame instead. Later questions
            // start it here, because the previous loop was stopped above.
            if (!isFirstQuestion && ansAnimCoroutine == null)
            {
                ansAnimCoroutine = StartCoroutine(FlipAnimation());
            }
        }

        public override void OnStartedGame()
        {
            base.OnStartedGame();

            // The null check keeps a second call from running two flip loops on the same plane.
            if (ansAnimCoroutine == null)
            {
                ansAnimCoroutine = StartCoroutine(FlipAnimation());
            }
        }

        private void CreateQuestionObj()
        {
            GameObject question_obj = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "Foldpaper/Prefabs/Questions/" + nextQuestion["name"] ) as GameObject;
            // Placed at a fixed world point and enlarged 1.2 times in x and y only, then parented
            // under the controller while keeping that world position.
            questionObj = Instantiate(question_obj, new Vector3(0.0f, 0.5f, 99.6f), Quaternion.identity);
            questionObj.transform.localScale = new Vector3(questionObj.transform.localScale.x * 1.2f, questionObj.transform.localScale.y * 1.2f, questionObj.transform.localScale.z);
            questionObj.transform.SetParent(transform);
        }

        private void CreateAnswerObj()
        {
            // Random.Range with ints excludes the upper bound, so this picks one of the six rows
            // of posCombination.
            int posSelected = Random.Range(0, 6);
            int[] ans = new int[2];
            for (int i = 0; i < 3; i++)
            {
                switch (posCombination[posSelected, i])
                {
                    case 0:
                        ansNum = i;
                        break;
                    case 1:
                        ans[0] = i;
                        break;
                    case 2:
                        ans[1] = i;
                        break;
                }
            }

            answerNames = new string[3];
            ansObj = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "Foldpaper/Prefabs/Choices/" + nextQuestion["name"] + "-ans" ) as GameObject;
            ansObj = Instantiate(ansObj, new Vector3(0.0f, 0.0f, -1.0f), Quaternion.identity);
            // SetParent with false keeps (0, 0, -1) as the local position on the button; the
            // object is then scaled 90 times on every axis.
            ansObj.transform.SetParent(gameAnsBtnManager.ansBtns[ansNum].transform, false);
            ansObj.transform.localScale = new Vector3(ansObj.transform.localScale.x * 90f, ansObj.transform.localScale.y * 90f, ansObj.transform.localScale.z * 90f);
            answerNames[ansNum] = nextQuestion["name"] + "-ans";

            // The two wrong prefabs end in "-1" and "-2" and go to the buttons stored in ans.
            for (int i = 0; i < 2; i++)
            {
                int nn = i + 1;
                choiceObj[i] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "Foldpaper/Prefabs/Choices/" + nextQuestion["name"] + "-" + nn, typeof(GameObject)) as GameObject;
                choiceObj[i] = Instantiate(choiceObj[i], new Vector3(0.0f, 0.0f, -1.0f), Quaternion.identity);
                choiceObj[i].transform.SetParent(gameAnsBtnManager.ansBtns[ans[i]].transform, false);
                choiceObj[i].transform.localScale = new Vector3(choiceObj[i].transform.localScale.x * 90f, choiceObj[i].transform.localScale.y * 90f, choiceObj[i].transform.localScale.z * 90f);
                answerNames[ans[i]] = nextQuestion["name"] + "-" + nn;
            }

            // This runs after the prefabs are parented. Every transform under gameUICanvas
            // therefore lands on the GameUI layer, including the new prefabs when the buttons sit
            // inside that canvas.
            foreach (Transform child in gameUICanvas.transform.GetComponentsInChildren<Transform>())
            {
                child.gameObject.layer = LayerMask.NameToLayer("GameUI");
            }
        }

        private void SetObjectColor()
        {
            ChangeColor(System.Convert.ToInt32(nextQuestion["sortingnum"]));

            // Searches the whole scene for the "quad" tag on every call, not only the objects of
            // this question.
            GameObject[] quadobj = GameObject.FindGameObjectsWithTag("quad");
            foreach (GameObject quad in quadobj)
            {
                quad.GetComponent<MeshRenderer>().material.color = quadColor;
            }
        }

        private void ChangePlaneColor()
        {
            // Each call divides red, green and blue of every renderer under the plane by 1.2, so a
            // channel of 244 becomes about 203. The three-value Color constructor also resets
            // alpha to 1.
            foreach (Transform child in plane.transform.GetComponentsInChildren<Transform>())
            {
                if (child.GetComponent<MeshRenderer>() != null)
                {
                    var m = child.GetComponent<MeshRenderer>();
                    m.material.color = new Color(m.material.color.r / 1.2f, m.material.color.g / 1.2f, m.material.color.b / 1.2f);
                }
            }
        }

        private void ChangeColor(int sortingNum)
        {
            // Bands of twenty: 0 to 19 gives index 0, 45 gives index 2, and anything from 80 up
            // gives index 4. Negative numbers also fall into index 0.
            if (sortingNum <= 19)
                quadColor = quadColors[0];
            else if (sortingNum <= 39)
                quadColor = quadColors[1];
            else if (sortingNum <= 59)
                quadColor = quadColors[2];
            else if (sortingNum <= 79)
                quadColor = quadColors[3];
            else
                quadColor = quadColors[4];
        }

        public void OnClickAnswerBtn(int n)
        {
            // answering comes from the base class; while it is set, further clicks are ignored.
            if (!answering)
            {
                OnClickAnswer();

                // Clearing both flags leaves isAnimating, which StartAnimation sets, as the only
                // turn Update applies.
                isFlipping = false;
                isBack = false;
                selectedAns = n;
                gameAnsBtnManager.SelectBtn(selectedAns);
                StartCoroutine(ShowAns());
            }
        }

        IEnumerator ShowAns()
        {
            // Removes the question's "Line" child before the fold plays.
            var line = questionObj.transform.Find("Line").gameObject;
            Destroy(line);
            StopCoroutine(ansAnimCoroutine);
            // Snaps the plane to the start rotation, so the fold begins from the same pose
            // wherever the flip loop was interrupted.
            plane.transform.rotation = Quaternion.Euler(ox, oy, oz);
            StartCoroutine(StartAnimation());
            
            // The answer is sent after one second, while StartAnimation, which lasts 1.5 seconds
            // in all, is still running.
            yield return new WaitForSeconds(1f);
            yield return SubmitAnswer(selectedAns == ansNum, answerNames[selectedAns]);
        }

        /// <summary>
        /// Timeline: turning starts at once, the sound plays at 0.1 s, the plane darkens at 0.28 s,
        /// the quad colour is reapplied at 0.98 s, and turning stops at 1.5 s.
        /// </summary>
        IEnumerator StartAnimation()
        {
            isAnimating = true;

            yield return new WaitForSeconds(0.1f);

            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_FOLDPAPER, false);

            yield return new WaitForSeconds(0.18f);
            ChangePlaneColor();

            yield return new WaitForSeconds(0.7f);
            SetObjectColor();

            yield return new WaitForSeconds(0.52f);
            isAnimating = false;
        }

        /// <summary>
        /// One cycle lasts 3.8 seconds: 0.2 s toward the target, 0.1 s back, 0.1 s toward it again,
        /// 0.4 s back, then 3 s at rest. The loop never ends on its own; only StopCoroutine ends
        /// it.
        /// </summary>
        IEnumerator FlipAnimation()
        {
            while (true)
            {
                // animation
                isFlipping = true;
                yield return new WaitForSeconds(0.2f);

                // back to original position
                isFlipping = false;
                isBack = true;
                yield return new WaitForSeconds(0.1f);
                isBack = false;

                // animation
                isFlipping = true;
                yield return new WaitForSeconds(0.1f);

                // back to original position
                isFlipping = false;
                isBack = true;
                yield return new WaitForSeconds(0.4f);

                // stop
                isBack = false;

                // wait
                yield return new WaitForSeconds(3f);
            }
        }


        void CleanUp()
        {
            // Removes the previous question object and all three choice objects; LoadQuestion
            // calls this before creating the new ones.
            Destroy(questionObj);
            Destroy(ansObj);
            Destroy(choiceObj[0]);
            Destroy(choiceObj[1]);
        }
    }
}

/*
 * Runs a three-choice round built from a question model and three choice panels. LoadQuestion
 * clears the previous round and calls ShakeAnswer to pick the correct slot and build the panels.
 * It then splits the question model into one object per child and starts RotateOnLoad, which fades
 * the parts in and shows the assembled model; for the first question OnStartedGame starts it
 * instead. A button press goes through ToggleAnsButton and OnClickSubmitButton to Judge, which
 * turns the model round and reports whether the chosen slot is the correct one. Load coroutines
 * are kept in a list so a submit can stop the intro flip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Games.BackView
{
    public class BackViewController : IGameController
    {
        [SerializeField] GameAnsBtnManager gameAnsBtnManager = null;
        [SerializeField] Sprite wait;
        [SerializeField] Sprite selected;
        [SerializeField] Sprite unselected;

        GameObject MainObj;
        /// <summary>
        /// Index 0 to 2 of the button the player pressed; Judge compares it with ans and uses it to
        /// look up answerNames.
        /// </summary>
        int selectedAns;
        /// <summary>
        /// Index 0 to 2 of the correct slot, drawn in ShakeAnswer.
        /// </summary>
        int ans;
        /// <summary>
        /// Resource name with suffix -1, -2 or -3 for each slot; the -1 entry is the correct one,
        /// and the chosen entry is passed to SubmitAnswer.
        /// </summary>
        string[] answerNames;

        /// <summary>
        /// One object per child of the question model, each holding just that child; filled in
        /// LoadQuestion and reparented under MainObj by RotateOnLoad.
        /// </summary>
        List<GameObject> mainObjs = new List<GameObject>();
        int[,] choices = new int[,] { { 0, 1, 2 } };
        private readonly string QUESTIONS_PATH = "BackView/Prefabs/Questions/";
        private readonly string CHOICES_PATH = "BackView/Prefabs/Choices/";
        /// <summary>
        /// First holds the loaded prefabs, then the instances made from them; LoadQuestion destroys
        /// the previous round's instances.
        /// </summary>
        GameObject[] choicePanels = new GameObject[3];
        bool[] answer = new bool[3];
        /// <summary>
        /// Counts down once per RotateOnLoad run; while it is above zero the parts fade in one by
        /// one and the model flips.
        /// </summary>
        int animCnt = 3;
        /// <summary>
        /// Coroutines started for the load animation, all stopped at once by OnClickSubmitButton.
        /// </summary>
        List<Coroutine> coroutines = new List<Coroutine>();

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // Removes the previous round's panels and model before base.LoadQuestion and
            // ShakeAnswer build the new ones.
            Destroy(choicePanels[0]);
            Destroy(choicePanels[1]);
            Destroy(choicePanels[2]);
            Destroy(MainObj);
            base.LoadQuestion(question);

            ShakeAnswer();

            // The model is created turned 180 degrees about Y and kept inactive; RotateOnLoad
            // later resets the rotation to identity and shows it.
            MainObj = Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + QUESTIONS_PATH + question["name"]) as GameObject, Vector3.zero, Quaternion.Euler(0, 180, 0));
            MainObj.SetActive(false);
            MainObj.transform.SetParent(transform);
            MainObj.transform.position = new Vector3(0, 0.8f, 100);
            // x and y shrink by 1.75, so 2 becomes about 1.14; z is set to 1 rather than scaled.
            MainObj.transform.localScale = new Vector3(MainObj.transform.localScale.x / 1.75f, MainObj.transform.localScale.y / 1.75f, 1);

            int i = 0;
            mainObjs = new List<GameObject>();
            // One pass per child: each pass makes an object from MainObj and keeps only the child
            // at index i, so three children give three objects holding one part each.
            for (int j = 0; j < MainObj.transform.childCount; j++)
            {
                GameObject clone = ObjectCreator.Clone(MainObj);
                for (int k = 0; k < clone.transform.childCount; k++)
                {
                    if (k == i)
                    {
                        // The kept part's local z is doubled and its x scale is set to 10.
                        clone.transform.GetChild(k).transform.localPosition = new Vector3(clone.transform.GetChild(k).localPosition.x, clone.transform.GetChild(k).localPosition.y, clone.transform.GetChild(k).localPosition.z * 2);
                        clone.transform.GetChild(k).transform.localScale = new Vector3(10, clone.transform.GetChild(k).localScale.y, clone.transform.GetChild(k).localScale.z);
                    }
                    else
                    {
                        // Destroy is deferred to the end of the frame, so childCount and the child
                        // indices stay valid for the rest of this loop.
                        Destroy(clone.transform.GetChild(k).gameObject);
                    }
                }
                i++;
                mainObjs.Add(clone);
            }

            ObjectCreator.DestroyAllChild(MainObj);

            // For the first question the intro is started by OnStartedGame instead, so it runs
            // once per load.
            if (!isFirstQuestion)
            {
                this.coroutines.Add(StartCoroutine(this.RotateOnLoad()));
            }
            // Passes the correct slot to the button manager.
            gameAnsBtnManager.SetAnswerNum(this.ans);
        }

        public override void OnStartedGame()
        {
            base.OnStartedGame();
            this.coroutines.Add(StartCoroutine(this.RotateOnLoad()));

        }

        IEnumerator RotateOnLoad()
        {
            // Waiting for the end of the frame lets the deferred Destroy calls from LoadQuestion
            // finish, so GetChild(0) of each object is its single kept part.
            yield return new WaitForEndOfFrame();

            // Orders the parts by local z, ascending, so they appear lowest z first; the
            // difference is scaled by 10 and truncated, so z values 0.3 and 0.35 give 3.5 - 3.0 =
            // 0.5, cast to 0, and count as equal.
            mainObjs.Sort(delegate (GameObject a, GameObject b) { return (int)((a.transform.GetChild(0).localPosition.z * 10) - (b.transform.GetChild(0).localPosition.z * 10)); });

            if (animCnt > 0)
            {
                for (int i = 0; i < mainObjs.Count; i++)
                {
                    AudioManager.Instance.PlaySE(Const.AudioName.SE_BACKVIEW_SHUTSUGEN);

                    mainObjs[i].SetActive(true);
                    // Each part starts on a transparent shader at alpha 0, scales up from 0.7 and
                    // fades to full alpha over 0.25 s; ChangeShaderType then puts it on the opaque
                    // bumped shader.
                    mainObjs[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.shader = Shader.Find("Legacy Shaders/Transparent/Diffuse");
                    mainObjs[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = new Color(1, 1, 1, 0);
                    iTween.ScaleFrom(mainObjs[i].gameObject, iTween.Hash("x", 0.7f, "y", 0.7f, "time", 0.25f, "easetype", iTween.EaseType.easeOutCubic));
                    iTween.ColorTo(mainObjs[i].transform.GetChild(0).gameObject, iTween.Hash("a", 1, "time", 0.25f, "easetype", iTween.EaseType.easeOutCubic));

                    yield return new WaitForSeconds(0.25f);
                    StartCoroutine(this.ChangeShaderType(mainObjs[i].transform.GetChild(0).GetComponent<MeshRenderer>(), 0));
                }

                // Extra 0.25 s pause after the last part before the model is shown.
                yield return new WaitForSeconds(0.25f);
            }
            else
            {
                for (int i = 0; i < mainObjs.Count; i++)
                {
                    mainObjs[i].SetActive(true);
                }
            }

            // Resetting to identity undoes the 180-degree turn given at creation; activating
            // MainObj here is what releases Judge's WaitUntil.
            MainObj.transform.rotation = Quaternion.Euler(0, 0, 0);
            MainObj.SetActive(true);

            for (int i = 0; i < mainObjs.Count; i++)
            {
                // The parts move under MainObj so that the rotations in FlipAnimation and Judge
                // turn them together.
                mainObjs[i].transform.SetParent(MainObj.transform);
                mainObjs[i].transform.localScale = Vector3.one;
            }

            // Once the player has answered, the flip is skipped so it does not fight Judge's spin.
            if (animCnt > 0 && !answering)
            {
                this.coroutines.Add(StartCoroutine(this.FlipAnimation()));
            }
            // Decremented after the checks, so the first three loads run the full intro and later
            // loads skip it.
            animCnt--;

            yield break;
        }

        IEnumerator ChangeShaderType(MeshRenderer meshRenderer, float wait)
        {
            // wait is in seconds; RotateOnLoad passes 0, which still defers the shader switch by a
            // frame.
            yield return new WaitForSeconds(wait);

            meshRenderer.material.shader = Shader.Find("Legacy Shaders/Bumped Diffuse");
            meshRenderer.material.color = new Color(1, 1, 1, 1);
        }

        IEnumerator FlipAnimation()
        {
            float time = 0.15f;
            // Rocks the model 30 degrees and back twice, at 0.15 s per leg and 0.6 s in all,
            // ending at the starting angle y.
            float y = MainObj.transform.eulerAngles.y;
            iTween.RotateTo(MainObj, iTween.Hash("y", y + 30, "time", time, "easetype", iTween.EaseType.linear));
            yield return new WaitForSeconds(time);
            iTween.RotateTo(MainObj, iTween.Hash("y", y, "time", time, "easetype", iTween.EaseType.linear));
            yield return new WaitForSeconds(time);
            iTween.RotateTo(MainObj, iTween.Hash("y", y + 30, "time", time, "easetype", iTween.EaseType.linear));
            yield return new WaitForSeconds(time);
            iTween.RotateTo(MainObj, iTween.Hash("y", y, "time", time, "easetype", iTween.EaseType.linear));
            yield return new WaitForSeconds(time);
            yield break;
        }

        void ShakeAnswer()
        {
            // Random.Range with ints excludes the upper bound, so n is 0, 1 or 2 with equal
            // chance.
            int n = Random.Range(0, 3);
            ans = n;

            for (int i = 0; i < 3; i++)
            {
                if (n == i)
                {
                    answer[i] = true;
                }
                else
                {
                    answer[i] = false;
                }
            }

            // True with chance one in three; it decides which wrong slot gets -2 and which gets
            // -3.
            bool isSame = 0 == Random.Range(0, 3);
            int k = 0;
            answerNames = new string[3];
            // The correct slot gets the -1 panel and the two wrong slots get -2 and -3 in slot
            // order; for example ans = 1 with isSame false gives slot 0 -3, slot 1 -1, slot 2 -2,
            // while isSame true gives slot 0 -2 and slot 2 -3.
            for (int i = 0; i < 3; i++)
            {
                if (!answer[i])
                {
                    if (isSame)
                    {
                        if (k == 0)
                        {
                            choicePanels[i] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + CHOICES_PATH + nextQuestion["name"] + "-2") as GameObject;
                            answerNames[i] = nextQuestion["name"] + "-2";
                        }
                        else
                        {
                            choicePanels[i] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + CHOICES_PATH + nextQuestion["name"] + "-3") as GameObject;
                            answerNames[i] = nextQuestion["name"] + "-3";
                        }
                        k++;
                    }
                    else
                    {
                        if (k == 0)
                        {
                            choicePanels[i] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + CHOICES_PATH + nextQuestion["name"] + "-3") as GameObject;
                            answerNames[i] = nextQuestion["name"] + "-3";
                        }
                        else
                        {
                            choicePanels[i] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + CHOICES_PATH + nextQuestion["name"] + "-2") as GameObject;
                            answerNames[i] = nextQuestion["name"] + "-2";
                        }
                        k++;
                    }

                }
                else
                {
                    choicePanels[i] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + CHOICES_PATH + nextQuestion["name"] + "-1") as GameObject;
                    answerNames[i] = nextQuestion["name"] + "-1";
                }
            }

            // Replaces each loaded prefab with an instance of it.
            choicePanels[0] = Instantiate(choicePanels[0], new Vector3(0, 0, -100), Quaternion.Euler(0, 0, 0));
            choicePanels[1] = Instantiate(choicePanels[1], new Vector3(0, 0, -100), Quaternion.Euler(0, 0, 0));
            choicePanels[2] = Instantiate(choicePanels[2], new Vector3(0, 0, -100), Quaternion.Euler(0, 0, 0));

            // With worldPositionStays false, the panel keeps (0, 0, -100) as its local position
            // under its button.
            choicePanels[0].transform.SetParent(gameAnsBtnManager.ansBtns[0].transform, false);
            choicePanels[1].transform.SetParent(gameAnsBtnManager.ansBtns[1].transform, false);
            choicePanels[2].transform.SetParent(gameAnsBtnManager.ansBtns[2].transform, false);

            float c_x = 0;
            float c_y = 0;

            for (int i = 0; i < choicePanels.Length; i++)
            {
                // Panel x and y scale grow fivefold, z scale is set to 1, and each child's local z
                // is multiplied by 30, so a child at z 0.1 ends at 3.
                c_x = choicePanels[i].transform.localScale.x * 5;
                c_y = choicePanels[i].transform.localScale.y * 5;
                choicePanels[i].transform.localScale = new Vector3(c_x, c_y, 1);
                for (int j = 0; j < choicePanels[i].transform.childCount; j++)
                {
                    Transform child = choicePanels[i].transform.GetChild(j).transform;
                    child.localPosition = new Vector3(child.localPosition.x, child.localPosition.y, child.localPosition.z * 30);
                }
            }
        }

        /// <summary>
        /// プレイヤーの選択したものを保存
        /// </summary>
        public void ToggleAnsButton(int n)
        {
            // Choosing a button submits at once; this path has no separate confirm step.
            this.OnClickAnswer();
            this.selectedAns = n;

            gameAnsBtnManager.SelectBtn(n);

            OnClickSubmitButton();
        }

        public void OnClickSubmitButton()
        {
            // If the load's flip is still running, its coroutines and tween are stopped and the
            // rotation is reset, so Judge starts from a known angle.
            if (this.MainObj.GetComponent<iTween>() != null)
            {
                foreach (var item in coroutines)
                {
                    StopCoroutine(item);
                }
                Destroy(this.MainObj.GetComponent<iTween>());
                MainObj.transform.rotation = Quaternion.Euler(0, 0, 0);
            }
            StartCoroutine(Judge());
        }

        IEnumerator Judge()
        {
            // An answer given while the clones are still fading in waits until RotateOnLoad has
            // reset the rotation and shown the object.
            yield return new WaitUntil(() => MainObj.activeSelf);
            var y = MainObj.transform.eulerAngles.y;
            // The three turns add -40, +250 and -30 degrees, a net 180 over 1.3 s, so the model
            // ends half a turn from the angle Judge found it at.
            iTween.RotateAdd(MainObj, iTween.Hash("y", -40, "time", 0.4f, "easetype", iTween.EaseType.easeOutCubic));
            yield return new WaitForSeconds(0.4f);
            AudioManager.Instance.PlaySE(Const.AudioName.SE_BACKVIEW_KAITEN);
            iTween.RotateAdd(MainObj, iTween.Hash("y", 250, "time", 0.6f, "easetype", iTween.EaseType.easeOutQuad));
            yield return new WaitForSeconds(0.6f);
            iTween.RotateAdd(MainObj, iTween.Hash("y", -30, "time", 0.3f, "easetype", iTween.EaseType.easeInCubic));
            yield return new WaitForSeconds(0.3f);
            // The answer counts as correct when the chosen slot equals ans, and the chosen slot's
            // resource name is passed along with the result.
            yield return SubmitAnswer(this.selectedAns == this.ans, answerNames[selectedAns]);
            yield break;
        }
    }
}

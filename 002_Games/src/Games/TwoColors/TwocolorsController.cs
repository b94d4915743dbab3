/*
 * Runs one cross-section puzzle round. A two-colored solid built from an upper and a lower prefab
 * is shown, a cutter animation slices it horizontally or vertically, and three answer buttons each
 * show a flattened lower-half face, one of which matches. LoadQuestion tears down the previous
 * round's objects, picks a random color pair and a random button layout, then builds the spinning
 * reference units, the question solid and the three choices. The fields q1, isHorizontal, ansNum
 * and answerNames that it sets are read later by PlayCutSound, ShowAns and the answer check, so it
 * must run before them. Dragging rotates the solid only while the hint toggle is on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Games.TwoColors
{
    public class TwocolorsController : IGameController
    {
        [SerializeField] GameAnsBtnManager gameAnsBtnManager;

        [SerializeField] GameObject unitRoom;
        [SerializeField] GameObject questionRoom;
        /// <summary>
        /// The two reference units beside the question, index 0 upper and 1 lower, both turned by
        /// ExhibitUnitObj.
        /// </summary>
        GameObject[] unitObj = new GameObject[2];
        /// <summary>
        /// Indexed by the color numbers 0 to 2 taken from colorCombination, so at least three
        /// materials are needed.
        /// </summary>
        [SerializeField] Material[] cubeMaterial;
        [SerializeField] Canvas hintCanvas;
        /// <summary>
        /// Handle of the running ExhibitUnitObj loop, kept so the next LoadQuestion can stop it
        /// before starting another.
        /// </summary>
        Coroutine spinner;


        /// <summary>
        /// Every ordered pair of two different colors out of 0, 1 and 2: column 0 is the upper
        /// color and column 1 the lower, so the two halves never share a color.
        /// </summary>
        int[,] colorCombination = new int[6, 2]
        {
            {0, 1}, {1, 2}, {0, 2}, {1, 0}, {2, 1}, {2, 0}
        };
        /// <summary>
        /// Used both as the spawn point of the question pieces and as the pivot for drag rotation.
        /// </summary>
        Vector3 questionObjInitPos = new Vector3(0f, 0f, 0f);
        bool isHorizontal;
        /// <summary>
        /// q1 is the question's yaw about Y, also used for the cutter; q2 is a fixed 9 degree tilt
        /// about X that is applied to questionRoom when the cut plays.
        /// </summary>
        Quaternion q1, q2;

        int ansNum;
        /// <summary>
        /// Each row maps a button slot (column) to a role: 0 is the correct answer, 1 the first
        /// wrong choice and 2 the second. Role 0 sits in a different column in each row, so the
        /// answer can land on any of the three buttons.
        /// </summary>
        int[,] posCombination = new int[3, 3]
        {
            { 0, 1, 2}, { 1, 0, 2}, { 1, 2, 0}
        };
        GameObject[] choiceObj = new GameObject[2];
        GameObject upperObj;
        GameObject lowerObj;
        GameObject cutterObj;
        GameObject ansObj;

        //HINT
        bool isShowingHint;
        /// <summary>
        /// Last pointer x seen by RotateCubes, so each drag event turns by the movement since the
        /// previous event.
        /// </summary>
        float xOldPosition;

        /// <summary>
        /// Choice names by button slot, filled in LoadQuestion and read when the selected slot is
        /// submitted.
        /// </summary>
        string[] answerNames;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            List<object> units = question["unit"] as List<object>; //0が上のユニット、1が下のユニット
            // Upper and lower unit ids as strings, used to build the unit prefab paths below; at
            // least two entries are needed.
            string[] unit = new string[units.Count];
            for (int i = 0; i < units.Count; i++)
            {
                unit = new string[units.Count];
                for (int j = 0; j < units.Count; j++)
                {
                    unit[j] = System.Convert.ToString(units[j]);
                }
            }
            // Kept in a field because PlayCutSound reads the cut direction after this method
            // returns.
            isHorizontal = (bool)question["isHorizontal"];
            int yRotation = System.Convert.ToInt16(question["yRotation"]);
            // Each new question starts with drag rotation off until Hint is pressed.
            isShowingHint = false;
            //初期化
            Destroy(unitObj[0]);
            Destroy(unitObj[1]);
            Destroy(upperObj);
            Destroy(lowerObj);
            Destroy(ansObj);
            Destroy(choiceObj[0]);
            Destroy(choiceObj[1]);
            Destroy(cutterObj);
            // Clears the tilt from the previous cut and any drag rotation so the new solid starts
            // upright.
            questionRoom.transform.rotation = Quaternion.identity;
            //上の段と下の段の回転
            q1 = Quaternion.AngleAxis(yRotation, new Vector3(0, 1, 0));
            q2 = Quaternion.AngleAxis(9, new Vector3(1, 0, 0));

            //上下の段の色 0, 1, 2で記録 上段を0番目に、下段を1番目に格納
            int[] colorCombine = new int[2];
            // Range with int bounds excludes the upper bound, so r is 0 to 5, one row of
            // colorCombination.
            int r = UnityEngine.Random.Range(0, 6);
            colorCombine[0] = colorCombination[r, 0];
            colorCombine[1] = colorCombination[r, 1];

            //問題にあるユニットを作成
            for (int i = 0; i < 2; i++)
            {
                // Units go to x -183 and y 55 for the upper or -55 for the lower, tilted 45
                // degrees back. SetParent is called with worldPositionStays false, so these values
                // end up as positions inside unitRoom, and the prefab scale is then multiplied by
                // 25.
                unitObj[i] = Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "TwoColors/Prefabs/" + "Base" + "/unit_" + unit[i]),
                    new Vector3(-183, i == 0 ? 55 : -55, 0f),
                    Quaternion.Euler(-45, 0, 0)
                ) as GameObject;
                ApplyColor(unitObj[i], colorCombine[i]);
                unitObj[i].transform.SetParent(unitRoom.transform, false);
                unitObj[i].transform.localScale *= 25;
            }
            // GetComponentsInChildren includes the root itself, so every object in both units
            // moves to the Water layer.
            Transform[] children = unitObj[0].transform.GetComponentsInChildren<Transform>();
            foreach (Transform t in children)
            {
                t.gameObject.layer = LayerMask.NameToLayer("Water");
            }
            Transform[] children2 = unitObj[1].transform.GetComponentsInChildren<Transform>();
            foreach (Transform t in children2)
            {
                t.gameObject.layer = LayerMask.NameToLayer("Water");
            }

            //左上
            upperObj = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "TwoColors/Prefabs/" + question["name"] + "_upper", typeof(GameObject)) as GameObject;
            //左下
            GameObject lowerObjOrigin = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "TwoColors/Prefabs/" + question["name"] + "_lower", typeof(GameObject)) as GameObject;
            // upperObj first holds the loaded prefab and is then replaced by its instance.
            // lowerObjOrigin keeps the lower prefab so it can be instantiated again for the
            // correct choice.
            upperObj = Instantiate(upperObj, questionObjInitPos, q1);
            lowerObj = Instantiate(lowerObjOrigin, questionObjInitPos, q1);
            // SetParent without a second argument keeps the world pose, so later turns of
            // questionRoom move both pieces together.
            upperObj.transform.SetParent(questionRoom.transform);
            lowerObj.transform.SetParent(questionRoom.transform);
            int lv = System.Convert.ToInt32(question["level"]);
            // Higher levels shrink the solid slightly: level 10 gives 1 - 0.05 = 0.95, and level
            // 50 gives 0.75.
            upperObj.transform.localScale *= 1 - 0.05f * lv / 10f;
            lowerObj.transform.localScale *= 1 - 0.05f * lv / 10f;
            // Both halves get the same pair, so their colored children match the upper and lower
            // reference units.
            ApplyTwoColors(upperObj, colorCombine);
            ApplyTwoColors(lowerObj, colorCombine);

            //選択肢のボタンの選択
            int r2 = UnityEngine.Random.Range(0, 3);
            int[] notAns = new int[2];
            // Example: r2 = 1 reads row {1, 0, 2}, so slot 0 gets the first wrong choice, slot 1
            // becomes ansNum and slot 2 gets the second wrong choice.
            for (int i = 0; i < 3; i++) //正解と下の段の面を書いた選択肢の位置
            {
                switch (posCombination[r2, i])
                {
                    case 0:
                        ansNum = i;
                        break;
                    case 1:
                        notAns[0] = i;
                        break;
                    case 2:
                        notAns[1] = i;
                        break;
                }
            }

            answerNames = new string[3];
            //正解の選択肢
            ansObj = Instantiate(lowerObjOrigin, new Vector3(0, 0, -1), Quaternion.identity);
            // The correct choice is another copy of the question's lower prefab. It is parented to
            // the button with worldPositionStays false, so (0, 0, -1) is a local offset, and
            // ShowSection then flattens it into the cut face.
            ansObj.transform.SetParent(gameAnsBtnManager.ansBtns[ansNum].transform, false);
            ShowSection(ansObj, colorCombine, isHorizontal);
            answerNames[ansNum] = question["name"].ToString();

            //正解でない選択肢 2つ書く
            GameObject[] otherObj = new GameObject[2];
            for (int i = 0; i < 2; i++)
            {
                // Wrong choices come from the first two names in the question's choice list. Each
                // is loaded as its _lower prefab and cut with the same colors and direction as the
                // answer.
                List<object> anss = question["choice"] as List<object>;
                otherObj[i] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "TwoColors/Prefabs/" + anss[i].ToString() + "_lower", typeof(GameObject)) as GameObject;
                choiceObj[i] = Instantiate(otherObj[i], new Vector3(0, 0, -1), Quaternion.identity);
                choiceObj[i].transform.SetParent(gameAnsBtnManager.ansBtns[notAns[i]].transform, false);
                ShowSection(choiceObj[i], colorCombine, (bool)question["isHorizontal"]);
                answerNames[notAns[i]] = anss[i].ToString();
            }

            //カッター音
            if (!isFirstQuestion)
            {
                // The first question's cut is started by OnStartedGame.
                StartCoroutine(PlayCutSound());
            }

            //手に持ったやつの回転
            if (spinner != null) StopCoroutine(spinner);
            // Stopping the old loop first leaves a single spinner, so the units keep a constant
            // rate instead of speeding up with each question.
            spinner = StartCoroutine(ExhibitUnitObj());
            // Passed only after the switch above has fixed ansNum.
            gameAnsBtnManager.SetAnswerNum(ansNum);
        }

        public override void OnStartedGame()
        {
            base.OnStartedGame();
            StartCoroutine(PlayCutSound());
        }

        /// <summary>
        /// Spawns the cutter beside the solid, tilts questionRoom by q2 and slides the cutter
        /// through: after a 1 second delay it moves over 1.5 seconds to local -2.25 on x for a
        /// horizontal cut, or on y for a vertical one. The sound fires at 1.2 seconds, 0.2 seconds
        /// into the slide, and the cutter is destroyed at 2.5 seconds, when the slide ends.
        /// </summary>
        IEnumerator PlayCutSound()
        {
            //カッター
            if (isHorizontal)
            {
                cutterObj = Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "TwoColors/Prefabs/" + "Cutter"),
                    new Vector3(4, 0, 0) + questionObjInitPos, Quaternion.identity) as GameObject;
                cutterObj.transform.SetParent(questionRoom.transform);
                questionRoom.transform.rotation = q2;
                Hashtable cutHash = new Hashtable();
                cutHash.Add("x", -2.25f);
                cutHash.Add("islocal", true);
                cutHash.Add("time", 1.5f);
                cutHash.Add("delay", 1f);
                iTween.MoveTo(cutterObj, cutHash);
            }
            else
            {
                // For a vertical cut the blade is turned 90 degrees about Z on top of the question
                // yaw and starts 2 units above the solid instead of 4 units to the side.
                Quaternion q4 = q1 * Quaternion.AngleAxis(90, new Vector3(0, 0, 1));
                cutterObj = Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "TwoColors/Prefabs/" + "Cutter"),
                    new Vector3(0, 2, 0) + questionObjInitPos, q4) as GameObject;
                cutterObj.transform.SetParent(questionRoom.transform);
                questionRoom.transform.rotation = q2;
                Hashtable cutHash = new Hashtable();
                cutHash.Add("y", -2.25f);
                cutHash.Add("islocal", true);
                cutHash.Add("time", 1.5f);
                cutHash.Add("delay", 1f);
                iTween.MoveTo(cutterObj, cutHash);
            }
            //カッターの下降待ち
            yield return new WaitForSeconds(1.2f);
            AudioManager.Instance.PlaySE(Const.AudioName.SE_CUT, false);
            //カットが終わるまで待つ
            yield return new WaitForSeconds(1.3f);
            // cutterObj is also destroyed at the start of LoadQuestion, which covers a new
            // question arriving before this point.
            Destroy(cutterObj);
        }

        /// <summary>
        /// Sets the material on each direct child's MeshRenderer; the root itself is not recolored,
        /// and each child needs a MeshRenderer.
        /// </summary>
        void ApplyColor(GameObject obj, int colorNum)
        {
            Transform children = obj.transform;
            foreach (Transform t in children)
            {
                t.gameObject.GetComponent<MeshRenderer>().material = cubeMaterial[colorNum];
            }
        }

        /// <summary>
        /// Gives the first child not named outline colorNum[0] and the next colorNum[1], so the
        /// object may have at most two such children. Each of them is colored through ApplyColor,
        /// which reaches its own children.
        /// </summary>
        void ApplyTwoColors(GameObject obj, int[] colorNum)
        {
            Transform children = obj.transform;
            int k = 0;
            foreach (Transform t in children)
            {
                if (t.gameObject.name != "outline")
                {
                    ApplyColor(t.gameObject, colorNum[k]);
                    k++;
                }
            }
        }

        /// <summary>
        /// Turns a lower piece into the face seen on an answer button. The outline is hidden, every
        /// grandchild past the cut plane is hidden, and the object is then squashed flat along the
        /// cut axis, turned toward the viewer and recolored.
        /// </summary>
        void ShowSection(GameObject lowerObj, int[] colorNum, bool isHorizontal)
        {
            Transform children = lowerObj.transform;
            if (isHorizontal)
            {
                //隠す面
                //半分以下
                foreach (Transform t in children)
                {
                    if (t.gameObject.name == "outline")
                    {
                        t.gameObject.SetActive(false);
                        continue;
                    }
                    // Adds the child's and grandchild's local offsets. With child y -0.5 and
                    // grandchild y -0.5 the sum is -1.0, below -0.75, so that grandchild is
                    // hidden; with grandchild y 0 the sum is -0.5 and it stays.
                    float superY = t.localPosition.y;
                    foreach (Transform t2 in t)
                    {
                        if (t2.localPosition.y + superY < -0.75f)
                        {
                            t2.gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                //隠す面
                //半分以下
                foreach (Transform t in children)
                {
                    if (t.gameObject.name == "outline")
                    {
                        t.gameObject.SetActive(false);
                        continue;
                    }
                    // Same test as above, along x for a vertical cut.
                    float superX = t.localPosition.x;
                    foreach (Transform t2 in t)
                    {
                        if (t2.localPosition.x + superX < -0.75f)
                        {
                            t2.gameObject.SetActive(false);
                        }
                    }
                }
            }
            if (isHorizontal)
            {
                // Scale 0.1 on y flattens the piece to its face, and the -90 degree turn about X
                // lays that face toward the viewer. Yaws above 180 get an extra half turn about Y.
                lowerObj.transform.localScale = new Vector3(50f, 0.1f, 50f);
                lowerObj.transform.Rotate(new Vector3(-90f, 0, 0));
                if (System.Convert.ToInt16(nextQuestion["yRotation"]) > 180)
                {
                    lowerObj.transform.Rotate(new Vector3(0, 180, 0));
                }
            }
            else
            {
                // Scale 0.1 on x flattens the piece, and a 90 degree turn about Y brings the face
                // forward.
                lowerObj.transform.localScale = new Vector3(0.1f, 50f, 50f);
                lowerObj.transform.Rotate(new Vector3(0, 90f, 0));
            }
            ApplyTwoColors(lowerObj, colorNum);
        }

        /// <summary>
        /// Turns both units 1 degree about world up every 0.05 seconds, about 20 degrees per
        /// second. The loop never ends on its own and is stopped through spinner.
        /// </summary>
        IEnumerator ExhibitUnitObj()
        {
            while (true)
            {
                unitObj[0].transform.Rotate(Vector3.up, 1, Space.World);
                unitObj[1].transform.Rotate(Vector3.up, 1, Space.World);
                yield return new WaitForSeconds(0.05f);
            }
        }

        /// <summary>
        /// Takes a button slot, marks the answer as given, highlights the button and plays the
        /// reveal in ShowAns.
        /// </summary>
        public void ToggleAns(int buttonNum)
        {
            OnClickAnswer();
            gameAnsBtnManager.SelectBtn(buttonNum);
            StartCoroutine(ShowAns(buttonNum));
        }

        /// <summary>
        /// Each call spawns a new turn-gesture hint and flips isShowingHint, so a second call turns
        /// drag rotation off again.
        /// </summary>
        public override void Hint()
        {
            base.Hint();
            GameObject hintObj = Instantiate(Resources.Load(Const.DirPath.LOCAL_DIR_PATH + "Prefabs/GestureHint"),
                new Vector3(50f, -50f, 0),
                Quaternion.identity
            ) as GameObject;
            hintObj.transform.SetParent(hintCanvas.transform, false);
            GestureHint gestureHint = hintObj.GetComponent<GestureHint>();
            StartCoroutine(gestureHint.StartHint(GestureTypes.Turn, 50f, 0f));
            isShowingHint = !isShowingHint;
        }

        /// <summary>
        /// Works only while the hint is on. A press stores the pointer x, and each drag turns
        /// questionRoom about upperObj's up axis through the origin by 0.35 degrees per pixel.
        /// diffX is old minus new, so moving 20 pixels left turns by +7 degrees.
        /// </summary>
        public void RotateCubes(Event ev)
        {
            if (isShowingHint)
            {

                if (ev.type == EventType.MouseDown)
                {
                    xOldPosition = ev.mousePosition.x;
                }
                if (ev.type == EventType.MouseDrag)
                {
                    float speedX = 0.35f;
                    float diffX = xOldPosition - ev.mousePosition.x;
                    questionRoom.transform.RotateAround(questionObjInitPos, upperObj.transform.up, diffX * speedX);

                    xOldPosition = ev.mousePosition.x;
                }
            }
        }

        private void OnGUI()
        {
            // Unity may call OnGUI several times per frame, once per event, so RotateCubes sees
            // every press and drag.
            Event ev = Event.current;
            RotateCubes(ev);
        }

        /// <summary>
        /// Slides the two halves apart along world x over 2 seconds to show the cut. After 0.5
        /// seconds it submits whether the chosen slot equals ansNum, together with that slot's
        /// name.
        /// </summary>
        IEnumerator ShowAns(int selectedAns)
        {
            //縦回転の時にyRotationが45ならば
            if (!(bool)nextQuestion["isHorizontal"] && System.Convert.ToInt16(nextQuestion["yRotation"]) == 45)
            {
                // In this case the directions are swapped: the upper half goes to x 3 and the
                // lower to -0.7.
                iTween.MoveTo(upperObj, iTween.Hash("x", 3f, "time", 2f));
                iTween.MoveTo(lowerObj, iTween.Hash("x", -0.7f, "time", 2f));
            }
            else
            {
                iTween.MoveTo(upperObj, iTween.Hash("x", -0.7f, "time", 2f));
                iTween.MoveTo(lowerObj, iTween.Hash("x", 3f, "time", 2f));
            }
            yield return new WaitForSeconds(0.5f);
            //選択肢の位置は何番目が正解か と一致しているはずなので、同じ配列で見て選択肢名を取ってくる
            yield return SubmitAnswer(selectedAns == ansNum, answerNames[selectedAns]);
        }
    }
}

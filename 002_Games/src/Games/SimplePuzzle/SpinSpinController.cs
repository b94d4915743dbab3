/*
 * Runs a spinning-object puzzle round. A question prefab is instantiated and split into answer
 * parts and other parts, and three choice models are placed under the answer buttons, with the
 * correct one in a random slot. LoadQuestion clears the previous round, builds the new one and
 * passes the correct slot to the button manager. A tap zeroes the answer parts' alpha, and Update
 * then spins the prefab around the stick, fading answer parts in and other parts out. When the
 * time is up it restores the colors and submits the chosen answer. Load must run before the first
 * question, because it creates the part lists that InitParts fills.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Games.SimplePuzzle
{
    public class SpinSpinController : IGameController
    {
        [SerializeField]
        private Material ansMaterial;

        [SerializeField]
        private Material questionMaterial;

        [SerializeField]
        private Material normalMaterial; 

        [SerializeField]
        private GameObject stick;

        [SerializeField]
        private GameAnsBtnManager gameAnsBtnManager;

        public float spinTime = 2f;
        /// <summary>
        /// Per-frame rotation step. It is doubled when applied and grows by 10% each frame; Update
        /// sets it back to 2 when a spin ends, so the next spin starts slowly again.
        /// </summary>
        private float spinAngle = 2f;
        public float AnsSpeed;
        
        private float startTime; // 記録開始のための変数
        
        /// <summary>
        /// One flag per choice slot; ShakeAnswer sets exactly one of them to true.
        /// </summary>
        private bool[] answer = new bool[3];
        private int ansNumber;
        /// <summary>
        /// Index of the next bucket in ansPartsObj; CleanUp also uses it as the number of buckets
        /// to clear.
        /// </summary>
        private int partsNumber;
        
        /// <summary>
        /// Holds the three choice instances, each parented to the answer button with the same
        /// index.
        /// </summary>
        private GameObject[] choiceSpinObj = new GameObject[3];
        private Color[] partsColors = { ColorPalatte.Yellow, ColorPalatte.DarkGreen, ColorPalatte.LightBlue, ColorPalatte.DarkRed,ColorPalatte.Purple,ColorPalatte.Pink,
                                        ColorPalatte.Orange, ColorPalatte.LightGreen };
        /// <summary>
        /// Per-frame fade step. Only its alpha channel is non-zero, so adding or subtracting it
        /// changes transparency and leaves RGB as it is.
        /// </summary>
        private Color alpha = new Color(0, 0, 0, 0.025f);
        
        private List<GameObject> ansObj = new List<GameObject>();
        /// <summary>
        /// One list of renderer objects per direct child of the parts object; the fixed size of 50
        /// caps how many such children a question prefab can have.
        /// </summary>
        private List<GameObject>[] ansPartsObj = new List<GameObject>[50];

        private GameObject spinPrefab;
        private GameObject partsParent;
        
        /// <summary>
        /// Running palette index shared by the recursive painters; ColorfulColor(GameObject) resets
        /// it after each pass.
        /// </summary>
        private int colorNumber;

        private bool isTurnImage;
        private bool isCorrect;
        private int selectedAnswer;

        private string[] answerNames;
        private readonly string QUESTIONS_PATH = "SpinSpin/Prefabs/Questions/";


        /// <summary>
        /// Creates the 50 empty part lists before the base load, so InitParts and CleanUp never
        /// reach a null list.
        /// </summary>
        public override void Load()
        {
            // Initialize
            for (int i = 0; i < 50; i++)
            {
                ansPartsObj[i] = new List<GameObject>();
            }

            base.Load();
        }

        /// <summary>
        /// Arms the spin that Update drives; both the fade threshold and the stop time are measured
        /// from the start time recorded here.
        /// </summary>
        private void AnsAnimation()
        {
            startTime = Time.timeSinceLevelLoad; // カウント開始時間を記録
            isTurnImage = true;
        }

        void Update()
        {
            if (isTurnImage)
            {
                // 指定秒数経過したらストップさせる
                if (Time.timeSinceLevelLoad - startTime > spinTime)
                {
                    isTurnImage = false;
                    // Resets the growth so the next spin begins with a 4 degree step.
                    spinAngle = 2f;

                    for (int i = 0; i < ansObj.Count; i++)
                    {
                        // Replaces ansMaterial before recoloring, so the palette colors below are
                        // drawn on the normal material.
                        ansObj[i].GetComponent<Renderer>().material = normalMaterial;
                    }

                    //色を消して、陰陽に再度色を加える
                    ColorfulColor(ansObj, false);
                    // Gives the correct choice model under its button the palette colors, in
                    // depth-first order starting from the first color.
                    ColorfulColor(choiceSpinObj[ansNumber]);

                    // Hides the parts object found by ansAlphaZero, leaving the recolored answer
                    // parts in view.
                    partsParent.SetActive(false);

                    StartCoroutine(Showfinish());
                }
                else
                {
                    // Rotates about the prefab's own up axis through the stick's position, so the
                    // model turns around the stick even when tilted; the steps run 4, 4.4, 4.84
                    // degrees and so on per frame.
                    Vector3 v = spinPrefab.transform.TransformDirection(Vector3.up);
                    spinPrefab.transform.RotateAround(stick.transform.position, v, 2 * spinAngle);
                    spinAngle *= 1.1f;

                    // The fade starts after 40% of spinTime (0.8 seconds with the default 2) and
                    // then runs every frame until the stop.
                    if (Time.timeSinceLevelLoad - startTime > spinTime / 2.5f)
                    {
                        ChangeColor();
                    }
                }
            }
        }

        /// <summary>
        /// The direct child named "ansObject" fades in and every other direct child fades out, each
        /// through its whole subtree.
        /// </summary>
        private void ChangeColor()
        {
            // answerだけをぬく
            foreach (Transform child in spinPrefab.transform)
            {
                if (child.name == "ansObject")
                {
                    ChangeColorObj(child, true);
                }
                else
                {
                    ChangeColorObj(child, false);
                }
            }
        }

        private void ChangeColorObj(Transform objectT, bool isAnsClan)
        {
            // The step scales inversely with spinTime: 0.025 per frame for a 2 second spin, 0.0125
            // for a 4 second spin.
            alpha.a = (2 / spinTime) * 0.025f;

            foreach (Transform child in objectT)
            {
                if (child.GetComponent<Renderer>() != null)
                {
                    if (isAnsClan)
                    {
                        // The bound is checked before adding, so the last step can carry alpha a
                        // little past 1 (or below 0 when fading out), after which that part stops
                        // changing.
                        if (child.GetComponent<Renderer>().material.color.a <= 1)
                        {
                            // Answer parts fade in AnsSpeed times as fast as the other parts fade
                            // out.
                            child.GetComponent<Renderer>().material.color += (alpha * AnsSpeed);
                        }
                    }
                    else
                    {
                        if (child.GetComponent<Renderer>().material.color.a >= 0)
                        {
                            child.GetComponent<Renderer>().material.color -= (alpha * 1);
                        }
                    }
                }

                // 再帰処理
                ChangeColorObj(child, isAnsClan);
            }
        }

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // Clears the previous round first, so old instances and part lists are gone before new
            // ones are built.
            CleanUp();

            base.LoadQuestion(question);
            // ShakeAnswer runs inside this call, so ansNumber is already set when the buttons
            // receive it.
            QuestionSelector();
            //回答ボタンに正解番号を渡す
            gameAnsBtnManager.SetAnswerNum(ansNumber);
        }

        /// <summary>
        /// Renderers under the "ansObject" child get ansMaterial and join ansObj. Any other child
        /// becomes partsParent (the last one, if there are several); its renderers get
        /// questionMaterial and are bucketed per direct child.
        /// </summary>
        private void ansAlphaZero() //回答が薄い色になる関数
        {
            foreach (Transform child in spinPrefab.transform)
            {
                if (child.name == "ansObject")
                {
                    ChangeInitQuestionAlpha(child.transform, true);
                }
                else
                {
                    partsParent = child.gameObject;
                    InitParts(child.transform);
                }
            }
        }

        /// <summary>
        /// Gives each direct child its own bucket: the child's renderer, if any, and every renderer
        /// below it go into ansPartsObj[partsNumber]. Then the index moves on, so three children
        /// fill buckets 0 to 2 and leave partsNumber at 3.
        /// </summary>
        private void InitParts(Transform partsObT)
        {
            foreach (Transform child in partsObT.transform)
            {
                if (child.GetComponent<Renderer>() != null)
                {
                    ansPartsObj[partsNumber].Add(child.gameObject);
                    child.gameObject.GetComponent<Renderer>().material = questionMaterial;
                }
                ChangeInitQuestionAlpha(child.transform, false);
                partsNumber++;
            }
        }

        /// <summary>
        /// Walks the subtree depth first. isAnsObject decides whether a renderer joins ansObj with
        /// ansMaterial or the current parts bucket with questionMaterial.
        /// </summary>
        private void ChangeInitQuestionAlpha(Transform ansObT, bool isAnsObject)
        {
            foreach (Transform child in ansObT)
            {
                if (child.GetComponent<Renderer>() != null)
                {
                    if (isAnsObject)
                    {
                        ansObj.Add(child.gameObject);
                        child.gameObject.GetComponent<Renderer>().material = ansMaterial;
                    }
                    else
                    {
                        ansPartsObj[partsNumber].Add(child.gameObject);
                        child.gameObject.GetComponent<Renderer>().material = questionMaterial;
                    }
                }
                ChangeInitQuestionAlpha(child, isAnsObject);
            }
        }

        private void QuestionSelector()
        {
            //問題をインスタンス化してspinPrefabに格納　どの問題かは文字列で指定
            var ques = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + QUESTIONS_PATH + nextQuestion["name"]) as GameObject;
            // Keeps the prefab's own position but drops its rotation.
            spinPrefab = Instantiate(ques, ques.transform.position, Quaternion.identity);

            //ansObjだけ初期状態は薄い色にする
            ansAlphaZero();
            ShakeAnswer();

        }
        
        /// <summary>
        /// Returns the direct child named "ansObject" if there is one, otherwise the object itself,
        /// so a button shows only the answer portion of the model.
        /// </summary>
        private GameObject DeleteDisuseObject(GameObject obj, bool isAnswer, int number)
        {
            foreach (Transform child in obj.transform)
            {
                if (child.name == "ansObject")
                {
                    return child.gameObject;
                }
            }
            return obj;
        }
        
        private void ShakeAnswer()
        {
            // The integer overload excludes the maximum, so num is 0, 1 or 2.
            var num = UnityEngine.Random.Range(0, 3);
            for(int i = 0; i < 3; i++)
            {
                if (num == i) answer[i] = true;
                else answer[i] = false;
            }

            bool rnd;
            //2つのうちどちらかをランダムで決めて格納する方を選択する為のbool
            rnd = UnityEngine.Random.Range(0, 2) == 0;

            answerNames = new string[3];
            for (int i = 0; i < 3; i++)
            {
                if (answer[i])
                {
                    // choiceSpinObj holds prefab assets at this point, not scene instances; the
                    // loop below instantiates them.
                    choiceSpinObj[i] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + QUESTIONS_PATH + nextQuestion["name"]) as GameObject;
                    choiceSpinObj[i] = DeleteDisuseObject(choiceSpinObj[i], false, i);
                    // These per-slot names are what Showfinish submits for the chosen slot.
                    answerNames[i] = nextQuestion["name"].ToString();
                    ansNumber = i;
                }
                else
                {
                    if (rnd)
                    {
                        choiceSpinObj[i] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + QUESTIONS_PATH + nextQuestion["fakeAnsA"]) as GameObject;
                        choiceSpinObj[i] = DeleteDisuseObject(choiceSpinObj[i], false, i);
                        answerNames[i] = nextQuestion["fakeAnsA"].ToString();
                    }
                    else
                    {
                        choiceSpinObj[i] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + QUESTIONS_PATH + nextQuestion["fakeAnsB"]) as GameObject;
                        choiceSpinObj[i] = DeleteDisuseObject(choiceSpinObj[i], false, i);
                        answerNames[i] = nextQuestion["fakeAnsB"].ToString();
                    }
                    // Flipping after each wrong slot gives the two wrong slots one fakeAnsA and
                    // one fakeAnsB, and rnd only decides which comes first. For example, with the
                    // correct answer in slot 1 and rnd true, slot 0 gets fakeAnsA and slot 2 gets
                    // fakeAnsB.
                    rnd = !rnd;
                }
            }

            //表示位置の調整
            for (int i = 0; i < 3; i++)
            {
                // Replaces each asset reference with a scene instance, tilted 20 degrees about x
                // and scaled by 100.
                choiceSpinObj[i] = Instantiate(choiceSpinObj[i], new Vector3(0, 0, -50), Quaternion.Euler(-20, 0f, 0));
                choiceSpinObj[i].transform.localScale *= 100;

                // With worldPositionStays false, the (0,0,-50) position and the scale are taken
                // relative to the button.
                choiceSpinObj[i].transform.SetParent(gameAnsBtnManager.ansBtns[i].transform, false);
            }

        }
        
        public void OnClickChoice(int i)
        {
            OnClickAnswer();

            //色を消して、陰陽だけ色をつける
            ColorfulColor(ansObj, true);
            
            gameAnsBtnManager.SelectBtn(i);
            // Showfinish reads isCorrect and selectedAnswer once the spin ends.
            isCorrect = answer[i];
            selectedAnswer = i;

            StartCoroutine(ShowAns());
        }
        
        private void applyColor(List<GameObject> obj, Color c)
        {
            for (int i = 0; i < obj.Count; i++)
            {
                if (obj[i].GetComponent<MeshRenderer>())
                {
                    obj[i].GetComponent<MeshRenderer>().material.color = c;
                }
            }
        }

        /// <summary>
        /// Sets every descendant MeshRenderer to one color, counting them in colorNumber.
        /// </summary>
        private void applyColor(GameObject obj, Color c)
        {
            Transform children = obj.transform;
            foreach (Transform child in children)
            {
                if (child.gameObject.GetComponent<MeshRenderer>())
                {
                    child.gameObject.GetComponent<MeshRenderer>().material.color = c;
                    colorNumber++;
                }
                // 再帰処理
                applyColor(child.gameObject, c);
            }
        }

        /// <summary>
        /// Runs the depth-first painter from palette index 0, then resets colorNumber so the next
        /// call starts at the first color again.
        /// </summary>
        private void ColorfulColor(GameObject obj)
        {
            ColorfulChanger(obj);
            colorNumber = 0;
        }

        private void ColorfulChanger(GameObject obj)
        {
            Transform children = obj.transform;
            
            foreach (Transform child in children)
            {
                // The palette index stops at the last entry: with 8 colors, the ninth and every
                // later renderer get LightGreen.
                if (child.gameObject.GetComponent<MeshRenderer>())
                {
                    //残った色に再度色を加える処理
                    child.gameObject.GetComponent<MeshRenderer>().material.color = partsColors[(partsColors.Length > colorNumber) ? colorNumber : partsColors.Length - 1];

                    colorNumber++;
                }
                // 再帰処理
                ColorfulChanger(child.gameObject);
            }
        }

        /// <summary>
        /// Colors list items by list index, with the same upper bound. isClear keeps the RGB but
        /// sets alpha to 0, which is how a tap hides the answer parts before the spin fades them
        /// in.
        /// </summary>
        private void ColorfulColor(List<GameObject> obj, bool isClear)
        {
            for (int i = 0; i < obj.Count(); i++)
            {
                if (obj[i].gameObject.GetComponent<MeshRenderer>())
                {
                    //残った色に再度色を加える処理
                    obj[i].gameObject.GetComponent<MeshRenderer>().material.color = partsColors[(partsColors.Length > i) ? i : partsColors.Length - 1];

                    //色を消すか残すかを選択
                    if (isClear)
                    {
                        Color color = obj[i].gameObject.GetComponent<MeshRenderer>().material.color;
                        obj[i].gameObject.GetComponent<MeshRenderer>().material.color = new Color(color.r, color.g, color.b, 0f);
                    }
                }
            }
        }

        /// <summary>
        /// 回答アニメーションを表示する関数
        /// </summary>
        IEnumerator ShowAns()
        {
            // Waits for the end of the current frame before playing the sound and arming the spin.
            yield return new WaitForEndOfFrame();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SPIN, false);
            AnsAnimation();
        }

        /// <summary>
        /// Runs the base submission as a nested coroutine, using the slot recorded at the tap.
        /// </summary>
        IEnumerator Showfinish()
        {
            // 送信
            yield return SubmitAnswer(isCorrect, answerNames[selectedAnswer]);
        }
        
        /// <summary>
        /// Counts true entries, so {false, true, false} gives 1; Aggregate without a seed throws on
        /// an empty array.
        /// </summary>
        private int SumOfBoolean(bool[] bools)
        {
            return bools.Select(x => x ? 1 : 0).Aggregate((x, y) => x + y);
        }

        private void CleanUp()
        {
            //オブジェクトの破棄
            Destroy(choiceSpinObj[0]);
            Destroy(choiceSpinObj[1]);
            Destroy(choiceSpinObj[2]);
            Destroy(spinPrefab);

            ansObj.Clear();
            // Only buckets below partsNumber were filled, so clearing stops there; resetting it
            // lets the next InitParts start at bucket 0.
            for (int i = 0; i < partsNumber; i++)
            {
                ansPartsObj[i].Clear();
            }

            partsNumber = 0;
        }


    }
}

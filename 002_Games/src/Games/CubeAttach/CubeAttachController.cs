/*
 * Runs a puzzle where two cube halves are joined and the player picks which of three choice cubes
 * matches the result. LoadQuestion removes the previous cubes, loads the two halves named after
 * the question, and places the correct choice in a random button slot. After a click and a delay,
 * AnsAttach makes each half's sprite its root. Update then slides the left half to a fixed centre
 * and the right half onto the left one over three seconds. When both halves finish, FinishMove
 * restores the hierarchy and ShowFinish colours the result by level and submits the answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.CubeAttach
{
    public class CubeAttachController : IGameController
    {
        /// <summary>
        /// Holds the three answer buttons that the choice cubes are parented to.
        /// </summary>
        [SerializeField] private GameAnsBtnManager gameAnsBtnManager;
        /// <summary>
        /// Slot index, 0 to 2, of the correct choice, set by ShakeAnswer.
        /// </summary>
        private int ansNumber;

        /// <summary>
        /// The two question halves: "-1" at index 0 (left) and "-2" at index 1 (right).
        /// </summary>
        private GameObject[] prefab;
        private GameObject[] choiceCubes;

        /// <summary>
        /// Maps level to colour. ShowFinish falls back to key 99 for unlisted levels, so level 30
        /// gives dark green and level 20 gives purple.
        /// </summary>
        private IDictionary<int, Color> Colors;

        private Transform leftSprite;
        private Transform rightSprite;

        private bool isLeftCubeMove;
        private bool isRightCubeMove;

        private bool isCorrect;

        /// <summary>
        /// Counts halves that have finished moving; reaching 2 starts the finish.
        /// </summary>
        private int allCubeMovedCounter;
        private float moveStartTime;
        private Vector3 moveRotate;
        private Vector3 centerPos;
        private int selectedAnswer;
        private string[] answerNames;

        public CubeAttachController()
        {
            prefab = new GameObject[2];
            choiceCubes = new GameObject[3];

            var colors = new Dictionary<int, Color>();
            colors.Add(5, ColorPalatte.LightBlue);
            colors.Add(10, ColorPalatte.LightBlue);
            colors.Add(30, ColorPalatte.DarkGreen);
            colors.Add(50, ColorPalatte.Yellow);
            colors.Add(70, ColorPalatte.DarkRed);
            colors.Add(99, ColorPalatte.Purple);
            this.Colors = colors;

            this.centerPos = new Vector3(3f, -6f, 3.165f);
        }

        /// <summary>
        /// The right half targets the left sprite's live position, so it chases the left half as it
        /// moves.
        /// </summary>
        void Update()
        {
            if (this.isLeftCubeMove && this.leftSprite != null)
            {
                this.CubeMove(this.leftSprite.transform.position, this.centerPos, true);
            }
            if (this.isRightCubeMove && this.rightSprite != null)
            {
                this.CubeMove(this.rightSprite.transform.position, this.leftSprite.transform.position, false);
            }
        }

        private void CubeMove(Vector3 startPosition, Vector3 endPosition, bool isLeftCube)
        {
            float spriteMoveTime = 3.0f;
            // Both halves share one start time. t = elapsed / 3, so after 1.5 s t is 0.5 and the
            // half is midway; Vector3.Lerp clamps t at 1.
            float timeLapsed = Time.timeSinceLevelLoad - this.moveStartTime;
            Vector3 position;
            float t = timeLapsed / spriteMoveTime;
            if (timeLapsed > spriteMoveTime)
            {
                this.FinishMove(endPosition, isLeftCube);
            }
            position = Vector3.Lerp(startPosition, endPosition, t);
            if (isLeftCube)
            {
                // Rotation lerps from the current rotation each frame, so it closes in faster than
                // t alone suggests. The left half turns toward 90 on y, the right one toward
                // moveRotate.
                this.leftSprite.transform.rotation = Quaternion.Lerp(this.leftSprite.transform.rotation, Quaternion.Euler(new Vector3(0, 90, 0)), t);
            }
            if (!isLeftCube)
            {
                this.rightSprite.transform.rotation = Quaternion.Lerp(this.rightSprite.transform.rotation, Quaternion.Euler(this.moveRotate), t);
            }
            // Either check hands the half to FinishMove, which clears its flag so Update stops
            // moving it.
            if (position == endPosition)
            {
                this.FinishMove(endPosition, isLeftCube);
            }
            if (isLeftCube)
            {
                this.leftSprite.transform.position = position;
            }
            else
            {
                this.rightSprite.transform.position = position;
            }
        }

        private void FinishMove(Vector3 endPosition, bool isLeftCube)
        {
            if (isLeftCube)
            {
                // Undoes AnsAttach's swap: the half goes back under the controller and its sprite
                // back under the half.
                this.prefab[0].transform.parent = this.transform;
                this.leftSprite.transform.parent = this.prefab[0].transform;
                this.isLeftCubeMove = false;
                this.allCubeMovedCounter++;
            }
            else
            {
                this.prefab[1].transform.parent = this.transform;
                this.rightSprite.transform.parent = this.prefab[1].transform;
                this.isRightCubeMove = false;
                this.allCubeMovedCounter++;
            }
            // Reset here so the next question counts from zero.
            if (this.allCubeMovedCounter == 2)
            {
                this.allCubeMovedCounter = 0;
                AudioManager.Instance.PlaySE(Const.AudioName.SE_CUBE_PITA, false);
                StartCoroutine(this.ShowFinish());
            }
        }

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            this.DestroyCubes();
            CubeSelector();
        }

        /// <summary>
        /// Halves are loaded from the Questions folder as "&lt;name&gt;-1" and "&lt;name&gt;-2" and
        /// placed at fixed positions under the controller.
        /// </summary>
        private void CubeSelector()
        {
            var choices = new GameObject[2];
            choices[0] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeAttach/Prefabs/Questions/" + nextQuestion["name"] + "-1") as GameObject;
            choices[1] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeAttach/Prefabs/Questions/" + nextQuestion["name"] + "-2") as GameObject;
            this.prefab[0] = Instantiate(choices[0], new Vector3(0.4f, -2.68f, 1.67f), Quaternion.identity);
            this.prefab[1] = Instantiate(choices[1], new Vector3(1.06f, -2.04f, 0.27f), Quaternion.identity);
            this.prefab[0].transform.parent = this.transform;
            this.prefab[1].transform.parent = this.transform;

            this.ShakeAnswer();
        }

        /// <summary>
        /// Colours only direct children that have a MeshRenderer; reading material gives each
        /// renderer its own material instance.
        /// </summary>
        private void applyColor(GameObject obj, Color c)
        {
            var child = obj.transform;
            foreach (Transform t in child)
            {
                var ch = t.gameObject;
                if (ch.GetComponent<MeshRenderer>())
                {
                    ch.GetComponent<MeshRenderer>().material.color = c;
                }
            }
        }

        /// <summary>
        /// 答えのキューブをランダムに配置する。
        /// </summary>
        private void ShakeAnswer()
        {
            // randomNumber picks the correct slot, and the wrong slots alternate between the two
            // variants. Example: 1 with isFirst true gives slot 0 "-1", slot 1 "-true" and slot 2
            // "-2".
            var randomNumber = UnityEngine.Random.Range(0, 3);
            bool[] isRandomTrues = new bool[3];
            for (int i = 0; i < 3; i++)
            {
                isRandomTrues[i] = (randomNumber == i) ? true : false;
            }

            Debug.Log(isRandomTrues[0].ToString() + isRandomTrues[1].ToString() + isRandomTrues[2].ToString());
            var isFirst = (0 == UnityEngine.Random.Range(0, 2));
            this.answerNames = new string[3];
            for (int i = 0; i < 3; i++)
            {
                if (isRandomTrues[i])
                {
                    choiceCubes[i] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeAttach/Prefabs/Choices/" + nextQuestion["name"] + "-true") as GameObject;
                    this.answerNames[i] = nextQuestion["name"] + "-true";
                    ansNumber = i;
                }
                else
                {
                    if (isFirst)
                    {
                        choiceCubes[i] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeAttach/Prefabs/Choices/" + nextQuestion["name"] + "-1") as GameObject;
                        this.answerNames[i] = nextQuestion["name"] + "-1";
                    }
                    else
                    {
                        choiceCubes[i] = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeAttach/Prefabs/Choices/" + nextQuestion["name"] + "-2") as GameObject;
                        this.answerNames[i] = nextQuestion["name"] + "-2";
                    }
                    isFirst = !isFirst;
                }

                // Parenting with worldPositionStays false keeps the spawn values as local position
                // and rotation inside the button; the cube is then scaled up 4.5 times.
                choiceCubes[i] = Instantiate(choiceCubes[i], new Vector3(-45f, 240f, -247f), Quaternion.Euler(30f, 120f, 320f));
                choiceCubes[i].transform.SetParent(this.gameAnsBtnManager.ansBtns[i].transform, false);
                choiceCubes[i].transform.localScale = choiceCubes[i].transform.localScale * 4.5f;
            }
        }

        /// <summary>
        /// 選択肢クリック
        /// </summary>
        public void OnClickChoice(int i)
        {
            // isCorrect and selectedAnswer are set before the animation, and ShowFinish reads them
            // later.
            OnClickAnswer();
            gameAnsBtnManager.SelectBtn(i);
            this.isCorrect = (this.ansNumber == i);
            selectedAnswer = i;
            StartCoroutine(this.ShowAns());
        }

        /// <summary>
        /// Each sprite is detached and its half made its child, so moving the sprite carries the
        /// whole half. Each half prefab must contain Cube1/Sprite.
        /// </summary>
        private void AnsAttach()
        {
            this.leftSprite = this.prefab[0].transform.Find("Cube1/Sprite");
            this.rightSprite = this.prefab[1].transform.Find("Cube1/Sprite");
            this.leftSprite.transform.parent = null;
            this.prefab[0].transform.parent = this.leftSprite.transform;
            this.rightSprite.transform.parent = null;
            this.prefab[1].transform.parent = this.rightSprite.transform;

            var spriteCube = this.prefab[1].transform.Find("Cube1");
            // moveRotate is 360 minus the left sprite's euler angle on each axis, the right half's
            // target rotation; (0, 90, 0) gives (360, 270, 360).
            this.moveRotate.x = 360f - this.leftSprite.transform.eulerAngles.x;
            this.moveRotate.y = 360f - this.leftSprite.transform.eulerAngles.y;
            this.moveRotate.z = 360f - this.leftSprite.transform.eulerAngles.z;

            this.moveStartTime = Time.timeSinceLevelLoad;
            this.isLeftCubeMove = true;

            this.moveStartTime = Time.timeSinceLevelLoad;
            this.isRightCubeMove = true;
        }

        private IEnumerator ShowAns()
        {
            // Waits 0.5 s after the click before the halves start moving.
            yield return new WaitForSeconds(0.5f);
            this.AnsAttach();
            yield return new WaitForSeconds(0.1f);
            AudioManager.Instance.PlaySE(Const.AudioName.SE_CUBE_MOVE, false);
        }

        private IEnumerator ShowFinish()
        {
            // Colours both halves and the correct choice whatever was picked, then submits
            // isCorrect with the picked choice's name.
            int level = Convert.ToInt32(this.nextQuestion["level"]);
            Color ansColor = this.Colors.ContainsKey(level) ? this.Colors[level] : this.Colors[99];

            applyColor(this.prefab[0], ansColor);
            applyColor(this.prefab[1], ansColor);
            applyColor(this.choiceCubes[ansNumber], ansColor);

            yield return SubmitAnswer(isCorrect, answerNames[selectedAnswer]);
        }

        /// <summary>
        /// Clears the previous question's three choices and two halves before new ones are made.
        /// </summary>
        private void DestroyCubes()
        {
            Destroy(this.choiceCubes[0]);
            Destroy(this.choiceCubes[1]);
            Destroy(this.choiceCubes[2]);
            Destroy(this.prefab[0]);
            Destroy(this.prefab[1]);
        }
    }
}

/*
 * Runs a cube-combination question: a two-part cube structure is loaded, its upper part slowly
 * sinks toward its resting height while shadow columns show the gap, and three choice pieces are
 * offered, one of them correct. LoadQuestion clears the previous round and calls CubeSelector,
 * which builds the parts, shadows and choices, while Update drives the slow descent. A single
 * selection triggers SubmitAns, which after half a second switches Update to the answer glide.
 * When that glide ends, finishMove starts Showfinish, which recolors the pieces and reports the
 * result through SubmitAnswer.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using System.Linq;

namespace Games.CubeCombination {
    public class CubeCombinationController : IGameController {

        [SerializeField] private Button[] choiceButtons = new Button[3];
        [SerializeField] private GameObject[] pressedImage = new GameObject[3];
        private bool[] selectedChoice = new bool[3];
        /// <summary>
        /// Exactly one slot is true, set by ShakeAnswer; a submission is correct only if
        /// selectedChoice matches this array slot for slot.
        /// </summary>
        private bool[] answer = new bool[3];
        /// <summary>
        /// Guards SubmitAns against starting ShowAns twice in one question; set in LoadQuestion and
        /// cleared at the start of ShowAns.
        /// </summary>
        private bool isClickableAns = false;
        private bool isUseHint = false;
        /// <summary>
        /// Index of the correct choice slot, used by Showfinish to recolor that piece.
        /// </summary>
        private int ansNumber;

        /// <summary>
        /// prefab[0] is the moving upper part and prefab[1] the fixed lower part, both scene
        /// instances.
        /// </summary>
        GameObject[] prefab = new GameObject[2];
        /// <summary>
        /// Briefly holds the loaded assets in ShakeAnswer, then the instantiated choice pieces.
        /// </summary>
        GameObject[] choiceCubes = new GameObject[3];

        /// <summary>
        /// Maps the question's level to the tint for every part; any level not listed, e.g. 20,
        /// falls back to the entry for 99.
        /// </summary>
        private IDictionary<int, Color> Colors = new Dictionary<int, Color>{
            { 5, ColorPalatte.LightBlue },
            { 10, ColorPalatte.LightBlue },
            { 30, ColorPalatte.DarkGreen },
            { 50, ColorPalatte.Yellow },
            { 70, ColorPalatte.DarkRed },
            { 99, ColorPalatte.Purple }
        };

        private bool isAnsMode;
        private bool isSlowlyDownCube = false;
        private bool isCorrect;
        private int selectedAnswer;

        private string[] answerNames;
        /// <summary>
        /// shadowPrefab, childDownCube and bottomCubeCount are filled in the same order by
        /// createShadow, so index i in each list refers to one column.
        /// </summary>
        private List<GameObject> shadowPrefab = new List<GameObject>();
        private List<GameObject> childDownCube = new List<GameObject>();
        private List<int> bottomCubeCount = new List<int>();

        private const float cubeScale = 0.24f;   // 画面に表示されているキューブのスケール
        private const float shadowPos_y = -6.471f; // 影のY座標
        private float moveStartTime;
        private float CubeDownSec = 0;    // 前回処理からの経過秒数
        private float shadowScale;    // 影の大きさ保管用
        private float goalPos_y;      // キューブがアンサーモードのときに到達するべきY座標

        /// <summary>
        /// The slow descent stops once the upper part is within cubeScale above goalPos_y; answer
        /// mode overrides it every frame and removes the shadows once the part comes that close.
        /// </summary>
        void Update() {
            if(isSlowlyDownCube) {
                if(prefab[0].transform.position.y <= goalPos_y + cubeScale) {
                    isSlowlyDownCube = false;
                }else {
                    SlowlyDownCube();
                }
            }
            if (isAnsMode) {
                isSlowlyDownCube = false;
                moveAnsPos();
                if(prefab[0].transform.position.y <= goalPos_y + cubeScale) {
                    deleteShadow();
                }
            }
        }

        /// <summary>
        /// Moves the upper part 0.005 down once every 0.2 seconds, about 0.025 units per second,
        /// never below goalPos_y - cubeScale. The timer is reset to zero rather than reduced, so
        /// leftover frame time is dropped.
        /// </summary>
        private void SlowlyDownCube() {
            const float speed = 0.005f;           // キューブが降りる速度
            const float waitSec = 0.2f;   // 一回の実行から次の実行まで待機させたい秒数
            Vector3 pos = prefab[0].transform.position;    // prefab[0]座標を保管する変数
            CubeDownSec += Time.deltaTime;

            // 処理を実行するタイミングになった場合
            if (CubeDownSec >= waitSec)
            {
                pos.y -= speed * 1f;
                pos.y = pos.y <= goalPos_y - cubeScale ? goalPos_y - cubeScale : pos.y; //行き過ぎ防止
                prefab[0].transform.position = pos;
                // Shadows are resized on each step so they keep spanning the gap under each
                // column.
                moveShadow();
                CubeDownSec = 0f;
            }
        }

        private void moveHintPos() {
            Vector3 endPoint = prefab[0].transform.position;
            float goalTime = 7.0f; //かける時間(固定値)
            float timeInterval = Time.timeSinceLevelLoad - moveStartTime; //どれだけ時間が経過したか
            float spendTime = timeInterval / goalTime; //目標時間においてどれだけ時間が経過したか(0~1)
            moveShadow();

            endPoint.y = goalPos_y - cubeScale;
            prefab[0].transform.position = Vector3.Lerp(prefab[0].transform.position, endPoint, spendTime);
        }

        /// <summary>
        /// Eases the upper part toward goalPos_y. Each frame it lerps from its current position,
        /// not the start, by elapsed time over 3 seconds, so it moves fast at first and lands on
        /// the target once three seconds pass, because Lerp clamps the fraction to 1. Example: at
        /// 1.5 s it covers half the remaining distance in that frame.
        /// </summary>
        private void moveAnsPos() {
            Vector3 endPoint = prefab[0].transform.position;
            float goalTime = 3f; //かける時間(固定値)
            float timeInterval = Time.timeSinceLevelLoad - moveStartTime; //どれだけ時間が経過したか
            float spendTime = timeInterval / goalTime; //目標時間においてどれだけ時間が経過したか(0~1)

            endPoint.y = goalPos_y;

            // After three seconds the move is ended even if the equality check below has not held
            // yet.
            if(timeInterval > goalTime) {
                finishMove();
            }

            prefab[0].transform.position = Vector3.Lerp(prefab[0].transform.position, endPoint, spendTime);

            moveShadow();
            if(prefab[0].transform.position == endPoint) {
                finishMove();
            }
        }

        /// <summary>
        /// Leaves answer mode so Update stops moving the part, then starts the reveal.
        /// </summary>
        private void finishMove() {
            isAnsMode = false;
            StartCoroutine(Showfinish());
        }

        /// <summary>
        /// On any question after the first, the previous choice pieces and both parts are destroyed
        /// and the per-column lists are cleared before new ones are built.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question) {
            if (!isFirstQuestion) {
                for (int i = 0; i < 3; i++) {
                    Destroy(choiceCubes[i]);
                }
                for(int i = 0; i < 2; i++) {
                    Destroy(prefab[i]);
                }
                childDownCube.Clear();
                bottomCubeCount.Clear();
            }
            // CubeSelector reads nextQuestion, so it must run after this base call.
            base.LoadQuestion(question);
            isClickableAns = true;
            isUseHint = false;
            for (int i = 0; i < 3; i++) {
                choiceButtons[i].interactable = true;
            }
            // A fresh selection array, so no choice carries over from the last question.
            selectedChoice = new bool[3];
            foreach(var obj in pressedImage) {
                obj.SetActive(false);
            }
            CubeSelector();
        }

        /// <summary>
        /// Loads the '-1' and '-2' parts named after the question. The first is placed at y = -5.3
        /// with its asset x and z, and its asset y becomes goalPos_y, the height it descends
        /// toward. The second keeps its asset pose. Colors, shadows and choices follow, and then
        /// the descent is switched on.
        /// </summary>
        private void CubeSelector() {
            GameObject[] beforePrefab = new GameObject[2];
            beforePrefab[0] = (GameObject)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeCombination/Prefabs/Questions/" + nextQuestion["name"] + "-1");
            beforePrefab[1] = (GameObject)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeCombination/Prefabs/Questions/" + nextQuestion["name"] + "-2");
            prefab[0] = Instantiate(beforePrefab[0], new Vector3(beforePrefab[0].transform.position.x, -5.3f, beforePrefab[0].transform.position.z), beforePrefab[0].transform.rotation);
            prefab[1] = Instantiate(beforePrefab[1], beforePrefab[1].transform.position, beforePrefab[1].transform.rotation);

            applyColor(prefab[0]);
            applyColor(prefab[1]);

            goalPos_y = beforePrefab[0].transform.position.y;
            createShadow();
            ShakeAnswer();
            isSlowlyDownCube = true;
        }

        /// <summary>
        /// Two cubes share a column when x and z match after rounding to one decimal, away from
        /// zero, and y is ignored; e.g. x = 1.25 and x = 1.3 both round to 1.3 and match.
        /// </summary>
        private bool isCubeTandem(Transform Cube_A, Transform Cube_B) {
            if (System.Math.Round(Cube_A.position.x, 1, MidpointRounding.AwayFromZero) == System.Math.Round(Cube_B.position.x, 1, MidpointRounding.AwayFromZero)) {
                if (System.Math.Round(Cube_A.position.z, 1, MidpointRounding.AwayFromZero) == System.Math.Round(Cube_B.position.z, 1, MidpointRounding.AwayFromZero)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For each direct child of the upper part, checks whether any other child in the same
        /// column sits lower; if none does, it is that column's lowest cube. For that cube it
        /// counts the lower part's cubes in the same column and records a shadow position at
        /// shadowPos_y.
        /// </summary>
        private void createShadow() {
            // GetComponentInChildren checks the object itself first, so these are the parts' own
            // transforms and the loops walk their direct children.
            Transform childs = prefab[0].GetComponentInChildren<Transform>();
            Transform bottom = prefab[1].GetComponentInChildren<Transform>();

            int cubeCount;
            List<Vector3> vector = new List<Vector3>();

            foreach (Transform child in childs) {
                cubeCount = 0;
                bool isEnd = true;
                foreach (Transform secondChild in childs) {
                    if (isCubeTandem(child, secondChild)) {
                        if (child.position.y > secondChild.position.y) {
                            isEnd = false;
                        }
                    }
                }
                if (isEnd) {
                    foreach (Transform bottomChild in bottom) {
                        if (isCubeTandem(child, bottomChild)) {
                            cubeCount++;
                        }
                    }
                    bottomCubeCount.Add(cubeCount);
                    vector.Add(new Vector3(child.position.x, shadowPos_y, child.position.z));
                    childDownCube.Add(child.gameObject);
                }
            }

            for (int i = 0; i < vector.Count; i++) {
                GameObject shadowCube = Instantiate((GameObject)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeCombination/Prefabs/shadowCube"), vector[i], Quaternion.identity);
                shadowPrefab.Add(shadowCube);
                // The first shadow's original height is kept as the base height that moveShadow
                // subtracts.
                if(i == 0) {
                    shadowScale = shadowPrefab[0].transform.localScale.y;
                }
            }
            moveShadow();
        }

        /// <summary>
        /// Each shadow's height is the distance from its column's lowest upper cube down to y =
        /// -6.461, minus the height of the lower cubes in that column, and its center is raised so
        /// it sits on top of them. Example: a cube at y = -5.0 over two lower cubes gives 1.461 -
        /// 0.48 = 0.981 tall, centered at shadowPos_y + 0.4905 - shadowScale + 0.48.
        /// </summary>
        private void moveShadow() {
            for(int i = 0; i < shadowPrefab.Count; i++) {
                shadowPrefab[i].transform.localScale = new Vector3(shadowPrefab[i].transform.localScale.x, Math.Abs(childDownCube[i].transform.position.y - -6.461f) - (bottomCubeCount[i] * cubeScale), shadowPrefab[i].transform.localScale.z);
                shadowPrefab[i].transform.position = new Vector3(shadowPrefab[i].transform.position.x, shadowPos_y + (shadowPrefab[i].transform.localScale.y / 2) - shadowScale + (bottomCubeCount[i] * cubeScale), shadowPrefab[i].transform.position.z);
            }
        }

        private void deleteShadow() {
            for(int i = 0; i < shadowPrefab.Count; i++) {
                Destroy(shadowPrefab[i]);
            }
            shadowPrefab.Clear();
        }

        /// <summary>
        /// Tints every direct child that has a MeshRenderer with the color for the question's
        /// level; children without one are skipped.
        /// </summary>
        private void applyColor(GameObject obj) {
            int level = Convert.ToInt32(nextQuestion["level"]);
            Color color = Colors.ContainsKey(level) ? Colors[level] : Colors[99];
            Transform childs = obj.transform;
            foreach (Transform child in childs) {
                GameObject prefab = child.gameObject;
                if (prefab.GetComponent<MeshRenderer>()) {
                    prefab.GetComponent<MeshRenderer>().material.color = color;
                }
            }
        }

        /// <summary>
        /// Picks the correct slot at random and gives it the '-true' piece. The two other slots
        /// alternate between '-1' and '-2', starting from a random one, so both appear. Example:
        /// answer 1 and flag true give slot 0 '-1', slot 1 '-true' and slot 2 '-2'.
        /// </summary>
        private void ShakeAnswer() {
            int ans = UnityEngine.Random.Range(0, 3);
            for(int i = 0; i < 3; i++) {
                if(ans == i) {
                    answer[i] = true;
                }else {
                    answer[i] = false;
                }
            }
            bool flag = 0 == UnityEngine.Random.Range(0, 2) ? true : false;
            answerNames = new string[3];
            for (int i = 0; i < 3; i++) {
                if (answer[i]) {
                    choiceCubes[i] = (GameObject)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeCombination/Prefabs/Choices/" + nextQuestion["name"] + "-true");
                    answerNames[i] = nextQuestion["name"] + "-true";
                    this.ansNumber = i;
                }else {
                    if (flag) {
                        choiceCubes[i] = (GameObject)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeCombination/Prefabs/Choices/" + nextQuestion["name"] + "-1");
                        answerNames[i] = nextQuestion["name"] + "-1";
                    }else {
                        choiceCubes[i] = (GameObject)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeCombination/Prefabs/Choices/" + nextQuestion["name"] + "-2");
                        answerNames[i] = nextQuestion["name"] + "-2";
                    }
                    flag = !flag;
                }
            }

            // Each instance gets the same pose and is parented under the scene objects named 1, 2
            // and 3; because worldPositionStays is false, that pose is local to each parent.
            choiceCubes[0] = Instantiate(choiceCubes[0], new Vector3(-10f, 55f, -30f), Quaternion.Euler(17f, 131, 338));
            choiceCubes[1] = Instantiate(choiceCubes[1], new Vector3(-10f, 55f, -30f), Quaternion.Euler(17f, 131, 338));
            choiceCubes[2] = Instantiate(choiceCubes[2], new Vector3(-10f, 55f, -30f), Quaternion.Euler(17f, 131, 338));
            choiceCubes[0].transform.SetParent(GameObject.Find("1").transform, false);
            choiceCubes[1].transform.SetParent(GameObject.Find("2").transform, false);
            choiceCubes[2].transform.SetParent(GameObject.Find("3").transform, false);
        }

        // 選択肢ボタンが押されたときのメソッド
        public void OnClickChoice(int i) 
        {
            // OnClickAnswer runs on every click, before the toggle. An index of 3 or more skips
            // the toggle but still reaches the count check.
            OnClickAnswer();
            if (i < 3)
            {
                // 選択/選択解除
                selectedChoice[i] = !selectedChoice[i];

                // 選択中の画像の表示/非表示
                if (selectedChoice[i])
                {
                    pressedImage[i].SetActive(true);
                    AudioManager.Instance.PlaySE(Const.AudioName.SE_SUBMIT, false);
                    // Remembers the last slot turned on; Showfinish reports that piece's name.
                    selectedAnswer = i;
                }
                else
                {
                    pressedImage[i].SetActive(false);
                }
            }

            // The first time exactly one choice is on, the answer is submitted. SubmitAns disables
            // the buttons, so later clicks through them cannot change it.
            if (SumOfBoolean(selectedChoice) == 1)
            {
                SubmitAns();
            }
        }

        /// <summary>
        /// Disables all three buttons and marks the answer correct only if every slot's selection
        /// equals the answer array.
        /// </summary>
        public void SubmitAns()
        {
            isCorrect = true;
            for (int i = 0; i < 3; i++) {
                choiceButtons[i].interactable = false;
            }
            for (int i = 0; i < 3; i++)
            {
                if (answer[i] != selectedChoice[i])
                {
                    isCorrect = false;
                }
            }
            // ShowAns clears isClickableAns before its first wait, so a repeated call in the same
            // question does not start a second reveal.
            if (isClickableAns) {
                StartCoroutine(ShowAns());
            }
        }

        /// <summary>
        /// Sets the start time that the answer glide measures from, then lets Update run it.
        /// </summary>
        private void AnsAttach()
        {
            moveStartTime = Time.timeSinceLevelLoad;
            isAnsMode = true;
        }

        public IEnumerator ShowAns()
        {
            isClickableAns = false;
            yield return new WaitForSeconds(0.5f);
            AnsAttach();
        }

        /// <summary>
        /// Re-tints both parts and the correct choice with the level color, then waits on
        /// SubmitAnswer with the result and the selected piece's name.
        /// </summary>
        public IEnumerator Showfinish()
        {
            applyColor(prefab[0]);
            applyColor(prefab[1]);
            applyColor(choiceCubes[this.ansNumber]);
            yield return SubmitAnswer(isCorrect, answerNames[selectedAnswer]);
        }

        /// <summary>
        /// Counts the true entries; e.g. {true, false, true} gives 2.
        /// </summary>
        private int SumOfBoolean(bool[] bools)
        {
            return bools.Select(x => x ? 1 : 0).Aggregate((x, y) => x + y);
        }
    }
}

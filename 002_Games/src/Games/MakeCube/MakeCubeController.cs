/*
 * Runs one round of a cube-building puzzle: per-cell block counts describe a model shape, and the
 * player picks which of three shapes completes it. LoadQuestion parses the question dictionary and
 * derives a common height from the data. It then builds the model stacked up from the floor, the
 * correct choice as the complement hanging down from the top of each column, and two wrong shapes
 * from the fake arrays. That height also selects every hand-tuned position, scale and color, and
 * FixQuestionScale and FixChoiceScale record the targets the later animations move toward. A tap
 * goes through OnClickAnswerBtn, Submit and ShowAnimation, which fly the picked shape onto the
 * model, wake the colliders of a wrong shape, recolor to reveal the answer and report the result.
 * Tutorial rounds add overlay objects and an intro sequence started from OnStartedGame, which
 * leaves only the correct choice's button enabled until Submit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.UI;

namespace Games.MakeCube
{
    public class MakeCubeController : IGameController
    {
        /// <summary>
        /// Question record filled by LoadQuestion from the question dictionary. Once LoadQuestion
        /// has split their comma-separated entries, blocks and the two fake arrays hold one count
        /// per grid cell.
        /// </summary>
        [Serializable]
        public struct LevelData
        {
            public int sortingnum;
            public int id;
            public string name;
            public int level;
            public string subtitle;
            public bool is_hint;
            public bool is_touch_hint;

            public string[] blocks;
            public string[] choicefake1;
            public string[] choicefake2;

            public LevelData(int sortingnum, int id, string name, int level, string subtitle, bool is_hint, bool is_touch_hint, string[] blocks, string[] choicefake1, string[] choicefake2)
            {
                this.sortingnum = sortingnum;
                this.id = id;
                this.name = name;
                this.level = level;
                this.subtitle = subtitle;
                this.is_hint = is_hint;
                this.is_touch_hint = is_touch_hint;
                this.blocks = blocks;
                this.choicefake1 = choicefake1;
                this.choicefake2 = choicefake2;
            }
        }

        /// <summary>
        /// Current round's data. After LoadQuestion runs, the two fake arrays are stored in
        /// reversed order.
        /// </summary>
        [SerializeField] private LevelData levelData;

        /// <summary>
        /// Disabled during the tutorial intro so the choice buttons ignore taps until the shapes
        /// are in place.
        /// </summary>
        [SerializeField] private UnityEngine.UI.GraphicRaycaster buttonsGraphicRaycaster;

        [SerializeField] private GameObject choicesObject;          // 自分の
        [SerializeField] private GameObject questionParent;         // お手本

        /// <summary>
        /// Created anew by CreateQuesution each round; FixQuestionScale reads its scale as the
        /// landing size.
        /// </summary>
        private GameObject questionCube;                            // お手本のキューブ
        /// <summary>
        /// One holder per choice slot. The slot index is what OnClickAnswerBtn receives and is the
        /// key into colliderDict.
        /// </summary>
        [SerializeField] private GameObject[] choiceParents = new GameObject[3];
        [SerializeField] private Button[] choiceButtons;

        /// <summary>
        /// Local position, scale and rotation of the model, captured by FixQuestionScale.
        /// ShowAnimation tweens the picked choice to these values so it lands on the model.
        /// </summary>
        private Vector3 basePosition;
        private Vector3 baseScale;
        private Quaternion baseRotation;

        /// <summary>
        /// Local position set by the last FixChoiceScale call. All three calls use the same
        /// cubeMaxHeight, so they store the same value, and ChoicesMoveAnimation raises each choice
        /// to its y.
        /// </summary>
        private Vector3 choicesPosition;

        /// <summary>
        /// Slot index (0 to 2) holding the correct shape, set in CreateChoice.
        /// </summary>
        private int ansNum;

        [SerializeField] private GameObject prefabRootChoiceCubes;
        [SerializeField] private GameObject prefabRootTutorialCubes;
        [SerializeField] private GameObject prefabCube;

        /// <summary>
        /// Parsed copy of the model's block counts. CreateChoice fills it before any wrong choice
        /// is built because InstantiateCubes reads it to decide which wrong cubes get physics.
        /// </summary>
        [SerializeField] private int[] flippedAnswerBlocks;

        /// <summary>
        /// Common column height: the larger of the tallest count and the grid side. It drives cube
        /// placement, the complemented counts, the scale presets and the color.
        /// </summary>
        private int cubeMaxHeight;
        /// <summary>
        /// Slot tapped by the player. It is kept in a field so that EnableRigidbody, invoked later
        /// without arguments, knows which collider list to enable.
        /// </summary>
        private int selectedAnswer;

        /// <summary>
        /// Tutorial-only overlay of the complemented shape, parented to the model. Its Animator
        /// receives the OutOfScreen trigger.
        /// </summary>
        private Animator tutorialCube;
        /// <summary>
        /// Clone of the picked choice that stays in its slot while the original flies to the model;
        /// EnumShowCorrectAnswer recolors it.
        /// </summary>
        private GameObject duplicateCube;

        /// <summary>
        /// Resting orientation of the model and of the tutorial overlay root. The slightly rotated
        /// one is the start pose for the non-tutorial settle tween in LoadQuestion.
        /// </summary>
        private readonly Quaternion DEFAULT_QUATERNION = Quaternion.Euler(25, 135, -24);
        private readonly Quaternion SLIGHTLY_ROTATED_QUATERNION = Quaternion.Euler(34.108f, 180.643f, -0.476f);
        /// <summary>
        /// Orientation every choice root is created with.
        /// </summary>
        private readonly Quaternion ROTATED_QUATERNION = Quaternion.Euler(203.365f, 232.5f, -27f);
        [SerializeField] private GameObject prefabTutorialTransparentCube;
        [SerializeField] private UnityEngine.UI.Image fadeImage;
        [SerializeField] private Transform tutorial4thLayer;
        /// <summary>
        /// Tutorial-only hint object under the model. It stays inactive until QuestionFallAnimation
        /// shows it, and Submit hides it again.
        /// </summary>
        private GameObject transparentCube;
        /// <summary>
        /// Index 0 is the neutral color used for unpicked or wrong shapes. ChangeCubeMaterial
        /// chooses indices 1 to 4 by cubeMaxHeight.
        /// </summary>
        [SerializeField] Material[] cubeMaterials = new Material[6];   //2,3,4,5,6

        /// <summary>
        /// Tutorial hint animator. ChoicesMoveAnimation restarts it and Submit disables it.
        /// </summary>
        [SerializeField] private Animator scaleAnimator;

        /// <summary>
        /// Maps a wrong choice's slot index to the colliders of those of its cubes that got a
        /// Rigidbody. InstantiateCubes fills it, LoadQuestion empties it each round and
        /// EnableRigidbody switches the colliders on.
        /// </summary>
        [SerializeField] private Dictionary<int, List<BoxCollider>> colliderDict = new Dictionary<int, List<BoxCollider>>();

        /// <summary>
        /// Root objects of the three choices, indexed by slot.
        /// </summary>
        GameObject[] choiceCubes = new GameObject[3];

        public override void Load()
        {
            base.Load();
        }

        private void Destroy()
        {

        }

        /// <summary>
        /// 問題と選択肢に使うデータを作成し、生成する
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // colliderDict must be cleared first. InstantiateCubes uses Dictionary.Add keyed by
            // slot index, which throws if the previous round's key for that slot is still present.
            base.LoadQuestion(question);

            colliderDict.Clear();

            //4段目が残っていた時掃除
            if (tutorial4thLayer.childCount >= 1)
            {
                // Removes a correct-answer shape that a tutorial round parented under the
                // fourth-layer holder.
                foreach (Transform child in tutorial4thLayer)
                {
                    Destroy(child.gameObject);
                }
            }

            // Undoes the 0.2 enlargement that EnumShowCorrectAnswer applies to the correct slot's
            // holder, so the scale does not accumulate across rounds.
            foreach (var x in choiceParents)
            {
                x.transform.localScale = Vector3.one;
            }

            // データの作成
            var blocks = question["blocks"] as List<object>;
            var choicefake1 = question["choicefake1"] as List<object>;
            var choicefake2 = question["choicefake2"] as List<object>;

            // Each list item becomes a string. A missing key throws KeyNotFoundException. A value
            // that is not a List<object> leaves the cast null, so ConvertAll fails.
            levelData = new LevelData(Convert.ToInt32(question["sortingnum"]),
                                      Convert.ToInt32(question["id"]),
                                      Convert.ToString(question["name"]),
                                      Convert.ToInt32(question["level"]),
                                      Convert.ToString(question["subtitle"]),
                                      Convert.ToBoolean(question["is_hint"]),
                                      Convert.ToBoolean(question["is_touch_hint"]),
                                      blocks.ConvertAll(x => x.ToString()).ToArray(),
                                      choicefake1.ConvertAll(x => x.ToString()).ToArray(),
                                      choicefake2.ConvertAll(x => x.ToString()).ToArray());

            // 分解する
            var choicefake1List = new List<string>();
            // Each entry may hold several comma-separated counts, and splitting flattens them into
            // one cell per element. For example, ["1,2", "0,1"] becomes ["1","2","0","1"], a 2 by
            // 2 grid. The same list is reused for all three arrays, so it is cleared between uses.
            foreach (var x in levelData.choicefake1)
                choicefake1List.AddRange(x.Split(','));
            levelData.choicefake1 = choicefake1List.ToArray();
            choicefake1List.Clear();
            foreach (var x in levelData.choicefake2)
                choicefake1List.AddRange(x.Split(','));
            levelData.choicefake2 = choicefake1List.ToArray();
            choicefake1List.Clear();

            foreach (var x in levelData.blocks)
                choicefake1List.AddRange(x.Split(','));
            levelData.blocks = choicefake1List.ToArray();

            // 左右反転
            levelData.choicefake1 = FlipSymmetrically(levelData.choicefake1);
            // Only the wrong shapes are reversed. The model and the correct choice are both built
            // from the unreversed blocks, so their cells line up.
            levelData.choicefake2 = FlipSymmetrically(levelData.choicefake2);

            // Example: nine counts with the tallest at 2 give a 3 by 3 grid and a height of 3,
            // because the grid side outweighs the tallest column.
            int[] blockCounts = levelData.blocks.Select(int.Parse).ToArray();
            cubeMaxHeight = FindLargestHeight(blockCounts);

            // 前のゲームの問題、選択肢を破棄
            ObjectCreator.DestroyAllChild(questionParent);
            // Old shapes are destroyed before new ones are created, since CreateQuesution and
            // CreateChoice only add children.
            for (int i = 0; i < choiceParents.Length; i++)
            {
                ObjectCreator.DestroyAllChild(choiceParents[i]);
            }

            CreateQuesution();
            CreateChoice();

            // チュートリアルでなくなったときにチュートリアルキューブを削除
            if (!isTutorial)
            {
                // A non-tutorial round has no overlay to keep. The model then eases from a
                // slightly turned pose into the default one over 0.8 s.
                DestroyTutorialObject();

                questionCube.transform.localRotation = SLIGHTLY_ROTATED_QUATERNION;
                iTween.RotateTo(questionCube, iTween.Hash("rotation", DEFAULT_QUATERNION.eulerAngles, "time", 0.8f));
            }
        }

        /// <summary>
        /// The staged intro runs only in tutorial rounds. Other rounds show the shapes where
        /// LoadQuestion placed them.
        /// </summary>
        public override void OnStartedGame()
        {
            base.OnStartedGame();

            if (isTutorial)
                StartCoroutine(FirstAnimation());
        }

        /// <summary>
        /// 問題を生成する
        /// </summary>
        private void CreateQuesution()
        {
            // 四段目より手前は見えていて良いので、RootをChoiceCubesプレハブでつくってしまう
            questionCube = Instantiate(prefabRootChoiceCubes, Vector3.zero, DEFAULT_QUATERNION);
            // The model stacks each column up from y = 0 and gets no physics, so a cell with count
            // 2 fills heights 0 and 1. Parenting with worldPositionStays false keeps the creation
            // rotation as the local rotation, which FixQuestionScale then records.
            InstantiateCubes(questionCube.transform, levelData.blocks, true, false);

            questionCube.transform.SetParent(questionParent.transform, false);

            FixQuestionScale(questionCube);
            ChangeCubeMaterial(questionCube, true);

            if (isTutorial)
            {
                tutorialCube = Instantiate(prefabRootTutorialCubes, Vector3.zero, DEFAULT_QUATERNION).GetComponent<Animator>();
                // The overlay is the complement hanging from the top. It is set to an identity
                // local pose under the model so its cubes sit in the model's empty spaces.
                InstantiateDerivedCubes(tutorialCube.transform, levelData.blocks, false);

                tutorialCube.transform.SetParent(questionCube.transform, false);
                tutorialCube.transform.localPosition = Vector3.zero;
                tutorialCube.transform.localRotation = Quaternion.identity;
                tutorialCube.transform.localScale = Vector3.one;

                ChangeCubeMaterial(tutorialCube.gameObject, true);

                transparentCube = Instantiate(prefabTutorialTransparentCube, Vector3.zero, Quaternion.identity);
                transparentCube.transform.SetParent(questionCube.transform, false);
                transparentCube.transform.localPosition = new Vector3(0.53f, 0.53f, 0.53f);
                transparentCube.transform.localScale = new Vector3(1, 1, 1);
                transparentCube.SetActive(false);
            }
        }

        /// <summary>
        /// 選択肢を生成する
        /// </summary>
        private void CreateChoice()
        {
            // ランダムに3つの中から適当なやつを挿入
            var choiceOrder = new List<int> { 0, 1, 2 };
            // The shuffled values decide each slot's content: 0 is the answer, 1 the first fake
            // and 2 the second. For example, order [2,0,1] puts the answer in slot 1 and sets
            // ansNum to 1.
            choiceOrder.Shuffle();

            flippedAnswerBlocks = levelData.blocks.Select(int.Parse).ToArray();

            int blocksDim = (int)Mathf.Sqrt(levelData.blocks.Length);
            for (int i = 0; i < 3; i++)
            {
                choiceCubes[i] = Instantiate(prefabRootChoiceCubes, Vector3.zero, ROTATED_QUATERNION);

                if (choiceOrder[i] == 0)
                {
                    // 正解
                    InstantiateDerivedCubes(choiceCubes[i].transform, levelData.blocks, false);
                    ansNum = i;

                    // In a tutorial the correct shape goes under the fourth-layer holder instead
                    // of its slot. The outer slots are shifted to x = -4 or 4, and the shape and
                    // all its descendants move to the Loading layer.
                    if (isTutorial)
                    {
                        choiceCubes[i].transform.SetParent(tutorial4thLayer, false);

                        FixChoiceScale(choiceCubes[i]);
                        ChangeCubeMaterial(choiceCubes[i], true);

                        if (i == 0 || i == 2)
                        {
                            choiceCubes[i].transform.localPosition = new Vector3(i == 0 ? -4 : 4, choiceCubes[i].transform.localPosition.y, choiceCubes[i].transform.localPosition.z);
                        }
                        choiceCubes[i].layer = LayerMask.NameToLayer("Loading");
                        RecursivelySetLayer(choiceCubes[i].transform, LayerMask.NameToLayer("Loading"));
                    }
                    else
                    {
                        choiceCubes[i].transform.SetParent(choiceParents[i].transform, false);

                        FixChoiceScale(choiceCubes[i]);
                        ChangeCubeMaterial(choiceCubes[i], true);
                    }

                }
                else
                {
                    // ハズレ
                    var trans = choiceCubes[i].transform;
                    // Wrong shapes hang from the top like the answer. Passing the slot index with
                    // physics on registers their colliders in colliderDict under that slot.
                    var choiceFake = choiceOrder[i] == 1 ? levelData.choicefake1 : levelData.choicefake2;
                    var index = i;
                    InstantiateCubes(trans, choiceFake, false, true, index);
                    choiceCubes[i].transform.SetParent(choiceParents[i].transform, false);

                    FixChoiceScale(choiceCubes[i]);
                    ChangeCubeMaterial(choiceCubes[i], true);
                }
            }
        }

        /// <summary>
        /// Depth-first walk that gives every descendant the Loading layer.
        /// </summary>
        private void RecursivelySetLayer(Transform trans, int layer)
        {
            foreach (Transform child in trans)
            {
                child.gameObject.layer = LayerMask.NameToLayer("Loading");
                if (child.childCount > 0)
                    RecursivelySetLayer(child, layer);
            }
        }

        /// <summary>
        /// blocks配列からキューブを生成する
        /// </summary>
        /// <param name="blocks"></param>
        private void InstantiateCubes(Transform parent, string[] blocks, bool fromBottom = false, bool putRigidBody = true, int choiceIndex = -1)
        {
            // Cell i maps to column i % side and row i / side, where side is the integer square
            // root of the cell count. With side 3, cell 5 sits at column 2, row 1.
            var intBlocks = blocks.Select(int.Parse).ToArray();
            int blocksDim = (int)Mathf.Sqrt(blocks.Length);

            List<BoxCollider> boxColliderList = new List<BoxCollider>();
            if (putRigidBody && choiceIndex != -1)
            {
                colliderDict.Add(choiceIndex, boxColliderList);
            }

            for (int i = 0; i < blocks.Length; i++)
            {
                int col = i % blocksDim, row = i / blocksDim;
                int counts = intBlocks[i];

                if (fromBottom)
                {
                    for (int j = 0; j < counts; j++)
                    {
                        GameObject cube = Instantiate(prefabCube);
                        cube.transform.SetParent(parent, false);
                        cube.transform.localPosition = new Vector3(col, j, row);
                        cube.transform.name = "(" + col + "," + j + "," + row + ")";
                    }
                }
                else
                {
                    // Hanging shapes fill downward from cubeMaxHeight - 1. With height 3 and count
                    // 2, the cubes sit at y = 2 and 1.
                    for (int j = cubeMaxHeight - 1; j > cubeMaxHeight - 1 - counts; j--)
                    {
                        GameObject cube = Instantiate(prefabCube);
                        cube.transform.SetParent(parent, false);
                        cube.transform.localPosition = new Vector3(col, j, row);
                        var renderList = cube.GetComponentsInChildren<MeshRenderer>();
                        var selectedRenderer = renderList.Where(rend => rend.name == "立方体").FirstOrDefault();
                        
                        // 落下ステージ部分
                        if (putRigidBody && flippedAnswerBlocks[i] >= j + 1)
                        {
                            // A hanging cube gets physics only when the model's count in the same
                            // cell reaches its height, that is, when the model already fills that
                            // spot (flippedAnswerBlocks[i] >= j + 1). With a model count of 2, a
                            // cube at y = 1 qualifies and one at y = 2 does not. Gravity stays off
                            // and the collider stays disabled until EnableRigidbody.
                            Rigidbody rigidbody = cube.AddComponent<Rigidbody>();
                            BoxCollider boxCollider = cube.GetComponentInChildren<BoxCollider>();
                            boxCollider.enabled = false;
                            rigidbody.useGravity = false;
                            rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                            rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                            boxColliderList.Add(boxCollider);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the correct shape. Each count becomes maxHeight minus that count, hung from the
        /// top. With height 3, a model column of 1 gets cubes at y = 2 and 1, so the column ends up
        /// full. Cube names carry k, the index counted from the top.
        /// </summary>
        private void InstantiateDerivedCubes(Transform parent, string[] blocks, bool fromBottom = false)
        {
            var intBlocks = blocks.Select(int.Parse).ToArray();
            int blocksDim = (int)Mathf.Sqrt(blocks.Length);

            // 導出されたブロックを生成する
            intBlocks = DeriveAnswerFromBlocks(intBlocks, cubeMaxHeight);

            for (int i = 0; i < blocks.Length; i++)
            {
                int col = i % blocksDim, row = i / blocksDim;
                int counts = intBlocks[i];

                if (fromBottom)
                {
                    for (int j = 0; j < counts; j++)
                    {
                        GameObject cube = Instantiate(prefabCube);
                        cube.transform.SetParent(parent, false);
                        cube.transform.localPosition = new Vector3(col, j, row);
                        cube.transform.name = "(" + col + "," + j + "," + row + ")";
                    }
                }
                else
                {
                    for (int j = cubeMaxHeight - 1, k = 0; k < counts; j--, k++)
                    {
                        GameObject cube = Instantiate(prefabCube);
                        cube.transform.SetParent(parent, false);
                        cube.transform.localPosition = new Vector3(col, j, row);
                        cube.transform.name = "(" + col + "," + k + "," + row + ")";
                    }
                }
            }
        }

        /// <summary>
        /// 左右反転
        /// </summary>
        private string[] FlipSymmetrically(string[] blocks)
        {
            // Reverses element order; for example, ["1","2","3","4"] gives ["4","3","2","1"]. On a
            // square grid this moves cell (col,row) to (side-1-col, side-1-row). The input array
            // is left untouched.
            string[] derivedBlocks = blocks.ToArray();
            for (int i = 0; i < blocks.Length; i++)
            {
                derivedBlocks[i] = blocks[blocks.Length - 1 - i];
            }
            return derivedBlocks;
        }

        /// <summary>
        /// 上描画から数を計算する。
        /// 【例】10 - blocks = answer
        /// </summary>
        /// <param name="blocks"></param>
        /// <returns></returns>
        private int[] DeriveAnswerFromBlocks(int[] blocks, int maxHeight)
        {
            // Absolute difference from maxHeight; for example, counts [0,1,3] with height 3 give
            // [3,2,0]. Counts never exceed cubeMaxHeight, because FindLargestHeight includes the
            // tallest count.
            int[] derivedBlocks = blocks.ToArray();
            for (int i = 0; i < blocks.Length; i++)
            {
                derivedBlocks[i] = Mathf.Abs(blocks[i] - maxHeight);
            }
            return derivedBlocks;
        }

        /// <summary>
        /// キューブの最大の列数を求める
        /// </summary>
        /// <param name="blocks"></param>
        /// <returns></returns>
        private int FindLargestHeight(int[] blocks)
        {
            // -1 marks that no value has been read yet. An empty array leaves it at -1 and the
            // side at 0, so the method returns 0.
            int largest = -1;

            foreach (var x in blocks)
            {
                if (largest == -1) largest = x;
                else if (largest < x) largest = x;
            }
            int blocksDim = (int)Mathf.Sqrt(blocks.Length);

            return largest > blocksDim ? largest : blocksDim;
        }

        // NOTE: 問題のキューブのサイズを調整する。手動でがんばる。やめて
        private void FixQuestionScale(GameObject cube)
        {
            // There is one preset per height from 2 to 6. Any other height logs an error and keeps
            // the transform as created, and the values recorded below still become the landing
            // target.
            switch (cubeMaxHeight)
            {
                case 2:
                    cube.transform.localPosition = new Vector3(0.125f, 1.4f, -1);
                    cube.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                    break;

                case 3:
                    cube.transform.localPosition = new Vector3(0.25f, 1.45f, -1);
                    cube.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
                    break;

                case 4:
                    cube.transform.localPosition = new Vector3(0.1f, 1.5f, -1);
                    cube.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
                    break;

                case 5:
                    cube.transform.localPosition = new Vector3(0.2f, 1.56f, -1);
                    cube.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                    break;

                case 6:
                    cube.transform.localPosition = new Vector3(0.2f, 1.63f, -1);
                    cube.transform.localScale = new Vector3(0.58f, 0.58f, 0.58f);
                    break;

                default:
                    Debug.LogError("size greater than 6! Unhandled case!");
                    break;
            }

            basePosition = cube.transform.localPosition;
            baseRotation = cube.transform.localRotation;
            baseScale = questionCube.transform.localScale;
        }

        /// <summary>
        /// 解答のキューブのサイズを調整する。手動でがんばる。やめて
        /// </summary>
        /// <param name="cube"></param>
        void FixChoiceScale(GameObject cube)
        {
            // Each preset puts the choice root at local z = -10 with a smaller scale for taller
            // shapes. Any other height logs an error and leaves the transform unchanged.
            switch (cubeMaxHeight)
            {
                case 2:
                    cube.transform.localPosition = new Vector3(0, 0.2f, -10);
                    cube.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                    break;

                case 3:
                    cube.transform.localPosition = new Vector3(0, 0, -10);
                    cube.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                    break;

                case 4:
                    cube.transform.localPosition = new Vector3(0, 0.3f, -10);
                    cube.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                    break;

                case 5:
                    cube.transform.localPosition = new Vector3(0, 0, -10);
                    cube.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
                    break;

                case 6:
                    cube.transform.localPosition = new Vector3(-0.02f, 0.17f, -10);
                    cube.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
                    break;

                default:
                    Debug.LogError("size greater than 6! Unhandled case!");
                    break;
            }

            choicesPosition = cube.transform.localPosition;
        }

        /// <summary>
        /// 不正解だったときに正解を同色表示
        /// </summary>
        /// <returns></returns>
        IEnumerator EnumShowCorrectAnswer()
        {
            // After a 0.5 s pause, a wrong pick stays as it is, the correct slot grows by 0.2 and
            // is colored, and every other shape turns neutral. The clone left in the picked slot
            // is colored only when the pick was right.
            yield return new WaitForSeconds(0.5f);

            for (int i = 0; i < choiceCubes.Length; i++)
            {
                // 不正解の自分の選択はそのまま
                if (i == selectedAnswer && i != ansNum)
                {
                    continue;
                }

                if (i == ansNum)
                {
                    choiceParents[i].transform.localScale += new Vector3(0.2f, 0.2f, 0.2f);
                    ChangeCubeMaterial(choiceCubes[i], true);
                }
                else
                {
                    foreach (Transform child in choiceCubes[i].transform)
                    {
                        MeshRenderer childMeshRenderer = child.GetComponentInChildren<MeshRenderer>();
                        childMeshRenderer.material = cubeMaterials[0];
                    }
                }
            }

            if (selectedAnswer == ansNum)
            {
                ChangeCubeMaterial(duplicateCube, true);
            }
            else
            {
                foreach (Transform child in duplicateCube.transform)
                {
                    MeshRenderer childMeshRenderer = child.GetComponentInChildren<MeshRenderer>();
                    childMeshRenderer.material = cubeMaterials[0];
                }
            }

            yield return null;
        }

        /// <summary>
        /// キューブの着色を行う
        /// </summary>
        /// <param name="cube"></param>
        void ChangeCubeMaterial(GameObject cube, bool coloring)
        {
            // Heights 2 to 6 map to palette indices 1, 2, 3, 3 and 4. Any other height, or
            // coloring set to false, uses index 0. Only MeshRenderers on objects named 立方体 change;
            // other renderers are skipped.
            var height = cubeMaxHeight;
            var material = cubeMaterials[0];

            if (coloring)
            {
                switch (height)
                {
                    case 2:     //赤
                        material = cubeMaterials[1];
                        break;
                    case 3:     //黄
                        material = cubeMaterials[2];
                        break;
                    case 4:     //緑
                        material = cubeMaterials[3];
                        break;
                    case 5:     //緑
                        material = cubeMaterials[3];
                        break;
                    case 6:     //青
                        material = cubeMaterials[4];
                        break;
                }
            }

            var transLists = (cube.GetComponentsInChildren<Transform>());
            foreach (var transList in transLists)
            {
                if (transList.GetComponent<MeshRenderer>() != null)
                {
                    if (transList.name == "立方体")
                    {
                        transList.GetComponent<MeshRenderer>().material = material;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// 解答ボタンを押した時に呼ばれる
        /// </summary>
        public void OnClickAnswerBtn(int selectedNum)
        {
            // Taps during an answer in progress are ignored. selectedAnswer is stored before
            // Submit starts because EnableRigidbody reads it later.
            if (answering)
                return;

            // スタートボタンの受付終了
            OnClickAnswer();

            StartCoroutine(Submit(selectedAnswer = selectedNum));
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT, false);
        }

        /// <summary>
        /// 解答送信
        /// </summary>
        /// <param name="selectedNum"></param>
        /// <returns></returns>
        IEnumerator Submit(int selectedNum)
        {

            // Hides the tutorial aids and re-enables every choice button, undoing what
            // QuestionFallAnimation disabled.
            if (isTutorial)
            {
                fadeImage.gameObject.SetActive(false);
                transparentCube.SetActive(false);
                scaleAnimator.enabled = false;

                foreach (var child in choiceButtons)
                {
                    child.enabled = true;
                }
            }

            // 未選択のキューブの色を標準色に変更する
            for (int i = 0; i < choiceCubes.Length; i++)
            {
                // Every slot except the picked one turns neutral right away.
                if (i == selectedNum)
                {
                    continue;
                }

                foreach (Transform child in choiceCubes[i].transform)
                {
                    MeshRenderer childMeshRenderer = child.GetComponentInChildren<MeshRenderer>();
                    childMeshRenderer.material = cubeMaterials[0];
                }
            }

            // 動かす用のキューブを生成する
            duplicateCube = Instantiate(
                choiceCubes[selectedNum],
                choiceCubes[selectedNum].transform.position - new Vector3(0, 0, -5),
                choiceCubes[selectedNum].transform.localRotation,
                choiceCubes[selectedNum].transform.parent);

            // The clone above is placed 5 units further along world z than the picked shape, under
            // the same parent. The picked original is then animated, and the result is sent as
            // correctness plus the slot index as a string.
            yield return ShowAnimation(selectedNum);

            yield return SubmitAnswer(selectedNum == ansNum, selectedNum.ToString());
        }

        /// <summary>
        /// Turns on the colliders stored for the picked slot. The correct slot is never registered
        /// in colliderDict, so a right pick enables nothing.
        /// </summary>
        void EnableRigidbody()
        {
            if (colliderDict.ContainsKey(selectedAnswer))
            {
                colliderDict[selectedAnswer].ForEach(collider =>
                {
                    collider.enabled = true;
                });
            }
        }

        /// <summary>
        /// 移動アニメーションを再生する
        /// </summary>
        /// <param name="selectedNum"></param>
        /// <returns></returns>
        private IEnumerator ShowAnimation(int selectedNum)
        {
            // SetParent keeps the world placement, so the tweens start from where the shape was
            // and end at the model's recorded local pose after 1 s.
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MAKECUBE_SHOT, false);
            choiceCubes[selectedNum].transform.SetParent(questionParent.transform);

            iTween.MoveTo(choiceCubes[selectedNum],
                            iTween.Hash("x", basePosition.x, "y", basePosition.y, "z", basePosition.z,
                                        "islocal", true, "time", 1.0f,
                                        "easetype", iTween.EaseType.easeInExpo));
            iTween.ScaleTo(choiceCubes[selectedNum],
                            iTween.Hash("x", baseScale.x, "y", baseScale.y, "z", baseScale.z,
                                        "islocal", true, "time", 1.0f,
                                        "easetype", iTween.EaseType.linear));
            iTween.RotateTo(choiceCubes[selectedNum],
                            iTween.Hash("x", baseRotation.eulerAngles.x, "y", baseRotation.eulerAngles.y, "z", baseRotation.eulerAngles.z,
                                        "islocal", true, "time", 1.0f,
                                        "easetype", iTween.EaseType.linear));

            // Colliders wake 0.93 s in, just before the 1 s tweens end.
            Invoke("EnableRigidbody", 0.93f);

            yield return new WaitForSeconds(1.0f);
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MAKECUBE_DONE, false);

            // ShakeThemAll
            iTween.ShakePosition(questionParent, iTween.Hash("y", 0.1f, "z", 0.1f, "time", 0.2f));

            // The reveal runs after the model holder's 0.2 s shake has started.
            yield return EnumShowCorrectAnswer();
        }

        /// <summary>
        /// Tutorial intro. Clicks are blocked while the model starts at y = 8 and the choices at y
        /// = -7. The model drops, the choices rise, then clicks are re-enabled and the sequence
        /// waits 1.4 s.
        /// </summary>
        private IEnumerator FirstAnimation()
        {
            buttonsGraphicRaycaster.enabled = false;
            questionCube.transform.localPosition = new Vector3(questionCube.transform.localPosition.x, 8, questionCube.transform.localPosition.z);
            choiceCubes[0].transform.localPosition = new Vector3(choiceCubes[0].transform.localPosition.x, -7.0f, choiceCubes[0].transform.localPosition.z);
            choiceCubes[1].transform.localPosition = new Vector3(choiceCubes[1].transform.localPosition.x, -7.0f, choiceCubes[1].transform.localPosition.z);
            choiceCubes[2].transform.localPosition = new Vector3(choiceCubes[2].transform.localPosition.x, -7.0f, choiceCubes[2].transform.localPosition.z);

            yield return new WaitForSeconds(0.35f);
            yield return QuestionFallAnimation();
            yield return ChoicesMoveAnimation();
            buttonsGraphicRaycaster.enabled = true;
            yield return new WaitForSeconds(1.4f);
        }

        /// <summary>
        /// 見本キューブが落ちる
        /// </summary>
        private IEnumerator QuestionFallAnimation()
        {
            // Leaves only the correct choice colored and clickable; Submit re-enables the buttons.
            for (int i = 0; i < choiceCubes.Length; i++)
            {
                // 正解以外なら
                if (i != ansNum)
                {
                    foreach (Transform child in choiceCubes[i].transform)
                    {
                        MeshRenderer childMeshRenderer = child.GetComponentInChildren<MeshRenderer>();
                        childMeshRenderer.material = cubeMaterials[0];
                    }
                    choiceButtons[i].enabled = false;
                }
            }
            // The model bounces to y = 1.4 over 1 s. At 0.42 s the overlay is detached to world
            // space and told to leave. Then a dark veil fades in and the transparent hint appears.
            iTween.MoveTo(questionCube, iTween.Hash("y", 1.4, "islocal", true, "time", 1.0f, "easetype", iTween.EaseType.easeOutBounce));
            yield return new WaitForSeconds(0.42f);
            if (tutorialCube != null)
            {
                tutorialCube.transform.SetParent(null);
                tutorialCube.SetTrigger("OutOfScreen");

            }
            yield return new WaitForSeconds(0.5f);

            fadeImage.gameObject.SetActive(true);
            iTween.ColorTo(fadeImage.gameObject, new Color(0, 0, 0, 0.355f), 0.2f);
            yield return new WaitForSeconds(0.2f);
            transparentCube.SetActive(true);
        }

        /// <summary>
        /// All three choices spring to the recorded y over 0.35 s. In a tutorial, Rebind resets the
        /// hint animator before Play is triggered again.
        /// </summary>
        private IEnumerator ChoicesMoveAnimation()
        {
            iTween.MoveTo(choiceCubes[0],
                iTween.Hash("y", choicesPosition.y, "islocal", true, "time", 0.35f, "easetype", iTween.EaseType.easeOutBack));
            iTween.MoveTo(choiceCubes[1],
                iTween.Hash("y", choicesPosition.y, "islocal", true, "time", 0.35f, "easetype", iTween.EaseType.easeOutBack));
            iTween.MoveTo(choiceCubes[2],
                iTween.Hash("y", choicesPosition.y, "islocal", true, "time", 0.35f, "easetype", iTween.EaseType.easeOutBack));
            yield return new WaitForSeconds(0.35f);

            if (isTutorial)
            {
                scaleAnimator.Rebind();
                scaleAnimator.enabled = true;
                scaleAnimator.SetTrigger("Play");
            }
        }

        /// <summary>
        /// Called by LoadQuestion only in non-tutorial rounds, after the new shapes exist.
        /// </summary>
        private void DestroyTutorialObject()
        {
            if (tutorialCube != null) Destroy(tutorialCube);
        }
    }


}

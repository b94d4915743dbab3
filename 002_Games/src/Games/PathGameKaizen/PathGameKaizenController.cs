/*
 * Loads a question into a prefab canvas chosen by the answer length, then tracks which piece type
 * sits in each frame and submits the result once all frames are filled. LoadQuestion parses the
 * dictionary into LevelData inside a coroutine and calls Init. Init rebuilds the canvas only on
 * the first load or a level change, and otherwise returns pieces to their starting parents. Frames
 * are initialised before pieces because InitializeFrames writes -1 markers into answerArray that
 * InitializePieces shuffles. The drag handler reports moves through AddPieceToFrame and
 * RemovePieceFromFrame.
 */
using Const;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.PathGameKaizen
{
    /// <summary>
    /// One question's fields as parsed from the dictionary. ans holds each frame's piece type,
    /// init_state marks frames filled from the start, and star_state turns stars on or off.
    /// </summary>
    public struct LevelData
    {
        public int sortingnum;
        public int id;
        public string name;
        public int level;
        public string subtitle;
        public bool is_hint;
        public int is_taikai;
        public bool is_touch_hint;

        public bool[] star_state;
        public int[] ans;
        public bool[] init_state;

        public bool fake_choises;

        public LevelData(int sortingnum, int id, string name, int level, string subtitle, bool is_hint, bool is_touch_hint, int is_taikai, bool[] star_state, int[] ans, bool[] init_state, bool fake_choises)
        {
            this.sortingnum = sortingnum;
            this.id = id;
            this.name = name;
            this.level = level;
            this.subtitle = subtitle;
            this.is_hint = is_hint;
            this.is_touch_hint = is_touch_hint;
            this.is_taikai = is_taikai;
            this.star_state = star_state;
            this.ans = ans;
            this.init_state = init_state;
            this.fake_choises = fake_choises;
        }
    }

    public class PathGameKaizenController : IGameController
    {
        /// <summary>
        /// True until the first Init, which must build a canvas whatever the level is.
        /// </summary>
        private bool initialGameLoad = true;
        [SerializeField]
        private GameObject canvasParent;
        [SerializeField]
        public GameObject[] canvasPrefabs;
        /// <summary>
        /// inputFrameArray holds the piece type placed in each frame, or -1 after removal.
        /// isFrameFilledArray flags which frames hold a piece.
        /// </summary>
        [SerializeField]
        private int[] inputFrameArray;
        [SerializeField]
        private bool[] isFrameFilledArray;
        private LevelData levelData;
        private PathGameKaizenPiece[] piecesArray;
        private PathGameKaizenStar[] starArray;
        private PathGameKaizenFrame[] frameArray;
        private int currentLevel;
        /// <summary>
        /// Copy of ans with prefilled frames set to -1. A shuffled copy of it decides which type
        /// each piece slot receives.
        /// </summary>
        private int[] answerArray = null;
        private GameObject answerSpace = null;
        private int previousLevel;

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            StartCoroutine(EnumLoadLevel(question));
        }

        private IEnumerator EnumLoadLevel(Dictionary<string, object> questions)
        {
            // An as cast yields null when an entry is not a List<object>, and ConvertAll below
            // would then throw.
            List<object> star_state = questions["star_state"] as List<object>;
            List<object> ans = questions["ans"] as List<object>;
            List<object> init_state = questions["init_state"] as List<object>;

            levelData = new LevelData(
                //sortingnum, id, name, level, subtitle, is_hint, is_touch_hint, is_taikai, star_state, ans, init_state, fake_choises
                System.Convert.ToInt32(questions["sortingnum"]),
                System.Convert.ToInt32(questions["id"]),
                System.Convert.ToString(questions["name"]),
                System.Convert.ToInt32(questions["level"]),
                System.Convert.ToString(questions["subtitle"]),
                System.Convert.ToBoolean(questions["is_hint"]),
                System.Convert.ToBoolean(questions["is_touch_hint"]),
                System.Convert.ToInt32(questions["is_taikai"]),
                star_state.ConvertAll<bool>(System.Convert.ToBoolean).ToArray(),
                ans.ConvertAll<int>(System.Convert.ToInt32).ToArray(),
                init_state.ConvertAll<bool>(System.Convert.ToBoolean).ToArray(),
                System.Convert.ToBoolean(questions["fake_choises"])
            );

            Init();

            yield return null;
        }

        private void Init()
        {
            this.previousLevel = this.currentLevel;

            // The canvas index follows the ans length. Example: nine answers select prefab 4. A
            // length not listed keeps currentLevel, so the same canvas is reused.
            switch (this.levelData.ans.Length)
            {
                case 2: this.currentLevel = 0; break;
                case 3: this.currentLevel = 1; break;
                case 4: this.currentLevel = 2; break;
                case 6: this.currentLevel = 3; break;
                case 9: this.currentLevel = 4; break;
                case 12: this.currentLevel = 5; break;
                case 16: this.currentLevel = 6; break;
            }
            if (this.initialGameLoad)
            {
                this.initialGameLoad = false;
                LoadNewLevel();
                InitializeArrays();
            }
            else if(this.previousLevel != this.currentLevel && !this.initialGameLoad)
            {
                Array.Clear(this.starArray, 0, this.starArray.Length);
                Array.Clear(this.piecesArray, 0, this.piecesArray.Length);
                Array.Clear(this.frameArray, 0, this.frameArray.Length);
                LoadNewLevel();
                InitializeArrays();
            }
            else
            {
                // For the same level the existing canvas is reused, so answer-space children
                // hidden last time are shown again and pieces go back to their initial parents.
                ResetPiecesToInitialPosition();
            }
            // InitializeFrames must run before InitializePieces, because InitializePieces reads
            // the -1 markers that InitializeFrames writes into answerArray.
            InitializeStars();
            InitializeFrames();
            InitializePieces();
        }

        private IEnumerator OnAnswerGiven(bool isCorrect)
        {
            this.OnClickAnswer();

            yield return this.SubmitAnswer(isCorrect, null);
        }

        public void CheckAnswers()
        {
            // Any empty frame ends the check without submitting anything.
            bool filled = true;

            for(int i = 0; i < this.levelData.ans.Length; i++)
            {
                if (!this.isFrameFilledArray[i])
                {
                    filled = false;
                    break;
                }
            }

            if (filled)
            {
                // correct is reassigned at each index, and only a full pass with no mismatch
                // leaves it true. The first mismatch submits a wrong answer at once. Example: ans
                // [2,5,1] with input [2,5,1] submits true, while input [2,4,1] submits false at
                // index 1.
                bool correct = false;

                for (int i = 0; i < this.inputFrameArray.Length; i++)
                {
                    if (this.inputFrameArray[i] != this.levelData.ans[i])
                    {
                        correct = false;
                        Answer(false);
                        break;
                    }
                    else
                    {
                        correct = true;
                    }
                }

                if (correct)
                {
                    Answer(true);
                }
            }
        }

        public void AddPieceToFrame(int location, int pieceType)
        {
            // Only records the placement. The judgement is left to CheckAnswers.
            this.isFrameFilledArray[location] = true;
            this.inputFrameArray[location] = pieceType;
        }

        public void RemovePieceFromFrame(int location, int pieceType)
        {
            this.isFrameFilledArray[location] = false;
            // -1 marks an emptied frame so it cannot equal any answer type.
            this.inputFrameArray[location] = -1;
        }

        private void ResetPiecesToInitialPosition()
        {
            for(int i = 0; i < this.levelData.ans.Length; i++)
            {
                this.answerSpace.transform.GetChild(i).gameObject.SetActive(true);                
            }
            foreach (PathGameKaizenPiece p in this.piecesArray)
            {
                // Moving each piece back to its initial parent undoes the previous question's
                // placements.
                p.transform.SetParent(p.GetInitialParent());
            }
        }

        private void InitializeArrays()
        {
            this.starArray = new PathGameKaizenStar[this.levelData.star_state.Length];
            this.frameArray = new PathGameKaizenFrame[this.levelData.ans.Length];
            this.piecesArray = new PathGameKaizenPiece[this.levelData.ans.Length];
            this.inputFrameArray = new int[this.levelData.ans.Length];
            this.isFrameFilledArray = new bool[this.levelData.init_state.Length];
            // FindObjectsOfType returns only active objects. Stars and frames are matched to data
            // by their own numbers rather than by array position.
            this.starArray = FindObjectsOfType<PathGameKaizenStar>();
            this.piecesArray = FindObjectsOfType<PathGameKaizenPiece>();
            this.frameArray = FindObjectsOfType<PathGameKaizenFrame>();
            // The answer space is looked up by name, so the instantiated canvas needs an active
            // object named Answer Space.
            this.answerSpace = GameObject.Find("Answer Space");
            this.answerArray = new int[this.levelData.ans.Length];
        }

        private void InitializeStars()
        {
            foreach (PathGameKaizenStar s in this.starArray)
            {
                s.InitializeStar(this.levelData.star_state[s.GetStarNumber()]);
            }
        }

        private void InitializePieces()
        {
            // The shuffle works on a copy so that answerArray keeps frame order.
            int[] tempArray = new int[answerArray.Length];
            Array.Copy(answerArray, tempArray, answerArray.Length);
            ShuffleArray(tempArray);
            for(int i = 0; i < answerArray.Length; i++)
            {
                // Example: ans [3,1,4] with frame 1 prefilled gives answerArray [3,-1,4]. A
                // shuffle to [4,-1,3] gives piece 0 type 4 and piece 2 type 3, and piece 1 gets
                // type 0 with its parent hidden.
                if(tempArray[i] != -1)
                {
                    this.piecesArray[i].InitializePiece(tempArray[i]);
                }
                else
                {
                    this.piecesArray[i].InitializePiece(0);
                    this.piecesArray[i].transform.parent.gameObject.SetActive(false);
                }
            }
        }

        private void InitializeFrames()
        {
            // Fresh arrays are made for each question, so the previous placements are dropped.
            this.inputFrameArray = new int[this.levelData.ans.Length];
            this.isFrameFilledArray = new bool[this.levelData.init_state.Length];
            // Overwrites the zeros that Answer left, so answerArray must already have the ans
            // length from InitializeArrays.
            Array.Copy(this.levelData.ans, this.answerArray, this.levelData.ans.Length);

            foreach (PathGameKaizenFrame f in this.frameArray)
            {
                f.InitializeFrame(this.levelData.init_state[f.frameNumber], this.levelData.ans[f.frameNumber]);

                // A frame fixed by init_state counts as filled with its correct type, so
                // CheckAnswers treats it as answered.
                if (f.GetIsTaken())
                {
                    this.isFrameFilledArray[f.frameNumber] = true;
                    this.inputFrameArray[f.frameNumber] = this.levelData.ans[f.frameNumber];
                    this.piecesArray[f.frameNumber].SetIsActive(false);
                    this.answerArray[f.frameNumber] = -1;
                }
                else
                {
                    this.isFrameFilledArray[f.frameNumber] = false;
                }
            }
        }

        private void LoadNewLevel()
        {
            // Every child of canvasParent is removed, then the prefab for currentLevel is
            // instantiated under it.
            foreach (Transform t in canvasParent.transform)
            {
                // Destroy takes effect at frame end, so the old canvas is deactivated first to keep
                // InitializeArrays' scene search right after this from finding it.
                t.gameObject.SetActive(false);
                Destroy(t.gameObject);
            }
            Instantiate(
                canvasPrefabs[currentLevel],
                canvasParent.transform
            );
        }

        public void Answer(bool answer)
        {            
            // Clears the placements before submitting. Init rebuilds them for the next question.
            Array.Clear(this.inputFrameArray, 0, this.inputFrameArray.Length);
            Array.Clear(this.isFrameFilledArray, 0, this.isFrameFilledArray.Length);
            Array.Clear(this.answerArray, 0, this.answerArray.Length);
            StartCoroutine(OnAnswerGiven(answer));
        }

        private int[] ShuffleArray(int[] array)
        {
            System.Random random = new System.Random();
            // Fisher–Yates shuffle in place: each pass swaps the last unshuffled element with a
            // random one at or before it. Example: for length 3, index 2 swaps with j in 0..2,
            // then index 1 with j in 0..1, then index 0 with itself.
            for(int i = array.Length; i > 0; i--)
            {
                int j = random.Next(i);
                int temp = array[j];
                array[j] = array[i - 1];
                array[i - 1] = temp;
            }
            return array;
        }
    }
}

/*
 * Runs a find-the-square puzzle on a 7 by 7 grid of dot buttons: each question's data gives the
 * preset dots plus the index of the one missing corner, and the player taps the dot they think
 * completes a square. LoadQuestion resets the board and places the preset dots. OnClickVertexBtn
 * locks the board and starts ShowAns, which draws every square the tapped dot forms in the
 * incorrect material, then the answer square in the correct material, then submits the result.
 * Board state lives in the shared fields points, ansNum, selectedNum and buttonGridPos, so
 * InitQuesiton and CreateQuestion must run before any tap.
 */
using System.Collections; 
using System.Collections.Generic; 
using UnityEngine; 
using UnityEngine.UI;   

namespace Games.IcFindSquare
{
    public class ICFindsquareController : IGameController
    {
        [SerializeField]
        private Transform canvas;
        [SerializeField]
        private Image frame;
        [SerializeField]
        private GameObject answerLine;
        [SerializeField]
        private Material correctLineMaterial;
        [SerializeField]
        private Material incorrectLineMaterial;
        [SerializeField]
        private Sprite playerDotSprite;
        [SerializeField]
        private Sprite initialDotSprite;
        [SerializeField]
        private Sprite ghostDotSprite;
        [SerializeField]
        private Sprite hintSprite;
        [SerializeField]
        private Sprite normalFrameSprite;
        [SerializeField]
        private Sprite correctFrameSprite;
        [SerializeField]
        private Sprite incorrectFrameSprite;

        /// <summary>
        /// Filled once from the frame's child buttons; a button's position in this array is its
        /// grid index, read as column index % 7 and row index / 7.
        /// </summary>
        private Button[] VertexBtns;
        /// <summary>
        /// Four reusable segments that outline the answer square; they are created once, hidden at
        /// each reset and shown at the end of CreateSquare.
        /// </summary>
        private GameObject answerline1;
        private GameObject answerline2;
        private GameObject answerline3;
        private GameObject answerline4;

        /// <summary>
        /// Raw question list from nextQuestion["point"]: element 0 is the answer index, and the
        /// rest are the preset dots.
        /// </summary>
        private IList points;
        private bool initialized;
        /// <summary>
        /// Set on the first tap and cleared only by InitQuesiton, so further taps are ignored until
        /// the next question loads.
        /// </summary>
        private bool isAnswering;
        private bool hasStartedGame;      
        private int point;
        /// <summary>
        /// Index of the tapped button; it stays -1 until the first tap, just as ansNum stays -1
        /// until CreateQuestion runs.
        /// </summary>
        private int selectedNum = -1;
        private int ansNum = -1;

        /// <summary>
        /// Grid coordinate of each button index, in whole numbers only, so the exact Vector2
        /// comparisons in CreateSquare hold. Index 23 maps to (23 % 7, 23 / 7) = (2, 3).
        /// </summary>
        private Vector2[] buttonGridPos = new Vector2[7 * 7]; // 7 boxes * 7 boxes
        private float[] buttonGridPosInsertx = new float[] { 0f, 1f, 2f, 3f, 4f, 5f, 6f }; // 7 boxes
        private float[] buttonGridPosInserty = new float[] { 0f, 1f, 2f, 3f, 4f, 5f, 6f }; // 7 boxes

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // The reset runs before CreateQuestion because it clears every dot that CreateQuestion
            // then marks.
            base.LoadQuestion(question);
            InitQuesiton();
            CreateQuestion();

            // The hint is shown here only once the game has started; a first question loaded
            // before that gets its hint from OnStartedGame instead.
            if (isFirstQuestion && hasStartedGame)
            {
                StartTutorial();
            }
        }

        public override void OnStartedGame()
        {
            base.OnStartedGame();
            StartTutorial();
            hasStartedGame = true;
        }
    

        /// <summary>
        /// Marks the answer dot with the hint sprite at double size and loops its alpha down to 0
        /// and back every 0.5 s; it relies on CreateQuestion having set ansNum. OnClickVertexBtn
        /// undoes the scale, sprite and tween.
        /// </summary>
        private void StartTutorial()
        {
            if (isTutorial)
            {
                VertexBtns[ansNum].image.color = Color.white;
                VertexBtns[ansNum].image.sprite = hintSprite;
                VertexBtns[ansNum].transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
                iTween.ColorTo(VertexBtns[ansNum].gameObject, iTween.Hash("a", 0, "time", 0.5f, "loopType", iTween.LoopType.pingPong));
            }
        }

        private void InitQuesiton()
        {
            // The answer lines are built once, parented to the canvas and reused for every
            // question.
            if (!initialized)
            {
                VertexBtns = new Button[frame.transform.childCount];
                VertexBtns = frame.transform.GetComponentsInChildren<Button>();

                answerline1 = GameObject.Instantiate(answerLine, Vector3.zero, Quaternion.identity);
                answerline2 = GameObject.Instantiate(answerLine, Vector3.zero, Quaternion.identity);
                answerline3 = GameObject.Instantiate(answerLine, Vector3.zero, Quaternion.identity);
                answerline4 = GameObject.Instantiate(answerLine, Vector3.zero, Quaternion.identity);

                answerline1.GetComponent<LineRenderer>().material = correctLineMaterial;
                answerline2.GetComponent<LineRenderer>().material = correctLineMaterial;
                answerline3.GetComponent<LineRenderer>().material = correctLineMaterial;
                answerline4.GetComponent<LineRenderer>().material = correctLineMaterial;

                answerline1.transform.SetParent(canvas);
                answerline2.transform.SetParent(canvas);
                answerline3.transform.SetParent(canvas);
                answerline4.transform.SetParent(canvas);

                initialized = true;
            }

            isAnswering = false;

            // Removes the square groups that CreateSquare drew for the previous question, found by
            // their "square" tag.
            GameObject[] Squares = GameObject.FindGameObjectsWithTag("square");
            if (Squares != null)
            {
                foreach (GameObject square in Squares)
                {
                    Destroy(square);
                }
            }

            for (int count = 0; count < VertexBtns.Length; count++)
            {
                // A clear color hides every dot but leaves it tappable; CreateQuestion and taps
                // make the chosen dots visible.
                VertexBtns[count].image.color = Color.clear;
                VertexBtns[count].image.sprite = playerDotSprite;
                VertexBtns[count].interactable = true;

                int x = count % 7;
                int y = count / 7;

                buttonGridPos[count] = new Vector2(buttonGridPosInsertx[x], buttonGridPosInserty[y]);
            }

            answerline1.SetActive(false);
            answerline2.SetActive(false);
            answerline3.SetActive(false);
            answerline4.SetActive(false);
        }

        private void CreateQuestion()
        {
            // Element 0 is the answer; the loop below skips it and shows each later index as a
            // fixed preset dot that cannot be tapped.
            points = (IList)nextQuestion["point"];
            ansNum = System.Convert.ToInt32(points[0]);

            for (int numcount = 0; numcount < points.Count; numcount++)
            {
                if (numcount != 0)
                {
                    point = System.Convert.ToInt32(points[numcount]);
                    VertexBtns[point].image.color = Color.white;
                    VertexBtns[point].image.sprite = initialDotSprite;
                    VertexBtns[point].interactable = false;
                }

            }
        }

        /// <summary>
        /// Button handler that takes the button's grid index. It shows the tapped dot, plays the
        /// submit sound and records the choice before ShowAns starts.
        /// </summary>
        public void OnClickVertexBtn(int num)
        {
            if (!isAnswering)
            {
                isAnswering = true;
                OnClickAnswer();
                // The iTween component is present only while the tutorial hint loops, so the hint
                // is reset only in that case.
                if (VertexBtns[ansNum].GetComponent<iTween>() != null)
                {
                    Destroy(VertexBtns[ansNum].GetComponent<iTween>());
                    VertexBtns[ansNum].transform.localScale = Vector3.one;
                    VertexBtns[ansNum].image.sprite = playerDotSprite;
                }

                VertexBtns[num].image.color = Color.white;
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT);
                selectedNum = num;
                // Every button stays locked until InitQuesiton re-enables them for the next
                // question.
                for (int c = 0; c < VertexBtns.Length; c++)
                {
                    VertexBtns[c].interactable = false;
                }
                StartCoroutine(ShowAns());
            }
        }

        private IEnumerator ShowAns()
        {
            // Read from points again; it equals the ansNum field set in CreateQuestion.
            int ansNum = System.Convert.ToInt32(points[0]);
            bool correct = selectedNum == ansNum;

            // The drawing runs to completion, pauses included, before SubmitAnswer receives the
            // result and the tapped index as text.
            yield return CreateSquare(ansNum, correct);
            yield return SubmitAnswer(correct, selectedNum.ToString());
        }

        /// <summary>
        /// Draws two layers. First comes each square whose corners are the tapped dot and three
        /// preset dots, in the incorrect material. Then comes the square through the answer dot and
        /// three preset dots, on the reusable answer lines in the correct material. After a correct
        /// tap both layers trace the same square. It waits 0.4 s before drawing and 0.2 s at the
        /// end.
        /// </summary>
        private IEnumerator CreateSquare(int ansNum, bool correct)
        {
            int squareCount = 0;

            // Holds the preset dots only; the answer index in element 0 is left out.
            List<int> convPoints = new List<int>();
            for (int c = 0; c < points.Count; c++)
            {
                if (c != 0)
                {
                    convPoints.Add(System.Convert.ToInt32(points[c]));
                }

            }

            yield return new WaitForSeconds(0.4f);

            // Incorrect Lines
            for (int p1idx = 0; p1idx < convPoints.Count; p1idx++)
            {
                // Each unordered pair is checked once, and a pair that includes the opposite
                // corner fails the right-angle test, so each square adds to squareCount once.
                for (int p2idx = p1idx + 1; p2idx < convPoints.Count; p2idx++)
                {
                    // Two presets P1 and P2 are adjacent corners of a square at the tapped dot S
                    // when S to P1 and S to P2 are perpendicular (dot product 0) and of equal
                    // length; the fourth corner is then S + (P1 - S) + (P2 - S). Example: S (1,1),
                    // P1 (3,1) and P2 (1,3) give (2,0) and (0,2), so the corner is (3,3) at index
                    // 3 + 3 * 7 = 24. Tilted squares pass too: S (2,2), P1 (3,4) and P2 (0,3) give
                    // (1,2) and (-2,1), dot 0, corner (1,5).
                    Vector2 stToP1 = buttonGridPos[convPoints[p1idx]] - buttonGridPos[selectedNum];
                    Vector2 stToP2 = buttonGridPos[convPoints[p2idx]] - buttonGridPos[selectedNum];

                    bool form90Degree = Vector2.Dot(stToP1, stToP2) == 0;
                    bool sameDistance = stToP1.magnitude == stToP2.magnitude;

                    if (form90Degree && sameDistance)
                    {
                        Vector2 oppSideVertex = buttonGridPos[selectedNum] + (stToP1 + stToP2);
                        // This is an exact match on grid coordinates, and IndexOf gives -1 when no
                        // button sits there; the corner must also be a preset dot.
                        int foundOppSideVertexIdx = System.Array.IndexOf(buttonGridPos, oppSideVertex);
                        bool existOppSideVertex = convPoints.Contains(foundOppSideVertexIdx);

                        if (existOppSideVertex)
                        {
                            // The order S, P1, opposite corner, P2 walks round the square, so
                            // joining consecutive entries gives its four sides.
                            int[] squareVertexIdx = new int[] { selectedNum, convPoints[p1idx], foundOppSideVertexIdx, convPoints[p2idx] };

                            Debug.Log("Square Found.");
                            GameObject lineSegment1 = GameObject.Instantiate(answerLine, Vector3.zero, Quaternion.identity);
                            GameObject lineSegment2 = GameObject.Instantiate(answerLine, Vector3.zero, Quaternion.identity);
                            GameObject lineSegment3 = GameObject.Instantiate(answerLine, Vector3.zero, Quaternion.identity);
                            GameObject lineSegment4 = GameObject.Instantiate(answerLine, Vector3.zero, Quaternion.identity);
                            // Each square gets its own group tagged "square" under GameCanvas so
                            // that InitQuesiton can find and destroy it; Unity requires that tag
                            // to exist in the project's tag list.
                            GameObject tmpSquareGroup = new GameObject("Square");


                            tmpSquareGroup.tag = "square";
                            tmpSquareGroup.transform.SetParent(GameObject.Find("GameCanvas").transform);

                            lineSegment1.transform.SetParent(tmpSquareGroup.transform);
                            lineSegment2.transform.SetParent(tmpSquareGroup.transform);
                            lineSegment3.transform.SetParent(tmpSquareGroup.transform);
                            lineSegment4.transform.SetParent(tmpSquareGroup.transform);

                            LineRenderer lr1 = lineSegment1.GetComponent<LineRenderer>();
                            LineRenderer lr2 = lineSegment2.GetComponent<LineRenderer>();
                            LineRenderer lr3 = lineSegment3.GetComponent<LineRenderer>();
                            LineRenderer lr4 = lineSegment4.GetComponent<LineRenderer>();

                            lr1.positionCount = 2;
                            lr2.positionCount = 2;
                            lr3.positionCount = 2;
                            lr4.positionCount = 2;

                            // Corners take the x and y of the button positions with z fixed at 99,
                            // while the answer square uses 90.
                            Vector3 squareVertex1 = new Vector3(VertexBtns[squareVertexIdx[0]].transform.position.x,
                                                                VertexBtns[squareVertexIdx[0]].transform.position.y,
                                                                99);
                            Vector3 squareVertex2 = new Vector3(VertexBtns[squareVertexIdx[1]].transform.position.x,
                                                                VertexBtns[squareVertexIdx[1]].transform.position.y,
                                                                99);
                            Vector3 squareVertex3 = new Vector3(VertexBtns[squareVertexIdx[2]].transform.position.x,
                                                                VertexBtns[squareVertexIdx[2]].transform.position.y,
                                                                99);
                            Vector3 squareVertex4 = new Vector3(VertexBtns[squareVertexIdx[3]].transform.position.x,
                                                                VertexBtns[squareVertexIdx[3]].transform.position.y,
                                                                99);

                            lr1.SetPosition(0, squareVertex1);
                            lr1.SetPosition(1, squareVertex2);

                            lr2.SetPosition(0, squareVertex2);
                            lr2.SetPosition(1, squareVertex3);

                            lr3.SetPosition(0, squareVertex3);
                            lr3.SetPosition(1, squareVertex4);

                            lr4.SetPosition(0, squareVertex4);
                            lr4.SetPosition(1, squareVertex1);
                            

                            lr1.material = incorrectLineMaterial;
                            lr2.material = incorrectLineMaterial;
                            lr3.material = incorrectLineMaterial;
                            lr4.material = incorrectLineMaterial;

                            squareCount++;

                        }
                    }
                }
            }

            // Adds an extra pause only after a wrong tap that formed more than one square.
            if (!correct && squareCount > 1)
            {
                yield return new WaitForSeconds(0.4f);
            }

            // Correct Line
            for (int p1idx = 0; p1idx < convPoints.Count; p1idx++)
            {
                for (int p2idx = p1idx + 1; p2idx < convPoints.Count; p2idx++)
                {
                    // Same test as above, centred on the answer dot instead of the tapped one.
                    Vector2 stToP1 = buttonGridPos[convPoints[p1idx]] - buttonGridPos[ansNum];
                    Vector2 stToP2 = buttonGridPos[convPoints[p2idx]] - buttonGridPos[ansNum];

                    bool form90Degree = Vector2.Dot(stToP1, stToP2) == 0;
                    bool sameDistance = stToP1.magnitude == stToP2.magnitude;

                    if (form90Degree && sameDistance)
                    {
                        Vector2 oppSideVertex = buttonGridPos[ansNum] + (stToP1 + stToP2);
                        int foundOppSideVertexIdx = System.Array.IndexOf(buttonGridPos, oppSideVertex);
                        bool existOppSideVertex = convPoints.Contains(foundOppSideVertexIdx);

                        // If more than one square passes through the answer dot, each one
                        // overwrites the same four lines, so the last pair found is the one shown.
                        if (existOppSideVertex)
                        {
                            int[] squareVertexIdx = new int[] { ansNum, convPoints[p1idx], foundOppSideVertexIdx, convPoints[p2idx] };
                            LineRenderer lr1 = answerline1.GetComponent<LineRenderer>();
                            LineRenderer lr2 = answerline2.GetComponent<LineRenderer>();
                            LineRenderer lr3 = answerline3.GetComponent<LineRenderer>();
                            LineRenderer lr4 = answerline4.GetComponent<LineRenderer>();

                            lr1.positionCount = 2;
                            lr2.positionCount = 2;
                            lr3.positionCount = 2;
                            lr4.positionCount = 2;

                            Vector3 squareVertex1 = new Vector3(VertexBtns[squareVertexIdx[0]].transform.position.x,
                                                                VertexBtns[squareVertexIdx[0]].transform.position.y,
                                                                90);
                            Vector3 squareVertex2 = new Vector3(VertexBtns[squareVertexIdx[1]].transform.position.x,
                                                                VertexBtns[squareVertexIdx[1]].transform.position.y,
                                                                90);
                            Vector3 squareVertex3 = new Vector3(VertexBtns[squareVertexIdx[2]].transform.position.x,
                                                                VertexBtns[squareVertexIdx[2]].transform.position.y,
                                                                90);
                            Vector3 squareVertex4 = new Vector3(VertexBtns[squareVertexIdx[3]].transform.position.x,
                                                                VertexBtns[squareVertexIdx[3]].transform.position.y,
                                                                90);

                            lr1.SetPosition(0, squareVertex1);
                            lr1.SetPosition(1, squareVertex2);

                            lr2.SetPosition(0, squareVertex2);
                            lr2.SetPosition(1, squareVertex3);

                            lr3.SetPosition(0, squareVertex3);
                            lr3.SetPosition(1, squareVertex4);

                            lr4.SetPosition(0, squareVertex4);
                            lr4.SetPosition(1, squareVertex1);

                            lr1.material = correctLineMaterial;
                            lr2.material = correctLineMaterial;
                            lr3.material = correctLineMaterial;
                            lr4.material = correctLineMaterial;

                        }
                    }
                }
            }

            // The lines are shown whether or not the loop above found a square.
            answerline1.SetActive(true);
            answerline2.SetActive(true);
            answerline3.SetActive(true);
            answerline4.SetActive(true);

            // After a wrong tap the missing corner is revealed with the ghost sprite.
            if (!correct)
            {
                VertexBtns[ansNum].image.color = Color.white;
                VertexBtns[ansNum].image.sprite = ghostDotSprite;
            }

            yield return new WaitForSeconds(0.2f);
        }
    }
}

/*
 * Builds a square grid of walls, a beamer and a goal from question data, then traces a laser by
 * raycasting from the beamer and reflecting off each wall until it hits the goal, leaves the grid
 * or repeats. LoadQuestion parses the grid and MondaiSelector places the pieces. Submit starts
 * DetectGoal, which draws the path step by step and grades it, while Hint draws the whole path at
 * once through HintEmittion. Both tracers share beamerDirection, the beam LineRenderer and
 * canvasSize. In the tutorial, tutorialStage links Tutorial, OnClick, CanClick and Submit: 1 waits
 * for a wall tap, 2 for the beamer tap, and 0 ends it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Games.LaserBeam {
    public class LaserBeamController : IGameController {
        [SerializeField]
        private GameObject beamer;
        [SerializeField]
        private LineRenderer beam;
        [SerializeField]
        private Material beamHintMaterial;
        [SerializeField]
        private Material beamMaterial;
        [SerializeField]
        private GameObject goal;
        [SerializeField]
        private Image shiningGoal;
        [SerializeField]
        private GameObject shiningGoal2;
        [SerializeField]
        private GameObject goalLight;
        [SerializeField]
        private float canvasSize;
        [SerializeField]
        private Sprite[] beamImages;
        [SerializeField]
        private Sprite[] beamOnImages;
        [SerializeField]
        private GameObject tutorialBackground;
        [SerializeField]
        private GameObject tutorialArrow;
        [SerializeField]
        private GameObject tutorialButton;

        /// <summary>
        /// Index into beamImages and beamOnImages, chosen from the beam direction: 0 up, 1 left, 2
        /// down, 3 right.
        /// </summary>
        private int beamImageIndex;
        /// <summary>
        /// Grid rows from the comma-separated wall string, one char per cell: '0' or '1' is a wall
        /// ('1' is turned once at load), 's' is the beamer and 'g' the goal; any other char leaves
        /// the cell empty.
        /// </summary>
        private char[][] wallParamArray;
        private int numWallOnSide;
        private char beamDirectionParam;
        /// <summary>
        /// Unit beam direction in wall canvas local space. LoadQuestion resets it to up before
        /// MondaiSelector rotates it, because the rotation is applied to the current value and
        /// would otherwise pile up across questions.
        /// </summary>
        private Vector3 beamerDirection;
        private float scaleRatio = 1f;
        /// <summary>
        /// Side of one grid cell in canvas units, which is canvasSize divided by the row count.
        /// </summary>
        private float wallDistance;
        /// <summary>
        /// In tutorial mode this is the last wall placed in row-major order; the tutorial wiggles
        /// it and lifts its canvas above the overlay.
        /// </summary>
        private Transform tutorialWall;
        /// <summary>
        /// Tutorial step: 1 waits for a wall tap, 2 (set by OnClick) waits for the beamer, and 0
        /// means none or finished.
        /// </summary>
        private int tutorialStage;

        [SerializeField]
        private GameObject wallCanvas;

        public override void LoadQuestion(Dictionary<string, object> question) {
            base.LoadQuestion(question);

            // Walls from the previous question are found by their LaserBeamAnimateController and
            // destroyed before the new grid is built.
            foreach(LaserBeamAnimateController item in FindObjectsOfType<LaserBeamAnimateController>()) {
                Destroy(item.gameObject);
            }

            // A single vertex hides the old path, and the tracers add their vertices after it.
            beam.positionCount = 1;
            beam.sortingOrder = 2;
            beamDirectionParam = Convert.ToChar(question["beam_direction"]);
            beamerDirection = Vector3.up;
            // Alpha 0 hides the diamond glow until FlashDiamond fades it in on success.
            shiningGoal.color = new Color32(255, 255, 255, 0);

            // MondaiSelector reads as many chars from each row as there are rows, so the grid is
            // taken as square.
            string[] makeWallList = nextQuestion["wall"].ToString().Split(',');
            numWallOnSide = makeWallList.Length;
            wallParamArray = new char[numWallOnSide][];
            for(int i = 0; i < numWallOnSide; i++) {
                wallParamArray[i] = makeWallList[i].ToArray();
            }

            wallCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(canvasSize, canvasSize);

            // Cells fill the canvas exactly, and scale 1 matches a 100-unit cell; with canvasSize
            // 600 and 4 rows a cell is 150 units and scaleRatio is 1.5.
            wallDistance = canvasSize / numWallOnSide;
            scaleRatio = wallDistance / 100f;

            beamer.transform.localScale = scaleRatio * Vector3.one;
            goal.transform.localScale = scaleRatio * Vector3.one;

            // Lets walls respond again after the previous Submit turned this off.
            LaserBeamAnimateController.isInterantive = true;
            MondaiSelector();
            beamer.GetComponent<Button>().interactable = true;
        }

        public override void OnStartedGame() {
            base.OnStartedGame();

            if(isTutorial) {
                StartCoroutine(Tutorial());
            }
        }

        /// <summary>
        /// Stage 1 raises the chosen wall's canvas above the dimmed background and animates the
        /// wall and arrow until OnClick moves to stage 2. It then sets the arrow to a fixed
        /// position and angle, shows the tutorial button and waits for Submit to set stage 0 before
        /// hiding the background.
        /// </summary>
        private IEnumerator Tutorial() {
            tutorialStage = 1;
            tutorialBackground.SetActive(true);
            iTween.ColorFrom(tutorialBackground, Color.clear, 1f);

            // Needs tutorialWall from MondaiSelector, so a tutorial grid must contain at least one
            // wall.
            Canvas canvas = tutorialWall.GetComponentInChildren<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = 4;

            // Runs alongside the arrow, and both loops end when tutorialStage leaves 1.
            StartCoroutine(MoveWall());
            yield return MoveArrow(true);

            tutorialArrow.transform.localPosition = new Vector3(102f, -250f, 0f);
            tutorialArrow.transform.localEulerAngles = new Vector3(0f, 0f, 225f);

            canvas.sortingOrder = 0;
            beamer.transform.SetAsFirstSibling();
            tutorialButton.SetActive(true);

            yield return MoveArrow(false);
            yield return new WaitForSeconds(0.5f);
            tutorialBackground.SetActive(false);
        }

        /// <summary>
        /// Rocks the wall's first child between 40 and 45 degrees and compares against the stage
        /// captured at start after each 0.1 s wait, so it stops soon after the stage changes.
        /// </summary>
        private IEnumerator MoveWall() {
            int currentStage = tutorialStage;
            GameObject button = tutorialWall.GetChild(0).gameObject;

            while(currentStage == tutorialStage) {
                iTween.RotateTo(button, new Vector3(0f, 0f, 40f), 0.1f);
                yield return new WaitForSeconds(0.1f);
                if(currentStage != tutorialStage) {
                    break;
                }

                iTween.RotateTo(button, new Vector3(0f, 0f, 45f), 0.1f);
                yield return new WaitForSeconds(0.1f);
                if(currentStage != tutorialStage) {
                    break;
                }

                iTween.RotateTo(button, new Vector3(0f, 0f, 40f), 0.1f);
                yield return new WaitForSeconds(0.1f);
                if(currentStage != tutorialStage) {
                    break;
                }

                iTween.RotateTo(button, new Vector3(0f, 0f, 45f), 0.1f);
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Bounces the arrow 20 units left and up (first) or left and down (second) and back, until
        /// tutorialStage differs from its starting value, then hides it. The stage is checked only
        /// after some waits, so one extra bounce can run.
        /// </summary>
        private IEnumerator MoveArrow(bool first) {
            int currentStage = tutorialStage;
            Vector3 oldPos = tutorialArrow.transform.localPosition;
            Vector3 newPos = first ?
                new Vector3(oldPos.x - 20f, oldPos.y + 20f, 0f) :
                new Vector3(oldPos.x - 20f, oldPos.y - 20f, 0f);

            tutorialArrow.SetActive(true);
            while(currentStage == tutorialStage) {
                iTween.MoveTo(tutorialArrow, newPos, 0.35f);
                yield return new WaitForSeconds(0.35f);
                if(currentStage != tutorialStage) {
                    break;
                }

                iTween.MoveTo(tutorialArrow, oldPos, 0.35f);
                yield return new WaitForSeconds(0.35f);
                iTween.MoveTo(tutorialArrow, newPos, 0.35f);
                yield return new WaitForSeconds(0.35f);
                if(currentStage != tutorialStage) {
                    break;
                }

                iTween.MoveTo(tutorialArrow, oldPos, 0.35f);
                yield return new WaitForSeconds(0.6f);
            }
            tutorialArrow.SetActive(false);
        }

        private void MondaiSelector() {
            // j is the row and i the column. Cell centres run right and down from the top-left
            // corner; with 100-unit cells, row 1, column 2 sits at (250, -150).
            for(int j = 0; j < numWallOnSide; j++) {
                for(int i = 0; i < numWallOnSide; i++) {
                    char status = wallParamArray[j][i];
                    float x = wallDistance * (0.5f + 1f * i);
                    float y = -wallDistance * (0.5f + 1f * j);
                    switch(status) {
                        case '1':
                        case '0':
                            GameObject wall = (GameObject)Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "LaserBeam/Prefabs/WallContainer"));
                            wall.transform.SetParent(wallCanvas.transform, false);
                            wall.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
                            // Moving each wall to the first sibling slot makes it draw before, and
                            // so beneath, its UI siblings.
                            wall.transform.SetAsFirstSibling();
                            wall.transform.localScale = scaleRatio * Vector3.one;

                            if(status == '1') {
                                wall.GetComponent<LaserBeamAnimateController>().TurnNow();
                            }

                            // Each wall overwrites this, leaving the last one in row-major order.
                            if(isTutorial) {
                                tutorialWall = wall.transform;
                            }
                            break;
                        case 's':
                            beamer.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
                            beamer.transform.localScale = scaleRatio * Vector3.one;
                            break;
                        case 'g':
                            goal.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
                            goal.transform.localScale = scaleRatio * Vector3.one;
                            break;
                    }
                }
            }

            // Rotating up counterclockwise about z gives the beam direction: 90 degrees turns
            // (0,1) into (-1,0) for 'l', and 270 degrees gives (1,0) for 'r'. Unknown chars fall
            // back to up.
            float degree = 0;
            beamImageIndex = 0;
            switch(beamDirectionParam) {
                case 'l':
                    degree = 90;
                    beamImageIndex = 1;
                    break;
                case 'd':
                    degree = 180;
                    beamImageIndex = 2;
                    break;
                case 'r':
                    degree = 270;
                    beamImageIndex = 3;
                    break;
                case 'u':
                default:
                    degree = 0;
                    break;
            }

            beamer.GetComponent<Image>().sprite = beamImages[beamImageIndex];
            beamerDirection = Quaternion.AngleAxis(degree, Vector3.forward) * beamerDirection;
            // Tiles the canvas material's texture once per cell along each axis.
            wallCanvas.GetComponent<Image>().material.mainTextureScale = new Vector2(numWallOnSide, numWallOnSide);
        }

        public void Submit() {
            // Tutorial players must tap the highlighted wall before the beamer does anything.
            if(isTutorial && tutorialStage == 1) {
                return;
            }

            OnClickAnswer();
            // Stage 2 means the tutorial is waiting on this tap. Setting 0 ends the second
            // MoveArrow loop so that Tutorial can finish.
            if(tutorialStage == 2) {
                tutorialButton.SetActive(false);
                iTween.ColorTo(tutorialBackground, Color.clear, 0.5f);
                tutorialStage = 0;
                tutorialArrow.SetActive(false);
            }

            // Locks the walls and the beamer so the path cannot change while DetectGoal traces it.
            LaserBeamAnimateController.isInterantive = false;
            beamer.GetComponent<Button>().interactable = false;
            beamer.GetComponent<Image>().sprite = beamOnImages[beamImageIndex];
            beam.material = beamMaterial;
            StartCoroutine(DetectGoal());
        }

        public override void Hint() {
            base.Hint();
            // Switches to the hint material before drawing the whole path at once.
            beam.material = beamHintMaterial;
            HintEmittion();
        }

        /// <summary>
        /// Traces the same path as DetectGoal, but without waits, sound, effects or grading. It
        /// does nothing until a hint has been used.
        /// </summary>
        public void HintEmittion() {
            if(!usedHint) {
                return;
            }

            Vector3 direction = beamerDirection;
            Transform canvasTransform = wallCanvas.transform;
            Vector3 rayOrigin = beamer.transform.position;
            Vector2 lineOrigin = beamer.transform.localPosition; //RectTransform の localPosition のことだけど使いたいので Vector2 に代入
            // The ray travels in world space from the beamer, so the canvas-local direction is
            // converted; line vertices stay in canvas-local coordinates.
            Ray ray = new Ray(rayOrigin, canvasTransform.TransformDirection(direction));
            RaycastHit hit = new RaycastHit();
            int vertexSize = 1;
            bool ifGoal = false;
            List<Vector2> samePosList = new List<Vector2>();
            while(Physics.Raycast(ray, out hit)) {
                // A wall bends the beam at the centre of its cell, because the vertex is the wall
                // container's local position, two levels above the collider.
                if(hit.transform.gameObject.name == "Wall") {
                    vertexSize++;
                    beam.positionCount = vertexSize;
                    beam.SetPosition(vertexSize - 2, lineOrigin);
                    beam.SetPosition(vertexSize - 1, hit.transform.parent.parent.localPosition);
                    rayOrigin = (hit.transform.parent).position;
                    lineOrigin = hit.transform.parent.parent.localPosition;
                    LaserBeamAnimateController mirror = hit.transform.gameObject.GetComponentInParent<LaserBeamAnimateController>();

                    // moveV is the mirror axis at nowAngle degrees. Applying the turn from
                    // direction to that axis twice reflects across it: up (0,1) with nowAngle 45
                    // turns by -45 degrees twice and becomes right (1,0). A direction parallel or
                    // opposite to the axis comes out unchanged.
                    Vector2 moveV = new Vector2(Mathf.Cos(mirror.nowAngle * Mathf.PI / 180), Mathf.Sin(mirror.nowAngle * Mathf.PI / 180));
                    Quaternion q = Quaternion.FromToRotation(direction, moveV);
                    direction = q * q * direction;
                    ray = new Ray(rayOrigin, canvasTransform.TransformDirection(direction));
                    // Each wall vertex is recorded, and a third visit to the same point means the
                    // beam is cycling; a path bouncing A, B, A, B, A stops at the third A.
                    samePosList.Add(beam.GetPosition(vertexSize - 1));
                    if(samePosList.Count(n => n == samePosList[samePosList.Count - 1]) >= 3) {
                        break;
                    }
                } else if(hit.transform.gameObject.name == "Goal") {
                    vertexSize++;
                    beam.positionCount = vertexSize;
                    beam.SetPosition(vertexSize - 2, lineOrigin);
                    // The goal vertex is the goal's own local position, not a grandparent's as it
                    // is for walls.
                    beam.SetPosition(vertexSize - 1, (Vector2) hit.transform.localPosition);
                    ifGoal = true;
                    break;
                }
            }
            // When nothing more is hit, the path ends one canvas width beyond the last vertex so
            // it runs off the grid.
            if(!ifGoal) {
                vertexSize++;
                beam.positionCount = vertexSize;
                beam.SetPosition(vertexSize - 1, lineOrigin + canvasSize * (Vector2)(direction));
            }
        }

        /// <summary>
        /// Keeping only the first vertex hides the drawn path.
        /// </summary>
        public void ResetLaser() {
            beam.positionCount = 1;
        }

        /// <summary>
        /// Traces like HintEmittion but pauses 0.1 s after each wall hit so the beam grows visibly.
        /// On success it starts the goal effects, and it always passes to SubmitAnswer whether the
        /// goal was reached.
        /// </summary>
        private IEnumerator DetectGoal() {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_LASERBEAM, false);

            Vector3 direction = beamerDirection;   //レーザーの進む方向
            Transform canvasTransform = wallCanvas.transform;  // プレハブの canvas のトランスフォーム（向き・大きさ）
            Vector3 rayOrigin = beamer.transform.position; // Ray (or Laser) の起点
            Vector2 lineOrigin = beamer.transform.localPosition; //RectTransform の localPosition。起点を示す時に x,y 成分だけ使いたいので Vector2 に代入
            Ray ray = new Ray(rayOrigin, canvasTransform.TransformDirection(direction));
            RaycastHit hit = new RaycastHit();
            int vertexSize = 1;  // beam.positionCount
            bool ifGoal = false;    // ゴールに到達したかを判別

            List<Vector2> samePosList = new List<Vector2>();
            bool looping = false;
            

            while(Physics.Raycast(ray, out hit)) {
                if(hit.transform.gameObject.name == "Wall") {
                    vertexSize++;
                    beam.positionCount = vertexSize;
                    beam.SetPosition(vertexSize - 2, lineOrigin); // setposition は引数のインデックスに値を入れるので前回のもらった衝突地点を払うとき
                    beam.SetPosition(vertexSize - 1, hit.transform.parent.parent.localPosition);// 壁の座標をゲットします。
                    rayOrigin = (hit.transform.parent).position;
                    lineOrigin = hit.transform.parent.parent.localPosition; // Ray の起点と、配列に加える値の起点が異なるので
                    LaserBeamAnimateController mirror = hit.transform.gameObject.GetComponentInParent<LaserBeamAnimateController>();

                    Vector2 moveV = new Vector2(Mathf.Cos((mirror.nowAngle) * Mathf.PI / 180), Mathf.Sin((mirror.nowAngle) * Mathf.PI / 180));
                    Quaternion q = Quaternion.FromToRotation(direction, moveV);
                    direction = q * q * direction;
                    ray = new Ray(rayOrigin, canvasTransform.TransformDirection(direction));

                    // Link - 同じ座標を繰り返して取得するのを防ぐ
                    samePosList.Add(beam.GetPosition(vertexSize - 1));
                    // A cycling path is graded as a miss without the exit segment or the goal
                    // shake.
                    if(samePosList.Count(n => n == samePosList[samePosList.Count - 1]) >= 3) {
                        looping = true;
                        break;
                    }
                } else if(hit.transform.gameObject.name == "Goal") {
                    vertexSize++;
                    beam.positionCount = vertexSize;
                    beam.SetPosition(vertexSize - 2, lineOrigin);
                    beam.SetPosition(vertexSize - 1, (Vector2) hit.transform.localPosition);
                    StartCoroutine(FlashDiamond());
                    StartCoroutine(FlashLight());
                    ifGoal = true;
                    break;
                } 
                yield return new WaitForSeconds(0.1f);
            }
            // Only a beam that leaves the grid gets the exit segment and the WrongTutorial shake.
            if(!ifGoal && !looping) {
                vertexSize++;
                beam.positionCount = vertexSize;
                beam.SetPosition(vertexSize - 1, lineOrigin + canvasSize * (Vector2) (direction));
                StartCoroutine(WrongTutorial());
            }

            yield return new WaitForSeconds(0.1f);
            yield return SubmitAnswer(ifGoal, null);
        }

        /// <summary>
        /// Shakes the goal by shrinking it 0.4 in x and y four times (a scale of 1.5 drops to 1.1)
        /// while goalLight fades in and out. goalLight moves to the goal's parent during the shake
        /// so that scaling the goal does not scale the light, then returns with scale one.
        /// </summary>
        private IEnumerator WrongTutorial() {
            Vector3 original = goal.transform.localScale;
            Vector3 small = new Vector3(original.x - 0.4f, original.y - 0.4f, original.z);

            goalLight.transform.parent = goal.transform.parent;
            iTween.ColorTo(goalLight, new Color(1f, 1f, 1f, 1f), 0.2f);
            iTween.ScaleTo(goal, small, 0.1f);
            yield return new WaitForSeconds(0.1f);
            iTween.ScaleTo(goal, original, 0.1f);
            yield return new WaitForSeconds(0.1f);
            iTween.ScaleTo(goal, small, 0.1f);
            yield return new WaitForSeconds(0.1f);
            iTween.ScaleTo(goal, original, 0.1f);
            yield return new WaitForSeconds(0.1f);
            iTween.ScaleTo(goal, small, 0.1f);
            yield return new WaitForSeconds(0.1f);
            iTween.ScaleTo(goal, original, 0.1f);
            yield return new WaitForSeconds(0.1f);
            iTween.ScaleTo(goal, small, 0.1f);
            iTween.ColorTo(goalLight, new Color(1f, 1f, 1f, 0f), 0.2f);
            yield return new WaitForSeconds(0.1f);
            iTween.ScaleTo(goal, original, 0.1f);
            yield return new WaitForSeconds(0.1f);

            goalLight.transform.parent = goal.transform;
            goalLight.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Plays the success sound and fades goalLight in and out twice, 0.3 s per fade.
        /// </summary>
        private IEnumerator FlashLight() {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_FAAAN, false);
            iTween.ColorTo(goalLight.gameObject, new Color(1f, 1f, 1f, 1f), 0.3f);
            yield return new WaitForSeconds(0.3f);
            iTween.ColorTo(goalLight.gameObject, new Color(1f, 1f, 1f, 0f), 0.3f);
            yield return new WaitForSeconds(0.3f);
            iTween.ColorTo(goalLight.gameObject, new Color(1f, 1f, 1f, 1f), 0.3f);
            yield return new WaitForSeconds(0.3f);
            iTween.ColorTo(goalLight.gameObject, new Color(1f, 1f, 1f, 0f), 0.3f);
            yield return new WaitForSeconds(0.3f);
        }

        /// <summary>
        /// Fades in the glow hidden by LoadQuestion, then blinks shiningGoal2 five times in 0.1 s
        /// steps, ending hidden.
        /// </summary>
        private IEnumerator FlashDiamond() {
            iTween.ColorTo(shiningGoal.gameObject, new Color(1f, 1f, 1f, 1f), 0.3f);
            yield return new WaitForSeconds(0.3f);

            shiningGoal2.SetActive(true);
            yield return new WaitForSeconds(0.10f);
            shiningGoal2.SetActive(false);
            yield return new WaitForSeconds(0.10f);
            shiningGoal2.SetActive(true);
            yield return new WaitForSeconds(0.10f);
            shiningGoal2.SetActive(false);
            yield return new WaitForSeconds(0.10f);
            shiningGoal2.SetActive(true);
            yield return new WaitForSeconds(0.10f);
            shiningGoal2.SetActive(false);
            yield return new WaitForSeconds(0.10f);
            shiningGoal2.SetActive(true);
            yield return new WaitForSeconds(0.10f);
            shiningGoal2.SetActive(false);
            yield return new WaitForSeconds(0.10f);
            shiningGoal2.SetActive(true);
            yield return new WaitForSeconds(0.10f);
            shiningGoal2.SetActive(false);
        }

        /// <summary>
        /// Returns false only while the tutorial is at stage 2, which lasts from OnClick until
        /// Submit.
        /// </summary>
        public bool CanClick() {
            return (!isTutorial || !(tutorialStage == 2));
        }

        /// <summary>
        /// Moves the tutorial to stage 2, ending MoveWall and the first MoveArrow loop.
        /// </summary>
        public void OnClick() {
            tutorialStage = 2;
        }
    }
}

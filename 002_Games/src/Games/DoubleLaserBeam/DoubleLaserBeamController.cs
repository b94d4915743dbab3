/*
 * Runs a grid puzzle in which laser beamers must each reach their matching goal by bouncing off
 * rotatable walls. LoadQuestion tears down the previous board, builds one beamer, goal and laser
 * per pair entry, and parses the wall grid. MondaiSelector then places every piece on a square
 * canvas and sets each beamer's start direction. Submit locks input and starts DetectGoal, which
 * raycasts the beams one by one, reflecting them at every wall, and scores the board as correct
 * only if every beam hits its own goal. HintEmittion runs the same trace without delays as a
 * capped preview once a hint is used, and a tutorial coroutine steps through stages that OnClick
 * advances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Games.DoubleLaserBeam
{
    public class DoubleLaserBeamController : IGameController
    {
        /// <summary>
        /// Shared across instances as a static; true from the start of AddPoint or DeductPoint
        /// until SetPoint clears it.
        /// </summary>
        public static bool isAnswering = false;

        /// <summary>
        /// One char array per grid row, taken from the comma-separated wall string; '0' and '1'
        /// mark walls, and other chars are matched against beamerCharArray and goalCharArray.
        /// </summary>
        char[][] wallParamArray;
        /// <summary>
        /// These start as empty arrays so the teardown loops in the first LoadQuestion have nothing
        /// to destroy.
        /// </summary>
        GameObject[] beamers = new GameObject[0];
        /// <summary>
        /// Parallel arrays indexed by pair number: entry i of beamerCharArray, goalCharArray and
        /// directionCharArray all come from pair i, and beamer i must reach goal i.
        /// </summary>
        char[] beamerCharArray;
        LineRenderer[] beams = new LineRenderer[0];
        GameObject[] goals = new GameObject[0];
        char[] goalCharArray;
        /// <summary>
        /// Holds 'l', 'd' or 'r'; any other char leaves the beamer pointing up.
        /// </summary>
        char[] directionCharArray;

        [SerializeField]
        GameObject wallCanvas;
        [SerializeField]
        float canvasSize;
        [SerializeField]
        ButtonAnimator goButtonAnimator;

        /// <summary>
        /// Indexed by pair number, so each of these material and sprite arrays needs at least as
        /// many entries as the question has pairs.
        /// </summary>
        [SerializeField]
        Material[] beamMateials;
        [SerializeField]
        Material[] beamHintMaterials;

        [SerializeField]
        Sprite[] beamerOnSprites;
        [SerializeField]
        Sprite[] beamerOffSprites;
        [SerializeField]
        Sprite[] goalOnSprites;
        [SerializeField]
        Sprite[] goalOffSprites;

        /// <summary>
        /// Grid side length, equal to the number of comma-separated rows.
        /// </summary>
        int numWallOnSide;
        /// <summary>
        /// Unit start direction of each beamer in canvas space, set in MondaiSelector.
        /// </summary>
        Vector3[] beamerDirections;
        /// <summary>
        /// Side of one grid cell in canvas units.
        /// </summary>
        float wallDistance;
        float scaleRatio = 1;
        /// <summary>
        /// Reflection cap for hint previews; MondaiSelector lowers it for grids of 3 to 5, and
        /// other sizes keep whatever value it already had.
        /// </summary>
        int maxHintCollide = 1000;
        /// <summary>
        /// Blocks repeated submits until the next LoadQuestion clears it.
        /// </summary>
        bool waiting;

        [SerializeField]
        GameObject tutorialBackground;
        [SerializeField]
        GameObject tutorialGesture;
        /// <summary>
        /// Filled in row-major order with every wall built while isTutorial is set; Tutorial uses
        /// the first two entries.
        /// </summary>
        List<Transform> tutorialWalls = new List<Transform>();
        /// <summary>
        /// 0 outside the tutorial; 1 and 2 highlight the first and second tutorial wall, and 3
        /// waits for a submit. OnClick raises it by one, up to 4.
        /// </summary>
        int tutorialStage;

        /// <summary>
        /// Rebuilds the board for a new question by destroying the old walls, beams, beamers and
        /// goals, creating fresh prefabs per pair, and letting MondaiSelector position them. After
        /// the base call it reads nextQuestion, expecting a 'pair' list and a 'wall' string.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            // Walls are found through their animate controller component because no field holds
            // all of them.
            foreach (DoubleLaserBeamAnimateController animateController in FindObjectsOfType<DoubleLaserBeamAnimateController>())
            {
                Destroy(animateController.gameObject);
            }

            foreach (LineRenderer LR in beams)
            {
                Destroy(LR.gameObject);
            }
            foreach (GameObject GO in beamers)
            {
                Destroy(GO);
            }
            foreach (GameObject GO in goals)
            {
                Destroy(GO);
            }

            // Each pair entry is a three-item list: beamer char, goal char, direction char.
            IList<object> pairList = (IList<object>)nextQuestion["pair"];
            // Re-enables the go button and clears the submit guard so the new question can be
            // answered.
            goButtonAnimator.Interactable(true, 1f);
            waiting = false;

            beamerCharArray = new char[pairList.Count];
            goalCharArray = new char[pairList.Count];
            directionCharArray = new char[pairList.Count];

            beamers = new GameObject[pairList.Count];
            goals = new GameObject[pairList.Count];
            beams = new LineRenderer[pairList.Count];
            beamerDirections = new Vector3[pairList.Count];

            for (int i = 0; i < pairList.Count; i++)
            {
                // Each new object is parented to the canvas and starts with its off sprite;
                // positions and scale are set later in MondaiSelector.
                GameObject newBeamer = Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "DoubleLaserBeam/Prefabs/Beamer"), wallCanvas.transform) as GameObject;
                newBeamer.name = "Beamer" + i;
                newBeamer.GetComponent<Image>().sprite = beamerOffSprites[i];
                beamers[i] = newBeamer;

                GameObject newGoal = Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "DoubleLaserBeam/Prefabs/Goal"), wallCanvas.transform) as GameObject;
                newGoal.name = "Goal" + i;
                newGoal.transform.Find("Goal").GetComponent<Image>().sprite = goalOffSprites[i];
                goals[i] = newGoal;

                LineRenderer newBeam = (Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "DoubleLaserBeam/Prefabs/Laser"), wallCanvas.transform) as GameObject).
                                          GetComponent<LineRenderer>();
                newBeam.transform.gameObject.name = "Laser" + i;
                newBeam.sortingOrder = 2;
                beams[i] = newBeam;
            }
            // Each comma-separated piece is one grid row, and MondaiSelector reads numWallOnSide
            // chars from every row, so the grid must be square. For example, "0A1,B00,1C0" gives a
            // 3 by 3 grid.
            string[] wallParam = nextQuestion["wall"].ToString().Split(',');
            numWallOnSide = wallParam.Length;

            wallParamArray = new char[numWallOnSide][];

            for (int i = 0; i < numWallOnSide; i++)
            {
                wallParamArray[i] = wallParam[i].ToArray();
            }

            //Get mirror pairs
            for (int i = 0; i < pairList.Count; i++)
            {
                object pair = ((IList<object>)nextQuestion["pair"])[i];
                beamerCharArray[i] = Convert.ToChar(((IList<object>)pair)[0]);
                goalCharArray[i] = Convert.ToChar(((IList<object>)pair)[1]);
                directionCharArray[i] = Convert.ToChar(((IList<object>)pair)[2]);
            }

            // Cells fill the square canvas, and prefabs are scaled relative to 100 units: a
            // 600-unit canvas with 3 rows gives 200-unit cells and a scale of 2.
            wallCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(canvasSize, canvasSize);
            wallDistance = canvasSize / numWallOnSide;
            scaleRatio = wallDistance / 100f;

            // Re-enables wall interaction, which Submit and Tutorial turn off.
            DoubleLaserBeamAnimateController.isInteractive = true;
            MondaiSelector();
        }

        /// <summary>
        /// Starts the tutorial only in a tutorial game. Tutorial relies on LoadQuestion having
        /// already built beamer 0, goal 0 and at least two walls.
        /// </summary>
        public override void OnStartedGame()
        {
            base.OnStartedGame();

            if (isTutorial)
                StartCoroutine(Tutorial());
        }
        /// <summary>
        /// Works through three stages, each ended by a change of tutorialStage. In the first two it
        /// lifts one wall, beamer 0 and goal 0 above the dimmed background with sorting order 4,
        /// wiggles that wall through MoveWall, and shows the gesture until OnClick moves the stage
        /// on. It then drops them back to 0. The third stage shows the gesture at a new spot and
        /// waits for Submit, which fades the background and resets the stage to 0.
        /// </summary>
        IEnumerator Tutorial()
        {
            tutorialStage = 1;

            tutorialBackground.SetActive(true);
            // Blocks ordinary wall input; the highlighted wall gets isTutorialInteractive instead.
            DoubleLaserBeamAnimateController.isInteractive = false;

            iTween.ColorFrom(tutorialBackground, Color.clear, 1f);

            Canvas wallCanvas = tutorialWalls[0].GetComponentInChildren<Canvas>();
            Canvas beamerCanvas = beamers[0].GetComponent<Canvas>();
            Canvas goalCanvas = goals[0].GetComponent<Canvas>();

            tutorialGesture.transform.localPosition = new Vector2(-266f, 266f);
            wallCanvas.overrideSorting = true;
            wallCanvas.sortingOrder = 4;
            tutorialWalls[0].GetComponent<DoubleLaserBeamAnimateController>().isTutorialInteractive = true;
            beamerCanvas.overrideSorting = true;
            beamerCanvas.sortingOrder = 4;
            goalCanvas.overrideSorting = true;
            goalCanvas.sortingOrder = 4;
            // MoveWall runs alongside without being awaited; both it and MoveGesture return once
            // tutorialStage changes.
            StartCoroutine(MoveWall());
            yield return MoveGesture();
            tutorialGesture.transform.localPosition = new Vector2(0, 0);
            wallCanvas.sortingOrder = 0;
            tutorialWalls[0].GetComponent<DoubleLaserBeamAnimateController>().isTutorialInteractive = false;
            beamerCanvas.sortingOrder = 0;
            goalCanvas.sortingOrder = 0;

            wallCanvas = tutorialWalls[1].GetComponentInChildren<Canvas>();
            beamerCanvas = beamers[0].GetComponent<Canvas>();
            goalCanvas = goals[0].GetComponent<Canvas>();

            wallCanvas.sortingOrder = 4;
            tutorialWalls[1].GetComponent<DoubleLaserBeamAnimateController>().isTutorialInteractive = true;
            beamerCanvas.sortingOrder = 4;
            goalCanvas.sortingOrder = 4;
            StartCoroutine(MoveWall());
            yield return MoveGesture();
            tutorialGesture.transform.localPosition = new Vector2(590f, -260f);
            wallCanvas.sortingOrder = 0;
            tutorialWalls[1].GetComponent<DoubleLaserBeamAnimateController>().isTutorialInteractive = false;
            beamerCanvas.sortingOrder = 0;
            goalCanvas.sortingOrder = 0;
            yield return MoveGesture();
            yield return new WaitForSeconds(.5f);
            tutorialBackground.SetActive(false);
        }
        /// <summary>
        /// Wiggles the first child of the current tutorial wall between 130 and 135 degrees, with
        /// two 0.1 second swings and a 0.5 second pause. It checks the stage after each step so it
        /// stops soon after the stage changes.
        /// </summary>
        IEnumerator MoveWall()
        {
            int currentStage = tutorialStage;
            GameObject button = new GameObject();
            int initialAngle = 0;
            switch (tutorialStage)
            {
                case 1:
                    button = tutorialWalls[0].GetChild(0).gameObject;
                    initialAngle = 135;
                    break;
                case 2:
                    button = tutorialWalls[1].GetChild(0).gameObject;
                    initialAngle = 135;
                    break;
            }
            while (currentStage == tutorialStage)
            {
                iTween.RotateTo(button, new Vector3(0, 0, initialAngle - 5), .1f);
                yield return new WaitForSeconds(.1f);
                if (currentStage != tutorialStage) { break; }
                iTween.RotateTo(button, new Vector3(0, 0, initialAngle), .1f);
                yield return new WaitForSeconds(.1f);
                if (currentStage != tutorialStage) { break; }
                iTween.RotateTo(button, new Vector3(0, 0, initialAngle - 5), .1f);
                yield return new WaitForSeconds(.1f);
                if (currentStage != tutorialStage) { break; }
                iTween.RotateTo(button, new Vector3(0, 0, initialAngle), .1f);
                yield return new WaitForSeconds(.5f);
            }
        }
        /// <summary>
        /// Shows the gesture hint and polls every frame until tutorialStage differs from its value
        /// at the start, then hides the gesture.
        /// </summary>
        IEnumerator MoveGesture()
        {
            int currentStage = tutorialStage;
            Vector3 oldPos = tutorialGesture.transform.localPosition;
            Vector3 newPos = new Vector3();
            switch (tutorialStage)
            {
                case 1:
                    newPos = new Vector3(oldPos.x - 20, oldPos.y + 20, 0);
                    break;
                case 2:
                case 3:
                    newPos = new Vector3(oldPos.x - 20, oldPos.y - 20, 0);
                    break;
            }
            tutorialGesture.SetActive(true);
            while (currentStage == tutorialStage)
            {
                yield return null;
            }
            tutorialGesture.SetActive(false);
        }
        /// <summary>
        /// Places every grid cell at its centre: column j gives x = wallDistance × (j + 0.5) and
        /// row i gives y = -wallDistance × (i + 0.5), so rows run downward from the canvas
        /// top-left. With 200-unit cells, row 1 column 2 sits at (500, -300). Walls are new
        /// instances, while beamers and goals already exist and are only moved and scaled.
        /// </summary>
        void MondaiSelector()
        {
            //Instantiate Walls
            for (int i = 0; i < numWallOnSide; i++)
            {
                for (int j = 0; j < numWallOnSide; j++)
                {
                    char content = wallParamArray[i][j];
                    float rectX = wallDistance * (.5f + j);
                    float rectY = -wallDistance * (.5f + i);
                    // '0' and '1' both build a wall, and '1' also calls TurnNow on it at once. A
                    // char that matches no wall, beamer or goal leaves the cell empty.
                    if (content == '0' || content == '1')
                    {
                        GameObject wall = Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "DoubleLaserBeam/Prefabs/WallContainer")) as GameObject;
                        wall.transform.SetParent(wallCanvas.transform, false);
                        wall.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(rectX, rectY);
                        // Moved to the front of the sibling list so walls render behind the
                        // beamers and goals already on the canvas.
                        wall.transform.SetAsFirstSibling();
                        wall.transform.localScale = scaleRatio * Vector3.one;
                        if (content == '1')
                        {
                            wall.GetComponent<DoubleLaserBeamAnimateController>().TurnNow();
                        }
                        if (isTutorial)
                            tutorialWalls.Add(wall.transform);
                    }
                    else if (beamerCharArray.Contains(content))
                    {
                        // If a char appears twice in the pair list, IndexOf returns the first
                        // match, so only that beamer is placed.
                        int beamerIndex = Array.IndexOf(beamerCharArray, content);
                        GameObject beamer = beamers[beamerIndex];
                        beamer.GetComponent<RectTransform>().anchoredPosition = new Vector2(rectX, rectY);
                        beamer.transform.localScale = scaleRatio * Vector3.one;
                        beamers[Array.IndexOf(beamerCharArray, content)] = beamer;
                    }
                    else if (goalCharArray.Contains(content))
                    {
                        int goalIndex = Array.IndexOf(goalCharArray, content);
                        GameObject goal = goals[goalIndex];
                        goal.GetComponent<RectTransform>().anchoredPosition = new Vector2(rectX, rectY);
                        goal.transform.localScale = scaleRatio * Vector3.one;
                        goals[Array.IndexOf(goalCharArray, content)] = goal;
                    }
                }
            }
            // Angles rotate the up vector about +z: 'l' (90) gives (-1, 0), 'd' (180) gives (0,
            // -1), 'r' (270) gives (1, 0), and any other char keeps 0, pointing up at (0, 1). The
            // beamer sprite is turned by the same angle.
            for (int i = 0; i < directionCharArray.Count(); i++)
            {
                GameObject beamer = beamers[i];
                float angle = 0;
                switch (directionCharArray[i])
                {
                    case 'l':
                        angle = 90;
                        break;

                    case 'd':
                        angle = 180;
                        break;

                    case 'r':
                        angle = 270;
                        break;
                }
                beamer.transform.localEulerAngles = new Vector3(0, 0, angle);
                beamerDirections[i] = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;
            }
            // Tiles the canvas material's texture once per cell on each axis.
            wallCanvas.GetComponent<Image>().material.mainTextureScale = new Vector2(numWallOnSide, numWallOnSide);
            switch(numWallOnSide)
            {
                case 3:
                case 4:
                    maxHintCollide = 3;
                    break;

                case 5:
                    maxHintCollide = 5;
                    break;
            }
        }
        /// <summary>
        /// Ignored during tutorial stage 1 and while a submit is pending. Otherwise it locks the
        /// walls and the go button, then starts DetectGoal, which does the scoring.
        /// </summary>
        public void Submit()
        {
            if (isTutorial && tutorialStage == 1)
                return;
            if (waiting)
                return;
            waiting = true;
            DoubleLaserBeamAnimateController.isInteractive = false;
            goButtonAnimator.Interactable(false, 0.5f);
            OnClickAnswer();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT);
            // Submitting at stage 3 finishes the tutorial: the background fades, and stage 0 lets
            // the last MoveGesture return.
            if (tutorialStage == 3)
            {
                iTween.ColorTo(tutorialBackground, Color.clear, .5f);
                tutorialStage = 0;
            }
            StartCoroutine(DetectGoal());
        }
        /// <summary>
        /// Switches every beam to its hint material and draws the preview, so beamHintMaterials
        /// needs one entry per beam.
        /// </summary>
        public override void Hint()
        {
            base.Hint();

            for (int i = 0; i < beams.Count(); i++)
            {
                LineRenderer beam = beams[i];
                beam.material = beamHintMaterials[i];
            }
            HintEmittion();
        }

        /// <summary>
        /// Traces each beam like DetectGoal, but instantly and without scoring, stopping after
        /// maxHintCollide reflections or a third visit to the same wall. Draws nothing unless
        /// usedHint is set.
        /// </summary>
        public void HintEmittion()
        {
            if (usedHint)
            {
                for (int i = 0; i < beams.Count(); i++)
                {
                    // Only goal i keeps its collider, so the ray can stop at its own goal and
                    // passes through the others.
                    foreach (GameObject goalObject in goals)
                        goalObject.GetComponent<BoxCollider>().enabled = false;
                    GameObject beamer = beamers[i];
                    GameObject goal = goals[i];
                    LineRenderer beam = beams[i];
                    goals[i].GetComponent<BoxCollider>().enabled = true;

                    Vector3 direction = beamerDirections[i];
                    Transform canvasTransform = wallCanvas.transform;
                    Vector3 rayOrigin = beamer.transform.position;
                    Vector2 lineOrigin = beamer.transform.localPosition;
                    // The ray is cast in world space, so the canvas-space direction is turned by
                    // the canvas transform, while line vertices stay in canvas-local coordinates.
                    Ray ray = new Ray(rayOrigin, canvasTransform.TransformDirection(direction));
                    var hit = new RaycastHit();

                    int vertexSize = 1;
                    bool ifGoal = false;
                    int collideCount = 0;

                    List<Vector2> samePosList = new List<Vector2>();
                    while (Physics.Raycast(ray, out hit))
                    {
                        // Walls are recognised by the hit object's name. A hit adds a vertex at
                        // the collider's grandparent local position and restarts the ray from the
                        // collider's parent position.
                        if (hit.transform.gameObject.name == "Wall")
                        {
                            vertexSize++;
                            beam.positionCount = vertexSize;
                            beam.SetPosition(vertexSize - 2, lineOrigin);
                            beam.SetPosition(vertexSize - 1, hit.transform.parent.parent.localPosition);
                            rayOrigin = hit.transform.parent.position;
                            lineOrigin = hit.transform.parent.parent.localPosition;
                            DoubleLaserBeamAnimateController wallController = hit.transform.parent.parent.GetComponent<DoubleLaserBeamAnimateController>();
                            // wallX is the wall's axis, built from nowAngle in degrees. rot turns
                            // the beam onto that axis, and applying it twice mirrors the beam
                            // across it. A beam heading up (0, 1) into a 45 degree wall gets rot =
                            // -45 degrees, so twice gives -90 and it leaves heading right (1, 0).
                            var wallX = new Vector2(Mathf.Cos(wallController.nowAngle * Mathf.PI / 180), Mathf.Sin(wallController.nowAngle * Mathf.PI / 180));
                            var rot = Quaternion.FromToRotation(direction, wallX);
                            direction = rot * rot * direction;
                            collideCount++;
                            // At the cap the loop breaks before a new ray is built, and the tail
                            // segment below is skipped as well.
                            if (collideCount == maxHintCollide)
                                break;
                            ray = new Ray(rayOrigin, canvasTransform.TransformDirection(direction));
                            samePosList.Add(beam.GetPosition(vertexSize - 1));
                            // A third visit to the same vertex means the beam is trapped in a
                            // loop, so tracing stops.
                            if (samePosList.Count(n => n == samePosList.Last()) >= 3) break;
                        }
                        else if (hit.transform.gameObject == goal)
                        {
                            vertexSize++;
                            beam.positionCount = vertexSize;
                            beam.SetPosition(vertexSize - 2, lineOrigin);
                            beam.SetPosition(vertexSize - 1, (Vector2)hit.transform.localPosition);
                            ifGoal = true;
                            break;
                        }
                    }

                    // Without a goal, and unless the cap ended tracing, a tail one canvas width
                    // long is drawn along the last direction so the beam visibly leaves the grid;
                    // a 600-unit canvas adds 600 units.
                    if (!ifGoal)
                    {
                        if (collideCount != maxHintCollide)
                        {
                            vertexSize++;
                            beam.positionCount = vertexSize;
                            beam.SetPosition(vertexSize - 1, lineOrigin + canvasSize * (Vector2)direction);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Collapses every beam to a single vertex, which hides all drawn segments.
        /// </summary>
        public void ResetLaser()
        {
            foreach (LineRenderer beam in beams)
            {
                beam.positionCount = 1;
            }
        }

        /// <summary>
        /// Fires the beams one at a time. Each gets its on sprite and normal material, is traced
        /// with a pause per reflection, and lights its goal if it reaches it. There is a 0.2 second
        /// gap between beams but none after the last. One escaping or looping beam makes the whole
        /// answer wrong, and scoring starts only after every beam is done.
        /// </summary>
        IEnumerator DetectGoal()
        {
            bool ifAllCorrect = true;
            for (int i = 0; i < beams.Count(); i++)
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_LASERBEAM);
                foreach (GameObject goalObject in goals)
                    goalObject.GetComponent<BoxCollider>().enabled = false;
                goals[i].GetComponent<BoxCollider>().enabled = true;
                GameObject beamer = beamers[i];
                GameObject goal = goals[i];
                LineRenderer beam = beams[i];
                beamer.GetComponent<Image>().sprite = beamerOnSprites[i];
                beam.material = beamMateials[i];

                Vector3 direction = beamerDirections[i];
                Transform canvasTransform = wallCanvas.transform;
                Vector3 rayOrigin = beamer.transform.position;
                Vector2 lineOrigin = beamer.transform.localPosition;
                Ray ray = new Ray(rayOrigin, canvasTransform.TransformDirection(direction));
                var hit = new RaycastHit();

                int vertexSize = 1;
                bool ifGoal = false;

                List<Vector2> samePosList = new List<Vector2>();
                bool looping = false;
                while (Physics.Raycast(ray, out hit))
                {
                    if (hit.transform.gameObject.name == "Wall")
                    {
                        vertexSize++;
                        beam.positionCount = vertexSize;
                        beam.SetPosition(vertexSize - 2, lineOrigin);
                        beam.SetPosition(vertexSize - 1, hit.transform.parent.parent.localPosition);
                        rayOrigin = hit.transform.parent.position;
                        lineOrigin = hit.transform.parent.parent.localPosition;
                        DoubleLaserBeamAnimateController wallController = hit.transform.GetComponentInParent<DoubleLaserBeamAnimateController>();
                        var wallX = new Vector2(Mathf.Cos(wallController.nowAngle * Mathf.PI / 180), Mathf.Sin(wallController.nowAngle * Mathf.PI / 180));
                        var rot = Quaternion.FromToRotation(direction, wallX);
                        direction = rot * rot * direction;
                        ray = new Ray(rayOrigin, canvasTransform.TransformDirection(direction));
                        // Pauses 0.1 seconds per reflection so the beam grows visibly segment by
                        // segment.
                        yield return new WaitForSeconds(0.1f);
                        samePosList.Add(beam.GetPosition(vertexSize - 1));
                        // Three hits on the same mirror position mean the beam is bouncing in a
                        // closed loop, so tracing stops; a looping beam is not counted as escaping
                        // but still clears ifAllCorrect because it never reaches its goal.
                        if (samePosList.Count(n => n == samePosList.Last()) >= 3)
                        {
                            looping = true;
                            ifAllCorrect = false;
                            break;
                        }
                    }
                    else if (hit.transform.gameObject == goal)
                    {
                        vertexSize++;
                        beam.positionCount = vertexSize;
                        beam.SetPosition(vertexSize - 2, lineOrigin);
                        beam.SetPosition(vertexSize - 1, (Vector2)hit.transform.localPosition);
                        // The goal's ShiningGoal child gets the on sprite and flashes.
                        GameObject ShiningGoal = goal.transform.Find("ShiningGoal").gameObject;
                        ShiningGoal.GetComponent<Image>().sprite = goalOnSprites[i];
                        StartCoroutine(FlashDiamond(ShiningGoal));
                        Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_FAAAN);
                        ifGoal = true;
                        break;
                    }
                }

                // Passed all walls and return to outside of tile.
                if (!ifGoal && !looping)
                {
                    vertexSize++;
                    beam.positionCount = vertexSize;
                    beam.SetPosition(vertexSize - 1, lineOrigin + canvasSize * (Vector2)direction);
                    ifAllCorrect = false;
                }
                if (i != beams.Count() - 1)
                    yield return new WaitForSeconds(0.2f);
            }
            // AddPoint and DeductPoint differ only in the value they pass to SubmitAnswer.
            if (ifAllCorrect)
                StartCoroutine(AddPoint());
            else
                StartCoroutine(DeductPoint());
        }

        /// <summary>
        /// Tints the image to opaque white over 0.3 seconds, then blinks it on and off in 0.1
        /// second steps, ending visible.
        /// </summary>
        IEnumerator FlashDiamond(GameObject shiningGoal)
        {
            iTween.ColorTo(shiningGoal, new Color(1f, 1f, 1f, 1f), .3f);
            yield return new WaitForSeconds(.3f);
            shiningGoal.SetActive(true);
            yield return new WaitForSeconds(.1f);
            shiningGoal.SetActive(false);
            yield return new WaitForSeconds(.1f);
            shiningGoal.SetActive(true);
            yield return new WaitForSeconds(.1f);
            shiningGoal.SetActive(false);
            yield return new WaitForSeconds(.1f);
            shiningGoal.SetActive(true);
            yield return new WaitForSeconds(.1f);
            shiningGoal.SetActive(false);
            yield return new WaitForSeconds(.1f);
            shiningGoal.SetActive(true);
            yield return new WaitForSeconds(.1f);
            shiningGoal.SetActive(false);
            yield return new WaitForSeconds(.1f);
            shiningGoal.SetActive(true);
        }

        /// <summary>
        /// Sets isAnswering, waits 0.1 seconds, waits for the base SubmitAnswer to finish, then
        /// starts SetPoint.
        /// </summary>
        IEnumerator AddPoint()
        {
            isAnswering = true;
            yield return new WaitForSeconds(0.1f);
            yield return SubmitAnswer(true);
            StartCoroutine(SetPoint());
        }

        IEnumerator DeductPoint()
        {
            isAnswering = true;
            yield return new WaitForSeconds(0.1f);
            yield return SubmitAnswer(false);
            StartCoroutine(SetPoint());
        }

        /// <summary>
        /// Waits one second only if isAnswering is already false on entry; either way it ends with
        /// isAnswering cleared.
        /// </summary>
        IEnumerator SetPoint()
        {
            if (!isAnswering) yield return new WaitForSeconds(1.0f);
            isAnswering = false;
        }

        /// <summary>
        /// Moves the tutorial forward one stage, which ends the running MoveGesture and MoveWall;
        /// the stage stops rising at 4.
        /// </summary>
        public void OnClick()
        {
            if (tutorialStage < 4)
                tutorialStage++;
        }
    }
}

/*
 * Runs one round of a maze game: it builds three mazes from a question's cell lists, puts the
 * player's drone inside one of them, and shows all three as top-down choices on three buttons.
 * LoadQuestion lays out the walls and the start pose, then ShakeAnswer places a copy of the
 * explored maze and the two other mazes under slots found by the names "1" to "3". FixedUpdate
 * turns the on-screen stick into drone tilt, turning and movement; SeeAboveJoyCon feeds the stick
 * through OnPress and Release. ShowAnswer locks the buttons, flies the camera overhead through
 * MoveCameras and hands the result to SubmitAnswer. DestroyLevel clears the walls before the next
 * question or a restart.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Games.SeeAbove {

    using Sequencer = DG.Tweening.Sequence;

    /// <summary>
    /// SeeAbove Game Controller.
    /// </summary>
    public class SeeAboveController : IGameController {

        [SerializeField]
        private Button[] buttons;

        [SerializeField]
        private GameObject[] selectedButtons;

        [SerializeField]
        private GameObject player;

        [SerializeField]
        private CharacterController playerControl;

        [SerializeField]
        private GameObject playerCamera;

        [SerializeField]
        private GameObject drone;

        [SerializeField]
        private GameObject model;

        [SerializeField]
        private SeeAboveJoyCon joyCon;

        [SerializeField]
        private Image joystick;

        [SerializeField]
        private GameObject cubeBarrierObject;

        [SerializeField]
        private GameObject answerMaze;

        [SerializeField]
        private GameObject fakeAMaze;

        [SerializeField]
        private GameObject fakeBMaze;

        [SerializeField]
        private RectTransform joystickPanelRect;

        [SerializeField]
        private RectTransform buttonsRect;

        [SerializeField]
        private Image upDirectionalArrow;

        /// <summary>
        /// Speed per unit of stick distance passed to SimpleMove; a knob 190 units from centre
        /// gives 0.015 × 190 = 2.85 units per second.
        /// </summary>
        private const float force = 0.015f;
        /// <summary>
        /// Set by OnPress and cleared by Release; FixedUpdate moves the drone only while it is
        /// true.
        /// </summary>
        private bool isStickEnabled = false;
        /// <summary>
        /// Set by OnPress; the tutorial arrow hint in DropDown loops until it becomes true.
        /// </summary>
        private bool firstMove = false;
        /// <summary>
        /// Slot index, 0 to 2, that holds the copy of the explored maze; MoveCameras compares the
        /// chosen slot against it.
        /// </summary>
        private int ansNumber;
        /// <summary>
        /// Copy of answerMaze shown in the answer slot; DestroyLevel clears its children and
        /// destroys it.
        /// </summary>
        private GameObject answerClone;
        /// <summary>
        /// Key name per slot ("ans", "fakeA" or "fakeB"), kept across a restart so each maze
        /// returns to the same slot.
        /// </summary>
        private string[] answerNames;
        /// <summary>
        /// Question keys in build order: entry 0 is built under answerMaze, entries 1 and 2 under
        /// fakeAMaze and fakeBMaze. It is kept across a restart.
        /// </summary>
        private string[] mazeType;
        /// <summary>
        /// Slot chosen in ShowAnswer, read by MoveCameras after its animation.
        /// </summary>
        int selectedNum;

        /// <summary>
        /// Fixes the size and position of GUIs for iPhoneX
        /// </summary>
        private void FixRect() {
            // Applies only when IsIPhoneX returns true; the joystick panel then moves 209 units
            // left and the buttons 209 units right, away from the centre.
            if(!IsIPhoneX()) return;

            joystickPanelRect.anchoredPosition = new Vector2(joystickPanelRect.anchoredPosition.x - 209.0f, joystickPanelRect.anchoredPosition.y);
            buttonsRect.anchoredPosition = new Vector2(buttonsRect.anchoredPosition.x + 209.0f, buttonsRect.anchoredPosition.y);
        }

        /// <summary>
        /// Load this instance.
        /// </summary>
        public override void Load() {
            base.Load();
            // Callback for the end of the game: it locks all three buttons, disables the stick and
            // stops sound effects.
            AddOnFinshedEvent(() => {
                for (int i = 0; i < 3; i++) {
                    buttons[i].interactable = false;
                }
                joyCon.Disable();
                Singleton<AudioManager>.Instance.StopSE();
            });

            // In the tutorial the intro animation starts the stick itself; otherwise LoadQuestion
            // starts it.
            if(isTutorial) {
                StartCoroutine(DropDown());
            }

            FixRect();
        }

        /// <summary>
        /// Sets the parameters to play game.
        /// </summary>
        /// <param name="question">Question.</param>
        public override void LoadQuestion(Dictionary<string, object> question) {
            // From the second question on, the last question's walls are removed before new ones
            // are built, and the drone loop is restarted because ShowAnswer stopped all sound
            // effects.
            if(!isFirstQuestion) {
                DestroyLevel();
                PlayDroneSE();
            }

            base.LoadQuestion(question);

            // A restart keeps the previous mazeType so the same layouts are rebuilt. Otherwise one
            // key is drawn for entry 0 and a coin flip orders the other two; e.g. drawing index 2
            // leaves [ans, fakeA], and a true flag gives fakeB, ans, fakeA.
            if(!restarted) {
                List<string> types = new List<string>() { "ans", "fakeA", "fakeB" };
                mazeType = new string[3];
                int firstTypeIndex = Random.Range(0, 3);
                mazeType[0] = types[firstTypeIndex];
                types.RemoveAt(firstTypeIndex);
                bool fakeAFirstFlag = Random.Range(0, 2) == 0;
                mazeType[1] = fakeAFirstFlag ? types[0] : types[1];
                mazeType[2] = fakeAFirstFlag ? types[1] : types[0];
            }

            for(int i = 0; i < mazeType.Length; i++) {

                // Each entry is a flat row-major list of cell strings whose count is a square,
                // read at row j, column k as j × mazeSize + k.
                IList maze = (IList)question[mazeType[i]];
                Transform mazeTransform = answerMaze.transform;

                if(i == 1) {
                    mazeTransform = fakeAMaze.transform;
                }
                else if(i == 2) {
                    mazeTransform = fakeBMaze.transform;
                }

                // The grid is centred on its parent: for 5 cells wallPosX is 2.5 − 0.5 = 2, so x
                // runs −2 to 2 and z 2 to −2; for 4 cells it stays 2, giving x −2 to 1 and z 2 to
                // −1.
                int mazeSize = (int)Mathf.Sqrt(maze.Count);
                float wallPosX = mazeSize * 0.5f;

                if(mazeSize % 2 != 0) {
                    wallPosX -= 0.5f;
                }

                float xIni = wallPosX * -1.0f;
                float zIni = wallPosX;

                for(int j = 0; j < mazeSize; j++) {
                    for(int k = 0; k < mazeSize; k++) {
                        string str = maze[j * mazeSize + k].ToString();

                        // A "1" cell is a wall. The checks below add a ring of walls one unit
                        // outside the grid, and the corner checks close its four corners.
                        if(str == "1") {
                            AddWall(xIni, zIni, mazeTransform);
                        }

                        if(k == 0) {
                            AddWall(xIni - 1.0f, zIni, mazeTransform);

                            if(j == 0) {
                                // MAZE
                                AddWall(xIni - 1.0f, zIni + 1.0f, mazeTransform);
                            }
                            if(j == mazeSize - 1) {
                                // MAZE
                                AddWall(xIni - 1.0f, zIni - 1.0f, mazeTransform);
                            }
                        }
                        if(k == mazeSize - 1) {
                            AddWall(xIni + 1.0f, zIni, mazeTransform);

                            if(j == 0) {
                                // MAZE
                                AddWall(xIni + 1.0f, zIni + 1.0f, mazeTransform);
                            }
                            if(j == mazeSize - 1) {
                                // MAZE
                                AddWall(xIni + 1.0f, zIni - 1.0f, mazeTransform);
                            }
                        }
                        if(j == 0) {
                            AddWall(xIni, zIni + 1.0f, mazeTransform);
                        }
                        if(j == mazeSize - 1) {
                            AddWall(xIni, zIni - 1.0f, mazeTransform);
                        }

                        // Only the first maze built, the one under answerMaze, positions the
                        // player, and any cell other than "0" or "1" marks the start. A compass
                        // letter sets the yaw and moves the player one unit back from the facing;
                        // e.g. "e" gives yaw 90 and x − 1. Any other letter places the player on
                        // the cell at yaw 0.
                        if(i == 0 && str != "0" && str != "1") {
                            int eulerAngleY = 0;
                            float posX = xIni;
                            float posZ = zIni;

                            if(str == "n") {
                                posZ -= 1.0f;
                            }

                            if(str == "e") {
                                eulerAngleY = 90;
                                posX -= 1.0f;
                            }
                            else if(str == "s") {
                                eulerAngleY = 180;
                                posZ += 1.0f;
                            }
                            else if(str == "w") {
                                eulerAngleY = 270;
                                posX += 1.0f;
                            }

                            player.transform.eulerAngles = new Vector3(0, eulerAngleY, 0);
                            player.transform.position = new Vector3(posX, 0, posZ);
                            // The model's rotation is reset here because FixedUpdate and Release
                            // set it in world space from the player's yaw.
                            model.transform.localEulerAngles = Vector3.zero;
                        }

                        xIni += 1.0f;
                    }
                    // Next row: x returns to the left edge and z steps one unit down.
                    xIni = wallPosX * -1.0f;
                    zIni -= 1.0f;
                }
            }

            // The camera rides with the player at a fixed local offset and looks along the
            // player's forward direction.
            playerCamera.transform.SetParent(player.transform);
            playerCamera.transform.localPosition = new Vector3(0, 0.418f, 0.31f);
            playerCamera.transform.localEulerAngles = Vector3.zero;

            // Clears the dimmed and selected state that SelectButton left on the buttons after the
            // previous question.
            for(int i = 0; i < 3; i++) {
                buttons[i].interactable = true;
                selectedButtons[i].SetActive(false);
                buttons[i].GetComponent<Image>().color = Color.white;
            }

            ShakeAnswer();

            // In the tutorial, DropDown starts the stick and shows the model after its intro.
            if(!isTutorial) {
                joyCon.StartPlayer();
                model.SetActive(true);
            }
        }

        /// <summary>
        /// if started game, play drone SE
        /// </summary>
        public override void OnStartedGame() {
            base.OnStartedGame();
            PlayDroneSE();
        }

        /// <summary>
        /// Plays the drone SE.
        /// </summary>
        private void PlayDroneSE() {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_DRONE_01, true);
        }

        /// <summary>
        /// Animation object and buttons when start game
        /// </summary>
        private IEnumerator DropDown() {
            // Tutorial intro: it hides the player, parks the camera 6 units up looking straight
            // down, and shrinks the buttons to zero so they can grow in later.
            player.SetActive(false);
            Vector3 normalPos = playerCamera.transform.position;
            playerCamera.transform.position = new Vector3(0, 6.0f, 0);
            playerCamera.transform.localEulerAngles = new Vector3(90, 0, 0);
            for(int i = 0; i < 3; i++) {
                buttons[i].transform.localScale = new Vector3(0, 0, 0);
            }

            // Polls once per frame until the inherited gameReady flag is set.
            while(!gameReady) {
                yield return new WaitForEndOfFrame();
            }

            player.SetActive(true);
            Vector3 pos = model.transform.localPosition;
            pos.y = 6.0f;
            model.transform.localPosition = pos;
            model.transform.localEulerAngles = new Vector3(0, 180, 0);

            model.SetActive(true);

            // The model falls from local height 6 to 0.42 over one second, still facing backwards
            // at yaw 180.
            iTween.MoveTo(model, iTween.Hash("y", 0.42, "time", 1, "easetype", iTween.EaseType.easeOutSine));
            yield return new WaitForSeconds(1.0f);

            // The camera returns to the position stored before the intro and levels out, while the
            // model swings back to yaw 0.
            iTween.MoveTo(playerCamera, normalPos, 1.0f);
            iTween.RotateTo(playerCamera, Vector3.zero, 1.0f);
            iTween.RotateTo(model, iTween.Hash("y", 0, "time", 1, "islocal", true, "easetype", iTween.EaseType.easeOutBack));
            yield return new WaitForSeconds(1.0f);
            Vector3 arrowPos = upDirectionalArrow.transform.localPosition;

            // firstMove is cleared here and set by OnPress, so the arrow nudges, grows and fades
            // about every 0.7 seconds until the first stick press.
            firstMove = false;
            joyCon.StartPlayer();
            while(!firstMove) {
                iTween.MoveBy(upDirectionalArrow.gameObject, iTween.Hash("x", -0.075f, "islocal", true, "easetype", iTween.EaseType.easeOutCirc, "time", 0.5f));
                iTween.ScaleTo(upDirectionalArrow.gameObject, iTween.Hash("scale", new Vector3(1.2f, 1.2f, 1.0f), "islocal", true, "easetype", iTween.EaseType.easeOutCirc, "time", 0.5f));
                yield return new WaitForSeconds(0.3f);
                // The tween calls UpdateArrowAlpha on this object with values going from 1 to 0
                // over 0.3 seconds.
                iTween.ValueTo(upDirectionalArrow.gameObject,
                               iTween.Hash("from", 1, "to", 0, "time", 0.3f,
                                           "onupdate", "UpdateArrowAlpha",
                                           "onupdatetarget", gameObject));
                yield return new WaitForSeconds(0.4f);
                // Position, scale and alpha are restored so that each loop starts from the same
                // pose.
                upDirectionalArrow.transform.localPosition = arrowPos;
                upDirectionalArrow.transform.localScale = Vector3.one;
                upDirectionalArrow.color = new Color(1, 1, 1, 1);
            }

            // The buttons grow back to full size one after another, 0.2 seconds apart.
            iTween.ScaleTo(buttons[0].gameObject, Vector3.one, 0.6f);
            yield return new WaitForSeconds(0.2f);
            iTween.ScaleTo(buttons[1].gameObject, Vector3.one, 0.6f);
            yield return new WaitForSeconds(0.2f);
            iTween.ScaleTo(buttons[2].gameObject, Vector3.one, 0.6f);
            yield return new WaitForSeconds(0.6f);
        }

        /// <summary>
        /// Updates the alpha of up directional arrow.
        /// </summary>
        /// <param name="alpha">Alpha.</param>
        private void UpdateArrowAlpha(float alpha) {
            upDirectionalArrow.color = new Color(1, 1, 1, alpha);
        }

        /// <summary>
        /// Adds the wall.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="z">The z coordinate.</param>
        /// <param name="parent">Parent Transform.</param>
        private void AddWall(float x, float z, Transform parent) {
            // Each wall is a new copy of cubeBarrierObject placed in the parent's local space at
            // height 0.25, so one grid unit is one local unit of that maze.
            GameObject mazeWall = Instantiate(cubeBarrierObject, parent);
            mazeWall.transform.localPosition = new Vector3(x, 0.25f, z);
        }

        /// <summary>
        /// select buttons randomly
        ///　3-sets of mazes are divided into one correct answer and the other two false answers.
        /// </summary>
        private void ShakeAnswer() {

            // On a restart the saved answerNames put each maze back in the same slot. Otherwise a
            // random slot gets the answer, and the two fakes alternate in the other slots,
            // starting with fakeA or fakeB by coin flip.
            if(restarted) {
                for(int i = 0; i < 3; i++) {

                    GameObject maze;

                    if(answerNames[i] == "ans") {
                        // answerMaze stays in the world for the player to explore, so its slot
                        // gets a copy; the fakes are moved whole.
                        maze = answerClone = Instantiate(answerMaze,
                                                         GameObject.Find((i + 1).ToString()).transform);
                        ansNumber = i;
                    }
                    else {
                        maze = answerNames[i] == "fakeA" ? fakeAMaze : fakeBMaze;
                        // Passing false keeps the local transform, so only the next two lines size
                        // and turn the maze in its slot.
                        maze.transform.SetParent(GameObject.Find((i + 1).ToString()).transform, false);
                    }

                    // The 270-degree turn about x and the scale of 20 make each maze appear as a
                    // top-down picture in its slot.
                    maze.transform.localEulerAngles = new Vector3(270, 0, 0);
                    maze.transform.localScale = new Vector3(20, 20, 20);

                    // Only descendants move to the UI layer; the maze root keeps its own layer.
                    ChildSettingLayer(maze.transform);
                }
            }
            else {
                int ansPosition = Random.Range(0, 3);
                bool fakeAFirstFlag = Random.Range(0, 2) == 0;
                answerNames = new string[3];
                for(int i = 0; i < 3; i++) {

                    GameObject maze;

                    if(i == ansPosition) {
                        maze = answerClone = Instantiate(answerMaze,
                                                         GameObject.Find((i + 1).ToString()).transform);
                        ansNumber = i;
                        answerNames[i] = "ans";
                    }
                    else {
                        maze = fakeAFirstFlag ? fakeAMaze : fakeBMaze;
                        answerNames[i] = fakeAFirstFlag ? "fakeA" : "fakeB";
                        maze.transform.SetParent(GameObject.Find((i + 1).ToString()).transform, false);
                        fakeAFirstFlag = !fakeAFirstFlag;
                    }

                    maze.transform.localEulerAngles = new Vector3(270, 0, 0);
                    maze.transform.localScale = new Vector3(20, 20, 20);

                    ChildSettingLayer(maze.transform);
                }
            }
        }

        /// <summary>
        /// Sets the layer of its child objects.
        /// </summary>
        /// <param name="child">Child.</param>
        private void ChildSettingLayer(Transform child) {
            // Recurses depth-first, so descendants at every depth are moved to the UI layer.
            foreach(Transform c in child) {
                c.gameObject.layer = LayerMask.NameToLayer("UI");
                ChildSettingLayer(c);
            }
        }

        /// <summary>
        /// release JoyStick
        /// </summary>
        public void Release() {
            // Called by SeeAboveJoyCon when the stick is let go: it clears the drone tilt and
            // turns the model back to the player's heading.
            drone.transform.localEulerAngles = Vector3.zero;
            model.transform.eulerAngles = player.transform.eulerAngles;

            isStickEnabled = false;
        }

        /// <summary>
        /// Shows the answer.
        /// </summary>
        /// <param name="selectedNum">Selected index.</param>
        public void ShowAnswer(int selectedNum) {
            // Returns at once while the inherited answering flag is set.
            if(answering) {
                return;
            }
            OnClickAnswer();
            SelectButton(selectedNum);
            joyCon.Disable();
            // Stored for MoveCameras, which reads it only after its animation.
            this.selectedNum = selectedNum;
            Singleton<AudioManager>.Instance.StopSE();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT, false);
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_DRONE_UP, false);
            StartCoroutine(MoveCameras());
        }

        /// <summary>
        /// Moves the cameras, display animation.
        /// </summary>
        public IEnumerator MoveCameras() {
            // Over 0.5 seconds the player rises to (0, 4, −1) and levels out, while the camera
            // moves to local (0, 2, 1) and pitches down 90 degrees.
            iTween.MoveTo(player, iTween.Hash("x", 0, "y", 4, "z", -1, "time", 0.5f, "easetype", iTween.EaseType.linear));
            iTween.RotateTo(player, iTween.Hash("x", 0, "y", 0, "z", 0, "time", 0.5f, "easetype", iTween.EaseType.linear));
            iTween.MoveTo(playerCamera, iTween.Hash("x", 0, "y", 2, "z", 1, "time", 0.5f, "islocal", true, "easetype", iTween.EaseType.linear));
            iTween.RotateTo(playerCamera, iTween.Hash("x", 90, "y", 0, "z", 0, "time", 0.5f, "easetype", iTween.EaseType.easeOutSine));

            yield return new WaitForSeconds(0.5f);

            // The camera then climbs to world height 9.5 above the origin for a top view of the
            // explored maze.
            iTween.MoveTo(playerCamera, iTween.Hash("x", 0, "y", 9.5f, "z", 0, "time", 0.6f, "islocal", false, "easetype", iTween.EaseType.easeOutSine));

            yield return new WaitForSeconds(0.4f);

            model.SetActive(false);

            // The answer is correct when the chosen slot is ansNumber, the slot holding the copy
            // of the explored maze; the slot's key name is also passed.
            yield return SubmitAnswer(selectedNum == ansNumber, answerNames[selectedNum]);
        }

        /// <summary>
        /// Destroys the level.
        /// </summary>
        private void DestroyLevel() {
            // Removes the walls of the explored maze, its copy and both fakes; the fake roots are
            // kept and reused by ShakeAnswer.
            GameObject[] objs = { answerMaze, answerClone, fakeAMaze, fakeBMaze };

            for(int i = 0; i < objs.Length; i++) {
                // The loop runs backwards so indices stay valid. Destroy acts only at the end of
                // the frame, so each child is also detached at once, and a maze rebuilt in the
                // same frame starts empty.
                for( int k = objs[i].transform.childCount - 1; k >= 0; k-- )
                {
                    Transform child = objs[i].transform.GetChild( k );
                    Destroy( objs[i].transform.GetChild( k ).gameObject );
                    child.transform.parent = null;
                }
            }
            // ShakeAnswer makes a new copy for each question, so this one is destroyed whole.
            GameObject.Destroy(answerClone);
        }

        /// <summary>
        /// Restart the game.
        /// </summary>
        public override void Restart() {
            // Walls are cleared before the base restart; while the inherited restarted flag is
            // set, LoadQuestion and ShakeAnswer reuse mazeType and answerNames.
            DestroyLevel();
            base.Restart();
        }

        /// <summary>
        /// stick enabled
        /// </summary>
        public void OnPress() {
            // Called by SeeAboveJoyCon on touch-down; it also ends the tutorial arrow loop in
            // DropDown.
            isStickEnabled = true;
            firstMove = true;
        }

        /// <summary>
        /// Sets the position of drone or player.
        /// </summary>
        private void FixedUpdate() {
            if(isStickEnabled) {
                // The knob's local position is the stick vector, and its length drives both tilt
                // and speed.
                Vector3 stickPos = joystick.rectTransform.localPosition;
                Vector3 playerAngles = player.transform.eulerAngles;
                Vector3 modelAngles = model.transform.eulerAngles;
                float playerAnglesY = playerAngles.y * Mathf.Deg2Rad;

                // Unit vector of the player's heading in the x–z plane.
                Vector3 playerPos = new Vector3(Mathf.Sin(playerAnglesY), 0, Mathf.Cos(playerAnglesY));

                float distance = Vector3.Distance(stickPos, Vector3.zero);
                // aim is the angle between the stick and straight up: 0 up, 90 sideways, 180 down.
                float aim = GetAim(new Vector2(stickPos.x, stickPos.y));

                // Tilt scales with stick distance over 380. At (0, 190) aim is 0, so rotateX = 90
                // × 0.5 = 45 and rotateZ = 0; at (190, 0) aim is 90, giving rotateX 0 and rotateZ
                // 45.
                float rotateX = Mathf.Abs(aim - 90.0f) * (distance / 380.0f);
                float rotateZ = (aim > 90.0f ? 180.0f - aim : aim) * (distance / 380.0f);

                drone.transform.localEulerAngles = new Vector3(rotateX, 0, rotateZ);

                // A stick right of centre turns the heading 1.4 degrees per step. Otherwise it
                // turns left, and aim is negated so the model also points left; a stick at exactly
                // x = 0 counts as left.
                if(stickPos.x > 0) {
                    playerAngles.y += 1.4f;
                }
                else {
                    playerAngles.y -= 1.4f;
                    aim *= -1.0f;
                }

                // Pushing up moves along the heading and pushing down moves backwards; SimpleMove
                // takes a speed and adds gravity.
                if(stickPos.y > 0) {
                    playerControl.SimpleMove(playerPos * force * distance);
                }
                else {
                    playerControl.SimpleMove(-playerPos * force * distance);
                }

                // The model faces the stick direction relative to the heading, even on steps where
                // the heading itself is not changed.
                modelAngles.y = playerAngles.y + aim;
                model.transform.eulerAngles = modelAngles;

                // The heading turns only when the stick is more than 50 units to either side, so a
                // small sideways drift still moves straight.
                if(stickPos.x > 50.0f || stickPos.x < -50.0f) {
                    player.transform.eulerAngles = playerAngles;
                }
            }
        }

        /// <summary>
        /// Gets the aim.
        /// </summary>
        /// <returns>The aim.</returns>
        /// <param name="p1">Start Point.</param>
        private float GetAim(Vector2 p1) {
            // Negating p1 and measuring against (0, −1) gives the same unsigned angle as measuring
            // p1 against (0, 1), between 0 and 180 degrees.
            Vector2 vector = new Vector2(0, -1);
            Vector2 offset = Vector2.zero - p1;
            return Vector2.Angle(offset, vector);
        }

        /// <summary>
        /// When slot select button was pressed,change color and make buttons not available.
        /// </summary>
        /// <param name="index">Button with the selected slot.</param>
        private void SelectButton(int index) {
            // All buttons lock; the chosen one shows its selected marker and the others fade to
            // half alpha until LoadQuestion resets them.
            for(int i = 0; i < 3; i++) {
                buttons[i].interactable = false;
                if(i == index) {
                    selectedButtons[i].SetActive(true);
                }
                else {
                    buttons[i].GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
                }
            }
        }
    }
}

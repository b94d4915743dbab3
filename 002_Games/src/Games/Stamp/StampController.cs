/*
 * Runs a rolling-cube puzzle. A question's instruction string of R, B, L and F moves is traced
 * once to size a grid around the path and mark the path cells. It is then run through the Dice
 * table to find the cell where the dice reaches its stamping state. LoadQuestion must run first,
 * because it builds the floor tiles, the hidden pivot bars, the cube, the camera framing and the
 * dice. A tapped floor reaches OnClickFloor; checkAnswer then marks that cell, replays every move
 * through RotateAll and Rotate, fades the cube and submits whether the tap matched. floorColors,
 * curX/curZ, dice and isAnimating are shared by these steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Const;

namespace Games.Stamp {
    public class StampController : IGameController
    {
        /// <summary>
        /// Immutable orientation state. pos is an index 0 to 5, and Rotate returns a new Dice
        /// looked up as nxtPos[dir, pos], with dir in the same 0 to 3 order as GetDirectionIndex.
        /// For example, new Dice(0).Rotate(1) gives pos 4.
        /// </summary>
        private class Dice {
            int pos;
            int[,] nxtPos;
            public Dice(int x) {
                pos = x;
                // Each row is a permutation of 0 to 5. Row 2 is the inverse of row 0 and row 3 the
                // inverse of row 1, so a roll followed by the opposite roll returns to the same
                // pos.
                nxtPos = new int[,] {{3, 0, 2, 5, 4, 1}, {4, 1, 0, 3, 5, 2}, {1, 5, 2, 0, 4, 3}, {2, 1, 5, 3, 0, 4}};
            }
            public Dice Rotate(int dir) {
                return new Dice(nxtPos[dir, pos]);
            }
            public bool IsStamping() {
                return pos == 5;
            }
        }
        [SerializeField] Camera gameCamera;
        [SerializeField] Transform[] parents;
        [SerializeField] GameObject cubeObject;
        [SerializeField] GameObject[] floorObjects;
        [SerializeField] Sprite[] stampSprites;
        [SerializeField] Sprite[] stampCubeSprites;
        [SerializeField] GameObject xAxis;
        [SerializeField] GameObject zAxis;
        private string instructions;
        private int curX, curZ;
        private double sideLen;
        private int sx, sz;
        private int tx, tz;
        private int szX, szZ;
        private GameObject[,] floors;
        private int[,] floorColors;
        private int correctX, correctZ;
        private GameObject[] xAxes;
        private GameObject[] zAxes;
        private GameObject clickedObj;
        private Ray checkRay;
        private RaycastHit checkHit;
        private int clickedX, clickedZ;
        private GameObject diceObject;
        private int toUpdX, toUpdZ;
        private float xOldPosition;
        private float savedPosition;
        private IList<GameObject> objects = new List<GameObject>();
        private bool isAnimating;
        /// <summary>
        /// Direction 0 is +x, 1 is +z, 2 is -x and 3 is -z, matching the R, B, L and F order used
        /// by GetDirectionIndex and Rotate.
        /// </summary>
        private readonly int[] dx = {1, 0, -1, 0};
        private readonly int[] dz = {0, 1, 0, -1};
        private bool firstQuestion = true;
        private int petID = 1;
        private int parentNum;
        private Dice dice;
        private float rotateSpeed = 0.4f;
        private readonly float pi = 3.14159265f;
        Vector3 AdaptScale(Vector3 vec) { return new Vector3((float)(vec.x * sideLen), (float)(vec.y * sideLen), (float)(vec.z * sideLen)); }
        /// <summary>
        /// Any character other than R, B or L, including F, maps to 3.
        /// </summary>
        int GetDirectionIndex(char ch) { if (ch == 'R') return 0; if (ch == 'B') return 1; if (ch == 'L') return 2; return 3; }
        /// <summary>
        /// Maps T, L, F and R to 0 to 3; every other string, B included, becomes 4.
        /// </summary>
        int GetInitPos(string str) { if (str == "T") return 0; if (str == "L") return 1; if (str == "F") return 2; if (str == "R") return 3; return 4; }
        /// <summary>
        /// Builds one tile from the prefab indexed by the cell's colour, centred at (x, z) times
        /// sideLen, thin in y, with its coordinates stored on an added FloorClickHandler.
        /// </summary>
        void CreateFloor(int x, int z) {
            floors[x, z] = Instantiate(floorObjects[floorColors[x, z]]);
            floors[x, z].AddComponent<FloorClickHandler>().SetPositions(x, z);
            floors[x, z].transform.localPosition = new Vector3((float)(x * sideLen), (float)sideLen * 0.375f, (float)(z * sideLen));
            floors[x, z].transform.localScale = new Vector3((float)sideLen, 0.01f, (float)sideLen);
            floors[x, z].transform.localRotation = Quaternion.identity;
            // The transform is set before parenting, and SetParent keeps world placement by
            // default; LoadQuestion resets the parent's rotation beforehand so the tiles line up
            // on the grid.
            floors[x, z].transform.SetParent(parents[parentNum]);
            // Colour 0 marks cells off the path, so those tiles exist but stay hidden until a tap
            // or a stamp replaces them.
            if (floorColors[x, z] == 0) {
                floors[x, z].SetActive (false);
            }
            if (floors[x, z].transform.Find("Stamp") != null) {
                floors[x, z].transform.Find("Stamp").GetComponent<SpriteRenderer>().sprite = stampSprites[petID - 1];
            }
        }
        /// <summary>
        /// Swaps a tile for the prefab of its current floorColors value, copying the old tile's
        /// transform.
        /// </summary>
        void ChangeFloor(int x, int z, bool isRotating) {
            var newObj = Instantiate(floorObjects[floorColors[x, z]]);
            newObj.transform.SetParent(parents[parentNum]);
            var baseTransform = floors[x, z].transform;
            newObj.transform.localPosition = baseTransform.localPosition;
            newObj.transform.localScale = baseTransform.localScale;
            newObj.transform.localRotation = baseTransform.localRotation;
            // The cube's Stamp child is briefly moved under the new tile so its rotation can be
            // read relative to the tile, which makes the printed stamp match the cube's
            // orientation; it is then moved back to the cube.
            if (isRotating) {
                var obj = diceObject.transform.Find("Stamp").gameObject;
                obj.transform.SetParent(newObj.transform);
                newObj.transform.Find("Stamp").localRotation = obj.transform.localRotation;
                obj.transform.SetParent(diceObject.transform);
            }
            if (newObj.transform.Find("Stamp") != null) {
                newObj.transform.Find("Stamp").GetComponent<SpriteRenderer>().sprite = stampSprites[petID - 1];
            }
            Destroy(floors[x, z]);
            floors[x, z] = newObj;
        }
        /// <summary>
        /// Spawns the cube above the start cell and tips it 90 degrees about one axis according to
        /// the initPos letter; T and unknown letters leave it unrotated. It also places curX/curZ
        /// on the start cell.
        /// </summary>
        void RotateToInitial(string pos, int sx, int sz) {
            diceObject = Instantiate(cubeObject);
            diceObject.transform.localPosition = new Vector3((float)(sx * sideLen), (float)sideLen * 0.9f, (float)(sz * sideLen));
            diceObject.transform.localScale = new Vector3((float)sideLen, (float)sideLen, (float)sideLen);
            diceObject.transform.SetParent(parents[parentNum]);

            if (diceObject.transform.Find("Stamp") != null) {
                diceObject.transform.Find("Stamp").GetComponent<SpriteRenderer>().sprite = stampCubeSprites[petID - 1];
            }

            int x, y, z;
            if (pos == "T") { x = 0; y = 0; z = 0; }
            else if (pos == "F") { x = -1; y = 0; z = 0; }
            else if (pos == "R") { x = 0; y = 0; z = -1; }
            else if (pos == "L") { x = 0; y = 0; z = 1; }
            else if (pos == "B") { x = 1; y = 0; z = 0; }
            else { x = 0; y = 0; z = 0; }
            diceObject.transform.Rotate(new Vector3(90f * x, 90f * y, 90f * z));
            curX = sx; curZ = sz;
        }
        public override void LoadQuestion(Dictionary<string, object> question) {
            // Later questions first destroy the previous objects, while szX and szZ still hold the
            // old grid size that DestroyAll loops over.
            if (!this.isFirstQuestion) {
                DestroyAll();
            }
            base.LoadQuestion(question);
            clickedObj = null;
            clickedX = clickedZ = -1;
            var rnd = new System.Random();
            // Next's upper bound is exclusive, so petID is 1 to 4 and picks sprite index 0 to 3
            // for both the tiles and the cube.
            petID = rnd.Next(1, 5);
            instructions = question["instructions"] as string;
            string initPos = question["initPos"] as string;
            bool isTouchHint = System.Convert.ToBoolean(question["is_touch_hint"]);
            // Step time is 2 divided by the move count, clamped to 0.2 to 0.4. For example, 4
            // moves give 0.5, which becomes 0.4; 8 give 0.25; 12 give 0.167, which becomes 0.2. An
            // empty string gives infinity, which becomes 0.4.
            rotateSpeed = 2f / instructions.Length;
            if(rotateSpeed > 0.4f)
                rotateSpeed = 0.4f;
            else if(rotateSpeed < 0.2f)
                rotateSpeed = 0.2f;
            // First pass: the bounding box of the path relative to a start at (0, 0).
            int minX = 0, minZ = 0, maxX = 0, maxZ = 0, nx = 0, nz = 0;
            for (int i = 0; i < instructions.Length; i++) {
                int dir = GetDirectionIndex(instructions[i]);
                nx += dx[dir]; nz += dz[dir];
                minX = Mathf.Min (nx, minX); minZ = Mathf.Min (nz, minZ);
                maxX = Mathf.Max (nx, maxX); maxZ = Mathf.Max (nz, maxZ);
            }
            // The grid is at least 3 by 2, and sx/sz shift the path so its minimum lands on index
            // 0. For example, "LLB" reaches x -2 and z 1, giving a 3x2 grid with the start at (2,
            // 0).
            szX = Mathf.Max(3, maxX - minX + 1); szZ = Mathf.Max(2, maxZ - minZ + 1);
            sx = Mathf.Max (0, -minX); sz = Mathf.Max (0, -minZ);
            // Picks a prepared board parent by cell count, using orientation to split the counts
            // 12, 15 and 16. A product not listed keeps the previous parentNum.
            switch (szX * szZ) {
                case 6: parentNum = 0; break;
                case 8: parentNum = 1; break;
                case 9: parentNum = 2; break;
                case 10: parentNum = 3; break;
                case 12:
                    if (szX > szZ) parentNum = 4;
                    else parentNum = 5;
                    break;
                case 15:
                    if (szX > szZ) parentNum = 6;
                    else parentNum = 7;
                    break;
                case 16:
                    if (szX > szZ) parentNum = 8;
                    else parentNum = 9;
                    break;
                case 18: parentNum = 10; break;
                case 20: parentNum = 11; break;
                case 24: parentNum = 12; break;
                case 25: parentNum = 13; break;
                case 30: parentNum = 14; break;
            }
            parents[parentNum].transform.rotation = Quaternion.identity;

            floorColors = new int[szX, szZ];
            for (int i = 0; i < szX; i++) for (int j = 0; j < szZ; j++) floorColors[i, j] = 0;
            var x = sx; var z = sz;
            // Second pass marks every visited cell with 1, including the final cell, which is
            // recorded in tx/tz.
            for (int i = 0; i < instructions.Length; i++) {
                floorColors[x, z] = 1;
                int dir = GetDirectionIndex(instructions[i]);
                x += dx[dir]; z += dz[dir];
            }
            floorColors[x, z] = 1; tx = x; tz = z;
            // Cells shrink as the grid grows but never below 1.2. For example, a 3x2 grid gives
            // 5/3 ≈ 1.67, and a 5x6 grid gives 0.83, which becomes 1.2.
            sideLen = Mathf.Max(1.2f, 5f / Mathf.Max(szX, szZ));
            Debug.Log("sideLen: " + sideLen);
            RotateToInitial(initPos, sx, sz);
            if(gameCamera == null){
                gameCamera = GameObject.Find("GameCamera").GetComponent<Camera>();
            }   
            Camera camera = gameCamera;
            // Board edges in world units. Cell centres sit at multiples of sideLen, so each edge
            // is half a cell beyond the outer centres.
            float left = (float)-sideLen / 2;
            float right = (float)sideLen * (szX - 1 + 0.5f);
            float down = (float)-sideLen / 2;
            float up = (float)sideLen * (szZ - 1 + 0.5f);
            float xx = 0.35f * (float)sideLen;
            float cameraHeight = 1.5f * (float)sideLen;
            float centerX = (left + right) / 2.0f;
            // The camera is centred on x, 2.65 sideLen high, and one board depth behind the near
            // edge (z = 2*down - up).
            float cameraY = cameraHeight * 2.0f - xx;
            float cameraZ = down * 2.0f - up;
            camera.transform.position = new Vector3(centerX, cameraY, cameraZ );
            
            // The pitch aims down across the board depth. For szZ 2, tan = 1.15/2 = 0.575, about
            // 29.9 degrees.
            float tanOfAngleX = (cameraHeight - xx) / (up - down);
            float angleX = Mathf.Atan(tanOfAngleX) * 180f / pi;
            camera.transform.eulerAngles = new Vector3(angleX,0, 0);
            float targetAspectRatio = (float)(right - left) / 2.0f / Mathf.Sqrt(((cameraHeight - xx) * (cameraHeight - xx) + (up - down) * (up - down)));
            float theta = 1.0f / Mathf.Tan(angleX * pi / 180f);
            float dyOfAboveCameraPanel = (cameraHeight - xx) / (up - down) / (2.0f - theta * theta) *(theta * theta) * 1.1f;
            var size = 4f / 3f;
            dyOfAboveCameraPanel *= size;
            // Scaling by 4/3 and then dividing back means maximumDy = max(dy, 0.75 *
            // targetAspectRatio), so the width term is treated with a 4:3 aspect. When theta
            // squared exceeds 2, dy is negative and the width term decides.
            var maximumDy = Mathf.Max(dyOfAboveCameraPanel, targetAspectRatio);
            maximumDy /= size;
            var angle = Mathf.Atan(maximumDy) * 180 / pi;
            Debug.Log(targetAspectRatio.ToString() + " " + dyOfAboveCameraPanel.ToString());
            // Unity's fieldOfView is the full vertical angle, hence twice the half angle.
            camera.fieldOfView = angle * 2.0f;
            // Invisible pivot bars lie on cell borders: szZ+1 bars at z = i*sideLen - sideLen/2,
            // and szX+1 bars at matching x values. Rotate tips the cube around these bars.
            xAxes = new GameObject[szZ + 1]; zAxes = new GameObject[szX + 1];
            for (int i = 0; i <= szZ; i++) {
                xAxes[i] = Instantiate(xAxis);
                xAxes[i].transform.position = new Vector3(0f, (float)(0.395 * sideLen),(float)(i * sideLen - sideLen / 2.0));
                xAxes[i].GetComponent<MeshRenderer>().enabled = false;
                xAxes[i].transform.SetParent(parents[parentNum]);
            }
            for (int i = 0; i <= szX; i++) {
                zAxes[i] = Instantiate(zAxis);
                zAxes[i].transform.position = new Vector3((float)(i * sideLen - sideLen / 2.0), (float)(0.395 * sideLen), 0f);
                zAxes[i].GetComponent<MeshRenderer>().enabled = false;
                zAxes[i].transform.SetParent(parents[parentNum]);
            }
            floors = new GameObject[szX, szZ];
            for (int i = 0; i < szX; i++) for (int j = 0; j < szZ; j++) {
                CreateFloor(i, j);
            }
            // Simulates the whole move list on a throwaway dice to find the answer cell. A second
            // stamping cell overwrites the first and logs a message.
            dice = new Dice(GetInitPos(initPos));
            correctX = -1; correctZ = -1;
            // These locals shadow the fields, so the cube's tracked position stays on the start
            // cell.
            var curX = sx; var curZ = sz;

            for (int i = 0; i < instructions.Length; i++) {
                int dir = GetDirectionIndex(instructions[i]);
                curX += dx[dir]; curZ += dz[dir];
                dice = dice.Rotate(dir);
                if (dice.IsStamping()) {
                    if (correctX != -1) Debug.Log("wrong problem");
                    correctX = curX; correctZ = curZ;
                }
            }
            // The dice is reset so the replay in RotateAll starts from the initial orientation.
            dice = new Dice(GetInitPos(initPos));

            if(isTutorial) {
                floors[correctX, correctZ].transform.GetComponentInChildren<Animator>().enabled = true;
            }
            isAnimating = false;
        }
        /// <summary>
        /// Parents the cube to the bar on the edge it tips over and adds a 90 degree turn over
        /// rotateSpeed. zAxes[curX+1] is the cell's +x edge and zAxes[curX] its -x edge; the z bars
        /// work the same way. It then advances the cell and the dice. It returns true when the
        /// landing cell's tile must change.
        /// </summary>
        bool Rotate(int dir) {
            if (dir == 0) {
                // right
                int position = curX + 1;
                diceObject.transform.parent = zAxes[position].transform;
                iTween.RotateAdd(zAxes[position], new Vector3(0f, 0f, -90f), rotateSpeed);
            }
            else if (dir == 1) {
                // back
                int position = curZ + 1;
                diceObject.transform.parent = xAxes[position].transform;
                iTween.RotateAdd(xAxes[position], new Vector3(90f, 0f, 0f), rotateSpeed);
            }
            else if (dir == 2) {
                // left
                int position = curX;
                diceObject.transform.parent = zAxes[position].transform;
                iTween.RotateAdd(zAxes[position], new Vector3(0f, 0f, 90f), rotateSpeed);
            }
            else {
                // front
                int position = curZ;
                diceObject.transform.parent = xAxes[position].transform;
                iTween.RotateAdd(xAxes[position], new Vector3(-90f, 0f, 0f), rotateSpeed);
            }
            curX += dx[dir]; curZ += dz[dir];
            dice = dice.Rotate(dir);
            // Stamping adds 2: a path cell goes from 1 to 3, and a tapped cell goes from 2 to 4. A
            // tapped cell that is rolled over without stamping becomes 5.
            if (dice.IsStamping ()) {
                floorColors[curX, curZ] += 2;
                toUpdX = curX; toUpdZ = curZ;
                return true;
            } else if (floorColors[curX, curZ] == 2 && !dice.IsStamping()) {
                floorColors[curX, curZ] = 5;
                toUpdX = curX; toUpdZ = curZ;
                return true;
            }
            return false;
        }
        IEnumerator RotateAll() {
            for(int i = 0;i < instructions.Length;i++) {
                bool flg = Rotate(GetDirectionIndex(instructions[i]));
                // Waits 60% of the step before the sound and 40% after it, so each step lasts
                // exactly the tween time before the next bar is used.
                yield return new WaitForSeconds (rotateSpeed * 0.6f);
                if (flg) {
                    // Only stamped values 3 and 4 skip the crash sound; every other step plays it.
                    if (floorColors[toUpdX, toUpdZ] == 3 || floorColors[toUpdX, toUpdZ] == 4) {
                        print ("Play sound..");
                    } else {
                        Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_MAZE_CRASH);
                    }
                } else {
                    Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_MAZE_CRASH);
                }
                yield return new WaitForSeconds (rotateSpeed * 0.4f);
                if (flg) {
                    Destroy (floors [toUpdX, toUpdZ]);
                    ChangeFloor (toUpdX, toUpdZ, true);
                }
            }
        }

        /// <summary>
        /// Returns early when no question has been built yet. Otherwise it destroys every tile,
        /// both sets of bars, the cube and any clicked object.
        /// </summary>
        void DestroyAll() {
            if (floors == null) {
                return;
            }
            for (int i = 0; i < szX; i++) {
                for (int j = 0; j < szZ; j++) {
                    Destroy (floors [i, j]);
                }
            }
            for (int i = 0; i <= szZ; i++) {
                Destroy (xAxes [i]);
            }
            for (int i = 0; i <= szX; i++) {
                Destroy (zAxes [i]);
            }
            Destroy (diceObject);
            if (clickedObj != null) {
                Destroy (clickedObj);
            }
        }

        /// <summary>
        /// isAnimating stays true after submission, so Update and OnClickFloor ignore input until
        /// the next LoadQuestion clears it.
        /// </summary>
        IEnumerator checkAnswer(int clickedX, int clickedZ){
            this.OnClickAnswer();
            isAnimating = true;
            Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_SUBMIT);
            xOldPosition = 0;
            // Colour 2 marks the tapped cell, and ChangeFloor makes it visible even when it was
            // off the path.
            floorColors[clickedX, clickedZ] = 2;
            ChangeFloor(clickedX,clickedZ,false);
            yield return RotateAll();
            yield return StartCoroutine(FadeOutCube());
            // The answer is correct only when both coordinates match the cell found by the
            // simulation in LoadQuestion; the answer string is "x, z".
            var result = correctX == clickedX & correctZ == clickedZ ;
            yield return SubmitAnswer(result,clickedX+", "+clickedZ);
        }
        IEnumerator FadeOutCube(){
            float time = 0.2f;
            // Destroys the cube only after the fade time has passed, so the fade can finish.
            Singleton<ITweenAdapter>.Instance.FadeOutTime(diceObject, time);
            yield return new WaitForSeconds(time);
            Destroy(diceObject);
        }
        public void OnClickFloor(int x,int z){
            if(isAnimating) {
                return;
            } 
            // Treats the tap as a drag and ignores it when the pointer x has moved more than 10
            // pixels from where the press began.
            if(xOldPosition < savedPosition - 10 || xOldPosition > savedPosition + 10){
                return;
            }
            xOldPosition = 0;
            savedPosition = 0;
            StartCoroutine(checkAnswer(x,z));
        }

        /// <summary>
        /// While idle, a horizontal drag spins the board parent about world up through its own
        /// position, at 0.1 degrees per pixel moved. A press at exactly screen x 0 does not start a
        /// spin, because of the &gt; 0 test.
        /// </summary>
        void Update () {
            if (!isAnimating) {   
                if (Input.GetMouseButtonDown (0)) {
                    xOldPosition = Input.mousePosition.x;
                    savedPosition = xOldPosition;
                }
                if (xOldPosition > 0) {
                    float rotateSpeed = 0.1F;
                    float X = xOldPosition - Input.mousePosition.x;
                    Vector3 axis = parents[parentNum].transform.position;
                    parents[parentNum].transform.RotateAround(axis, Vector3.up, X * rotateSpeed);
                    xOldPosition = Input.mousePosition.x;
                }
                if (Input.GetMouseButtonUp (0)) {
                    xOldPosition = 0;
                }
            }
        }

        /// <summary>
        /// Eases the board back to zero x and y rotation over 0.25 s, then clears the drag state.
        /// </summary>
        IEnumerator SetDefaltRotation() {
            iTween.RotateTo(parents[parentNum].gameObject, iTween.Hash("x", 0, "y", 0, "time", 0.25f, "easetype", iTween.EaseType.easeOutExpo));
            yield return new WaitForSeconds(0.25f);
            xOldPosition = 0;
        }
    }
}

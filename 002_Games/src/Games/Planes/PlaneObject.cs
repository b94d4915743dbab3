/*
 * Lets the player drag a plane toward the mouse and leaves a trail of cloud colliders behind it.
 * Update moves the plane in short steps. TryToMovePointer raycasts each step and blocks it on any
 * collider except the goal named after planeId and this plane's newest few trail pieces.
 * GenerateCollider drops a numbered piece about every unit travelled. Pieces made since the last
 * snapshot collect in collst; UpdateHistory pushes them with the starting state to
 * PlanesController, and UndoAtHistory destroys them and restores that state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.Planes {
    public class PlaneObject : MonoBehaviour {
        public int planeId; 
        const float colliderInterval = 1.0f;
        /// <summary>
        /// When the mouse is farther than maxDist in XY, control ends; when it is closer than
        /// minDist, the plane stays still.
        /// </summary>
        const float maxDist = 8  ;
        const float minDist = 0.5f;
        /// <summary>
        /// How many of this plane's newest trail pieces it may pass through.
        /// </summary>
        const int newerColCount = 3;
        float spacePosz = 0f;
        bool isControlled = false;
        bool finished = false;
        bool hasStartedGoalProcess = false;
        RaycastHit hit;
        Vector3 objPos = Vector3.zero;
        Vector3 dxy = Vector3.zero;
        Vector3 mouseWorldPos = Vector3.zero;
        /* ClickPointを中心に動かすために利用 */
        Vector3 prevFrameObjPos = Vector3.zero;
        GameObject planeElement;
        /* ヒットしたらはじけるコライダーのプレハブ */
        GameObject kumoPrefabs;
        /* ヒットしたとき、どの名前のついたプレハブのコライダーかを見分ける */
        string colNamePrefix = "c";
        int colCount = 0;
        GameObject collider;
        Transform lineColliders;
        /* 次にコライダーを配置する位置 */
        Vector3 promisedColPos;
        /* promisedColPosをセットした時のオブジェクトのプレイヤー移動距離からの距離 */
        float distFromPromisedColPos = 0f;
        SpriteRenderer checkPointSpriteRenderer = null;
        PlanesHistory historyBuf;
        List<GameObject> collst;

        void Start() {
            mouseWorldPos = Vector3.zero;
            finished = false;
            hasStartedGoalProcess = false;
            prevFrameObjPos = gameObject.transform.position;
            promisedColPos = gameObject.transform.position;
            // Screen depth of the plane, so ScreenToWorldPoint later puts the mouse at the plane's
            // depth.
            spacePosz = Camera.main.WorldToScreenPoint(gameObject.transform.position).z;
            planeElement = gameObject.transform.Find("plane").gameObject;
            kumoPrefabs = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "Planes/Prefabs/PlanesKumo") as GameObject;
            colCount = 0;
            distFromPromisedColPos = 0f;
            // Expects the plane two levels below the game root, and that root to hold a child
            // named lineColliders.
            Transform gamebase = gameObject.transform.parent.parent;
            lineColliders = gamebase.Find("lineColliders");
            InitHistoryBuf();
        }

        void Update() {
            // Input is ignored while an object named PauseModal or Seikai exists.
            if(GameObject.Find("PauseModal") != null || GameObject.Find("Seikai") != null) { return; }
            if(!isControlled || finished) { return; }
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = spacePosz;
            mouseWorldPos = Camera.main.ScreenToWorldPoint(mousePos);
            objPos = gameObject.transform.position;
            /* プレイヤーが動かせなくなるとObjPosの更新もとまるので、ここでも更新する */
            if(Time.frameCount % 5 == 0) {
                objPos = gameObject.transform.position;
            }
            // Movement runs only on every second frame.
            if(Time.frameCount % 2 == 0) {
                float d = CalcDist(objPos, mouseWorldPos);
                if(maxDist < d) {
                    PlanesController.Instance.StopControllingPlane(planeId);
                    return;
                }else if(d < minDist) {
                    return;
                }
                // Each step is a third of a unit toward the mouse.
                dxy = (mouseWorldPos - objPos).normalized / 3;
                float iterd = 0f; // objPosを進めた距離（プレイヤーの移動距離）
                float dxyDist = CalcDist(dxy, Vector3.zero);
                prevFrameObjPos = objPos;
                /* プレイヤーが移動した距離を値にしつつ進む */
                while(iterd <= d && isControlled) {
                    if(!TryToMovePointer(dxy)) { break; }
                    objPos += dxy;
                    iterd += dxyDist;
                    distFromPromisedColPos += dxyDist;
                    gameObject.transform.position = objPos;
                    /* プレイヤーの移動距離が一定以上ならそこまででコライダーを生成 */
                    if(colliderInterval < distFromPromisedColPos) {
                        GameObject col = GenerateCollider(promisedColPos);
                        collst.Add(col);
                        promisedColPos = objPos;
                        distFromPromisedColPos = 0f;
                    }
                }
            }
        }

        /* 移動可能かを判定して、移動してもいい場合は移動を行う */
        bool TryToMovePointer(Vector3 dxy) {
            // Casts from the camera through the next position, and a miss allows the move.
            bool retval = true;
            Vector3 next = objPos + dxy;
            Vector3 screenPoint = Camera.main.WorldToScreenPoint(next);
            Ray ray = Camera.main.ScreenPointToRay(screenPoint);
            hit = new RaycastHit();
            if(Physics.Raycast(ray, out hit, 100f)) {
                string hitname = hit.collider.gameObject.name;
                bool passIt = false;
                // Own pieces are named prefix plus a number. Example with colCount 10: c2.8 gives
                // diff 2 and is passable, while c2.6 gives diff 4 and blocks.
                if(hitname.StartsWith(colNamePrefix)) {
                    int l = colNamePrefix.Length;
                    int n1 = colCount;
                    int n2 = int.Parse(hitname.Substring(l));
                    int diff = n1 - n2;
                    passIt = diff <= newerColCount;
                }
                /* 通過したのがゴールだった場合（ゴールを通る影響で移動して欲しくないため） */
                if(hitname == planeId.ToString()) {
                    if(!hasStartedGoalProcess) {
                        StartCoroutine(OnSingleGoal(hit));
                    }
                }else if(!passIt) {
                    retval = false;
                }
            }
            return retval;
        }

        GameObject GenerateCollider(Vector3 pos) {
            colCount += 1;
            // Pieces are placed at z 0 whatever the plane's depth.
            collider = Instantiate(kumoPrefabs, new Vector3(pos.x, pos.y, 0), Quaternion.identity);
            collider.transform.SetParent(lineColliders);
            collider.name = colNamePrefix + colCount.ToString();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE);
            return collider;
        }

        void InitHistoryBuf() {
            collst = new List<GameObject>();
            // The buffer records the state at the start of the next segment. collst is the same
            // list object, so pieces added later show up in it.
            historyBuf = new PlanesHistory(planeId, gameObject.transform.position, promisedColPos, prevFrameObjPos, distFromPromisedColPos, planeElement.transform.rotation, collst);
        }
        public void UpdateHistory() {
            // Skips the push when nothing was drawn and the plane has not moved.
            if(collst.Count == 0 && historyBuf.objPos == gameObject.transform.position) { return; }
            historyBuf.objsToDestroy = collst;
            PlanesController.Instance.PushHistory(historyBuf);
            InitHistoryBuf();
        }
        public void UndoAtHistory(PlanesHistory history) {
            if(finished && checkPointSpriteRenderer != null) { checkPointSpriteRenderer.color = Color.white; }
            finished = false;
            List<GameObject> lst = history.objsToDestroy;
            foreach(GameObject obj in lst) {
                Destroy(obj);
            }
            // Lowering colCount lets new pieces reuse the destroyed numbers, which keeps the
            // newest-piece check in line.
            colCount -= lst.Count;
            gameObject.transform.position = history.objPos;
            promisedColPos = history.promisedColPos;
            prevFrameObjPos = history.prevFrameObjPos;
            distFromPromisedColPos = history.distFromPromisedColPos;
            planeElement.transform.rotation = history.rotation;
            InitHistoryBuf();
        }

        float CalcDist(Vector3 p1, Vector3 p2) {
            // Distance in the XY plane only; z is ignored.
            float _pow = Mathf.Pow(p1.x - p2.x, 2) + Mathf.Pow(p1.y - p2.y,2);
            return Mathf.Sqrt(_pow);
        }


        IEnumerator OnSingleGoal(RaycastHit checkpt) {
            // The flag is cleared at the end, but finished stays true until an undo resets it.
            if(!hasStartedGoalProcess) {
                hasStartedGoalProcess = true;
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_JUNBAN_GET_ITEM);
                yield return new WaitForSeconds(0.1f);
                finished = true;
                PlanesController.Instance.StopControllingPlane(planeId);
                PlanesController.Instance.OnSingleGoal(planeId);
                checkPointSpriteRenderer = checkpt.transform.GetComponent<SpriteRenderer>();
                checkPointSpriteRenderer.color = Color.black;
                hasStartedGoalProcess = false;
            }
        }

        public bool IsFinished() { return finished; }
        public void SetControlled(bool isControlled) { this.isControlled = isControlled; }
        public void SetPlaneId(int n) {
            this.planeId = n;
            // The trailing dot stops one id's prefix from matching another's: c1. does not prefix
            // c12.3.
            colNamePrefix = "c" + planeId + ".";
        }
    }
}

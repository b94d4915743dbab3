/*
 * Runs a drag puzzle in which the player moves planes from a prefab loaded for each question. A
 * mouse press in Update takes control of the nearest plane within reach, and the release gives
 * control back. LoadQuestion rebuilds the plane dictionary from the prefab's "planes" children,
 * keyed by their numeric names, and resets the history stack and the counters. PushHistory and
 * OnSingleGoal are public entry points, reachable through the static Instance, that record a
 * plane's earlier state and count planes that reached their goal. Undo pops one recorded state
 * back onto its plane, and once every plane has reached its goal the answer is submitted as
 * correct.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Games.Planes
{
    public class PlanesController : IGameController
    {
        [SerializeField] Button undoButton;

        /// <summary>
        /// Set in Load to the controller that loaded last, giving static access to PushHistory and
        /// OnSingleGoal.
        /// </summary>
        public static PlanesController Instance;

        // 操作できる範囲
        const float reactiveMaxDist = 2f;

        readonly IList<int> ptToLevel = new List<int>() { 0, 80, 160, 400, 600 };
        bool nowDragging = false;
        bool isClick = false;
        bool isGoal = false;
        /// <summary>
        /// -1 means no plane is controlled. SelectPlane only picks a plane while this is -1, and
        /// StartControlingPlane only takes a plane while it is -1, so at most one plane is
        /// controlled at a time.
        /// </summary>
        int nowControlledPlaneId = -1;
        /// <summary>
        /// Raised by OnSingleGoal and lowered by Undo when the restored plane had finished;
        /// reaching planes.Count triggers the correct-answer submission.
        /// </summary>
        int finishedPlaneCount = 0;
        /// <summary>
        /// Screen-space depth of this controller, so that ScreenToWorldPoint places the mouse at
        /// the controller's depth.
        /// </summary>
        float spacePosz;

        Dictionary<int, GameObject> planes;
        Stack<PlanesHistory> historyStack;

        GameObject mondaiPrefab;

        bool hasDoneEndProcess = false;
        bool isAnswering = false;

        public override void Load()
        {
            base.Load();
            Instance = this;
            spacePosz = Camera.main.WorldToScreenPoint(transform.position).z;
        }
        void Update()
        {
            var mouseDownFlag = Input.GetMouseButtonDown(0);
            var mouseUpFlag = Input.GetMouseButtonUp(0);

            // A release only matters while a drag is active; releasing the plane also records its
            // state through UpdateHistory.
            if (mouseUpFlag && nowDragging)
            {
                // ドラッグ終了
                nowDragging = false;
                StopControllingPlane(nowControlledPlaneId);
            }
            else
            {
                // ドラッグ開始
                if (!nowDragging && mouseDownFlag)
                {
                    // The flag is set on any press, even when no plane is within reach, so the
                    // next release still clears it.
                    nowDragging = true;
                    // 操作可能な範囲にあったら移動
                    SelectPlane();
                }
            }
        }

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            print(nextQuestion["name"]);
            Destroy(mondaiPrefab);
            nowControlledPlaneId = -1;
            finishedPlaneCount = 0;
            // Prefab
			GameObject mondai = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "Planes/Prefabs/" + nextQuestion["name"]) as GameObject;
            // The prefab is looked up by the question's name in the Planes prefab folder and
            // placed at the origin.
            mondaiPrefab = Instantiate(mondai, new Vector3(0, 0, 0), Quaternion.identity);

            // Prefabの中に入っているplanesをとる
            GameObject planesObj = mondaiPrefab.transform.Find("planes").gameObject;

            // planes
            planes = new Dictionary<int, GameObject>();
            foreach (Transform planesChild in planesObj.transform)
            {
                // Each child of "planes" must be named with an integer, which becomes the plane
                // id. A duplicate name throws on Add, and a non-numeric name throws on Parse.
                int id = int.Parse(planesChild.name);
                planesChild.gameObject.AddComponent<PlaneObject>();
                PlaneObject obj = planesChild.gameObject.GetComponent<PlaneObject>();
                obj.SetControlled(false);
                obj.SetPlaneId(id);
                planes.Add(id, planesChild.gameObject);
            }

            // historyStack
            historyStack = new Stack<PlanesHistory>();

            nowDragging = false;
            isClick = false;
            isGoal = false;
            // Undo stays disabled until PushHistory records a state.
            undoButton.interactable = false;
        }

        /// <summary>
        /// planesをクリックしたかどうか判断する
        /// </summary>
        void SelectPlane()
        {
            if (nowControlledPlaneId == -1)
            {
                var mousePos = Input.mousePosition;
                mousePos.z = spacePosz;
                var currentPos = Camera.main.ScreenToWorldPoint(mousePos);
                // Starting at reactiveMaxDist means only planes closer than 2 world units can win.
                // For example, a plane 1.5 units away beats one at 1.8, and a plane at exactly 2.0
                // is never chosen.
                float minDist = reactiveMaxDist;
                int minDistId = -1;

                foreach (KeyValuePair<int, GameObject> plane in planes)
                {
                    Vector3 pos = plane.Value.transform.position;
                    // The distance ignores z, so planes are compared on the XY plane only.
                    float dist = CalcDist(currentPos, pos);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        minDistId = plane.Key;
                    }
                }

                // When nothing was in range, minDist still equals reactiveMaxDist, so this test
                // fails and no plane is taken.
                if (minDist < reactiveMaxDist && nowControlledPlaneId != minDistId)
                {
                    // 操作を開始する
                    StopControllingPlane(nowControlledPlaneId);
                    StartControlingPlane(minDistId);
                }
            }
        }

        public void StartControlingPlane(int planeId)
        {
            // The call is ignored if a plane is already controlled or the id is unknown, and a
            // finished plane cannot be picked up.
            if (nowControlledPlaneId == -1 && planes.ContainsKey(planeId))
            {
                var obj = planes[planeId].GetComponent<PlaneObject>();
                if (obj.IsFinished())
                {
                    return;
                }

                obj.SetControlled(true);
                nowControlledPlaneId = planeId;
            }
        }

        public void StopControllingPlane(int planeId)
        {
            // Only the plane currently controlled can be released; its state is recorded through
            // UpdateHistory before the id is cleared.
            if (nowControlledPlaneId != -1
                    && nowControlledPlaneId == planeId
                    && planes.ContainsKey(planeId))
            {
                var obj = planes[planeId].GetComponent<PlaneObject>();
                obj.SetControlled(false);
                obj.UpdateHistory();
                nowControlledPlaneId = -1;
            }
        }

        float CalcDist(Vector3 p1, Vector3 p2)
        {
            // Euclidean distance in x and y; for example, (0,0) to (3,4) gives sqrt(9+16) = 5.
            float sum = Mathf.Pow(p1.x - p2.x, 2) + Mathf.Pow(p1.y - p2.y, 2);
            return Mathf.Sqrt(sum);
        }

        public void PushHistory(PlanesHistory h)
        {
            historyStack.Push(h);
            undoButton.interactable = true;
        }

        public void Undo()
        {
            if (nowControlledPlaneId == -1)
            {
                StopControllingPlane(nowControlledPlaneId);
            }

            int stackSize = historyStack.Count;
            // With an empty stack, Undo changes nothing.
            if (0 < stackSize)
            {
                // ヒストリのスタックからプレーンの状態を取り出す
                PlanesHistory h = historyStack.Pop();
                int id = h.planeId;
                // A popped entry whose id is unknown is discarded without effect.
                if (planes.ContainsKey(id))
                {
                    PlaneObject obj = planes[id].GetComponent<PlaneObject>();
                    // ゴールしてからアンドゥ
                    if (obj.IsFinished())
                    {
                        finishedPlaneCount--;
                    }

                    obj.UndoAtHistory(h);

                    // The button is disabled once the last state has been popped.
                    if (historyStack.Count <= 0)
                    {
                        undoButton.interactable = false;
                    }
                }
            }
        }

        public void OnSingleGoal(int planeId)
        {
            if (planes.ContainsKey(planeId))
            {
                // The count is not tied to which plane reported. The game ends when the number of
                // reports equals the number of planes; for example, 3 planes need 3 reports.
                ++finishedPlaneCount;
                if (finishedPlaneCount == planes.Count)
                {
                    StartCoroutine(OnGoal());
                }
            }
        }

        IEnumerator OnGoal()
        {
            // Marks the answer as being handled, then waits for SubmitAnswer to finish sending a
            // correct result.
            OnClickAnswer();
            isAnswering = true;
            isGoal = true;
            yield return SubmitAnswer(true);
        }
    }
}

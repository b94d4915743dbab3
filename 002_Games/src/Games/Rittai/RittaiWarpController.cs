/*
 * Builds a 3D maze from the question's "puzzle" list, frames the camera on it and moves on to the
 * next question when the player reaches the goal. LoadQuestion destroys the previous maze and
 * parses the flat list into a square grid, storing its side in masuCount. It then instantiates
 * prefabs cell by cell under a fresh "Maze" object, and only after that positions the camera and
 * ground, because both depend on masuCount. Warp pads are paired by their digit as they are
 * created, and WarpPad plays the effects that RittaiPlayer triggers when warping.
 */
using System.Collections;
using System.Collections.Generic;
using Games.Rittai;
using UnityEngine;
using UnityEngine.UI;

namespace Games.Rittai
{
    public class RittaiWarpController : IGameController
    {
        [SerializeField] private GameObject ground;
        [SerializeField] private GameObject wall;
        [SerializeField] private GameObject stone;
        [SerializeField] private GameObject goal;
        [SerializeField] private GameObject barrier;
        [SerializeField] private GameObject[] bridges;
        [SerializeField] private GameObject ladder;
        [SerializeField] private GameObject warp;
        [SerializeField] private Sprite[] warpSprites;
        [SerializeField] private RittaiPlayer player;
        [SerializeField] private Camera gameCamera;
        [SerializeField] private Color[] warpParticleColors;

        private int masuCount;
        private Transform mazeParent;
        /// <summary>
        /// Holds the pads of the current maze only; it is replaced on each load, so pairing never
        /// reaches pads of a destroyed maze.
        /// </summary>
        private List<WarpPad> warps = new List<WarpPad>();

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // Every object of the previous maze sits under mazeParent, so destroying it clears the
            // whole level at once.
            if (mazeParent != null)
                Destroy(mazeParent.gameObject);
            
            base.LoadQuestion(question);
            // The player stays inactive while the maze is rebuilt and it is repositioned; Restart
            // clears its movement and warp state after it is re-enabled.
            player.gameObject.SetActive(false);

            warps = new List<WarpPad>();
            var mazeObj = new GameObject("Maze");
            mazeObj.transform.parent = transform;
            mazeParent = mazeObj.transform;
            MakeMaze();
            CameraSetup();

            player.gameObject.SetActive(true);
            player.Restart();
        }

        private void CameraSetup()
        {
            print("masu! " + masuCount);
            
            // Each listed grid size gets its own camera local position and orthographic size; any
            // size not listed, such as 8 or 12, falls through to the last branch.
            if (masuCount == 19)
            {
                gameCamera.transform.localPosition = new Vector3(9.5f, 21, -19.06f);
                gameCamera.orthographicSize = 12f;
            }

            else if (masuCount == 16)
            {
                gameCamera.transform.localPosition = new Vector3(8.05f, 21, -17.48f);
                gameCamera.orthographicSize = 10f;
            }

            else if (masuCount == 15)
            {
                gameCamera.transform.localPosition = new Vector3(7.6f, 21, -16.9f);
                gameCamera.orthographicSize = 9f;
            }

            else if (masuCount == 13)
            {
                gameCamera.transform.localPosition = new Vector3(6.5f, 21, -15.98f);
                gameCamera.orthographicSize = 8f;
            }

            else if (masuCount == 11)
            {
                gameCamera.transform.localPosition = new Vector3(5.2f, 21, -15.21f);
                gameCamera.orthographicSize = 7f;
            }
            
            else if (masuCount == 10)
            {
                gameCamera.transform.localPosition = new Vector3(4.5f, 21, -14.8f);
                gameCamera.orthographicSize = 7f;
            }
            
            else if (masuCount == 9)
            {
                gameCamera.transform.localPosition = new Vector3(4f, 21, -14.46f);
                gameCamera.orthographicSize = 6f;
            }
            
            else if (masuCount == 7)
            {
                gameCamera.transform.localPosition = new Vector3(3.2f, 21, -13.64f);
                gameCamera.orthographicSize = 5f;
            }

            else
            {
                gameCamera.transform.localPosition = new Vector3(1.9f, 21, -12.57f);
                gameCamera.orthographicSize = 4f;
            }

            // masuCount / 2 is integer division, which centres the ground on the cells: for 15
            // cells posVal is 7 (cells 0 to 14), and for 16 it is 8 - 0.5 = 7.5 (cells 0 to 15).
            // The scale matches the grid width.
            float posVal = masuCount / 2;
            if (masuCount % 2 == 0)
                posVal -= 0.5f;
            
            ground.transform.localPosition = new Vector3(posVal, -0.8f, posVal * -1 + 0.14f);
            ground.transform.localScale = new Vector3(masuCount, 0.01f, masuCount);
        }

        private void MakeMaze()
        {
            // x follows the first grid index and z the second, counting down from 0, so cell [i,
            // j] sits at world (i, 0, -j).
            float x = 0f;
            float z = 0f;
            string[,] STAGE = JsonStageReader(nextQuestion["puzzle"] as List<object>);
            // The start position depends only on the grid size: for 9 cells it is (6.5, -0.65,
            // -8).
            player.transform.position = new Vector3(masuCount - 2.5f, -0.65f, -1 * masuCount + 1f);
            player.transform.localEulerAngles = Vector3.zero;

            for (int i = 0; i < masuCount; i++)
            {
                for (int j = 0; j < masuCount; j++)
                {
                    var val = STAGE[i, j];
                    // Cells that do not contain "X" and are not "G" or "S" get a double-height
                    // barrier (see AddBarriers) on each outer-ring side, set 0.49 from the cell
                    // centre; corner cells get two.
                    if (!val.Contains("X") && val != "G" && val != "S")
                    {
                        if (i == 0)
                            AddBarriers(mazeParent, new Vector3(x - 0.49f, 0, z), 0, true);
                        else if (i == STAGE.GetLength(0) - 1)
                            AddBarriers(mazeParent, new Vector3(x + 0.49f, 0, z), 0, true);
                        if (j == 0)
                            AddBarriers(mazeParent, new Vector3(x, 0, z + 0.49f), 90, true);
                        else if (j == STAGE.GetLength(1) - 1)
                            AddBarriers(mazeParent, new Vector3(x, 0, z - 0.49f), 90, true);
                    }

                    // A ladder turns to face the first neighbour equal to "X", checking the
                    // previous first index, then the next first index, then the previous second
                    // index. With none of these, it faces 270 degrees, and its first child is
                    // re-angled and moved to the ladder's origin.
                    if (val == "L")
                    {
                        var wallObj = Instantiate(ladder, new Vector3(x, 0, z), Quaternion.identity, mazeParent);
                        if (i != 0 && STAGE[i - 1, j] == "X")
                            wallObj.transform.localEulerAngles = new Vector3(0, 0, 0);
                        else if (i != STAGE.GetLength(0) - 1 && STAGE[i + 1, j] == "X")
                            wallObj.transform.localEulerAngles = new Vector3(0, 180, 0);
                        else if (j != 0 && STAGE[i, j - 1] == "X")
                            wallObj.transform.localEulerAngles = new Vector3(0, 90, 0);
                        else
                        {
                            wallObj.transform.localEulerAngles = new Vector3(0, 270, 0);
                            wallObj.transform.GetChild(0).localEulerAngles = new Vector3(320, 90, 0);
                            wallObj.transform.GetChild(0).localPosition = Vector3.zero;
                        }
                    }

                    else if (val == "1" || val == "2" || val == "3")
                    {
                        var isStart = false;
                        GameObject bridge;
                        if (val == "1")
                        {
                            if (i != 0 && STAGE[i - 1, j] == "X")
                            {
                                bridge = Instantiate(bridges[0], new Vector3(x, 0, z), Quaternion.identity,
                                    mazeParent);
                                isStart = true;
                            }
                            else
                                bridge = Instantiate(bridges[3], new Vector3(x, 0, z), Quaternion.identity, mazeParent);
                        }

                        else
                        {
                            // For "2" and "3", the first "B" neighbour found (previous i, next i,
                            // previous j, else next j) sets the offset toward that neighbour: half
                            // a cell for "2" and a whole cell for "3", along x for the i cases and
                            // along z for the j cases. The i cases use bridges[2] or [1]; in the j
                            // cases isStart is still false, so they use bridges[5] or [4].
                            if (i != 0 && STAGE[i - 1, j] == "B")
                            {
                                isStart = true;
                                var bridgeId = val == "3" ? (isStart ? 2 : 5) : (isStart ? 1 : 4);
                                bridge = Instantiate(bridges[bridgeId],
                                    new Vector3(val == "3" ? x - 1f : x - 0.5f, 0, z),
                                    Quaternion.identity, mazeParent);
                            }
                            else if (i != STAGE.GetLength(0) - 1 && STAGE[i + 1, j] == "B")
                            {
                                isStart = true;
                                var bridgeId = val == "3" ? (isStart ? 2 : 5) : (isStart ? 1 : 4);
                                bridge = Instantiate(bridges[bridgeId],
                                    new Vector3(val == "3" ? x + 1f : x + 0.5f, 0, z),
                                    Quaternion.identity, mazeParent);
                            }
                            else if (j != 0 && STAGE[i, j - 1] == "B")
                            {
                                var bridgeId = val == "3" ? (isStart ? 2 : 5) : (isStart ? 1 : 4);
                                bridge = Instantiate(bridges[bridgeId],
                                    new Vector3(x, 0, val == "3" ? z + 1f : z + 0.5f),
                                    Quaternion.identity, mazeParent);
                            }
                            else
                            {
                                var bridgeId = val == "3" ? (isStart ? 2 : 5) : (isStart ? 1 : 4);
                                bridge = Instantiate(bridges[bridgeId],
                                    new Vector3(x, 0, val == "3" ? z - 1f : z - 0.5f),
                                    Quaternion.identity, mazeParent);
                            }
                        }
                    }

                    else if (val.StartsWith("W"))
                    {
                        var warpNum = System.Convert.ToInt16(val[1].ToString());
                        var wallObj = Instantiate(warp, mazeParent);
                        wallObj.GetComponentInChildren<SpriteRenderer>().sprite = warpSprites[warpNum];
                        wallObj.transform.localPosition = new Vector3(x, -0.25f, z);
                        var warpPad = wallObj.AddComponent<WarpPad>();
                        warpPad.WarpNum = warpNum;
                        warpPad.WarpParticleColor = warpParticleColors[warpNum];

                        // FindPartner searches only pads created earlier, so the first pad with a
                        // given digit stays unpaired until the second appears, and then both are
                        // linked. A third pad with the same digit would link to the first, which
                        // would then point to the third.
                        var warpPartner = FindPartner(warpNum);
                        if (warpPartner != null)
                        {
                            warpPad.Partner = warpPartner;
                            warpPartner.Partner = warpPad;
                        }

                        warps.Add(warpPad);
                    }

                    else if (val != " " && val != "B")
                    {
                        var wallObj = Instantiate(wall, new Vector3(x, 0, z), Quaternion.identity, mazeParent);
                        if (val == "S")
                        {
                            var stoneObj = Instantiate(stone, wallObj.transform);
                            stoneObj.transform.localPosition = new Vector3(0, 1, 0);
                        }

                        else if (val == "G")
                        {
                            var goalObj = Instantiate(goal, wallObj.transform);
                            goalObj.transform.localPosition = new Vector3(0, 1, 0);
                        }

                        else if (val.Length == 2)
                        {
                            var warpNum = System.Convert.ToInt16(val[1].ToString());
                            var warpObj = Instantiate(warp, wallObj.transform);
                            warpObj.GetComponentInChildren<SpriteRenderer>().sprite = warpSprites[warpNum];
                            warpObj.transform.localPosition = new Vector3(0, 1, 0);
                            var warpPad = warpObj.AddComponent<WarpPad>();
                            warpPad.WarpNum = warpNum;

                            var warpPartner = FindPartner(warpNum);
                            if (warpPartner != null)
                            {
                                warpPad.Partner = warpPartner;
                                warpPartner.Partner = warpPad;
                            }

                            warps.Add(warpPad);
                        }


                        // Barriers on top of the wall go on each side that faces the grid border,
                        // an empty " " cell or a "W" floor pad, at height 1 in the wall's local
                        // space.
                        if (i == 0 || STAGE[i - 1, j] == " " || STAGE[i - 1, j].StartsWith("W"))
                        {
                            AddBarriers(wallObj.transform, new Vector3(-0.5f, 1, 0), 0, false);
                        }

                        if (i == STAGE.GetLength(0) - 1 || STAGE[i + 1, j] == " " || STAGE[i + 1, j].StartsWith("W"))
                        {
                            AddBarriers(wallObj.transform, new Vector3(0.5f, 1, 0), 0, false);
                        }

                        if (j == 0 || STAGE[i, j - 1] == " " || STAGE[i, j - 1].StartsWith("W"))
                        {
                            AddBarriers(wallObj.transform, new Vector3(0, 1, 0.5f), 90, false);
                        }

                        if (j == STAGE.GetLength(1) - 1 || STAGE[i, j + 1] == " " || STAGE[i, j + 1].StartsWith("W"))
                        {
                            AddBarriers(wallObj.transform, new Vector3(0, 1, -0.5f), 90, false);
                        }
                    }

                    // Each cell steps z down by one; each new row resets z to 0 and moves x up by
                    // one.
                    z--;
                }

                z = 0;
                x++;
            }
        }

        /// <summary>
        /// Always places one barrier at the given local position, turned by angle about y; with
        /// groundBarrier, it adds a second one at height 1, making a two-high edge.
        /// </summary>
        private void AddBarriers(Transform parent, Vector3 position, float angle, bool groundBarrier = false)
        {
            var barrierObj = Instantiate(barrier, parent);
            barrierObj.transform.localPosition = position;
            barrierObj.transform.localEulerAngles = new Vector3(0, angle, 0);
            if (groundBarrier)
            {
                barrierObj = Instantiate(barrier, parent);
                position.y = 1f;
                barrierObj.transform.localPosition = position;
                barrierObj.transform.localEulerAngles = new Vector3(0, angle, 0);
            }
        }

        /// <summary>
        /// Started by RittaiPlayer on reaching the goal; it runs the inherited answer handling and
        /// waits on SubmitAnswer(true) before the coroutine ends.
        /// </summary>
        public IEnumerator LoadNextMeiro()
        {
            OnClickAnswer();
            yield return SubmitAnswer(true);
        }

        private string[,] JsonStageReader(List<object> stageList)
        {
            // The list is read as a square whose side is the floor of its square root, so 100
            // items give 10, while a 10-item list gives 3 and leaves the last item unread.
            masuCount = (int) Mathf.Sqrt(stageList.Count);
            string[,] newStage = new string[masuCount, masuCount];

            for (int iy = 0; iy < masuCount; iy++)
            {
                for (int ix = 0; ix < masuCount; ix++)
                {
                    // Item iy * masuCount + ix goes to [ix, iy]; with a side of 3, item 5 lands in
                    // [2, 1], so the list's rows become the grid's second index.
                    newStage[ix, iy] = stageList[iy * masuCount + ix].ToString();
                }
            }

            return newStage;
        }

        /// <summary>
        /// Returns the earliest pad in warps with the given number, or null when there is none yet.
        /// </summary>
        private WarpPad FindPartner(int num)
        {
            for (int i = 0; i < warps.Count; i++)
            {
                var warp = warps[i];
                if (warp.WarpNum == num)
                    return warp;
            }

            return null;
        }
    }

    /// <summary>
    /// A pad created by MakeMaze; Partner is the pad that RittaiPlayer is moved to on entering this
    /// one.
    /// </summary>
    public class WarpPad : MonoBehaviour
    {
        public int WarpNum;
        public WarpPad Partner;
        public Color WarpParticleColor;

        public void Smoke()
        {
            // The effects come from the first Animator among the children: every ParticleSystem
            // under it plays, then the "Warp" trigger fires and the warp sound plays.
            var anim = GetComponentInChildren<Animator>();
            var particles = anim.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i].Play();
            }
            anim.SetTrigger("Warp");
            
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_WARP);
        }
    }
}

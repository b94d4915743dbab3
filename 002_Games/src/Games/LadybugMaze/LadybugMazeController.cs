/*
 * Builds a cube-shaped maze of wall objects from a question, places the player, goal, camera and a
 * background cube, and lets the user orbit the camera with the mouse. LoadQuestion is the entry
 * point: it removes the previous level, builds walls under a fresh "Stage" parent, either from the
 * question's "stage" and "masu" entries or from a generated full grid in debug mode, and then
 * hands the "center" object to the player through SetPos. Each wall object is named by its four
 * strings, and that name is how the goal gets attached and how DebugStage turns the current maze
 * back into JSON text. The player calls GetMasu and SubmitAnswer. MouseDown, MouseDrag and MouseUp
 * must run in that order, after SetPos has set center.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// LadybugMazeを制御するコントローラ
/// </summary>
namespace Games.LadybugMaze
{
    /// <summary>
    /// Everything built for the current level is collected in stage and parented to stageParent;
    /// center and stageGoal point into that tree and are replaced on every LoadQuestion.
    /// </summary>
    public class LadybugMazeController : IGameController
    {
        /// <summary>
        /// 道作成に必要なオブジェクト(かべ)
        /// </summary>
        [SerializeField]
        GameObject line;

        /// <summary>
        /// 道作成に必要なオブジェクト(Goal)
        /// </summary>
        [SerializeField]
        GameObject goalObject;

        /// <summary>
        /// 道作成に必要なオブジェクト(かべ色)
        /// </summary>
        [SerializeField]
        Material[] lineMaterial;

        /// <summary>
        /// プレイヤーのオブジェクト
        /// </summary>
        [SerializeField] 
        LadybugMazePlayer player;

        /// <summary>
        /// 使用するカメラ
        /// </summary>
        [SerializeField] 
        Camera mainCamera;

        /// <summary>
        /// クリアしたときに作成するオブジェクト
        /// </summary>
        [SerializeField] 
        GameObject clearStage;

        /// <summary>
        /// ゲーム終了後にプレイヤーが移るオブジェクトのスプライト
        /// </summary>
        [SerializeField] 
        GameObject SpritePlayer;

        /// <summary>
        /// Sprite put on SpritePlayer by GoalAnimation shortly after the goal is reached.
        /// </summary>
        [SerializeField] 
        Sprite Ladybug_Goal;

        /// <summary>
        /// Sprite put back on SpritePlayer at the start of every LoadQuestion.
        /// </summary>
        [SerializeField] 
        Sprite Ladybug_Point;

        [SerializeField] 
        Material groundMaterial;

        /// <summary>
        /// デバッグ時のマス数
        /// </summary>
        public int DebugMasu = 2;

        /// <summary>
        /// When true, LoadQuestion builds a generated grid instead of reading the question, and the
        /// goal falls on the first wall; Load resets it to false.
        /// </summary>
        [Space(10)]
        [Header("Debugger")]
        public bool IsDebugMode;

        /// <summary>
        /// Four-character wall name used as the goal by DebugStageGoal and GenerateStageText; in
        /// debug mode GenerateStage overwrites it with the first wall's name.
        /// </summary>
        public string DebugGoalPos;

        /// <summary>
        /// 道作成に必要なオブジェクト(床)
        /// </summary>
        List<GameObject> groundLine = new List<GameObject>();

        /// <summary>
        /// 道作成に必要なオブジェクト(床の変更前色)
        /// </summary>
        List<Material> beforeMaterial = new List<Material>();

        /// <summary>
        /// 迷路作成時に作成したオブジェクト達
        /// </summary>
        List<GameObject> stage = new List<GameObject>();

        /// <summary>
        /// //生成された迷路を格納するための親オブジェクト
        /// </summary>
        GameObject stageParent;

        /// <summary>
        /// 迷路全体の中心位置
        /// </summary>
        GameObject center;

        /// <summary>
        /// 迷路のゴール
        /// </summary>
        GameObject stageGoal;

        /// <summary>
        /// 過去のマウス座標
        /// </summary>
        float xOldPosition_x;

        /// <summary>
        /// 過去のマウス座標
        /// </summary>
        float xOldPosition_y;

        /// <summary>
        /// 以前のカメラ位置座標
        /// </summary>
        Quaternion CameraRot;

        /// <summary>
        /// 以前のカメラ位置座標
        /// </summary>
        Vector3 CameraPos;

        /// <summary>
        /// Debug mode is switched off before the base load, so questions loaded afterwards are read
        /// from the question data unless IsDebugMode is set again.
        /// </summary>
        public override void Load()
        {
            IsDebugMode = false;
            base.Load();
        }

        /// <summary>
        /// 問題文の読込
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // Runs before any read of nextQuestion below; DestroyLevel then removes the previous
            // maze before a new Stage parent is made.
            base.LoadQuestion(question);
            DestroyLevel();
            SpritePlayer.GetComponent<SpriteRenderer>().sprite = Ladybug_Point;

            // GenerateStage puts every wall, the center, the goal and the background under this
            // new parent, and SetPos searches its children.
            stageParent = new GameObject("Stage");
            if (IsDebugMode)
            {
                DebugGenerate();
            }
            else
            {
                // masu goes through Convert.ToString and int.Parse, so it may arrive as a number
                // or as numeric text; the stage rows become a string grid with four columns.
                GenerateStage(JsonStageReader(nextQuestion["stage"] as List<object>), int.Parse(System.Convert.ToString(nextQuestion["masu"])));
            }

            // Must follow generation: SetPos needs the "center" child, and the player's Load
            // measures its camera offset from the camera position GenerateStage has just set.
            SetPos();
        }

        /// <summary>
        /// Grid size used by the player's upward raycasts: DebugMasu in debug mode, otherwise the
        /// question's masu parsed the same way as in LoadQuestion.
        /// </summary>
        public int GetMasu()
        {
            if (IsDebugMode)
            {
                return DebugMasu;
            }
            else
            {
                return int.Parse(System.Convert.ToString(nextQuestion["masu"]));
            }
        }

        /// <summary>
        /// Only direct children named "center" match; GenerateStage makes one per level, so the
        /// player gets stageParent and that center, and center is kept for MouseDrag's orbit.
        /// </summary>
        private void SetPos()
        {
            foreach (Transform obj in stageParent.transform)
            {
                if (obj.name == "center")
                {
                    player.SetInitPos(stageParent, obj.gameObject);
                    center = obj.gameObject;
                }
            }
        }

        /// <summary>
        /// デバックゴール位置の指定があった場合ゴールにその位置を適応
        /// </summary>
        public void DebugStageGoal()
        {
            // Outside debug mode the goal placed by GenerateStage is left as it is.
            if (!IsDebugMode)
            {
                return;
            }

            // Only direct children of stageParent are searched; with no matching name the goal
            // stays where it was.
            foreach (Transform obj in stageParent.transform)
            {
                if (obj.name == DebugGoalPos)
                {
                    stageGoal.transform.parent = obj.transform;
                    stageGoal.transform.localPosition = Vector3.zero;
                    stageGoal.transform.localRotation = Quaternion.identity;
                    // Same local placement as in GenerateStage, so a moved goal looks and collides
                    // like the original.
                    stageGoal.transform.localScale = new Vector3(2, 0.5f, 2);
                    stageGoal.GetComponent<CapsuleCollider>().radius = 1;
                    stageGoal.GetComponent<CapsuleCollider>().height = 1;
                    break;
                }
            }
        }

        /// <summary>
        /// 現段階での迷路のjsonファイルを作成
        /// </summary>
        public void DebugStage()
        {
            // First pass counts wall objects only, skipping the center, the goal and the
            // background clone by name, so the array below has exactly one row per wall.
            int cnt = 0;
            foreach (Transform obj in stageParent.transform)
            {
                if (obj.name != "center" && obj.name != "goal" && obj.name != "clearstage(Clone)")
                {
                    cnt++;
                }
            }

            string[,] stageList = new string[cnt, 4];
            int type = 0;
            foreach (Transform obj in stageParent.transform)
            {
                if (obj.name != "center" && obj.name != "goal" && obj.name != "clearstage(Clone)")
                {
                    // Characters are stored in reverse: wall "2132" becomes row 2,3,1,2, which
                    // GenerateStageText reverses again. A name shorter than four characters makes
                    // Substring throw.
                    for (int i = 3; i >= 0; i--)
                    {
                        stageList[type, 3 - i] = obj.name.Substring(i, 1);
                    }

                    type++;
                }
            }

            GenerateStageText(cnt, stageList);
        }

        /// <summary>
        /// jsonファイルの作成
        /// </summary>
        /// <param name="maxRow">行数</param>
        /// <param name="stageList">迷路配列の12文字に分割したもの</param>
        void GenerateStageText(int maxRow, string[,] stageList)
        {
            string jsonString;
            jsonString = "\"stage\":[";
            jsonString += "\n";

            int row = 0;
            for (int i = 0; i < maxRow; i++)
            {
                jsonString += "[";
                // Writing from column 3 down to 0 undoes DebugStage's reversal, so row 2,3,1,2 is
                // printed as ["2","1","3","2"],.
                for (int j = 3; j >= 0; j--)
                {
                    jsonString += "\"";
                    jsonString += stageList[i, j];
                    stageList[row, j] = stageList[i, j];
                    jsonString += "\"";
                    if (j != 0)
                    {
                        jsonString += ",";
                    }
                }

                row++;
                jsonString += "],";
                jsonString += "\n";
            }

            // Drops the last row's trailing comma and newline before the array is closed.
            string str = jsonString.Substring(0, jsonString.Length - 2);
            jsonString = str;
            jsonString += "\n],";

            bool goalcheck = false;
            // The goal is checked only when DebugGoalPos has exactly four characters; a row counts
            // as a match as soon as any one of its characters equals the goal character at the
            // same position, e.g. goal "2111" matches wall "2132" through the first character.
            if (DebugGoalPos.Length == 4)
            {
                for (int i = 0; i < maxRow; i++)
                {
                    bool flag = false;
                    for (int j = 0; j < 4; j++)
                    {
                        if (stageList[i, 3 - j] == DebugGoalPos.Substring(j, 1))
                        {
                            flag = true;
                        }
                    }

                    if (flag)
                    {
                        goalcheck = true;
                        break;
                    }
                }
            }

            // The full text, stage plus goal, is logged only when the goal check passed; otherwise
            // only an error message is logged.
            if (goalcheck)
            {
                jsonString += "\"goal\":[[";
                for (int i = 0; i < 4; i++)
                {
                    jsonString += "\"";
                    jsonString += DebugGoalPos.Substring(i, 1);
                    jsonString += "\"";
                    if (i != 3)
                    {
                        jsonString += ",";
                    }
                }

                jsonString += "]],";
                Debug.Log(jsonString);
            }
            else
            {
                Debug.Log("error:ゴールが正しくありません");
            }
        }

        /// <summary>
        /// デバックモード時に要素12文字分とcenterを検索して
        /// 迷路作成のGenerateStage関数に送る
        /// </summary>
        void DebugGenerate()
        {
            // cnt is the number of positions per axis, one more than the cell count; max covers
            // every combination of three coordinates from 1 to cnt for each of the three wall
            // types, e.g. DebugMasu 2 gives cnt 3 and max 3*3*3*3 = 81.
            int cnt = DebugMasu + 1;
            int max = cnt * cnt * cnt * 3;
            string[,] list = new string[max, 4];
            int col = 1;
            int[] id = new int[4] { col, col, col, col };
            int type = 0;

            for (int i = 0; i < max; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    list[i, j] = id[j].ToString();
                }

                // id works like an odometer: id[0] counts 1 to cnt and carries into id[1], then
                // id[2], and once all three have reached cnt the wall type in id[3] advances.
                id[0]++;
                if (id[0] > cnt && id[1] == cnt && id[2] == cnt)
                {
                    id[0] = col;
                    id[1] = col;
                    id[2] = col;
                    id[3]++;
                }
                else if (id[0] > cnt && id[1] == cnt)
                {
                    id[0] = col;
                    id[1] = col;
                    id[2]++;
                }
                else if (id[0] > cnt)
                {
                    id[0] = col;
                    id[1]++;
                }
            }

            // Drops combinations whose coordinate along the wall's own axis equals cnt: index 3
            // minus the type picks id[2] for type 1, id[1] for type 2 and id[0] for type 3.
            // DebugMasu 2 keeps 3*3*3*2 = 54 of the 81 rows.
            for (int i = 0; i < max; i++)
            {
                if (list[i, 3 - int.Parse(list[i, 3])] == cnt.ToString())
                {
                    continue;
                }
                else
                {
                    for (int j = 3; j >= 0; j--)
                    {
                        // Kept rows are compacted to the front in place; type never exceeds i, so
                        // no row is overwritten before it is read.
                        list[type, j] = list[i, j];
                    }

                    type++;
                }
            }

            string[,] StageList = new string[type, 4];

            // Columns are reversed so column 0 holds the type and columns 1 to 3 hold id[2], id[1]
            // and id[0], the layout GenerateStage reads.
            for (int i = 0; i < type; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    StageList[i, 3 - j] = list[i, j];
                }
            }

            GenerateStage(StageList, DebugMasu);
        }

        /// <summary>
        /// goal、lineクラスに格納されてるデータから迷路を作成
        /// </summary>
        /// <param name="stageList">迷路配列の12文字に分割したもの</param>
        /// <param name="masu">迷路の行数列数</param>
        void GenerateStage(string[,] stageList, int masu)
        {
            // Each row is one wall: column 0 is the type 1 to 3, which picks the base offset,
            // rotation and material; columns 1, 2 and 3 shift it by whole pillar widths along -x,
            // +y and -z.
            for (int i = 0; i < stageList.GetLength(0); i++)
            {
                Quaternion Rotation = new Quaternion(0f, 0f, 0f, 1f);
                float[] pos = new float[3];
                string name = string.Empty;
                int type = 0;
                bool break_flag = false;

                for (int j = 0; j < stageList.GetLength(1); j++)
                {
                    // A null cell, as left by a short JSON row, ends the whole loop: walls from
                    // later rows are not created, though the center, goal and background still
                    // are.
                    if (stageList[i, j] == null)
                    {
                        break_flag = true;
                        break;
                    }

                    // With a line scale y of s, pillerWidth is 2s and centerdiff is s - 1.
                    float pillerWidth = line.transform.localScale.y * 2;
                    float centerdiff = line.transform.localScale.y - 1;
                    switch (j)
                    {
                        case 0:
                            float[] angle = new float[] { 90f, 0f, 90f };
                            float[] rotate = new float[] { 0f, 0f, 90f };
                            float[] x = new float[] { 0, pillerWidth / 2, pillerWidth / 2 };
                            float[] y = new float[] { -1, centerdiff, -1 };
                            float[] z = new float[] { pillerWidth / 2, pillerWidth / 2, 0 };
                            // Example with s = 1 and row 2,1,3,2: type 2 gives base (1, 0, 1) with
                            // no rotation, then column 1 adds 0 to x, column 2 adds 2*2 = 4 to y
                            // and column 3 adds -2 to z, giving (1, 4, -1) and name "2132". Types
                            // 1 and 3 are turned by Euler (0,0,90) and (0,90,90); a type outside 1
                            // to 3 makes the array lookups throw.
                            type = int.Parse(stageList[i, j]);
                            name = stageList[i, j];
                            pos[0] = x[type - 1];
                            pos[1] = y[type - 1];
                            pos[2] = z[type - 1];
                            Rotation = Quaternion.Euler(0, rotate[type - 1], angle[type - 1]);
                            break;
                        case 1:
                        case 3:
                            name += stageList[i, j];
                            // j - 1 maps column 1 to x and column 3 to z.
                            pos[j - 1] += (int.Parse(stageList[i, j]) - 1) * (-1) * pillerWidth;
                            break;
                        case 2:
                            name += stageList[i, j];
                            pos[1] += (int.Parse(stageList[i, j]) - 1) * pillerWidth;
                            break;
                    }
                }

                if (break_flag)
                {
                    break;
                }

                GameObject obj = Object.Instantiate(line, new Vector3(pos[0], pos[1], pos[2]), Rotation);
                obj.GetComponent<MeshRenderer>().material = lineMaterial[type - 1];
                obj.name = name;
                // The scale is set after instantiation, so the prefab's own scale only affects the
                // spacing computed above.
                obj.transform.localScale = new Vector3(0.1f, 1, 0.1f);
                stage.Add(obj);
            }

            // 迷路全体の中央位置
            GameObject centerObj = new GameObject("center");
            stage.Add(centerObj);

            float centerPos = line.transform.localScale.y;
            // With s = 1 and masu 3 the center is (-2, 2, -2).
            Vector3 stageCenter = new Vector3(-1 * (masu - 1) * centerPos, (masu * centerPos) - 1, -1 * (masu - 1) * centerPos);
            centerObj.transform.position = stageCenter;

            // ゴール表示
            string[] goalList;
            // In debug mode the goal is the first row, which DebugGenerate makes type 1 at 1,1,1,
            // so the goal goes on wall "1111".
            if (IsDebugMode)
            {
                goalList = new string[4];
                DebugGoalPos = string.Empty;
                for (int i = 0; i < 4; i++)
                {
                    goalList[i] = stageList[0, i];
                    DebugGoalPos += goalList[i];
                }
            }
            else
            {
                goalList = JsonGoalReader(nextQuestion["goal"] as List<object>);
            }

            stageGoal = Object.Instantiate(goalObject);
            stageGoal.name = "goal";
            stage.Add(stageGoal);

            // With s = 1 and masu 3, playerPos is 5*1 + 0 = 5 and the player starts at (1, 5, -5)
            // with no rotation.
            float playerPos = ((2 * masu) - 1) * centerPos + (centerPos - 1);
            var playerPosition = new Vector3(centerPos, playerPos, -1 * ((2 * masu) - 1) * centerPos);
            player.transform.position = playerPosition;
            player.transform.rotation = Quaternion.identity;

            // The camera keeps a fixed offset from the player; the field of view grows by 3 per
            // extra cell, e.g. masu 2 gives 10 and masu 3 gives 13.
            var cameraDiff = new Vector3(31.9f, 46.1f, -31.9f);
            mainCamera.transform.position = cameraDiff + playerPosition;

            mainCamera.fieldOfView = ((masu - 2) * 3) + 10;

            // Parenting waits until all objects exist and must come before the search below, which
            // looks only at stageParent's direct children by name.
            for (int i = 0; i < stage.Count; i++)
            {
                stage[i].transform.parent = stageParent.transform;
            }

            foreach (Transform obj in stageParent.transform)
            {
                // The goal is centered on the wall whose name matches; if none matches it stays as
                // instantiated, a direct child of stageParent.
                if (obj.name == goalList[0] + goalList[1] + goalList[2] + goalList[3])
                {
                    stageGoal.transform.parent = obj.transform;
                    stageGoal.transform.localPosition = Vector3.zero;
                    stageGoal.transform.localRotation = Quaternion.identity;
                    stageGoal.transform.localScale = new Vector3(2, 0.5f, 2);
                    stageGoal.GetComponent<CapsuleCollider>().radius = 1;
                    stageGoal.GetComponent<CapsuleCollider>().height = 1;
                    break;
                }
            }

            float pillarSize = line.transform.localScale.y * 2;

            GameObject ClearStage = Object.Instantiate(clearStage);
            ClearStage.transform.parent = stageParent.transform;
            ClearStage.transform.localPosition = stageCenter;
            // Each side is masu pillar widths less 0.05 per cell, e.g. s = 1 and masu 3 give 6 -
            // 0.15 = 5.85.
            ClearStage.transform.localScale = new Vector3((pillarSize * masu) - ((0.05f) * masu), (pillarSize * masu) - ((0.05f) * masu), (pillarSize * masu) - ((0.05f) * masu));
            // 背景オブジェクト追加
            stage.Add(ClearStage);
        }

        /// <summary>
        /// jsonファイルから迷路の配列を文字配列に変換
        /// </summary>
        /// <param name="stageList">迷路配列</param>
        /// <returns>string型に変換した配列</returns>
        string[,] JsonStageReader(List<object> stageList)
        {
            string[,] arrayList = new string[stageList.Count, 4];

            for (int i = 0; i < stageList.Count; i++)
            {
                // A row with more than four entries throws; a shorter row leaves nulls that stop
                // GenerateStage.
                var arrays = stageList[i] as List<object>;
                for (int j = 0; j < arrays.Count; j++)
                {
                    arrayList[i, j] = System.Convert.ToString(arrays[j]);
                }
            }

            return arrayList;
        }

        string[] JsonGoalReader(List<object> stageList)
        {
            string[] arrayList = new string[4];

            // Every inner list writes into the same four slots, so later lists override earlier
            // ones; GenerateStageText writes a single inner list.
            for (int i = 0; i < stageList.Count; i++)
            {
                var arrays = stageList[i] as List<object>;
                for (int j = 0; j < arrays.Count; j++)
                {
                    arrayList[j] = System.Convert.ToString(arrays[j]);
                }
            }

            return arrayList;
        }

        /// <summary>
        /// ゴールの演出
        /// </summary>
        IEnumerator GoalAnimation()
        {
            // The 0.2 s delay makes the goal sprite appear shortly after SubmitAnswer starts.
            yield return new WaitForSeconds(0.2f);
            SpritePlayer.GetComponent<SpriteRenderer>().sprite = Ladybug_Goal;
        }

        /// <summary>
        /// Called by the player when it reaches the goal; the sprite change runs as its own
        /// coroutine while the SubmitAnswer(true) overload is awaited.
        /// </summary>
        public IEnumerator SubmitAnswer()
        {
            OnClickAnswer();
            StartCoroutine(GoalAnimation()); 
            yield return SubmitAnswer(true);
        }

        void DestroyLevel()
        {
            // すべてのオブジェクトを削除する
            Object.Destroy(stageParent);
            // Destroy removes the old maze and its children at the end of the frame; the list is
            // emptied so the next build starts from nothing.
            stage.Clear();
        }

        /// <summary>
        /// マウス座標の取得
        /// </summary>
        /// <returns>マウスポジション。タッチ入力は非推奨</returns>
        private Vector3 MousePos()
        {
            // Returns screen-space mouse coordinates with y negated, so an upward drag lowers the
            // returned y.
            var pos = Input.mousePosition;
            var p = mainCamera.ScreenToWorldPoint(pos);
            pos.y *= -1;
            return pos;
        }

        /// <summary>
        /// マウスが押されたとき
        /// </summary>
        public void MouseDown()
        {
            var cur = Event.current;
            xOldPosition_x = MousePos().x;
            xOldPosition_y = MousePos().y;

            // The saved pose lets MouseUp put the camera back after a drag.
            CameraRot = mainCamera.transform.rotation;
            CameraPos = mainCamera.transform.position;
        }

        /// <summary>
        /// マウスが押されている間
        /// </summary>
        public void MouseDrag()
        {
            var mpos = Input.mousePosition;
            float Speed = 0.2f;
            // Example: dragging 50 px right gives offsetX = -50 and a turn of -10 degrees about
            // Vector3.down; dragging 50 px up gives offsetY = +50 and 10 degrees about
            // Vector3.left. Both turns orbit the maze center.
            var offsetX = xOldPosition_x - MousePos().x;
            var offsetY = xOldPosition_y - MousePos().y;
            mainCamera.transform.RotateAround(center.transform.position, Vector3.down, offsetX * Speed);
            mainCamera.transform.RotateAround(center.transform.position, Vector3.left, offsetY * Speed);
            // The player sprite copies the camera rotation so it keeps facing the view.
            SpritePlayer.transform.rotation = mainCamera.transform.rotation;

            // Positions are re-read so the next call turns only by the movement since this one.
            xOldPosition_x = MousePos().x;
            xOldPosition_y = MousePos().y;
        }

        /// <summary>
        /// マウスが離されたとき
        /// </summary>
        public void MouseUp()
        {
            // Dragging only previews the maze from another angle; releasing restores the pose
            // saved in MouseDown.
            mainCamera.transform.rotation = this.CameraRot;
            mainCamera.transform.position = this.CameraPos;
            SpritePlayer.transform.rotation = CameraRot;
        }
    }
}

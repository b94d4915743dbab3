/*
 * Runs a grid puzzle in which lights are dragged onto floor cells and shine along their row and
 * column until they reach a blocking cell or a wall. CreateQuestion builds the board from the
 * question's comma-separated "board" rows into one of five grids, chosen by row count, with one
 * GhostMansionElement per cell. Cells send pointer events back here. Nox lifts a placed light into
 * the shared GhostMansionLight drag object and re-lights from the others, and Lumos drops it and
 * lights floors. A beam that reaches a sleeping ghost calls Failed, which rebuilds the board.
 * CheckAns submits once no lights are left in stock.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Games.GhostMansion
{
    /// <summary>
    /// お化け屋敷ゲームコントローラー
    /// </summary>
    public class GhostMansionController : IGameController
    {
        #region インスペクタで設定するインスタンス

        /// <summary>
        /// There is one grid per board size from 3 to 7. CreateQuestion hides all five, and
        /// ChangeMasu then shows the one that matches the row count.
        /// </summary>
        [SerializeField] private GridLayoutGroup grid3;
        [SerializeField] private GridLayoutGroup grid4;
        [SerializeField] private GridLayoutGroup grid5;
        [SerializeField] private GridLayoutGroup grid6;
        [SerializeField] private GridLayoutGroup grid7;
        /// <summary>
        /// This prefab is cloned once per cell. CreateQuestionElement uses its GhostMansionElement
        /// component without a null check, so the prefab must carry one.
        /// </summary>
        [SerializeField] private GameObject panelElement;
        /// <summary>
        /// All cells share this one drag object. Whether it is active is what IsActiveDraging
        /// reports, so showing it starts a drag and hiding it ends one.
        /// </summary>
        [SerializeField] private GhostMansionLight draging;
        [SerializeField] private Text lightListCount;
        [SerializeField] private Image lightImg;

        #endregion

        #region 変数

        /// <summary>
        /// Set while a light lifted by Nox is being dragged, after Failed until the board is
        /// rebuilt, and while submitting. While it is set, cells refuse to pick up lights and
        /// EnabledLightBtn tints the light image gray.
        /// </summary>
        [HideInInspector] public bool Waiting; //待機フラグ
        private GridLayoutGroup targetGrid; //表示するグリッド
        /// <summary>
        /// Lights still in stock. CreateQuestion resets it from "lightnum", and a drag dropped
        /// outside the board raises it by one. CheckAns submits only when it is zero.
        /// </summary>
        private int lightCnt; //ライトカウント
        /// <summary>
        /// The number of board rows, also used as the column count, so every row string must split
        /// into exactly this many cell codes. It sizes the lookup arrays in Lumos and Nox.
        /// </summary>
        [HideInInspector] public int InitSize; //初期配置時のサイズ
        /// <summary>
        /// Set by ChangeMasu and read by GhostMansionLight.OnEnable to size the drag image to one
        /// cell.
        /// </summary>
        [HideInInspector] public Vector2 CellSize; //マスサイズ
        /// <summary>
        /// Failed clears this, so the cell's OnPointerUp skips CheckAns after a placement that woke
        /// a ghost. LoadQuestion and RefreshQuestion set it again.
        /// </summary>
        [HideInInspector] public bool IsAns = true; //正答フラグ
        /// <summary>
        /// The next sortingOrder to give a wall cell. CreateQuestion seeds it from the number of
        /// wall cells, and CreateQuestionElement counts it down.
        /// </summary>
        private int wallSortingOrder = 1; //Canvaのソートオーダー

        #endregion

        public override void Load()
        {
            // After the base load, multi-touch is turned off so a single pointer drives the light
            // drag, which follows Input.mousePosition in GhostMansionLight.
            base.Load();

            //マルチタッチ禁止
            Input.multiTouchEnabled = false;
        }

        //問題ロード時の処理
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // CreateQuestion reads the board and light count from nextQuestion, not from the
            // question argument.
            base.LoadQuestion(question);

            // The flags are reset before the rebuild, so a new question accepts input even if the
            // previous one ended during a failure refresh or a submit. EnabledLightBtn below reads
            // Waiting.
            Waiting = false;
            IsAns = true;

            //Elementを削除
            DestroyAllElement();

            //初期配置作成
            CreateQuestion();

            //ライトボタン更新
            EnabledLightBtn();
        }

        //グリッドのObectを削除
        private void DestroyAllElement()
        {
            // targetGrid is null before the first question. Only the grid used by the previous
            // board holds cells, because cells are only ever created under targetGrid.
            if (targetGrid == null || targetGrid.transform.childCount == 0)
            {
                return;
            }

            ObjectCreator.DestroyAllChild(targetGrid.gameObject);

        }

        //問題作成
        private void CreateQuestion()
        {
            // Hiding every grid first means only the grid picked by ChangeMasu is visible when the
            // board size changes between questions.
            grid3.gameObject.SetActive(false);
            grid4.gameObject.SetActive(false);
            grid5.gameObject.SetActive(false);
            grid6.gameObject.SetActive(false);
            grid7.gameObject.SetActive(false);

            //ステージの配列取得
            IList<object> qBoard = nextQuestion["board"] as List<object>;

            //配置情報のDictionaryの作成
            IList<string> qData = new List<string>();

            // Each cell whose code contains "|" or "_" adds one to the starting order. For
            // example, with three such cells the order starts at 4 and the first wall cell created
            // gets 4, so walls created earlier in row-major order sort above later ones.
            wallSortingOrder = 1; //ソーティングオーダー初期化 

            for (int i = 0; i < qBoard.Count; i++)
            {
                // カンマ区切りでデータを入れる
                var splitData = qBoard[i].ToString().Split(',');
                for (int j = 0; j < splitData.Length; j++)
                {
                    if (splitData[j].Contains("|") || splitData[j].Contains("_"))
                    {
                        wallSortingOrder++;
                    }

                    qData.Add(splitData[j]);
                }
            }

            //ゲーム配列サイズ取得
            InitSize = qBoard.Count;

            //サイズに応じたマスを生成
            ChangeMasu(InitSize);


            //ゲーム配置作成
            for (int i = 0; i < InitSize; i++)
            {
                for (int j = 0; j < InitSize; j++)
                {
                    // Cell (i, j) reads code i * InitSize + j of the flattened list. On a 4x4
                    // board, for example, cell (2, 1) reads code 9.
                    CreateQuestionElement(qData[i * InitSize + j], i, j);
                }
            }



            //ライトの個数取得
            lightCnt = Convert.ToInt16(nextQuestion["lightnum"]);
            // The stock is reloaded on every build, so a rebuild after Failed also removes every
            // placed light and refills the count.
            lightListCount.text = lightCnt.ToString();
        }

        //入力ゲーム要素作成
        private void CreateQuestionElement(string str, int i, int j)
        {
            // Each cell is a new clone under the active grid and receives its row as X, its column
            // as Y, and the shared drag object. HideAll clears whatever state the prefab was saved
            // with before one state is switched on.
            GameObject cellObj = ObjectCreator.CreateInObject(targetGrid.gameObject, panelElement);
            GhostMansionElement element = cellObj.GetComponent<GhostMansionElement>();

            //各因子設定
            element.controller = this;
            element.draging = draging;
            element.X = i;
            element.Y = j;
            element.HideAll();

            element.KabeR.gameObject.SetActive(false);
            element.KabeB.gameObject.SetActive(false);
            // Both walls start hidden. overrideSorting lets each cell's Canvas use the
            // sortingOrder given below instead of its parent's.
            element.Canvas.overrideSorting = true;

            //マスの配置を設定
            if (str.Contains("0"))
            {
                //たおれ
                cellObj.name = "dead";
                // The codes are tested in this order, so any code containing "0" makes a blocking
                // cell. For example, "1|" is a floor that carries a KabeR wall. A code without
                // "0", "1" or "g" leaves every state hidden.
                element.Dead.SetActive(true);

            }
            else if (str.Contains("1"))
            {
                //床
                cellObj.name = "floor";
                element.Floor.SetActive(true);

            }
            else if (str.Contains("g"))
            {
                //おばけ
                cellObj.name = "ghost";
                element.Sleep.SetActive(true);
                // UpMotion starts the sleeping ghost image bobbing.
                element.UpMotion(); //上下するモーション

            }

            //壁設定
            if (str.Contains("|"))
            {
                // KabeR blocks beams between this cell and the cell at the next column index, as
                // traced in Lumos. Scaling by cellSize / 256 fits the wall image to the grid; a
                // 128-unit cell gives a scale of 0.5.
                element.KabeR.gameObject.SetActive(true);
                element.KabeR.localScale = new Vector2((targetGrid.cellSize.x / 256), targetGrid.cellSize.y / 256);
                // The wall cell takes the current order, and the counter then drops by one for the
                // next wall.
                element.Canvas.sortingOrder = wallSortingOrder;
                wallSortingOrder--;
            }

            //壁設定
            if (str.Contains("_"))
            {
                // KabeB blocks beams between this cell and the cell at the next row index, and
                // takes the sort order the same way as KabeR.
                element.KabeB.gameObject.SetActive(true);
                element.KabeB.localScale = new Vector2((targetGrid.cellSize.x / 256), targetGrid.cellSize.y / 256);
                element.Canvas.sortingOrder = wallSortingOrder;
                wallSortingOrder--;
            }

        }



        /// <summary>
        /// 切り替えるマスを選択
        /// </summary>
        public void ChangeMasu(int size)
        {
            // A size outside 3 to 7 leaves targetGrid unchanged, and it is still null before the
            // first question.
            switch (size)
            {
                case 3:
                    targetGrid = grid3;
                    break;
                case 4:
                    targetGrid = grid4;
                    break;
                case 5:
                    targetGrid = grid5;
                    break;
                case 6:
                    targetGrid = grid6;
                    break;
                case 7:
                    targetGrid = grid7;
                    break;
            }

            //マスサイズ取得
            CellSize = targetGrid.GetComponent<GridLayoutGroup>().cellSize;

            //マス表示
            targetGrid.gameObject.SetActive(true);
        }

        /// <summary>
        /// ライトがアクティブ
        /// </summary>
        public bool IsActiveDraging()
        {
            // A drag is in progress exactly when the shared drag object is active.
            return draging.gameObject.activeSelf;
        }

        /// <summary>
        /// ライトリストの増減
        /// </summary>
        public void ChangeLightCount(int num)
        {
            // OnDropInEmptyArea passes +1 here when a dragged light goes back into stock. The
            // label is rewritten from the new count.
            lightCnt += num;
            lightListCount.text = lightCnt.ToString();
        }

        /// <summary>
        /// 所持ライト数の取得
        /// </summary>
        public int GetLightCount()
        {
            return lightCnt;
        }

        /// <summary>
        /// ライトボタンの有効化と無効化
        /// </summary>
        public void EnabledLightBtn()
        {
            // Only the image tint changes. It turns gray when no lights remain or when Waiting is
            // set by a drag, a failure refresh or a submit.
            bool enabled = (lightCnt > 0) && (!Waiting);

            if (enabled)
            {
                lightImg.color = Color.white;
            }
            else
            {
                lightImg.color = Color.gray;
            }
        }

        /// <summary>
        /// ドラッグ放した時の処理
        /// </summary>
        public void OnDropInEmptyArea()
        {
            //ドラッグ解除
            if (IsActiveDraging())
            {
                //リストに戻す
                ChangeLightCount(1);

                //ドラッグ初期化
                draging.gameObject.SetActive(false);

                // Cells call this when a release has no target cell. The light goes back into
                // stock and the drag ends, and clearing Waiting lets cells accept the next pickup.
                Waiting = false;

                EnabledLightBtn();
            }
        }

        /// <summary>
        /// ライト配置処理
        /// </summary>
        public void Lumos(int x, int y)
        {
            //ドラッグ初期化
            draging.gameObject.SetActive(false);

            //マスを格納
            GhostMansionElement[] masus = targetGrid.GetComponentsInChildren<GhostMansionElement>();
            // Cells are looked up by their stored X and Y in an InitSize-square array rather than
            // by child order. The four beams below start next to (x, y).
            GhostMansionElement[,] keeps = new GhostMansionElement[InitSize, InitSize];

            //格納
            foreach (GhostMansionElement elm in masus)
            {
                keeps[elm.X, elm.Y] = elm;
            }

            //配置したところ
            keeps[x, y].HideAll();
            // By the check in OnPointerEnter, the target is a floor or a lit floor; it now shows
            // the light itself.
            keeps[x, y].Light.SetActive(true);

            //配置したところから全方向に光を配置
            for (int j = y - 1; j > -1; j--)
            {
                // Toward lower column indices, a beam stops at a blocking cell or at a cell
                // showing KabeR, and leaves that cell unlit. Beams pass through lights and lit
                // floors, turn floors into lit floors, and wake ghosts without stopping, so one
                // placement can call Failed once for each ghost it wakes.
                if (keeps[x, j].Dead.activeSelf || keeps[x, j].KabeR.gameObject.activeSelf) break;

                if (keeps[x, j].Floor.activeSelf)
                {
                    keeps[x, j].HideAll();
                    keeps[x, j].LightUp.SetActive(true);
                }
                if (keeps[x, j].Sleep.activeSelf)
                {
                    keeps[x, j].HideAll();
                    keeps[x, j].Wake.SetActive(true);
                    // The woken ghost image shakes vertically for 5 seconds while the rebuild
                    // started by Failed waits 1 second.
                    iTween.ShakePosition(keeps[x, j].WakeImg.gameObject, iTween.Hash("y", 15f, "time", 5f));

                    //失敗
                    Failed();
                }
            }

            for (int i = x - 1; i > -1; i--)
            {
                // Toward lower row indices, the wall tested is KabeB on the cell being entered.
                if (keeps[i, y].Dead.activeSelf || keeps[i, y].KabeB.gameObject.activeSelf) break;
                if (keeps[i, y].Floor.activeSelf)
                {
                    keeps[i, y].HideAll();
                    keeps[i, y].LightUp.SetActive(true);
                }
                if (keeps[i, y].Sleep.activeSelf)
                {
                    keeps[i, y].HideAll();
                    keeps[i, y].Wake.SetActive(true);
                    iTween.ShakePosition(keeps[i, y].WakeImg.gameObject, iTween.Hash("y", 15f, "time", 5f));

                    //失敗
                    Failed();
                }
            }

            for (int j = y + 1; j < InitSize; j++)
            {
                // Toward higher indices, the wall tested belongs to the previous cell. A KabeR on
                // (2, 1) lets a beam from (2, 0) light (2, 1) but stop before (2, 2), and lets a
                // beam from (2, 3) light (2, 2) but stop before (2, 1).
                if (keeps[x, j].Dead.activeSelf || keeps[x, j - 1].KabeR.gameObject.activeSelf) break;
                if (keeps[x, j].Floor.activeSelf)
                {
                    keeps[x, j].HideAll();
                    keeps[x, j].LightUp.SetActive(true);
                }
                if (keeps[x, j].Sleep.activeSelf)
                {
                    keeps[x, j].HideAll();
                    keeps[x, j].Wake.SetActive(true);
                    iTween.ShakePosition(keeps[x, j].WakeImg.gameObject, iTween.Hash("y", 15f, "time", 5f));

                    //失敗
                    Failed();
                }
            }

            for (int i = x + 1; i < InitSize; i++)
            {
                // The same rule applies to rows: a KabeB on (i - 1, y) blocks the step from row i
                // - 1 into row i.
                if (keeps[i, y].Dead.activeSelf || keeps[i - 1, y].KabeB.gameObject.activeSelf) break;
                if (keeps[i, y].Floor.activeSelf)
                {
                    keeps[i, y].HideAll();
                    keeps[i, y].LightUp.SetActive(true);
                }
                if (keeps[i, y].Sleep.activeSelf)
                {
                    keeps[i, y].HideAll();
                    keeps[i, y].Wake.SetActive(true);
                    iTween.ShakePosition(keeps[i, y].WakeImg.gameObject, iTween.Hash("y", 15f, "time", 5f));

                    //失敗
                    Failed();
                }
            }
        }

        /// <summary>
        /// ライトを戻す処理
        /// </summary>
        public void Nox(int x, int y)
        {
            //ドラッグ開始
            draging.gameObject.SetActive(true);

            // This lifts the light at (x, y) into the drag. lightCnt stays the same because the
            // light moves into the drag rather than into stock. Waiting stays set until CheckAns
            // or OnDropInEmptyArea clears it.
            Waiting = true;

            //マスを格納
            GhostMansionElement[] masus = targetGrid.GetComponentsInChildren<GhostMansionElement>();
            GhostMansionElement[,] keeps = new GhostMansionElement[InitSize, InitSize];

            //格納
            foreach (GhostMansionElement elm in masus)
            {
                keeps[elm.X, elm.Y] = elm;
            }

            //取ったところ
            keeps[x, y].HideAll();
            // The lifted cell becomes plain floor first, and RelightBeams lights it again if
            // another light still reaches it.
            keeps[x, y].Floor.SetActive(true);

            //取ったところから全方向の光を消す
            for (int j = y - 1; j > -1; j--)
            {
                // Walls and blocking cells do not change, so these stopping rules retrace exactly
                // the cells this light's beams reached in Lumos.
                if (keeps[x, j].Dead.activeSelf || keeps[x, j].KabeR.gameObject.activeSelf) break;

                // Only LightUp cells are turned back to floor; a cell also lit by another light is
                // lit again afterwards by RelightBeams.
                if (keeps[x, j].LightUp.activeSelf)
                {
                    keeps[x, j].HideAll();
                    keeps[x, j].Floor.SetActive(true);
                }
            }

            for (int i = x - 1; i > -1; i--)
            {
                if (keeps[i, y].Dead.activeSelf || keeps[i, y].KabeB.gameObject.activeSelf) break;
                if (keeps[i, y].LightUp.activeSelf)
                {
                    keeps[i, y].HideAll();
                    keeps[i, y].Floor.SetActive(true);
                }
            }

            for (int j = y + 1; j < InitSize; j++)
            {
                if (keeps[x, j].Dead.activeSelf || keeps[x, j - 1].KabeR.gameObject.activeSelf) break;

                if (keeps[x, j].LightUp.activeSelf)
                {
                    keeps[x, j].HideAll();
                    keeps[x, j].Floor.SetActive(true);
                }
            }

            for (int i = x + 1; i < InitSize; i++)
            {
                if (keeps[i, y].Dead.activeSelf || keeps[i - 1, y].KabeB.gameObject.activeSelf) break;
                if (keeps[i, y].LightUp.activeSelf)
                {
                    keeps[i, y].HideAll();
                    keeps[i, y].Floor.SetActive(true);
                }
            }

            //残りのライトの光を再配置
            RelightBeams(keeps);
        }

        //配置済みライトから床に光を再配置
        private void RelightBeams(GhostMansionElement[,] keeps)
        {
            // This re-casts the beams of every light still on the board, turning plain floors back
            // into lit floors. It uses the same wall and blocking rules as Lumos but leaves ghosts
            // alone, so lifting a light never triggers Failed.
            for (int a = 0; a < InitSize; a++)
            {
                for (int b = 0; b < InitSize; b++)
                {
                    if (!keeps[a, b].Light.activeSelf) continue;

                    for (int j = b - 1; j > -1; j--)
                    {
                        if (keeps[a, j].Dead.activeSelf || keeps[a, j].KabeR.gameObject.activeSelf) break;
                        if (keeps[a, j].Floor.activeSelf) { keeps[a, j].HideAll(); keeps[a, j].LightUp.SetActive(true); }
                    }
                    for (int i = a - 1; i > -1; i--)
                    {
                        if (keeps[i, b].Dead.activeSelf || keeps[i, b].KabeB.gameObject.activeSelf) break;
                        if (keeps[i, b].Floor.activeSelf) { keeps[i, b].HideAll(); keeps[i, b].LightUp.SetActive(true); }
                    }
                    for (int j = b + 1; j < InitSize; j++)
                    {
                        if (keeps[a, j].Dead.activeSelf || keeps[a, j - 1].KabeR.gameObject.activeSelf) break;
                        if (keeps[a, j].Floor.activeSelf) { keeps[a, j].HideAll(); keeps[a, j].LightUp.SetActive(true); }
                    }
                    for (int i = a + 1; i < InitSize; i++)
                    {
                        if (keeps[i, b].Dead.activeSelf || keeps[i - 1, b].KabeB.gameObject.activeSelf) break;
                        if (keeps[i, b].Floor.activeSelf) { keeps[i, b].HideAll(); keeps[i, b].LightUp.SetActive(true); }
                    }
                }
            }
        }

        /// <summary>
        /// ゲームの失敗処理
        /// </summary>
        private void Failed()
        {
            //操作無効
            Waiting = true;

            //不正答フラグON
            IsAns = false;

            // RefreshQuestion waits one second before rebuilding, so the woken ghost stays on
            // screen for that time.
            StartCoroutine(RefreshQuestion());
        }

        /// <summary>
        /// 再表示
        /// </summary>
        private IEnumerator RefreshQuestion()
        {

            // The rebuild comes from nextQuestion, so it restores the starting layout and light
            // count, and every placed light is lost.
            yield return new WaitForSeconds(1.0f);

            DestroyAllElement();

            //初期配置作成
            CreateQuestion();

            //操作有効
            Waiting = false;

            //正答フラグON
            IsAns = true;

            //ライトボタン更新
            EnabledLightBtn();
        }

        /// <summary>
        /// 答え合わせ
        /// </summary>
        public void CheckAns()
        {
            // Submitting happens only once every light is on the board. Otherwise input is
            // reopened, which also ends the Waiting that Nox set when a lifted light is placed
            // again.
            if (lightCnt == 0)
            {
                Waiting = true;

                StartCoroutine(Submit());
            }
            else
            {
                Waiting = false;
            }
        }

        /// <summary>
        /// A board is correct when no cell still shows plain floor. Blocking cells, ghosts, lights
        /// and lit floors all pass IsIlluminated, and the first unlit cell ends the scan.
        /// </summary>
        private bool IsCorrect()
        {
            //正答判定
            bool correct = true;

            foreach (GhostMansionElement el in targetGrid.GetComponentsInChildren<GhostMansionElement>())
            {
                if (!el.IsIlluminated())
                {
                    correct = false;
                    break;
                }
            }

            return correct;
        }


        private IEnumerator Submit()
        {
            // The result is computed as soon as StartCoroutine runs this. It is handed to the base
            // SubmitAnswer routine with null as the answer text.
            yield return SubmitAnswer(IsCorrect(), null);
        }


    }
}

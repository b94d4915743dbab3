/*
 * Lets the player draw straight links between number circles. A line object is spawned at the
 * current circle, stretched to the pointer while dragging, and fixed between two circles when
 * SetLineDraw accepts the pair. A pair is accepted only if it is not already linked, the circles
 * are grid neighbours (down, right, or either downward diagonal, counted from the lower index) and
 * the new line crosses no other line; a crossing instead triggers an animation on the line it
 * would cross. Accepted lines are kept in lineList, recorded on both circles, and each one
 * triggers an answer check through the controller, which owns the grid size, duplicate and
 * crossing tests.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.NumberLink
{
    /// <summary>
    /// ナンバーリンクのボード管理
    /// </summary>
    public class NumberLinkBoard : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// 線を引くためのプレハブ
        /// </summary>
        [SerializeField]
        private GameObject lineDrawPrefab;

        /// <summary>
        /// メインカメラ
        /// </summary>
        [SerializeField]
        private Camera mainCamera;

        /// <summary>
        /// rect
        /// </summary>
        [SerializeField]
        private RectTransform rect;

        /// <summary>
        /// 現在の丸
        /// </summary>
        private Transform currentCircle;

        /// <summary>
        /// 生成された線オブジェクトのコピー
        /// </summary>
        private GameObject currentLineObj;

        /// <summary>
        /// 生成された線のコンポーネントのコピー
        /// </summary>
        private LineRenderer currentLine;

        /// <summary>
        /// main スクリプトのコピー
        /// </summary>
        private NumberLinkController mainController;

        /// <summary>
        /// ドラッグ&ドロップ中
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// 交差中
        /// </summary>
        private bool isCrossing;

        /// <summary>
        /// 交差したか
        /// </summary>
        public bool Crossed;

        /// <summary>
        /// 線のリスト
        /// </summary>
        private List<GameObject> lineList;

        /// <summary>
        /// リストの初期化
        /// </summary>
        public void InstantiateLineList()
        {
            // Must be called before any line is accepted or looked up, since lineList starts out
            // null.
            lineList = new List<GameObject>();
        }

        /// <summary>
        /// 他のスクリプトから NumberLinkスクリプトを取得
        /// </summary>
        /// <param name="mainController">NumberLinkスクリプト</param>
        public void SetMainController(NumberLinkController mainController)
        {
            // Every controller query in this class goes through this reference, so it must be set
            // before any drag or draw.
            this.mainController = mainController;
        }

        /// <summary>
        /// 回答判定中か
        /// </summary>
        /// <returns>回答判定中か</returns>
        public bool IsAnswering()
        {
            return mainController.isAnswering;
        }

        /// <summary>
        /// 現在の丸の設定
        /// </summary>
        /// <param name="currentCircle">現在の丸</param>
        public void SetCurrentCircle(Transform currentCircle)
        {
            // InstantiateLineDraw, OnDrag and SetLineDraw all measure from this circle, so it has
            // to be set before a line is started.
            this.currentCircle = currentCircle;
        }

        /// <summary>
        /// drag 開始時
        /// </summary>
        /// <param name="pointerEventData">pointerコンポーネントを含む画面</param>
        public void OnBeginDrag(PointerEventData pointerEventData)
        {
            isDragging = true;
        }

        /// <summary>
        /// dragしている時
        /// </summary>
        /// <param name="pointerEventData">pointerコンポーネントを含む画面</param>
        public void OnDrag(PointerEventData pointerEventData)
        {
            // Without a line in progress, dragging changes nothing. The end point is the pointer's
            // board-local position minus the circle's, because the line object sits on the circle.
            if (currentLine != null)
            {
                //ラインを指定ポジションまで伸ばす
                currentLine.SetPosition(1, GetLocalPositionFromScreenPoint(pointerEventData.position) - (Vector2)currentCircle.localPosition);
            }
        }

        /// <summary>
        /// dragを終了した時
        /// </summary>
        /// <param name="pointerEventData">pointerコンポーネントを含む画面</param>
        public void OnEndDrag(PointerEventData pointerEventData)
        {
            isDragging = false;

            //回答途中は線を消す
            if (!mainController.CheckAnyLineReached())
            {
                // A line still in progress when the drag ends is removed unless the controller
                // reports that a line reached a circle. An accepted line has already cleared
                // currentLineObj, so it survives.
                DestroyCurrentLine();
            }
        }

        /// <summary>
        /// 現在の線を消す
        /// </summary>
        public void DestroyCurrentLine()
        {
            // Only the in-progress line is removed; placed lines stay in lineList and on screen.
            isDragging = false;
            Destroy(currentLineObj);
            // Clearing both references lets OnDrag and SetLineDraw see that no line is in
            // progress.
            currentLineObj = null;
            currentLine = null;
        }

        /// <summary>
        /// 線の描画
        /// </summary>
        public void InstantiateLineDraw()
        {
            // No new line starts once a crossing or a non-adjacent drop has set Crossed, which
            // nothing in this class sets back to false, or while an answer is being judged.
            if (Crossed || mainController.isAnswering)
            {
                return;
            }

            //線を生成して、始点のセルを現在の初期値にする
            currentLineObj = Instantiate(lineDrawPrefab);
            currentLine = currentLineObj.GetComponent<LineRenderer>();
            // The line is parented without keeping its world position, so the localPosition below
            // is in the board's own space.
            currentLineObj.transform.SetParent(transform, false);
            currentLineObj.transform.localPosition = currentCircle.localPosition;
            currentLineObj.GetComponent<NumberLinkLineDraw>().SetboardController(this);

            //線の長さを初期化
            currentLine.SetPosition(0, Vector3.zero);
            // With both ends at zero, the line starts as a point on the circle until OnDrag
            // stretches it.
            currentLine.SetPosition(1, Vector3.zero);
        }

        /// <summary>
        /// 線のリストから線を削除
        /// </summary>
        /// <param name="index1">始点のインデックス</param>
        /// <param name="index2">終点のインデックス</param>
        public void RemoveLine(int index1, int index2)
        {
            // The pair must be given lower index first to match. Only the list entry is removed;
            // the line object is not destroyed here.
            lineList.Remove(GetLineFromIndex(index1, index2));
        }

        /// <summary>
        /// 線を引く処理
        /// 丸と丸の間の計算
        /// </summary>
        /// <param name="reachedCircle">現在の丸</param>
        public void SetLineDraw(Transform reachedCircle)
        {
            // Reaching a circle with no line in progress, such as after the line was already fixed
            // or removed, does nothing.
            if (currentLineObj == null)
            {
                return;
            }

            NumberLinkNumberCircle nc1 = currentCircle.GetComponent<NumberLinkNumberCircle>();
            NumberLinkNumberCircle nc2 = reachedCircle.GetComponent<NumberLinkNumberCircle>();

            //小さいインデックスを始点終点の片方に代入すると
            if (nc1.index > nc2.index)
            {
                // Sorting the pair by index lets the direction test and the line lookup handle one
                // direction only; dragging from 4 to 0 is handled as 0 to 4.
                var tmp = nc1;
                nc1 = nc2;
                nc2 = tmp;
            }

            //計算しやすくするために数値に変換
            int index1 = nc1.index;
            int index2 = nc2.index;

            // All four tests must pass. The last one rejects a line whose current circle is the
            // board itself.
            if (mainController.CheckLineDrawIsNotDuplicated(nc1, nc2) &&
                CheckConnectionIsNear(index1, index2) &&
                !mainController.CheckLineCrossed(nc1, nc2) &&
                !currentCircle.Equals(this.transform))
            {
                //始点-終点
                NumberLinkLineDraw nl = null;

                //線を終点まで描く
                nl = currentLineObj.GetComponent<NumberLinkLineDraw>();
                if (nl != null)
                {
                    // The connection is stored lower-index circle first.
                    currentLineObj.GetComponent<NumberLinkLineDraw>().SetConnection(nc1, nc2);
                }

                //線の中心が現在の丸と終点の真ん中にあるように
                currentLineObj.transform.localPosition = new Vector3(
                    (reachedCircle.localPosition.x + currentCircle.localPosition.x) / 2,
                    (reachedCircle.localPosition.y + currentCircle.localPosition.y) / 2,
                    -0.1f);

                //現在の丸と終点の距離に数値を合わせる
                float length = Vector3.Distance(reachedCircle.localPosition, currentCircle.localPosition) - mainController.GetCellRadius();
                // The line is centred between the two circles, and each end sits length/2 from the
                // centre along x. For example, circles 200 apart with a cell radius of 50 give a
                // length of 150 and ends at 75 and -75, before RotateLine turns the line.
                currentLine.SetPosition(0, new Vector3(length / 2, 0, 0));
                currentLine.SetPosition(1, new Vector3(-length / 2, 0, 0));

                //中心部分の線の長さ設定
                currentLineObj.GetComponent<RectTransform>().sizeDelta = new Vector2(length, 100);

                //始点、終点の計算に誤差が含まれていたら
                if (currentLine.GetPosition(0).y != 0)
                {
                    //削除
                    DestroyCurrentLine();
                    return;
                }

                //火線の位置に応じて回転させる
                RotateLine(reachedCircle);

                //引いた線をリストに保存
                lineList.Add(currentLineObj);

                //LineからCircleへ書き込み
                nc1.AddLineConnection(nc2);

                //CircleからLineへ書き込み
                nc2.AddLineConnection(nc1);
                // Dropping the references hands the line over to lineList, so a later
                // DestroyCurrentLine or OnEndDrag cannot remove it.
                currentLineObj = null;
                currentLine = null;

				//回答が合っているか確認
                SumbitAnswer();
            }
            else if (mainController.CheckLineCrossed(nc1, nc2))
            {
                // isCrossing is true only while this branch runs and is reset before SetLineDraw
                // returns.
                isCrossing = true;
                Crossed = true;
                
                DestroyCurrentLine();

                int[] tempIndex = new int[2];
                //交差する他の線のインデックス取得
                if (GetConnectionPosition(index1, index2).Equals("naname-to-right"))
                {
                    // For a down-right diagonal, the crossed line joins the other two corners of
                    // the same square; with 3 columns, 0 to 4 crosses 1 to 3.
                    tempIndex[0] = index1 + 1;
                    tempIndex[1] = index2 - 1;
                }
                else if (GetConnectionPosition(index1, index2).Equals("naname-to-left"))
                {
                    // For a down-left diagonal, the same square's other diagonal is used; with 3
                    // columns, 1 to 3 crosses 0 to 4.
                    tempIndex[0] = index1 - 1;
                    tempIndex[1] = index2 + 1;
                }
                GameObject tempLineObj = GetLineFromIndex(tempIndex[0], tempIndex[1]);
                // The crossed line plays its NanameCrossed animator trigger; the new line was
                // already removed above.
                tempLineObj.GetComponent<NumberLinkLineDraw>().animator.SetTrigger("NanameCrossed");

                isCrossing = false;
            }
            else
            {
                // Only a non-adjacent pair sets Crossed and so blocks further lines. A duplicate
                // link is simply discarded.
                if (!CheckConnectionIsNear(index1, index2))
                {
                    Crossed = true;
                }

                //削除
                DestroyCurrentLine();
            }
        }

        /// <summary>
        /// 線が隣り合っているかの判定
        /// </summary>
        /// <param name="index1">始点</param>
        /// <param name="index2">終点</param>
        /// <returns>隣り合っていたらtrue</returns>
        private bool CheckConnectionIsNear(int index1, int index2)
        {
            // Two cells count as adjacent exactly when GetConnectionPosition names a direction for
            // them.
            string position = GetConnectionPosition(index1, index2);
            if (position != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 同じ線が引かれていないかの判定
        /// </summary>
        /// <param name="nc1">始点の丸</param>
        /// <param name="nc2">終点の丸</param>
        /// <returns>引かれていなければtrue</returns>
        public bool CheckLineDrawIsNotDuplicated(NumberLinkNumberCircle nc1, NumberLinkNumberCircle nc2)
        {
            // Forwards to the controller, which holds the circles' link records.
            return mainController.CheckLineDrawIsNotDuplicated(nc1, nc2);
        }

        /// <summary>
        /// 始点-終点からの線のゲームオブジェクトを取得
        /// </summary>
        /// <param name="index1">始点-終点</param>
        /// <returns>線のGameObject</returns>
        public GameObject GetLineFromIndex(int index1, int index2)
        {
            // Searches the placed lines in order and returns the first whose stored pair equals
            // (index1, index2) in that order, or null if none does.
            foreach (GameObject lineObj in lineList)
            {
                int[] indexes = lineObj.GetComponent<NumberLinkLineDraw>().GetConnection();

                if (indexes[0] == index1 && indexes[1] == index2)
                {
                    return lineObj;
                }
            }
            return null;
        }

        /// <summary>
        /// 始点から終点への位置を取得
        /// 始点を中心に上下左右斜めの位置を判定
        /// </summary>
        /// <param name="index1">始点</param>
        /// <param name="index2">終点</param>
        /// <returns>位置</returns>
        public string GetConnectionPosition(int index1, int index2)
        {
            // Cells are numbered row by row, so index / columns gives the row and index % columns
            // gives the column; only maxColumn is used in the tests below.
            int maxRow = mainController.GetRowsAndColumns()[0];
            int maxColumn = mainController.GetRowsAndColumns()[1];

            // Example with 4 columns and index1 = 5: index2 = 9 is vertical, 10 is
            // naname-to-right, 8 is naname-to-left and 6 is horizontal.
            if ((index2 / maxColumn) - (index1 / maxColumn) == 1 &&
                (index2 % maxColumn) - (index1 % maxColumn) == 0)
            {
                return "vertical";
            }
            if ((index2 / maxColumn) - (index1 / maxColumn) == 1 &&
                (index2 % maxColumn) - (index1 % maxColumn) == 1)
            {
                return "naname-to-right";
            }
            if ((index2 / maxColumn) - (index1 / maxColumn) == 1 &&
                (index2 % maxColumn) - (index1 % maxColumn) == -1)
            {
                return "naname-to-left";
            }
            // Horizontal requires the same row. Cells 3 and 4 on a 4-column board sit on different
            // rows, so they are not adjacent.
            if ((index2 / maxColumn) - (index1 / maxColumn) == 0 &&
                (index2 % maxColumn) - (index1 % maxColumn) == 1)
            {
                return "horizontal";
            }
            // Upward or leftward pairs, and anything further apart, return null; SetLineDraw
            // always passes index1 below index2.
            return null;
        }

        /// <summary>
        /// 斜め線回転
        /// </summary>
        /// <param name="reachedCircle">到達した丸</param>
        private void RotateLine(Transform reachedCircle)
        {
            //X軸Y軸の差分を求める
            float differentialX = reachedCircle.localPosition.x - currentCircle.localPosition.x;
            // Atan2 of the offset gives the line's angle; for example, an offset of (100, -100)
            // gives -45 degrees. Rotate is relative, so the container is turned by that angle once
            // per new line and its first child is turned back by the same amount.
            float differentialY = reachedCircle.localPosition.y - currentCircle.localPosition.y;

            //AtanでX軸Y軸の正弦逆数を求める
            float sinInverse = Mathf.Atan2(differentialY, differentialX);

            //弧度法から度に変換しています
            float rot = sinInverse * Mathf.Rad2Deg;

            //回転できていない線のContainerを回転
            currentLineObj.transform.Rotate(0, 0, rot);

            //回転できていないLineの回転を戻す
            currentLineObj.transform.GetChild(0).Rotate(0, 0, -rot);
        }

        /// <summary>
        /// 座標変換
        /// </summary>
        /// <param name="screenPoint">スクリーン座標</param>
        /// <returns>座標</returns>
        private Vector2 GetLocalPositionFromScreenPoint(Vector2 screenPoint)
        {
            Vector2 point = Vector2.zero;
            // Passing mainCamera maps the screen point into rect's local space, the same space the
            // circles' localPosition uses.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPoint, mainCamera, out point);
            return point;
        }

        /// <summary>
        /// ドラッグ中か
        /// </summary>
        /// <returns>ドラッグ中かどうか</returns>
        public bool CheckIsDragging()
        {
            return isDragging;
        }

        /// <summary>
        /// 線が交差しているか
        /// </summary>
        /// <returns>交差しているかどうか</returns>
        public bool CheckIsCrossing()
        {
            return isCrossing;
        }

        /// <summary>
        /// 現在の丸を取得
        /// </summary>
        /// <returns>現在の丸</returns>
        public Transform GetCurrentCircle()
        {
            return currentCircle;
        }

        /// <summary>
        /// 回答正解判定
        /// </summary>
        public void SumbitAnswer()
        {
            // Runs after every accepted line. The game moves to the next question only when the
            // controller's check passes; otherwise the player keeps drawing.
            if (mainController.CheckAnswer())
            {
                //次の問題
                mainController.NextChangedQuestion();
            }
        }
    }
}

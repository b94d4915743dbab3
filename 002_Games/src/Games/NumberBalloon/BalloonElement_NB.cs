/*
 * Drives one cell of the balloon board. The code passed to SetCell makes the cell one of four
 * kinds: a blocked floor, a free floor that takes an arrow, a balloon to keep ("A", one hit
 * point), or a numbered balloon whose number is its hit points. Pointer handlers lift a placed
 * arrow into the controller's single shared drag arrow and drop it onto a free floor; the
 * controller's IsWaiting flag marks that an arrow is held, and ChangeArrowImage and
 * ChangeAnswerBtn run after each change to it. After the answer button is pressed, ArrowAnimation
 * flies each placed arrow, trigger hits lower hp and swap balloon sprites, and CheckAnswer
 * followed by Result reads and settles the final state.
 */
using Const;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Games.NumberBalloon
{
    /// <summary>
    /// 問題の要素の管理クラス
    /// </summary>
    public class BalloonElement_NB : MonoBehaviour
    {
        /// <summary>
        /// 矢印
        /// </summary>
        public GameObject Arrow;

        /// <summary>
        /// ゲームコントローラー
        /// </summary>
        [HideInInspector]
        public NumberBalloonController controller;

        /// <summary>
        /// 矢印スプライトのMonoBehaviour
        /// </summary>
        [HideInInspector]
        public Arrow_NB arrow;

        /// <summary>
        /// 矢印を選択時の回転度合い
        /// </summary>
        [SerializeField]
        private float rotation;

        /// <summary>
        /// 矢印を選択時のオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject onFloor;

        /// <summary>
        /// 選択可能範囲を表示するオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject validFloor;

        /// <summary>
        /// 選択不可能範囲を表示するオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject invalidFloor;

        /// <summary>
        /// 風船が弾けた時のアニメーションを表示するオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject balloonBreak;

        /// <summary>
        /// 問題が正解の風船を表示するオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject goodBalloon;

        /// <summary>
        /// 回答後の正解の風船を表示するオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject goodBalloonAlive;

        /// <summary>
        /// 回答後の正解の風船が割れた時を表示するオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject goodBalloonBroken;

        /// <summary>
        /// 問題の不正解の風船のオブジェクトをまとめるオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject badBalloonGroup;

        /// <summary>
        /// 回答後の不正解の風船を表示するオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject badBalloon;

        /// <summary>
        /// 不正解の風船が傷ついた時を表示するオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject badBalloonInjured;

        /// <summary>
        /// 問題が不正解の風船が割れた時を表示するオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject badBalloonBroken;

        /// <summary>
        /// 問題の風船の残り体力を表示するテキスト
        /// 表示するのはbadBalloonのみ
        /// </summary>
        [SerializeField]
        private Text badBalloonText;

        /// <summary>
        /// 矢印の当たり判定
        /// </summary>
        [SerializeField]
        private CircleCollider2D circleCollider;

        /// <summary>
        /// 前方後方関係性を出すためのCanvasクラス
        /// </summary>
        [SerializeField]
        private Canvas canvas;

        /// <summary>
        /// 正解の風船かどうか
        /// </summary>
        private bool isGood;

        /// <summary>
        /// 不正解の風船かどうか
        /// </summary>
        private bool isBad;

        /// <summary>
        /// 選択できる場所かどうか
        /// </summary>
        private bool isAvailable;

        /// <summary>
        /// 風船の体力
        /// </summary>
        private int hp;

        /// <summary>
        /// 問題の配置を決める
        /// </summary>
        /// <param name="cellNum">セルの文字列</param>
        /// <param name="boardSize">ボードサイズ</param>
        /// <param name="isTutorial">チュートリアルかどうか</param>
        public void SetCell(string cellNum, int boardSize, bool isTutorial)
        {
            //bool, int の初期化
            isBad = false;
            isGood = false;
            isAvailable = false;

            //セルの文字列によって、表示するオブジェクトを変える
            switch (cellNum)
            {
                //選択不可能な地面
                case "0":
                    //チュートリアル時、フォーカスが動かないようにする
                    if (isTutorial && gameObject.name != "0")
                    {
                        // Only the cell named "0" keeps its EventTrigger in the tutorial. The
                        // controller names each cell by its index before calling SetCell, so every
                        // other blocked cell stops reacting to the pointer.
                        GetComponent<EventTrigger>().enabled = false;
                    }
                    //地面が灰色の時に、描画する
                    invalidFloor.SetActive(true);
                    // Blocked floors set none of the three flags, so IsFilled and CheckAnswer
                    // return true for them and they never hold back the answer button.
                    break;
                case "A":
                    //体力が1の正解の風船
                    goodBalloon.SetActive(true);
                    // A kept balloon has a single hit point, so one arrow hit takes it to zero and
                    // bursts it.
                    hp = 1;

                    //isGoodをTrueにする
                    isGood = true;
                    // isGood stays fixed for the life of the cell; BalloonBreakAnimation and
                    // CheckAnswer read it to decide which sprites and which success rule apply.
                    break;
                case "P":
                    //選択可能な地面
                    validFloor.SetActive(true);

                    //canvasのソート順を1に
                    canvas.sortingOrder = 1;

                    //isAvailableをTrueにする
                    isAvailable = true;
                    // Only "P" cells set isAvailable, which OnDrop, OnPointerEnter and IsFilled
                    // all test. The sortingOrder of 1 draws this cell's canvas in front of
                    // canvases with a lower order in the same sorting layer.
                    break;
                default:
                    //cellNumが数字だったら
                    //不正解の風船に数字を表示して、体力の数値化
                    badBalloon.SetActive(true);
                    badBalloonText.gameObject.SetActive(true);
                    badBalloonText.text = cellNum;
                    // Any code other than "0", "A" or "P" is parsed as the hit count. For example,
                    // "3" shows the label 3 and sets hp to 3. A non-numeric code makes int.Parse
                    // throw a FormatException.
                    hp = int.Parse(cellNum);

                    //Trueに差し替える
                    isBad = true;
                    break;
            }


            // Only balloons enable their collider here, so arrow hits are registered on balloon
            // cells and never switched on for floors.
            if (isGood || isBad)
            {
                ActiveCollider(boardSize);
            }
        }


        /// <summary>
        /// 矢印の当たり判定のコライダーをイネーブル、半径を変える
        /// </summary>
        /// <param name="boardSize">ボードサイズ</param>
        private void ActiveCollider(int boardSize)
        {
            //活性化させる
            circleCollider.enabled = true;

            //ボードサイズによって、コライダーの半径を変える
            switch (boardSize)
            {
                // The radius shrinks as the cell count grows: 4 and 9 cells use 70, 16 uses 60, 25
                // uses 50, 36 uses 45 and 49 uses 40. Any other count leaves the radius unchanged.
                case 4:
                    circleCollider.radius = 70;
                    break;
                case 9:
                    circleCollider.radius = 70;
                    break;
                case 16:
                    circleCollider.radius = 60;
                    break;
                case 25:
                    circleCollider.radius = 50;
                    break;
                case 36:
                    circleCollider.radius = 45;
                    break;
                case 49:
                    circleCollider.radius = 40;
                    break;
            }
        }

        /// <summary>
        /// 風船生成で活性化されるものを非表示に変える
        /// </summary>
        public void HideAll()
        {
            // Switches off every sprite that SetCell or the answer flow can turn on, except
            // invalidFloor and badBalloonGroup. The controller calls it before SetCell, and
            // BalloonBreakAnimation uses it to clear the balloon before showing the burst and
            // again before the broken sprite.
            onFloor.SetActive(false);
            validFloor.SetActive(false);
            badBalloon.SetActive(false);
            badBalloonInjured.SetActive(false);
            goodBalloon.SetActive(false);
            goodBalloonAlive.SetActive(false);
            badBalloonBroken.SetActive(false);
            goodBalloonBroken.SetActive(false);
            balloonBreak.SetActive(false);
            Arrow.SetActive(false);

            badBalloonText.gameObject.SetActive(false);
        }

        /// <summary>
        /// 風船が回答可能範囲の状態を返す
        /// </summary>
        /// <returns><c>true</c>, if filled on floor validFloor.activeself, <c>false</c> otherwise.</returns>
        public bool IsFilled()
        {
            if (isAvailable)
            {
                // Only free floors can be empty. They count as filled once OnDrop has hidden
                // validFloor by placing an arrow, and they become empty again when OnPointerDown
                // lifts the arrow and shows validFloor.
                return !validFloor.activeSelf;
            }
            // Blocked floors and balloons never take an arrow, so they always report filled.
            return true;
        }

        /// <summary>
        /// Highlights a free floor while the pointer passes over it with an arrow held. Other
        /// cells, and the idle state, show nothing.
        /// </summary>
        public void OnPointerEnter()
        {
            //ドラッグ&ドロップ時で矢印がisAvailableだったら
            if (controller.IsWaiting && isAvailable)
            {
                //onFloor.activeSelfをTrueに切り替えて、選択範囲を表示する
                onFloor.SetActive(true);
            }
        }

        /// <summary>
        /// Clears the highlight without any condition, so leaving a cell always removes it.
        /// IsSelectingElement relies on this when the pointer is released.
        /// </summary>
        public void OnPointerExit()
        {
            //イベントが発動していたら
            //onFloor.activeSelfをfalseに切り替えて、選択範囲の灰色表示を取り除く
            onFloor.SetActive(false);
        }

        /// <summary>
        /// 無回答の状態からクリックした時に、矢印が移動する
        /// </summary>
        public void OnPointerDown()
        {
            //矢印が表示されているとき且つ無回答時
            if (Arrow.activeSelf && !controller.IsWaiting)
            {
                //onFloor.activeSelfをTrueに切り替えて、選択範囲の灰色表示する
                onFloor.SetActive(true);

                //takeCellのarrow非表示、validFloorを表示して、矢印の上に選択範囲の地面を表示
                Arrow.SetActive(false);
                // Showing validFloor again marks the cell as empty for IsFilled, so the answer
                // button turns grey when ChangeAnswerBtn runs below.
                validFloor.SetActive(true);

                //アクティブ状態になったtakeCellの矢印を、対応した回転度合いに回転して表示
                arrow.Rotation = rotation;
                // The cell's own rotation is handed to the shared drag arrow, so the held arrow
                // keeps the direction it had on the board.
                arrow.gameObject.SetActive(true);

                //無回答状態へ変化
                controller.IsWaiting = true;

                //矢印の画像変更、回答ボタンの変更をコントローラーに任せる
                controller.ChangeArrowImage();
                // Both controller calls read IsWaiting, so it is set first. With it true, the
                // arrow images switch off and the answer button is disabled.
                controller.ChangeAnswerBtn();

                //SE音
                Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_OTHER);
            }
        }

        /// <summary>
        /// マウスで何も選択せずにドラッグ&ドロップした時(ペン&タッチパネルでは起こらない)
        /// </summary>
        public void OnPointerUp()
        {
            // onFloor stays lit on the pressed cell and on any free cell under the pointer while
            // an arrow is held. When no cell is lit, the release is treated as landing in empty
            // space and the controller drops the held arrow.
            if (!controller.IsSelectingElement())
            {
                controller.OnDropInEmptyArea();
            }
        }

        /// <summary>
        /// クリック操作で矢印を配置する
        /// </summary>
        public void OnPointerClick()
        {
            // A click runs the same placement as a drop, so tapping a free floor while an arrow is
            // held places the arrow there.
            OnDrop();
        }

        /// <summary>
        /// ドラッグ&ドロップ操作で矢印を配置する
        /// </summary>
        public void OnDrop()
        {

            //矢印が選択された状態のとき
            if (controller.IsWaiting)
            {
                //floorが選択可能範囲
                if (isAvailable)
                {
                    //対応した回転度合いに真っ直ぐにして、イネーブル状態に

                    rotation = arrow.Rotation;
                    // The cell takes the held arrow's rotation into its field, which
                    // ArrowAnimation reads later, and applies it to its visible Arrow.
                    Arrow.transform.localRotation = Quaternion.Euler(0, 0, rotation);
                    // Hiding validFloor is what IsFilled treats as filled.
                    validFloor.SetActive(false);
                    Arrow.SetActive(true);
                }

                //着地した時のSE音
                Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_CUBE_PITA);

                //回答状態を変えて、明示していた範囲を非表示にする
                //アクティブ状態になっている矢印の回転を選択前の全体矢印と同じ方向にして、disableに
                onFloor.SetActive(false);
                // The steps from here run for any cell while an arrow is held. Releasing over a
                // blocked floor or a balloon therefore also ends the hold without placing the
                // arrow, and the lifted arrow does not go back to the cell it came from.
                arrow.gameObject.SetActive(false);

                //無回答状態へ変更、画像変更、回答ボタンの変更をコントローラーに任せる
                controller.IsWaiting = false;
                // IsWaiting is false before these calls, so the arrow images come back on and the
                // button can enable once every free floor holds an arrow.
                controller.ChangeArrowImage();
                controller.ChangeAnswerBtn();
            }
        }

        /// <summary>
        /// 矢印が飛ぶアニメーション
        /// </summary>
        public IEnumerator ArrowAnimation()
        {
            //矢印を飛ばすのにかかる時間
            float arrowTime = 1.2f;

            //矢印を表示するのにかかる時間
            float waitTime = 0.5f;
            // The direction is matched on the rotation cast to int, so only the eight values below
            // move the arrow. Any other rotation still plays the shot sound and the wait. Diagonal
            // shots move 1500 on both axes and straight shots move 2000 on one axis, each over
            // arrowTime.
            float x = 0, y = 0;

            //矢印のRectTransformを取得
            RectTransform arrowRect = Arrow.GetComponent<RectTransform>();

            //ShotSE音
            Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_ARROW);

            //角度ごとに矢印が飛ぶ
            switch ((int)rotation)
            {
                // Example: an arrow at anchored position (0, 0) with rotation -315 is tweened to
                // (-1500, -1500) over 1.2 seconds.
                case -315://左下
                    x = arrowRect.anchoredPosition.x - 1500;
                    y = arrowRect.anchoredPosition.y - 1500;
                    iTween.MoveTo(Arrow.gameObject, iTween.Hash(
                        "x", x,
                        "y", y,
                        "islocal", true,
                        "time", arrowTime,
                        "easetype", iTween.EaseType.linear)
                    );
                    break;
                case -270://下
                    y = arrowRect.anchoredPosition.y - 2000;
                    iTween.MoveTo(Arrow.gameObject, iTween.Hash(
                        "y", y,
                        "time", arrowTime,
                        "easetype", iTween.EaseType.linear)
                    );
                    break;
                case -225://右下
                    x = arrowRect.anchoredPosition.x + 1500;
                    y = arrowRect.anchoredPosition.y - 1500;
                    iTween.MoveTo(Arrow.gameObject, iTween.Hash(
                        "x", x,
                        "y", y,
                        "islocal", true,
                        "time", arrowTime,
                        "easetype", iTween.EaseType.linear)
                    );
                    break;
                case -180://右
                    x = arrowRect.anchoredPosition.x + 2000;
                    iTween.MoveTo(Arrow.gameObject, iTween.Hash(
                        "x", x,
                        "time", arrowTime,
                        "easetype", iTween.EaseType.linear)
                    );
                    break;
                case -135://右上
                    x = arrowRect.anchoredPosition.x + 1500;
                    y = arrowRect.anchoredPosition.y + 1500;
                    iTween.MoveTo(Arrow.gameObject, iTween.Hash(
                        "x", x,
                        "y", y,
                        "islocal", true,
                        "time", arrowTime,
                        "easetype", iTween.EaseType.linear)
                    );
                    break;
                case -90://上
                    y = arrowRect.anchoredPosition.y + 2000;
                    iTween.MoveTo(Arrow.gameObject, iTween.Hash(
                        "y", y,
                        "time", arrowTime,
                        "easetype", iTween.EaseType.linear)
                    );
                    break;
                case -45://左上
                    x = arrowRect.anchoredPosition.x - 1500;
                    y = arrowRect.anchoredPosition.y + 1500;
                    iTween.MoveTo(Arrow.gameObject, iTween.Hash(
                        "x", x,
                        "y", y,
                        "islocal", true,
                        "time", arrowTime,
                        "easetype", iTween.EaseType.linear)
                    );
                    break;
                // A rotation of 0 flies left and -90 flies up, so each step of -45 turns the
                // flight direction one eighth clockwise: left, up-left, up, up-right, right, and
                // so on.
                case 0://左
                    x = arrowRect.anchoredPosition.x - 2000;
                    iTween.MoveTo(Arrow.gameObject, iTween.Hash(
                        "x", x,
                        "time", arrowTime,
                        "easetype", iTween.EaseType.linear)
                    );
                    break;
            }
            //回答されるまで次の問題に行かせないために一定時間止める
            yield return new WaitForSeconds(waitTime);
        }

        /// <summary>
        /// 不正解の風船の体力減らす
        /// </summary>
        /// <param name="other">コライダーon</param>
        private void OnTriggerEnter2D(Collider2D other)
        {
            //不正解の風船に矢印が当たった時
            if (badBalloon.activeSelf || badBalloonInjured.activeSelf)
            {
                //体力を減らす
                hp--;


                // hp counts down by one per hit, and while any remains the balloon switches to its
                // injured sprite. For example, a balloon with hp 2 shows the injured sprite with 1
                // after the first hit, and the second hit leaves this branch to the break check
                // below.
                if (hp > 0)
                {
                    badBalloonInjured.SetActive(true);
                    badBalloon.SetActive(false);
                    // The damage sound plays only for a hit that leaves the balloon standing; a
                    // breaking hit gets the burst sound in BalloonBreakAnimation instead.
                    Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_BALLOON_DAMAGE);
                }

                //hp変更のアニメーション再生
                StartCoroutine(ChangeHpTextAnimation());


            }
            //正解状態になっている風船が他の矢印が当たった時
            else if (goodBalloon.activeSelf)
            {
                //体力を減らす
                hp -= 1;
            }

            //風船の体力を調整して風船をはじけさせる
            if (hp <= 0)
            {
                // The break check covers both kinds. A kept balloon hit once also reaches 0 and
                // bursts, and CheckAnswer then counts it as wrong because goodBalloon is hidden.
                StartCoroutine(BalloonBreakAnimation());
            }
        }

        /// <summary>
        /// 風船の残り体力のテキスト、表示状態を少し動かすメソッド
        /// </summary>
        private IEnumerator ChangeHpTextAnimation()
        {
            // Shakes the whole bad balloon group and squashes the label vertically. The text is
            // swapped at the midpoint, so the new number appears while the label springs back.
            iTween.ShakePosition(badBalloonGroup, iTween.Hash(
              "x", 30,
              "y", 30,
              "time", 0.1f)
            );

            iTween.ScaleTo(badBalloonText.gameObject, iTween.Hash(
                "y", 0.3f,
                "time", 0.15f,
                "easetype", iTween.EaseType.easeInBack)
            );

            yield return new WaitForSeconds(0.15f);

            // Reads hp after the 0.15 second wait, so the label shows the value at that moment,
            // including 0 for a balloon that has just broken.
            badBalloonText.text = hp.ToString();

            iTween.ScaleTo(badBalloonText.gameObject, iTween.Hash(
                "y", 1f,
                "time", 0.15f,
                "easetype", iTween.EaseType.easeOutBack)
            );

            yield return new WaitForSeconds(0.15f);
        }

        /// <summary>
        /// 風船が割れる時の一連の演出
        /// </summary>
        private IEnumerator BalloonBreakAnimation()
        {
            //SE音
            Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_BALLOON);

            //一度全てをHide
            HideAll();

            //待機時間ギリギリまで風船が割れるのを止めるため
            balloonBreak.SetActive(true);
            // The burst sprite stays for 0.3 seconds before the second HideAll replaces it with
            // the broken sprite.
            yield return new WaitForSeconds(0.3f);

            //風船をまたHideしてbool判定で割れた種類の風船だけ表示
            HideAll();
            // isGood and isBad are set only by SetCell, so the broken sprite always matches the
            // kind the cell started as.
            if (isGood)
            {
                goodBalloonBroken.SetActive(true);
            }
            else if (isBad)
            {
                badBalloonBroken.SetActive(true);
            }
        }

        /// <summary>
        /// 回答時に回答が正解か不正解かを判定する
        /// </summary>
        /// <returns>正解か不正解か</returns>
        public bool CheckAnswer()
        {
            // Must run before Result, because Result hides goodBalloon on success and would make
            // this check return false.
            if (isGood)
            {
                return goodBalloon.activeSelf;
            }
            else if (isBad)
            {
                // A numbered balloon counts as solved only once both its whole sprite and its
                // injured sprite are gone, which happens only when it has burst.
                return !badBalloon.activeSelf && !badBalloonInjured.activeSelf;
            }
            else
            {
                // Floors always pass, so a board where every balloon is solved gives CheckAns a
                // count equal to the cell count.
                return true;
            }
        }

        /// <summary>
        /// 正解と不正解の結果の風船を表示
        /// </summary>
        public void Result()
        {
            //goodBalloonが表示されている時
            if (isGood)
            {
                // Only a kept balloon that was never hit changes here. Burst balloons keep their
                // broken sprite, and numbered balloons are left untouched.
                if (goodBalloon.activeSelf)
                {
                    //goodBalloonを非表示にしてgoodBalloonAliveを表示
                    goodBalloon.SetActive(false);
                    goodBalloonAlive.SetActive(true);
                }
            }
        }

        /// <summary>
        /// 選択中の要素かどうかの判定
        /// </summary>
        /// <returns>選択中の要素ならTrue</returns>
        public bool ActiveSelfOnFloor()
        {
            // onFloor marks the free cell that was picked up from or is being hovered; the
            // controller's IsSelectingElement reads it.
            return onFloor.activeSelf;
        }
    }
}

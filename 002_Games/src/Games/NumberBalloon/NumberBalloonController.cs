/*
 * Runs one Number Balloon question. LoadQuestion clears the previous cells, turns the question's
 * "board" list into cell codes, picks the grid whose size matches the cell count, and creates one
 * BalloonElement_NB per code. While the player moves arrows, the cells and this class share
 * IsWaiting and the single drag arrow, and ChangeArrowImage and ChangeAnswerBtn recompute the
 * arrow images and the answer button from them. Pressing the answer button locks input, launches
 * every placed arrow in turn, waits for the flights, checks each cell and submits the result
 * through the base class.
 */
using Const;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Games.NumberBalloon
{
    /// <summary>
    /// NumberBalloonゲームを管理するクラス
    /// </summary>
	public class NumberBalloonController : IGameController
	{

        /// <summary>
        /// ゲームの状態
        /// </summary>
        [HideInInspector]
        public bool IsWaiting;

        /// <summary>
        /// プレハブを格納するオブジェクト(2)
        /// </summary>
        [SerializeField]
        private GridLayoutGroup grid2;

        /// <summary>
        /// プレハブを格納するオブジェクト(3)
        /// </summary>
        [SerializeField]
        private GridLayoutGroup grid3;

        /// <summary>
        /// プレハブを格納するオブジェクト(4)
        /// </summary>
        [SerializeField]
        private GridLayoutGroup grid4;

        /// <summary>
        /// プレハブを格納するオブジェクト(5)
        /// </summary>
        [SerializeField]
        private GridLayoutGroup grid5;

        /// <summary>
        /// プレハブを格納するオブジェクト(6)
        /// </summary>
        [SerializeField]
        private GridLayoutGroup grid6;

        /// <summary>
        /// プレハブを格納するオブジェクト(7)
        /// </summary>
        [SerializeField]
        private GridLayoutGroup grid7;
    
        /// <summary>
        /// ドラッグ&ドロップ用の矢印のプレハブ
        /// </summary>
        [SerializeField]
        private Arrow_NB arrow;

        /// <summary>
        /// 問題の要素のプレハブ
        /// </summary>
        [SerializeField]
        private GameObject balloonElement;

        /// <summary>
        /// インスペクターで設定した配列を格納
        /// </summary>
        [SerializeField]
        private ArrowImage_NB[] arrowElements;

        /// <summary>
        /// ドラッグ&ドロップ時の矢印を格納するcanvas
        /// </summary>
        [SerializeField]
        private GameObject canvas;

        /// <summary>
        /// 回答ボタンの画像
        /// </summary>
        [SerializeField]
        private Image goBtnImg;

        /// <summary>
        /// 回答ボタンのアニメーター
        /// </summary>
        [SerializeField]
        private ButtonAnimator goBtn;

        /// <summary>
        /// TutorialPlay shows this when the game starts in the tutorial and again after a cancelled
        /// drag; TutorialStop hides it when an answer is sent.
        /// </summary>
        [SerializeField]
        private GameObject tutorialAnimation;
        /// <summary>
        /// ゲーム進行用の配列
        /// </summary>
        private BalloonElement_NB[] balloonElements;

        /// <summary>
        /// 生成したグリッドサイズを格納
        /// </summary>
        private GridLayoutGroup targetGrid;

        /// <summary>
        /// 問題のボードサイズ(セル数)
        /// </summary>
        private int boardSize;

        /// <summary>
        /// 読み込み時に使用
        /// </summary>
        public override void Load()
        {
            // Multi-touch is switched off globally, so only one pointer can lift or drop an arrow
            // at a time.
            base.Load();
            //マルチタッチを防ぐ
            Input.multiTouchEnabled = false;
        }


        /// <summary>
        /// 次に出題される問題を取得したときの処理
        /// </summary>
        /// <param name="question">問題</param>
        public override void LoadQuestion (Dictionary<string, object> question)
        {
            base.LoadQuestion (question);
            // IsWaiting is cleared before the new cells are built, so no arrow from the previous
            // question is treated as held.
            IsWaiting = false;
            DestroyAllElement();
            CreateQuestion ();
            // Both updates run after CreateQuestion, because ChangeAnswerBtn walks the new
            // balloonElements to see whether every free floor is filled.
            ChangeAnswerBtn();
            ChangeArrowImage();
        }

        /// <summary>
        /// ゲーム進行時のオーバーライドメソッド
        /// </summary>
        public override void OnStartedGame()
        {
            base.OnStartedGame();
            // Only the tutorial shows the hint animation at the start of play.
            if(isTutorial)
            {
                TutorialPlay();
                //プレイ中のアニメーショントリガー立つ
            }
        }

        /// <summary>
        /// チュートリアルのアニメーションを表示する
        /// </summary>
        private void TutorialPlay()
        {
            tutorialAnimation.SetActive(true);
        }

        public void TutorialStop()
        {
            tutorialAnimation.SetActive(false);
        }

        /// <summary>
        /// 次の問題を作る前に子要素を全て削除
        /// </summary>
        private void DestroyAllElement()
        {
            //targetGridがnullまたは子要素がない場合だったら処理を終える
            if (targetGrid == null || targetGrid.transform.childCount == 0)
            {
                // On the first question targetGrid is still null, and a grid with no children
                // needs nothing removed. Only the grid used for the previous question is cleared.
                return;
            }
            //次の問題を作る前に子要素を全て削除
            ObjectCreator.DestroyAllChild (targetGrid.gameObject);
        }

        /// <summary>
        /// Jsonから取得したデータを配列に変換
        /// </summary>
        /// <returns>ボード配列</returns>
        /// <param name="boardList">Board list.</param>
        public string[] ToStringFromJson(IList<object> boardList)
        {
            // Each value is converted to text, joined with commas and split again. For example,
            // [0, "A", "P", 2] becomes "0,A,P,2" and then four codes. A value containing a comma
            // becomes several codes, TrimEnd drops every trailing empty value, and an empty list
            // yields a single empty string.
            string boardString = string.Empty;

            //配列の正解文字をカンマ区切りで一つのstringにする
            foreach (var value in boardList)
            {
                boardString += Convert.ToString(value) + ',';
            }

            //一番最後のカンマを推す
            boardString = boardString.TrimEnd(',');

            //boardStringをカンマ区切りで分けて、正解文字のある配列を作成して返す
            string[] origBoardStr = boardString.Split(',');

            return origBoardStr;
        }

        /// <summary>
        /// 問題を作る
        /// </summary>
        private void CreateQuestion()
        {
            //jsonの"board"を取ってくる
            IList<object> formattedBoardList = nextQuestion["board"] as List<object>;

            //取ってきたものからstring配列に&要素数を取る
            string[] origBoardStr = ToStringFromJson(formattedBoardList);

            //要素数から問題のボード(セル)の数を決める
            boardSize = origBoardStr.Length;

            //配列から取得したボードサイズで表示するオブジェクトを変えて、targetGridを設定
            switch (boardSize)
            {
                // The cell count must be a square from 4 to 49, and its side length picks the
                // grid; for example, 25 codes use grid5. Any other count leaves targetGrid as it
                // was.
                case 4:
                    targetGrid = grid2;
                    break;
                case 9:
                    targetGrid = grid3;
                    break;
                case 16:
                    targetGrid = grid4;
                    break;
                case 25:
                    targetGrid = grid5;
                    break;
                case 36:
                    targetGrid = grid6;
                    break;
                case 49:
                    targetGrid = grid7;
                    break;
            }

            //targetGridをboardSizeから選別してアクティブにしてプレハブを生成
            targetGrid.gameObject.SetActive(true);
            // The array is sized to the cell count and filled in code order, so the index in
            // balloonElements, the cell's name and the position of its code all match.
            balloonElements = new BalloonElement_NB[boardSize];

            for (int i = 0; i < boardSize; i++)
            {
                CreateQuestionElement(origBoardStr[i], i);
            }
        }

        /// <summary>
        /// ボード(セル)の要素作成
        /// </summary>
        private void CreateQuestionElement(string cellNum, int index)
        {
            //targetGridに表示するオブジェクトを格納して、配列に格納
            BalloonElement_NB balloonElement_NB = ObjectCreator.
                CreateInObject(targetGrid.gameObject, balloonElement).
                GetComponent<BalloonElement_NB>();
            balloonElements[index] = balloonElement_NB;

            //キャラクター、矢印、背景を設定したスクリプトに送る
            balloonElement_NB.name = index.ToString();
            // The name set just above is the index, which SetCell reads in the tutorial, so it
            // must be assigned before SetCell runs.
            balloonElement_NB.controller = this;
            // Every cell shares this one drag arrow, so only one arrow can be held at a time.
            balloonElement_NB.arrow = arrow;

            //生成したballoonElements要素をisActive全てfalseに
            balloonElement_NB.HideAll();

            //issAvailableを変更して、大砲と風船を配置
            balloonElement_NB.SetCell(cellNum, boardSize, isTutorial);
        }

        /// <summary>
        /// ドラッグ&ドロップ用の矢印の画像を変更する
        /// </summary>
        public void ChangeArrowImage()
        {
            //回答状態の時はisWaitingがTrueなのでnotをつける
            bool isChangedImage = !IsWaiting;
            // Arrow images are enabled only while no arrow is held.
            for (int i = 0; i < arrowElements.Length; i++)
            {
                arrowElements[i].Enabled(isChangedImage);
            }
            if(isTutorial)
            {
                // In the tutorial every image except index 1 is switched off, so arrowElements
                // needs at least eight entries and only the second one stays usable.
                arrowElements[0].Enabled(false);
                arrowElements[2].Enabled(false);
                arrowElements[3].Enabled(false);
                arrowElements[4].Enabled(false);
                arrowElements[5].Enabled(false);
                arrowElements[6].Enabled(false);
                arrowElements[7].Enabled(false);
            }
        }

        /// <summary>
        /// ドラッグ&ドロップで矢印の配置がない時
        /// </summary>
        public void OnDropInEmptyArea()
        {
            // Acts only while the drag arrow is shown. The cell the arrow was lifted from still
            // shows validFloor, so the arrow is discarded and that cell counts as empty.
            if (arrow.gameObject.activeSelf)
            {
                arrow.gameObject.SetActive(false);
                IsWaiting = false;
                ChangeArrowImage();
                ChangeAnswerBtn();

                // The tutorial hint is shown again after a cancelled drag.
                if(isTutorial)
                {
                    TutorialPlay();
                }
            }
        }

        /// <summary>
        /// 回答ボタンを押して終わる毎に
        /// 配列の矢印を全部選んでるか判定する
        /// </summary>
        /// <returns>選んでいるか</returns>
        public bool CheckAllCellFilled()
        {
            // Stops at the first free floor without an arrow; blocked floors and balloons always
            // report filled.
            for (int i= 0; i < balloonElements.Length; i++)
            {
                if (!balloonElements[i].IsFilled())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 選択中の要素があるかの判定
        /// </summary>
        /// <returns>選択中の要素があればtrue</returns>
        public bool IsSelectingElement()
        {
            //targetGridの子要素の矢印を取得


            foreach (var boardElement in targetGrid.GetComponentsInChildren<BalloonElement_NB>())
            {
                // Any lit onFloor counts, whether it comes from lifting an arrow or from hovering
                // a free floor while holding one.
                if (boardElement.ActiveSelfOnFloor())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 回答ボタンの遷移変更
        /// </summary>
        public void ChangeAnswerBtn()
        {
            //回答状態への遷移判定
            bool isChangedBtnStatus = IsWaiting == false && CheckAllCellFilled();

            //遷移状態によって回答ボタンの色差し替え処理
            goBtn.Interactable(isChangedBtnStatus);

            // The button needs both conditions: no arrow held and every free floor filled. For
            // example, with two "P" cells and only one arrow placed, it stays grey.
            if (isChangedBtnStatus)
            {
                //回答ボタン押せるときは画像を通常最級に
                goBtnImg.color = Color.white;
                goBtnImg.GetComponent<Animator>().enabled = true;
                goBtnImg.GetComponent<Animator>().Play (0);
                goBtnImg.GetComponent<EventTrigger>().enabled = true;
            }
            else
            {
                //回答ボタン押せないときは画像を白黒に
                goBtnImg.color = Color.gray;
                goBtnImg.GetComponent<Animator>().enabled = false;
                goBtnImg.GetComponent<EventTrigger>().enabled = false;

                //アニメーションを止めておく(アニメーション終了時の大きさになっている)ので、Vector3.oneで戻しておく
                goBtnImg.GetComponent<RectTransform>().localScale = Vector3.one;
            }
        }

        /// <summary>
        /// 回答ボタンを押して正誤判定する
        /// </summary>
        public void OnClickAnswerBtn()
        {
            //回答待ち状態じゃなければ
            if (!IsWaiting)
            {
                // IsWaiting is set true before ChangeAnswerBtn, which greys the button. Because
                // OnPointerDown requires IsWaiting to be false, arrows also cannot be lifted
                // during the check.
                IsWaiting = true;



                //回答ボタンの押した時の処理
                ChangeAnswerBtn();
                    OnClickAnswer();
                TutorialStop();
                // The check runs as a coroutine so the arrow flights and hits can finish before
                // CheckAns reads the balloons.
                StartCoroutine(ShowAns());

                //OK音
                Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_SUBMIT);
            }
        }

        //回答受付終了後
        //矢印がはじけて矢印が動くの表示して回答の判定
        private IEnumerator ShowAns()
        {
            //はじけて矢印が動くの表示するまで少し待つ
            yield return new WaitForSeconds(0.1f);
            // Arrows launch one after another, 0.5 seconds apart. With three placed arrows they
            // leave at 0.1, 0.6 and 1.1 seconds, the loop ends at 1.6, and the last arrow finishes
            // at 2.3, exactly when the wait below ends.
            yield return StartArrowAnimation();

            // The arrows fly for 1.2 seconds; 0.5 seconds already passed after the last launch,
            // so the remaining 0.7 seconds are waited here before the check.
            yield return new WaitForSeconds(0.7f);

            //正解判定
            bool correct = CheckAns();
            // A wrong answer waits a further 0.2 seconds before submitting.
            if (!correct)
            {
                yield return new WaitForSeconds(0.2f);
            }

            //回答の送信に必要な情報を送る
            yield return SubmitAnswer(correct);
        }

        /// <summary>
        /// 正解判定して、正解の風船と不正解の風船を表示
        /// </summary>
        /// <returns>正解か否か</returns>
        private bool CheckAns()
        {
            //正誤判定表示させるための正誤判定を変数に格納
            var results = 0;

            // Every cell is checked and given its result sprite, even after an earlier cell has
            // failed.
            for (int i = 0; i < balloonElements.Length; i++)
            {
                //配列から値を見て全て矢印が風船に配置されているかを確認
                //正解なら+、不正解なら-
                if (balloonElements[i].CheckAnswer())
                {
                    results++;
                }
                else
                {
                    results--;
                }

                //正解と不正解の結果の風船を表示
                balloonElements[i].Result();
            }

            //正誤判定を計算、正解ならtrue、不正解ならfalse
            if (results == balloonElements.Length)
            {
                // The count equals the cell count only if no cell failed. For example, 9 cells
                // with one failure give 8 - 1 = 7, not 9.
                return true;
            }
            return false;
        }


        /// 矢印を飛ばして、風船の色変更
        private IEnumerator StartArrowAnimation()
        {
            //balloonElements.Lengh配列数分ループさせる
            for (int i = 0; i < balloonElements.Length; i++)
            {
                //配置された矢印に対して各矢印が表示されていたら
                if (balloonElements[i].Arrow.gameObject.activeSelf)
                {
                    //矢印の座標を中心から動かすために、矢印のRectTransformを取得
                    RectTransform arrowRect = balloonElements[i].Arrow.GetComponent<RectTransform>();

                    //動かしている途中にもう一度回答することがあったら正しい座標に戻せるように
                    arrowRect.anchorMax = new Vector2(0.5f, 0.5f);
                    // Centring both anchors makes anchoredPosition measure from the middle of the
                    // new parent. After the arrow is sized to the grid cell, it is moved under the
                    // canvas, which takes it out of the grid layout; Transform.SetParent keeps the
                    // world position by default, and ArrowAnimation then adds its offsets to this
                    // position.
                    arrowRect.anchorMin = new Vector2(0.5f, 0.5f);

                    //矢印の大きさをセルの大きさに合わせる
                    arrowRect.sizeDelta = new Vector2(targetGrid.cellSize.x, targetGrid.cellSize.y);

                    //矢印をcanvasに入れる
                    balloonElements[i].Arrow.transform.SetParent(canvas.transform);

                    //矢印の画像毎に回転度合いが違うので、対応した回転度合いで矢印を飛ばす
                    yield return balloonElements[i].ArrowAnimation();
                }
            }
        }
    }
    
}

/*
 * Drives a drag-and-drop path puzzle across seven preset canvases, each with its own fixed sets of
 * pieces, frames and stars. LoadQuestion maps the question level to a canvas and, on its first
 * call, wires the per-level serialized arrays into jagged arrays. NewQuestion then fills frames
 * and pieces from the init_state, ans, star_state and fake_choises entries it reads from
 * nextQuestion. The static fields choisesNum, restFrameNum, isAnswering and DragingPiece are
 * shared with the frame and piece handlers. Those handlers count placements and start AddPoint or
 * DeductPoint by name once every open frame is occupied.
 */
using Const;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.PathGameController
{
    /// <summary>
    /// パスゲームクラス
    /// </summary>
    public class PathGameController : IGameController
    {
        /// <summary>
        /// Count of pieces being dragged right now. Piece handlers raise it in OnBeginDrag and
        /// lower it in OnEndDrag, and OnDrag moves a piece only while it is at most 1, so a second
        /// simultaneous touch does not move anything.
        /// </summary>
        public static int DragingPiece = 0;

        /// <summary>
        /// フレーム(すでに当て嵌まっている物を駆くと参照)
        /// </summary>
        public static int restFrameNum;
        /// <summary>
        /// はてな　画像
        /// </summary>
        [SerializeField]
        private Sprite Hatena;

        /// <summary>
        /// 選択可能なピース数（フレーム数から）
        /// </summary>
        public static int choisesNum;

        /// <summary>
        ///添付位置の表
        /// </summary>
        private int canvasNum;
        /// <summary>
        /// Canvas shown for the previous question. NewQuestion compares it with canvasNum to hide
        /// the old canvas and show the new one. Both start at 0, which matches the canvas that the
        /// first LoadQuestion enables.
        /// </summary>
        private int prevcanvasNum;

        /// <summary>
        /// A frame sets this on each drop and clears it again unless that drop filled the last open
        /// frame. While it is true, pieces refuse to start, move or snap back. LoadQuestion clears
        /// it after the next board is built.
        /// </summary>
        public static bool isAnswering;

        /// <summary>
        /// Per-question lists read from nextQuestion. init_state flags frames that start filled,
        /// ans gives each frame's piece type as an index into the sprite arrays, and star_state
        /// turns each star image on or off.
        /// </summary>
        private IList starState;
        private IList answer;
        private IList initState;

        // オブジェクトの配列
        private GameObject[][] pieces = new GameObject[7][];
        /// <summary>
        /// Indexed as [canvasNum][slot] and filled from the per-level serialized arrays on the
        /// first LoadQuestion, so each inner array has the length listed in pieceNum or starNum for
        /// that canvas.
        /// </summary>
        private GameObject[][] frames = new GameObject[7][];
        private Image[][] stars = new Image[7][];

        // プレハブの格納先
        [SerializeField]
        private Sprite[] PieceImages = new Sprite[11];
        /// <summary>
        /// FixPieceImages is indexed by answer type like PieceImages. Both hold 11 entries, which
        /// is the type range that the decoy draw and HasUnusedType assume.
        /// </summary>
        [SerializeField]
        private Sprite[] FixPieceImages = new Sprite[11];
        [SerializeField]
        private Canvas[] canvases = new Canvas[7];

        [SerializeField]
        private GameObject[] Pieces_lv1 = new GameObject[2];
        [SerializeField]
        private GameObject[] Frames_lv1 = new GameObject[2];
        [SerializeField]
        private Image[] Stars_lv1 = new Image[6];

        [SerializeField]
        private GameObject[] Pieces_lv2 = new GameObject[3];
        [SerializeField]
        private GameObject[] Frames_lv2 = new GameObject[3];
        [SerializeField]
        private Image[] Stars_lv2 = new Image[8];

        [SerializeField]
        private GameObject[] Pieces_lv3 = new GameObject[4];
        [SerializeField]
        private GameObject[] Frames_lv3 = new GameObject[4];
        [SerializeField]
        private Image[] Stars_lv3 = new Image[8];

        [SerializeField]
        private GameObject[] Pieces_lv4 = new GameObject[6];
        [SerializeField]
        private GameObject[] Frames_lv4 = new GameObject[6];
        [SerializeField]
        private Image[] Stars_lv4 = new Image[10];

        [SerializeField]
        private GameObject[] Pieces_lv5 = new GameObject[9];
        [SerializeField]
        private GameObject[] Frames_lv5 = new GameObject[9];
        [SerializeField]
        private Image[] Stars_lv5 = new Image[12];

        [SerializeField]
        private GameObject[] Pieces_lv6 = new GameObject[12];
        [SerializeField]
        private GameObject[] Frames_lv6 = new GameObject[12];
        [SerializeField]
        private Image[] Stars_lv6 = new Image[14];

        [SerializeField]
        private GameObject[] Pieces_lv7 = new GameObject[16];
        [SerializeField]
        private GameObject[] Frames_lv7 = new GameObject[16];
        [SerializeField]
        private Image[] Stars_lv7 = new Image[16];

        // オブジェクトの配列数
        private int[] starNum = { 6, 8, 8, 10, 12, 14, 16 };
        /// <summary>
        /// Element counts per canvas index, matching the sizes of the Pieces_lvN/Frames_lvN and
        /// Stars_lvN arrays. NewQuestion loops over these counts, so init_state and ans need at
        /// least pieceNum entries and star_state needs at least starNum.
        /// </summary>
        private int[] pieceNum = { 2, 3, 4, 6, 9, 12, 16 };

        /// <summary>
        /// Becomes true once the first LoadQuestion has wired the jagged arrays and hidden every
        /// canvas except the first.
        /// </summary>
        bool firstQuestion;
        /// <summary>
        /// 問題を読み込む
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // Only the level comes from the question argument. NewQuestion reads its data from
            // nextQuestion.
            base.LoadQuestion(question);

            // 添付位置に合うcanvasに移行
            SwitchCanvas(System.Convert.ToInt32(question["level"]));

            
            // The jagged-array wiring happens once, and later questions reuse it.
            if (!firstQuestion)
            {
                // 初回のみ使用
                // オブジェクトの配列に+ アクセス方法は[canvasNum][]
                pieces[0] = Pieces_lv1;
                pieces[1] = Pieces_lv2;
                pieces[2] = Pieces_lv3;
                pieces[3] = Pieces_lv4;
                pieces[4] = Pieces_lv5;
                pieces[5] = Pieces_lv6;
                pieces[6] = Pieces_lv7;

                frames[0] = Frames_lv1;
                frames[1] = Frames_lv2;
                frames[2] = Frames_lv3;
                frames[3] = Frames_lv4;
                frames[4] = Frames_lv5;
                frames[5] = Frames_lv6;
                frames[6] = Frames_lv7;

                stars[0] = Stars_lv1;
                stars[1] = Stars_lv2;
                stars[2] = Stars_lv3;
                stars[3] = Stars_lv4;
                stars[4] = Stars_lv5;
                stars[5] = Stars_lv6;
                stars[6] = Stars_lv7;

                // All canvases start hidden and only canvas 0 is shown. This matches
                // prevcanvasNum's initial 0, so NewQuestion's switch hides the right canvas.
                foreach(Canvas c in canvases)
                {
                    c.enabled = false;
                }

                canvases[0].enabled = true;
                firstQuestion = true;
            }
            
            NewQuestion();
            // Clears the lock left set by the previous question's final drop, so pieces can be
            // dragged again.
            isAnswering = false;
        }

        /// <summary>
        /// 新しい問題を添付位置に生成
        /// </summary>
        private void NewQuestion()
        {
            // choisesNum counts the frames that start empty. It is reset here because the loop
            // below only increments it.
            choisesNum = 0;

            // The canvas is swapped only when the level maps to a different canvas than last time.
            if (prevcanvasNum != canvasNum)
            {
                canvases[prevcanvasNum].enabled = false;
                canvases[canvasNum].enabled = true;
                prevcanvasNum = canvasNum;
            }

            // 参照用変数
            List<int> pieceChoices = new List<int>();
            List<int> frameChoices = new List<int>();

            // ゲームに参照用変数を設定
            initState = (IList)nextQuestion["init_state"];
            answer = (IList)nextQuestion["ans"];
            starState = (IList)nextQuestion["star_state"];

                // 答えがセットされているフレームの数だけループ
            for (int i = 0; i < pieceNum[canvasNum]; i++)
            {
                // 回答ピースと最初から当て嵌まっているフレームの判定
                if (!System.Convert.ToBoolean(initState[i]))
                {
                    // Example: init_state [true,false,false] gives choisesNum 2 on a three-frame
                    // canvas.
                    choisesNum++;
                }
                // 最終フレーム数を記録
                frameChoices.Add(System.Convert.ToInt32(answer[i]));

                // フレーム？を挿入
                GameObject obj = frames[canvasNum][i].transform.Find("Image").gameObject;
                // Every frame first shows the question-mark sprite. Frames that start filled are
                // overwritten with a piece sprite below.
                obj.GetComponent<Image>().sprite = Hatena;
            }

            // ピースをすべて有効化
            foreach(GameObject p in pieces[canvasNum])
            {
                // Pieces are re-enabled and returned to their start position before types are
                // assigned. The no-decoy branch hides the surplus ones again.
                p.SetActive(true);
                p.GetComponent<PathGamePieceMoveHandler>().Reset();
            }

            // restFrameNum is the number of occupied frames needed before an answer is judged. It
            // equals choisesNum because every open frame must hold a piece.
            restFrameNum = choisesNum;


            // fake_choises selects between two layouts. Without decoys, only choisesNum pieces
            // stay visible and each carries an open frame's answer. With decoys, every piece stays
            // visible and each prefilled frame adds a decoy piece of another type.
            if ( !System.Convert.ToBoolean(nextQuestion["fake_choises"]) )
            {
                //偽物ピースなし

                // すでに当て嵌まっているフレームにピースを挿入、そうでないフレームにフレーム？を挿入
                for (int i = 0; i < pieceNum[canvasNum]; i++)
                {
                    if (System.Convert.ToBoolean(initState[i]))
                    {
                        // 回答ピースと最初から当て嵌まっているフレームの判定、無効化処理
                        GameObject obj = frames[canvasNum][i].transform.Find("Image").gameObject;
                        Image im = obj.GetComponentInChildren<Image>();
                        im.sprite = FixPieceImages[System.Convert.ToInt32(answer[i])];
                        // A prefilled frame's handler is disabled, so the EventSystem does not
                        // deliver drops to it.
                        frames[canvasNum][i].GetComponent<PathGameFrameHandler>().enabled = false;

                    }
                    else
                    {

                        // Open frames get their handler enabled, their expected type and cleared
                        // flags.
                        frames[canvasNum][i].GetComponent<PathGameFrameHandler>().enabled = true;

                        // フレーム最終形参照用変数セット
                        frames[canvasNum][i].GetComponent<PathGameFrameHandler>().nowFrameNum = System.Convert.ToInt32(answer[i]);

                        // フレームセットリセット
                        frames[canvasNum][i].GetComponent<PathGameFrameHandler>().Reset();

                        // 新規ランダム位置、biazがないとリストにない物も取ってくる場合あり
                        int rnd;
                        while (true)
                        {
                            // Range with int arguments excludes the upper bound, so rnd is a slot
                            // from 0 to choisesNum-1. Exactly choisesNum open frames each take one
                            // distinct slot, so the retry loop always finds a free one. Example:
                            // with choisesNum 3 and slots {0,2} used, only 1 can be accepted.
                            rnd = UnityEngine.Random.Range(0, choisesNum); // フレーム数によって変更

                            // もう使われてないか決定、そうでなければ検索はもう一回
                            if (pieceChoices.Contains(rnd))
                            {
                                continue;
                            }
                            break;
                        }

                            // ピースの位置決定
                        pieceChoices.Add(rnd);

                        // 値を設定
                        Image image = pieces[canvasNum][rnd].GetComponentInChildren<Image>();
                        image.sprite = PieceImages[System.Convert.ToInt32(answer[i])];
                        // Frames compare nowPieceNum with their nowFrameNum when they judge a
                        // drop.
                        pieces[canvasNum][rnd].GetComponent<PathGamePieceMoveHandler>().nowPieceNum = System.Convert.ToInt32(answer[i]);
                    }
                    // フレーム数がピースの初期値を超えている場合、当て嵌まっているの判定、無効化処理
                    if (i >= choisesNum)
                    {
                        // Slots at or above choisesNum never receive a type in this branch, so
                        // they are hidden. Example: four frames with one prefilled give choisesNum
                        // 3, which hides piece 3.
                        pieces[canvasNum][i].SetActive(false);
                    }
                }
            }
            else
            {
                // 偽物ピースあり
               for (int i = 0; i < pieceNum[canvasNum]; i++)
                {
                    int num;
                    int rnd;
                    // For a prefilled frame its own piece is not offered; instead a decoy type is
                    // chosen that appears in no answer and no earlier decoy while such a type remains.
                    if (System.Convert.ToBoolean(initState[i]))
                    {
                        // 回答ピースと最初から当て嵌まっているフレームの判定、無効化処理
                        GameObject obj = frames[canvasNum][i].transform.Find("Image").gameObject;
                        var im = obj.GetComponentInChildren<Image>();
                        im.sprite = PieceImages[System.Convert.ToInt32(answer[i])];
                        frames[canvasNum][i].GetComponent<PathGameFrameHandler>().enabled = false;

                        // ダブって無い色を選ぶ
                        while (true)
                        {
                            // Draws from the 11 piece sprites; once every type is used by the answer
                            // and earlier decoys, any drawn type is accepted.
                            rnd = UnityEngine.Random.Range(0, 11);

                            //フレームに使ってない色が来たら検索終了
                            if (frameChoices.Contains(rnd) && HasUnusedType(frameChoices))
                            {
                                continue;
                            }
                            break;
                        }

                        // Recording the decoy keeps later prefilled frames from drawing the same
                        // type while unused types remain.
                        frameChoices.Add(rnd);
                    }
                    else
                    {
                        frames[canvasNum][i].GetComponent<PathGameFrameHandler>().enabled = true;

                        // フレーム最終形参照用変数セット
                        frames[canvasNum][i].GetComponent<PathGameFrameHandler>().nowFrameNum = System.Convert.ToInt32(answer[i]);

                        // フレームセットリセット
                        frames[canvasNum][i].GetComponent<PathGameFrameHandler>().Reset();

                        // An open frame's piece carries that frame's own answer type.
                        rnd = System.Convert.ToInt32(answer[i]);
                    }

                    // 新規ランダム位置、biazがないとリストにない物も取ってくる可能性あり
                    while (true)
                    {
                        // Each frame, open or prefilled, places exactly one piece, so across the
                        // loop every slot from 0 to pieceNum-1 is drawn once.
                        num = UnityEngine.Random.Range(0, pieceNum[canvasNum]); // フレーム数によって変更

                        // もう使われてないか決定、そうでなければ検索はもう一回
                        if (pieceChoices.Contains(num))
                        {
                            continue;
                        }
                        break;
                    }

                    // ピースの位置決定
                    pieceChoices.Add(num);
                    
                    // 値を設定
                    Image image = pieces[canvasNum][num].GetComponentInChildren<Image>();
                    image.sprite = PieceImages[rnd];
                    pieces[canvasNum][num].GetComponent<PathGamePieceMoveHandler>().nowPieceNum = rnd;
                }
            }

            // 星の表示判定
            for (int i = 0; i < starNum[canvasNum]; i++)
            {
                // Each star image is shown or hidden by the star_state entry at the same index.
                stars[canvasNum][i].enabled = System.Convert.ToBoolean(starState[i]);
            }
        }

        /// <summary>
        /// 添付位置の切り替え処理
        /// </summary>
        private void SwitchCanvas(int level)
        {
            // Levels 10, 30, 50, 70 and 90 map to canvases 0 to 4. Any other level leaves
            // canvasNum at its previous value.
            switch (level)
            {
                case 10:
                    canvasNum = 0;
                    break;
                case 30:
                    canvasNum = 1;
                    break;
                case 50:
                    canvasNum = 2;
                    break;
                case 70:
                    canvasNum = 3;
                    break;
                case 90:
                    canvasNum = 4;
                    break;
            }
        }

        /// <summary>
        /// True while at least one of the 11 piece types is not in the given list.
        /// </summary>
        private bool HasUnusedType(List<int> used)
        {
            // Scans types 0 to 10 and returns false only when every type appears in used.
            for (int t = 0; t < 11; t++)
            {
                if (!used.Contains(t))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Started by name from PathGameFrameHandler when every open frame holds its correct piece.
        /// It calls OnClickAnswer and then waits on SubmitAnswer with success.
        /// </summary>
        IEnumerator AddPoint()
        {
            // 次のレベルへ
            this.OnClickAnswer();
            // 成功
            yield return SubmitAnswer(true, null);
        }

        /// <summary>
        /// Started by name when the last open frame is filled but at least one frame holds the
        /// wrong piece. It submits a failure.
        /// </summary>
        IEnumerator DeductPoint()
        {
            // 次のレベルへ
            this.OnClickAnswer();
            // 失敗
            yield return SubmitAnswer(false, null);
        }
    }
}

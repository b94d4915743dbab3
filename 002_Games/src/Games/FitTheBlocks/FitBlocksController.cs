/*
 * Runs one grid-fitting puzzle: each question enables the board and block sized for its level,
 * marks board cells as obstacle or free, shows only the block cells the shape uses, and gives
 * board and block a random quarter-turn. Rotate and Flip turn the block with iTween coroutines
 * while the shared static buttons are locked and unlocked. When a drop starts CheckAnswer, the
 * dragged block and each visible child must sit over a free board cell. Any miss sends the block
 * back with Restart, and a full match submits a correct answer and keeps the buttons locked until
 * the next LoadQuestion.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

namespace Games.FitTheBlocks
{
    public class FitBlocksController : IGameController
    {
        [SerializeField]
        private GameObject backgroundBoard;  //所定の場所
        [SerializeField]
        private GameObject nineBoard;  //3x3のボード
        [SerializeField]
        private GameObject nineBlock;  //3x3のブロック
        [SerializeField]
        private GameObject sixteenBoard;  //4x4のボード
        [SerializeField]
        private GameObject sixteenBlock;  //4x4のブロック
        [SerializeField]
        private GameObject twentyfiveBoard;  //5x5のボード
        [SerializeField]
        private GameObject twentyfiveBlock;  //5x5のブロック
        [SerializeField]
        private GameObject thirtysixBoard;  //6x6のボード
        [SerializeField]
        private GameObject thirtysixBlock;  //6x6のブロック
        [SerializeField]
        private GameObject gameCanvas;  //ゲーム画面のキャンバス。回転ボタンを押せなくするためのもの
        /// <summary>
        /// Static, so DisableButtons and EnableButtons can be called without an instance; Load must
        /// fill these before LoadQuestion reaches EnableButtons.
        /// </summary>
        private static Button rotateButtonRight;  //右回転ボタン
        private static Button rotateButtonLeft = null;  //左回転ボタン
        private static Button flipButton;  //反転ボタン

        /// <summary>
        /// Target angle in degrees for iTween; makeBlock sets it to 0, 90, 180 or 270, and Rotator
        /// keeps it between -270 and 270.
        /// </summary>
        float blockRotationZ = 0f;  //現在のブロックのz軸角度
        /// <summary>
        /// Steps by -180 in Flipper and wraps to 0 at -360, so it alternates between 0 and -180.
        /// </summary>
        float blockRotationY = 0f;  //現在のブロックのy軸角度
        GameObject[] pieces;   // 各マス目
        bool isFlipped = false;  //ブロックが反転しているかどうか
        bool[] isJyamaList;  //各マス目が邪魔かどうか 邪魔…紺色マス 邪魔ではない…白色マス, true(1)..邪魔, false(0)..邪魔ではない
        GameObject activeBlock;  //使うブロック
        GameObject activeBoard;  //使うボード
        /// <summary>
        /// Counts Rotator coroutines still running, so the flip button returns only when the last
        /// overlapping turn ends.
        /// </summary>
        static int rotatingTimes;  //回転中のアニメーションの数
        /// <summary>
        /// Once CheckAnswer sets this, EnableButtons does nothing until LoadQuestion clears it.
        /// </summary>
        static bool isAnswering;  //問題に正解して次の問題に進む途中かどうか

        bool isFirstlv99 = true;  //レベル99になった最初の問題かどうか

        /// <summary>
        /// The buttons are looked up by scene object name before the base load runs.
        /// </summary>
        public override void Load()
        {
            rotateButtonLeft = GameObject.Find("RotateButtonLeft").GetComponent<Button>();
            rotateButtonRight = GameObject.Find("RotateButtonRight").GetComponent<Button>();
            flipButton = GameObject.Find("FlipButton").GetComponent<Button>();
            base.Load();
        }


        // 問題ロード
        // その問題のボードとブロックを作成したり、ボタンを使えるようにしたりするメソッド
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // The level is read from nextQuestion rather than the question argument; ChangePieces
            // must run before LoadPieces and makeBoard, since both use activeBoard.
            base.LoadQuestion(question);

            // 必要なボードとブロックだけ有効にする
            ChangePieces(Convert.ToInt32(nextQuestion["level"]));
            LoadPieces();

            // ボード、板を作成
            makeBoard(question);
            makeBlock(question);
			
            // Cleared before EnableButtons, which would otherwise return without unlocking
            // anything.
            isAnswering = false;
            rotatingTimes = 0;
            EnableButtons();
        }

        /// <summary>
        /// Levels 5, 10 and 15 use the 3x3 pair, 30 the 4x4 pair, 50 the 5x5 pair, and any level
        /// above 50 the 6x6 pair; for example, level 70 activates only the thirtysix objects and
        /// colors them dark red.
        /// </summary>
        public void ChangePieces(int levelNum)
        {
            // levelNum に合わせて変更
            nineBoard.SetActive(levelNum <= 15);
            nineBlock.SetActive(levelNum <= 15);
            sixteenBlock.SetActive(levelNum == 30);
            sixteenBoard.SetActive(levelNum == 30);
            twentyfiveBlock.SetActive(levelNum == 50);
            twentyfiveBoard.SetActive(levelNum == 50);
            thirtysixBlock.SetActive(levelNum > 50);
            thirtysixBoard.SetActive(levelNum > 50);
            switch (levelNum)
            {
                case 5:  // 3x3
                case 10:
                case 15:
                    activeBoard = nineBoard;
                    activeBlock = nineBlock;
                    ChangeBlockColor(ColorPalatte.Turquoise);
                    break;

                case 30:  // 4x4
                    activeBoard = sixteenBoard;
                    activeBlock = sixteenBlock;
                    ChangeBlockColor(ColorPalatte.LightGreen);
                    break;

                case 50:  // 5x5
                    activeBoard = twentyfiveBoard;
                    activeBlock = twentyfiveBlock;
                    ChangeBlockColor(ColorPalatte.Orange);
                    break;

                case 70:  // 6x6
                    activeBoard = thirtysixBoard;
                    activeBlock = thirtysixBlock;
                    ChangeBlockColor(ColorPalatte.DarkRed);
                    break;

                // Any level not listed above lands here and uses the 6x6 pair.
                default : 
                    activeBoard = thirtysixBoard;
                    activeBlock = thirtysixBlock;
                    ChangeBlockColor(ColorPalatte.DarkRed);
                    if (isFirstlv99) isFirstlv99 = false;  //レベル99になった最初の問題はドラッグ出来ないと問題になってしまうので、リスタートしないようにする
                    else
                        foreach (Transform i in activeBlock.transform)
                        {
                            if (i.tag != "block") continue;
                            var b = i.gameObject.GetComponent<BlockMoveHandler>();
                            b.Restart();
                        }
                    break;
            }

            //アクティブなブロックのすべての位置情報を初期化する
            foreach (Transform i in activeBlock.transform)
            {
                // Runs on every load, after any Restart above; children without the "block" tag
                // are skipped, and the rest get Start called directly so their position data
                // matches the newly active block.
                if (i.tag != "block") continue;
                var b = i.gameObject.GetComponent<BlockMoveHandler>();
                b.Start();
            }
        }

        //アクティブなボードの子オブジェクトを追加する
        private void LoadPieces()
        {
            // The array is sized by all children but filled only with those tagged "Piece", in
            // hierarchy order. Trailing slots stay null, and CheckAnswer skips them. makeBoard
            // indexes it by board position, so that order must match the question's board list.
            int index = 0;
            pieces = new GameObject[activeBoard.transform.childCount];
            foreach (Transform i in activeBoard.transform)
            {
                if (i.tag == "Piece")
                    pieces[index++] = i.gameObject;
            }
        }


        //ボードの作成
        private void makeBoard(Dictionary<string,object> question)
        {
            // The rotation is reset before the random quarter-turn so that turns do not add up
            // across questions.
            backgroundBoard.transform.localRotation = Quaternion.identity;
            backgroundBoard.transform.Rotate(new Vector3(0f, 0f, (float)RandomRotation()));

            List<System.Object> boardQuestion = question["board"] as List<System.Object>;  //ボードのリストを作る
            isJyamaList = new bool[boardQuestion.Count];
            for (int i = 0; i < boardQuestion.Count; i++)
            {
                // A value of 1 marks an obstacle cell and any other value a free one; the flag is
                // stored in isJyamaList at the same index as the piece.
                int isJyama = Convert.ToInt16(boardQuestion[i]);  //その場所が邪魔かどうかを確認する
                isJyamaList[i] = isJyama == 1;
                GameObject piece = pieces[i];
                piece.GetComponent<GridHandler>().Reset();  //各グリッドの初期化

                if (isJyama == 1) piece.GetComponentInChildren<Image>().color = new Color32(158, 94, 16, 255);  //ボードの色の設定
                else piece.GetComponentInChildren<Image>().color = new Color32(255, 255, 245, 255);  //ボードの色の設定
            }
        }


        //ブロックの作成
        private void makeBlock(Dictionary<string,object> question)
        {
            // The flip state is also reset, so every question starts unflipped at a random
            // quarter-turn.
            blockRotationZ = RandomRotation();  //ブロックの角度をランダムに決めて回転させる
            blockRotationY = 0f;
            isFlipped = false;
            activeBlock.transform.localRotation = Quaternion.identity;
            activeBlock.transform.Rotate(new Vector3(0f, 0f, blockRotationZ));

            List<System.Object> blockQuestion = question["shape"] as List<System.Object>;

            for (int i = 0; i < blockQuestion.Count; i++)
            {
                // ブロックを表示するかで分ける。0..表示しない, 1..表示する
                var front = activeBlock.transform.Find("Block" + (i+1));
                // Each shape index i has a front child "Block{i+1}" and a back copy "Block{i+1}
                // (1)"; for example, index 0 uses "Block1" and "Block1 (1)". Both are restarted
                // and shown only when the shape value is 1.
                BlockMoveHandler moveHandler = front.gameObject.GetComponent<BlockMoveHandler>();
                moveHandler.Restart();

                int visible = Convert.ToInt16(blockQuestion[i]);
                front.gameObject.SetActive(visible == 1);

                var back = activeBlock.transform.Find("Block" + (i+1) + " (1)");
                BlockMoveHandler moveHandlerBack = back.gameObject.GetComponent<BlockMoveHandler>();
                moveHandlerBack.Restart();

                back.gameObject.SetActive(visible == 1);
            }

        }

        //ブロックの回転角度をランダムに決める。
        private int RandomRotation()
        {
            int[] angles = { 0, 90, 180, 270 };
            // Random.Range with int bounds excludes the upper bound, so indexes 0 to 3 can be
            // returned.
            return angles[UnityEngine.Random.Range(0, angles.Length)];
        }

        //問題結果チェック
        public IEnumerator CheckAnswer()
        {
            // The dragged block itself and each active child tagged "block" must each land on a
            // free board cell.
            Transform block = BlockMoveHandler.ActiveBlock().transform;  //drag されているブロックを表す
            List<Transform> toCheck = new List<Transform>();
            //drag されているブロックの子オブジェクトをすべて追加する
            toCheck.Add(block);
            foreach (Transform i in block.transform)
            {
                if (i.gameObject.activeInHierarchy && i.tag == "block")
                    toCheck.Add(i);
            }

            foreach (Transform i in toCheck)
            {
                float blockX = i.position.x, blockY = i.position.y;
                //残りは邪魔な場所にないか確認する
                bool found = false;
                foreach (GameObject j in pieces)
                {
                    if (j == null)
                        continue;
                    // Both positions are floored to multiples of 5 before comparing; for example,
                    // x values of 12.3 and 10.0 both give 10 and count as the same cell.
                    if (Rounder(blockX) == Rounder(j.transform.position.x))
                        if (Rounder(blockY) == Rounder(j.transform.position.y))
                        {
                            // Piece names are 1-based, so Piece1 maps to isJyamaList[0].
                            int index = getPieceNum(j.name);
                            // i 番目のブロックの上に piece が来ていて、それが邪魔な piece だったらそのブロックをドラッグ開始地点にする(答えではない)
                            if (isJyamaList[index - 1])
                            {
                                BlockMoveHandler handler = block.gameObject.GetComponent<BlockMoveHandler>();
                                handler.Restart(); //ドラッグ開始地点に戻る
                                // 答えではないので、関数を抜ける
                                yield break;
                            }
                            else
                            {
                                found = true;
                                // Only the first matching piece is used for this block.
                                break;
                            }

                        }

                }
    
                // i 番目のブロックの上に piece がなかったらそのブロックをドラッグ開始地点にする(答えではない)
                if (!found){
                    BlockMoveHandler handler = block.gameObject.GetComponent<BlockMoveHandler>();
                    handler.Restart();
                    yield break;
                }

            }　//for文はここまで

            //残りのすべてのブロックが答えになる場所にある時
            this.OnClickAnswer();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE, false);
            // 子オブジェクトの問題回答正解音が停止してもマルバツ音が出ないようにする
            isAnswering = true;
            // isAnswering is set before the buttons are disabled, so any later EnableButtons call,
            // such as at drag end, leaves them locked.
            DisableButtons();
            yield return SubmitAnswer(true, null);
        }

        // 5単位で切り捨てる
        private int Rounder(float num)
        {
            // Math.Floor rounds toward negative infinity, so -3 gives -5 rather than 0.
            return 5 * (int)Math.Floor(num / 5);
        }


        /// <summary>
        /// Static, so other handlers can check this without a controller reference.
        /// </summary>
        public static bool IsAnswering()
        {
            return isAnswering;
        }

        // piecename からそのマスの番号を読み取る
        private int getPieceNum(string name)
        {
            // Reads the digits after "Piece"; for example, "Piece12" gives 12.
            string num = Regex.Match(name, @"Piece([0-9]+)").Groups[1].Value;
            return int.Parse(num);
        }


        //ブロックの色を初期化する
        private void ChangeBlockColor(Color color)
        {
            foreach (Transform block in activeBlock.transform)
            {
                // Every child is colored whatever its tag, and the true argument lets inactive
                // images be found as well.
                var image = block.gameObject.GetComponentInChildren<Image>(true);
                image.color = color;
            }
        }




        // ブロックを左右回転させる
        // left..左回転、right..右回転
        public void Rotate(bool left)
        {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_KAITEN, false);
            // While the block is flipped, the requested direction is swapped before the turn
            // starts.
            if(isFlipped){
                left = !left;
            }
            StartCoroutine("Rotator",left);
        }

        public IEnumerator Rotator(bool left){
            if(left){
                blockRotationZ += 90f;
            }else{
                blockRotationZ -= 90f;
            }
            // A full turn wraps to 0: 270 + 90 = 360 becomes 0, and -270 - 90 = -360 becomes 0.
            if (blockRotationZ <= -360 || blockRotationZ >= 360){
                blockRotationZ = 0f;
            }
            rotatingTimes++;
            // Only flip is locked while a turn animates; the rotate buttons stay usable, so turns
            // can overlap and rotatingTimes can exceed 1.
            flipButton.interactable = false;
            iTween.RotateTo(activeBlock, iTween.Hash("z", blockRotationZ, "time", 0.8f));
            yield return new WaitForSeconds(0.8f);
            // The flip button returns only after the last overlapping turn ends and no block is
            // being dragged; the counter is also floored at 0.
            if (--rotatingTimes <= 0 && !BlockMoveHandler.IsDragging())
            {
                flipButton.interactable = true;
                rotatingTimes = 0;
            }
        }


        // ブロックを反転させる
        public void Flip()
        {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_KAITEN, false);
            StartCoroutine("Flipper");
        }

        public IEnumerator Flipper()
        {
            blockRotationY -= 180f;
            if (blockRotationY <= -360)
            {
                blockRotationY = 0f;
            }
            isFlipped = !isFlipped;
            // All three buttons stay locked for the 0.4 second flip and are restored only if no
            // drag is in progress when it ends.
            rotateButtonLeft.interactable = false;
            rotateButtonRight.interactable = false;
            flipButton.interactable = false;
            iTween.RotateTo(activeBlock, iTween.Hash("y", blockRotationY, "islocal",true, "time", 0.4f));
            yield return new WaitForSeconds(0.4f);
            if (!BlockMoveHandler.IsDragging())
            {
                rotateButtonLeft.interactable = true;
                rotateButtonRight.interactable = true;
                flipButton.interactable = true;
            }
        }
        // 問題正解の時とブロックをドラッグしている時にこれを呼ぶ
        // ボタン使えないようにしているだけ
        public static void DisableButtons()
        {
            rotateButtonLeft.interactable = false;
            rotateButtonRight.interactable = false;
            flipButton.interactable = false;
        }

        // ブロックをドラッグし終わったら呼ぶ
        // ボタン使えるようにしているだけ
        public static void EnableButtons()
        {
            // Returns early after a correct answer, so a drag ending during the submit animation
            // cannot unlock the buttons.
            if (isAnswering)
            {
                return;
            }
            rotateButtonLeft.interactable = true;
            rotateButtonRight.interactable = true;
            flipButton.interactable = true;
        }

        //スキップ処理
        public override void Skip()
        {
            // A block still being dragged has its drag ended first, with a null event, before the
            // base skip runs.
            if (BlockMoveHandler.ActiveBlock() != null)
                BlockMoveHandler.ActiveBlock().GetComponent<BlockMoveHandler>().OnEndDrag(null);
            base.Skip();
        }
    }
}

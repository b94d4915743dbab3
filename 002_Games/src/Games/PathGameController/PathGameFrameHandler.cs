/*
 * Receives drops of pieces onto one frame, snaps the dragged piece to the frame and records the
 * placement in static counters shared by all frames. After each drop, SeikaiJudge compares the
 * counters with the controller's choisesNum and restFrameNum. Once every open frame is occupied,
 * it starts the controller's AddPoint or DeductPoint coroutine. Piece handlers take back a frame's
 * counts when its piece is dragged out, and the controller calls Reset before each question.
 */
using Const;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.PathGameController
{
    /// <summary>
    /// 添付位置の制御クラス
    /// </summary>
    public class PathGameFrameHandler : MonoBehaviour, IDropHandler
    {
        /// <summary>
        /// Set by a successful drop and cleared when a drag begins. The piece's OnEndDrag runs
        /// after OnDrop and snaps the piece back only while this is false.
        /// </summary>
        public static bool isAnyDropped = false;
        public static bool isAllMatched;
        /// <summary>
        /// Shared across all frames: matchedFrames counts frames holding the right piece and
        /// occuriedFrames counts frames holding any piece.
        /// </summary>
        public static int matchedFrames;
        public static int occuriedFrames;

        /// <summary>
        /// Per-frame state. nowFrameNum is the answer type this frame expects, set by the
        /// controller.
        /// </summary>
        public bool isOccupied;
        public int nowFrameNum;
        public bool isMatched;

        /// <summary>
        /// ドロップされたときの処理
        /// </summary>
        public void OnDrop(PointerEventData e)
        {
            // A frame that already holds a piece ignores the drop, which leaves isAnyDropped false
            // so the piece returns to its start.
            if (!isOccupied)
            {
                // Locks dragging while the drop is judged. SeikaiJudge releases the lock unless
                // this drop completed the board.
                PathGameController.isAnswering = true;

                PathGamePieceMoveHandler.lastDraged.position = this.transform.position;
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE, false);

                isOccupied = true;
                isAnyDropped = true;

                PathGamePieceMoveHandler gamePiece =
                    PathGamePieceMoveHandler.lastDraged.gameObject.GetComponent(typeof(PathGamePieceMoveHandler)) as
                        PathGamePieceMoveHandler;
                gamePiece.isOccupying = true;
                gamePiece.occupyingFrame = this.gameObject;

                occuriedFrames++;

                // せいかい判定
                SeikaiJudge(gamePiece);
            }
        }

        /// <summary>
        /// せいかい判定
        /// </summary>
        /// <param name="p">ピースの制御クラスへの参照</param>
        public void SeikaiJudge(PathGamePieceMoveHandler p)
        {
            // ピースのにこにゅーぢょ、添付判定
            if (p.nowPieceNum == nowFrameNum)
            {
                isMatched = true;
                matchedFrames++;
            }

            // 正解判定
            isAllMatched = (matchedFrames == PathGameController.choisesNum);

            // Judging waits until as many frames are occupied as there were open frames. Example:
            // three open frames with two matched and three occupied start DeductPoint.
            if (occuriedFrames == PathGameController.restFrameNum)
            {
                if (isAllMatched)
                {
                    // 成功
                    Debug.Log("Seikai");
                    // The coroutine is started by its name on the object tagged Controller, so
                    // these strings must match the method names AddPoint and DeductPoint.
                    GameObject.FindGameObjectWithTag("Controller").GetComponent<PathGameController>().StartCoroutine("AddPoint");
                }
                else
                {
                    // 失敗
                    Debug.Log("Huseikai");
                    GameObject.FindGameObjectWithTag("Controller").GetComponent<PathGameController>().StartCoroutine("DeductPoint");
                }
            }
            else
            {
                PathGameController.isAnswering = false;
            }
        }

        /// <summary>
        /// ピースの参照を除去
        /// </summary>
        public void Reset()
        {
            // Clears the shared counters as well as this frame's own flags. NewQuestion calls this
            // on each open frame, and repeating the shared reset has no further effect.
            isAnyDropped = false;
            isAllMatched = false;
            matchedFrames = 0;
            occuriedFrames = 0;
            isOccupied = false;
            isMatched = false;
        }
    }
}

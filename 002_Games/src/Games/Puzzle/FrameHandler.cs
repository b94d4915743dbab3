/*
 * Makes a puzzle frame a drop target for the last dragged piece. The static fields are shared by
 * every frame: each accepted drop raises occuriedFrames, and a piece whose nowPieceNum equals the
 * frame's number raises matchedFrames. Once as many frames are occupied as
 * PuzzleController.nowAnswerArray has entries, the controller found by the "Controller" tag runs
 * AddPoint if all of them matched and DeductPoint otherwise. Reset prepares a frame for a new
 * question and blocks frames whose number is not part of the answer.
 */
using Image = UnityEngine.UI.Image;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.Puzzle
{
    public class FrameHandler : MonoBehaviour, IDropHandler
    {
        /// <summary>
        /// Shared by all frames; any frame's Reset sets these back to zero or false.
        /// </summary>
        public static bool isAnyDropped = false;
        public static bool isAllMatched = false;
        public static int matchedFrames = 0;
        public static int occuriedFrames = 0;
        public bool isOccupied = false;
        public int nowFrameNum;
        public bool isMatched=false;

        public void OnDrop(PointerEventData e)
        {
            // A frame takes only one piece. The dropped piece is snapped to the frame's position
            // and told which frame it occupies.
            if (isOccupied == false) 
            {
                PuzzlePieceMoveHandler.lastDraged.transform.position = transform.position;
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE, false);
                isOccupied = true;
                isAnyDropped = true;

                var f = PuzzlePieceMoveHandler.lastDraged.gameObject.GetComponent(typeof(PuzzlePieceMoveHandler)) as PuzzlePieceMoveHandler;
                f.isOccupying = true;
                f.occupyingFrame = this.gameObject;

                occuriedFrames += 1;
                Debug.Log("Drop" + occuriedFrames);
                // While PuzzleController.isAnswering is set, the drop still counts as occupying
                // the frame but is not judged.
                if (!PuzzleController.isAnswering)
                {
                    SeikaiJudge(f);
                }
            }
        }

        public void FrameNameSet()
        {
           // Reads the number after the last '-' in the sprite name of the first Image on this
           // object or its children; for example, "frame-3" gives 3. int.Parse throws if that part
           // is not a number.
           nowFrameNum=int.Parse(gameObject.GetComponentInChildren<Image>().sprite.name.Split('-').Last());
        }

        public void SeikaiJudge(PuzzlePieceMoveHandler p)
        {
            if (p.nowPieceNum == nowFrameNum) { 
                isMatched = true;
                matchedFrames += 1;
            }
            // For example, with three answer entries the judgment runs on the third accepted drop,
            // and AddPoint is chosen only if all three drops matched.
            isAllMatched = matchedFrames == PuzzleController.nowAnswerArray.Length ? true:false;

            if (occuriedFrames == PuzzleController.nowAnswerArray.Length) 
            {
                if (isAllMatched){
                    Debug.Log("Seikai");
                    GameObject.FindGameObjectWithTag("Controller").GetComponent<PuzzleController>().StartCoroutine("AddPoint");
                }
                else {
                    Debug.Log("Huseikai");
                    GameObject.FindGameObjectWithTag("Controller").GetComponent<PuzzleController>().StartCoroutine("DeductPoint");
                } 
            }    
        }

        public void Reset()
        {
            isAnyDropped = false;
            isAllMatched = false;
            matchedFrames = 0;
            occuriedFrames = 0;
            isOccupied = false;
            isMatched = false;
            FrameNameSet();
            // Frames whose number is not in the answer are marked occupied, so OnDrop ignores them
            // and they never count toward the totals.
            if (!PuzzleController.nowAnswerArray.Contains(nowFrameNum)) 
            {
                isOccupied = true;

            }      
        }
    }
}

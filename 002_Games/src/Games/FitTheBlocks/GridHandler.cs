/*
 * Makes a board cell a drop target. While dragging is allowed, a drop snaps the active block onto
 * this cell's position and starts the controller's CheckAnswer coroutine, which it reaches through
 * the object tagged "Controller".
 */
using UnityEngine;
using UnityEngine.EventSystems;


namespace Games.FitTheBlocks
{
    // ブロックがドロップされた時にブロックの位置を合わせて、問題結果をチェックする
    
    public class GridHandler : MonoBehaviour , IDropHandler
    {

        /// <summary>
        /// Static, so one flag is shared by every cell, and a Reset on any cell clears it for all.
        /// </summary>
        public static bool isAnyDropped = false; // ブロックのどれかがドロップされたか

        // ブロックがここにドロップされた時に呼ばれる
        public void OnDrop(PointerEventData e)
        {
            if (!BlockMoveHandler.CanDrag() || BlockMoveHandler.ActiveBlock() == null)
                return;
            isAnyDropped = true;
            // ぴったり置かれたときアクティブブロックの位置……置かれたところに設定する
            BlockMoveHandler.ActiveBlock().transform.position = gameObject.transform.position;    //gameObjectはこのスクリプトをアタッチしているオブジェクトを表す
            GameObject.FindGameObjectWithTag("Controller").GetComponent<FitBlocksController>().StartCoroutine("CheckAnswer");   //	問題結果をチェックするとき
        }

        // 問題が切り替わったタイミングで
        // すべての BlockTriggerGrid で呼ぶ
        // ブロックをどれも配置してない時にブロックが
        // 消えてしまうバグ対策
        public void Reset()
        {
            isAnyDropped = false;
        }
    }
}

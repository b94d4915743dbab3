/*
 * The drag image for a light, kept under the pointer. OnEnable runs each time the controller shows
 * it, moving it to the pointer and sizing it to the controller's CellSize, and cells call
 * SetPosition during a drag. Cells also write IsHit, X and Y while hovering, so the controller
 * knows where to place the light on release.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.GhostMansion
{
    /// <summary>
    /// ライトクラス
    /// </summary>
    public class GhostMansionLight : MonoBehaviour
    {
        #region 変数

        public bool IsHit; //マスに当たっているか
        [HideInInspector] public int X; //X座標（列）
        [HideInInspector] public int Y; //Y座標（行）

        #endregion

        #region インスペクタで設定するインスタンス

        [SerializeField] private Text countText; //ライトの所持数
        [SerializeField] private RectTransform rectTransform; //コンポーネント
        [SerializeField] private RectTransform canvasRect;
        [SerializeField] private GhostMansionController controller; //コントローラー

        #endregion

        #region 関数

        /// <summary>
        /// 起動時「初めてアクティブになるとき」のみ呼ばれる
        /// </summary>
        private void Awake()
        {
            if (canvasRect == null)
            {
                // GetComponentInParent also checks the object it is called on, so this takes the
                // parent's own RectTransform.
                canvasRect = transform.parent.GetComponentInParent<RectTransform>();
            }
        }

        /// <summary>
        /// 有効化された時
        /// </summary>
        private void OnEnable()
        {
            // ポインタの位置に移動し、マスのサイズに合わせる
            SetPosition();
            rectTransform.sizeDelta = controller.CellSize;
        }

        /// <summary>
        /// イベント座標をシステム用に補正した位置にオブジェクトを設置する
        /// </summary>
        public void SetPosition()
        {
            //光をマウスに追従させるメソッドを呼ぶ
            rectTransform.localPosition = GetScreenPosition();
        }

        /// <summary>
        /// マウスの位置に光を追従させる
        /// </summary>
        private Vector2 GetScreenPosition()
        {
            Vector3 pointerScreenPosition = Input.mousePosition;
            // The pointer goes from screen to world and back to screen through the main camera,
            // then into canvasRect's local space. That result is assigned as localPosition, which
            // matches only when canvasRect is this object's parent.
            Vector3 worldPoint = Camera.main.ScreenToWorldPoint(pointerScreenPosition);

            Vector2 localPosition = Vector2.zero;

            Camera eventCamera = Camera.main;
            Vector2 viewportPoint = RectTransformUtility.WorldToScreenPoint(eventCamera, worldPoint);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, viewportPoint, eventCamera, out localPosition);

            return localPosition;
        }
        #endregion
    }
}

/*
 * One board cell whose state is whichever child object is shown: a blocking cell, a floor, a
 * sleeping or woken ghost, a light, or a lit floor, plus two wall images. The pointer handlers
 * turn input into calls on GhostMansionController. Pressing a light calls Nox, hovering over a
 * floor or lit floor records the target in the shared GhostMansionLight, and releasing calls Lumos
 * there or returns the light to stock.
 */
using UnityEngine;

namespace Games.GhostMansion
{
    /// <summary>
    /// GhostMansionゲームの要素クラス
    /// </summary>
    public class GhostMansionElement : MonoBehaviour
    {
        #region インスペクタで設定するインスタンス

        [SerializeField] private GameObject sleepImg;
        public GameObject Dead;
        public GameObject Floor;
        public GameObject Sleep;
        public GameObject Wake;
        public GameObject Light;
        public GameObject LightUp;
        public RectTransform KabeR;
        public RectTransform KabeB;
        public GameObject WakeImg;
        public Canvas Canvas;

        #endregion

        #region 変数

        /// <summary>
        /// X is the row and Y is the column given by CreateQuestionElement; Lumos and Nox use them
        /// to index their lookup arrays.
        /// </summary>
        [HideInInspector] public int X; //X座標
        [HideInInspector] public int Y; //Y座標
        [HideInInspector] public GhostMansionController controller; //質問操作クラス
        [HideInInspector] public GhostMansionLight draging; //ドラッグ

        #endregion

        #region 関数

        /// <summary>
        /// コンテンツを非表示にする
        /// </summary>
        public void HideAll()
        {
            // The walls are not touched here, so they stay shown through every state change.
            Dead.SetActive(false);
            Floor.SetActive(false);
            Sleep.SetActive(false);
            Wake.SetActive(false);
            Light.SetActive(false);
            LightUp.SetActive(false);
        }

        /// <summary>
        /// ポインタがオブジェクトに入ったとき
        /// </summary>
        public void OnPointerEnter()
        {
            //ライトドラッグ中のみ反応
            if (controller.IsActiveDraging())
            {
                // Only floors and lit floors accept a light. The target stays in the drag object
                // until OnPointerUp reads it.
                if (Floor.activeSelf || LightUp.activeSelf)
                {
                    draging.IsHit = true;
                    draging.X = X;
                    draging.Y = Y;
                }
            }
        }

        /// <summary>
        /// ポインタがオブジェクトから外れたとき
        /// </summary>
        public void OnPointerExit()
        {
            // Leaving any cell clears the target, so a release that follows no new entry counts as
            // an empty drop.
            draging.IsHit = false;
        }

        /// <summary>
        /// ポインタがオブジェクトにタッチしたとき
        /// </summary>
        public void OnPointerDown()
        {
            //ドラッグ中は実行せず、Waitingも実行しない
            if (Light.activeSelf && !controller.IsActiveDraging() && !controller.Waiting)
            {
                //ライト戻し処理
                controller.Nox(X, Y);
            }
        }

        /// <summary>
        /// ドラッグしたとき
        /// </summary>
        public void OnDrag()
        {
            //ドラック中なら移動
            if (draging.gameObject.activeSelf && controller.Waiting)
            {
                draging.SetPosition();
            }
        }

        /// <summary>
        /// ドラッグしてポインタから離したとき
        /// </summary>
        public void OnPointerUp()
        {
            //ライトのドラッグが当たって、放したとき
            if (draging.IsHit)
            {
                //ライト配置処理
                controller.Lumos(draging.X, draging.Y);

                //正答確認
                if (controller.IsAns)
                {
                    // Lumos may call Failed, which clears IsAns, so a placement that wakes a ghost
                    // is never checked.
                    controller.CheckAns();
                }
            }
            else
            {
                controller.OnDropInEmptyArea();
            }

            //戻す
            draging.IsHit = false;
        }

        /// <summary>
        /// おばけさんモーション
        /// </summary>
        public void UpMotion()
        {
            // UpMotion and DownMotion name each other as oncomplete callbacks on this object. The
            // sleeping ghost image therefore moves 0.1 up and 0.1 down, 2 seconds each way,
            // without end.
            iTween.MoveBy(sleepImg.gameObject, iTween.Hash("y", 0.1f, "time", 2f, "easeType", iTween.EaseType.easeInOutQuad, "oncomplete", "DownMotion", "oncompletetarget", gameObject));
        }

        public void DownMotion()
        {
            iTween.MoveBy(sleepImg.gameObject, iTween.Hash("y", -0.1f, "time", 2f, "easeType", iTween.EaseType.easeInOutQuad, "oncomplete", "UpMotion", "oncompletetarget", gameObject));
        }

        /// <summary>
        /// ライトが当たっているかどうか
        /// </summary>
        public bool IsIlluminated()
        {
            //基本床以外ならライトが当たっている
            return !Floor.activeSelf;
        }

        #endregion
    }
}

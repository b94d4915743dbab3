/*
 * Rotates one wall of the laser puzzle by 90 degrees per click. A click counts only when the
 * shared LaserBeamController allows it and the static isInterantive flag is set; the controller
 * resets the laser first and gets HintEmittion once the 0.5 s tween ends. Multi-touch is off while
 * this object exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.LaserBeam
{
    public class LaserBeamAnimateController : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] GameObject wall;
        public int nowAngle;
        public static bool isInterantive;

        public static LaserBeamController mainController;

        private void Awake()
        {
            Input.multiTouchEnabled = false;
            // The angle cycles 45, 135, 225, 315 and back to 45.
            nowAngle = 45;
        }

        private void OnDestroy()
        {
            Input.multiTouchEnabled = true;
        }

        private void Start()
        {
            isInterantive = true;
            // Static, so every instance shares the LaserBeamController found last.
            mainController = FindObjectOfType<LaserBeamController>().GetComponent<LaserBeamController>();
        }

        /// <summary>
        /// クリック時の処理
        /// </summary>
        void IPointerClickHandler.OnPointerClick(PointerEventData e)
        {
            if (mainController.CanClick() && isInterantive)
            {
                nowAngle = (nowAngle + 90) % 360;

                mainController.ResetLaser();
                mainController.OnClick();
                iTween.RotateTo(wall, iTween.Hash(
                    "z", nowAngle,
                    "time", 0.5f,
                    "oncomplete", "CompleteHandler",
                    "oncompletetarget", this.gameObject));
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ROTATE_WALL);
            }
        }

        void CompleteHandler()
        {
            mainController.HintEmittion();
        }

        /// <summary>
        /// ヒント用。表示状態にしてからレーザーの向きを考える時。
        /// </summary>
        public void TurnNow()
        {
            // Same step as a click but applied at once, with no tween, sound or controller calls.
            nowAngle = (nowAngle + 90) % 360;
            Vector3 wallAngle = wall.transform.localEulerAngles;
            wallAngle.z = nowAngle;
            wall.transform.localEulerAngles = wallAngle;
        }
    }
}

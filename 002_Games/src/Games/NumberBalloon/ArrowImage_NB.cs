/*
 * Starts and ends an arrow drag from one arrow button of the number-balloon game. On press, if the
 * controller is not already waiting, it sets the shared Arrow_NB's angle, shows it and puts the
 * controller into its waiting state. A release that selects no element hands the arrow back to the
 * controller, and Enabled swaps the colour objects.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Games.NumberBalloon
{
    public class ArrowImage_NB : MonoBehaviour
    {
        [SerializeField] private float rotation;
        [SerializeField] private EventTrigger eventTrigger;
        [SerializeField] private NumberBalloonController controller;
        [SerializeField] private Arrow_NB arrow;
        [SerializeField] private GameObject enableArrowColor;
        [SerializeField] private GameObject disableArrowColor;
        [SerializeField] private Image arrowImg;

        public void OnPointerDown()
        {
            // 矢印がドラッグ可能な状態かどうかをチェック
            if (!controller.IsWaiting)
            {
                // The rotation is set before activation because Arrow_NB reads it in OnEnable.
                arrow.Rotation = rotation;
                arrow.gameObject.SetActive(true);

                // 待機状態にする
                controller.IsWaiting = true;

                controller.ChangeArrowImage();

                controller.ChangeAnswerBtn();

                controller.TutorialStop();
                AudioManager.Instance.PlaySE(Const.AudioName.SE_OTHER);
            }
        }

        public void OnPointerUp()
        {
            if (!controller.IsSelectingElement())
            {
                // 空いているスロットにドロップしたら戻す
                controller.OnDropInEmptyArea();
            }
        }

        public void Enabled(bool enabled)
        {
            enableArrowColor.SetActive(enabled);
            disableArrowColor.SetActive(!enabled);
            // The trigger is switched on in both cases, so only the colour objects reflect the
            // state.
            eventTrigger.enabled = true;
        }

    }
}

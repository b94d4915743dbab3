/*
 * Button for one arrow direction. A press, when the controller has no arrow in play and arrows
 * remain, gives this element's Rotation to the shared Arrow, shows that arrow and spends one. A
 * release while no element is being selected reports a drop in an empty area to the controller.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Games.KillBalloon
{
    public class ArrowElement : MonoBehaviour
    {
        public float Rotation;

        public EventTrigger eventTrigger;

        [SerializeField]
        private KillBalloonController controller;

        [SerializeField]
        private Arrow arrow;

        [SerializeField]
        private GameObject onBg;

        [SerializeField]
        private GameObject offBg;

        [SerializeField]
        private Image arrowImg;

        public void OnPointerDown()
        {
            if (!controller.IsActiveArrow() && controller.GetArrowCount() > 0)
            {
                // Rotation is copied before SetActive, so the Arrow's OnEnable applies it.
                arrow.Rotation = Rotation;
                arrow.IsNew = true;
                arrow.gameObject.SetActive(true);
                controller.waiting = true;
                controller.EnabledArrowBtn();
                controller.EnabledGoBtn();
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_OTHER, false);
                controller.ChangeArrowCount(-1);
                controller.TutorialStop();
            }
            else
            {
                // A press that spends nothing marks the arrow as not new.
                arrow.IsNew = false;
            }
        }

        public void OnPointerUp()
        {
            Debug.Log(1111);
            if (!(controller.IsSelectingElement()))
                controller.OnDropInEmptyArea();
        }

        public void Enabled(bool enabled)
        {
            onBg.SetActive(enabled);
            offBg.SetActive(!enabled);
            eventTrigger.enabled = true;

            // The count is read from the controller only when Enabled runs. Grey shows that no
            // arrows are left, and the tint updates only on the next call.
            if (controller.GetArrowCount() <= 0)
            {
                arrowImg.color = Color.gray;
            }
            else
            {
                arrowImg.color = Color.white;
            }
        }
    }
}

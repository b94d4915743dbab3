/*
 * Turns pointer input on a UI joystick into knob placement and press/release calls on
 * SeeAboveController, which reads the knob position on each physics step. StartPlayer enables
 * input and starts a bobbing loop on the player; Disable first releases the stick through
 * OnPointerUp and then blocks input. Through the isReStart flag, a touch that began while input
 * was blocked stays ignored, drags included, until it is lifted. The blades spin on every physics
 * step, whatever the input state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Games.SeeAbove {

    public class SeeAboveJoyCon : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {

        private Vector2 m_StartPosition = Vector2.zero;

        [SerializeField]
        private Transform[] blades;

        [SerializeField]
        private GameObject player;

        [SerializeField]
        private Image joystickCircle;

        [SerializeField]
        private Image joystickKnob;

        [SerializeField]
        private Image background;

        [SerializeField]
        private Camera uiCamera;

        [SerializeField]
        private SeeAboveController controller;
        
        /// <summary>
        /// The blades advance 20 degrees per physics step.
        /// </summary>
        private const int speed = 20;
        /// <summary>
        /// Half the circle's width: the farthest the knob may sit from the centre.
        /// </summary>
        private float m_Radius;
        private float yRotation;
        /// <summary>
        /// Cleared when a press or drag arrives while input is blocked and set again on the next
        /// pointer-up, so input resumes only with a fresh touch.
        /// </summary>
        private bool isReStart = true;
        /// <summary>
        /// Direction of the next hover tween: down to −0.1, or back up to 0.
        /// </summary>
        private bool down = true;
        private bool disabled = true;

        private void FixedUpdate() {
            yRotation += speed;
            Vector3 euler = new Vector3(0, yRotation, 0);
            for(int i = 0; i < blades.Length; i++) {
                blades[i].localEulerAngles = euler;
            }
        }

        private void Start() {
            m_Radius = joystickCircle.GetComponent<RectTransform>().sizeDelta.x / 2;
        }

        /// <summary>
        /// Starts the player playing.
        /// </summary>
        public void StartPlayer() {
            disabled = false;
            Hover();
        }

        /// <summary>
        /// not available
        /// </summary>
        public void Disable() {
            // The stick is released before input is blocked, because OnPointerUp does nothing once
            // disabled is true; that method never reads data, so null is accepted.
            OnPointerUp(null);
            disabled = true;
        }

        private void Hover() {
            if(disabled) {
                return;
            }
            // Each one-second tween calls Hover again on completion, so the bobbing repeats until
            // disabled stops the chain.
            iTween.MoveTo(player, iTween.Hash("y", (down ? -0.1f : 0.0f), "time", 1, "islocal", true, "easetype", iTween.EaseType.easeInOutSine, "oncomplete", "Hover", "oncompletetarget", gameObject));
            down = !down;
        }

        /// <summary>
        ///　when clicked or touched
        /// </summary>
        /// <param name="data">Pointer event data.</param>
        public void OnPointerDown(PointerEventData data) {
            if(disabled || !isReStart) {
                isReStart = false;
                return;
            }

            Singleton<AudioManager>.Instance.StopSE();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_DRONE_01_FAST, true);

            // The knob jumps to the touch point in the background's local space.
            Vector2 local = GetLocalPosition(data.position, joystickCircle);
            joystickKnob.rectTransform.localPosition = local;
            joystickCircle.enabled = true;

            controller.OnPress();
        }

        /// <summary>
        /// when released object
        /// </summary>
        /// <param name="data">Pointer event data.</param>
        public void OnPointerUp(PointerEventData data) {
            if(disabled || !isReStart) {
                isReStart = true;
                return;
            }

            Singleton<AudioManager>.Instance.StopSE();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_DRONE_01, true);

            joystickCircle.rectTransform.localPosition = Vector3.zero;
            joystickKnob.rectTransform.localPosition = Vector3.zero;

            controller.Release();
        }

        /// <summary>
        ///　If the stick is dragging
        /// </summary>
        /// <param name="data">Pointer event data.</param>
        public void OnDrag(PointerEventData data) {
            if(disabled || !isReStart) {
                isReStart = false;
                return;
            }

            Vector2 local = GetLocalPosition(data.position, joystickKnob);
            // m_StartPosition stays zero, so this is the offset from the background's origin.
            float x = local.x - m_StartPosition.x;
            float y = local.y - m_StartPosition.y;

            // get next angle
            float angle = Mathf.Atan2(y, x);
            angle *= Mathf.Rad2Deg;

            // Inside the radius the knob follows the pointer; outside it, the knob is clamped to
            // the rim at the same angle. E.g. with radius 100, a pointer at (200, 0) puts the knob
            // at (100, 0).
            if(Vector2.Distance(local, joystickCircle.rectTransform.localPosition) <= m_Radius) {
                joystickKnob.rectTransform.localPosition = GetLocalPosition(data.position, joystickKnob);
            }
            else {
                joystickKnob.rectTransform.localPosition = new Vector2(m_StartPosition.x + m_Radius * Mathf.Cos(angle * Mathf.Deg2Rad), 
                                                          m_StartPosition.y + m_Radius * Mathf.Sin(angle * Mathf.Deg2Rad));
            }

            joystickKnob.enabled = true;
        }

        /// <summary>
        /// Gets the local position in the screen.   
        /// </summary>
        /// <returns>The local position.</returns>
        /// <param name="screenPosition">Screen position.</param>
        /// <param name="image">Image.</param>
        private Vector2 GetLocalPosition(Vector2 screenPosition, Image image) {
            Vector2 result = Vector2.zero;
            // Converts the screen point into the background rect's local space through uiCamera.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(background.rectTransform,screenPosition, uiCamera, out result);
            return result;
        }
    }
}

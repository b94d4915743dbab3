/*
 * Keeps a UI arrow under the pointer while it is active. It positions the arrow on enable and
 * every frame, and applies its z-angle once on enable.
 */
using UnityEngine;

namespace Games.NumberBalloon
{
    public class Arrow_NB : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private RectTransform canvasRect;

        /// <summary>
        /// Angle in degrees about the z axis.
        /// </summary>
        public float Rotation;

        private void Awake()
        {
            if (canvasRect == null)
            {
                // GetComponentInParent also checks the object it is called on, so the lookup
                // starts at the parent to skip the arrow's own RectTransform.
                canvasRect = transform.parent.GetComponentInParent<RectTransform>();
            }
        }

        /// <summary>
        /// Rotation is read only here, so changing it while the arrow is shown has no effect until
        /// the arrow is enabled again.
        /// </summary>
        private void OnEnable()
        {
            SetPosition();
            SetRotation();
        }

        private void Update()
        {
            SetPosition();
        }

        private void SetPosition()
        {
            rectTransform.localPosition = GetScreenPosition();
        }

        /// <summary>
        /// The mouse point goes through the main camera into world space, back to a screen point,
        /// and then into canvasRect's local space. That value becomes localPosition, so it lands
        /// under the pointer when canvasRect is the arrow's parent.
        /// </summary>
        private Vector2 GetScreenPosition()
        {
            Vector3 position = Input.mousePosition;
            Vector3 worldPosition = Camera.main.ScreenToWorldPoint(position);
            Vector2 outPosition = Vector2.zero;
            var cam = Camera.main;
            var screenPos = RectTransformUtility.WorldToScreenPoint(cam, worldPosition);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPos, cam, out outPosition);

            return outPosition;
        }

        private void SetRotation()
        {
            transform.rotation = Quaternion.Euler(0f, 0f, Rotation);
        }

    }
}

/*
 * Makes a UI arrow follow the pointer. Each frame the mouse position is converted to a point in
 * canvasRect's local space and written to the arrow's RectTransform, while the z rotation from
 * Rotation is applied only when the object becomes enabled.
 */
using UnityEngine;

namespace Games.KillBalloon
{
    public class Arrow : MonoBehaviour
    {
        public float Rotation;

        /// <summary>
        /// Set true by ArrowElement when a press spends an arrow, and false when a press spends
        /// none.
        /// </summary>
        public bool IsNew;

        [SerializeField]
        private RectTransform rectTransform;

        [SerializeField]
        private RectTransform canvasRect;

        private void Awake()
        {
            if (canvasRect == null)
            {
                // GetComponentInParent also searches the object it is called on, so the lookup
                // starts at the parent to skip the arrow's own RectTransform.
                canvasRect = this.transform.parent.GetComponentInParent<RectTransform>();
            }
        }

        private void OnEnable()
        {
            SetPosition();
            // Rotation is read only here, so a value changed while the arrow is active takes
            // effect on the next enable.
            SetRotation();
        }

        private void Update()
        {
            SetPosition();
        }

        private void SetPosition()
        {
            // ===== マウスの位置を、画面の座標の基で取る =====
            Vector3 mousePos = Input.mousePosition;
            // The mouse point goes from screen to world and back with the same camera, then into
            // canvasRect's space. When Awake fills canvasRect, it is the nearest RectTransform
            // from the parent upward, which matches the parent space that localPosition uses.
            Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(mousePos);

            Vector2 pos = Vector2.zero;
            Camera cam = Camera.main;
            Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(cam, mouseWorldPos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPosition, cam, out pos);

            rectTransform.localPosition = pos;
        }

        /// <summary>
        /// Same conversion as SetPosition, but it returns the canvas-local point instead of moving
        /// the arrow.
        /// </summary>
        private Vector2 GetScreenPosition()
        {
            // ===== マウスの位置を、画面の座標の基で取る =====
            Vector3 mousePos = Input.mousePosition;
            Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(mousePos);

            Vector2 pos = Vector2.zero;
            Camera cam = Camera.main;
            Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(cam, mouseWorldPos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPosition, cam, out pos);
            return pos;
        }

        private void SetRotation()
        {
            this.transform.rotation = Quaternion.Euler(0f, 0f, Rotation);
        }

        public bool IsElementRaycastHit()
        {
            Vector2 screenPos = GetScreenPosition();
            Debug.Log(Physics2D.Raycast(screenPos, -Vector2.up).collider);
            Debug.Log(GetScreenPosition());

            return false;
        }
    }
}

using UnityEngine;
using DG.Tweening;

namespace Games.SuperKillBalloonKaizen
{
	/// <summary>
	/// Drag preview for a bomb: while enabled it follows the pointer every frame, mapped into the
	/// local space of canvasRect.
	/// </summary>
	public class Bomb : MonoBehaviour
	{
		public bool IsNew = false;
		[SerializeField] private RectTransform rectTransform;
		[SerializeField] private RectTransform canvasRect;

		private void Awake()
		{
			// GetComponentInParent also searches the object it is called on, so without an
			// assigned canvasRect the lookup starts at the parent to skip the bomb's own
			// RectTransform.
			if (canvasRect == null)
			{
				canvasRect = transform.parent.GetComponentInParent<RectTransform>();
			}
		}

		/// <summary>
		/// Snapping on enable keeps the bomb from showing one frame at its old spot before the
		/// first Update.
		/// </summary>
		private void OnEnable()
		{
			SetPosition();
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
		/// Converts screen to world and back to screen with Camera.main, then into canvasRect's
		/// local space; the result is a canvas-local position.
		/// </summary>
		private Vector2 GetScreenPosition()
		{
			Vector3 mousePos = Input.mousePosition;
			Vector3 worldPos = Camera.main.ScreenToWorldPoint(mousePos);
			Vector2 localPos = Vector2.zero;
			Camera camera = Camera.main;
			Vector2 pos = RectTransformUtility.WorldToScreenPoint(camera, worldPos);
			RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, pos, camera, out localPos);
			return localPos;
		}

		public bool IsElementRaycastHit()
		{
			Vector2 worldPos = GetScreenPosition();
			Debug.Log(Physics2D.Raycast(worldPos, -Vector2.up).collider);
			Debug.Log(GetScreenPosition());
			return false;
		}
	}
}

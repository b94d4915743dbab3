/*
 * Keeps a UI arrow under the pointer. On enable and every frame it converts the mouse position
 * into a local point of canvasRect and uses it as its local position. Rotation is applied as a z
 * angle only in OnEnable, so a later change to it shows only after the arrow is reactivated.
 * ArrowElement and BalloonElement set Rotation and IsNew before activating it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace Games.SuperKillBalloonKaizen
{
	public class Arrow : MonoBehaviour {
		/*--Public param--*/
        public float Rotation;
        public bool IsNew;

		/*--SerializeField--*/
		[SerializeField] RectTransform rectTransform;
		[SerializeField] RectTransform canvasRect;

		private void Awake(){
        	if (canvasRect == null) {
	            // With no canvas assigned, it searches upward starting from the parent.
	            canvasRect = transform.parent.GetComponentInParent<RectTransform>();
	        }
		}
		private void OnEnable(){
			SetPosition();
			SetRotation();
		}

		void Update(){
			SetPosition();
		}

		void SetPosition(){
			rectTransform.localPosition = GetScreenPosition();
		}

		Vector2 GetScreenPosition(){
			//　スクリーン座標をワールド座標に変換
			Vector3 screenPos = Input.mousePosition;
			Vector3 worldPos = Camera.main.ScreenToWorldPoint(screenPos);
			// ワールド座標をスクリーン座標へ変換
			Vector2 pos = Vector2.zero;
			var cam = Camera.main;
			var position = RectTransformUtility.WorldToScreenPoint(cam, worldPos);
			// スクリーン座標をローカル座標に変換
			RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, position, cam, out pos);
			return pos;
		}

		void SetRotation(){
			transform.rotation = Quaternion.Euler(0,0,Rotation);
		}

        public bool IsElementRaycastHit()
        {
            Vector2 direction = GetScreenPosition();
            Debug.Log(Physics2D.Raycast(direction, -Vector2.up).collider);
            Debug.Log(GetScreenPosition());
            bool isRaycast = false;

            return isRaycast;
        }
    }
}

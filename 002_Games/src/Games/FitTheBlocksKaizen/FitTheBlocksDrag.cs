using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.FitTheBlocksKaizen
{
	public class FitTheBlocksDrag : MonoBehaviour,
		IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[SerializeField]
		private Camera mainCamera;
		[SerializeField]
		private CanvasGroup canvasGroup;
		private Transform activeBlock;
		private RectTransform originParentRect;
		private Vector3 originPosition;
		private FitTheBlocksController mainController; // this controller manages values and move, create this object
		public bool isFit;
		
		private void Start()
		{
			// The original parent is recorded once, so later drags return the block to this space
			// even after a correct drop moved it.
			originParentRect = transform.parent.GetComponent<RectTransform>();
		}

		public void SetMainController(FitTheBlocksController mainController)
		{
			this.mainController = mainController;
		}

		// ActiveBlock is a block which cursor exists on this block
		// but it's invisible to user
		// it's a part for computing fitting
		public void SetActiveChild(Transform block)
		{
			activeBlock = block;
		}
		public Transform GetActiveChild()
		{
			return activeBlock;
		}

		public void OnBeginDrag(PointerEventData e)
		{
			// To block user to drag when it animates or other situation
			if (mainController.IsAnswering())
			{
				return;
			}

			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE, false);
			transform.SetParent(originParentRect);
			// https://docs.unity3d.com/ja/current/Manual/script-CanvasGroup.html
			canvasGroup.blocksRaycasts = false;
			canvasGroup.alpha = 0.5f;
		}

		public void OnDrag(PointerEventData e)
		{
			// To block user to drag when it animates or other situation
			if (mainController.IsAnswering())
			{
				return;
			}

			// https://docs.unity3d.com/ja/2018.4/ScriptReference/RectTransformUtility.ScreenPointToLocalPointInRectangle.html
			Vector2 pos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				originParentRect, e.position, mainCamera, out pos);
			// it changes value of local position
			// Calculation of Vector2 pos - GetActiveChildPosition()
			// is rotate the ActiveChild position
			// To push back from the difference of pos and  block's position
			// where user clicked
			transform.localPosition = pos - (Vector2)GetActiveChildPosition();
		}
		public void OnEndDrag(PointerEventData e)
		{
			// A failed drop snaps the shape back to the start place; a fitted one stays on the
			// board.
			if (!isFit)
			{
				transform.localPosition = Vector3.zero;
			}
			//https://docs.unity3d.com/ja/current/Manual/script-CanvasGroup.html
			canvasGroup.blocksRaycasts = true;
			canvasGroup.alpha = 1f;
		}

		public Vector3 GetActiveChildPosition()
		{
			// Calculation of Quaternion q * v 
			// means rotate block
			Quaternion q = Quaternion.Euler(0, transform.localEulerAngles.y, transform.localEulerAngles.z); 
			
			// Calculation of Vector3.Scale(Vector3 a, Vector3 b) means return new Vector with 
			// ( a.x*b.x, a.y*b.y, a.z*b.z ) 
			// ref : https://docs.unity3d.com/ja/current/ScriptReference/Vector3.Scale.html
			return Vector3.Scale(q * activeBlock.localPosition, transform.localScale);
		}
	}
}

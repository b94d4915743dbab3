/*
 * Gives a button press feedback. Pointer down scales the icon to 1.1 and shows the shadow, if one
 * is set. Exit or click sets the scale back to 1 and hides the shadow. A click plays a sound and
 * fires OnPointerClickFinished one frame later, unless it comes too soon after the last one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Monster.HTTP;
using LitJson;
using Monster.Utils;

namespace Monster.Map
{
	public class ShadowButton : MonoBehaviour, IPointerExitHandler, IPointerDownHandler, IPointerClickHandler
	{

[SerializeField]
		private RectTransform icon;

		[SerializeField]
		private GameObject	 shadow;

		public UnityEvent OnPointerClickFinished = new UnityEvent();

		private float oldClickTime = 0;

		public void OnPointerClick( PointerEventData eventData )
		{
			
AudioManager.Instance.PlaySE( Const.AudioName.SE_MONSTER_SELECT );
			this.PlayAnimation();
		}

		public void OnPointerExit( PointerEventData eventData )
		{
			icon.localScale = new Vector3( 1.0f, 1.0f, 1.0f );

			if ( shadow != null )
			{
				this.shadow.SetActive( false );
			}
		}

		public void OnPointerDown( PointerEventData eventData )
		{
			icon.localScale = new Vector3( 1.1f, 1.1f, 1.0f );

			if ( shadow != null )
			{
				this.shadow.SetActive( true );
			}
		}

		private void PlayAnimation()
		{
			icon.localScale = new Vector3( 1.0f, 1.0f, 1.0f );

			if ( shadow != null )
			{
				this.shadow.SetActive( false );
			}

			StartCoroutine( this.InvokeEvent() );
		}

		private IEnumerator InvokeEvent()
		{
			yield return null;

			float newClickTime = Time.realtimeSinceStartup;

			// Events closer than 0.1 s are dropped. If the last one fired at 5.00 s, a click at
			// 5.05 s is ignored, while one at 5.20 s fires and becomes the new reference.
			if ( 0.1f < ( newClickTime - oldClickTime ) )
			{
				this.oldClickTime = newClickTime;

				this.OnPointerClickFinished.Invoke();
			}
		}
	}
}

/*
 * Turns a held pointer into repeated onPress events. Pointer down fires once, and Update then
 * repeats the event every intervalAction seconds while the pointer stays pressed. Exit, click or
 * an app pause fire onRelease; Disable stops the repeats without firing onRelease.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Games.CoinMazeBattle
{
	public class CoinMazeBattleLongPressButton : MonoBehaviour, IPointerDownHandler, IPointerExitHandler, IPointerClickHandler
	{
		private bool disabled;

		[SerializeField]
		private GameObject selectedButton;
		[SerializeField]
		private GameObject disabledButton;

		[SerializeField]
		private UnityEvent onPress = new UnityEvent();
		[SerializeField]
		private UnityEvent onRelease = new UnityEvent();
		[SerializeField]
		private float intervalAction = 0.2f;

		private bool pressed;
		private bool stopPointClick;
		private float startTime;
		private float nextTime;

		private void Start()
		{
		}

		private void Update()
		{
			if (disabled) {
				return;
			}

			// The repeats are timed by unscaled real time, so they keep firing when timeScale is
			// zero.
			if (!pressed || nextTime >= Time.realtimeSinceStartup) {
				return;
			}

			onPress.Invoke();
			nextTime = Time.realtimeSinceStartup + intervalAction;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			OnPointerExit (eventData);
		}

		public void OnPointerDown(PointerEventData eventData)
		{	
			if (disabled) {
				return;
			}

			if (!pressed) {
				selectedButton.SetActive (true);
			}
				
			pressed = true;
			onPress.Invoke();
			nextTime = Time.realtimeSinceStartup + intervalAction;
			startTime = nextTime;

			stopPointClick = false;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (disabled) {
				return;
			}

			if (pressed) {
				selectedButton.SetActive (false);
			}

			onRelease.Invoke();
			pressed = false;
			// startTime equals the first scheduled repeat, so the difference is the repeat time
			// that has built up. One 0.2 s repeat is enough to make this true.
			stopPointClick = nextTime - startTime > 0.1;
		}

		private void OnApplicationPause(bool pauseStatus)
		{
			if(pauseStatus) {
				OnPointerExit(null);
			}
		}

		public void Reset() {
			disabled = false;
			selectedButton.SetActive (false);
			disabledButton.SetActive (false);
		}

		public void Disable(){
			disabled = true;
			pressed = false;
			stopPointClick = nextTime - startTime > 0.1;
			selectedButton.SetActive (false);
			disabledButton.SetActive (true);
		}
	}
}

/*
 * Drives the battle intro: public hooks forward the end of the ready and countdown animations to
 * callbacks registered beforehand, play the countdown sound, and slide two curtain images apart.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Core.Boss
{
	public class StartAnimation : MonoBehaviour
	{
		public Animator Anim;
		[SerializeField]
		public Image leftCurtainImage;
		[SerializeField]
		public Image rightCurtainImage;

		private UnityAction onReadyAnimationEndedCallback;
		private UnityAction onCountdownAnimationEndedCallback;

		public void SetReadyAnimationEndedCallback(UnityAction callback)
		{
			this.onReadyAnimationEndedCallback = callback;
		}

		public void SetCountdownAnimationEndedCallback(UnityAction callback)
		{
			this.onCountdownAnimationEndedCallback = callback;
		}

		public void OnReadyAnimationEnded()
		{
			// A hook fired before its setter was called does nothing.
			if (onReadyAnimationEndedCallback != null)
			{
				onReadyAnimationEndedCallback.Invoke();
			}
		}

		public void OnCountdownAnimationEnded()
		{
			if (onCountdownAnimationEndedCallback != null)
			{
				onCountdownAnimationEndedCallback.Invoke();
			}
		}

		public void PlayCountdownSE()
		{
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_COUNTDOWN);
		}

		public void SetActiveCurtains(bool active)
		{
			this.leftCurtainImage.gameObject.SetActive(active);
			this.rightCurtainImage.gameObject.SetActive(active);
		}

		public void OpenCurtains()
		{
			iTween.MoveTo(this.leftCurtainImage.gameObject, iTween.Hash("x", -1169f, "time", 1f, "easetype", iTween.EaseType.easeOutExpo));
			// Both curtains move for one second, but only this tween names a completion handler;
			// iTween finds it by name on this object and it hides both curtains, so renaming
			// OnCompletedOpenCurtains stops that.
			iTween.MoveTo(this.rightCurtainImage.gameObject, iTween.Hash("x", 1169f, "time", 1f, "easetype", iTween.EaseType.easeOutExpo, "oncomplete", "OnCompletedOpenCurtains", "oncompletetarget", this.gameObject));
		}

		private void OnCompletedOpenCurtains()
		{
			this.SetActiveCurtains(false);
		}
	}
}

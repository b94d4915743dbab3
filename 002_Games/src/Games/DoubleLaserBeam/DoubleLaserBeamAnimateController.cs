/*
 * Rotates a wall a quarter turn per click: when clicks are allowed it advances nowAngle, has the
 * laser controller reset and record the click, tweens the wall to the new angle with a sound, and
 * calls HintEmittion once the tween ends. isInteractive and mainController are static, so every
 * instance shares them, and multi-touch is off while an instance exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;


namespace Games.DoubleLaserBeam
{
	public class DoubleLaserBeamAnimateController : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField]
		private GameObject wall;
		public int nowAngle;
		public static bool isInteractive;
		public static DoubleLaserBeamController mainController;
		public bool isTutorialInteractive;

		// Use this for initialization
		void Awake ()
		{
			Input.multiTouchEnabled	= false;
			nowAngle = 45;
			isInteractive = true;
			isTutorialInteractive = false;
		}

		void OnDestroy()
		{
			Input.multiTouchEnabled = true;
		}

		// Use this for initialization
		void Start ()
		{
			mainController = FindObjectOfType<DoubleLaserBeamController>().GetComponent<DoubleLaserBeamController>();
		}

		void IPointerClickHandler.OnPointerClick (PointerEventData e)
		{
			if (isInteractive || isTutorialInteractive) {
				// Angles step 45, 135, 225, 315, then back to 45.
				nowAngle = (nowAngle + 90) % 360;
				mainController.ResetLaser ();
				mainController.OnClick();
				// iTween calls CompleteHandler by name on this object when the 0.5 second turn
				// ends.
				iTween.RotateTo(wall, iTween.Hash(
					"z", nowAngle, "time",0.5f,
					"oncomplete", "CompleteHandler", "oncompletetarget", gameObject));
				Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ROTATE_WALL, false);
			}
		}

		private void CompleteHandler ()
		{
			mainController.HintEmittion ();
		}

		/// <summary>
		/// Turns instantly, with no tween, sound or controller calls.
		/// </summary>
		public void TurnNow()
		{
			this.nowAngle = (this.nowAngle + 90) % 360;
			Vector3 angle = wall.transform.localEulerAngles;
			angle.z = this.nowAngle;
			wall.transform.localEulerAngles = angle;
		}
	}
}

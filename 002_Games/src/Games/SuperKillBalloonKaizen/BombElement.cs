/*
 * Handles presses on the bomb button. On press, if no bomb is being held and some remain, it shows
 * the shared Bomb object, sets the controller's waiting flag, refreshes the buttons and spends one
 * bomb. On release with nothing placed on the board, the controller refunds it. Enabled swaps the
 * on and off backgrounds and tints the icon.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Games.SuperKillBalloonKaizen
{
	public class BombElement : MonoBehaviour
	{
		public EventTrigger eventTrigger;
		[SerializeField] private SuperKillBalloonController controller;
		[SerializeField] private Bomb bomb;
		[SerializeField] private GameObject onBg;
		[SerializeField] private GameObject offBg;
		[SerializeField] private Image bombImg;

		public void OnPointerDown()
		{
			if (!controller.IsActiveBomb() && controller.GetBombCount() > 0)
			{
				bomb.IsNew = true;
				bomb.gameObject.SetActive(true);
				// Waiting is set before the refresh calls, so EnabledBombBtn and EnabledGoBtn both
				// come out disabled.
				controller.waiting = true;
				controller.EnabledBombBtn();
				controller.EnabledGoBtn();
				Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_OTHER);
				controller.ChangeBombCount(-1);
			}
			else
			{
				bomb.IsNew = false;
			}
		}

		public void OnPointerUp()
		{
			if (!controller.IsSelectingElement())
			{
				controller.OnDropInEmptyArea();
			}
		}

		public void Enabled(bool enabled)
		{
			onBg.SetActive(enabled);
			offBg.SetActive(!enabled);
			eventTrigger.enabled = true;
			if (enabled)
			{
				bombImg.color = Color.white;
			}
			else
			{
				bombImg.color = Color.gray;
			}
		}
	}
}

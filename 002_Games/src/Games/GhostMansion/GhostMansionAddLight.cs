/*
 * Lets the player drag a new light from a limited supply. A press takes one light and sets Waiting
 * only when no drag is active, lights remain and nothing is pending; a release either lights the
 * hit position or reports an empty drop.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Games.GhostMansion
{
	public class GhostMansionAddLight : MonoBehaviour
	{
		[SerializeField]
		private GhostMansionController controller;
		[SerializeField]
		private GhostMansionLight draging;
		[SerializeField]
		private Image lightImg;

		public void OnPointerDown()
		{
			if(!controller.IsActiveDraging() && controller.GetLightCount() > 0 && !controller.Waiting) {
				draging.gameObject.SetActive(true);
				controller.ChangeLightCount(-1);
				controller.EnabledLightBtn();
				controller.Waiting = true;
			}
		}

		public void OnDrag()
		{
			if(!draging.gameObject.activeSelf || !controller.Waiting) {
				return ;
			}
			draging.SetPosition();
		}
		
		public void OnPointerUp()
		{
			if(draging.IsHit) {
				controller.Lumos(draging.X,draging.Y);
				if(controller.IsAns) {
					controller.CheckAns();
				}
			}else{
				controller.OnDropInEmptyArea();
			}
			draging.IsHit = false;
		
		}
	}
}

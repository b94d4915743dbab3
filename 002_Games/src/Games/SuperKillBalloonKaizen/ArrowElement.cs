/*
 * A palette button for taking a new arrow. A press while no arrow is held and arrows remain loads
 * the shared floating Arrow with this button's Rotation, marks it new, sets controller.waiting,
 * refreshes the buttons and takes one from the count. A release off any cell goes to the
 * controller's empty-area handler. Enabled swaps the on and off backgrounds and tints the icon.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Const;

namespace Games.SuperKillBalloonKaizen
{
	public class ArrowElement : MonoBehaviour {
		/*--Public param--*/
		public float Rotation;
		public UnityEngine.EventSystems.EventTrigger eventTrigger;
		/*--Private param--*/
		[SerializeField] SuperKillBalloonController controller;
		[SerializeField] Arrow arrow;
		[SerializeField] GameObject onBg;
		[SerializeField] GameObject offBg;
		[SerializeField] Image arrowImg;

		public void OnPointerDown(){
			if(!controller.IsActiveArrow() && controller.GetArrowCount() > 0) {
		        //仮想の矢印を出現
				arrow.Rotation = Rotation;
                arrow.IsNew = true;
                arrow.gameObject.SetActive(true);

                controller.waiting = true;
                
                controller.EnabledArrowBtn();
                controller.EnabledGoBtn();
                Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_OTHER);
                // The count drops at pickup; BalloonElement.OnDrop returns it when the arrow lands
                // on a blocked cell or replaces another item.
                controller.ChangeArrowCount(-1);
                controller.TutorialStop();
			} else {
				arrow.IsNew = false;
			}
		}

		public void OnPointerUp() 
		{
			if (!controller.IsSelectingElement()) {
	           	controller.OnDropInEmptyArea();
			}
	    }

	    public void Enabled(bool enabled){
	    	onBg.SetActive(enabled);
	    	offBg.SetActive(!enabled);
	    	eventTrigger.enabled = true;
	    	if(enabled){
	    		arrowImg.color = Color.white;
	    	}else{
	    		arrowImg.color = Color.gray;
	    	}
	    }
    }
}

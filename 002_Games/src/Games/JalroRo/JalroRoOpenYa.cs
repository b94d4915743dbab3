/*
 * Toggles the Base object on or off at each clickUI call, with a brief iTween punch-scale on this
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.JalroRo
{
	public class JalroRoOpenYa : MonoBehaviour {

		[SerializeField]
		GameObject Base;

		public void clickUI()
		{
			iTween.PunchScale(gameObject, iTween.Hash("x", 0.3f, "y", 0.3f, "time",0.5));
			if(Base.activeSelf){
				Base.SetActive(false);
			}else{
				Base.SetActive(true);
			}
		}
	}

}

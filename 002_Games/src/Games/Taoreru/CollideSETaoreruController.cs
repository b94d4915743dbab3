/*
 * Plays the floor-impact sound whenever a collider tagged "Block" enters this trigger.
 */
using UnityEngine;

namespace Games.Taoreru
{
	public class CollideSETaoreruController : MonoBehaviour
	{
		private void OnTriggerEnter(Collider col) {
			var tag = col.tag;
			if (tag == "Block")
			{ 
				Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ATTACK_FLOOR);
			}
		}
	}
}

/*
 * Swaps an entering object named "balloon" to its broken sprite and plays a sound; Shoot pushes
 * this object's Rigidbody2D along its local right axis with force 900.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.IcLeftBalloon
{
	public class anaAction : MonoBehaviour
	{
		private void OnTriggerEnter2D(Collider2D other)
		{
			if (other.name == "balloon")
			{
				other.GetComponent<Image>().sprite = Resources.Load<Sprite>(Const.DirPath.GAMEASSETS_DIR_PATH + "icLeftballoon/sprites/baloon_break");
				Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_BALLOON);
			}
		}

		public void Shoot()
		{
			GetComponent<Rigidbody2D>().AddForce(base.transform.right * 900f);
		}
	}
}

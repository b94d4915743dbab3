/*
 * Trigger reactions for the object this sits on. A collider named "balloon" gets a sprite loaded
 * from Resources and a sound, and one named "iwa" deactivates this object and plays a sound. Shoot
 * pushes it along its local right axis.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.JalroRo{
    public class JalroRoAnaAction : MonoBehaviour
    {

        private void OnTriggerEnter2D(Collider2D other)
        {
			if (other.name == "balloon") {
				other.GetComponent<Image> ().sprite = Resources.Load<Sprite> (Const.DirPath.GAMEASSETS_DIR_PATH + "JalroRo/Sprites/baloon_break");
				Singleton<AudioManager>.Instance.PlaySE (Const.AudioName.SE_BALLOON, false);
			}
			if (other.name == "iwa") {
				this.gameObject.SetActive (false);
				Singleton<AudioManager> .Instance.PlaySE (Const.AudioName.SE_STONE, false);
			}
			
        }
		/**矢印発射メソッド**/
        public  void Shoot()
        {
			// AddForce defaults to ForceMode2D.Force, so this one call applies a single
			// physics-step push of 900.
			GetComponent<Rigidbody2D>().AddForce(transform.right * 900);
        }
    }
}

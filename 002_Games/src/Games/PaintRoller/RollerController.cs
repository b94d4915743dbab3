/*
 * Controls one roller: its hit limit and number image, its response to collisions, and a two-step
 * launch. Each trigger hit lowers the limit, counts a hit and spawns a rising, fading popup
 * showing the running total. When the limit reaches zero, the roller turns transparent and stops.
 * Shoot gives a small push one way and, 0.3 s later, a much larger push the opposite way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.PaintRoller
{
    public class RollerController : MonoBehaviour
    {
		[SerializeField]
		private Image numberImage;

		public GameObject textAnimatior;

		bool noLimit = false;
		int killingPower;
		int kills = 0;

		/// <summary>
		/// A limit of 0 hides the number and marks the roller unlimited, so its collisions are
		/// ignored entirely. Otherwise the number image is set upright in world space so it does
		/// not turn with the roller.
		/// </summary>
		public void SetKillingPower(int i, Sprite sprite){
			if (i != 0) {
				this.numberImage.sprite = sprite;
				this.numberImage.transform.eulerAngles = new Vector3 (0, 0, 0);
				killingPower = i;

			} else {
				this.numberImage.gameObject.SetActive(false);
				noLimit = true;
			}
		}

		private void OnTriggerEnter(Collider col){
			if (PaintRollerController.loading || noLimit) {
				return;
			}
			killingPower--;
			kills++;
			if (killingPower <= 0) {
				this.gameObject.GetComponent<Image> ().color = new Color32 (0, 0, 0, 0);
				this.gameObject.GetComponent<Rigidbody> ().velocity = Vector3.zero;
				this.numberImage.gameObject.SetActive (false);
			}
			GameObject newGameObject = Instantiate (textAnimatior);
			newGameObject.transform.parent = col.transform.parent;
			newGameObject.transform.localScale = new Vector3 (1, 1, 1);
			newGameObject.transform.position = col.transform.position;
			newGameObject.GetComponent<Text> ().text = kills.ToString();
			StartCoroutine (MoveAndDestroy (newGameObject));
		}

		/// <summary>
		/// Moves the popup up 0.2 units while fading it over 0.4 s, then destroys it at 0.6 s.
		/// </summary>
		IEnumerator MoveAndDestroy(GameObject animator){
			iTween.MoveBy(animator, new Vector3(0f, 0.2f, 0f), 0.4f);
			iTween.ColorTo (animator, new Color (255, 255, 255, 0), 0.4f);

			yield return new WaitForSeconds (0.6f);
			Destroy (animator);
		}

		/// <summary>
		/// 0.017453292 converts degrees to radians. The angles z - 270 and z - 90 are opposite, so
		/// for z = 180 the first force is 60 along -y and the later one 1000 along +y.
		/// </summary>
		public void Shoot(){
			double rad = (transform.eulerAngles.z - 270) * 0.017453292f;
			float momentX = (float)System.Math.Cos(rad);
			float momentY = (float)System.Math.Sin(rad);
			Vector3 moment = new Vector3 (momentX, momentY, 0) * 60;
			gameObject.GetComponent<Rigidbody> ().AddForce (moment);
			StartCoroutine (this.WaitThenShoot());
		}

		IEnumerator WaitThenShoot(){
			yield return new WaitForSeconds(0.3f);
			double rad = (transform.eulerAngles.z - 90) * 0.017453292f;
			float momentX = (float)System.Math.Cos(rad);
			float momentY = (float)System.Math.Sin(rad);
			Vector3 moment = new Vector3 (momentX, momentY, 0) * 1000;
			gameObject.GetComponent<Rigidbody> ().AddForce (moment);
			Singleton<AudioManager>.Instance.PlaySE (Const.AudioName.SE_ARROW, false);
		}

		/// <summary>
		/// Doubles the number image's scale over 0.3 s, then shrinks it back; unlimited rollers
		/// skip this.
		/// </summary>
		public IEnumerator AnimateNumber(){
			if (this.noLimit) {
				yield break;
			}
			var text = this.numberImage.gameObject;
			var scale = text.transform.localScale;
			iTween.ScaleTo(text, scale * 2f, 0.3f);
			yield return new WaitForSeconds(0.3f);
			iTween.ScaleTo(text, scale, 0.3f);
		}
    }
}

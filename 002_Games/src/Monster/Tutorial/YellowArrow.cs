/*
 * Bobs the arrow forever while enabled: about 50 units down, then 50 back up, at 80 units per
 * second, one step per fixed update, starting from wherever it sits when enabled.
 */
using System.Collections;
using UnityEngine;

namespace Monster.Tutorial
{
	public class YellowArrow : MonoBehaviour
	{
		private void OnEnable()
		{
			StartCoroutine(Animate());
		}

		private IEnumerator Animate()
		{
			Vector3 pos = transform.localPosition;
			float y = 0f, start = pos.y;
			while (true) {
				y = 0f;
				start = pos.y;
				while (y > -50f) {
					y -= Time.deltaTime * 80f;
					pos.y = start + y;
					transform.localPosition = pos;
					yield return new WaitForFixedUpdate();
				}
				y = 0f;
				start = pos.y;
				while (y < 50f) {
					y += Time.deltaTime * 80f;
					pos.y = start + y;
					transform.localPosition = pos;
					yield return new WaitForFixedUpdate();
				}
			}
		}
	}
}

/*
 * Loops a loading animation: seven letter transforms hop to y = 15 one after another for 0.16 s
 * each, the dino jumps in step with the fourth letter, and the row then rests for one second
 * before repeating.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BossBattle
{
	public class LoadingBattle : MonoBehaviour
	{
		[SerializeField]
		private Transform[] letters;
		[SerializeField]
		private Transform dino;

		private void OnEnable()
		{
			StartCoroutine(Animate());
		}

		private IEnumerator Animate()
		{
			Vector3 dinoUp = new Vector3(0, 49, 0);
			Vector3 dinoDown = new Vector3(0, 34, 0);
			// Letters are reset to y = 0 first so every restart on enable begins flat; at least
			// seven letters must be assigned.
			for (int a = 0; a < 7; ++a) {
				Vector3 temp = letters[a].localPosition;
				temp.y = 0;
				letters[a].localPosition = temp;
			}
			dino.localPosition = dinoDown;
			while (true) {
				for (int a = 0; a < 7; ++a) {
					Vector3 temp = letters[a].localPosition;
					temp.y = 15;
					letters[a].localPosition = temp;
					if (a == 3) {
						dino.localPosition = dinoUp;
					}
					yield return new WaitForSeconds(0.16f);
					temp.y = 0;
					letters[a].localPosition = temp;
					if (a == 3) {
						dino.localPosition = dinoDown;
					}
				}
				yield return new WaitForSeconds(1f);
			}
		}
	}
}

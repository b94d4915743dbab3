/*
 * Paints a question-area block once: the first trigger collision after loading swaps in the
 * coloured sprite and plays a sound. Later collisions, blocks outside the question area and
 * collisions during loading are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.PaintRoller
{
    public class BlockController : IGameController
    {
        public Sprite coloredImage;
		public bool isQuestion;

		bool isPainted = false;

        private void OnTriggerEnter(Collider col){
			if (PaintRollerController.loading || !isQuestion) {
				return;
			}

			if (!isPainted) {
				StartCoroutine (PaintBlock ());
			}
			isPainted = true;
		}

		private IEnumerator PaintBlock(){
            this.gameObject.GetComponent<Image>().sprite = coloredImage;
			Singleton<AudioManager>.Instance.PlaySE (Const.AudioName.SE_PIECE, false);
			yield return new WaitForSeconds(0.3f);
		}
    }
}

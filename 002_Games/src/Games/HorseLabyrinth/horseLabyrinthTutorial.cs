/*
 * While its trigger overlaps another collider, the sprite turns transparent over "TUTORIALBG" and
 * otherwise takes the static TUTORIALColor that the controller sets during moves.
 */
using UnityEngine;

namespace Games.HorseLabyrinth{
    public class horseLabyrinthTutorial : MonoBehaviour
    {
        private float num;

        private void OnTriggerStay2D(Collider2D other)
        {
            if(other.gameObject!=null){
			if(other.gameObject.name == "TUTORIALBG"){
				this.GetComponent<SpriteRenderer>().color = new Color(255,255,255,0);
			}else{
				this.GetComponent<SpriteRenderer>().color = horseLabyrinthController.TUTORIALColor;
			}
		}
	}
}
}

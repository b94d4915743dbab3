/*
 * An arrow piece that shows or hides itself and, when shot, pushes its Rigidbody along its own z
 * rotation and plays a sound.
 */
using UnityEngine;
using Const;

namespace Games.LeftBalloon {
    public class Arrow : MonoBehaviour {

        public bool isValid;

        public void SetValid(bool b) {
            isValid = b;
            this.gameObject.SetActive(isValid);
        }

        public void Shot(bool reverse) {
            double angle = this.transform.eulerAngles.z * Mathf.Deg2Rad;

            float x = (float) System.Math.Cos(angle);
            float y = (float) System.Math.Sin(angle);
            if(reverse) {
                x *= -1;
            }

            // The unit direction is multiplied by 2000, so a z rotation of 90 gives (0, 2000);
            // reverse mirrors x.
            Vector3 force = new Vector3(x, y, 0) * 2000f;
            this.gameObject.GetComponent<Rigidbody>().AddForce(force);
            Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_ARROW, false);
        }
    }
}

/*
 * Launches the arrow along the direction of its z rotation with a force of 2000 on its Rigidbody
 * and plays the arrow sound; at z = 90 the arrow flies straight up.
 */
using UnityEngine;

namespace Games.BalloonsBombs
{
    public class Arrow2 : MonoBehaviour
    {
        public void Shot()
        {
            double rad = transform.eulerAngles.z * Mathf.Deg2Rad;

            float x = (float)System.Math.Cos(rad);
            float y = (float)System.Math.Sin(rad);

            Vector3 vec = new Vector3(x, y, 0) * 2000;

            this.gameObject.GetComponent<Rigidbody>().AddForce(vec);

            AudioManager.Instance.PlaySE(Const.AudioName.SE_ARROW);
        }
    }
}

/*
 * Destroys any arrow-tagged collider that enters its trigger and plays SE_STONE through the
 * AudioManager singleton.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Games.BalloonsBombs
{
    public class Iwa : MonoBehaviour
    {
        private void OnTriggerEnter(Collider col)
        {
            if (col.tag == "arrow")
            {
                Destroy(col.gameObject);
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_STONE); 
            }
        }

    }


}

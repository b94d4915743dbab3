using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Monster.Utils
{
    public class SimpleAnimator : MonoBehaviour
    {
        [SerializeField]
        private Image image;

        [SerializeField]
        private Sprite[] sprites;

        [SerializeField]
        private float time;

        void OnEnable()
        {
            StartCoroutine(Animate());
        }

        /// <summary>
        /// Loops through the frames while the object is active, waiting time seconds per frame.
        /// With no sprites the coroutine ends at once.
        /// </summary>
        private IEnumerator Animate()
        {
            if (sprites.Length == 0)
            {
                yield break;
            }
            while(gameObject.activeSelf)
            {
                for (int num = 0; num < sprites.Length; num++)
                {
                    image.sprite = sprites[num];
                    yield return new WaitForSeconds(time);
                    if(!gameObject.activeSelf)
                    {
                        yield break;
                    }
                }
            }
        }
    }
}

/*
 * Plays a flipbook explosion: each frame shows for 0.05s while the one before it hides, e.g. six
 * frames take 0.3s. It then destroys the object or hides the last frame so it can replay. With an
 * empty array and destroy false, images[-1] throws.
 */
using System.Collections;
using UnityEngine;

namespace Core.Boss
{
    public class Explosion : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] images;
        
        public IEnumerator Explode(bool destroy)
        {
            for (var i = 0; i < images.Length; i++)
            {
                if (i != 0)
                {
                    images[i - 1].SetActive(false);
                }

                images[i].SetActive(true);

                yield return new WaitForSeconds(0.05f);
            }

            if (destroy)
            {
                Destroy(gameObject);
            }
            else
            {
                images[images.Length - 1].SetActive(false);
            }
        }
    }
}

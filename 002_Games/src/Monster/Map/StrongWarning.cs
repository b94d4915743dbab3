using System.Collections;
using UnityEngine;

namespace Monster.Map
{
    public class StrongWarning : MonoBehaviour
    {
        /// <summary>
        /// Restarts on every enable; disabling the object stops the coroutine, and the next enable
        /// reads the current position as the origin.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(Animate());
        }

        private IEnumerator Animate()
        {
            Vector3 origin = transform.localPosition;
            // Bobs the mark 4 units down and back every 0.3 s, a 0.6 s cycle.
            Vector3 newPos = new Vector3(origin.x, origin.y - 4, origin.z);
            while(true)
            {
                transform.localPosition = origin;
                yield return new WaitForSeconds(0.3f);
                transform.localPosition = newPos;
                yield return new WaitForSeconds(0.3f);
            }
        }
    }
}

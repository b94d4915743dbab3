using System.Collections;
using UnityEngine;

namespace Monster.Map
{
    public class StrongWarning : MonoBehaviour
    {
        private bool lowered;

        /// <summary>
        /// Restarts on every enable; disabling the object stops the coroutine and lifts a lowered
        /// mark back, so the next enable reads the origin again.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(Animate());
        }

        private void OnDisable()
        {
            if (lowered)
            {
                Vector3 pos = transform.localPosition;
                transform.localPosition = new Vector3(pos.x, pos.y + 4, pos.z);
                lowered = false;
            }
        }

        private IEnumerator Animate()
        {
            Vector3 origin = transform.localPosition;
            // Bobs the mark 4 units down and back every 0.3 s, a 0.6 s cycle.
            Vector3 newPos = new Vector3(origin.x, origin.y - 4, origin.z);
            while(true)
            {
                transform.localPosition = origin;
                lowered = false;
                yield return new WaitForSeconds(0.3f);
                transform.localPosition = newPos;
                lowered = true;
                yield return new WaitForSeconds(0.3f);
            }
        }
    }
}

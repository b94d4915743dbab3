/*
 * Hops the assigned key object half a unit up and back to its starting spot over one second,
 * moving it along a three-point iTween path.
 */
using UnityEngine;

namespace CubeStamp
{
    public class CubeStampBounceController : MonoBehaviour
    {
        [SerializeField] GameObject key;

        public void BounceKey()
        {
            Vector3[] path = {
                key.transform.position,
                key.transform.position + new Vector3(0f, 0.5f, 0f),
                key.transform.position
            };
            iTween.MoveTo(key, iTween.Hash("path", path, "time", 1f));
        }
    }
}

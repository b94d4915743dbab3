/*
 * Turns this object to face the target every frame, but only while the serialized test flag is on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.CountDifference
{
    public class CountDifference3DCameraController : MonoBehaviour
    {
        [SerializeField]
        bool test;
        [SerializeField]
        Transform lookAtTarget;

        void Start()
        {

        }

        void Update()
        {
            // Vector3.up keeps the view upright; if the flag is off, rotation is untouched.
            if (test)
                transform.LookAt(lookAtTarget, Vector3.up);
        }
    }
}

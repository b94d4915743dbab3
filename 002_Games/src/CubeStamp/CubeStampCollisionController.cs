/*
 * While the shared static isActive flag is on, any collider entering this trigger is reported to
 * the main controller, as a side hit when isSide is set and as a goal otherwise.
 */
using UnityEngine;

namespace CubeStamp
{
    public class CubeStampCollisionController : MonoBehaviour
    {
        public static bool isActive;
        [SerializeField] CubeStampController mainController;
        [SerializeField] bool isSide;

        void OnTriggerEnter(Collider other)
        {
            if (isActive)
            {
                if (isSide) { mainController.OnSideCollideWrapper(); }
                else { mainController.OnGoalWrapper(); }
            }
        }
    }
}

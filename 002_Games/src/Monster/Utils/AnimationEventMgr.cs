/*
 * Forwards a parameterless OnFinish call to the onFinish delegate, which must be assigned first.
 */
using UnityEngine;

namespace Monster.Utils
{
    public class AnimationEventMgr : MonoBehaviour
    {
        public delegate void OnFinishEvent();
        public OnFinishEvent onFinish { get; set; }

        public void OnFinish()
        {
            onFinish();
        }
    }
}

/*
 * Holds a single back-key callback. While Escape is held, the current action runs at most once
 * every half second of real time. Callers swap the action with SetAction and read the old one with
 * GetAction so they can restore it later.
 */
using System;
using UnityEngine;

namespace Monster.Utils
{
    public class AndroidEscape : Singleton<AndroidEscape>
    {
        private Action onEscape;
        private float oldClickTime = 0;

        private const float minimumTime = 0.5f;

        private void Update()
        {
            if(Input.GetKey(KeyCode.Escape))
            {
                var newClickTime = Time.realtimeSinceStartup;
                if (newClickTime - oldClickTime > minimumTime)
                {
                    oldClickTime = newClickTime;
                    if (onEscape != null)
                    {
                        onEscape();
                    }
                }
            }
        }

        public void SetAction(Action onEscape)
        {
            this.onEscape = onEscape;
        }

        public Action GetAction()
        {
            return onEscape;
        }
    }
}

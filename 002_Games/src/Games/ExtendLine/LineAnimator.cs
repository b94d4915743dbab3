/*
 * Wraps a LineRenderer as a two-point line whose start and end are its positions 0 and 1. It
 * tweens both ends to startGoal and endGoal over one second, then swaps in the answer material.
 */
using UnityEngine;
using System.Collections;

namespace Games.ExtendLine
{
    public class LineAnimator : MonoBehaviour
    {
        [SerializeField]
        private Material answerColor;

        [SerializeField]
        private iTween.EaseType easeType;

        private LineRenderer line;

        public Vector3 startGoal;
        public Vector3 endGoal;

        public Vector3 start
        {
            get { return line.GetPosition(0); }
            set { line.SetPosition(0, value); }
        }
        public Vector3 end
        {
            get { return line.GetPosition(1); }
            set { line.SetPosition(1, value); }
        }

        void Awake()
        {
            line = GetComponent<LineRenderer>();
        }

        public IEnumerator ExtendLine()
        {
            // A line whose two goals are both at the origin is left as it is.
            if (startGoal == Vector3.zero && endGoal == Vector3.zero)
            {
                yield break;
            }

            // iTween calls UpdateStart and UpdateEnd by name on each update, so renaming them
            // stops the ends from moving.
            iTween.ValueTo(gameObject, iTween.Hash("from", line.GetPosition(0), "to", startGoal,
                "time", 1, "onupdate", "UpdateStart", "onupdatetarget", gameObject, "easetype", iTween.EaseType.easeInOutBack));
            iTween.ValueTo(gameObject, iTween.Hash("from", line.GetPosition(1), "to", endGoal,
                "time", 1, "onupdate", "UpdateEnd", "onupdatetarget", gameObject, "easetype", iTween.EaseType.easeInOutBack));
            // Matches the one-second tween time, so the material changes after the ends arrive.
            yield return new WaitForSeconds(1f);
            line.material = answerColor;
        }

        void UpdateStart(Vector3 newPos)
        {
            line.SetPosition(0, newPos);
        }

        void UpdateEnd(Vector3 newPos)
        {
            line.SetPosition(1, newPos);
        }
    }
}

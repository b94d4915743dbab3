using UnityEngine;
using UnityEngine.UI;

namespace Core.Boss
{
    /// <summary>
    /// The boss's attack bar: 20 blocks, one filled per attack step of the boss timer; at 20 the
    /// boss attacks the team. The step time is shown as the seconds that one block takes.
    /// </summary>
    public class ATKGague : MonoBehaviour
    {
        public const int Blocks = 20;

        [SerializeField]
        private Image bar;

        [SerializeField]
        private Text stepLabel;

        private int attack;
        private bool stopped;

        public void SetUp(float stepTime)
        {
            stopped = false;
            stepLabel.text = stepTime.ToString("0.#");
            SetAttack(0);
        }

        public void SetAttack(int blockCount)
        {
            if (stopped)
            {
                return;
            }
            attack = Mathf.Clamp(blockCount, 0, Blocks);
            bar.fillAmount = (float)attack / Blocks;
        }

        /// <summary>
        /// Freezes the bar where it is, once the battle ends.
        /// </summary>
        public void Stop()
        {
            stopped = true;
        }
    }
}

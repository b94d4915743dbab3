using UnityEngine;
using UnityEngine.UI;

namespace Core.Boss
{
    /// <summary>
    /// The boss's attack bar: 20 blocks, one filled per attack step of the boss timer; at 20 the
    /// boss attacks the team.
    /// </summary>
    public class ATKGague : MonoBehaviour
    {
        private const int Blocks = 20;

        [SerializeField]
        private Image bar;

        private bool stopped;

        public void SetUp(float stepTime)
        {
            stopped = false;
            SetAttack(0);
        }

        public void SetAttack(int blockCount)
        {
            if (stopped)
            {
                return;
            }
            bar.fillAmount = (float)blockCount / Blocks;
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

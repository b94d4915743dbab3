/*
 * Home world map. SetMissionsCleared shows the broken bridge until missions are cleared, then the
 * fixed bridge. Start runs an endless loop that shows sea background 0 and then 1, switching every
 * 0.5 s.
 */
using System.Collections;
using UnityEngine;

namespace Monster.Map.Worlds
{
    public class HomeWorld : AbstractWorld
    {
        /// <summary>
        /// Needs at least two entries; only indexes 0 and 1 are toggled.
        /// </summary>
        [SerializeField] private GameObject[] seaBackground = null;

        [SerializeField] private GameObject brokenBridge = null;
        [SerializeField] private GameObject fixedBridge = null;

        public override void SetMissionsCleared(bool cleared)
        {
            brokenBridge.SetActive(!cleared);
            fixedBridge.SetActive(cleared);
        }

        private void Start()
        {
            StartCoroutine(AnimateSea());
        }

        /// <summary>
        /// Start runs once, so if the object is deactivated this loop stops and is not started
        /// again.
        /// </summary>
        private IEnumerator AnimateSea()
        {
            while (true)
            {
                seaBackground[0].SetActive(true);
                seaBackground[1].SetActive(false);
                yield return new WaitForSeconds(0.5f);
                seaBackground[1].SetActive(true);
                seaBackground[0].SetActive(false);
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
}

/*
 * Blinks the target object for as long as this component runs, one second on and one second off.
 */
using System.Collections;
using UnityEngine;

namespace Core.Boss
{
    public class ClickScreen : MonoBehaviour
    {
        [SerializeField]
        private GameObject target;

        private IEnumerator Start()
        {
            while (true)
            {
                target.SetActive(true);

                yield return new WaitForSeconds(1f);

                target.SetActive(false);

                yield return new WaitForSeconds(1f);
            }
        }
    }
}

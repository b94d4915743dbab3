/*
 * While the pointer is held down on this object, it cycles through three sound effects, one per
 * second; moving the pointer off stops the cycle. The null check keeps a second press from
 * starting a parallel loop.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Monster.UserSelect
{
    public class SeSampler : MonoBehaviour, IPointerExitHandler, IPointerDownHandler
    {
        private string[] samples = new string[]
        {
            Const.AudioName.SE_ANSWER,
            Const.AudioName.SE_ATTACK_1,
            Const.AudioName.SE_BALLOON,
        };
        Coroutine sampler;

        public void OnPointerExit(PointerEventData eventData)
        {
            if(sampler == null)
            { return; }
            StopCoroutine(sampler);
            sampler = null;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if(sampler == null)
            {
                sampler = StartCoroutine(PlaySamples());
            }
        }

        private IEnumerator  PlaySamples()
        {
            AudioManager audioManager = AudioManager.Instance;
            while (true)
            {
                for (int i = 0; i < samples.Length; i++)
                {
                    // Each sample waits one second before it plays, so a press shorter than a
                    // second makes no sound. After the last sample, the loop starts again from the
                    // first.
                    yield return new WaitForSeconds(1f);
                    audioManager.PlaySE(samples[i], false);
                }
            }
        }
    }
}

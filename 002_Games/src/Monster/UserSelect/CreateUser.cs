/*
 * Reveals the user-creation panel. On a first show it plays the smoke sprites one per 0.1 s, then
 * shows the box and blinks the panel on, off and on at 0.2 s steps. Any later show turns the box
 * and panel on at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Monster.UserSelect
{
public class CreateUser : MonoBehaviour
{
    [SerializeField]
    private GameObject box;

    [SerializeField]
    private Image smoke;

    [SerializeField]
    private GameObject panel;

    [SerializeField]
    private Sprite[] smokeSprites;

    public void Show(bool isFirst)
    {
        gameObject.SetActive(true);

        if (isFirst)
        {
            StartCoroutine(Animate());
        }
        else
        {
            box.SetActive(true);
            panel.SetActive(true);
        }
    }

    /// <summary>
    /// With 5 smoke sprites, the frames take 0.5 s and the panel settles visible 0.6 s later, about
    /// 1.1 s in all.
    /// </summary>
    IEnumerator Animate()
    {
        smoke.gameObject.SetActive(true);
        for (int i = 0; i < smokeSprites.Length; i++)
        {
            smoke.sprite = smokeSprites[i];
            yield return new WaitForSeconds(0.1f);
        }

        smoke.gameObject.SetActive(false);
        box.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        panel.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        panel.SetActive(false);
        yield return new WaitForSeconds(0.2f);
        panel.SetActive(true);
    }

}
}

/*
 * Gives a UI element press feedback and a click event: a press scales it to 110%, leaving or
 * clicking resets the scale, and a click within swipeLimit of the press point plays the chosen
 * sound, then raises OnPointerClickFinished a frame later. Interactable dims an element and stops
 * it taking raycasts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Monster.Utils;

public class ButtonAnimator : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerExitHandler
{
    /// <summary>
    /// Largest pointer travel in screen pixels from press to click that still counts as a click; 0
    /// skips the check. A press at (100,100) released at (130,140) travels 50, so a limit of 40
    /// ignores it.
    /// </summary>
    public float swipeLimit = 0f;

    public enum SE
    {
        Select,
        Back,
        None
    }

    public UnityEvent OnPointerClickFinished = new UnityEvent();

    public ButtonAnimator.SE SEType;
    private float oldClickTime = 0;
    private Vector2 downClickPos;


    public void OnPointerClick(PointerEventData eventData)
    {
        if (swipeLimit == 0 || Vector2.Distance(eventData.position, downClickPos) < swipeLimit)
        {
            PlayButtonSE();
            PlayAnimation();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        gameObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        downClickPos = eventData.position;
        gameObject.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
    }

    private void PlayAnimation()
    {
        gameObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

        StartCoroutine(InvokeEvent());
    }

    private IEnumerator InvokeEvent()
    {
        // Waits one frame before firing. A click less than 0.1 seconds of real time after the last
        // fired one is dropped, though its sound has already played.
        yield return null;

        var newClickTime = Time.realtimeSinceStartup;
        if (newClickTime - oldClickTime > 0.1f)
        {
            oldClickTime = newClickTime;
            OnPointerClickFinished.Invoke();
        }
    }

    private void PlayButtonSE()
    {
        switch (SEType)
        {
            case SE.Select:
                AudioManager.Instance.PlaySE(Const.AudioName.SE_MONSTER_SELECT, false);
                break;
            case SE.Back:
                AudioManager.Instance.PlaySE(Const.AudioName.SE_MONSTER_BACK, false);
                break;
            default:
                break;
        }
    }

    public void Interactable(bool enable, float opacity = 1)
    {
        UnityEngine.UI.Image[] images;

        var img = GetComponent<UnityEngine.UI.Image>();
        if (img != null)
        {
            images = new UnityEngine.UI.Image[] { img };
        }
        else
        {
            images = GetComponentsInChildren<UnityEngine.UI.Image>();
        }

        for (var i = 0; i < images.Length; i++)
        {
            img = images[i];
            if (enable)
            {
                // Enabling sets the tint to opaque white. Disabling keeps the colour and changes
                // only alpha, so with the default opacity of 1 the element stays fully visible.
                img.color = Color.white;
                img.raycastTarget = true;
            }
            else
            {
                img.color = new Color(img.color.r, img.color.g, img.color.b, opacity);
                img.raycastTarget = false;
            }
        }
    }
}

/*
 * Turns a pointer press into repeated onPress calls: one on press down, then one every
 * intervalAction seconds of real time while the press lasts. onRelease fires when the pointer
 * leaves or clicks, and also when the application pauses. The button registers on the parent
 * controller so that answering or finishing disables it and loading a question re-enables it. Of
 * the buttons that check the controller's flag, the first to run Start scales the parent container
 * to the screen's aspect ratio.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class LongPressButton : MonoBehaviour, IPointerDownHandler, IPointerExitHandler, IPointerClickHandler
{

    [SerializeField]
    private UnityEvent onPress = new UnityEvent();

    [SerializeField]
    private UnityEvent onRelease = new UnityEvent();

    /// <summary>
    /// Seconds between repeated onPress calls while held.
    /// </summary>
    [SerializeField]
    private float intervalAction = 0.2f;

    [SerializeField]
    private GameObject selectedButton;

    [SerializeField]
    private GameObject disabledButton;

    private bool disabled;
    private bool pressed;
    private bool stopPointClick;

    private float startTime;
    /// <summary>
    /// At press down both startTime and nextTime hold the same value, and each repeat pushes
    /// nextTime further ahead. Their difference therefore grows by intervalAction per repeat.
    /// </summary>
    private float nextTime;

    private void Start()
    {
        IGameController controller = GetComponentInParent<IGameController>();
        controller.AddOnFinshedEvent(
            () =>
            {
                Disable();
            });
        controller.AddOnClickAnswerEvent(
            () =>
            {
                Disable();
            });
        controller.AddOnQuestionLoadedEvent(
            () =>
            {
                Reset();
            });
        // The flag on the controller keeps later buttons from scaling the parent again.
        if(!controller.IsButtonSizeSet())
        {
            FixRect(controller);
            controller.ButtonSizeSet();
        }
    }

    private void Update()
    {
        if (!disabled)
        {
            // Time.realtimeSinceStartup ignores Time.timeScale, so repeats continue while game
            // time is slowed or stopped.
            if(this.pressed && this.nextTime < Time.realtimeSinceStartup)
            {
                onPress.Invoke();
                this.nextTime = Time.realtimeSinceStartup + intervalAction;
            }
        }
    }

    /// <summary>
    /// A click is handled as a release, so a tap gives one onPress followed by one onRelease.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        OnPointerExit(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if(disabled)
        {
            return ;
        }
        // The highlight turns on only on the change from released to pressed.
        if(!pressed)
        {
            this.selectedButton.SetActive(true);
        }
        pressed = true;
        onPress.Invoke();
        nextTime = Time.realtimeSinceStartup + intervalAction;
        startTime = nextTime;
        this.stopPointClick = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (disabled)
        {
            return ;
        }
        if(pressed)
        {
            this.selectedButton.SetActive(false);
        }
        onRelease.Invoke();
        pressed = false;
        // With the default 0.2 interval, this becomes true once at least one repeat has fired,
        // since the difference is then 0.2.
        this.stopPointClick = (nextTime - startTime) > 0.1;
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if(pauseStatus)
        {
            // The event data is never read by OnPointerExit, so null is accepted here.
            OnPointerExit(null);
        }
    }

    public void Reset()
    {
        disabled = false;
        this.selectedButton.SetActive(false);
        this.disabledButton.SetActive(false);
    }

    /// <summary>
    /// Clearing pressed stops the Update repeats; onRelease is not invoked on this path.
    /// </summary>
    public void Disable()
    {
        disabled = true;
        pressed = false;
        this.stopPointClick = (nextTime - startTime) > 0.1;
        this.selectedButton.SetActive(false);
        this.disabledButton.SetActive(true);
    }

    /// <summary>
    /// Picks a uniform scale from width over height. Example: 1920 by 1080 gives 1.778, which is
    /// above 1.777, so the scale is 0.9. Ratios of 1.5 and below, such as 4:3, get 0.65.
    /// </summary>
    private void FixRect(IGameController controller)
    {
        RectTransform matchParentRect = transform.parent.GetComponent<RectTransform>();
        float aspectratio = ((float)Screen.width) / ((float)Screen.height);
        float diffx = 1.0f;
        if (aspectratio > 2.165f)
        {
            diffx = 0.95f;
        }
        else if (aspectratio > 2.055f)
        {
            diffx = 1.0f;
        }
        else if (aspectratio > 1.777f)
        {
            diffx = 0.9f;
        }
        else if (aspectratio > 1.6f)
        {
            diffx = 0.85f;
        }
        else if (aspectratio > 1.5f)
        {
            diffx = 0.80f;
        }
        else if (aspectratio > 1.3f)
        {
            diffx = 0.65f;
        }
        else { diffx = 0.65f; }

        matchParentRect.localScale = new Vector3(diffx, diffx, 1.0f);

        // When the controller reports true, the container also shifts 209 units left, keeping its
        // y position.
        if (controller.IsIPhoneX())
        {
            matchParentRect.anchoredPosition = new Vector2(matchParentRect.anchoredPosition.x - 209f, matchParentRect.anchoredPosition.y);
        }
    }
}

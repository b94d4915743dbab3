/*
 * Turns a single-finger horizontal drag into a left or right swipe event. Touches are checked in
 * FixedUpdate only after ToggleActive(true) has been called.
 */
using UnityEngine;
using UnityEngine.Events;

public class SwipeInput : MonoBehaviour
{
    private float startPos;
    private float currentPos;
    private bool swiping;

    [SerializeField]
    private int threshold = 100;

    [SerializeField]
    private UnityEvent OnSwipeLeft = new UnityEvent();

    [SerializeField]
    private UnityEvent OnSwipeRight = new UnityEvent();

    private bool active;

    private void FixedUpdate()
    {
        if (!active)
        {
            return;
        }

        if (swiping && Input.touchCount == 0)
        {
            swiping = false;
            // Start x minus end x. A drag from 200 to 450 gives -250, which passes the default
            // threshold of 100 and raises OnSwipeLeft; a right-to-left drag raises OnSwipeRight.
            var dist = startPos - currentPos;
            if (Mathf.Abs(dist) > threshold)
            {
                if(dist < 0)
                {
                    OnSwipeLeft.Invoke();
                }
                else
                {
                    OnSwipeRight.Invoke();
                }
            }
        }
        else if (Input.touchCount > 0)
        {
            // Only the first touch's x position is tracked.
            currentPos = Input.touches[0].position.x;
            if(!swiping)
            {
                swiping = true;
                startPos = currentPos;
            }
        }
    }

    public void ToggleActive(bool active)
    {
        this.active = active;
    }
}

/*
 * Animates a hint icon on its own GameObject with iTween to show a tap, slide or turn gesture,
 * then destroys the object. The parameterless StartHint uses inspector settings after a 4-second
 * delay, while the overload takes the type and offsets and starts at once. Tap and slide moves
 * name FinishedTouch and FinishedSlide as their iTween completion callbacks, and a slide runs
 * twice before destroying. CancelHint sets destroy, which the slide and turn steps check after
 * each wait.
 */
using System.Collections;
using UnityEngine;

public class GestureHint : MonoBehaviour
{
    [SerializeField] GameObject normalIcon;
    [SerializeField] GameObject selectingIcon;

    [SerializeField] GestureTypes type;

    /// <summary>
    /// Offsets for iTween.MoveBy in local space. The turn hint uses halves and whole multiples of
    /// xMove.
    /// </summary>
    [SerializeField] float xMove = -1;
    [SerializeField] float yMove = 1;

    Vector3 startLocation;

    /// <summary>
    /// Counts completed slides. The second completion destroys the hint.
    /// </summary>
    int loop = 0;

    bool destroy;

    public IEnumerator StartHint()
    {
        yield return new WaitForSeconds(4);

        switch (type)
        {
            case GestureTypes.Tap:
                CreateTapHint();
                break;

            case GestureTypes.Slide:
                yield return CreateSlideHint();
                break;

            case GestureTypes.Turn:
                yield return CreateTurnHint();
                break;
        }
    }

    public IEnumerator StartHint(GestureTypes type, float xMove, float yMove)
    {
        this.type = type;
        this.xMove = xMove;
        this.yMove = yMove;

        switch (type)
        {
            case GestureTypes.Tap:
                CreateTapHint();
                break;

            case GestureTypes.Slide:
                yield return CreateSlideHint();
                break;

            case GestureTypes.Turn:
                yield return CreateTurnHint();
                break;
        }
    }

    public void CancelHint()
    {
        destroy = true;
        Destroy(gameObject);
    }

    IEnumerator CreateSlideHint()
    {
        if (destroy)
        {
            yield break;
        }

        // Saved so FinishedSlide can put the icon back for the repeat.
        startLocation = transform.localPosition;

        yield return new WaitForSeconds(0.8f);

        if (destroy)
        {
            yield break;
        }

        normalIcon.SetActive(false);
        selectingIcon.SetActive(true);

        yield return new WaitForSeconds(0.2f);

        if (destroy)
        {
            yield break;
        }

        // Moves the selecting icon over 2 seconds and names FinishedSlide as the completion
        // callback on this GameObject.
        iTween.MoveBy(gameObject, iTween.Hash("x", xMove, "y", yMove, "time", 2f, "oncomplete", "FinishedSlide", "oncompletetarget", gameObject, "space", Space.Self, "easetype", iTween.EaseType.easeOutCubic));
    }

    void CreateTapHint()
    {
        if (destroy)
        {
            return;
        }

        iTween.MoveBy(gameObject, iTween.Hash("x", xMove, "y", yMove, "time", 1f, "oncomplete", "FinishedTouch", "oncompletetarget", gameObject, "space", Space.Self, "easetype", iTween.EaseType.easeInCubic));
    }

    IEnumerator CreateTurnHint()
    {
        if (destroy)
        {
            yield break;
        }

        // The four moves are +x/2, -x, +x and -x/2, which sum to zero, so the icon ends where it
        // began. With xMove -1 they are -0.5, +1, -1 and +0.5, each followed by a 1-second wait.
        iTween.MoveBy(gameObject, iTween.Hash("x", xMove / 2f, "space", Space.Self, "easetype", iTween.EaseType.easeInOutCubic));

        yield return new WaitForSeconds(1f);

        if (destroy)
        {
            yield break;
        }

        iTween.MoveBy(gameObject, iTween.Hash("x", xMove * -1, "space", Space.Self, "easetype", iTween.EaseType.easeInOutCubic));

        yield return new WaitForSeconds(1f);

        if (destroy)
        {
            yield break;
        }

        iTween.MoveBy(gameObject, iTween.Hash("x", xMove, "space", Space.Self, "easetype", iTween.EaseType.easeInOutCubic));

        yield return new WaitForSeconds(1f);

        if (destroy)
        {
            yield break;
        }

        iTween.MoveBy(gameObject, iTween.Hash("x", xMove / -2f, "space", Space.Self, "easetype", iTween.EaseType.easeInOutCubic));

        yield return new WaitForSeconds(1f);

        if (destroy)
        {
            yield break;
        }

        Destroy(gameObject);
    }

    IEnumerator FinishedSlide()
    {
        if (destroy)
        {
            yield break;
        }

        // The first completion makes loop 1, resets the icon and slides again. The second makes
        // loop 2 and destroys the object.
        if (++loop == 2)
        {
            Destroy(gameObject);
        }
        else
        {
            normalIcon.SetActive(true);
            selectingIcon.SetActive(false);

            yield return new WaitForSeconds(1f);

            if (destroy)
            {
                yield break;
            }

            gameObject.transform.localPosition = startLocation;
            normalIcon.SetActive(true);

            yield return CreateSlideHint();
        }
    }

    /// <summary>
    /// Flashes the selecting icon for 0.2 seconds, shows the normal icon for 1 second, then
    /// destroys the hint. It does not check destroy.
    /// </summary>
    IEnumerator FinishedTouch()
    {
        normalIcon.SetActive(false);
        selectingIcon.SetActive(true);

        yield return new WaitForSeconds(0.2f);

        normalIcon.SetActive(true);
        selectingIcon.SetActive(false);

        yield return new WaitForSeconds(1f);

        Destroy(gameObject);
    }
}

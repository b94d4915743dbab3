/*
 * Drives the three answer buttons' sprites, interactability and a tutorial highlight, reacting to
 * callbacks it registers on the parent controller in Start. A question-loaded callback runs Reset,
 * which restores the wait sprites, enables the buttons, hides the gray overlay and stops every
 * button animator. Answer and finish callbacks disable the buttons. The controller passes the
 * correct index through SetAnswerNum; the tutorial callback then runs StartTutorial, which raises
 * that button above a fading gray overlay and starts its animator. The pointer handlers pause that
 * animation while the button is held and stop it once it is clicked.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GameAnsBtnManager : MonoBehaviour
{
    [SerializeField]
    private GameObject grayOut;

    [SerializeField]
    private Sprite wait;

    [SerializeField]
    private Sprite selected;

    [SerializeField]
    private Sprite unselected;

    /// <summary>
    /// Must hold exactly three buttons, because Awake, ToggleBtnEnable and SelectBtn index slots 0
    /// to 2 directly.
    /// </summary>
    public ButtonAnimator[] ansBtns = new ButtonAnimator[3];

    private Image btn1;
    private Image btn2;
    private Image btn3;
    /// <summary>
    /// -1 means no correct index has been given yet, and StartTutorial exits at once in that state.
    /// </summary>
    private int answerNum = -1;
    /// <summary>
    /// True only while the tutorial highlight runs; OnPointerDown and OnPointerUp do nothing unless
    /// it is set.
    /// </summary>
    private bool isTutorial;

    /// <summary>
    /// Caches each button's Image so sprite swaps need no lookup; this runs before Start registers
    /// any callback that swaps sprites.
    /// </summary>
    void Awake()
    {
        this.btn1 = ansBtns[0].GetComponent<Image>();
        this.btn2 = ansBtns[1].GetComponent<Image>();
        this.btn3 = ansBtns[2].GetComponent<Image>();
    }

    void Start()
    {
        // Requires an IGameController on this object or one of its parents.
        IGameController controller = GetComponentInParent<IGameController>();
        controller.AddOnFinshedEvent(
            () =>
            {
                ToggleBtnEnable(false);
            });
        controller.AddOnClickAnswerEvent(
            () =>
            {
                ToggleBtnEnable(false);
            });
        controller.AddOnQuestionLoadedEvent(
            () =>
            {
                Reset();
            });
        controller.AddTutorial(() =>
            {
                StartCoroutine(StartTutorial());
            });
    }

    private void Reset()
    {
        this.isTutorial = false;
        ResetBtnSprite();
        ToggleBtnEnable(true);
        this.grayOut.SetActive(false);
        // Makes the overlay the last sibling so it draws above the buttons once it is shown.
        this.grayOut.transform.SetAsLastSibling();
        for (int i = 0; i < ansBtns.Length; i++)
        {
            ansBtns[i].gameObject.GetComponent<Animator>().enabled = false;
            ansBtns[i].gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        }

        // Stops at index 1, so with three buttons slot 2 and then slot 1 move to the front, giving
        // the order 1, 2 ahead of the other siblings, while slot 0 keeps its place.
        for (int i = ansBtns.Length - 1; i > 0; i--)
        {
            ansBtns[i].transform.SetAsFirstSibling();
        }
    }

    public IEnumerator StartTutorial()
    {
        if (this.answerNum == -1)
        {
            yield break;
        }
        this.isTutorial = true;
        // Copied so that a SetAnswerNum call during the 0.25 second wait does not change which
        // button's animator is started.
        int answer = this.answerNum;
        // The buttons stay disabled during the fade, so no answer can be given before the
        // highlight is in place.
        ToggleBtnEnable(false);
        // Placed after the overlay, which Reset made the last sibling, so this button draws on top
        // of the gray.
        ansBtns[answer].transform.SetAsLastSibling();
        RectTransform btnRect = ansBtns[answer].GetComponent<RectTransform>();
        
        btnRect.localPosition = new Vector3(btnRect.localPosition.x, btnRect.localPosition.y, -10.0f);
        this.grayOut.SetActive(true);
        Singleton<ITweenAdapter>.Instance.FadeInTime(grayOut, 0.5f, 0.25f);
        // The animator starts and the buttons enable only after 0.25 seconds.
        yield return new WaitForSeconds(0.25f);
        ansBtns[answer].gameObject.GetComponent<Animator>().enabled = true;
        ToggleBtnEnable(true);
    }

    private void ToggleBtnEnable(bool enable)
    {
        this.ansBtns[0].Interactable(enable);
        this.ansBtns[1].Interactable(enable);
        this.ansBtns[2].Interactable(enable);
    }

    /// <summary>
    /// Gives the chosen slot the selected sprite and the other two the unselected sprite; an index
    /// outside 0 to 2 only plays the sound.
    /// </summary>
    public void SelectBtn(int answer)
    {
        Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT);
        switch (answer)
        {
            case 0:
                this.btn1.sprite = this.selected;
                this.btn2.sprite = this.unselected;
                this.btn3.sprite = this.unselected;
                break;
            case 1:
                this.btn1.sprite = this.unselected;
                this.btn2.sprite = this.selected;
                this.btn3.sprite = this.unselected;
                break;
            case 2:
                this.btn1.sprite = this.unselected;
                this.btn2.sprite = this.unselected;
                this.btn3.sprite = this.selected;
                break;
            default:
                break;
        }
    }

    public void ResetBtnSprite()
    {
        this.btn1.sprite = this.wait;
        this.btn2.sprite = this.wait;
        this.btn3.sprite = this.wait;
    }

    public void OnPointerDown(int answer)
    {
        if(!this.isTutorial)
        {
            return ;
        }
        ansBtns[answer].GetComponent<Animator>().enabled = false;
    }

    public void OnPointerUp(int answer)
    {
        if(!this.isTutorial)
        {
            return ;
        }
        ansBtns[answer].GetComponent<Animator>().enabled = true;
    }

    /// <summary>
    /// Clears tutorial mode whether or not it was on, so later presses no longer toggle this
    /// button's animator.
    /// </summary>
    public void OnPointerClick(int answer)
    {
        this.isTutorial = false;
        ansBtns[answer].GetComponent<Animator>().enabled = false;
    }

    public void SetAnswerNum(int answerNum)
    {
        this.answerNum = answerNum;
    }
}

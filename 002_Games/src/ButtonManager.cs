/*
 * Routes presses of the skip, restart and hint buttons to one handler each, and lets callers show,
 * hide or disable those buttons. Showing and being usable are separate states. The Toggle…Active
 * methods switch the button objects on and off. The Toggle…Usable flags leave a shown button in
 * place but make Skip, Restart and Hint ignore presses. Each handler must be added with its
 * Add…Event method before a usable press reaches it.
 */
using UnityEngine;
using UnityEngine.UI;

/**
 * ボタン管理のクラス
 */
public class ButtonManager : MonoBehaviour, IButtonManager {

	/**
	 * スキップボタンのゲームオブジェクト
	 */
	[SerializeField]
	private GameObject skipButton;

	/**
	 * リセットボタンのゲームオブジェクト
	 */
	[SerializeField]
	private GameObject resetButton;

	/**
	 * ヒントボタンのゲームオブジェクト
	 */
	[SerializeField]
	private GameObject hintButton;

	/**
	 * スキップボタンのテキスト
	 */
	[SerializeField]
	private Text skipButtonLabel;

	/**
	 * リスタートボタンのテキスト
	 */
	[SerializeField]
	private Text resetButtonLabel;

	/**
	 * ヒントボタンのテキスト
	 */
	[SerializeField]
	private Text hintButtonLabel;

	/**
	 * ヒントが使うことができるかどうか
	 */
	private bool hintUsable = true;

	/**
	 * スキップが使用できるかどうか
	 */
	private bool skipUsable = true;

	/**
	 * 再挑戦が使えるかどうか
	 */
	private bool restartUsable = true;

	/**
	 * スキップが押下された時の処理
	 */
	private event OnSkipPressed onSkipPressed;

	/**
	 * 再挑戦が押下された時の処理
	 */
	private event OnRestartPressed onRestartPressed;

	/**
	 * ヒントが押下された時の処理
	 */
	private event OnHintPressed onHintPressed;

	private void Awake() {
	}

	/**
	 * ヒントが使用できるかどうかを変更する
	 * 
	 * @param usable 使用できるかどうか
	 */
	public void ToggleHintUsable(bool usable) {
		// A false flag only makes Hint skip its callback; it does not hide the button, so the
		// button stays visible.
		hintUsable = usable;
	}

	/**
	 * スキップが使用できるかどうかを変更する
	 * 
	 * @param usable 使用できるかどうか
	 */
	public void ToggleSkipUsable(bool usable) {
		skipUsable = usable;
	}

	/**
	 * リトライが使用できるかどうかを変更する
	 * 
	 * @param usable 使用できるかどうか
	 */
	public void ToggleRestartUsable(bool usable) {
		restartUsable = usable;
	}

	/**
	 * スキップボタンが表示状態かどうか
	 * 
	 * @param active 表示状態かどうか
	 */
	public void ToggleSkipActive(bool active) {
		// SetActive(false) hides the object and stops it taking clicks. It leaves the usable flag
		// as it was.
		skipButton.SetActive(active);
	}

	/**
	 * 再挑戦ボタンが表示状態かどうか
	 * 
	 * @param active 表示状態かどうか
	 */
	public void ToggleRestartActive(bool active) {
		resetButton.gameObject.SetActive(active);
	}

	/**
	 * ヒントボタンが表示状態かどうか
	 * 
	 * @param active 表示状態かどうか
	 */
	public void ToggleHintActive(bool active) {
		hintButton.gameObject.SetActive(active);
	}

	/**
	 * スキップが押下された時のイベント
	 * 
	 * @param onSkipPressed スキップが押下された時の処理
	 */
	public void AddSkipEvent(OnSkipPressed onSkipPressed) {
		// Only the first handler is kept. Once the event is non-null, later calls are ignored, so
		// adding A and then B leaves only A. The restart and hint events follow the same rule.
		if(this.onSkipPressed == null) {
			this.onSkipPressed += onSkipPressed;
		}
	}

	/**
	 * 再挑戦が押下された時のイベント
	 * 
	 * @param onRestartPressed 再挑戦が押下された時の処理
	 */
	public void AddRestartEvent(OnRestartPressed onRestartPressed) {
		if(this.onRestartPressed == null) {
			this.onRestartPressed += onRestartPressed;
		}
	}

	/**
	 * ヒントが押下された時のイベント
	 * 
	 * @param onHintPressed ヒントが押下された時の処理
	 */
	public void AddHintEvent(OnHintPressed onHintPressed) {
		if(this.onHintPressed == null) {
			this.onHintPressed += onHintPressed;
		}
	}

	/**
	 * スキップボタンが押下された時の処理
	 */
	public void Skip() {
		// The delegate is invoked with no null check. A skip handler must therefore be added
		// before a usable press, or the call throws NullReferenceException.
		if(skipUsable) {
			onSkipPressed();
		}
	}

	/**
	 * リスタートボタンが押下された時の処理
	 */
	public void Restart() {
		if(restartUsable) {
			onRestartPressed();
		}
	}

	/**
	 * ヒントボタンが押下された時の処理
	 */
	public void Hint() {
		if(hintUsable) {
			onHintPressed();
		}
	}
}

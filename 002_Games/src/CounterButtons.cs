/*
 * Implements a counter with minus, plus and submit buttons. The count is clamped to a configurable
 * range and shown as text, and the submit button is dimmed while the count is zero. Submitting
 * passes the count to listeners and locks all three buttons. Only Refresh unlocks them again, and
 * it resets the count to zero.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/**
 * カウンター画面でボタンがある人
 */
public class CounterButtons : MonoBehaviour {
	/**
	 * カウント
	 */
	[SerializeField]
	private Text textCount;

	/**
	 * カウントの数
	 */
	[SerializeField]
	private int count;

	/**
	 * カウントの下限
	 */
	[SerializeField]
	private int countMin;

	/**
	 * カウントの上限
	 */
	[SerializeField]
	private int countMax = 10;

	/**
	 * カウント減らすボタンのCanvasGroup
	 */
	[SerializeField]
	private CanvasGroup downButtonCanvasGroup;

	/**
	 * カウント増やすボタンのCanvasGroup
	 */
	[SerializeField]
	private CanvasGroup upButtonCanvasGroup;

	/**
	 * 決定ボタンのCanvasGroup
	 */
	[SerializeField]
	private CanvasGroup submitButtonCanvasGroup;

	/**
	 * 決定ボタンが押下された時の処理
	 */
	public event UnityAction<int> onSubmitPressed;

	/**
	 * ダウンが押下された時の処理
	 */
	public void OnDownPressed() {
		Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MINUS, false);
		// Clamp keeps the count inside the range. With countMin 0 and count 1, a press gives 0 and
		// disables submit; at 0 a press leaves it at 0.
		count = Mathf.Clamp(count - 1, countMin, countMax);
		textCount.text = "" + count;
		if(count == 0) {
			SubmitButtonEnableInput(false);
		}
	}

	/**
	 * アップが押下された時の処理
	 */
	public void OnUpPressed() {
		Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PLUS, false);
		// Refresh sets the count to 0 even when countMin is higher. So with countMin 2, the first
		// press gives Clamp(1, 2, 10), which is 2.
		count = Mathf.Clamp(count + 1, countMin, countMax);
		textCount.text = "" + count;
		if(count > 0) {
			SubmitButtonEnableInput(true);
		}
	}

	/**
	 * 決定が押下された時の処理
	 */
	public void OnSubmitPressed() {
		// A zero count is refused here as well as by dimming the button. With no listener, the
		// sound still plays but nothing is sent and no button is locked.
		if(count == 0) {
			return;
		}

		Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT, false);

		if(onSubmitPressed != null){
			CountButtonEnableInput(false);
			SubmitButtonEnableInput(false);
			onSubmitPressed(count);
		}
	}

	/**
	 * カウントの最小値と最大値を設定する
	 */
	public void SetCountMinMax(int min = 0, int max = 10)
	{
		// The current count is not re-clamped here. The new range applies from the next up or down
		// press.
		countMin = min;
		countMax = max;
	}

	/**
	 * 更新する
	 */
	public void Refresh() {
		count = 0;
		textCount.text = "" + count;
		CountButtonEnableInput(true);
		SubmitButtonEnableInput(false);
	}

	private void CountButtonEnableInput(bool enabled) {
		// Half alpha only dims the buttons. Setting blocksRaycasts and interactable to false is
		// what stops them taking clicks.
		downButtonCanvasGroup.alpha = enabled ? 1.0f : 0.5f;
		downButtonCanvasGroup.blocksRaycasts = enabled;
		downButtonCanvasGroup.interactable = enabled;

		upButtonCanvasGroup.alpha = enabled ? 1.0f : 0.5f;
		upButtonCanvasGroup.blocksRaycasts = enabled;
		upButtonCanvasGroup.interactable = enabled;
	}

	private void SubmitButtonEnableInput(bool enabled) {
		submitButtonCanvasGroup.alpha = enabled ? 1.0f : 0.5f;
		submitButtonCanvasGroup.blocksRaycasts = enabled;
		submitButtonCanvasGroup.interactable = enabled;
	}
}

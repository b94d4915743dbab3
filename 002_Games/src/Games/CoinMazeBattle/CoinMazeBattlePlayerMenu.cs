/*
 * Drives one player's side panel: it slides the instructions, plays the five-second countdown,
 * shows the score and result sprite, and scales the panel to the screen shape. The controller
 * calls Init for each level, AddScore on each coin and SetResultSprite at the end. playerIndex
 * decides which side the panels slide off to.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Games.CoinMazeBattle
{
	public class CoinMazeBattlePlayerMenu : MonoBehaviour
	{
		[SerializeField]
		private PlayerIndex playerIndex;
		[SerializeField]
		public bool IsDirectionalPadPressed { get; set; }

		[SerializeField]
		private Text scoreText;
		[SerializeField]
		private Text resultText;
		[SerializeField]
		private Image resultImage;

        [SerializeField]
        private RectTransform instructionRectTransform;
		[SerializeField]
		private RectTransform countDown10DigitsContainer;
		[SerializeField]
		private CanvasGroup countDown10CanvasGroup;
		[SerializeField]
		private Text countDown10Text;
		[SerializeField]
		private RectTransform countDown10BackgroundRectTransform;
		[SerializeField]
		private Image countDown10Gauge;

        public int PlayerScore { get; private set; }

        public void Init()
        {
            ResetScore();
        }

        public void SetInstructionsVisible(bool visible, float duration)
        {
            if (visible)
            {
                instructionRectTransform.DOAnchorPosX(0, duration, true);
            }
            else
            {
                // The hidden position is one panel width to the left for player 0 and one panel
                // width to the right otherwise.
                instructionRectTransform.DOAnchorPosX((int)playerIndex == 0 ? -instructionRectTransform.sizeDelta.x : instructionRectTransform.sizeDelta.x, duration, true);
            }
        }

		public void PlayCountDown5()
		{
			Sequence sequence1 = DOTween.Sequence();
			Sequence sequence2 = DOTween.Sequence();
			Sequence sequence3 = DOTween.Sequence();

			countDown10Text.text = "5";

			// Start positions are read while the sequences are built, so sequence2 returns the
			// digits to where they began. sequence1 nudges them 20 units right for player 0 and 20
			// units left otherwise.
			sequence1.Join (countDown10DigitsContainer.DOAnchorPosX ((int)playerIndex == 0 ? countDown10DigitsContainer.anchoredPosition.x + 20.0f : countDown10DigitsContainer.anchoredPosition.x - 20.0f, 0.5f, true))
				.Join (DOTween.Sequence ()
					.Join (countDown10BackgroundRectTransform.DOAnchorPosX (0.0f, 0.5f, true))
					.Join (countDown10CanvasGroup.DOFade (1.0f, 0.5f)));
			sequence2.Join (countDown10DigitsContainer.DOAnchorPosX (countDown10DigitsContainer.anchoredPosition.x, 0.5f, true))
				.Join (DOTween.Sequence ()
					.Join (countDown10CanvasGroup.DOFade (0.0f, 0.5f))
					.Join (countDown10BackgroundRectTransform.DOAnchorPosX ((int)playerIndex == 0 ? -countDown10BackgroundRectTransform.sizeDelta.x : countDown10BackgroundRectTransform.sizeDelta.x, 0.5f, true)));
			// The text counts from 5 down to 0 over 5 s, rounded up, so it reads 5 for the first
			// second. Meanwhile the gauge fills once per second for five loops. The whole sequence
			// runs 0.5 + 5 + 0.5 = 6 s.
			sequence3.Join (countDown10Text.DOTextFloat (5, 0, 5.0f, it => string.Format ("{0:0}", Mathf.CeilToInt (it)))
				.SetEase (Ease.Linear))
				.Join (countDown10Gauge.DOFillAmount (1.0f, 1.0f)
					.SetLoops (5)
					.SetEase (Ease.Linear));
			
			DOTween.Sequence ()
				.Append (sequence1)
				.Append (sequence3)
				.Append (sequence2)
				.OnComplete(delegate {
					// Resets the gauge so the next countdown starts empty.
					countDown10Gauge.fillAmount = 0.0f;
				})
			.Play ();
		}

        private void ResetScore()
        {
            PlayerScore = 0;
            // Shows tens and units separately: 12 becomes "+ 1 2". From 100 upward the tens part
            // grows, so 123 becomes "+ 12 3".
            scoreText.text = "+ " + (PlayerScore / 10) + " " + (PlayerScore % 10);
            resultText.text = scoreText.text;
        }

        public void AddScore()
        {
            PlayerScore += 1;
            scoreText.text = "+ " + (PlayerScore / 10) + " " + (PlayerScore % 10);
            resultText.text = scoreText.text;
        }

		public void SetResultSprite(Sprite sprite)
		{
			resultImage.sprite = sprite;

			RectTransform rectTransform = resultImage.GetComponent<RectTransform>();
			// Sizes the image to the sprite's own rect, so each result sprite keeps its
			// proportions.
			rectTransform.sizeDelta = sprite.rect.size;
		}

		public void FixRect(bool isIPhoneX) {
			RectTransform menuRectTransform = transform.GetComponent<RectTransform> ();
			// The landscape aspect picks the scale. 16:9 (about 1.778) gives 0.9, while a 4:3
			// screen or any portrait screen gives 0.65.
			float origin_ratio = (float)Screen.width / (float)Screen.height;

			float scaleFactor = 1.0f;
			if (origin_ratio > 2.165f) {
				scaleFactor = 0.95f;
			} else if (origin_ratio > 2.055f) {
				scaleFactor = 1.0f;
			} else if (origin_ratio > 1.777f) {
				scaleFactor = 0.9f;
			} else if (origin_ratio > 1.6f) {
				scaleFactor = 0.85f;
			} else if (origin_ratio > 1.5f) {
				scaleFactor = 0.8f;
			} else {
				scaleFactor = 0.65f;
			}

			menuRectTransform.localScale = new Vector3 (scaleFactor, scaleFactor, 1.0f);

			if (isIPhoneX) {
				// When the flag is set, the panel also moves 209 units to the left after scaling.
				menuRectTransform.anchoredPosition = new Vector2 (menuRectTransform.anchoredPosition.x - 209, menuRectTransform.anchoredPosition.y);
			}
		}
	}
}

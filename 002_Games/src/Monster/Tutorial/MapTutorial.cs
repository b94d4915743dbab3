/*
 * Drives the map-screen tutorial overlay through one of two step sequences, chosen by the
 * isTutorialEnd flag passed to SetUp: intro steps 1 to 5 or closing steps End1 to End3.
 * ShowTutorial1 and ShowTutorialEnd1 are the public entry steps; after them each tap on the
 * full-screen button runs OnScreenClick, which uses the part counter to pick the next step. Map
 * elements are highlighted by reparenting them under this overlay with their world position kept.
 * SetUp must run first, because it stores the world the other steps use.
 */
using I2.Loc;
using Monster.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Monster.Tutorial
{
	public class MapTutorial : MonoBehaviour
	{
		[SerializeField]
		private Monster.Map.MapView mapView;
		[SerializeField]
		private GameObject background;
		[SerializeField]
		private GameObject screenButton;
		[SerializeField]
		private GameObject[] nagivationButtons;
		[SerializeField]
		private Transform gameImages, startButton, topButtons, livesPanel, clock;

		[SerializeField]
		private Transform infoBox;
		[SerializeField]
		private Text infoText;
		[SerializeField]
		private Transform yellowArrow;
		[SerializeField]
		private GameObject difficultyPopup;

		private Monster.Map.AbstractWorld abstractWorld;
		private Transform woodButton;

		private int part;
		private bool isTutorialEnd;

		public void SetUp(Monster.Map.AbstractWorld abstractWorld, bool isTutorialEnd)
		{
			this.abstractWorld = abstractWorld;
			this.isTutorialEnd = isTutorialEnd;
			// Navigation stays hidden for the whole tutorial; FinishTutorial turns it back on.
			for (int a = 0; a < nagivationButtons.Length; ++a) {
				nagivationButtons[a].SetActive(false);
			}
			abstractWorld.HideMonsterBorders();
		}

		public IEnumerator ShowTutorial1()
		{
			infoText.text = GetI2("tutorialMap1");
			yield return new WaitForSeconds(2f);
			gameObject.SetActive(true);
			infoBox.gameObject.SetActive(true);
			screenButton.SetActive(true);
		}

		public IEnumerator ShowTutorial2()
		{
			infoText.text = GetI2("tutorialMap2");
			yield return new WaitForSeconds(0.5f);
			woodButton = abstractWorld.ShowTutorialMonster();
			woodButton.SetParent(transform, true);
			// As first sibling it is drawn beneath the overlay's other children, so the arrow and
			// info box stay on top of it.
			woodButton.SetAsFirstSibling();
			yield return new WaitForSeconds(0.2f);
			yellowArrow.gameObject.SetActive(true);
		}

		public IEnumerator ShowTutorial3()
		{
			yellowArrow.gameObject.SetActive(false);
			woodButton.gameObject.SetActive(false);
			infoBox.gameObject.SetActive(false);
			background.SetActive(true);
			yield return new WaitForSeconds(0.5f);
			gameImages.SetParent(transform, true);
			yield return new WaitForSeconds(0.5f);
			infoText.text = GetI2("tutorialMap3");
			infoBox.gameObject.SetActive(true);
			screenButton.SetActive(true);
		}

		public void OnScreenClick()
		{
			screenButton.SetActive(false);
			// Each tap hides the button first, and a step that expects another tap turns it back
			// on; ShowTutorial2 leaves it off, and ShowTutorial3 is the shown step that re-enables
			// it.
			if (isTutorialEnd) {
				if (part == 0) {
					ShowTutorialEnd2();
				}
				else if (part == 1) {
					ShowTutorialEnd3();
				}
				else if (part == 2) {
					FinishTutorial();
				}
			}
			else {
				if (part == 0) {
					StartCoroutine(ShowTutorial2());
				}
				else if (part == 1) {
					ShowTutorial4();
				}
				else if (part == 2) {
					ShowTutorial5();
				}
			}
			// part is shared by both flows and only grows; from 3 on, a tap runs no step.
			part++;
		}

		private void ShowTutorial4()
		{
			infoText.text = GetI2("tutorialMap4");
			difficultyPopup.SetActive(true);
			screenButton.SetActive(true);
		}

		private void ShowTutorial5()
		{
			infoBox.gameObject.SetActive(false);
			difficultyPopup.SetActive(false);
			infoBox.SetAsLastSibling();
			// The box moves to the bottom and the arrow turns 270 degrees toward the start button,
			// which is then lifted into the overlay.
			infoBox.localPosition = new Vector3(0f, -130, 0);
			yellowArrow.localPosition = new Vector3(530, -334, 0);
			yellowArrow.localEulerAngles = new Vector3(0, 0, 270);
			infoText.text = GetI2("tutorialMap5");
			infoBox.gameObject.SetActive(true);
			yellowArrow.gameObject.SetActive(true);
			startButton.SetParent(transform, true);
		}

		public IEnumerator ShowTutorialEnd1()
		{
			gameObject.SetActive(true);
			yield return new WaitForSeconds(1f);
			livesPanel.SetParent(transform, true);
			infoBox.localPosition = new Vector3(280, 310, 0);
			infoText.text = GetI2("tutorialLast1");
			infoBox.gameObject.SetActive(true);
			background.SetActive(true);
			screenButton.SetActive(true);
		}

		private void ShowTutorialEnd2()
		{
			// The lives panel goes back to the top bar before the clock is lifted, so one element
			// is highlighted at a time.
			livesPanel.SetParent(topButtons, true);
			clock.SetParent(transform, true);
			clock.gameObject.SetActive(true);
			infoText.text = GetI2("tutorialLast2");
			Vector3 pos = clock.transform.localPosition;
			// The box sits 420 units left of the clock, e.g. a clock at x = 500 puts it at x = 80.
			infoBox.localPosition = new Vector3(pos.x - 420, 300, 0);
			infoBox.gameObject.SetActive(true);
			screenButton.SetActive(true);
		}

		private void ShowTutorialEnd3()
		{
			clock.SetParent(topButtons, true);
			infoBox.gameObject.SetActive(false);
			infoText.text = GetI2("tutorialLast3");
			infoBox.localPosition = new Vector3(0f, -390f, 0f);
			infoBox.gameObject.SetActive(true);
			screenButton.SetActive(true);
		}

		private void FinishTutorial()
		{
			for (int a = 0; a < nagivationButtons.Length; ++a) {
				nagivationButtons[a].SetActive(true);
			}
			infoBox.gameObject.SetActive(false);
			// The finished flag is stored as the string "true".
			PlayerPrefs.SetString(Constants.FINISHED_TUTORIAL, "true");
			mapView.ShowDailyBonus();
			gameObject.SetActive(false);
		}

		private string GetI2(string name)
		{
			return LocalizationManager.GetTranslation(name);
		}
	}
}

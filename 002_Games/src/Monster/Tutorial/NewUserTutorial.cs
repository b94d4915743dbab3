/*
 * Runs the first-launch intro: a king panel that types out lines, and a prologue cutscene built
 * from iTween moves and fades. OnKingClick advances the part counter on each tap of the king
 * button; on the third tap StartStory plays Entrance, Enemy, Player and FadeOut in order, then the
 * king speaks again. All fades take one path: a stage stores its images in toFade and starts an
 * iTween value tween whose color goes, every frame, to UpdateFade. Skip sets a flag that
 * StartStory checks between stages, and shows the king's skip line instead.
 */
using I2.Loc;
using Monster.Lobby;
using Monster.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Monster.Tutorial
{
	public class NewUserTutorial : MonoBehaviour
	{
		[SerializeField]
		private GameObject kingPanel;
		[SerializeField]
		private Text kingText;
		[SerializeField]
		private GameObject kingButton;
		[SerializeField]
		private GameObject prologuePanel;
		[SerializeField]
		private Text prologueText1;
		[SerializeField]
		private Text prologueText2;
		[SerializeField]
		private Image[] treeParts;
		[SerializeField]
		private Image kingdom;
		[SerializeField]
		private Image pillarLeft;
		[SerializeField]
		private Image pillarRight;
		[SerializeField]
		private Image floor;
		[SerializeField]
		private GameObject coverLeft;
		[SerializeField]
		private GameObject coverRight;
		[SerializeField]
		private GameObject enemy;
		[SerializeField]
		private Animator enemyAnimator;
		[SerializeField]
		private Image enemy1Image;
		[SerializeField]
		private GameObject enemy2;
		[SerializeField]
		private Animator enemy2Animator;
		[SerializeField]
		private Image enemy2Image;
		[SerializeField]
		private GameObject enemy3;
		[SerializeField]
		private GameObject hero;
		[SerializeField]
		private Image heroImage;

		/// <summary>
		/// Images the running color tween writes to; each stage swaps it before starting a new
		/// tween, so a tween still running would begin tinting the new set.
		/// </summary>
		private Image[] toFade;

		private int part;
		private bool skip;

		public IEnumerator Start()
		{
			yield return new WaitForSeconds(2f);
			yield return ShowText(kingText, GetI2("tutorialWelcome"));
			kingButton.SetActive(true);
		}

		public void OnKingClick()
		{
			// Taps with part 0 to 2 hide the king panel and the one at part 2 also starts the
			// prologue; the tap at part 3, or any tap after Skip, replaces the scene with the
			// world map.
			if (skip || part == 3) {
				Singleton<MonsterSceneLoader>.Instance.LoadingMain(true);
				Singleton<MonsterSceneLoader>.Instance.Replace(Scene.WorldMap);
			}
			else {
				kingButton.SetActive(false);
				kingPanel.SetActive(false);
			}
			if (part == 2) {
				StartCoroutine(StartStory());
			}
			part++;
		}
		public void OnNameSet(string name)
		{
			kingPanel.SetActive(true);
			// The localized line holds the placeholder NAME, which is replaced by the given name.
			StartCoroutine(ShowText(kingText, GetI2("tutorialName").Replace("NAME", name)));
			kingButton.SetActive(true);
		}

		public void OnClothesSet()
		{
			kingPanel.SetActive(true);
			StartCoroutine(ShowText(kingText, GetI2("tutorialClothes")));
			kingButton.SetActive(true);
		}

		private IEnumerator StartStory()
		{
			Singleton<AudioManager>.Instance.PlayBGM(Const.AudioName.BGM_LOBBY, 0);
			prologuePanel.SetActive(true);
			yield return Entrance();
			// skip is seen only between stages, so a stage already running plays out before the
			// story stops.
			if (skip) {
				yield break;
			}
			yield return Enemy();
			if (skip) {
				yield break;
			}
			yield return Player();
			if (skip) {
				yield break;
			}
			yield return FadeOut();
			if (skip) {
				yield break;
			}
			prologuePanel.SetActive(false);
			kingPanel.SetActive(true);
			yield return ShowText(kingText, GetI2("tutorialPrologue9"));
			if (skip) {
				yield break;
			}
			kingButton.SetActive(true);
		}

		public IEnumerator Entrance()
		{
			// All tree parts fade in together over 2 s while the first line types out.
			toFade = treeParts;
			StartCoroutine(ShowText(prologueText1, GetI2("tutorialPrologue1")));
			iTween.ValueTo(gameObject, iTween.Hash("from", Color.clear, "to", Color.white, "time", 2, "onupdate", "UpdateFade", "onupdatetarget", gameObject));
			yield return new WaitForSeconds(2f);
			StartCoroutine(ShowText(prologueText2, GetI2("tutorialPrologue2")));
			// The kingdom rises to y = 55 over 2 s, then to 77.5 over 0.5 s, before the pillars
			// rise and the covers slide out to x = ±800.
			iTween.MoveTo(kingdom.gameObject, iTween.Hash("y", 55, "time", 2, "islocal", true, "easetype", iTween.EaseType.linear));
			yield return new WaitForSeconds(2f);
			iTween.MoveTo(kingdom.gameObject, iTween.Hash("y", 77.5, "time", .5f, "islocal", true, "easetype", iTween.EaseType.linear));
			yield return new WaitForSeconds(.5f);
			iTween.MoveTo(pillarLeft.gameObject, iTween.Hash("y", 74, "time", 1.5f, "islocal", true, "easetype", iTween.EaseType.linear));
			iTween.MoveTo(pillarRight.gameObject, iTween.Hash("y", 74, "time", 1.5f, "islocal", true, "easetype", iTween.EaseType.linear));
			yield return new WaitForSeconds(1.5f);
			iTween.MoveTo(coverLeft, iTween.Hash("x", -800, "time", 1.5f, "islocal", true, "easetype", iTween.EaseType.linear));
			iTween.MoveTo(coverRight, iTween.Hash("x", 800, "time", 1.5f, "islocal", true, "easetype", iTween.EaseType.linear));
			yield return new WaitForSeconds(1.5f);
		}

		public IEnumerator Enemy()
		{
			prologueText2.text = string.Empty;
			yield return ShowText(prologueText1, GetI2("tutorialPrologue3"));
			StartCoroutine(ShowText(prologueText2, GetI2("tutorialPrologue4")));
			enemy.SetActive(true);
			yield return new WaitForSeconds(1.5f);
			enemyAnimator.enabled = false;
			// Tree parts 0 to 3 fade out one by one while the enemy bobs twice between y = -105
			// and -135; each pass takes 0.65 s, longer than the 0.6 s fade, so each fade ends
			// before toFade is replaced.
			for (int a = 0; a < 4; ++a) {
				toFade = new Image[] { treeParts[a] };
				iTween.ValueTo(gameObject, iTween.Hash("from", Color.white, "to", Color.clear, "time", .6f, "onupdate", "UpdateFade", "onupdatetarget", gameObject));
				iTween.MoveTo(enemy, iTween.Hash("y", -105, "time", .15f, "islocal", true, "easetype", iTween.EaseType.linear));
				yield return new WaitForSeconds(.15f);
				iTween.MoveTo(enemy, iTween.Hash("y", -135, "time", .15f, "islocal", true, "easetype", iTween.EaseType.linear));
				yield return new WaitForSeconds(.15f);
				iTween.MoveTo(enemy, iTween.Hash("y", -105, "time", .15f, "islocal", true, "easetype", iTween.EaseType.linear));
				yield return new WaitForSeconds(.15f);
				iTween.MoveTo(enemy, iTween.Hash("y", -135, "time", .15f, "islocal", true, "easetype", iTween.EaseType.linear));
				yield return new WaitForSeconds(.2f);
			}
			toFade = new Image[] { enemy1Image };
			enemy2.SetActive(true);
			iTween.ValueTo(gameObject, iTween.Hash("from", Color.white, "to", Color.clear, "time", .75f, "onupdate", "UpdateFade", "onupdatetarget", gameObject));
			yield return new WaitForSeconds(.75f);
		}

		public IEnumerator Player()
		{
			prologueText2.text = string.Empty;
			yield return ShowText(prologueText1, GetI2("tutorialPrologue5"));
			StartCoroutine(ShowText(prologueText2, GetI2("tutorialPrologue6")));
			enemy2Animator.enabled = true;
			yield return new WaitForSeconds(1f);
			enemy2Animator.enabled = false;
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ATTACK_MONSTER, false);
			// Swapping enemy2 and enemy3 twice at 0.5 s intervals makes a flashing hit after the
			// attack sound.
			enemy2.SetActive(false);
			enemy3.SetActive(true);
			yield return new WaitForSeconds(0.5f);
			enemy2.SetActive(true);
			enemy3.SetActive(false);
			yield return new WaitForSeconds(0.5f);
			enemy2.SetActive(false);
			enemy3.SetActive(true);
			yield return new WaitForSeconds(0.5f);
			enemy2.SetActive(true);
			enemy3.SetActive(false);
			yield return new WaitForSeconds(0.5f);
			hero.SetActive(true);
			yield return new WaitForSeconds(2.5f);
		}

		public IEnumerator FadeOut()
		{
			prologueText2.text = string.Empty;
			StartCoroutine(ShowText(prologueText1, GetI2("tutorialPrologue7")));
			// treeParts must hold at least five images, since index 4 fades here and indices 0 to
			// 3 fade in Enemy.
			toFade = new Image[] { heroImage, enemy2Image, treeParts[4] };
			iTween.ValueTo(gameObject, iTween.Hash("from", Color.white, "to", Color.clear, "time", 1, "onupdate", "UpdateFade", "onupdatetarget", gameObject));
			// Each 1.25 s wait outlasts its 1 s fade, so the next toFade swap does not cut a tween
			// short.
			yield return new WaitForSeconds(1.25f);
			StartCoroutine(ShowText(prologueText2, GetI2("tutorialPrologue8")));
			toFade = new Image[] { floor };
			iTween.ValueTo(gameObject, iTween.Hash("from", Color.white, "to", Color.clear, "time", 1, "onupdate", "UpdateFade", "onupdatetarget", gameObject));
			yield return new WaitForSeconds(1.25f);
			toFade = new Image[] { pillarLeft, pillarRight };
			iTween.ValueTo(gameObject, iTween.Hash("from", Color.white, "to", Color.clear, "time", 1, "onupdate", "UpdateFade", "onupdatetarget", gameObject));
			yield return new WaitForSeconds(1.25f);
			toFade = new Image[] { kingdom };
			iTween.ValueTo(gameObject, iTween.Hash("from", Color.white, "to", Color.clear, "time", 1, "onupdate", "UpdateFade", "onupdatetarget", gameObject));
			yield return new WaitForSeconds(1f);
		}

		public void Skip()
		{
			skip = true;
			prologuePanel.SetActive(false);
			kingPanel.SetActive(true);
			StartCoroutine(ShowText(kingText, GetI2("tutorialSkip")));
			kingButton.SetActive(true);
		}

		private IEnumerator ShowText(Text textbox, string text)
		{
			text += "</color>";
			// text now ends with the 8-character closing tag, so Length - 7 gives L + 1 steps for
			// an L-character line. Each step inserts the black opening tag at a, tinting
			// characters from a onward black; for "Hi" the black part covers both letters, then
			// "i", then nothing, one step every 0.05 s.
			for (int a = 0; a < text.Length - 7; ++a) {
				textbox.text = text.Insert(a, "<color=black>");
				yield return new WaitForSeconds(0.05f);
			}
		}

		private void UpdateFade(Color color)
		{
			// Called by name from the iTween onupdate hook with the tweened color, which it writes
			// to each image in toFade.
			for (int a = 0; a < toFade.Length; ++a) {
				toFade[a].color = color;
			}
		}

		private string GetI2(string name)
		{
			return LocalizationManager.GetTranslation(name);
		}
	}
}

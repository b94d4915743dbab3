/*
 * Drives one battle avatar: SetUp loads its sprites from Resources and resets its gems, and
 * BattleAnimate flips between two idle poses. Attack walks to the fight platform and plays one of
 * three attack sequences, chosen by the gem count stored by SaveAttack. It then walks back and
 * restarts the idle loop. Attack, Win and FadeOut clear the shared canAnimate flag so the idle
 * loop stops, and BattleAnimate sets it again. Timing comes from WaitForSeconds and iTween tweens.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Monster.Utils
{
	public class Player : MonoBehaviour
	{
		[SerializeField]
		Image currentUserIcon;
		[SerializeField]
		GameObject pose1;
		[SerializeField]
		GameObject pose2;
		[SerializeField]
		GameObject fightPose;
		[SerializeField]
		GameObject winPose;
		[SerializeField]
		Core.Boss.Explosion explosion;
		[SerializeField]
		Text playerName;
		[SerializeField]
		Transform fightPlatform;
		[SerializeField]
		GameObject[] gems;
		[SerializeField]
		Image[] gemImages;
		[SerializeField]
		GameObject[] stars;
		[SerializeField]
		Core.Boss.Explosion damage1;
		[SerializeField]
		GameObject damage2;
		[SerializeField]
		GameObject damage3;
		[SerializeField]
		Image[] battleBodies;
		[SerializeField]
		Image[] battleClothes;
		[SerializeField]
		Image[] battleWeapons;
		[SerializeField]
		Image[] battleShields;
		[SerializeField]
		UserFace[] battleUserFaces;
		/// <summary>
		/// Platform position captured in SetUp, the point Attack moves to.
		/// </summary>
		Vector2 fightPos;
		bool canAnimate = true;
		/// <summary>
		/// Root of the Resources paths built in SetUp, e.g. skin colour "1" and key "battle01" give
		/// "Boss/Player/Bodies/skincolor1_battle01".
		/// </summary>
		readonly string directory = "Boss/Player/";
		public string token { get; private set; }

		public int gemcount { get; private set; } = 0;

		/// <summary>
		/// Fills four battle poses, one per key, so each battle array needs at least four entries;
		/// body and clothes sprites differ per key, while shield and weapon use the same sprite in
		/// all four.
		/// </summary>
		public void SetUp(string name, string token, bool isUser, string skinColor, string clothesColor, string eyeType, string hatType, string hatColor, string weapon, string shieldLevel)
		{
			gemcount = 0;
			this.token = token;
			fightPos = fightPlatform.position;
			playerName.text = name;
			playerName.gameObject.SetActive(true);
			currentUserIcon.gameObject.SetActive(isUser);
			string[] keys = new string[4] { "battle01", "battle02", "atk", "raise" };
			for (int i = 0; i < keys.Length; i++)
			{
				battleBodies[i].sprite = Resources.Load<Sprite>(directory + "Bodies/skincolor" + skinColor + "_" + keys[i]);
				battleClothes[i].sprite = Resources.Load<Sprite>(directory + "Clothes/wear" + clothesColor + "_" + keys[i]);
				battleShields[i].sprite = Resources.Load<Sprite>(directory + "Weapons/shield_lv" + shieldLevel);
				battleWeapons[i].sprite = Resources.Load<Sprite>(directory + "Weapons/" + weapon);
				battleUserFaces[i].SetCustom(skinColor, eyeType, hatColor, hatType);
			}
		}
		/// <summary>
		/// Toggles pose2 and pose1 every 0.5 seconds while canAnimate is true; the check after the
		/// first wait keeps the loop from overwriting a pose another routine set in the meantime.
		/// </summary>
		public IEnumerator BattleAnimate()
		{
			canAnimate = true;
			while (canAnimate)
			{
				pose1.SetActive(false);
				pose2.SetActive(true);
				yield return new WaitForSeconds(0.5f);
				if (!canAnimate)
				{
					break;
				}
				pose1.SetActive(true);
				pose2.SetActive(false);
				yield return new WaitForSeconds(0.5f);
			}
		}
		/// <summary>
		/// Takes 0.5 seconds to reach fightPos. A gemcount of 1 plays Attack1, 2 plays Attack2, and
		/// any other value, 0 included, plays Attack3. The start position is captured first so the
		/// avatar can return there, and the gems are cleared before the 0.5 second walk back.
		/// </summary>
		public IEnumerator Attack()
		{
			canAnimate = false;
			pose1.SetActive(true);
			pose2.SetActive(false);
			Vector2 currentPos = transform.position;
			iTween.MoveTo(gameObject, fightPos, 0.5f);
			yield return new WaitForSeconds(0.5f);
			if (gemcount == 1)
			{
				yield return Attack1();
			}
			else if (gemcount == 2)
			{
				yield return Attack2();
			}
			else
			{
				yield return Attack3();
			}
			ResetPower();
			yield return new WaitForSeconds(0.1f);
			iTween.MoveTo(gameObject, currentPos, 0.5f);
			yield return new WaitForSeconds(0.5f);
			// Attack3 leaves damage3 shown, so it is hidden here before idling resumes.
			damage3.SetActive(false);
			StartCoroutine(BattleAnimate());
		}

		/// <summary>
		/// Shows the fight pose for 0.15 seconds and starts damage1's explosion without waiting for
		/// it, 0.3 seconds in all.
		/// </summary>
		IEnumerator Attack1()
		{
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ATTACK_1, false);
			pose1.SetActive(false);
			fightPose.SetActive(true);
			yield return new WaitForSeconds(0.15f);
			StartCoroutine(damage1.Explode(false));
			pose1.SetActive(true);
			fightPose.SetActive(false);
			yield return new WaitForSeconds(0.15f);
		}

		/// <summary>
		/// Shows damage2 with the win pose for 0.5 seconds, then swaps fight and win poses every
		/// 0.1 seconds, 0.8 seconds in all.
		/// </summary>
		IEnumerator Attack2()
		{
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ATTACK_2, false);
			pose1.SetActive(false);
			winPose.SetActive(true);
			damage2.SetActive(true);
			yield return new WaitForSeconds(0.5f);
			fightPose.SetActive(true);
			winPose.SetActive(false);
			yield return new WaitForSeconds(0.1f);
			fightPose.SetActive(false);
			winPose.SetActive(true);
			yield return new WaitForSeconds(0.1f);
			fightPose.SetActive(true);
			winPose.SetActive(false);
			yield return new WaitForSeconds(0.1f);
			pose1.SetActive(true);
			fightPose.SetActive(false);
			damage2.SetActive(false);
		}

		/// <summary>
		/// Stars fly in while the win pose blinks four times at 0.04 seconds; then damage3 appears
		/// and the fight and win poses alternate four times at 0.08 seconds.
		/// </summary>
		IEnumerator Attack3()
		{
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ATTACK_3, false);
			pose1.SetActive(false);
			winPose.SetActive(true);
			StartCoroutine(Stars());
			yield return new WaitForSeconds(0.4f);
			for (int idx = 0; idx < 4; idx++)
			{
				winPose.SetActive(false);
				yield return new WaitForSeconds(0.04f);
				winPose.SetActive(true);
				yield return new WaitForSeconds(0.04f);
			}
			yield return new WaitForSeconds(0.4f);
			damage3.SetActive(true);
			for (int idx = 0; idx < 4; idx++)
			{
				fightPose.SetActive(true);
				winPose.SetActive(false);
				yield return new WaitForSeconds(0.08f);
				fightPose.SetActive(false);
				winPose.SetActive(true);
				yield return new WaitForSeconds(0.08f);
			}
			pose1.SetActive(true);
			winPose.SetActive(false);
		}

		/// <summary>
		/// Sends each star to its parent's local origin over 0.7 seconds, starting one every 0.1
		/// seconds; iTween calls OnStarFinish with that star when its move completes.
		/// </summary>
		IEnumerator Stars()
		{
			for (int i = 0; i < stars.Length; i++)
			{
				stars[i].SetActive(true);
				iTween.MoveTo(stars[i], iTween.Hash(
					"position", Vector3.zero,
					"islocal", true,
					"time", 0.7f,
					"oncompletetarget", gameObject,
					"oncomplete", nameof(OnStarFinish),
					"oncompleteparams", stars[i]
				));
				yield return new WaitForSeconds(0.1f);
			}
		}

		void OnStarFinish(GameObject star)
		{
			star.SetActive(false);
		}

		/// <summary>
		/// Shows the first gemcount gems, so gemcount must not exceed the length of gems, nor of
		/// gemImages, since UpdateFade reads that many.
		/// </summary>
		public void SaveAttack(int gemcount)
		{
			this.gemcount = gemcount;
			for (int i = 0; i < gemcount; i++)
			{
				gems[i].SetActive(true);
			}
		}

		public void ResetPower()
		{
			for (int i = 0; i < gems.Length; i++)
			{
				gems[i].SetActive(false);
			}
			gemcount = 0;
		}

		public void Damage()
		{
			StartCoroutine(explosion.Explode(false));
		}

		public void Win()
		{
			canAnimate = false;
			winPose.SetActive(true);
			pose1.SetActive(false);
			pose2.SetActive(false);
		}
		/// <summary>
		/// Fades pose1's images, the user icon and the shown gems from white to clear over 2
		/// seconds, then fades the name from black to clear over 0.5 seconds.
		/// </summary>
		public IEnumerator FadeOut()
		{
			canAnimate = false;
			pose1.SetActive(true);
			pose2.SetActive(false);
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", Color.white,
				"to", Color.clear,
				"time", 2,
				"onupdate", nameof(UpdateFade),
				"onupdatetarget", gameObject
			));
			yield return new WaitForSeconds(2f);
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", Color.black,
				"to", Color.clear,
				"time", 0.5f,
				"onupdate", nameof(UpdateText),
				"onupdatetarget", gameObject
			));
			yield return new WaitForSeconds(0.5f);
		}
		/// <summary>
		/// Called by iTween on every step of the first tween in FadeOut; the child images are
		/// looked up again on each call.
		/// </summary>
		void UpdateFade(Color color)
		{
			Image[] images = pose1.GetComponentsInChildren<Image>();
			for (int i = 0; i < images.Length; i++)
			{
				images[i].color = color;
			}
			currentUserIcon.color = color;
			for (int i = 0; i < gemcount; i++)
			{
				gemImages[i].color = color;
			}
		}
		void UpdateText(Color color)
		{
			playerName.color = color;
		}
	}
}

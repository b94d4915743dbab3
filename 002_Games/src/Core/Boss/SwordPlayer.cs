/*
 * Builds the sword-wielding player figure for the boss battle. SetUp runs the shared setup, skins
 * each per-type battle image from Resources and moves the monster-attack effects under the
 * monster. The three attack coroutines play timed sequences that swap the pose1, fightPose and
 * winPose objects and show damage effects. Effects started with StartCoroutine inside an attack
 * run alongside it and can outlast it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Boss
{
	public class SwordPlayer : AbstractPlayer
	{
		[SerializeField]
		private Transform monsterAttacks;
		[SerializeField]
		private GameObject[] stars;
		[SerializeField]
		private Explosion damage1;
		[SerializeField]
		private GameObject damage2;
		[SerializeField]
		private GameObject damage3;
		[SerializeField]
		private Image[] battleBodies;
		[SerializeField]
		private Image[] battleClothes;
		[SerializeField]
		private Image[] battleWeapons;
		[SerializeField]
		private Image[] battleShields;
		[SerializeField]
		private Monster.Utils.UserFace[] battleUserFaces;

		public override void SetUp(string name, string token, bool isUser, string skinColor, string clothesColor, string eyeType, string hatType, string hatColor, string weapon, string shieldLevel, Transform monster, Monster.Utils.World world, bool isBoss)
		{
			base.SetUp(name, token, isUser, skinColor, clothesColor, eyeType, hatType, hatColor, weapon, shieldLevel, monster, world, isBoss);
			// Each battle array is indexed by position in types, so all five arrays need at least
			// types.Length entries.
			for (int i=0; i<this.types.Length; i++){
				// For skinColor "2" and a type value T this loads
				// "Boss/Player/Bodies/skincolor2_T"; a missing file leaves the sprite null.
				this.battleBodies[i].sprite = Resources.Load<Sprite>("Boss/Player/Bodies/skincolor" + skinColor + "_" + this.types[i]);
				this.battleClothes[i].sprite = Resources.Load<Sprite>("Boss/Player/Clothes/wear" + clothesColor + "_" + this.types[i]);
				this.battleShields[i].sprite = Resources.Load<Sprite>("Boss/Player/Weapons/shield_lv" + shieldLevel);
				this.battleWeapons[i].sprite = Resources.Load<Sprite>("Boss/Player/Weapons/" + weapon);
				// Arguments go in skin, eye, hat colour, hat order.
				this.battleUserFaces[i].SetCustom(skinColor, eyeType, hatColor, hatType);
			}
			monsterAttacks.SetParent(monster);
			// Set after reparenting, so the offset is relative to the monster: a boss gets (40,
			// -120) in RobotWorld and (70, -120) elsewhere, and any other player gets (110, -63).
			monsterAttacks.localPosition = isBoss 
				? new Vector2(world == Monster.Utils.World.RobotWorld ? 40 : 70, -120)
				: new Vector2(110, -63);
		}

		override protected IEnumerator Attack1()
		{
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ATTACK_1);
			pose1.SetActive(false);
			fightPose.SetActive(true);
			yield return new WaitForSeconds (.15f);
			// Not awaited, so the explosion plays while the pose returns; the attack itself lasts
			// 0.3 seconds.
			StartCoroutine (damage1.Explode(false));
			pose1.SetActive (true);
			fightPose.SetActive (false);
			yield return new WaitForSeconds (.15f);
		}

		override protected IEnumerator Attack2()
		{
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ATTACK_2);
			pose1.SetActive (false);
			winPose.SetActive (true);
			// damage2 stays visible for the whole 0.8-second sequence while the poses flicker
			// twice between win and fight.
			damage2.SetActive (true);
			yield return new WaitForSeconds (.5f);
			fightPose.SetActive (true);
			winPose.SetActive (false);
			yield return new WaitForSeconds (.1f);
			fightPose.SetActive (false);
			winPose.SetActive (true);
			yield return new WaitForSeconds (.1f);
			fightPose.SetActive (true);
			winPose.SetActive (false);
			yield return new WaitForSeconds (.1f);
			pose1.SetActive (true);
			fightPose.SetActive (false);
			damage2.SetActive (false);
		}

		override protected IEnumerator Attack3()
		{
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ATTACK_3);
			pose1.SetActive (false);
			winPose.SetActive (true);
			StartCoroutine (Stars ());
			yield return new WaitForSeconds (.4f);
			// Blinks winPose four times, 0.08 seconds per blink.
			for (int i = 0; i < 4; i++) {
				winPose.SetActive (false);
				yield return new WaitForSeconds (.04f);
				winPose.SetActive (true);
				yield return new WaitForSeconds (.04f);
			}
			yield return new WaitForSeconds (.4f);
			damage3.SetActive (true);
			for (int i = 0; i < 4; i++) {
				fightPose.SetActive (true);
				winPose.SetActive (false);
				yield return new WaitForSeconds (.08f);
				fightPose.SetActive (false);
				winPose.SetActive (true);
				yield return new WaitForSeconds (.08f);
			}
			pose1.SetActive (true);
			winPose.SetActive (false);
			// Not awaited, so damage3 stays on for 0.6 seconds after the attack returns.
			StartCoroutine (WaitThenTurnOff ());
		}

		IEnumerator WaitThenTurnOff() {
			yield return new WaitForSeconds (.6f);
			damage3.SetActive (false);
		}

		IEnumerator Stars() {
			for (int i = 0; i < this.stars.Length; i++) {
				this.stars [i].SetActive (true);
				// Each star flies to its parent's origin over 0.7 seconds, launched 0.1 seconds
				// apart; iTween then calls OnStarFinish by name with that star to hide it.
				iTween.MoveTo (this.stars [i], iTween.Hash ("position", Vector3.zero, "islocal", true, "time", .7f, "oncompletetarget", this.gameObject, "oncomplete", "OnStarFinish", "oncompleteparams", this.stars [i]));
				yield return new WaitForSeconds (.1f);
			}
		}

		void OnStarFinish(GameObject star) {
			star.SetActive (false);
		}
	}
}

/*
 * Gives the bow player its look and its three attacks. It loads sprites with bow-specific names
 * per pose, and it overrides Attack so the player fires in place with no lunge or return tween.
 * Each attack holds a raised pose while a charge or damage effect shows, then flickers between
 * fightPose and pose1 every 0.15s, and higher charge levels run longer.
 */
using System.Collections;
using Monster.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Boss
{
    public class BowPlayer : AbstractPlayer
    {
        #region serialized fields
        [SerializeField]
        private Transform monsterAttacks;
        
        [SerializeField]
        private GameObject effect1;

        [SerializeField]
        private GameObject effect2;

        [SerializeField]
        private GameObject damage1;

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
        private UserFace[] battleUserFaces;
        #endregion

        public override void SetUp(string name, string token, bool isUser, string skinColor, string clothesColor, string eyeType, string hatType, string hatColor, 
            string weapon, string shieldLevel, Transform monster, World world, bool isBoss)
        {
            base.SetUp(name, token, isUser, skinColor, clothesColor, eyeType, hatType, hatColor, weapon, shieldLevel, monster, world, isBoss);

            // Keeps the part after the first underscore; e.g. "bow_3" becomes "3", which then
            // loads "Weapons/bow_3". A weapon name with no underscore throws
            // IndexOutOfRangeException.
            weapon = weapon.Split('_')[1];
            
            // The loop runs once per pose suffix, so battleUserFaces needs four entries.
            for (var a = 0; a < types.Length; a++)
            {
                battleUserFaces[a].SetCustom(skinColor, eyeType, hatColor, hatType);
            }
            
            // The first three poses use "_bow" variants; the raise pose shares the sprite without
            // the suffix. E.g. skinColor "2" gives "Boss/Player/Bodies/skincolor2_battle01_bow".
            battleBodies[0].sprite = Resources.Load<Sprite>(directory + "Bodies/skincolor" + skinColor + "_battle01_bow");
            battleBodies[1].sprite = Resources.Load<Sprite>(directory + "Bodies/skincolor" + skinColor + "_battle02_bow");
            battleBodies[2].sprite = Resources.Load<Sprite>(directory + "Bodies/skincolor" + skinColor + "_atk_bow");
            battleBodies[3].sprite = Resources.Load<Sprite>(directory + "Bodies/skincolor" + skinColor + "_raise");
            
            battleClothes[0].sprite = Resources.Load<Sprite>(directory + "Clothes/wear" + clothesColor + "_battle01_bow");
            battleClothes[1].sprite = Resources.Load<Sprite>(directory + "Clothes/wear" + clothesColor + "_battle02_bow");
            battleClothes[2].sprite = Resources.Load<Sprite>(directory + "Clothes/wear" + clothesColor + "_atk_bow");
            battleClothes[3].sprite = Resources.Load<Sprite>(directory + "Clothes/wear" + clothesColor + "_raise");

            // Both idle poses share one bow sprite; the attack and raise poses each have their
            // own.
            battleWeapons[0].sprite = Resources.Load<Sprite>(directory + "Weapons/bow_" + weapon);
            battleWeapons[1].sprite = Resources.Load<Sprite>(directory + "Weapons/bow_" + weapon);
            battleWeapons[2].sprite = Resources.Load<Sprite>(directory + "Weapons/bow_atk_" + weapon);
            battleWeapons[3].sprite = Resources.Load<Sprite>(directory + "Weapons/bow_raise_" + weapon);

            // Reparented like the axe effects, but the boss offset here is the same in every
            // world.
            monsterAttacks.SetParent(monster);
            monsterAttacks.localPosition = isBoss ? new Vector2(70, -120) : new Vector2(110, -63);
        }

        /// <summary>
        /// Unlike the base version, this never tweens toward fightPos or back, so the player stays
        /// where it is and ConfirmPosition has no effect on it. It waits 0.1s before and after the
        /// attack, 0.2s plus the attack in all.
        /// </summary>
        public override IEnumerator Attack()
        {
            canAnimate = false;
            pose1.SetActive(true);
            pose2.SetActive(false);

            yield return new WaitForSeconds(0.1f);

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

            StartCoroutine(BattleAnimate());
        }

        /// <summary>
        /// effect1 plays with the raised pose for 0.5s. Then damage1 shows while fightPose and
        /// pose1 alternate for five 0.15s steps, with fightPose shown three times. Total is 1.25s.
        /// </summary>
        protected override IEnumerator Attack1()
        {
            AudioManager.Instance.PlaySE(Const.AudioName.SE_BOW_1);
            pose1.SetActive(false);
            winPose.SetActive(true);
            effect1.SetActive(true);

            yield return new WaitForSeconds(0.5f);

            winPose.SetActive(false);
            effect1.SetActive(false);
            damage1.SetActive(true);

            fightPose.SetActive(true);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(false);
            pose1.SetActive(true);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(true);
            pose1.SetActive(false);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(false);
            pose1.SetActive(true);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(true);
            pose1.SetActive(false);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(false);
            damage1.SetActive(false);
            pose1.SetActive(true);
        }

        /// <summary>
        /// Same pattern as Attack1 with effect2 and damage2, but the charge lasts 1.1s, so the
        /// total is 1.85s.
        /// </summary>
        protected override IEnumerator Attack2()
        {
            AudioManager.Instance.PlaySE(Const.AudioName.SE_BOW_2);
            pose1.SetActive(false);
            winPose.SetActive(true);
            effect2.SetActive(true);

            yield return new WaitForSeconds(1.1f);

            winPose.SetActive(false);
            effect2.SetActive(false);
            damage2.SetActive(true);

            fightPose.SetActive(true);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(false);
            pose1.SetActive(true);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(true);
            pose1.SetActive(false);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(false);
            pose1.SetActive(true);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(true);
            pose1.SetActive(false);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(false);
            damage2.SetActive(false);
            pose1.SetActive(true);
        }

        /// <summary>
        /// There is no separate charge effect: damage3 shows from the start, through the 1.8s
        /// raised pose and seven 0.15s flicker steps, with fightPose shown four times. Total is
        /// 2.85s.
        /// </summary>
        protected override IEnumerator Attack3()
        {
            AudioManager.Instance.PlaySE(Const.AudioName.SE_BOW_3);
            pose1.SetActive(false);
            winPose.SetActive(true);
            damage3.SetActive(true);

            yield return new WaitForSeconds(1.8f);

            winPose.SetActive(false);
            fightPose.SetActive(true);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(false);
            pose1.SetActive(true);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(true);
            pose1.SetActive(false);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(false);
            pose1.SetActive(true);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(true);
            pose1.SetActive(false);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(false);
            pose1.SetActive(true);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(true);
            pose1.SetActive(false);

            yield return new WaitForSeconds(0.15f);

            fightPose.SetActive(false);
            damage3.SetActive(false);
            pose1.SetActive(true);
        }
    }
}

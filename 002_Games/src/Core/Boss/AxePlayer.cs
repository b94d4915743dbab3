/*
 * Gives the axe player its look and its three attacks. SetUp loads body, clothes, shield and
 * weapon sprites for each of the four battle poses, applies the face settings to each pose, and
 * moves the damage-effect container under the monster. Each attack switches poses and shows one
 * damage effect, and higher charge levels hold the effect longer.
 */
using System.Collections;
using Monster.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Boss
{
    public class AxePlayer : AbstractPlayer
    {
        #region serialized fields
        [SerializeField]
        private Transform monsterAttacks;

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

        /// <summary>
        /// Paths are built as directory + folder + colour + "_" + pose suffix; e.g. skinColor "2"
        /// with "atk" gives "Boss/Player/Bodies/skincolor2_atk". Shield and weapon sprites are the
        /// same for every pose. All five arrays need at least four entries, one per suffix.
        /// </summary>
        public override void SetUp(string name, string token, bool isUser, string skinColor, string clothesColor, string eyeType, string hatType, string hatColor, 
            string weapon, string shieldLevel, Transform monster, World world, bool isBoss)
        {
            base.SetUp(name, token, isUser, skinColor, clothesColor, eyeType, hatType, hatColor, weapon, shieldLevel, monster, world, isBoss);

            for (var a = 0; a < types.Length; a++)
            {
                battleBodies[a].sprite = Resources.Load<Sprite>(directory + "Bodies/skincolor" + skinColor + "_" + types[a]);
                battleClothes[a].sprite = Resources.Load<Sprite>(directory + "Clothes/wear" + clothesColor + "_" + types[a]);
                battleShields[a].sprite = Resources.Load<Sprite>(directory + "Weapons/shield_lv" + shieldLevel);
                battleWeapons[a].sprite = Resources.Load<Sprite>(directory + "Weapons/" + weapon);

                battleUserFaces[a].SetCustom(skinColor, eyeType, hatColor, hatType);
            }

            // Moving the container under the monster makes the following localPosition relative to
            // the monster. There are three offsets: one for a boss in RobotWorld, one for other
            // bosses, and one for non-boss monsters.
            monsterAttacks.SetParent(monster);
            monsterAttacks.localPosition = isBoss ? new Vector2(world == World.RobotWorld ? 95 : 172, -148) : new Vector2(110, -63);
        }

        /// <summary>
        /// A single strike with fightPose and damage1 shown for 0.3s, after which pose1 is
        /// restored.
        /// </summary>
        protected override IEnumerator Attack1()
        {
            AudioManager.Instance.PlaySE(Const.AudioName.SE_AXE_1);
            pose1.SetActive(false);
            fightPose.SetActive(true);
            damage1.SetActive(true);

            yield return new WaitForSeconds(0.3f);

            fightPose.SetActive(false);
            damage1.SetActive(false);
            pose1.SetActive(true);
        }

        /// <summary>
        /// A raised pose for 0.55s, then a strike for 0.25s, 0.8s in all. damage2 stays visible for
        /// the whole attack.
        /// </summary>
        protected override IEnumerator Attack2()
        {
            AudioManager.Instance.PlaySE(Const.AudioName.SE_AXE_2);
            pose1.SetActive(false);
            winPose.SetActive(true);
            damage2.SetActive(true);

            yield return new WaitForSeconds(0.55f);

            winPose.SetActive(false);
            fightPose.SetActive(true);

            yield return new WaitForSeconds(0.25f);

            pose1.SetActive(true);
            fightPose.SetActive(false);
            damage2.SetActive(false);
        }

        /// <summary>
        /// A raised pose for 1.6s, then a strike for 0.3s, 1.9s in all. damage3 stays on after the
        /// attack ends and WaitThenTurnOff hides it one second later, so Attack moves back while
        /// the effect is still showing.
        /// </summary>
        protected override IEnumerator Attack3()
        {
            AudioManager.Instance.PlaySE(Const.AudioName.SE_AXE_3);
            pose1.SetActive(false);
            winPose.SetActive(true);
            damage3.SetActive(true);

            yield return new WaitForSeconds(1.6f);

            winPose.SetActive(false);
            fightPose.SetActive(true);

            yield return new WaitForSeconds(0.3f);

            pose1.SetActive(true);
            fightPose.SetActive(false);

            StartCoroutine(WaitThenTurnOff());
        }

        private IEnumerator WaitThenTurnOff()
        {
            yield return new WaitForSeconds(1);

            damage3.SetActive(false);
        }
    }
}

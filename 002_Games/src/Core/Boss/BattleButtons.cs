/*
 * Shows the charge level of the attack and turns the attack and save-attack buttons on or off.
 * IncreasePower raises the level by one, lighting two indicators and swapping the attack button
 * sprites for that level. ResetPower turns every indicator off and disables both buttons. The
 * save-attack button stays available only below the top level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Boss
{
    public class BattleButtons : MonoBehaviour
    {
        [SerializeField] private Image attackButtonImage;
        [SerializeField] private Button attackButton;
        [SerializeField] private GameObject attackDisabled;
        [SerializeField] private Button saveAttackButton;
        [SerializeField] private GameObject saveAttackDisabled;
        [SerializeField] private GameObject[] attackLevels;
        
        [SerializeField] private Sprite[] attackButtonOnSprites;
        [SerializeField] private Sprite[] attackButtonOffSprites;


        /// <summary>
        /// -1 means uncharged; IncreasePower makes it 0, 1 or 2.
        /// </summary>
        private int powerlevel = -1;

 
        /// <summary>
        /// Level p lights indicators 2p and 2p+1 0.1 s apart, e.g. the third call sets level 2 and
        /// lights indices 4 and 5. Three calls therefore need six indicators and three sprites in
        /// each array, and a fourth call before ResetPower would use indices 6 and 7.
        /// </summary>
        public IEnumerator IncreasePower()
        {
            powerlevel++;
            attackLevels[2 * powerlevel].SetActive(true);
            yield return new WaitForSeconds(0.1f);
            attackLevels[2 * powerlevel + 1].SetActive(true);
            yield return new WaitForSeconds(0.1f);
            attackButtonImage.sprite = attackButtonOnSprites[powerlevel];
            SpriteState spriteState = new SpriteState();
            spriteState.pressedSprite = attackButtonOffSprites[powerlevel];
            attackButton.spriteState = spriteState;
            ToggleAttackButton(true);
            // At level 2 saving is no longer offered.
            if (powerlevel == 2)
            {
                DisableSaveAttackButton();
            }
            else
            {
                ToggleSaveAttackButton(true);
            }
        }

        public void ResetPower()
        {
            powerlevel = -1;
            for (int i = 0; i < attackLevels.Length; i++)
            {
                attackLevels[i].SetActive(false);
            }
            DisableAttackButton();
            DisableSaveAttackButton();
        }

        /// <summary>
        /// Both toggles hide the disabled overlay whatever the value of active; only the Disable
        /// methods show it.
        /// </summary>
        public void ToggleAttackButton(bool active)
        {
            attackButton.interactable = active;
            attackDisabled.SetActive(false);
        }

        public void DisableAttackButton()
        {
            attackDisabled.SetActive(true);
            attackButton.interactable = false;
        }

        public void ToggleSaveAttackButton(bool active)
        {
            saveAttackButton.interactable = active;
            saveAttackDisabled.SetActive(false);
        }

        public void DisableSaveAttackButton()
        {
            saveAttackDisabled.SetActive(true);
            saveAttackButton.interactable = false;
        }
    }
}

/*
 * Drives the home map's boss spot. SetUp shows the mission icon and the broken bridge until the
 * boss is cleared, and the fixed bridge after that. The door button shows only when the boss is
 * cleared and has not been played today. OnUnlock swaps the bridges without touching the icons,
 * HideButtons hides the mission and hint icons, and OnToggleHelp shows or hides the help panel.
 */
using UnityEngine;

namespace Monster.Map {
    public class HomeBoss : AbstractBoss
    {
        [SerializeField] private GameObject missionIcon = null;
        [SerializeField] private GameObject doorButton = null;
        [SerializeField] private GameObject doorIcon = null;
        [SerializeField] private GameObject hintIcon = null;

        [SerializeField] private GameObject brokenBridge = null;
        [SerializeField] private GameObject fixedBridge = null;

        [SerializeField] private GameObject helpPanel = null;

        public override void SetUp(bool cleared, bool playedToday)
        {
            missionIcon.SetActive(!cleared);
            doorButton.SetActive(cleared && !playedToday);
            doorIcon.SetActive(true);
            brokenBridge.SetActive(!cleared);
            fixedBridge.SetActive(cleared);
        }

        public override void HideButtons()
        {
            missionIcon.SetActive(false);
            hintIcon.SetActive(false);
        }

        public override void OnUnlock()
        {
            brokenBridge.SetActive(false);
            fixedBridge.SetActive(true);
        }

        public void OnToggleHelp(bool on)
        {
            helpPanel.SetActive(on);
        }
    }
}

/*
 * Drives the robot map's boss spot. SetUp shows the mission icon and the closed gate until the
 * boss is cleared, then the open gate. The door button shows only when the boss is cleared and has
 * not been played today. OnUnlock opens the gate and shows the door button whether or not it was
 * played today. HideButtons hides both icons, and OnToggleHelp toggles help.
 */
using UnityEngine;

namespace Monster.Map {
    public class RobotBoss : AbstractBoss
    {
        [SerializeField] private GameObject missionIcon = null;
        [SerializeField] private GameObject doorButton = null;
        [SerializeField] private GameObject gateOn = null;
        [SerializeField] private GameObject gateOff = null;
        [SerializeField] private GameObject hintIcon = null;

        [SerializeField] private GameObject helpPanel = null;

        public override void SetUp(bool cleared, bool playedToday)
        {
            missionIcon.SetActive(!cleared);
            doorButton.SetActive(cleared && !playedToday);
            gateOn.SetActive(!cleared);
            gateOff.SetActive(cleared);
        }

        public override void HideButtons()
        {
            missionIcon.SetActive(false);
            hintIcon.SetActive(false);
        }

        public override void OnUnlock()
        {
            gateOn.SetActive(false);
            gateOff.SetActive(true);
            doorButton.SetActive(true);
        }

        public void OnToggleHelp(bool on)
        {
            helpPanel.SetActive(on);
        }
    }
}

/*
 * Drives the season map's boss spot with a single gate object. SetUp hides the gate and the
 * mission icon once the boss is cleared, and shows the door button only if it is cleared and not
 * played today. OnUnlock hides the gate and shows the door button. HideButtons hides both icons,
 * and OnToggleHelp toggles the help panel.
 */
using UnityEngine;

namespace Monster.Map {
    public class SeasonBoss : AbstractBoss
    {
        [SerializeField] private GameObject missionIcon = null;
        [SerializeField] private GameObject doorButton = null;
        [SerializeField] private GameObject gate = null;
        [SerializeField] private GameObject hintIcon = null;

        [SerializeField] private GameObject helpPanel = null;

        public override void SetUp(bool cleared, bool playedToday)
        {
            missionIcon.SetActive(!cleared);
            doorButton.SetActive(cleared && !playedToday);
            gate.SetActive(!cleared);
        }

        public override void HideButtons()
        {
            missionIcon.SetActive(false);
            hintIcon.SetActive(false);
        }

        public override void OnUnlock()
        {
            gate.SetActive(false);
            doorButton.SetActive(true);
        }

        public void OnToggleHelp(bool on)
        {
            helpPanel.SetActive(on);
        }
    }
}

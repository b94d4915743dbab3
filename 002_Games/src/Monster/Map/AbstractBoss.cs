/*
 * Base class for a boss panel. Subclasses supply setup, button hiding and unlock behaviour, while
 * the back, view-missions and start-boss handlers forward to the MissionView passed in through
 * SetMissionView, which must be set before any of those handlers runs.
 */
using Monster.Utils;
using UnityEngine;

namespace Monster.Map
{
    public abstract class AbstractBoss : MonoBehaviour
    {
        private MissionView missionView = null;

        public abstract void SetUp(bool cleared, bool playedToday);
        public abstract void HideButtons();
        public abstract void OnUnlock();

        public void SetMissionView(MissionView missionView)
        {
            this.missionView = missionView;
        }

        public void OnBack()
        {
            missionView.OnBack();
        }

        public void OnViewMissions()
        {
            missionView.OnViewMissions();
        }

        public void OnStartBoss()
        {
            missionView.SelectBoss();
        }
    }
}

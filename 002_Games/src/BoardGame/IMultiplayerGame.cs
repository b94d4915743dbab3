/*
 * Base for multiplayer board games. Starting a game sets the model's play time to 99999.
 * Subclasses call InitRemoveDefaultCanvases to hide four scene UI objects: each one gets a
 * CanvasGroup with zero alpha and with raycast blocking and interactivity turned off.
 */
using Tween = DG.Tweening.Tween;
using UnityEngine;
using UnityEngine.UI;
namespace BoardGame
{
    public class IMultiplayerGame : IGameController
    {
        CanvasGroup timer;
        CanvasGroup statusFrame;
        CanvasGroup btns;
        CanvasGroup stageName;
        public override void OnStartedGame()
        {
            base.OnStartedGame();
            gameModel.SetPlayTime(99999);
        }

        /// <summary>
        /// Does nothing once restarted is set. Otherwise GameObject.Find needs active objects named
        /// Timer, StatusFrame, Btns and StageName. The null checks stop a repeat call on the same
        /// instance from adding a second CanvasGroup.
        /// </summary>
        protected void InitRemoveDefaultCanvases()
        {
            if (restarted)
                return;

            if (timer == null)
                timer = GameObject.Find("Timer").AddComponent<CanvasGroup>();

            if (statusFrame == null)
                statusFrame = GameObject.Find("StatusFrame").AddComponent<CanvasGroup>();

            if (btns == null)
                btns = GameObject.Find("Btns").AddComponent<CanvasGroup>();

            if (stageName == null)
                stageName = GameObject.Find("StageName").AddComponent<CanvasGroup>();

            SetCanvasGroupsVisible(timer, false);
            SetCanvasGroupsVisible(statusFrame, false);
            SetCanvasGroupsVisible(btns, false);
            SetCanvasGroupsVisible(stageName, false);
        }

        protected void SetCanvasGroupsVisible(CanvasGroup canvas, bool isVisible)
        {
            canvas.alpha = isVisible ? 1 : 0;
            canvas.blocksRaycasts = isVisible;
            canvas.interactable = isVisible;
        }
    }
}

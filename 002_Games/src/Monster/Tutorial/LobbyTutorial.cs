/*
 * Runs the lobby tutorial. Each step puts localized text in one shared info box, places the box
 * and a yellow arrow, and shows or hides a weapon popup; some texts have "NAME" replaced by the
 * saved user name. The click handling keeps a counter: the first screen click hides the box and
 * sends a matchmaker update. Every later click hides the box and starts the lobby's end animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Monster.Lobby;
using Monster.Utils;

namespace Monster.Tutorial
{
    public class LobbyTutorial : MonoBehaviour
    {
        [SerializeField]
        private GameObject cancelButton;
        [SerializeField]
        private GameObject screenButton;
        [SerializeField]
        private Transform infoBox;
        [SerializeField]
        private Text infoText;
        [SerializeField]
        private Transform yellowArrow;
        [SerializeField]
        private GameObject weaponPopup;

        [SerializeField]
        private Lobby.Lobby lobby;
        [SerializeField]
        private Matchmaker matachmaker;

        /// <summary>
        /// Counts screen clicks; only zero versus non-zero changes what OnScreenClick does.
        /// </summary>
        private int part;

        public IEnumerator ShowTutorial1()
        {
            // The cancel button is hidden first; the overlay and its click catcher appear only
            // after a two-second wait.
            cancelButton.SetActive(false);
            infoText.text = GetI2("tutorialLobby1");
            yield return new WaitForSeconds(2);
            gameObject.SetActive(true);
            screenButton.SetActive(true);
        }

        public void ShowTutorial2()
        {
            infoText.text = GetI2("tutorialLobby2");
            infoBox.localPosition = new Vector3(284, -268, 0);
            infoBox.gameObject.SetActive(true);
        }

        public IEnumerator ShowTutorial3()
        {
            // PlayerPrefs.GetString returns an empty string when no name is stored, so the
            // placeholder then simply disappears.
            infoText.text = GetI2("tutorialLobby3").Replace("NAME", PlayerPrefs.GetString(Constants.USER_NAME));
            yield return new WaitForSeconds(2);
            infoBox.gameObject.SetActive(false);
        }

        public void ShowTutorial4()
        {
            infoText.text = GetI2("tutorialLobby4").Replace("NAME", PlayerPrefs.GetString(Constants.USER_NAME));
            infoBox.gameObject.SetActive(true);
            yellowArrow.gameObject.SetActive(true);
        }

        public void HideTutorial4()
        {
            infoBox.gameObject.SetActive(false);
            yellowArrow.gameObject.SetActive(false);
        }

        public IEnumerator ShowTutorial5()
        {
            infoText.text = GetI2("tutorialLobby5");
            // The box and arrow are placed, and the arrow is turned 315 degrees about z, before
            // they are shown, so they appear already in position. The arrow and popup follow half
            // a second after the box.
            infoBox.localPosition = new Vector3(-273, -388, 0);
            yellowArrow.localPosition = new Vector3(594, -317, 0);
            yellowArrow.localEulerAngles = new Vector3(0,0,315);
            infoBox.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            yellowArrow.gameObject.SetActive(true);
            weaponPopup.SetActive(true);
        }
        
        public void HideTutorial5()
        {
            weaponPopup.SetActive(false);
            infoBox.gameObject.SetActive(false);
            yellowArrow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clears the arrow and popup left by step 5, moves the box to x 0, and re-enables the
        /// screen button for the next click.
        /// </summary>
        public void ShowTutorial6()
        {
            yellowArrow.gameObject.SetActive(false);
            weaponPopup.SetActive(false);
            infoText.text = GetI2("tutorialLobby7");
            infoBox.localPosition = new Vector3(0, -388, 0);
            infoBox.gameObject.SetActive(true);
            screenButton.SetActive(true);
        }

        public void OnScreenClick()
        {
            // Hidden on every click; within this class only ShowTutorial1 and ShowTutorial6 turn
            // it back on.
            screenButton.SetActive(false);
            if(part == 0)
            {
                infoBox.gameObject.SetActive(false);

                matachmaker.SendUpdate();
            }
            else
            {
                infoBox.gameObject.SetActive(false);

                StartCoroutine(lobby.StartEndAnimation());
            }
            part++;
        }

        private string GetI2(string name)
        {
            return LocalizationManager.GetTranslation(name);
        }
    }
}

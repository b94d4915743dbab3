/*
 * Name entry panel that enables its OK button only when text is present. It raises OnNameFinished
 * with the entered text when the player confirms and OnNameExit when the player backs out.
 */
using Monster.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Monster.UserSettings
{
    public class NameInput : MonoBehaviour
    {
        [SerializeField]
        private InputField nameInput = null;
        [SerializeField]
        private GameObject nameOkButtonActive = null;
        [SerializeField]
        private GameObject nameOkButtonInactive = null;

        public string CurrentName;
        private System.Action lastAction;

        public event OnNameFinished OnNameFinished;
        public event OnNameExit OnNameExit;

        private void Start()
        {
            nameInput.text = CurrentName;
            nameInput.onValueChanged.AddListener(
                (a) =>
                {
                    CheckNameInput();
                }
                );
            CheckNameInput();
        }

        private void OnEnable()
        {
            // Each enable saves the back-key action in force; OnBack restores it after raising
            // OnNameExit.
            lastAction = Singleton<AndroidEscape>.Instance.GetAction();
            Singleton<AndroidEscape>.Instance.SetAction(OnBack);
        }

        private void CheckNameInput()
        {
            // Only an empty string counts as empty, so whitespace alone enables the OK button.
            bool isInputEmpty = string.IsNullOrEmpty(nameInput.text);
            nameOkButtonActive.SetActive(!isInputEmpty);
            nameOkButtonInactive.SetActive(isInputEmpty);
        }

        public void OnNameOk()
        {
            OnNameFinished(nameInput.text);
        }

        public void OnBack()
        {
            OnNameExit();
            Singleton<AndroidEscape>.Instance.SetAction(lastAction);
        }
    }
}

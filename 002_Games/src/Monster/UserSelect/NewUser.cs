/*
 * Runs new-user creation: the name input collects a name, then the player creator collects the
 * appearance choices, and CreateUser posts both to the server under the slot number set earlier
 * through SetUserNum. Outside the tutorial, a created user returns the player to the user list. In
 * tutorial mode, the new user is selected at once, its token and costume are saved, and the
 * tutorial object is told after each step. Start subscribes to both child components' events, so
 * their callbacks land in the handlers below.
 */
using Monster.HTTP;
using Monster.Tutorial;
using Monster.UserSettings;
using Monster.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Monster.UserSelect
{

    public class NewUser : MonoBehaviour
    {
        [SerializeField]
        private NewUserTutorial tutorial;

        [SerializeField]
        private NameInput nameInput = null;
        [SerializeField]
        private PlayerCreator playerCreator = null;
        [SerializeField]
        private GameObject[] closeButtons = null;

        private string userName;
        private bool isTutorial;

        /// <summary>
        /// Holds the slot number of the user being created. It is static so that the value
        /// UserSelect sets before replacing the scene is still there when CreateUser runs.
        /// </summary>
        private static int userNum = 0;

        private void Start()
        {
            nameInput.CurrentName = string.Empty;
            nameInput.OnNameFinished += OnNameFinished;
            nameInput.OnNameExit += OnNameInputClose;
            playerCreator.OnPlayerComplete += OnPlayerComplete;
            playerCreator.OnPlayerExit += OnPlayerExit;

            // The flag is stored as a string and parsed as a boolean. With no stored value the
            // default "False" applies, so a first run starts in tutorial mode.
            isTutorial = !System.Convert.ToBoolean(PlayerPrefs.GetString(Constants.FINISHED_TUTORIAL, "False"));
            // In tutorial mode, the close buttons are hidden and the back key is given no action,
            // so creation cannot be left part way.
            if (isTutorial)
            {
                for(int i=0; i < closeButtons.Length; i++)
                {
                    closeButtons[i].SetActive(false);
                }
                tutorial.gameObject.SetActive(true);
                Singleton<AndroidEscape>.Instance.SetAction(null);
            }

            Singleton<MonsterSceneLoader>.Instance.LoadingMain(false);
        }

        public static void SetUserNum(int num)
        {
            userNum = num;
        }

        public void OnNameFinished(string name)
        {
            userName = name;
            nameInput.gameObject.SetActive(false);
            if (isTutorial)
            {
                tutorial.OnNameSet(name);
            }
            playerCreator.gameObject.SetActive(true);
        }

        /// <summary>
        /// Returns to the user list only outside the tutorial; during the tutorial, a close request
        /// does nothing.
        /// </summary>
        public void OnNameInputClose()
        {
            if (isTutorial)
            {
                return;
            }
            Singleton<MonsterSceneLoader>.Instance.Replace(Scene.UserSelect);
        }

        public void OnPlayerComplete(string skinNum, string eyeNum, string colorNum, string hatNum, string hatColorNum)
        {
            StartCoroutine(CreateUser(skinNum, eyeNum, colorNum, hatNum, hatColorNum));
        }

        IEnumerator CreateUser(string skinNum, string eyeNum, string colorNum, string hatNum, string hatColorNum)
        {
            WWWManager manager = WWWManager.Instance;
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("name", userName);
            data.Add("usernum", userNum.ToString());
            data.Add("face", skinNum);
            data.Add("eye", eyeNum);
            data.Add("clothes", colorNum);
            data.Add("hat", hatNum);
            data.Add("hatcolor", hatColorNum);

            // Waits for the create request. If it is cancelled, the player goes back to the start
            // scene with the main loading screen shown.
            yield return manager.SendData(data, "users/create");

            if (manager.Cancelled())
            {
                Singleton<MonsterSceneLoader>.Instance.LoadingMain(true);
                Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Start);
                yield break;
            }

            if (isTutorial)
            {
                // A tutorial player is selected straight away instead of being returned to the
                // user list.
                StartCoroutine(OnCreateUserTutorial(userNum));
            }
            else
            {
                Singleton<MonsterSceneLoader>.Instance.LoadingMain(true);
                Singleton<MonsterSceneLoader>.Instance.Replace(Scene.UserSelect);
            }
        }

        /// <summary>
        /// Sends the same selection request the user list uses, stores the returned token, saves
        /// the name and costume as read back from the server, and then tells the tutorial the
        /// clothes are set.
        /// </summary>
        IEnumerator OnCreateUserTutorial(int userNum)
        {
            WWWManager manager = WWWManager.Instance;
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("usernum", userNum.ToString());


            yield return manager.SendData(data, "users/select_user");

            if (manager.Cancelled())
            {
                Singleton<MonsterSceneLoader>.Instance.LoadingMain(true);
                Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Start);
                yield break;
            }

            JsonNode response = manager.GetResponse();

            JsonNode user = response["user"];
            PlayerPrefs.SetString(Constants.USER_TOKEN, user["token"].Get<string>());
            string name = user["name"].Get<string>();
            string faceName = user["face"].Get<string>();
            string eyeName = user["eye"].Get<string>();
            string hatColorName = user["hatcolor"].Get<string>();
            string hatName = user["hat"].Get<string>();
            string clothesName = user["clothes"].Get<string>();
            UserFace.SaveName(name);
            UserFace.SaveCostume(faceName, eyeName, hatColorName, hatName, clothesName);
            tutorial.OnClothesSet();
        }

        public void OnPlayerExit()
        {
            if (isTutorial)
            {
                return;
            }
            nameInput.gameObject.SetActive(true);
            playerCreator.gameObject.SetActive(false);
        }
    }
}

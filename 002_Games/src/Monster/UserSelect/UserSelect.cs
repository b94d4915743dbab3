/*
 * Drives the user-select scene. Start fetches users, news, login status and the count of unlocked
 * slots, then reveals six slots one by one as a user, an empty create slot or a locked slot.
 * Selecting a user stores its token and costume before moving to the map. Creating a user passes
 * the slot number to the new-user scene. Deletion walks through a list, a confirm panel and a
 * final popup; each step points the back key at the step before it, and only the last one sends
 * the delete request.
 */
using Monster.HTTP;
using Monster.UI.StartMenu;
using Monster.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Monster.UserSelect
{
    public class UserSelect : MonoBehaviour
    {
        [SerializeField]
        private GameObject notificationObject;
        [SerializeField]
        private CreateUser[] newButtons;
        [SerializeField]
        private GameObject[] lockedButtons;
        [SerializeField]
        private UserSelectButton[] userSelectButtons;

        [SerializeField]
        private GeneralSettings settings;
        [SerializeField]
        private NewsView newsView;

        [SerializeField]
        private GameObject deleteBackground;
        [SerializeField]
        private GameObject chooseUserToDeletePanel;
        [SerializeField]
        private UserSelectButton[] deleteUserButtons;
        [SerializeField]
        private GameObject finalDeletePanel;
        [SerializeField]
        private GameObject deletePopup;
        [SerializeField]
        private UserSelectButton finalDeleteUserButton;

        [SerializeField]
        private GameObject goodbyePanel;
        [SerializeField]
        private UserSelectButton goodbyeUser;

        [SerializeField]
        private ButtonAnimator addUserButton;

        private JsonNode allUsers;
        /// <summary>
        /// Number of slots that are not locked. Start subtracts one for each locked slot, and
        /// ShowNewUserSlots begins unlocking at this index.
        /// </summary>
        private int usingSlots = 6;

        /// <summary>
        /// Position in allUsers (not a slot number) of the user picked for deletion; -1 until a
        /// pick is made.
        /// </summary>
        private int toDelete = -1;

        IEnumerator Start()
        {
            // From the user list, the back key returns to the start scene.
            Singleton<AndroidEscape>.Instance.SetAction(OnBack);
            WWWManager manager = WWWManager.Instance;

            // A single request returns the users, login status, news and number of unlocked extra
            // slots.
            yield return manager.SendData(null, "user_menu");

            if (manager.Cancelled())
            {
                Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Start);
                yield break;
            }

            JsonNode result = manager.GetResponse();
            allUsers = result["users"];
            // With no users and the tutorial not finished, the player is sent straight to user
            // creation.
            if(allUsers.Count == 0 && !System.Convert.ToBoolean(PlayerPrefs.GetString(Constants.FINISHED_TUTORIAL)))
            {
                Singleton<MonsterSceneLoader>.Instance.Replace(Scene.NewUser);
            }

            settings.SetSnsStatus(result["logins"]);
            newsView.SetNews(result["news"]);


            int unlockedUsers = (int)result["unlocked_users"].Get<long>();
            // If existing users plus unlocked empty slots fill all six, nothing is left to unlock,
            // so the add-user button is dimmed.
            if(allUsers.Count + unlockedUsers == 6)
            {
                addUserButton.Interactable(false, 0.5f);
            }

            Singleton<MonsterSceneLoader>.Instance.LoadingMain(false);

            // If the start menu's music is still playing, the menu track fades in; otherwise it
            // starts over two seconds. The flag is cleared either way.
            if (Monster.UI.StartMenu.StartMenu.PlayingBgm)
            {
                StartCoroutine(AudioManager.Instance.FadeInBgm(Const.AudioName.BGM_USER_MENU));
            }
            else
            {
                AudioManager.Instance.PlayBGM(Const.AudioName.BGM_USER_MENU, 2f);
            }
            Monster.UI.StartMenu.StartMenu.PlayingBgm = false;

            int unlockSlots = unlockedUsers;

            // Each slot index i is matched against the users' user_num. Unmatched slots become
            // create slots while unlocked ones remain, and locked slots after that. Example: users
            // in slots 0 and 1 with one unlocked slot give slot 2 a create button, lock slots 3 to
            // 5 and leave usingSlots at 3.
            for (int i = 0; i < userSelectButtons.Length; i++)
            {
                int userIndex = -1;

                for (int j = 0; j < allUsers.Count; j++)
                {
                    if (allUsers[j]["user_num"].Get<long>() == i)
                    {
                        userIndex = j;
                    }
                }

                if (userIndex != -1)
                {
                    JsonNode user = allUsers[userIndex];
                    UserSelectButton button = userSelectButtons[i];
                    button.SetUser(
                        user["name"].Get<string>(),
                        user["level"].Get<long>().ToString(),
                        user["face"].Get<string>(),
                        user["eye"].Get<string>(),
                        user["clothes"].Get<string>(),
                        user["hat"].Get<string>(),
                        user["hatcolor"].Get<string>());
                    button.gameObject.SetActive(true);
                    button.Animate();
                }
                else
                {
                    if (unlockSlots != 0)
                    {
                        newButtons[i].Show(false);
                        unlockSlots--;
                    }
                    else
                    {
                        lockedButtons[i].SetActive(true);
                        usingSlots--;
                    }
                }
                // The half-second pause makes the slots appear one after another; the notification
                // object is shown only after the last slot.
                yield return new WaitForSeconds(0.5f);
            }
            notificationObject.SetActive(true);
        }

        public void OnAddedUsers(int added)
        {
            StartCoroutine(ShowNewUserSlots(added));
        }

        /// <summary>
        /// Unlocks slots from usingSlots to usingSlots+added-1, half a second apart, which relies
        /// on the locked slots starting at usingSlots. Example: usingSlots 3 and added 2 reveal
        /// slots 3 and 4 and leave usingSlots at 5.
        /// </summary>
        IEnumerator ShowNewUserSlots(int added)
        {
            for (int i = usingSlots; i < usingSlots+added; i++)
            {
                yield return new WaitForSeconds(0.5f);
                lockedButtons[i].SetActive(false);
                newButtons[i].Show(true);
            }
            usingSlots += added;
            if(usingSlots == 6)
            {
                addUserButton.Interactable(false, 0.5f);
            }
        }

        public bool HasUsers()
        {
            return allUsers.Count > 0;
        }

        /// <summary>
        /// userNum is a slot index here. It is sent to the server and also indexes
        /// userSelectButtons.
        /// </summary>
        public void OnSelected(int userNum)
        {
            StartCoroutine(LoadMap(userNum));
        }

        /// <summary>
        /// The slot number reaches the creation scene through NewUser's static field, which must be
        /// set before the scene is replaced.
        /// </summary>
        public void OnCreate(int userNum)
        {
            NewUser.SetUserNum(userNum);
            Singleton<MonsterSceneLoader>.Instance.LoadingMain(true);
            Singleton<MonsterSceneLoader>.Instance.Replace(Scene.NewUser);
        }

        IEnumerator LoadMap(int userNum)
        {
            Singleton<MonsterSceneLoader>.Instance.LoadingMain(true);
            WWWManager manager = WWWManager.Instance;
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("usernum", userNum.ToString());


            yield return manager.SendData(data, "users/select_user");

            if (manager.Cancelled())
            {
                Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Start);
                yield break;
            }

            JsonNode response = manager.GetResponse();

            JsonNode user = response["user"];
            PlayerPrefs.SetString(Constants.USER_TOKEN, user["token"].Get<string>());
            // The selected world from the response is stored alongside the token.
            PlayerPrefs.SetString(Constants.SELECTED_WORLD, response["world"].Get<string>());
            string name = user["name"].Get<string>();
            string faceName = user["face"].Get<string>();
            string eyeName = user["eye"].Get<string>();
            string hatColorName = user["hatcolor"].Get<string>();
            string hatName = user["hat"].Get<string>();
            string clothesName = user["clothes"].Get<string>();
            UserFace.SaveName(name);
            UserFace.SaveCostume(faceName, eyeName, hatColorName, hatName, clothesName);

            userSelectButtons[userNum].SetUserActive();

            // The one-second wait leaves the selected-user icon on screen before the map scene
            // loads.
            yield return new WaitForSeconds(1f);
            Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Map);
        }

        /// <summary>
        /// Delete buttons are filled by position in allUsers, not by slot, so the number handed to
        /// OnUserToDeleteSelected must be that position.
        /// </summary>
        public void OnRemoveUser()
        {
            for (int i = 0; i < allUsers.Count; i++)
            {
                JsonNode user = allUsers[i];
                UserSelectButton button = deleteUserButtons[i];
                button.SetUser(
                    user["name"].Get<string>(),
                    user["level"].Get<long>().ToString(),
                    user["face"].Get<string>(),
                    user["eye"].Get<string>(),
                    user["clothes"].Get<string>(),
                    user["hat"].Get<string>(),
                    user["hatcolor"].Get<string>());
                button.gameObject.SetActive(true);
            }

            settings.gameObject.SetActive(false);
            deleteBackground.SetActive(true);
            chooseUserToDeletePanel.SetActive(true);

            Singleton<AndroidEscape>.Instance.SetAction(OnCancelRemoveUser);
        }

        public void OnCancelRemoveUser()
        {
            settings.gameObject.SetActive(true);
            deleteBackground.SetActive(false);
            chooseUserToDeletePanel.SetActive(false);

            Singleton<AndroidEscape>.Instance.SetAction(settings.Close);
        }

        /// <summary>
        /// Back-key chain for deletion: the final popup goes back to this panel, this panel goes
        /// back to the user list, and the list goes back to settings.
        /// </summary>
        public void OnUserToDeleteSelected(int num)
        {
            toDelete = num;
            JsonNode user = allUsers[toDelete];
            finalDeleteUserButton.SetUser(
                    user["name"].Get<string>(),
                    user["level"].Get<long>().ToString(),
                    user["face"].Get<string>(),
                    user["eye"].Get<string>(),
                    user["clothes"].Get<string>(),
                    user["hat"].Get<string>(),
                    user["hatcolor"].Get<string>());
            chooseUserToDeletePanel.SetActive(false);
            finalDeletePanel.SetActive(true);

            Singleton<AndroidEscape>.Instance.SetAction(OnCancelDelete);
        }

        public void OnConfirmDelete()
        {
            finalDeletePanel.SetActive(false);
            deletePopup.SetActive(true);

            Singleton<AndroidEscape>.Instance.SetAction(OnLastCancelDelete);
        }

        public void OnCancelDelete()
        {
            chooseUserToDeletePanel.SetActive(true);
            finalDeletePanel.SetActive(false);

            Singleton<AndroidEscape>.Instance.SetAction(OnCancelRemoveUser);
        }

        public void OnLastConfirmDelete()
        {
            // The back key does nothing while the delete request runs.
            Singleton<AndroidEscape>.Instance.SetAction(null);
            deletePopup.SetActive(false);
            StartCoroutine(SendDelete());
        }

        IEnumerator SendDelete()
        {
            Singleton<MonsterSceneLoader>.Instance.LoadingSub(true);
            WWWManager manager = WWWManager.Instance;
            Dictionary<string, string> data = new Dictionary<string, string>();
            // The server is sent the user's own user_num, since toDelete is only a list position.
            data.Add("usernum", allUsers[toDelete]["user_num"].Get<long>().ToString());

            yield return manager.SendData(data, "users/delete");
            // If the request is cancelled, the scene is reloaded from scratch.
            if (manager.Cancelled())
            {
                Singleton<MonsterSceneLoader>.Instance.LoadingSub(false);
                Singleton<MonsterSceneLoader>.Instance.LoadingMain(true);
                Singleton<MonsterSceneLoader>.Instance.Replace(Scene.UserSelect);
                yield break;
            }

            JsonNode user = allUsers[toDelete];
            goodbyeUser.SetUser(
                    user["name"].Get<string>(),
                    user["level"].Get<long>().ToString(),
                    user["face"].Get<string>(),
                    user["eye"].Get<string>(),
                    user["clothes"].Get<string>(),
                    user["hat"].Get<string>(),
                    user["hatcolor"].Get<string>());

            goodbyePanel.SetActive(true);

            Singleton<MonsterSceneLoader>.Instance.LoadingSub(false);
        }

        public void OnLastCancelDelete()
        {
            deletePopup.SetActive(false);
            finalDeletePanel.SetActive(true);

            Singleton<AndroidEscape>.Instance.SetAction(OnCancelDelete);
        }

        /// <summary>
        /// Reloading the scene rebuilds the slots from a fresh user_menu request after a deletion.
        /// </summary>
        public void OnAcceptedDelete()
        {
            Singleton<MonsterSceneLoader>.Instance.Replace(Scene.UserSelect);
        }

        public void OnSettings()
        {
            settings.gameObject.SetActive(true);
            Singleton<AndroidEscape>.Instance.SetAction(settings.Close);
        }


        public void OnBack()
        {
            Singleton<MonsterSceneLoader>.Instance.LoadingMain(true);
            Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Start);
        }
    }
}

/*
 * Backs the settings screen on user select: SNS linking, account migration, sound, language, push
 * notifications and the contact panel. Start wires the SignIn callbacks and loads the stored
 * values into the controls. A finished SNS sign-in posts to accounts/add_sns, and a finished login
 * reloads the Start scene. SetSnsStatus turns the server's list of linked services into the
 * loggedIn flags and icons. The OnLine, OnGoogle and OnFacebook handlers read those flags to
 * choose between linking and asking to unlink. The busy flag starts true and is cleared when Start
 * finishes and after each request or popup ends.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using I2.Loc;
using Monster.HTTP;
using Monster.IAP;
using Monster.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Monster.UserSelect
{
public class GeneralSettings : MonoBehaviour
{
    [SerializeField]
    private UserSelect userSelect;

    [SerializeField]
    private GameObject snsPanel;

    [SerializeField]
    private GameObject migratePanel;

    [SerializeField]
    private GameObject settingsPanel;

    [SerializeField]
    private GameObject contactPanel;

    [SerializeField]
    private Utils.SignIn signIn;

    [SerializeField]
    private GameObject[] snsActiveIcons;

    [SerializeField]
    private GameObject[] snsInactiveIcons;

    [SerializeField]
    private GameObject removeSnsPopup;

    [SerializeField]
    private Text errorMessage;

    [SerializeField]
    private GameObject errorPopup;

    [SerializeField]
    private Text migrateId;

    [SerializeField]
    private Text migratePass;

    [SerializeField]
    private InputField idInput;

    [SerializeField]
    private InputField passInput;

    [SerializeField]
    private GameObject migratePopup;

    [SerializeField]
    private GameObject[] pushButtons;

    [SerializeField]
    private Slider bgmSlider;

    [SerializeField]
    private Slider seSlider;

    [SerializeField]
    private Dropdown languageDropdown;

    [SerializeField]
    private ButtonAnimator deleteUserButton;

    [SerializeField]
    private Text versionNumber;

    /// <summary>
    /// Set by ShowRemoveSnsPopup and read by RemoveSns for both the request and the analytics call.
    /// </summary>
    private string toRemove;

    /// <summary>
    /// Index 0 is facebook, 1 is google and 2 is line. The array is null until SetSnsStatus runs,
    /// and the SNS button handlers index it.
    /// </summary>
    private bool[] loggedIn;

    /// <summary>
    /// Starts true so that OnSoundChange ignores slider events raised while Start assigns the saved
    /// volumes.
    /// </summary>
    private bool busy = true;

    private MonsterSceneLoader loader;

    private System.Action lastAction;

    /// <summary>
    /// Resets all three icons to inactive, then marks each listed service. "google" maps to 1,
    /// "line" maps to 2, and any other name, "facebook" included, maps to 0. For example, entries
    /// line and facebook give loggedIn {true, false, true}.
    /// </summary>
    public void SetSnsStatus(JsonNode jsonNode)
    {
        loggedIn = new bool[3];

        for (int i = 0; i < 3; i++)
        {
            snsActiveIcons[i].SetActive(false);
            snsInactiveIcons[i].SetActive(true);
        }

        for (int i = 0; i < jsonNode.Count; i++)
        {
            string type = jsonNode[i]["name"].Get<string>();
            int index = 0;

            if (type == "google")
            {
                index = 1;
            } else if (type == "line")
            {
                index = 2;
            }

            snsActiveIcons[index].SetActive(true);
            snsInactiveIcons[index].SetActive(false);
            loggedIn[index] = true;
        }
    }

    void Start()
    {
        loader = MonsterSceneLoader.Instance;

        signIn.onCancelled = OnCancelled;
        signIn.onException = OnException;
        signIn.onLoginFinished = ChangeAccountComplete;
        // The first argument is forwarded to the server as the token field of accounts/add_sns.
        signIn.onSnsFinished = delegate (string token, string type) {
            StartCoroutine(AddSns(token, type));
        };

        versionNumber.text = "v" + UniVersionManager.GetVersion();

        // Japanese selects entry 0 and any other current language selects entry 1. ChangeLanguage
        // maps these back to Japanese and English.
        if (LocalizationManager.CurrentLanguage == "Japanese")
        {
            languageDropdown.value = 0;
        } else
        {
            languageDropdown.value = 1;
        }

        migrateId.text = PlayerPrefs.GetString(Constants.MIGRATE_ID);
        migratePass.text = PlayerPrefs.GetString(Constants.MIGRATE_PASS);

        if (!userSelect.HasUsers())
        {
            deleteUserButton.Interactable(false, 0.5f);
        }

        // The setting is stored as a string and defaults to "true". Buttons 0 and 3 show when
        // notifications are on and buttons 1 and 2 when they are off, the same layout
        // TogglePushNotifications uses.
        bool notificationsOn = System.Convert.ToBoolean(PlayerPrefs.GetString(Constants.ENABLE_NOTIFICATIONS, "true"));
        pushButtons[0].SetActive(notificationsOn);
        pushButtons[1].SetActive(!notificationsOn);
		pushButtons[2].SetActive(!notificationsOn);
		pushButtons[3].SetActive(notificationsOn);

		// Both volumes default to 1.0 when nothing is stored.
		bgmSlider.value = PlayerPrefs.GetFloat (Const.PlayerPrefsKey.BGM_VOLUME_KEY, 1.0f);
		seSlider.value = PlayerPrefs.GetFloat (Const.PlayerPrefsKey.SE_VOLUME_KEY, 1.0f);
		
        // Cleared last, after every control holds its saved value.
        busy = false;
    }

    public void ToggleSns()
    {
        // The back action is chosen from the state before the flip. Closing the panel sends back
        // to Close, and opening it makes back close the panel again.
        if (snsPanel.activeSelf)
        {
			AndroidEscape.Instance.SetAction(Close);
        } else
        {
			AndroidEscape.Instance.SetAction(ToggleSns);
        }

        snsPanel.SetActive(!snsPanel.activeSelf);
    }

    public void ToggleMigrate()
    {
        if (migratePanel.activeSelf)
        {
			// Closing the migrate panel hands back to ToggleSns.
			AndroidEscape.Instance.SetAction(ToggleSns);
        } else
        {
			AndroidEscape.Instance.SetAction(ToggleMigrate);
        }

        migratePanel.SetActive(!migratePanel.activeSelf);
    }

    public void ToggleSettings()
    {
        if (settingsPanel.activeSelf)
        {
			AndroidEscape.Instance.SetAction(Close);
        } else
        {
			AndroidEscape.Instance.SetAction(ToggleSettings);
        }

        settingsPanel.SetActive(!settingsPanel.activeSelf);
    }

    public void ToggleContact()
    {
        if (contactPanel.activeSelf)
        {
			AndroidEscape.Instance.SetAction(Close);
        } else
        {
			AndroidEscape.Instance.SetAction(ToggleContact);
        }

        contactPanel.SetActive(!contactPanel.activeSelf);
    }

    public void TogglePushNotifications(bool on)
    {
        pushButtons[0].SetActive(on);
        pushButtons[1].SetActive(!on);
		pushButtons[2].SetActive(!on);
		pushButtons[3].SetActive(on);
        PushNotifications.Instance.ToggleNotifications(on);
    }

    public void OnSoundChange()
    {
        // Ignores slider changes while Start is loading values. Otherwise both volumes go to the
        // audio manager together.
        if (busy)
        {
            return;
        }

		AudioManager.Instance.ChangeVolume(bgmSlider.value, seSlider.value);
    }

    public void ChangeLanguage()
    {
        if (languageDropdown.value == 0)
        {
            LocalizationManager.CurrentLanguage = "Japanese";
        } else
        {
            LocalizationManager.CurrentLanguage = "English";
        }
    }

    public void OnLine()
    {
        // A linked service asks whether to unlink it. An unlinked one starts sign-in, whose result
        // reaches AddSns through onSnsFinished.
        if (loggedIn[2])
        {
            ShowRemoveSnsPopup("line");
        } else
        {
            signIn.SignInWithLine();
        }
    }

    public void OnGoogle()
    {
        if (loggedIn[1])
        {
            ShowRemoveSnsPopup("google");
        } else
        {
            signIn.SignInWithGoogle();
        }
    }

    public void OnFacebook()
    {
        if (loggedIn[0])
        {
            ShowRemoveSnsPopup("facebook");
        } else
        {
            signIn.SignInWithFacebook();
        }
    }

    public void ToggleMigratePopup(bool open)
    {
        if (open)
        {
            AndroidEscape.Instance.SetAction(delegate
            {
                ToggleMigratePopup(false);
            });
        } else
        {
            AndroidEscape.Instance.SetAction(ToggleMigrate);
        }

        migratePopup.SetActive(open);
    }

    public void OnMigrate()
    {
        string id = idInput.text;
        string pass = passInput.text;

        // Empty input is reported as WrongDetails without a request. A successful login ends in
        // ChangeAccountComplete.
        if (id.Length == 0 || pass.Length == 0)
        {
            OnException(SignInError.WrongDetails);
        } else
        {
            StartCoroutine(signIn.LoginToServer(id, pass));
        }
    }

    void ShowRemoveSnsPopup(string type)
    {
        toRemove = type;
        removeSnsPopup.SetActive(true);
    }

    public void OnRemoveSns()
    {
        // Loading stays on until RemoveSns finishes.
        loader.LoadingSub(true);
        StartCoroutine(RemoveSns());
    }

    public void OnCancelRemoveSns()
    {
        busy = false;
        removeSnsPopup.SetActive(false);
    }

    /// <summary>
    /// The response is read before the cancel check. A response flagged error is shown as HasSns,
    /// and any other response refreshes the icons from its "login" list. Clearing loading and busy
    /// and the analytics call run on every path, cancelled or not.
    /// </summary>
    IEnumerator AddSns(string token, string type)
    {
        WWWManager manager = WWWManager.Instance;
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("token", token);
        data.Add("type", type);

        yield return manager.SendData(data, "accounts/add_sns");

        JsonNode result = manager.GetResponse();

        if (!manager.Cancelled())
        {
            if (result["error"].Get<bool>())
            {
                OnException(SignInError.HasSns);
            } else
            {
                SetSnsStatus(result["login"]);
            }
        }

        loader.LoadingSub(false);
        busy = false;
        Analytics.AddSignUp(type, true);
    }

    /// <summary>
    /// The confirm popup is hidden and analytics records toRemove whether or not the request was
    /// cancelled.
    /// </summary>
    IEnumerator RemoveSns()
    {
        WWWManager manager = WWWManager.Instance;
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("type", toRemove);

        yield return manager.SendData(data, "accounts/remove_sns");
        JsonNode result = manager.GetResponse();

        if (!manager.Cancelled())
        {
            SetSnsStatus(result["login"]);
        }

        loader.LoadingSub(false);
        removeSnsPopup.SetActive(false);
        busy = false;
        Analytics.RemoveSignUp(toRemove, true);
    }

    /// <summary>
    /// Reloading the Start scene runs the title flow again after the account has changed.
    /// </summary>
    void ChangeAccountComplete()
    {
        MonsterSceneLoader.Instance.Replace(Scene.Start);
    }

    void OnCancelled(string type)
    {
        // A null type skips analytics, but loading and busy are still reset.
        if (type == null)
        {
            //do nothing
        } else
        {
            Analytics.SignUp(type, false);
        }

        loader.LoadingSub(false);
        busy = false;
    }

    void OnException(SignInError error)
    {
        // Saves the current back action for OnCloseError before replacing it. An error other than
        // the three listed keeps the previous message text.
        lastAction = AndroidEscape.Instance.GetAction();
        if (error == SignInError.HasSns)
        {
            errorMessage.text = I2.Loc.LocalizationManager.GetTranslation("loginPleaseUnlock");
        } else if (error == SignInError.WrongDetails)
        {
            errorMessage.text = I2.Loc.LocalizationManager.GetTranslation("loginNeedDetails");
        } else if (error == SignInError.NoMigrate) 
        {
            errorMessage.text = I2.Loc.LocalizationManager.GetTranslation("loginNoAccount");
        }

        errorPopup.SetActive(true);
        busy = false;
        loader.LoadingSub(false);
        AndroidEscape.Instance.SetAction(OnCloseError);
    }

    public void OnCloseError()
    {
        errorPopup.SetActive(false);
		AndroidEscape.Instance.SetAction(lastAction);
    }

    public void Close()
    {
        // Hides the whole settings object and returns the back button to UserSelect.OnBack.
        gameObject.SetActive(false);
		AndroidEscape.Instance.SetAction(userSelect.OnBack);
    }
}
}

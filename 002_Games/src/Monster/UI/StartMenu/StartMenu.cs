/*
 * Drives the title screen. Start points the Android back action at the quit popup, fades in the
 * main theme and asks the server "check_update". A cancelled request reloads the Start scene, and
 * a required update shows the update panel and stops. Otherwise Start initializes purchasing with
 * OnPurchasingComplete as the ready callback. That callback wires the SignIn callbacks, then
 * either logs in with saved migration credentials or shows the login panel. Every successful login
 * ends in OnLoginFinish, which blinks the press text and enables OnGo to move on to UserSelect.
 * Each popup toggle reassigns the back action so the back button closes the topmost layer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Monster.UI.StartMenu
{
    public class StartMenu : MonoBehaviour
{
	[SerializeField]
	private RectTransform backgroundRect;

	[SerializeField]
	private GameObject pressText;

	[SerializeField]
	private Utils.SignIn signIn;

	[SerializeField]
	private GameObject loginPanel;

	[SerializeField]
	private GameObject welcomePopup;

	[SerializeField]
	private GameObject registerPopup;

	[SerializeField]
	private GameObject signinPopup;

	[SerializeField]
	private GameObject migrationPopup;

	[SerializeField]
	private InputField idInput;

	[SerializeField]
	private InputField passInput;

	[SerializeField]
	private GameObject errorPopup;

	[SerializeField]
	private Text errorText;

	[SerializeField]
	private GameObject continueWithAccountButton;

	[SerializeField]
	private GameObject updatePanel;

	[SerializeField]
	private GameObject quitPopup;

	/// <summary>
	/// Static, so the value outlives this scene. It is set to true only when OnGo leaves for
	/// UserSelect.
	/// </summary>
	public static bool PlayingBgm = false;

	/// <summary>
	/// Stays false until OnLoginFinish, so OnGo ignores taps before login completes and after the
	/// first accepted tap.
	/// </summary>
	private bool canPress;

	private Utils.MonsterSceneLoader loader;

	/// <summary>
	/// Saved by OnException so that CloseError can restore whatever back action was active before
	/// the error popup.
	/// </summary>
	private System.Action lastAction;

	/// <summary>
	/// True means a sign-up flow and false means a log-in flow. It chooses the analytics call and
	/// is passed to ConnectWithServer.
	/// </summary>
	private bool register = true;

	private IEnumerator Start()
	{
		Utils.AndroidEscape.Instance.SetAction(delegate
		{
			ToggleQuitPopup(true);
		});

		Input.multiTouchEnabled = false;
		StartCoroutine (AudioManager.Instance.FadeInBgm (Const.AudioName.BGM_MAIN_THEME));
		Utils.MonsterSceneLoader.Instance.LoadingMain(false);
		Utils.MonsterSceneLoader.Instance.LoadingSub(true);

        HTTP.WWWManager manager = HTTP.WWWManager.Instance;
        Dictionary<string, string> data = new Dictionary<string, string>();
        // A null payload means the update check sends no fields.
        yield return manager.SendData(null, "check_update");

        if (manager.Cancelled())
        {
            // Reloading Start runs this whole coroutine again, including a new update check.
            Utils.MonsterSceneLoader.Instance.Replace(Utils.Scene.Start);
            yield break;
        }

        if (manager.GetResponse()["update"].Get<bool>())
        {
            Utils.MonsterSceneLoader.Instance.LoadingSub(false);
            updatePanel.SetActive(true);
            yield break;
        }

        // loader is assigned only here, after the update check passes. OnPurchasingComplete and
        // every later handler that uses loader depend on this line having run.
        loader = Utils.MonsterSceneLoader.Instance;
        // The callback must be set before initialization starts, or the ready notification has
        // nowhere to go.
        Monster.IAP.Purchaser.OnReady = OnPurchasingComplete;
        StartCoroutine(Monster.IAP.Purchaser.Instance.InitializePurchasing());
    }

    void OnPurchasingComplete()
    {
		signIn.onCancelled = OnCancelled;
		signIn.onException = OnException;
		signIn.onLoginFinished = OnLoginFinish;
		signIn.onSnsFinished = OnSnSFinished;

		// Both the id and the password must be stored. With only one present, the login panel is
		// shown instead.
		if (PlayerPrefs.HasKey (Utils.Constants.MIGRATE_ID) && 
			PlayerPrefs.HasKey (Utils.Constants.MIGRATE_PASS)) {
			StartCoroutine (signIn.LoginToServer (
				PlayerPrefs.GetString (Utils.Constants.MIGRATE_ID),
				PlayerPrefs.GetString (Utils.Constants.MIGRATE_PASS)));
		} else {
			loader.LoadingSub (false);
			loginPanel.SetActive (true);
		}
    }

	public void OnGo()
	{
		if (!canPress) {
			return;
		}

		canPress = false;
		PlayingBgm = true;
		loader.LoadingMain (true);
		loader.Replace (Utils.Scene.UserSelect);
	}

	/// <summary>
	/// Swaps the welcome popup with the register popup. While the register popup is open, back
	/// closes it; once it is closed, back opens the quit popup.
	/// </summary>
	public void ToggleRegister(bool open)
	{
		register = open;
		welcomePopup.SetActive (!open);
		registerPopup.SetActive (open);
		if (open) {
			Utils.AndroidEscape.Instance.SetAction(delegate
			{
				ToggleRegister(false);
			});
		} else {
			Utils.AndroidEscape.Instance.SetAction(delegate
			{
				ToggleQuitPopup(true);
			});
		}
	}

	public void ToggleSignIn(bool open)
	{
		// Opening sign-in makes this a log-in flow. Closing it returns to welcome and restores the
		// register default.
		register = !open;
		welcomePopup.SetActive (!open);
		signinPopup.SetActive (open);
		if (open) {
			Utils.AndroidEscape.Instance.SetAction(delegate
			{
				ToggleSignIn(false);
			});
		} else {
			Utils.AndroidEscape.Instance.SetAction(delegate
			{
				ToggleQuitPopup(true);
			});
		}
	}

	public void ToggleMigration(bool open)
	{
		signinPopup.SetActive (!open);
		migrationPopup.SetActive (open);
		if (open) {
			Utils.AndroidEscape.Instance.SetAction(delegate
			{
				ToggleMigration(false);
			});
		} else {
			// Closing migration sets back to ToggleSignIn(false), so the next back press leaves
			// the sign-in popup for welcome.
			Utils.AndroidEscape.Instance.SetAction(delegate
			{
				ToggleSignIn(false);
			});
		}
	}

	public void OnMigrate()
	{
		string id = idInput.text;
		string pass = passInput.text;

		// Empty input is reported as WrongDetails without contacting the server.
		if (id.Length == 0 || pass.Length == 0) {
			OnException (Utils.SignInError.WrongDetails);
		} else {
			// The login is logged to analytics before the server replies.
			Utils.Analytics.LogIn ("anon", true);
			StartCoroutine (signIn.LoginToServer (id, pass));
		}
	}

	public void OnLine()
	{
		signIn.SignInWithLine ();
	}

	public void OnGoogle()
	{
		signIn.SignInWithGoogle ();
	}

	public void OnFacebook()
	{
		signIn.SignInWithFacebook ();
	}

    public void OnNothing()
    {
        loader.LoadingSub(true);
		Utils.Analytics.SignUp ("anon", true);
        // Anonymous accounts pass an empty id and the type "anon" to the same server call that the
        // SNS paths use.
        StartCoroutine(signIn.ConnectWithServer(register, string.Empty, "anon"));
    }

    void OnCancelled(string type)
    {
        // A null type logs nothing. Otherwise the failure is logged as a sign-up or a log-in
        // according to register.
        if (type == null)
        {
			// do nothing
        } else if (register)
        {
            Utils.Analytics.SignUp(type, false);
        } else
		{
            Utils.Analytics.LogIn(type, false);
		}
    }

    void OnException(Utils.SignInError error)
    {
        // The current back action is captured before it is replaced by CloseError.
        lastAction = Utils.AndroidEscape.Instance.GetAction();
        loader.LoadingSub(false);
        // The continue button is hidden first and shown again only for HasSns. An error value not
        // listed below keeps the previous text.
        continueWithAccountButton.SetActive(false);

        if (error == Utils.SignInError.HasSns)
        {
            errorText.text = I2.Loc.LocalizationManager.GetTranslation("loginHasAccount");
            continueWithAccountButton.SetActive(true);
        } else if (error == Utils.SignInError.NoSns)
        {
            errorText.text = I2.Loc.LocalizationManager.GetTranslation("loginNoSNS");
        } else if (error == Utils.SignInError.WrongDetails)
        {
            errorText.text = I2.Loc.LocalizationManager.GetTranslation("loginNeedDetails");
        } else if (error == Utils.SignInError.NoMigrate)
        {
            errorText.text = I2.Loc.LocalizationManager.GetTranslation("loginNoAccount");
        }

        errorPopup.SetActive(true);
        Utils.AndroidEscape.Instance.SetAction(CloseError);
    }

    void OnSnSFinished(string id, string type)
    {
        if (register)
        {
            Utils.Analytics.SignUp(type, true);
        } else
        {
            Utils.Analytics.LogIn(type, true);
        }

        StartCoroutine(signIn.ConnectWithServer(register, id, type));
    }

    void OnLoginFinish()
    {
        loginPanel.SetActive(false);
        canPress = true;

        // On a background narrower than 1440 units, the press text is scaled to 0.8 on each axis.
        if (backgroundRect.sizeDelta.x < 1440)
        {
			pressText.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        }

        pressText.SetActive(true);
        loader.LoadingSub(false);
        StartCoroutine(ShowText());
    }

    /// <summary>
    /// Flips the press text every 0.5 s with no exit condition, giving a 1 s on/off cycle. It runs
    /// until this component's coroutines stop.
    /// </summary>
    IEnumerator ShowText()
    {
        loader.LoadingSub(false);

        while(true)
        {
			pressText.SetActive(!pressText.activeSelf);   
			yield return new WaitForSeconds(0.5f);     
        }
    }

    public void OnContinueWithAccount()
    {
        loader.LoadingSub(true);
        // The popup is hidden and the back action is left as CloseError set it.
        errorPopup.SetActive(false);
        signIn.ContinueWithCurrentAccount();
    }

    public void CloseError()
    {
        errorPopup.SetActive(false);
        Utils.AndroidEscape.Instance.SetAction(lastAction);
    }

    /// <summary>
    /// The new back action is the opposite toggle, so back alternates between opening and closing
    /// the quit popup.
    /// </summary>
    public void ToggleQuitPopup(bool open)
    {
        quitPopup.SetActive(open);
        Utils.AndroidEscape.Instance.SetAction(delegate
        {
            ToggleQuitPopup(!open);
        });
    }

    public void OnQuitApplication()
    {
        Application.Quit();
    }

    public void OnPrivacyPolicy()
    {
        Application.OpenURL("http://game.example/privacypolicy.pdf");
    }

    /// <summary>
    /// Opens the Amazon store link on Amazon builds and the Android store link otherwise.
    /// </summary>
    public void GoToStore()
    {
        if (UniVersionManager.IsAmazon())
        {
            Application.OpenURL(Const.Urls.AMAZON_STORE_URL);
        } else
        {
            Application.OpenURL(Const.Urls.ANDROID_STORE_URL);
        }
    }
}
}

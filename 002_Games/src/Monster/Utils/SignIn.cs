/*
 * Signs a player in through LINE, Google or Facebook, then links that identity to a game account
 * on the server. Each provider reports an id and the provider name through onSnsFinished, or the
 * provider name through onCancelled. ConnectWithServer takes such a token and either registers it
 * or logs in with it. A successful link wipes local PlayerPrefs and logs in with the returned
 * migrate credentials, which LoginToServer saves along with the account token before calling
 * onLoginFinished. Results arrive only through the public delegates, which are invoked without
 * null checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Google;
using UnityEngine;
using Monster.HTTP;

namespace Monster.Utils
{
    public class SignIn : MonoBehaviour
    {
        [SerializeField]
        private LineLogin lineLogin;

        public delegate void OnSnsFinished(string id, string type);
        public OnSnsFinished onSnsFinished;
        public delegate void OnLoginFinished();
        public OnLoginFinished onLoginFinished;
        public delegate void OnCancelled(string type);
        public OnCancelled onCancelled;
        public delegate void OnException(SignInError error);
        public OnException onException;

        /// <summary>
        /// Saved only when a register attempt fails, so that ContinueWithCurrentAccount can retry
        /// the same identity as a login.
        /// </summary>
        private string snsToken;
        private string snsType;

        public void SignInWithLine()
        {
            lineLogin.StartLogin(new LineLogin.OnLoginFinished(OnLineInLogin));
        }

        /// <summary>
        /// Both cancellation and error are reported through onCancelled with "line"; on success,
        /// content is passed on as the id.
        /// </summary>
        private void OnLineInLogin(bool error, bool cancelled, string content)
        {
            if(cancelled)
            {
                onCancelled("line");
            }
            else if(error)
            {
                onCancelled("line");
            }
            else
            {
                onSnsFinished(content, "line");
            }
        }

        public void SignInWithGoogle()
        {
            
            // The configuration is set once; later calls keep whatever is already there.
            // RequestIdToken asks Google for an ID token with the signed-in user.
            if(GoogleSignIn.Configuration == null)
            {
                GoogleSignIn.Configuration = new GoogleSignInConfiguration
                {
                     RequestIdToken = true,
                     WebClientId = "YOUR_GOOGLE_WEB_CLIENT_ID.apps.googleusercontent.com"
                };
            }

            GoogleSignIn.DefaultInstance.SignIn().ContinueWith(OnGoogleLogIn);
        }

        private void OnGoogleLogIn(System.Threading.Tasks.Task<GoogleSignInUser> task)
        {
            if(task.IsCanceled)
            {
                onCancelled("google");
            }
            else if(task.IsFaulted)
            {
                onCancelled("google");
            }
            else
            {
                // Only the Google user id is passed on.
                var id = task.Result.UserId;
                onSnsFinished(id, "google");
            }
        }

        public void SignInWithFacebook()
        {
            if(!Facebook.Unity.FB.IsInitialized)
            {
                Facebook.Unity.FB.Init(OnFacebookInitialize);
            }
            else
            {
                OnFacebookInitialize();
            }
        }

        /// <summary>
        /// Success is judged by FB.IsLoggedIn once the callback runs, and the id comes from the
        /// current access token rather than from result.
        /// </summary>
        private void OnFacebookInitialize()
        {
            var permissions = new List<string>(){"public_profile", "email"};
            Facebook.Unity.FB.LogInWithReadPermissions(permissions, result =>  {
                Debug.Log("FINISHED FACEBOOK LOGIN!");
                if(Facebook.Unity.FB.IsLoggedIn)
                {
                    Debug.Log("LOGGED IN!: "+Facebook.Unity.AccessToken.CurrentAccessToken.UserId);
                    onSnsFinished(Facebook.Unity.AccessToken.CurrentAccessToken.UserId, "facebook");
                }
                else
                {
                    onCancelled("facebook");
                }
             });
        }

        public IEnumerator ConnectWithServer(bool register, string token, string type)
        {

            var manager = Singleton<WWWManager>.Instance;
            // register picks the endpoint: true posts to accounts/register, false to
            // accounts/sns_login, and both send the same token and type fields.
            yield return manager.SendData(new Dictionary<string, string>() { { "token", token }, { "type", type } }, (register == true) ? "accounts/register" : "accounts/sns_login");
            var response = manager.GetResponse();
            // A cancelled request calls onCancelled(null), which differs from provider cancels by
            // its null type.
            if(manager.Cancelled())
            {
                onCancelled(null);
            }
            else if(response["error"].Get<bool>())
            {
                // A failed register reports HasSns and keeps token and type so that
                // ContinueWithCurrentAccount can retry through sns_login. A failed login reports
                // NoSns.
                if(register)
                {
                    this.snsToken = token;
                    this.snsType = type;
                    onException(SignInError.HasSns);
                }
                else
                {
                    onException(SignInError.NoSns);
                }
            }
            else
            {
                // All local prefs are wiped before LoginToServer saves the new account's values.
                PlayerPrefs.DeleteAll();
                yield return LoginToServer(response["account"]["migrate_id"].Get<string>(), response["account"]["migrate_pass"].Get<string>());
            }
        }

        public IEnumerator LoginToServer(string id, string pass)
        {
            var manager = Singleton<WWWManager>.Instance;
            yield return manager.SendData(new Dictionary<string, string>() { { "migrate_id", id }, { "migrate_pass", pass } }, "accounts/login");
            var response = manager.GetResponse();
            if(manager.Cancelled())
            {
                // A cancelled login goes back to the start scene instead of calling a delegate.
                Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Start);
            }
            else if(response["error"].Get<bool>())
            {
                onException(SignInError.NoMigrate);
            }
            else
            {
                PlayerPrefs.SetString(Constants.MIGRATE_ID, response["account"]["migrate_id"].Get<string>());
                PlayerPrefs.SetString(Constants.MIGRATE_PASS, response["account"]["migrate_pass"].Get<string>());
                PlayerPrefs.SetString(Constants.ACCOUNT_TOKEN, response["account"]["token"].Get<string>());
                // Stored via bool.ToString, so the saved value is "True" or "False".
                PlayerPrefs.SetString(Constants.FINISHED_TUTORIAL, response["account"]["finished_tutorial"].Get<bool>().ToString());
                onLoginFinished();
            }
        }
        
        /// <summary>
        /// Relies on snsToken and snsType saved by an earlier failed register; without one, both
        /// are null.
        /// </summary>
        public void ContinueWithCurrentAccount()
        {
            StartCoroutine(ConnectWithServer(false, snsToken, snsType));
        }
    }
}

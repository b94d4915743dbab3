/*
 * Modal shown for failed requests, with three layouts. A timeout offers retry, and a 503 response
 * shows maintenance text with neither retry nor report. Any other error offers a report unless it
 * repeats the last error shown. The last scene, url, data and code are kept both for that repeat
 * check and for the report request, and the retry and cancel buttons call back into whatever
 * SetManager registered.
 */
using I2.Loc;
using Monster.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Monster.HTTP
{
	public class ErrorPopup : MonoBehaviour
	{
		[SerializeField]
		private Text errorMessage;
		[SerializeField]
		private GameObject reportButton;
		[SerializeField]
		private GameObject retryButton;
		[SerializeField]
		private GameObject errorAnimation;
		[SerializeField]
		private GameObject signalAnimation;
		[SerializeField]
		private Text title;
		[SerializeField]
		private Text description;

		private UnityAction onRetry;
		private UnityAction onCancel;

		private string scene;
		private string url;
		private string data;
		private string errorCode;
		private bool noAccountError;

		public void SetManager(UnityAction onRetry, UnityAction onCancel)
		{
			this.onRetry = onRetry;
			this.onCancel = onCancel;
		}

		public void Show(string scene, string url, string data, string errorCode, bool timeout)
		{
			if (timeout)
			{
				this.reportButton.SetActive(false);
				this.retryButton.SetActive(true);
				this.title.text = LocalizationManager.GetTranslation("errorConnectionTitle");
				this.description.text = LocalizationManager.GetTranslation("errorConnection");
				this.signalAnimation.SetActive(true);
				this.errorAnimation.SetActive(false);
			}
			else if(errorCode.Contains("503"))
			{
				// Any errorCode containing 503 lands here; outside the timeout case errorCode must
				// be non-null.
				this.reportButton.SetActive(false);
				this.retryButton.SetActive(false);
				this.title.text = LocalizationManager.GetTranslation("errorMaintenanceTitle");
				this.description.text = LocalizationManager.GetTranslation("errorMaintenance");
				this.signalAnimation.SetActive(true);
				this.errorAnimation.SetActive(false);
			}
			else
			{
				// The no_account flag set here decides whether OnCancel leaves for the user
				// selection scene.
				this.noAccountError = string.Equals(errorCode, "no_account");
				this.retryButton.SetActive(false);

				// avoid duplicate
				if(this.scene == scene && this.url == url && this.data == data && this.errorCode == errorCode)
				{
					this.reportButton.SetActive(false);
				}
				else
				{
					this.reportButton.SetActive(true);
				}
				this.title.text = LocalizationManager.GetTranslation("errorServerTitle");
				this.description.text = LocalizationManager.GetTranslation("errorServer");
				this.signalAnimation.SetActive(false);
				this.errorAnimation.SetActive(true);
			}

			// Stored after the comparison above, so that comparison sees the previous popup; the
			// values are stored in every layout.
			this.scene = scene;
			this.url = url;
			this.data = data;
			this.errorCode = errorCode;
			this.gameObject.SetActive(true);
		}

		public void OnCancel()
		{

			if (this.noAccountError)
			{
				// On this path the popup is neither hidden nor is onCancel invoked.
				Singleton<MonsterSceneLoader>.Instance.LoadingMain(true);
				Singleton<MonsterSceneLoader>.Instance.Replace(Scene.UserSelect);
			}
			else
			{
				this.gameObject.SetActive(false);
				this.onCancel();
			}

		}

		public void OnRetry()
		{
			this.gameObject.SetActive(false);
			this.onRetry();
		}

		public void OnReport()
		{
			// Hiding the button allows one report per popup; the request is sent with no
			// completion handler.
			this.reportButton.SetActive(false);
			IWWWClient client = new WWWClient(this, "report_error", 8f);

			client.AddData("scene", this.scene);
			client.AddData("data", this.data);
			client.AddData("url", this.url);
			client.AddData("errorCode", this.errorCode);

			client.Request(null);
		}

		private string ErrorConverter(string error)
		{
			// Returns the first listed code contained in the text, checked in this order, or else
			// the text unchanged: "HTTP/1.1 503 Service Unavailable" gives "503".
			var errors = new string[]{"400", "403", "404", "500", "503", "504"};

			foreach (var e in errors)
			{
				if (error.Contains(e))
				{
					return e;
				}
			}
			return error;
		}
	}
}

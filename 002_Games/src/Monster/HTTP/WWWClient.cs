using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Monster.HTTP
{
	/// <summary>
	/// Posts form data to one endpoint of the game server (Const.Urls.SERVER_URL + url) and hands
	/// the answer to the done events as text. A failure to reach the server, the timeout included,
	/// is reported with timeout set; an HTTP error with its status line, e.g. "HTTP/1.1 503 Service
	/// Unavailable".
	/// </summary>
	public class WWWClient : IWWWClient
	{
		private readonly MonoBehaviour owner;
		private readonly string url;
		private readonly float timeout;
		private readonly WWWForm form = new WWWForm();

		private FinishedDelegate onDone;
		private FailedDelegate onError;

		/// <summary>
		/// The request runs as a coroutine of owner; timeout is in seconds.
		/// </summary>
		public WWWClient(MonoBehaviour owner, string url, float timeout)
		{
			this.owner = owner;
			this.url = url;
			this.timeout = timeout;
		}

		public void AddData(string fieldName, string value)
		{
			form.AddField(fieldName, value);
		}

		public void AddOnDoneEvent(FinishedDelegate finishedDelegate)
		{
			onDone += finishedDelegate;
		}

		public void AddOnDoneSpriteEvent(FinishedSpriteDelegate finishedDelegate)
		{
		}

		public void AddOnErrorEvent(FailedDelegate failedDelegate)
		{
			onError += failedDelegate;
		}

		/// <summary>
		/// byteData, when given, is sent as the whole body instead of the form.
		/// </summary>
		public void Request(string byteData = null)
		{
			owner.StartCoroutine(Send(byteData));
		}

		private IEnumerator Send(string byteData)
		{
			UnityWebRequest request = byteData == null
				? UnityWebRequest.Post(Const.Urls.SERVER_URL + url, form)
				: UnityWebRequest.Post(Const.Urls.SERVER_URL + url, byteData);
			request.timeout = Mathf.CeilToInt(timeout);

			yield return request.SendWebRequest();

			if (request.isNetworkError || request.isHttpError)
			{
				if (onError != null)
				{
					onError(request.error, request.isNetworkError);
				}
				yield break;
			}
			if (onDone != null)
			{
				onDone(request.downloadHandler.text);
			}
		}
	}
}

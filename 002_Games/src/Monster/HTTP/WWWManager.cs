/*
 * Singleton that sends one form request at a time and lets a coroutine wait for it. SendData
 * stores the request, fires it and waits until waiting is cleared, which happens on a good
 * response or on Cancel. Timeouts retry automatically, and other failures open ErrorPopup, whose
 * buttons call Retry or Cancel. After the wait, callers read Cancelled and GetResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Monster.Utils;

namespace Monster.HTTP
{
	public class WWWManager : Singleton<WWWManager>
	{
		private ErrorPopup errorPopup;
		private MonsterSceneLoader sceneLoader;

		private bool waiting;
		private bool cancelled;

		private JsonNode response;

		private IDictionary<string, string> data;
		private string url;
		private int retryCount;
		private int retryLimit = 2;

		private void Awake ()
		{
			//check if instance already exists
			if (this != Singleton<WWWManager>.Instance)
			{
				// Destroys only this duplicate component, not its GameObject.
				Destroy (this);
				return;
			}

			var obj = Instantiate(Resources.Load("Boss/UIPrefabs/ErrorOverlay"), this.transform) as GameObject;
			this.errorPopup = obj.GetComponent<ErrorPopup>();

			this.errorPopup.SetManager(Retry, Cancel);
			this.sceneLoader = Singleton<MonsterSceneLoader>.Instance;
		}

		public IEnumerator SendData(IDictionary<string,string> data, string url)
		{
			// Kept so that Retry and OnError can reuse the last request.
			this.data = data;
			this.url = url;
			this.waiting = true;
			this.cancelled = false;
			IWWWClient client = new WWWClient(this, url, 8f);
			if (data != null)
			{
				foreach (KeyValuePair<string, string> item in data)
				{
					client.AddData(item.Key, item.Value);
				}
			}
			client.AddOnDoneEvent(OnFinished);
			client.AddOnErrorEvent(OnError);

			client.Request(null);

			yield return new WaitUntil(()=>{return !waiting;});
		}

		public bool Cancelled()
		{
			return cancelled;
		}

		public JsonNode GetResponse()
		{
			return response;
		}

		private void OnFinished (String data)
		{
			Debug.Log("WWWMANAGER: " + data);
			if (String.IsNullOrEmpty(data))
			{
				// An empty body is handled like a timeout, so it is retried too.
				this.OnError(null, true);
			}
			else
			{
				this.response = JsonNode.Parse(data);
				if (response["error"].Get<bool>() && response["error_message"].Get<string>() == "no_account")
				{
					this.OnError("no_account", false);
				}
				else
				{
					retryCount = 0;
					waiting = false;
				}
			}
		}

		private void OnError (String error, bool timeout)
		{
			// The count is checked before incrementing, so with retryLimit 2 three retries happen
			// and the fourth timeout opens the popup; the count resets only on success or Cancel.
			if(timeout && retryCount <= retryLimit)
			{
				Debug.Log("Retrying...");
				retryCount++;
				Retry();
				return;
			}

			var scene = SceneManager.GetActiveScene();
			var dataString = String.Empty;
			if(this.data != null)
			{
				foreach (KeyValuePair<string, string> item in data)
				{
					// A map holding id=5 becomes " [id]: 5 ".
					dataString = dataString + " [" + item.Key + "]: " + item.Value + " ";
				}
			}
			else
			{
				dataString = "Empty";
			}

			this.errorPopup.Show(scene.name, url, dataString, error, timeout);
		}

		public void Retry()
		{
			this.StartCoroutine(SendData(this.data, this.url));
		}

		public void Cancel()
		{
			this.cancelled = true;
			this.retryCount = 0;
			this.waiting = false;
		}
	}
}

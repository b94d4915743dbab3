/*
 * Runs the client side of matchmaking over the shared battle socket. StartMatchmaker subscribes to
 * "ready", "waiting" and "error" messages and connects on the matchmaking channel with the room
 * token. Once the connection is up, OnConnection sends a join_queue package carrying the extra
 * data and, outside the tutorial, schedules one "update" message ten seconds later. Waiting
 * messages are passed to the lobby. A ready message that lists this client's user token closes the
 * socket and hands the new room token to the lobby. Meanwhile FixedUpdate scrolls the banner text
 * to the left and wraps it.
 */
using UnityEngine;
using Monster.HTTP;
using MiniJSON;
using Monster.Utils;
using System.Collections;

namespace Monster.Lobby
{
	public class Matchmaker : MonoBehaviour
	{
		[SerializeField] private Lobby lobby;
		[SerializeField] private RectTransform banner;
		[SerializeField] private Transform text;

		private BattleSocket battleSocket;
		private string userToken;
		private string extraData;
		private bool animating;
		private float bannerLength;
        private Coroutine timer;
		private bool isTutorial;

		public void StartMatchmaker(string roomToken, bool isTutorial, string extraData = null)
		{
			this.isTutorial = isTutorial;
			if (!isTutorial)
			{
				// In the tutorial the Android back action is left as it is, so Back cannot be
				// reached from the back key.
				AndroidEscape.Instance.SetAction(Back);
			}
			userToken = PlayerPrefs.GetString(Constants.USER_TOKEN);
			battleSocket = BattleSocket.Instance;
			this.extraData = extraData;
			battleSocket.Connect(OnConnection, "MatchmakingChannel", roomToken);
			battleSocket.AddOnRecMsg("ready", OnReady);
			battleSocket.AddOnRecMsg("waiting", OnWaiting);
			battleSocket.AddOnRecMsg("error", (jsonNode) => OnError());

			// Wrap limit is 80% of the banner width. With a 500-wide banner the text scrolls left
			// until x drops below -400, then jumps to 400.
			bannerLength = banner.rect.width * 0.8f;
			animating = true;
		}

		public void Back()
		{
			battleSocket.Close();
			MonsterSceneLoader.Instance.LoadingMain(true);
			MonsterSceneLoader.Instance.Replace(Scene.Map);
		}

		private void FixedUpdate()
		{
			if (!animating) return;

			var pos = (Vector2)text.localPosition;

			if (pos.x < -bannerLength)
			{
				pos.x = bannerLength;
			}
			else
			{
				// Moves 100 units per second, independent of the fixed step length.
				pos.x -= Time.fixedDeltaTime * 100;
			}

			text.localPosition = pos;
		}

		private void OnConnection()
		{
			var data = new MatchmakeData();
			data.message = "join_queue";
			data.extraData = extraData;
			battleSocket.SendPackage(data);
			if (!isTutorial)
			{
				// The handle is kept so OnReady can cancel the pending update once a match is
				// found.
				timer = StartCoroutine(StartTimer());
			}
		}

		IEnumerator StartTimer()
		{
			yield return new WaitForSeconds(10);
			SendUpdate();
		}

		public void SendUpdate()
		{
			var data = new BattleSocket.Data();
			data.message = "update";
			battleSocket.SendPackage(data);
		}

		private void OnWaiting(JsonNode jsonNode)
		{
			lobby.OnWaiting(jsonNode);
		}

		private void OnReady(JsonNode jsonNode)
		{
			//Get users from JOIN_QUEUE response
			for (int i = 0; i < jsonNode["users"].Count; i++)
			{
				//Only go through lobby if this client is one of the users
				if (jsonNode["users"][i].Get<string>() == userToken)
				{
					// The handle is null in the tutorial, where no timer is started.
					if(timer != null)
					{
						StopCoroutine(timer);
					}
					battleSocket.Close();
					lobby.OnUsersReady(jsonNode["room_token"].Get<string>());
				}
			}
		}

		private void OnError()
		{
			battleSocket.Close();
			MonsterSceneLoader.Instance.Replace(Scene.Map);
		}

		///<summary>
		///Used only to SendData after connection
		///</summary>
		[System.Serializable]
		class MatchmakeData : BattleSocket.Data
		{
			public string extraData;
		}
	}
}

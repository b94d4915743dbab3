using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Games.Tests
{
	/// <summary>
	/// The other player of a two-player test: a client of the battle socket on the same WebSocket client
	/// as BattleSocket, subscribed to one channel and room, that the test drives by hand.
	/// </summary>
	public sealed class Peer
	{
		private readonly WebSocket socket;
		private readonly string identifier;
		/// <summary>The messages received so far (the "message" of each frame).</summary>
		public readonly List<JsonNode> Received = new List<JsonNode>();

		public Peer(string token, string channel, string room)
		{
			socket = new WebSocket(new Uri("ws" + Const.Urls.SERVER_URL.Substring(4) + "client?token=" + token));
			for (IEnumerator connect = socket.Connect(); connect.MoveNext();) Engine.Step();
			identifier = JsonSerializer.Serialize(new Dictionary<string, string> { { "channel", channel }, { "room_token", room } });
			socket.SendString(JsonSerializer.Serialize(new Dictionary<string, string> { { "command", "subscribe" }, { "identifier", identifier } }));
		}

		/// <summary>Sends a message with these fields (name, value, …) as BattleSocket.SendPackage does.</summary>
		public void Send(string message, params object[] fields)
		{
			Dictionary<string, object> data = new Dictionary<string, object> { { "action", "message" }, { "message", message } };
			for (int i = 0; i < fields.Length; i += 2) data[(string)fields[i]] = fields[i + 1];
			socket.SendString(JsonSerializer.Serialize(new Dictionary<string, string>
				{ { "command", "message" }, { "identifier", identifier }, { "data", JsonSerializer.Serialize(data) } }));
		}

		/// <summary>Runs the frames until a message of that type has come, and returns it.</summary>
		public JsonNode Await(string type, float seconds = 10f)
		{
			Assert(Engine.RunUntil(() => Got(type) != null, seconds), "no " + type);
			return Got(type);
		}

		/// <summary>The last message of that type received so far, or null.</summary>
		public JsonNode Got(string type)
		{
			for (string text; (text = socket.RecvString()) != null;)
				if (JsonNode.Parse(text)["message"]["type"].obj != null) Received.Add(JsonNode.Parse(text)["message"]);
			return Received.LastOrDefault(m => m["type"].Get<string>() == type);
		}

		public void Close() { socket.Close(); }

		private static void Assert(bool ok, string what) { Xunit.Assert.True(ok, what + ": " + string.Join("\n", Engine.Errors)); }
	}
}

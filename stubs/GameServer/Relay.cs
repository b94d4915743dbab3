// Stand-in for the game server's battle socket: a WebSocket channel server on the HTTP server's port
// (any path; the user's token in the query, "?token=…"). It greets each client (welcome), confirms each
// subscription to a channel and room (identifier {"channel", "room_token"}), pings every three seconds
// (while Pinging) and relays each message that a client sends to the others in its room, as
// {"type": <message>, "user": <token>, …its fields}. Where the game waits on the server it answers as
// plainly as the messages imply: two players in one matchmaking room make a match (waiting, ready; the
// TUTORIAL room, where a new player can neither wait nor leave, matches the one player alone, and a
// player's "update" matches those who wait, however few, with no bots); in
// the match's room it lists the users on login and moves on once every player has sent the same step
// (usersready, animationsfinished, selectweapon, start, go, timeup), echoing each choice to all. In the
// battle it keeps the points that each player's right answers save (save_attack: saveattack with the
// gem count; reset_attack: resetattack), takes them off the monster's hp on an attack (damage: "hp" the
// damage in percent of the monster's hp, "bossdead" once its hp is gone) and answers the boss's attack
// (boss_attack, once for each attack's number: teamdamage, the monster's attack in percent of the team's
// hp, 100 a player; teamdead once the team's hp is gone). A player who leaves a match's room is
// dropped from it: the others go on without
// them and get the users left. The match's contents come from the data folders: lobby/users.json (the
// profiles by token), lobby/usersready.json (the monster; a DEBUG room takes "id,hp,attack,speed" from
// the master's extraData), lobby/selectweapon.json (the weapons offered), lobby/start.json (the battle) and
// lobby/results.json (each player's play type and rewards by token, which the match's end carries: the
// bossdead damage, teamdead and timeup).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
	internal sealed class Relay
	{
		private class Client
		{
			public WebSocket Socket;
			public string Token, Identifier, Channel, Room, ExtraData;
			public bool Queued;
			// The last of the sends, which go out one after another.
			public Task Sending = Task.CompletedTask;
		}

		/// <summary>A match: its players and what each has done so far.</summary>
		private class Match
		{
			public List<string> Users;
			public string ExtraData;
			public readonly Dictionary<string, HashSet<string>> Done = new Dictionary<string, HashSet<string>>();
			public readonly Dictionary<string, int> Games = new Dictionary<string, int>();
			public readonly Dictionary<string, string> Weapons = new Dictionary<string, string>();
			// The points that each player's right answers have saved for their next attack.
			public readonly Dictionary<string, List<int>> Saved = new Dictionary<string, List<int>>();
			public JsonObject Monster;
			public double Damage, TeamDamage;
			public int BossAttacks;
		}

		private readonly Server server;
		private readonly List<Client> clients = new List<Client>();
		private readonly Dictionary<string, Match> matches = new Dictionary<string, Match>();

		public Relay(Server server) { this.server = server; }

		public async Task Serve(HttpListenerContext context)
		{
			Client c = new Client { Token = context.Request.QueryString["token"] };
			c.Socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
			lock (clients) clients.Add(c);
			Send(c, new JsonObject { ["type"] = "welcome" });
			_ = Ping(c);
			byte[] buffer = new byte[8192];
			StringBuilder text = new StringBuilder();
			try
			{
				while (c.Socket.State == WebSocketState.Open)
				{
					WebSocketReceiveResult r = await c.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (r.MessageType == WebSocketMessageType.Close) break;
					text.Append(Encoding.UTF8.GetString(buffer, 0, r.Count));
					if (!r.EndOfMessage) continue;
					lock (clients) On(c, JsonNode.Parse(text.ToString()).AsObject());
					text.Clear();
				}
				await c.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
			}
			catch (Exception) { }
			lock (clients)
			{
				clients.Remove(c);
				Leave(c);
			}
		}

		/// <summary>A player who leaves a match: the others go on without them and get the list of who is left.</summary>
		private void Leave(Client c)
		{
			Match m;
			if (c.Room == null || !matches.TryGetValue(c.Room, out m) || !m.Users.Remove(c.Token)) return;
			List<Client> room = clients.Where(q => q.Channel == c.Channel && q.Room == c.Room).ToList();
			To(room, "users", new JsonObject { ["users"] = new JsonArray(room.Select(q => Profile(q.Token)).ToArray()) });
		}

		private async Task Ping(Client c)
		{
			while (c.Socket.State == WebSocketState.Open)
			{
				await Task.Delay(3000);
				if (server.Pinging) Send(c, new JsonObject { ["type"] = "ping", ["message"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
			}
		}

		private void On(Client c, JsonObject frame)
		{
			string command = (string)frame["command"];
			if (command == "subscribe")
			{
				c.Identifier = (string)frame["identifier"];
				JsonNode id = JsonNode.Parse(c.Identifier);
				c.Channel = (string)id["channel"];
				c.Room = (string)id["room_token"];
				Send(c, new JsonObject { ["identifier"] = c.Identifier, ["type"] = "confirm_subscription" });
			}
			else if (command == "message" && c.Identifier != null)
			{
				JsonObject data = JsonNode.Parse((string)frame["data"]).AsObject();
				string message = (string)data["message"];
				server.Record("socket/" + message, data.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value.ToString()));
				if (c.Channel == "MatchmakingChannel") Matchmake(c, message, (string)data["extraData"]);
				else Play(c, message, data);
			}
		}

		private void Matchmake(Client c, string message, string extraData)
		{
			if (message == "join_queue")
			{
				c.Queued = true;
				c.ExtraData = extraData;
			}
			List<Client> queue = clients.Where(q => q.Channel == c.Channel && q.Room == c.Room && q.Queued).ToList();
			if (queue.Count < (c.Room == "TUTORIAL" || message == "update" ? 1 : 2))
			{
				To(queue, "waiting", new JsonObject { ["users"] = new JsonArray(queue.Select(q => Profile(q.Token)).ToArray()) });
				return;
			}
			string room = c.Room + "-" + (matches.Count + 1);
			matches[room] = new Match { Users = queue.Select(q => q.Token).ToList(), ExtraData = string.Join(";", queue.Select(q => q.ExtraData)) };
			To(queue, "ready", new JsonObject { ["users"] = new JsonArray(queue.Select(q => (JsonNode)q.Token).ToArray()), ["room_token"] = room });
			foreach (Client q in queue) q.Queued = false;
		}

		private void Play(Client c, string message, JsonObject data)
		{
			List<Client> room = clients.Where(q => q.Channel == c.Channel && q.Room == c.Room).ToList();
			Match m;
			if (!matches.TryGetValue(c.Room, out m)) m = matches[c.Room] = new Match { Users = room.Select(q => q.Token).ToList() };
			switch (message)
			{
				case "login":
					To(room, "users", new JsonObject { ["users"] = new JsonArray(room.Select(q => Profile(q.Token)).ToArray()) });
					if (All(m, message, c.Token)) To(room, "usersready", UsersReady(m));
					break;
				case "animation_ready":
					if (All(m, message, c.Token)) To(room, "animationsfinished", new JsonObject());
					break;
				case "select_game":
					m.Games[c.Token] = (int)data["game_num"];
					To(room, "updateselection", new JsonObject { ["user_token"] = c.Token, ["game_num"] = m.Games[c.Token] });
					if (All(m, message, c.Token)) To(room, "selectweapon", Weapons(m));
					break;
				case "change_weapon":
					m.Weapons[c.Token] = (string)data["weapon"];
					To(room, "weaponchanged", new JsonObject { ["user"] = c.Token, ["weapon"] = m.Weapons[c.Token] });
					break;
				case "select_weapon":
				case "cancel_weapon":
					To(room, message == "select_weapon" ? "weaponselected" : "weaponcancelled", new JsonObject { ["user"] = c.Token });
					if (All(m, "select_weapon", c.Token, message == "select_weapon")) To(room, "start", Start(m));
					break;
				case "loaded":
					if (All(m, message, c.Token)) To(room, "go", new JsonObject { ["bots"] = new JsonArray() });
					break;
				case "time_up":
					if (All(m, message, c.Token)) To(room, "timeup", Results(m, false));
					break;
				case "save_attack":
					Saved(m, c.Token).Add((int)data["damage"]);
					To(room, "saveattack", new JsonObject { ["user"] = c.Token, ["gemcount"] = Saved(m, c.Token).Count });
					break;
				case "reset_attack":
					Saved(m, c.Token).Clear();
					To(room, "resetattack", new JsonObject { ["user"] = c.Token });
					break;
				case "damage":
					To(room, "damage", Attack(m, c.Token));
					break;
				case "boss_attack":
					// each player's meter sends the boss's attack: it strikes once for its number
					if ((int)data["attacknum"] <= m.BossAttacks) break;
					m.BossAttacks = (int)data["attacknum"];
					double hit = Number(m.Monster["attack"]) / m.Users.Count;
					m.TeamDamage += hit;
					To(room, "teamdamage", new JsonObject { ["damage"] = hit });
					// this attack takes the last of the team's hp: it has lost
					if (m.TeamDamage >= 100 && m.TeamDamage - hit < 100) To(room, "teamdead", Results(m, false));
					break;
				default:
					data["type"] = message;
					data["user"] = c.Token;
					To(room.Where(q => q != c), null, data);
					break;
			}
		}

		/// <summary>Marks (or clears) this user's step; true once every player of the match has done it.</summary>
		private static bool All(Match m, string step, string token, bool done = true)
		{
			if (!m.Done.ContainsKey(step)) m.Done[step] = new HashSet<string>();
			if (done) m.Done[step].Add(token); else m.Done[step].Remove(token);
			return done && m.Users.All(m.Done[step].Contains);
		}

		private JsonObject UsersReady(Match m)
		{
			JsonObject ready = Data("lobby/usersready");
			m.Monster = ready["monster"].AsObject();
			string[] debug = (m.ExtraData ?? "").Split(';').Select(e => e.Split(',')).FirstOrDefault(e => e.Length == 4);
			if (debug != null)
			{
				m.Monster["monsterid"] = debug[0];
				m.Monster["hp"] = long.Parse(debug[1]);
				m.Monster["attack"] = long.Parse(debug[2]);
				m.Monster["speed"] = double.Parse(debug[3], System.Globalization.CultureInfo.InvariantCulture);
			}
			for (int i = 0; i < m.Users.Count; i++) ready[m.Users[i]] = i;
			return ready;
		}

		private static List<int> Saved(Match m, string token)
		{
			if (!m.Saved.ContainsKey(token)) m.Saved[token] = new List<int>();
			return m.Saved[token];
		}

		/// <summary>
		/// The attacker's saved points taken off the monster's hp: "hp" is that damage in percent of
		/// the monster's full hp (the share of the boss's gauge), and the boss is dead at 0.
		/// </summary>
		private JsonObject Attack(Match m, string token)
		{
			double hp = Number(m.Monster["hp"]), damage = Saved(m, token).Sum();
			Saved(m, token).Clear();
			m.Damage += damage;
			return new JsonObject
			{
				["user"] = token, ["hp"] = damage * 100 / hp, ["blocks"] = 0, ["bossdead"] = m.Damage >= hp,
				["results"] = m.Damage >= hp ? Results(m, true) : new JsonObject { ["results"] = new JsonArray() }
			};
		}

		/// <summary>
		/// The match's end: one result a player (the profile, weapon, game and play type) and each one's
		/// rewards from lobby/results.json, with the monster when it is beaten. A player whom the file does
		/// not hold has type 0 and no rewards; a match begun outside the lobby has chosen no weapon (none)
		/// or game (the first).
		/// </summary>
		private JsonObject Results(Match m, bool won)
		{
			JsonObject data = Data("lobby/results"), rewards = new JsonObject();
			JsonArray results = new JsonArray();
			foreach (string u in m.Users)
			{
				JsonNode player = data[u] ?? new JsonObject { ["rewards"] = new JsonObject() };
				results.Add(new JsonObject
				{
					["user"] = Profile(u), ["weapon"] = m.Weapons.GetValueOrDefault(u),
					["qtype"] = (string)m.Monster["game" + (m.Games.GetValueOrDefault(u) + 1)], ["playertype"] = player["playertype"]?.DeepClone()
				});
				rewards[u] = player["rewards"].DeepClone();
				rewards[u]["monster"] = won ? (string)m.Monster["monsterid"] : null;
			}
			return new JsonObject { ["results"] = results, ["rewards"] = rewards };
		}

		private static double Number(JsonNode value)
		{
			return double.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
		}

		private JsonObject Weapons(Match m)
		{
			JsonObject weapons = new JsonObject();
			foreach (string u in m.Users) weapons[u] = Data("lobby/selectweapon")["weapons"].DeepClone();
			return new JsonObject { ["weapons"] = weapons };
		}

		private JsonObject Start(Match m)
		{
			JsonObject start = Data("lobby/start");
			start["monsterid"] = (string)m.Monster["monsterid"];
			start["users"] = new JsonArray(m.Users.Select(Profile).ToArray());
			start["qtypes"] = new JsonObject(m.Users.Select(u => new KeyValuePair<string, JsonNode>(u, (string)m.Monster["game" + (m.Games[u] + 1)])));
			start["weapons"] = new JsonObject(m.Users.Select(u => new KeyValuePair<string, JsonNode>(u, m.Weapons[u])));
			return start;
		}

		private JsonNode Profile(string token)
		{
			JsonNode profile = Data("lobby/users")[token];
			return profile != null ? profile.DeepClone() : new JsonObject { ["token"] = token, ["name"] = token };
		}

		private JsonObject Data(string path)
		{
			return JsonNode.Parse(server.Read(path) ?? "{}").AsObject();
		}

		/// <summary>Sends a message to these clients: as {"identifier", "message": {"type", …}}.</summary>
		private void To(IEnumerable<Client> to, string type, JsonObject message)
		{
			if (type != null) message["type"] = type;
			foreach (Client c in to) Send(c, new JsonObject { ["identifier"] = c.Identifier, ["message"] = message.DeepClone() });
		}

		private static void Send(Client c, JsonObject frame)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(frame.ToJsonString());
			lock (c) c.Sending = After(c.Sending, c, bytes);
		}

		private static async Task After(Task before, Client c, byte[] bytes)
		{
			await before;
			try { await c.Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None); }
			catch (Exception) { }
		}
	}
}

// Stand-in for the game's server: a plain HTTP server on a free loopback port. It answers each endpoint
// from the file of that path in its data folders ("users/select_user" -> users/select_user.json; a
// value of the request's query or form picks its own file where one is there: "map?world=SeasonWorld"
// -> map.SeasonWorld.json, usernum=1 -> users/select_user.1.json; the first folder that holds a file
// answers, "{server}" in it reads as the server's own address; a path with no file is 404) and
// records each request with its form fields, for the tests. WebSocket requests go to the battle
// socket's relay (Relay.cs), which records each message as "socket/<message>".
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace GameServer
{
	public class Request
	{
		public string Path;
		public Dictionary<string, string> Form;
	}

	public sealed class Server : IDisposable
	{
		private readonly string[] folders;
		private readonly HttpListener listener = new HttpListener();
		private readonly List<Request> requests = new List<Request>();
		private readonly Relay relay;

		/// <summary>Whether the battle socket pings its clients (a test turns it off to let a client time out).</summary>
		public bool Pinging { get; set; } = true;

		/// <summary>The server's address, ending in a slash: the game's Const.Urls.SERVER_URL.</summary>
		public string Url { get; }

		public Server(params string[] folders)
		{
			this.folders = folders;
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			listener.Prefixes.Add(Url);
			listener.Start();
			relay = new Relay(this);
			Task.Run(Serve);
		}

		/// <summary>The requests received so far, in order.</summary>
		public List<Request> Requests
		{
			get { lock (requests) return requests.ToList(); }
		}

		/// <summary>The form of the last request to that path, or null.</summary>
		public Dictionary<string, string> Last(string path)
		{
			Request r = Requests.LastOrDefault(q => q.Path == path);
			return r == null ? null : r.Form;
		}

		private async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			if (context.Request.IsWebSocketRequest)
			{
				relay.Serve(context).Wait();
				return;
			}
			string path = context.Request.Url.AbsolutePath.Trim('/');
			Dictionary<string, string> form = ParseForm(new StreamReader(context.Request.InputStream).ReadToEnd());
			Record(path, form);
			NameValueCollection query = context.Request.QueryString;
			Answer(context.Response, path, query.AllKeys.Select(k => query[k]).Concat(form.Values));
		}

		internal void Record(string path, Dictionary<string, string> form)
		{
			lock (requests) requests.Add(new Request { Path = path, Form = form });
		}

		/// <summary>The text of the JSON file of that path in the data folders, or null.</summary>
		internal string Read(string path)
		{
			string file = folders.Select(f => Path.Combine(f, path + ".json")).FirstOrDefault(File.Exists);
			return file == null ? null : File.ReadAllText(file).Replace("{server}", Url);
		}

		/// <summary>Answers from the file of one of the request's values (path.VALUE.json) where there is one, else from the path's own.</summary>
		private void Answer(HttpListenerResponse response, string path, IEnumerable<string> values)
		{
			string file = folders.SelectMany(f => values.Select(v => Path.Combine(f, path + "." + v + ".json"))
				.Concat(new[] { Path.Combine(f, path + ".json"), Path.Combine(f, path) })).FirstOrDefault(File.Exists);
			byte[] answer = file == null ? new byte[0]
				: file.EndsWith(".json") ? Encoding.UTF8.GetBytes(File.ReadAllText(file).Replace("{server}", Url))
				: File.ReadAllBytes(file);
			response.StatusCode = file == null ? 404 : 200;
			response.OutputStream.Write(answer, 0, answer.Length);
			response.Close();
		}

		private static Dictionary<string, string> ParseForm(string body)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = pair.Split(new[] { '=' }, 2);
				form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
			}
			return form;
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}

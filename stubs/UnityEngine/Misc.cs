// Stand-in for the Unity engine: UnityEngine.U2D (SpriteAtlas), UnityEngine.Networking (UnityWebRequest over
// HttpClient), the old UnityEngine.WWW (a GET by UnityWebRequest), UnityEngine.Serialization,
// UnityEngine.SocialPlatforms and UnityEngine.Experimental.UIElements. UnityEngine.Serialization only holds the
// namespace that a game file's using names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.U2D
{
	/// <summary>An atlas without art: each sprite asked for is a blank one of that name.</summary>
	public class SpriteAtlas : Object
	{
		private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
		public int spriteCount { get { return sprites.Count; } }
		public Sprite GetSprite(string name)
		{
			Sprite s;
			// An unknown name gives a new blank 2x2 sprite, cached under that name, where Unity
			// returns null; so spriteCount and GetSprites cover only the sprites asked for so far.
			if (!sprites.TryGetValue(name, out s)) { s = Sprite.Create(new Texture2D(2, 2) { name = name }, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f)); s.name = name; sprites[name] = s; }
			return s;
		}
		public int GetSprites(Sprite[] result) { Sprite[] all = sprites.Values.ToArray(); Array.Copy(all, result, Math.Min(all.Length, result.Length)); return all.Length; }
	}
}

namespace UnityEngine.Serialization { public class FormerlySerializedAsAttribute : Attribute { } }

namespace UnityEngine.SocialPlatforms { public interface ILocalUser { } }
namespace UnityEngine.Experimental.UIElements { public class VisualElement { } }

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal byte[] bytes = new byte[0];
		public byte[] data { get { return bytes; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}
	public class DownloadHandlerBuffer : DownloadHandler { }
	public class UploadHandler { }
	public class UploadHandlerRaw : UploadHandler { internal byte[] data; public UploadHandlerRaw(byte[] d) { data = d; } }
	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	/// <summary>A web request carried out by HttpClient; the frame loop waits for it before the next frame.</summary>
	public class UnityWebRequest : IDisposable
	{
		private static readonly HttpClient client = new HttpClient();
		private WWWForm form;
		public string url { get; set; }
		public string method { get; set; } = "GET";
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();
		public UploadHandler uploadHandler { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get { return responseCode >= 400; } }

		public UnityWebRequest() { }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public static UnityWebRequest Get(string url) { return new UnityWebRequest(url, "GET"); }
		public static UnityWebRequest Post(string url, WWWForm form) { return new UnityWebRequest(url, "POST") { form = form }; }
		public static UnityWebRequest Post(string url, string data) { return new UnityWebRequest(url, "POST") { uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(data ?? "")) }; }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
			HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), url);
			if (form != null) msg.Content = new FormUrlEncodedContent(form.Fields);
			else if (uploadHandler is UploadHandlerRaw) msg.Content = new ByteArrayContent(((UploadHandlerRaw)uploadHandler).data);
			// A timeout of 0 means 60 seconds here, where Unity applies no timeout at all.
			var cts = new System.Threading.CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromSeconds(60));
			Task t = Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage r = await client.SendAsync(msg, cts.Token);
					responseCode = (long)r.StatusCode;
					downloadHandler.bytes = await r.Content.ReadAsByteArrayAsync();
					if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + r.ReasonPhrase;
				}
				catch (Exception e) { isNetworkError = true; error = e is TaskCanceledException ? "Request timeout" : e.Message; }
				isDone = true;
			});
			Engine.TrackIO(t);
			Engine.AtEndOfFrame(() => Poll(op, t));
			return op;
		}
		private static void Poll(UnityWebRequestAsyncOperation op, Task t)
		{
			if (t.IsCompleted) op.Complete(); else Engine.AtEndOfFrame(() => Poll(op, t));
		}
		public void Dispose() { }
	}
}

namespace UnityEngine
{
	/// <summary>JSON of an object's serialized fields (public, or marked SerializeField), as Unity writes it.</summary>
	public static class JsonUtility
	{
		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var b = new System.Text.StringBuilder();
			Write(b, obj, prettyPrint, 0);
			return b.ToString();
		}
		private static void Write(System.Text.StringBuilder b, object v, bool pretty, int depth)
		{
			if (v == null) { b.Append("null"); return; }
			Type t = v.GetType();
			if (v is string) { b.Append(System.Text.Json.JsonSerializer.Serialize((string)v)); return; }
			if (v is bool) { b.Append((bool)v ? "true" : "false"); return; }
			if (t.IsEnum) { b.Append(System.Convert.ToInt64(v)); return; }
			if (v is float || v is double) { b.Append(System.Convert.ToDouble(v).ToString("R", System.Globalization.CultureInfo.InvariantCulture)); return; }
			if (t.IsPrimitive || v is decimal) { b.Append(System.Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)); return; }
			string nl = pretty ? "\n" + new string(' ', (depth + 1) * 4) : "", end = pretty ? "\n" + new string(' ', depth * 4) : "";
			// A list or array is written as a JSON array even when passed in directly, where
			// Unity's ToJson does not support serializing an array or list at the top level.
			if (v is System.Collections.IList)
			{
				b.Append('[');
				bool first = true;
				foreach (object x in (System.Collections.IList)v) { if (!first) b.Append(','); first = false; b.Append(nl); Write(b, x, pretty, depth + 1); }
				b.Append(first ? "" : end).Append(']');
				return;
			}
			b.Append('{');
			bool any = false;
			foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
				if (f.IsNotSerialized) continue;
				if (any) b.Append(',');
				any = true;
				b.Append(nl).Append('"').Append(f.Name).Append(pretty ? "\": " : "\":");
				Write(b, f.GetValue(v), pretty, depth + 1);
			}
			b.Append(any ? end : "").Append('}');
		}
	}

	/// <summary>The old web request: a GET carried out by UnityWebRequest; yield it in a coroutine until it is done.</summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private readonly Networking.UnityWebRequest request;
		public WWW(string url) { request = Networking.UnityWebRequest.Get(url); request.SendWebRequest(); }
		public override bool keepWaiting { get { return !request.isDone; } }
		public byte[] bytes { get { return request.downloadHandler.data; } }
		public void LoadImageIntoTexture(Texture2D texture) { texture.LoadImage(bytes); }
		public void Dispose() { }
	}
}

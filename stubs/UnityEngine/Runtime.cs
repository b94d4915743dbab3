// Stand-in for the Unity engine (UnityEngine): Time, Debug, Input, Resources, PlayerPrefs (kept in a file), Application, Screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }
		/// <summary>
		/// This only moves once per frame, by the time Advance adds, where Unity reads the real
		/// clock and the value also changes within a frame.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		private static float levelLoadTime;
		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt; unscaledTime += dt;
			deltaTime = dt * timeScale; time += deltaTime;
		}
		internal static void LevelLoaded() { levelLoadTime = time; }
		internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; timeScale = 1; frameCount = 0; levelLoadTime = 0; }
	}

	public enum LogType { Error, Warning, Log, Exception }
	public enum RuntimePlatform { Android = 11 }

	public static class Debug
	{
		/// <summary>Where the log goes; Player and tests may point it elsewhere.</summary>
		public static Action<LogType, string> Sink = (t, m) => Console.Error.WriteLine((t == LogType.Log ? "" : t + ": ") + m);
		public static readonly List<string> Lines = new List<string>();
		private static void Write(LogType t, object m)
		{
			string s = m == null ? "Null" : m.ToString();
			lock (Lines) { Lines.Add(s); if (Lines.Count > 2000) Lines.RemoveAt(0); }
			Sink?.Invoke(t, s);
		}
		public static void Log(object m) { Write(LogType.Log, m); }
		public static void LogWarning(object m) { Write(LogType.Warning, m); }
		public static void LogError(object m) { Write(LogType.Error, m); }
		public static void LogException(Exception e) { Write(LogType.Exception, e); }
		public static void DrawRay(Vector3 a, Vector3 b, Color c, float d, bool depthTest) { }
	}

	public enum KeyCode
	{
		Tab = 9, Escape = 27, Mouse0 = 323
	}
	public struct Touch
	{
		public Vector2 position;
	}

	/// <summary>Keys, mouse and touches as the player's finger gives them: Player and tests press them for one frame.</summary>
	public static class Input
	{
		private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>(), pendingUp = new HashSet<KeyCode>();
		public static Vector3 mousePosition { get; set; }
		/// <summary>The touches of this frame; Player and tests set them.</summary>
		public static readonly List<Touch> TouchList = new List<Touch>();
		public static Touch[] touches { get { return TouchList.ToArray(); } }
		public static bool multiTouchEnabled { get; set; } = true;
		public static int touchCount { get { return TouchList.Count; } }

		/// <summary>Presses a key (or mouse button) from the next frame on.</summary>
		public static void Press(KeyCode k) { pendingDown.Add(k); }
		/// <summary>Lets a key go on the next frame.</summary>
		public static void Release(KeyCode k) { pendingUp.Add(k); }
		internal static void BeginFrame()
		{
			foreach (KeyCode k in pendingDown) { down.Add(k); held.Add(k); }
			foreach (KeyCode k in pendingUp) { up.Add(k); held.Remove(k); }
			pendingDown.Clear(); pendingUp.Clear();
		}
		internal static void EndFrame() { down.Clear(); up.Clear(); }
		internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); pendingDown.Clear(); pendingUp.Clear(); TouchList.Clear(); mousePosition = Vector3.zero; }

		public static bool GetKey(KeyCode k) { return held.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return down.Contains(k); }
		public static bool GetMouseButton(int b) { return held.Contains(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonDown(int b) { return down.Contains(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonUp(int b) { return up.Contains(KeyCode.Mouse0 + b); }
	}

	public class TextAsset : Object
	{
		private readonly string content;
		public TextAsset() : this("") { }
		public TextAsset(string text) { content = text ?? ""; }
		public string text { get { return content; } }
		public override string ToString() { return content; }
	}


	/// <summary>Resources.Load: asks the Player's prefab table (Provider); any other path is blank art of the asked type.</summary>
	public static class Resources
	{
		public static Func<string, Type, Object> Provider;
		private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		public static void ClearCache() { cache.Clear(); }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			string key = path + "|" + type.FullName;
			Object o;
			if (cache.TryGetValue(key, out o) && o) return o;
			using (Engine.AssetScope())
			{
				o = Provider != null ? Provider(path, type) : null;
				// A path the Provider does not give still yields a blank object, and it is cached
				// like a found one, rather than the null Unity returns for a missing resource.
				if (o == null) o = Blank(path, type);
			}
			cache[key] = o;
			return o;
		}
		/// <summary>Missing art: a blank object of the asked type, named after the last part of its path.</summary>
		public static Object Blank(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (type == typeof(Object) || type == typeof(GameObject)) return new GameObject(name);
			if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
			{
				GameObject g = new GameObject(name);
				return g.AddComponent(type);
			}
			if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(2, 2) { name = name }, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
			Object b = type.IsAbstract ? null : (Object)Activator.CreateInstance(type, true);
			if (b != null) b.name = name;
			return b;
		}
		/// <summary>
		/// Completes at once and unloads nothing, not even this cache.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { AsyncOperation a = new AsyncOperation(); a.Complete(); return a; }
	}

	/// <summary>PlayerPrefs kept in a file (PlayerPrefs.FilePath; Player and tests may point it elsewhere).</summary>
	public static class PlayerPrefs
	{
		public static string FilePath = Path.Combine(Path.GetTempPath(), "games-playerprefs.txt");
		private static Dictionary<string, string> values;
		private static Dictionary<string, string> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						int i = line.IndexOf('\t');
						if (i > 0) values[Unescape(line.Substring(0, i))] = Unescape(line.Substring(i + 1));
					}
				return values;
			}
		}
		private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }
		private static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length) { char n = s[++i]; b.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n); }
				else b.Append(s[i]);
			}
			return b.ToString();
		}
		/// <summary>Forgets what was loaded, so the next read loads FilePath again.</summary>
		public static void Reload() { values = null; }
		public static void Save() { File.WriteAllLines(FilePath, Values.Select(kv => Escape(kv.Key) + "\t" + Escape(kv.Value))); }
		public static bool HasKey(string k) { return Values.ContainsKey(k); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		/// <summary>
		/// Each set writes the whole file at once, where Unity keeps changes in memory until Save
		/// or quit.
		/// </summary>
		public static void SetString(string k, string v) { Values[k] = v ?? ""; Save(); }
		public static void SetFloat(string k, float v) { SetString(k, v.ToString("R", CultureInfo.InvariantCulture)); }
		public static string GetString(string k) { return GetString(k, ""); }
		public static string GetString(string k, string d) { string v; return Values.TryGetValue(k, out v) ? v : d; }
		public static float GetFloat(string k) { return GetFloat(k, 0); }
		/// <summary>
		/// Values are kept as text, so a number stored by SetString reads back as a float here;
		/// Unity keeps the stored type and gives the default.
		/// </summary>
		public static float GetFloat(string k, float d) { float r; return Values.ContainsKey(k) && float.TryParse(Values[k], NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : d; }
	}


	public static class Application
	{
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		/// <summary>The stand-in plays the device of an Android phone.</summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string identifier { get; set; } = "jp.games.monster";
		public static bool runInBackground { get; set; }
		/// <summary>URLs the game asked the device to open (a browser or a store).</summary>
		public static readonly List<string> OpenedUrls = new List<string>();
		public static bool QuitRequested;
		/// <summary>
		/// Only records and logs the URL; nothing is opened.
		/// </summary>
		public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL " + url); }
		/// <summary>
		/// Only sets QuitRequested; the program keeps running.
		/// </summary>
		public static void Quit() { QuitRequested = true; Debug.Log("Application.Quit"); }
	}
	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
	}
}

// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are built by a factory that Player supplies
// (its scene table); a load takes effect at the end of the frame, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal static readonly Scene DontDestroy = new Scene { name = "DontDestroyOnLoad", handle = -1 };
		internal int handle;
		public string name { get; internal set; }
		public bool isLoaded { get { int h = handle; return name != null && (h < 0 || SceneManager.loaded.Any(s => s.handle == h)); } }
		public bool IsValid() { return name != null; }
		public GameObject[] GetRootGameObjects() { Scene me = this; return Engine.Roots().Where(g => g.scene.handle == me.handle).ToArray(); }
		public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle && a.name == b.name; }
		public static bool operator !=(Scene a, Scene b) { return !(a == b); }
		public override bool Equals(object o) { return o is Scene && this == (Scene)o; }
		public override int GetHashCode() { return handle; }
	}

	public static class SceneManager
	{
		/// <summary>Builds the named scene's objects (Player's scene table). Unknown names make an empty scene.</summary>
		public static Action<string> SceneFactory;
		internal static readonly List<Scene> loaded = new List<Scene>();
		private static Scene active = new Scene { name = "", handle = 0 };
		private static int nextHandle = 1;
		/// <summary>The names of the scenes loaded so far, in order (what a run shows).</summary>
		public static readonly List<string> History = new List<string>();

		internal static void Reset() { loaded.Clear(); active = new Scene { name = "", handle = 0 }; History.Clear(); }
		public static Scene GetActiveScene() { return active; }
		public static Scene GetSceneByName(string name) { return loaded.FirstOrDefault(s => s.name == name); }

		public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
		/// <summary>
		/// The number is used as a scene name here, so the factory is asked for a scene named by
		/// its digits. Unity loads the scene at that build index.
		/// </summary>
		public static void LoadScene(int index) { LoadScene(index.ToString(), LoadSceneMode.Single); }
		public static void LoadScene(string name, LoadSceneMode mode)
		{
			Engine.AtEndOfFrame(() => LoadNow(name, mode));
		}
		public static AsyncOperation LoadSceneAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			Engine.AtEndOfFrame(() => WaitActivation(op, name, LoadSceneMode.Single));
			return op;
		}
		private static void WaitActivation(AsyncOperation op, string name, LoadSceneMode mode)
		{
			if (!op.allowSceneActivation) { Engine.AtEndOfFrame(() => WaitActivation(op, name, mode)); return; }
			LoadNow(name, mode);
			op.Complete();
		}
		public static bool UnloadScene(string name)
		{
			Scene s = GetSceneByName(name);
			if (!s.IsValid()) return false;
			foreach (GameObject g in s.GetRootGameObjects()) Engine.DestroyNow(g);
			loaded.Remove(s);
			if (active == s) active = loaded.LastOrDefault();
			return true;
		}

		private static void LoadNow(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject g in Engine.Roots()) if (g.scene.handle >= 0) Engine.DestroyNow(g);
				loaded.Clear();
			}
			Scene scene = new Scene { name = name, handle = nextHandle++ };
			loaded.Add(scene);
			if (mode == LoadSceneMode.Single) { active = scene; Time.LevelLoaded(); }
			History.Add(name);
			Debug.Log("Scene loaded: " + name);
			Scene keep = active;
			active = scene;
			SceneFactory?.Invoke(name);
			active = keep;
		}
	}
}

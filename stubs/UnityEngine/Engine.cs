// Stand-in for the Unity engine (UnityEngine): the frame loop that Unity runs. Messages (Awake, OnEnable, Start,
// FixedUpdate, Update, trigger and collision contacts, LateUpdate, OnDisable, OnDestroy), a rigidbody's motion by its
// velocity, coroutines, Invoke, deferred Destroy and Instantiate as a deep clone. Player and the tests drive it with Step/Run/RunUntil.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Drives every scene object from static lists that all callers share, so separate runs only
	/// stay apart through Reset. Behaviours join the lists when added, get Awake and OnEnable while
	/// their hierarchy is active, and each Step then calls Start, FixedUpdate, Update and
	/// LateUpdate by name through a cached reflection lookup, with Invoke timers, coroutines, body
	/// motion, Contacts and queued destroys in between. Coroutines keep a stack of nested
	/// enumerators and are checked in the normal pass and again at the end of the frame. Clone
	/// builds an Instantiate copy as assets, copies fields through a map from originals to copies,
	/// and only then registers the tree.
	/// </summary>
	public static class Engine
	{
		public const float FrameTime = 1f / 60f;
		private static readonly List<GameObject> objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		private static readonly List<Action> endOfFrame = new List<Action>();
		private static readonly List<Task> pendingIO = new List<Task>();
		private static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
		[ThreadStatic] private static int assetDepth;
		/// <summary>Exceptions thrown by the game's code during the frames (Unity logs them and goes on).</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		public static bool AssetMode { get { return assetDepth > 0; } }
		/// <summary>Objects created inside the scope are assets (prefabs): they are not in a scene and get no messages.</summary>
		public static IDisposable AssetScope() { assetDepth++; return new Scope(() => assetDepth--); }
		private sealed class Scope : IDisposable { private Action onDispose; public Scope(Action onDispose) { this.onDispose = onDispose; } public void Dispose() { onDispose?.Invoke(); onDispose = null; } }

		/// <summary>Removes every object and all timers: a fresh engine (tests call it between runs).</summary>
		public static void Reset()
		{
			foreach (GameObject g in objects.ToList()) { g.destroyed = true; foreach (Component c in g.components) c.destroyed = true; }
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); endOfFrame.Clear();
			lock (pendingIO) pendingIO.Clear();
			Errors.Clear();
			Time.Reset();
			Input.Reset();
			Contacts.Reset();
			SceneManagement.SceneManager.Reset();
		}

		internal static void Register(GameObject g) { objects.Add(g); }
		internal static IEnumerable<GameObject> AllObjects() { return objects.Where(g => !g.destroyed).ToList(); }
		public static IEnumerable<GameObject> Roots() { return objects.Where(g => !g.destroyed && g.transform.parent == null).ToList(); }
		internal static int RootIndex(GameObject g) { return Roots().ToList().IndexOf(g); }
		internal static IEnumerable<Object> FindObjects(Type type)
		{
			foreach (GameObject g in AllObjects())
			{
				if (!g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (Component c in g.components) if (!c.destroyed && type.IsInstanceOfType(c) && (!(c is Behaviour) || ((Behaviour)c).enabled)) yield return c;
			}
		}

		/// <summary>Tells the loop that a network operation is under way: the next frame waits for it.</summary>
		public static void TrackIO(Task t) { lock (pendingIO) pendingIO.Add(t); }

		// ---- lifecycle ----
		private static void Call(Component c, string method)
		{
			MethodInfo m = FindMethod(c.GetType(), method, 0);
			if (m == null) return;
			try
			{
				object r = m.Invoke(c, null);
				if (r is IEnumerator && c is MonoBehaviour && ((MonoBehaviour)c).isActiveAndEnabled) StartCoroutine((MonoBehaviour)c, (IEnumerator)r);
			}
			catch (TargetInvocationException e) { Report(e.InnerException); }
		}
		internal static void Report(Exception e)
		{
			Errors.Add(e);
			Debug.LogException(e);
		}

		private static void Awaken(MonoBehaviour b)
		{
			if (b.awoken || b.destroyed) return;
			b.awoken = true;
			Call(b, "Awake");
		}
		private static void Enable(MonoBehaviour b)
		{
			if (b.enabledCalled || b.destroyed || !b.isActiveAndEnabled) return;
			b.enabledCalled = true;
			Call(b, "OnEnable");
		}
		private static void Disable(MonoBehaviour b)
		{
			if (!b.enabledCalled) return;
			b.enabledCalled = false;
			StopAllCoroutines(b);
			Call(b, "OnDisable");
		}

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || c.gameObject.IsAssetObject) return;
			behaviours.Add(b);
			if (c.gameObject.activeInHierarchy) { Awaken(b); Enable(b); }
		}

		internal static void HierarchyActivationChanged(GameObject g, bool active)
		{
			List<MonoBehaviour> list = GameObject.Walk(g, true).Where(x => active ? x.activeInHierarchy : true)
				.SelectMany(x => x.components.OfType<MonoBehaviour>()).Where(b => !b.destroyed).ToList();
			if (active)
			{
				foreach (MonoBehaviour b in list) if (b.owner.activeInHierarchy) { Awaken(b); if (b.enabled) Enable(b); }
				// An Animator that is shown plays its default state (the state "" of Player's clip events).
				foreach (Animator a in GameObject.Walk(g, true).Where(x => x.activeInHierarchy).SelectMany(x => x.components.OfType<Animator>())) Animator.Playing?.Invoke(a, "");
			}
			else foreach (MonoBehaviour b in list) Disable(b);
		}

		internal static void EnabledChanged(Behaviour c, bool enabled)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || c.owner == null || c.owner.IsAssetObject || !c.owner.activeInHierarchy) return;
			if (enabled) { Awaken(b); Enable(b); } else Disable(b);
		}

		internal static void AssetStateChanged(GameObject g, bool isAsset)
		{
			foreach (GameObject x in GameObject.Walk(g, true))
			{
				if (isAsset) { objects.Remove(x); behaviours.RemoveAll(b => b.owner == x); }
				else
				{
					x.isAsset = false;
					if (!objects.Contains(x)) objects.Add(x);
					foreach (MonoBehaviour b in x.components.OfType<MonoBehaviour>()) if (!behaviours.Contains(b)) behaviours.Add(b);
				}
			}
			if (!isAsset && g.activeInHierarchy) HierarchyActivationChanged(g, true);
		}

		// ---- destroy ----
		internal static void ScheduleDestroy(Object o, float t) { destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + t)); }
		internal static bool Destroying(Object o) { return destroyQueue.Any(d => d.Key == o && Time.time >= d.Value); }
		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			GameObject g = o as GameObject;
			if (g != null)
			{
				foreach (Transform child in g.transform.children.ToList()) DestroyNow(child.gameObject);
				foreach (Component c in g.components.ToList()) if (!(c is Transform)) DestroyComponent(c);
				if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
				g.transform.destroyed = true;
				g.destroyed = true;
				objects.Remove(g);
				return;
			}
			Component comp = o as Component;
			if (comp is Transform) { DestroyNow(comp.gameObject); return; }
			if (comp != null) { DestroyComponent(comp); comp.owner.components.Remove(comp); return; }
			o.destroyed = true;
		}
		private static void DestroyComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				Disable(b);
				if (b.awoken) Call(b, "OnDestroy");
				StopAllCoroutines(b);
				CancelInvoke(b);
				behaviours.Remove(b);
			}
			c.destroyed = true;
		}

		// ---- messages by name ----
		public static MethodInfo FindMethod(Type t, string name, int args)
		{
			string key = t.FullName + "." + name + "/" + args;
			MethodInfo m;
			if (methodCache.TryGetValue(key, out m)) return m;
			for (Type x = t; x != null && m == null; x = x.BaseType)
				m = x.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == args);
			methodCache[key] = m;
			return m;
		}
		/// <summary>Calls a method by name, as SendMessage does; one argument at most. Returns whether it was found.</summary>
		public static bool Invoke(Component c, string name, object arg, bool passArg)
		{
			MethodInfo m = passArg ? FindMethod(c.GetType(), name, 1) : null;
			object[] args = null;
			if (m != null) args = new[] { Convert(arg, m.GetParameters()[0].ParameterType) };
			else m = FindMethod(c.GetType(), name, 0);
			if (m == null) return false;
			try
			{
				object r = m.Invoke(m.IsStatic ? null : c, args);
				if (r is IEnumerator && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, (IEnumerator)r);
			}
			catch (TargetInvocationException e) { Report(e.InnerException); }
			return true;
		}
		private static object Convert(object v, Type t)
		{
			if (v == null || t.IsInstanceOfType(v)) return v;
			try { return System.Convert.ChangeType(v, t); } catch { return v; }
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner, root = routine };
			c.stack.Push(routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}
		internal static void StopCoroutine(MonoBehaviour owner, Coroutine c) { c.Finish(); coroutines.Remove(c); }
		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator e)
		{
			foreach (Coroutine c in coroutines.Where(c => c.owner == owner && c.root == e).ToList()) StopCoroutine(owner, c);
		}
		internal static void StopCoroutine(MonoBehaviour owner, string name)
		{
			foreach (Coroutine c in coroutines.Where(c => c.owner == owner && c.methodName == name).ToList()) StopCoroutine(owner, c);
		}
		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines.Where(c => c.owner == owner).ToList()) StopCoroutine(owner, c);
		}

		private static bool Ready(Coroutine c, bool endOfFrameNow)
		{
			object w = c.waitFor;
			if (w == null) return !endOfFrameNow;
			if (w is WaitForEndOfFrame) return endOfFrameNow;
			if (endOfFrameNow) return false;
			if (w is WaitForSeconds) return Time.time >= c.waitUntil;
			if (w is WaitForSecondsRealtime) return Time.realtimeSinceStartup >= c.waitUntil;
			if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		private static void Advance(Coroutine c)
		{
			while (!c.done && c.stack.Count > 0)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Report(e); c.Finish(); coroutines.Remove(c); return; }
				if (c.done) return;
				if (!more) { c.stack.Pop(); continue; }
				object y = top.Current;
				c.waitFor = y;
				if (y is IEnumerator) { c.stack.Push((IEnumerator)y); c.waitFor = null; continue; }
				if (y is WaitForSeconds) c.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
				else if (y is WaitForSecondsRealtime) c.waitUntil = Time.realtimeSinceStartup + ((WaitForSecondsRealtime)y).waitTime;
				c.frame = Time.frameCount;
				return;
			}
			c.Finish();
			coroutines.Remove(c);
		}

		private static void RunCoroutines(bool endOfFrameNow)
		{
			foreach (Coroutine c in coroutines.ToList())
			{
				if (c.done || !coroutines.Contains(c)) continue;
				if (!endOfFrameNow && c.frame == Time.frameCount) continue;
				if (Ready(c, endOfFrameNow)) Advance(c);
			}
		}

		// ---- Invoke ----
		private class InvokeEntry { public MonoBehaviour owner; public string name; public float at; }
		internal static void AddInvoke(MonoBehaviour b, string name, float t) { invokes.Add(new InvokeEntry { owner = b, name = name, at = Time.time + t }); }
		internal static void CancelInvoke(MonoBehaviour b) { invokes.RemoveAll(i => i.owner == b); }

		// ---- the frame ----
		public static void Step() { Step(FrameTime); }
		public static void Step(float dt)
		{
			WaitForIO();
			Time.Advance(dt);
			Input.BeginFrame();
			foreach (MonoBehaviour b in behaviours.ToList())
				if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
			foreach (MonoBehaviour b in behaviours.ToList())
				if (b.started && b.isActiveAndEnabled) Call(b, "FixedUpdate"); // one fixed step a frame
			foreach (MonoBehaviour b in behaviours.ToList())
				if (b.started && b.isActiveAndEnabled) Call(b, "Update");
			foreach (InvokeEntry i in invokes.Where(i => Time.time >= i.at).ToList())
			{
				invokes.Remove(i);
				if (!i.owner.destroyed && i.owner.isActiveAndEnabled) Invoke(i.owner, i.name, null, false);
			}
			RunCoroutines(false);
			// Motion and contacts come after Update, Invoke and coroutines here, while Unity runs
			// them right after FixedUpdate, before Update.
			foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
				if (!rb.isKinematic) rb.position += rb.velocity * Time.deltaTime; // the physics step: a body moves by its velocity (no gravity, no pushing apart), then the contacts
			foreach (Rigidbody2D rb in Object.FindObjectsOfType<Rigidbody2D>())
				if (!rb.isKinematic) rb.transform.position += (Vector3)(rb.velocity * Time.deltaTime);
			Contacts.Step();
			foreach (MonoBehaviour b in behaviours.ToList())
				if (b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
			RunCoroutines(true);
			foreach (Action a in endOfFrame.ToList()) { endOfFrame.Remove(a); a(); }
			foreach (var d in destroyQueue.Where(d => Time.time >= d.Value).ToList())
			{
				destroyQueue.Remove(d);
				if (!d.Key.destroyed) DestroyNow(d.Key);
			}
			Input.EndFrame();
		}
		/// <summary>Runs the frame loop for the given seconds of game time.</summary>
		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
			for (int i = 0; i < frames; i++) Step(FrameTime);
		}
		/// <summary>Runs frames until the condition holds, at most the given seconds of game time.</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
		{
			float end = Time.time + maxSeconds;
			while (!condition())
			{
				if (Time.time >= end) return false;
				Step(FrameTime);
			}
			return true;
		}
		/// <summary>Runs an action at the end of this frame, after the coroutines (used by scene loading).</summary>
		public static void AtEndOfFrame(Action a) { endOfFrame.Add(a); }

		private static void WaitForIO()
		{
			Task[] tasks;
			lock (pendingIO) { tasks = pendingIO.ToArray(); pendingIO.Clear(); }
			if (tasks.Length > 0)
			{
				// A frame blocks for the tracked tasks, up to 20 seconds of real time, and drops
				// their failures; Unity never holds a frame for such work.
				try { Task.WaitAll(tasks, TimeSpan.FromSeconds(20)); } catch (AggregateException) { }
			}
		}

		// ---- Instantiate ----
		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<Object, Object>(), true);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject root;
			using (AssetScope())
			{
				root = CloneTree(srcGo, map);
				foreach (var kv in map.ToList())
				{
					Component src = kv.Key as Component;
					if (src != null && !(src is Transform)) CopyFields(src, kv.Value, map, src.GetType().Assembly == typeof(Engine).Assembly);
				}
			}
			root.name = srcGo.name + "(Clone)";
			Transform rt = root.transform;
			if (position.HasValue) { rt.localPos = position.Value; rt.localRot = rotation.Value; }
			if (parent != null)
			{
				if (position.HasValue) { rt.parentT = parent; parent.children.Add(rt); rt.position = position.Value; rt.rotation = rotation.Value; rt.parentT = null; parent.children.Remove(rt); }
				rt.parentT = parent; parent.children.Add(rt);
				if (worldPositionStays && !position.HasValue) { rt.position = srcGo.transform.position; rt.rotation = srcGo.transform.rotation; }
			}
			bool asset = parent != null ? parent.gameObject.IsAssetObject : AssetMode;
			root.sceneValue = SceneManagement.SceneManager.GetActiveScene();
			if (!asset)
			{
				foreach (GameObject g in GameObject.Walk(root, true)) g.isAsset = false;
				foreach (GameObject g in GameObject.Walk(root, true))
				{
					objects.Add(g);
					behaviours.AddRange(g.components.OfType<MonoBehaviour>());
				}
				if (root.activeInHierarchy) HierarchyActivationChanged(root, true);
			}
			if (original is GameObject) return root;
			return map[original];
		}

		private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(src.name);
			g.tag = src.tag; g.layer = src.layer; g.activeSelfFlag = src.activeSelfFlag;
			map[src] = g;
			RectTransform s = (RectTransform)src.transform, d = (RectTransform)g.transform;
			d.localPos = s.localPos; d.localRot = s.localRot; d.localScl = s.localScl;
			d.anchorMin = s.anchorMin; d.anchorMax = s.anchorMax; d.pivot = s.pivot; d.sizeDelta = s.sizeDelta;
			map[s] = d;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.owner = g;
				g.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in src.transform.children)
			{
				if (child.destroyed) continue;
				GameObject cg = CloneTree(child.gameObject, map);
				cg.transform.parentT = d; d.children.Add(cg.transform);
			}
			return g;
		}

		private static readonly HashSet<string> engineFields = new HashSet<string> { "owner", "destroyed", "awoken", "started", "enabledCalled", "instanceId" };
		private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool all)
		{
			for (Type t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Engine).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engineType && engineFields.Contains(f.Name)) continue;
					if (f.IsInitOnly && !engineType) continue;
					bool serialized = engineType || all || (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false);
					if (!serialized) continue;
					f.SetValue(dst, Remap(f.GetValue(src), map));
				}
			}
		}
		private static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			// Listeners added at run time are not serialized: a clone's event keeps only the persistent calls.
			Events.UnityEventBase ev = v as Events.UnityEventBase;
			if (ev != null)
			{
				Events.UnityEventBase copy = (Events.UnityEventBase)Activator.CreateInstance(v.GetType());
				foreach (var p in ev.persistent) copy.AddPersistentListener((GameObject)Remap(p.Item1, map), p.Item2, p.Item3);
				return copy;
			}
			EventSystems.EventTrigger.Entry entry = v as EventSystems.EventTrigger.Entry;
			if (entry != null) return new EventSystems.EventTrigger.Entry { eventID = entry.eventID, callback = (EventSystems.EventTrigger.TriggerEvent)Remap(entry.callback, map) };
			Array a = v as Array;
			if (a != null)
			{
				Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Remap(a.GetValue(i), map), i);
				return n;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v) l.Add(Remap(x, map));
				return l;
			}
			// Any other value is set as it is: a struct is copied, but a Dictionary or plain class
			// instance is shared by original and clone, unlike Unity, which copies a Serializable
			// class by value and does not copy a Dictionary at all.
			return v;
		}
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;
		internal float waitUntil;
		internal int frame;
		internal bool done;
		internal void Finish() { done = true; stack.Clear(); }
	}
	public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	/// <summary>
	/// No check in Ready handles this instruction, so it resumes in the next frame's normal
	/// coroutine pass, as null does, unlike Unity, which resumes it after the next FixedUpdate.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		public float waitTime;
		private float until = -1;
		public override bool keepWaiting { get { if (until < 0) until = Time.realtimeSinceStartup + waitTime; return Time.realtimeSinceStartup < until; } }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}
	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone { get; internal set; }
		/// <summary>
		/// Only 0 or 1, unlike Unity, which reports progress in between.
		/// </summary>
		public virtual float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; } = true;
		internal void Complete() { isDone = true; }
	}
}

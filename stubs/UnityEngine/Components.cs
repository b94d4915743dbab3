// Stand-in for the Unity engine (UnityEngine): rendering, camera, physics, animation and audio components as plain
// data. Nothing is drawn; a ray hits the colliders that lie under it (not one that it starts inside), a CharacterController
// stops short of a collider that is not a trigger, and touching 2D colliders get trigger messages; an Animator tells
// Player (Animator.Playing) of each state it plays, for the events of that state's clip.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Keeps what game code sets on textures, meshes, renderers, cameras, colliders, animators and
	/// audio as plain state, with only enough behaviour for tests. Collider and renderer bounds are
	/// axis-aligned boxes built from the transform, and raycasts and CharacterController moves test
	/// those boxes against the colliders found in the scene. The camera maps points as an
	/// orthographic view.
	/// </summary>
	public class Texture : Object
	{
		public int width { get; set; } = 2;
		public int height { get; set; } = 2;
	}
	public enum TextureFormat { RGBA32 = 4 }
	public class Texture2D : Texture
	{
		private Color[] pixels;
		public Texture2D() : this(2, 2) { }
		public Texture2D(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
		public Texture2D(int w, int h, TextureFormat f, bool mipmap) : this(w, h) { }
		public Color GetPixel(int x, int y) { return pixels[Math.Max(0, Math.Min(pixels.Length - 1, y * width + x))]; }
		/// <summary>
		/// Any non-empty array gives true, and size and pixels stay as they were; Unity decodes PNG
		/// or JPG data, resizes the texture and gives false for data it cannot decode.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		public Vector4 border { get { return Vector4.zero; } }
		public static Sprite Create(Texture2D t, Rect r, Vector2 pivot) { return new Sprite { texture = t, rect = r, name = t != null ? t.name : "" }; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Never null: any name gives a new shader, unlike Unity, which returns null for a shader
		/// it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
	public class Material : Object
	{
		private readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
		public Material() { }
		public Material(Material m) { shader = m.shader; color = m.color; mainTexture = m.mainTexture; foreach (var kv in m.props) props[kv.Key] = kv.Value; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public void SetColor(string n, Color c) { props[n] = c; }
		public Color GetColor(string n) { object v; return props.TryGetValue(n, out v) ? (Color)v : Color.white; }
	}

	public class Mesh : Object
	{
		private List<int[]> submeshes = new List<int[]> { new int[0] };
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get { return submeshes.SelectMany(s => s).ToArray(); } set { submeshes = new List<int[]> { value ?? new int[0] }; } }
		public int subMeshCount { get { return submeshes.Count; } set { while (submeshes.Count < value) submeshes.Add(new int[0]); while (submeshes.Count > value) submeshes.RemoveAt(submeshes.Count - 1); } }
		public Bounds bounds { get; set; }
		public int[] GetTriangles(int sub) { return submeshes[sub]; }
		public void SetTriangles(List<int> t, int sub) { subMeshCount = Math.Max(subMeshCount, sub + 1); submeshes[sub] = t.ToArray(); }
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; submeshes = new List<int[]> { new int[0] }; }
		public void RecalculateNormals() { normals = new Vector3[vertices.Length]; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>Joins the meshes into this one, each moved by its transform.</summary>
		public void CombineMeshes(CombineInstance[] combine)
		{
			var v = new List<Vector3>(); var t = new List<int>();
			foreach (CombineInstance c in combine)
			{
				if (c.mesh == null) continue;
				int start = v.Count;
				v.AddRange(c.mesh.vertices.Select(p => c.transform.MultiplyPoint(p)));
				t.AddRange(c.mesh.triangles.Select(i => i + start));
			}
			vertices = v.ToArray(); triangles = t.ToArray();
		}
	}
	public struct CombineInstance { public Mesh mesh; public Matrix4x4 transform; }
	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; } = new Mesh();
		/// <summary>
		/// The same object as mesh, unlike Unity, where reading mesh gives the filter its own copy
		/// of the shared mesh.
		/// </summary>
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class Renderer : Component
	{
		private Material[] mats = { new Material() };
		public bool enabled { get; set; } = true;
		public Material material { get { return mats[0]; } set { mats[0] = value; } }
		public Material[] materials { get { return mats; } set { mats = value != null && value.Length > 0 ? value : new[] { new Material() }; } }
		public int sortingOrder { get; set; }
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
	public class LineRenderer : Renderer
	{
		private Vector3[] points = new Vector3[2];
		public int positionCount { get { return points.Length; } set { Array.Resize(ref points, Math.Max(0, value)); } }
		public float startWidth { get; set; } = 1;
		public float endWidth { get; set; } = 1;
		public float widthMultiplier { get; set; } = 1;
		public bool useWorldSpace { get; set; } = true;
		public bool loop { get; set; }
		public void SetPosition(int i, Vector3 p) { points[i] = p; }
		public Vector3 GetPosition(int i) { return points[i]; }
		public void SetPositions(Vector3[] p) { points = (Vector3[])p.Clone(); }
	}
	/// <summary>A camera that maps world to screen one to one (screen centre at the world origin for perspective-free tests).</summary>
	public class Camera : Behaviour
	{
		/// <summary>
		/// Falls back to any enabled camera when none is tagged MainCamera, unlike Unity, which
		/// then gives null.
		/// </summary>
		public static Camera main { get { return Engine.AllObjects().Where(g => g.activeInHierarchy && g.CompareTag("MainCamera")).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null) ?? FindObjectOfType<Camera>(); } }
		public float orthographicSize { get; set; } = 5;
		public float fieldOfView { get; set; } = 60;
		public float depth { get; set; }
		/// <summary>
		/// fieldOfView is never used: every camera maps as an orthographic one, so a perspective
		/// camera in Unity would place points differently.
		/// </summary>
		private float Scale { get { return Screen.height / (2f * orthographicSize); } }
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = transform.InverseTransformPoint(p);
			return new Vector3(l.x * Scale + Screen.width / 2f, l.y * Scale + Screen.height / 2f, l.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			return transform.TransformPoint(new Vector3((s.x - Screen.width / 2f) / Scale, (s.y - Screen.height / 2f) / Scale, s.z));
		}
		public Vector3 WorldToViewportPoint(Vector3 p) { Vector3 s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
		public Ray ScreenPointToRay(Vector3 s) { return new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, 0)), transform.forward); }
	}

	// ---- physics ----
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		/// <summary>The box that holds the box as it is turned.</summary>
		public override Bounds bounds
		{
			get
			{
				Vector3 s = Vector3.Scale(transform.lossyScale, size), held = Vector3.zero;
				for (int i = 0; i < 3; i++)
				{
					Vector3 edge = Vector3.zero;
					edge[i] = s[i];
					edge = transform.rotation * edge;
					held += new Vector3(Math.Abs(edge.x), Math.Abs(edge.y), Math.Abs(edge.z));
				}
				return new Bounds(transform.TransformPoint(center), held);
			}
		}
	}
	/// <summary>
	/// With no bounds override, a sphere is tested as the transform's lossy-scale box, whatever its
	/// radius and center, unlike Unity.
	/// </summary>
	public class SphereCollider : Collider { public Vector3 center { get; set; } public float radius { get; set; } = 0.5f; }
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; } public float radius { get; set; } = 0.5f; public float height { get; set; } = 2; public int direction { get; set; } = 1;
		/// <summary>As Unity sizes it: the radius by the larger scale across its axis, the height (at least the width) by the scale along it.</summary>
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale, size;
				float d = 2 * radius * Math.Max(Math.Abs(s[(direction + 1) % 3]), Math.Abs(s[(direction + 2) % 3]));
				size = new Vector3(d, d, d);
				size[direction] = Math.Max(height * Math.Abs(s[direction]), d);
				return new Bounds(transform.TransformPoint(center), size);
			}
		}
	}
	public class MeshCollider : Collider { }
	public class CharacterController : Collider
	{
		public float radius { get; set; } = 0.5f;
		public override Bounds bounds { get { return new Bounds(transform.position, Vector3.Scale(transform.lossyScale, new Vector3(2 * radius, 1, 2 * radius))); } }
		/// <summary>Moves, unless that would take it into a collider that is not a trigger: then it stays short of it (the frame's contacts send the trigger messages).</summary>
		public CollisionFlags Move(Vector3 motion)
		{
			Bounds to = bounds;
			to.center += motion;
			// Any overlap cancels the whole motion and gives Sides whatever its direction, unlike
			// Unity, which slides along the surface and can report Above or Below.
			if (FindObjectsOfType<Collider>().Any(c => c.enabled && !c.isTrigger && c.gameObject != gameObject && Contacts.Overlap(to, c.bounds, false))) return CollisionFlags.Sides;
			transform.position += motion;
			return CollisionFlags.None;
		}
		/// <summary>
		/// Moves by the y part of speed too, with no gravity, and always returns true; Unity
		/// ignores y, applies gravity and returns whether it is grounded.
		/// </summary>
		public bool SimpleMove(Vector3 speed) { Move(speed * Time.deltaTime); return true; }
	}
	public enum CollisionFlags { None = 0, Sides = 1 }
	public enum RigidbodyInterpolation { None, Interpolate }
	public enum CollisionDetectionMode { ContinuousDynamic }
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1;
		public RigidbodyInterpolation interpolation { get; set; }
		public CollisionDetectionMode collisionDetectionMode { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public void AddForce(Vector3 f) { velocity += f / mass * Time.fixedDeltaTime; }
		public void WakeUp() { }
	}
	public class Collision
	{
		public GameObject gameObject { get; set; }
	}
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}
	public static class Physics
	{
		internal static bool Hit(Collider c, Ray ray, float max, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			if (!c.enabled || !c.gameObject.activeInHierarchy) return false;
			Bounds b = c.bounds;
			if (Enumerable.Range(0, 3).All(i => b.min[i] < ray.origin[i] && ray.origin[i] < b.max[i])) return false; // a ray does not see the collider that it starts inside
			float tmin = 0, tmax = max;
			for (int i = 0; i < 3; i++)
			{
				float o = ray.origin[i], d = ray.direction[i], lo = b.min[i], hi = b.max[i];
				if (Math.Abs(d) < 1e-8f) { if (o < lo || o > hi) return false; continue; }
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			hit = new RaycastHit { point = ray.GetPoint(tmin), distance = tmin, collider = c };
			return true;
		}
		/// <summary>
		/// The layer mask is ignored, unlike Unity, which tests only colliders on the mask's
		/// layers; shapes are tested by their axis-aligned bounds.
		/// </summary>
		public static RaycastHit[] RaycastAll(Ray ray, float max = float.PositiveInfinity, int mask = -1)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>()) { RaycastHit h; if (Hit(c, ray, max, out h)) hits.Add(h); }
			return hits.OrderBy(h => h.distance).ToArray();
		}
		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float max) { RaycastHit[] a = RaycastAll(ray, max); hit = a.FirstOrDefault(); return a.Length > 0; }
		public static bool Raycast(Vector3 origin, Vector3 dir, out RaycastHit hit) { return Raycast(new Ray(origin, dir), out hit); }
	}

	public class Collider2D : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
		public bool OverlapPoint(Vector2 p) { Bounds b = bounds; return enabled && gameObject.activeInHierarchy && p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y; }
	}
	public class BoxCollider2D : Collider2D { public Vector2 size { get; set; } = Vector2.one; public override Bounds bounds { get { return new Bounds(transform.TransformPoint(offset), Vector3.Scale(transform.lossyScale, new Vector3(size.x, size.y, 1))); } } }
	public class CircleCollider2D : Collider2D { public float radius { get; set; } = 0.5f; public override Bounds bounds { get { float d = radius * 2; return new Bounds(transform.TransformPoint(offset), Vector3.Scale(transform.lossyScale, new Vector3(d, d, 1))); } } }
	public class CapsuleCollider2D : Collider2D { public Vector2 size { get; set; } = Vector2.one; public override Bounds bounds { get { return new Bounds(transform.TransformPoint(offset), Vector3.Scale(transform.lossyScale, new Vector3(size.x, size.y, 1))); } } }
	public class EdgeCollider2D : Collider2D
	{
		public Vector2[] points { get; set; } = new Vector2[0];
		public override Bounds bounds
		{
			get
			{
				if (points.Length == 0) return new Bounds(transform.position, Vector3.zero);
				Bounds b = new Bounds(transform.TransformPoint(points[0] + offset), Vector3.zero);
				foreach (Vector2 p in points) b.Encapsulate(transform.TransformPoint(p + offset));
				return b;
			}
		}
	}
	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float gravityScale { get; set; } = 1;
		public bool isKinematic { get; set; }
		public bool simulated { get; set; } = true;
		public float mass { get; set; } = 1;
		public void AddForce(Vector2 f) { velocity += f / mass * Time.fixedDeltaTime; }
	}
	public class Collision2D { }
	public struct RaycastHit2D
	{
		public Collider2D collider { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public static implicit operator bool(RaycastHit2D h) { return h.collider != null; }
	}
	public static class Physics2D
	{
		public static Collider2D OverlapPoint(Vector2 p) { return Object.FindObjectsOfType<Collider2D>().FirstOrDefault(c => c.OverlapPoint(p)); }
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 dir) { return Raycast(origin, dir, float.PositiveInfinity); }
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 dir, float distance, int mask = -1)
		{
			// Only a collider under the origin point is found: direction, distance and mask are
			// ignored, unlike Unity, which casts along the direction.
			Collider2D c = OverlapPoint(origin);
			return c != null ? new RaycastHit2D { collider = c } : default(RaycastHit2D);
		}
	}
	public struct LayerMask
	{
		/// <summary>
		/// Every name gives layer 0, unlike Unity, which gives the layer's index, or -1 for an
		/// unknown name.
		/// </summary>
		public static int NameToLayer(string name) { return 0; }
	}

	// ---- animation ----
	/// <summary>An animator without clips: parameters are kept.</summary>
	public class Animator : Behaviour
	{
		private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		public static int StringToHash(string name) { unchecked { int h = 17; foreach (char c in name ?? "") h = h * 31 + c; return h; } }
		/// <summary>Told of each state played, trigger set or bool set true: Player calls the events of that state's clip (its table's words).</summary>
		public static Action<Animator, string> Playing;
		public void SetTrigger(string n) { parameters[StringToHash(n)] = true; Playing?.Invoke(this, n); }
		public void ResetTrigger(string n) { parameters.Remove(StringToHash(n)); }
		public void SetBool(string n, bool v) { bool was = GetBool(n); parameters[StringToHash(n)] = v; if (v && !was) Playing?.Invoke(this, n); }
		public bool GetBool(string n) { object v; return parameters.TryGetValue(StringToHash(n), out v) && v is bool && (bool)v; }
		public void SetInteger(string n, int v) { parameters[StringToHash(n)] = v; }
		public void Play(string s) { Playing?.Invoke(this, s); }
		public void Play(string s, int layer, float t) { Play(s); }
		public void Play(int h) { }
		public void Rebind() { }
	}

	// ---- particles ----
	public class ParticleSystem : Component
	{
		public float startLifetime { get; set; } = 5;
		public void Play() { }
	}

	// ---- audio ----
	public class AudioClip : Object
	{
		public float length { get; set; } = 1f;
	}
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public bool loop { get; set; }
		private float startedAt = -1;
		public bool isPlaying { get { return clip != null && startedAt >= 0 && (loop || Time.time - startedAt < clip.length); } }
		public void Play() { startedAt = Time.time; }
		public void Stop() { startedAt = -1; }
	}

	// ---- GUI (never drawn) ----
	public enum EventType { MouseDown = 0, MouseDrag = 3, Ignore = 11 }
	public class Event
	{
		public static Event current { get; set; } = new Event { type = EventType.Ignore };
		public EventType type { get; set; }
		public Vector2 mousePosition { get; set; }
	}
	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 a, Vector3 b) { }
	}
	public class RectOffset
	{
		public int left, right, top;
		public RectOffset() { }
		public int horizontal { get { return left + right; } }
	}
	public class WWWForm
	{
		public readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
		public void AddField(string k, string v) { Fields.Add(new KeyValuePair<string, string>(k, v ?? "")); }
	}
}

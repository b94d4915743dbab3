// Stand-in for iTween (outside plug-in): each tween is an iTween component on its target, moved by its own Update; callbacks by method name through SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class iTween : MonoBehaviour
{
	/// <summary>
	/// This stub has only some of iTween's ease types; others, such as spring and punch, have no
	/// value here.
	/// </summary>
	public enum EaseType
	{
		easeOutQuad, easeInOutQuad,
		easeInCubic, easeOutCubic, easeInOutCubic,
		easeInQuart, easeOutQuart,
		easeInQuint,
		easeOutSine, easeInOutSine,
		easeInExpo, easeOutExpo,
		easeInCirc, easeOutCirc,
		easeInBack, easeOutBack, easeInOutBack,
		easeOutBounce,
		linear
	}

	public enum LoopType { none, loop, pingPong }

	static readonly List<iTween> running = new List<iTween>();

	string kind;
	Dictionary<string, object> args;
	float time = 1, delay, elapsed;
	EaseType ease = EaseType.easeOutExpo;
	LoopType loop;
	bool begun, announced, reverse, done;
	Action<float> apply;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable();
		// An odd trailing argument is dropped without a message. iTween logs an error and returns
		// null instead.
		for (int i = 0; i + 1 < args.Length; i += 2)
			h[args[i]] = args[i + 1];
		return h;
	}

	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, "valueto", args); }
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, "moveto", args); }
	public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
	public static void MoveBy(GameObject target, Hashtable args) { Launch(target, "moveby", args); }
	public static void MoveBy(GameObject target, Vector3 amount, float time) { MoveBy(target, Hash("amount", amount, "time", time)); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, "rotateto", args); }
	public static void RotateTo(GameObject target, Vector3 rotation, float time) { RotateTo(target, Hash("rotation", rotation, "time", time)); }
	public static void RotateBy(GameObject target, Hashtable args) { Launch(target, "rotateby", args); }
	public static void RotateAdd(GameObject target, Hashtable args) { Launch(target, "rotateadd", args); }
	public static void RotateAdd(GameObject target, Vector3 amount, float time) { RotateAdd(target, Hash("amount", amount, "time", time)); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, "scaleto", args); }
	public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
	public static void ScaleFrom(GameObject target, Hashtable args) { From(target, "scaleto", args); }
	public static void ColorTo(GameObject target, Hashtable args) { Launch(target, "colorto", args); }
	public static void ColorTo(GameObject target, Color color, float time) { ColorTo(target, Hash("color", color, "time", time)); }
	public static void ColorFrom(GameObject target, Color color, float time) { From(target, "colorto", Hash("color", color, "time", time)); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, "shakeposition", args); }
	public static void ShakePosition(GameObject target, Vector3 amount, float time) { ShakePosition(target, Hash("amount", amount, "time", time)); }
	public static void PunchPosition(GameObject target, Hashtable args) { Launch(target, "punchposition", args); }
	public static void PunchRotation(GameObject target, Hashtable args) { Launch(target, "punchrotation", args); }
	public static void PunchScale(GameObject target, Hashtable args) { Launch(target, "punchscale", args); }

	/// <summary>Stops every running tween.</summary>
	public static void Stop()
	{
		foreach (iTween t in running.ToArray())
			if (t != null)
				t.Kill();
		running.Clear();
	}

	/// <summary>Stops the tweens on target (not on its children).</summary>
	public static void Stop(GameObject target)
	{
		if (target == null)
			return;
		foreach (iTween t in target.GetComponents<iTween>())
			t.Kill();
	}

	static iTween Launch(GameObject target, string kind, Hashtable hash)
	{
		if (target == null)
			return null;
		Dictionary<string, object> a = new Dictionary<string, object>();
		foreach (DictionaryEntry e in hash)
			a[e.Key.ToString().ToLowerInvariant()] = e.Value;
		running.RemoveAll(t => t == null);
		iTween tw = target.AddComponent<iTween>();
		tw.kind = kind;
		tw.args = a;
		tw.time = tw.Num("time", 1);
		tw.delay = tw.Num("delay", 0);
		object v;
		if (a.TryGetValue("easetype", out v) && v != null)
			tw.ease = v is EaseType ? (EaseType)v : (EaseType)Enum.Parse(typeof(EaseType), v.ToString(), true);
		if (a.TryGetValue("looptype", out v) && v != null)
			tw.loop = v is LoopType ? (LoopType)v : (LoopType)Enum.Parse(typeof(LoopType), v.ToString(), true);
		running.Add(tw);
		return tw;
	}

	/// <summary>
	/// The From forms: the values jump to the given ones now and go back to the current ones, which
	/// is a To tween run backwards.
	/// </summary>
	static void From(GameObject target, string kind, Hashtable hash)
	{
		iTween tw = Launch(target, kind, hash);
		if (tw == null)
			return;
		tw.reverse = true;
		tw.Begin();
		tw.apply(1);
	}

	void Update()
	{
		if (done)
			return;
		float dt = Bool("ignoretimescale", false) ? Time.unscaledDeltaTime : Time.deltaTime;
		if (delay > 0)
		{
			delay -= dt;
			if (delay > 0)
				return;
			dt = -delay;
			delay = 0;
		}
		if (!begun)
			Begin();
		if (!announced)
		{
			announced = true;
			Call("onstart", Arg("onstartparams"));
			if (done)
				return;
		}
		elapsed += dt;
		float t = time > 0 ? Mathf.Clamp01(elapsed / time) : 1;
		float p = kind.StartsWith("shake") || kind.StartsWith("punch") ? t : Ease(ease, t);
		apply(reverse ? 1 - p : p);
		if (kind != "valueto")
			Call("onupdate", Arg("onupdateparams"));
		if (t < 1 || done)
			return;
		if (loop == LoopType.none)
		{
			// Marked done first, so a tween that the callback starts does not see this one.
			done = true;
			running.Remove(this);
			Call("oncomplete", Arg("oncompleteparams"));
			if (this != null)
				Destroy(this);
			return;
		}
		elapsed = 0;
		if (loop == LoopType.pingPong)
			reverse = !reverse;
		else if (kind.EndsWith("by") || kind.EndsWith("add"))
			Begin();
	}

	void OnDestroy()
	{
		done = true;
		running.Remove(this);
	}

	void Kill()
	{
		done = true;
		running.Remove(this);
		Destroy(this);
	}

	/// <summary>
	/// Takes the start values and sets apply, which puts the tween at an eased progress (0 = start,
	/// 1 = end). A running tween of the same kind on this object is stopped, as a new MoveTo
	/// replaces the old one; value tweens never conflict.
	/// </summary>
	void Begin()
	{
		begun = true;
		if (kind != "valueto")
			foreach (iTween o in GetComponents<iTween>())
				if (o != this && o.begun && !o.done && o.kind == kind)
					o.Kill();
		Transform tr = transform;
		bool local = Bool("islocal", false);
		Space space = args.ContainsKey("space") ? (Space)args["space"] : Space.Self;
		switch (kind)
		{
		case "valueto":
		{
			object from = args["from"], to = args["to"];
			apply = p => Call("onupdate", Lerp(from, to, p));
			break;
		}
		case "moveto":
		{
			Vector3 start = local ? tr.localPosition : tr.position;
			object path;
			if (args.TryGetValue("path", out path) && path != null)
			{
				List<Vector3> pts = new List<Vector3> { start };
				foreach (object o in (IEnumerable)path)
					pts.Add(o is Transform ? (local ? ((Transform)o).localPosition : ((Transform)o).position) : (Vector3)o);
				// The path is followed along straight segments at an even speed. iTween runs a
				// curved spline through the points instead.
				float length = 0;
				for (int i = 1; i < pts.Count; i++)
					length += Vector3.Distance(pts[i - 1], pts[i]);
				Speed(length);
				apply = p => Place(tr, local, OnPath(pts, length, p));
			}
			else
			{
				Vector3 end = Vec("position", start, false);
				Speed(Vector3.Distance(start, end));
				apply = p => Place(tr, local, Vector3.LerpUnclamped(start, end, p));
			}
			break;
		}
		case "moveby":
		{
			Vector3 amount = Vec("amount", Vector3.zero, false);
			Speed(amount.magnitude);
			float last = 0;
			apply = p => { tr.Translate(amount * (p - last), space); last = p; };
			break;
		}
		case "rotateto":
		{
			Vector3 start = local ? tr.localEulerAngles : tr.eulerAngles;
			Vector3 end = Vec("rotation", start, true);
			// Within one turn the rotation takes the short way; more than a turn (y 1440) spins.
			for (int i = 0; i < 3; i++)
				if (Mathf.Abs(end[i] - start[i]) <= 360)
					end[i] = start[i] + Mathf.DeltaAngle(start[i], end[i]);
			apply = p =>
			{
				Vector3 e = Vector3.LerpUnclamped(start, end, p);
				if (local)
					tr.localEulerAngles = e;
				else
					tr.eulerAngles = e;
			};
			break;
		}
		case "rotateby":
		case "rotateadd":
		{
			Vector3 amount = Vec("amount", Vector3.zero, false) * (kind == "rotateby" ? 360 : 1);
			float last = 0;
			apply = p => { tr.Rotate(amount * (p - last), space); last = p; };
			break;
		}
		case "scaleto":
		{
			Vector3 start = tr.localScale;
			Vector3 end = Vec("scale", start, false);
			apply = p => tr.localScale = Vector3.LerpUnclamped(start, end, p);
			break;
		}
		case "colorto":
		{
			List<Func<Color>> gets = new List<Func<Color>>();
			List<Action<Color>> sets = new List<Action<Color>>();
			ColorTargets(gameObject, Bool("includechildren", true), gets, sets);
			Color[] starts = new Color[gets.Count], ends = new Color[gets.Count];
			for (int i = 0; i < gets.Count; i++)
			{
				starts[i] = gets[i]();
				ends[i] = args.ContainsKey("color") ? (Color)args["color"] : starts[i];
				ends[i].r = Num("r", ends[i].r);
				ends[i].g = Num("g", ends[i].g);
				ends[i].b = Num("b", ends[i].b);
				ends[i].a = Num("a", ends[i].a);
			}
			apply = p =>
			{
				for (int i = 0; i < sets.Count; i++)
					sets[i]((Color)Lerp(starts[i], ends[i], p));
			};
			break;
		}
		default:
		{
			// shake… and punch…: position, rotation or scale, back at the start at the end.
			Vector3 amount = Vec("amount", Vector3.zero, false);
			string what = kind.Substring(5);
			bool world = what == "position" && !local;
			Vector3 start = what == "scale" ? tr.localScale : what == "rotation" ? tr.localEulerAngles : world ? tr.position : tr.localPosition;
			bool shake = kind.StartsWith("shake");
			apply = p =>
			{
				Vector3 off = shake
					? (p >= 1 ? Vector3.zero : Vector3.Scale(amount, new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f))) * (1 - p))
					: amount * Punch(p);
				if (what == "scale")
					tr.localScale = start + off;
				else if (what == "rotation")
					tr.localEulerAngles = start + off;
				else if (world)
					tr.position = start + off;
				else
					tr.localPosition = start + off;
			};
			break;
		}
		}
	}

	/// <summary>"speed" (units a second) replaces "time" when given.</summary>
	void Speed(float distance)
	{
		float speed = Num("speed", 0);
		if (speed > 0)
			time = distance / speed;
	}

	/// <summary>
	/// The vector under key (Vector3, Vector2 or, for rotation, Quaternion), else baseValue, with
	/// x, y and z replacing single axes.
	/// </summary>
	Vector3 Vec(string key, Vector3 baseValue, bool euler)
	{
		object o;
		Vector3 v = baseValue;
		if (args.TryGetValue(key, out o) && o != null)
		{
			if (o is Vector2)
				v = (Vector2)o;
			else if (o is Quaternion)
				v = ((Quaternion)o).eulerAngles;
			else if (o is Transform)
				v = key == "scale" ? ((Transform)o).localScale : euler ? ((Transform)o).eulerAngles : ((Transform)o).position;
			else
				v = (Vector3)o;
		}
		v.x = Num("x", v.x);
		v.y = Num("y", v.y);
		v.z = Num("z", v.z);
		return v;
	}

	float Num(string key, float def)
	{
		object o;
		return args.TryGetValue(key, out o) && o != null ? Convert.ToSingle(o) : def;
	}

	bool Bool(string key, bool def)
	{
		object o;
		return args.TryGetValue(key, out o) && o is bool ? (bool)o : def;
	}

	object Arg(string key)
	{
		object o;
		return args.TryGetValue(key, out o) ? o : null;
	}

	/// <summary>
	/// Calls the callback under name: a delegate directly, else the method of that name on
	/// name+"target" (default this object) through SendMessage.
	/// </summary>
	void Call(string name, object param)
	{
		object cb = Arg(name);
		if (cb == null)
			return;
		Delegate d = cb as Delegate;
		if (d != null)
		{
			d.DynamicInvoke(d.Method.GetParameters().Length == 0 ? new object[0] : new[] { param });
			return;
		}
		object t = Arg(name + "target");
		GameObject target = t is GameObject ? (GameObject)t : gameObject;
		if (target != null)
			target.SendMessage(cb.ToString(), param, SendMessageOptions.DontRequireReceiver);
	}

	static void Place(Transform tr, bool local, Vector3 p)
	{
		if (local)
			tr.localPosition = p;
		else
			tr.position = p;
	}

	static Vector3 OnPath(List<Vector3> pts, float length, float p)
	{
		float d = Mathf.Clamp01(p) * length;
		for (int i = 1; i < pts.Count; i++)
		{
			float seg = Vector3.Distance(pts[i - 1], pts[i]);
			if (d <= seg && seg > 0)
				return Vector3.Lerp(pts[i - 1], pts[i], d / seg);
			d -= seg;
		}
		return pts[pts.Count - 1];
	}

	static void ColorTargets(GameObject go, bool children, List<Func<Color>> gets, List<Action<Color>> sets)
	{
		foreach (Graphic g in children ? go.GetComponentsInChildren<Graphic>(true) : go.GetComponents<Graphic>())
		{
			gets.Add(() => g.color);
			sets.Add(c => g.color = c);
		}
		foreach (Renderer r in children ? go.GetComponentsInChildren<Renderer>(true) : go.GetComponents<Renderer>())
		{
			SpriteRenderer s = r as SpriteRenderer;
			if (s != null)
			{
				gets.Add(() => s.color);
				sets.Add(c => s.color = c);
			}
			else if (r.material != null)
			{
				Material m = r.material;
				gets.Add(() => m.color);
				sets.Add(c => m.color = c);
			}
		}
	}

	static object Lerp(object a, object b, float p)
	{
		if (a is Color)
		{
			Color x = (Color)a, y = (Color)b;
			return new Color(x.r + (y.r - x.r) * p, x.g + (y.g - x.g) * p, x.b + (y.b - x.b) * p, x.a + (y.a - x.a) * p);
		}
		if (a is Vector3)
			return Vector3.LerpUnclamped((Vector3)a, (Vector3)b, p);
		if (a is Vector2)
			return Vector2.LerpUnclamped((Vector2)a, (Vector2)b, p);
		if (a is Rect)
		{
			Rect x = (Rect)a, y = (Rect)b;
			return new Rect(Mathf.LerpUnclamped(x.x, y.x, p), Mathf.LerpUnclamped(x.y, y.y, p), Mathf.LerpUnclamped(x.width, y.width, p), Mathf.LerpUnclamped(x.height, y.height, p));
		}
		return Mathf.LerpUnclamped(Convert.ToSingle(a), Convert.ToSingle(b), p);
	}

	/// <summary>A jolt that swings back and settles: 0 at both ends.</summary>
	static float Punch(float t)
	{
		if (t <= 0 || t >= 1)
			return 0;
		return (1 - t) * (1 - t) * Mathf.Sin(t * Mathf.PI * 5) * 1.25f;
	}

	/// <summary>Progress 0..1 to eased progress (0 at 0, 1 at 1).</summary>
	static float Ease(EaseType type, float t)
	{
		if (type == EaseType.linear)
			return t;
		return Easing.Ease(type.ToString().Substring(4), t);
	}
}

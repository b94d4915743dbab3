// Stand-in for DOTween (outside plug-in, DG.Tweening): tweens and sequences that a hidden "[DOTween]" runner advances each frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public enum Ease { Linear, OutQuad, OutCubic, InOutBack }

	public enum RotateMode { Fast, FastBeyond360 }

	/// <summary>
	/// A tween or a sequence: a timeline of duration × loops that Goto moves along, firing the
	/// callbacks once each.
	/// </summary>
	public abstract class Tween
	{
		internal float duration, position, startTime;
		internal int loops = 1, completedLoops;
		internal Ease ease = Ease.OutQuad;
		internal bool active = true, started, complete, relative;
		internal object target;
		internal Sequence parent;
		internal TweenCallback onComplete;

		internal Tween() { DOTween.Add(this); }

		internal float Full { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }
		internal bool TargetGone { get { return target is UnityEngine.Object && (UnityEngine.Object)target == null; } }
		internal virtual void Startup() { }
		internal abstract void Render(float t);
		internal virtual void Rewind() { position = 0; completedLoops = 0; complete = false; }
		internal virtual void NextLoop() { }
		internal virtual void Killed() { }

		internal void Goto(float pos)
		{
			if (complete)
				return;
			position = Math.Min(pos, Full);
			if (!started)
			{
				started = true;
				Startup();
			}
			while (duration <= 0 || position >= (completedLoops + 1) * duration)
			{
				Render(duration);
				completedLoops++;
				if (duration <= 0 || (loops >= 0 && completedLoops >= loops))
				{
					complete = true;
					if (onComplete != null) onComplete();
					if (parent == null) KillTween(false);
					return;
				}
				NextLoop();
			}
			Render(position - completedLoops * duration);
		}

		internal void KillTween(bool complete)
		{
			if (!active)
				return;
			if (complete && loops >= 0)
			{
				Goto(Full);
				if (!active)
					return;
			}
			active = false;
			Killed();
		}
		public CustomYieldInstruction WaitForCompletion() { return new WaitForTween(this); }

		sealed class WaitForTween : CustomYieldInstruction
		{
			readonly Tween tween;
			public WaitForTween(Tween t) { tween = t; }
			public override bool keepWaiting { get { return tween.active && !tween.complete; } }
		}
	}

	/// <summary>One value going from its value at the start to the end value.</summary>
	public class Tweener : Tween
	{
		internal Action startup;
		internal Action<float> apply;

		internal Tweener() { }

		internal override void Startup() { if (startup != null) startup(); }

		internal override void Render(float t)
		{
			float f = duration > 0 ? t / duration : 1;
			apply(DOTween.EaseValue(ease, f));
		}
	}

	public sealed class Sequence : Tween
	{
		readonly List<Tween> items = new List<Tween>();
		float lastStart;

		internal Sequence() { }

		public Sequence Append(Tween t) { return Insert(duration, t); }
		public Sequence Join(Tween t) { return Insert(lastStart, t); }

		public Sequence Insert(float atPosition, Tween t)
		{
			t.parent = this;
			t.startTime = atPosition;
			lastStart = atPosition;
			items.Add(t);
			duration = Math.Max(duration, t.startTime + t.Full);
			return this;
		}

		/// <summary>
		/// An ease set on a sequence has no effect in this stub, because this method hands the raw
		/// time straight to its items, unlike DOTween, which eases the whole sequence's timeline by
		/// the sequence's own ease.
		/// </summary>
		internal override void Render(float t)
		{
			foreach (Tween item in items)
			{
				if (!item.active || item.complete || t < item.startTime)
					continue;
				if (item.TargetGone)
					item.active = false;
				else
					item.Goto(Math.Min(t - item.startTime, item.Full));
			}
		}

		internal override void Rewind() { base.Rewind(); NextLoop(); }
		internal override void NextLoop() { foreach (Tween item in items) item.Rewind(); }
		internal override void Killed() { foreach (Tween item in items) item.active = false; }
	}

	public static class DOTween
	{
		static readonly List<Tween> tweens = new List<Tween>();
		static Runner runner;

		public static Sequence Sequence() { return new Sequence(); }
		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) { return Make(null, getter, setter, endValue, duration, Mathf.LerpUnclamped, (a, b) => a + b); }

		/// <summary>
		/// A new tween starts the runner when there is none; a runner found destroyed means a new
		/// engine run, so the tweens of the old one are dropped.
		/// </summary>
		internal static void Add(Tween t)
		{
			if (runner == null)
			{
				foreach (Tween old in tweens)
					old.active = false;
				tweens.Clear();
				GameObject go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
			tweens.Add(t);
		}

		/// <summary>Advances the playing top-level tweens; those whose target is destroyed are killed silently.</summary>
		internal static void Tick()
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active || t.parent != null)
					continue;
				if (t.TargetGone)
				{
					t.active = false;
					continue;
				}
				if (t.complete)
					continue;
				t.Goto(t.position + Time.deltaTime);
			}
			tweens.RemoveAll(t => !t.active || t.parent != null);
		}

		internal static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
		{
			Tweener tw = new Tweener { target = target, duration = duration };
			T from = default(T), to = endValue;
			tw.startup = () =>
			{
				from = getter();
				to = tw.relative ? add(from, endValue) : endValue;
			};
			tw.apply = f => setter(lerp(from, to, f));
			return tw;
		}

		internal static Color LerpColor(Color a, Color b, float f)
		{
			return new Color(a.r + (b.r - a.r) * f, a.g + (b.g - a.g) * f, a.b + (b.b - a.b) * f, a.a + (b.a - a.a) * f);
		}

		/// <summary>Progress 0..1 to eased progress 0..1.</summary>
		internal static float EaseValue(Ease e, float t)
		{
			if (e == Ease.Linear)
				return t;
			return Easing.Ease(e.ToString(), t);
		}

		/// <summary>Kills the playing top-level tweens of a target.</summary>
		internal static int Kill(object target, bool complete)
		{
			Tween[] mine = tweens.FindAll(t => t.active && t.parent == null && t.target == target).ToArray();
			foreach (Tween t in mine)
				t.KillTween(complete);
			return mine.Length;
		}

		sealed class Runner : MonoBehaviour
		{
			void Update() { Tick(); }
		}
	}

	/// <summary>Kill is an extension, as in DOTween: killing a tween that was never made (null) does nothing.</summary>
	public static class TweenExtensions
	{
		public static void Kill(this Tween t, bool complete = false) { if (t != null) t.KillTween(complete); }
	}
	/// <summary>Chain settings; each returns the tween it was given.</summary>
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.relative = isRelative; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T Play<T>(this T t) where T : Tween { return t; }
	}

	/// <summary>The DO… shortcuts on Unity components that the game calls.</summary>
	public static class ShortcutExtensions
	{
		public static int DOKill(this Component c, bool complete = false) { return DOTween.Kill(c, complete); }
		public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) { return Vector3Tween(t, () => t.position, v => t.position = v, endValue, duration, snapping); }
		public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false) { return FloatTween(t, () => t.position.x, x => { Vector3 p = t.position; p.x = x; t.position = p; }, endValue, duration, snapping); }
		public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) { return FloatTween(t, () => t.localPosition.x, x => { Vector3 p = t.localPosition; p.x = x; t.localPosition = p; }, endValue, duration, snapping); }
		public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) { return FloatTween(t, () => t.localPosition.y, y => { Vector3 p = t.localPosition; p.y = y; t.localPosition = p; }, endValue, duration, snapping); }
		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) { return Vector3Tween(t, () => t.localScale, v => t.localScale = v, endValue, duration, false); }
		public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) { return Rotate(t, false, endValue, duration, mode); }
		public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) { return Rotate(t, true, endValue, duration, mode); }
		public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) { return DOTween.Make(t, () => t.anchoredPosition, v => t.anchoredPosition = snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v, endValue, duration, Vector2.LerpUnclamped, (a, b) => a + b); }
		public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration, bool snapping = false) { return FloatTween(t, () => t.anchoredPosition.x, x => { Vector2 p = t.anchoredPosition; p.x = x; t.anchoredPosition = p; }, endValue, duration, snapping); }
		public static Tweener DOColor(this Graphic g, Color endValue, float duration) { return DOTween.Make(g, () => g.color, c => g.color = c, endValue, duration, DOTween.LerpColor, (a, b) => a + b); }
		public static Tweener DOFade(this Graphic g, float endValue, float duration) { return FloatTween(g, () => g.color.a, a => { Color c = g.color; c.a = a; g.color = c; }, endValue, duration, false); }
		public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) { return FloatTween(g, () => g.alpha, a => g.alpha = a, endValue, duration, false); }
		public static Tweener DOFillAmount(this Image image, float endValue, float duration) { return FloatTween(image, () => image.fillAmount, v => image.fillAmount = v, endValue, duration, false); }

		/// <summary>Shakes away along punch and back, vibrato times, ending where it began.</summary>
		public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
		{
			Tweener tw = new Tweener { target = t, duration = duration };
			Vector3 start = default(Vector3);
			tw.startup = () => start = t.localPosition;
			tw.apply = f =>
			{
				float s = f <= 0 || f >= 1 ? 0 : Mathf.Sin(f * Mathf.PI * Math.Max(1, vibrato)) * (1 - f);
				Vector3 p = start + punch * (s < 0 ? s * elasticity : s);
				t.localPosition = snapping ? new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z)) : p;
			};
			return tw;
		}

		static Tweener FloatTween(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, bool snapping)
		{
			return DOTween.Make(target, getter, v => setter(snapping ? Mathf.Round(v) : v), endValue, duration, Mathf.LerpUnclamped, (a, b) => a + b);
		}

		static Tweener Vector3Tween(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping)
		{
			return DOTween.Make(target, getter, v => setter(snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v), endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b);
		}

		/// <summary>Fast takes the short way; FastBeyond360 turns through every degree (720 = two turns).</summary>
		static Tweener Rotate(Transform t, bool local, Vector3 endValue, float duration, RotateMode mode)
		{
			Tweener tw = new Tweener { target = t, duration = duration };
			Quaternion q0 = Quaternion.identity, q1 = Quaternion.identity;
			Vector3 e0 = Vector3.zero, e1 = endValue;
			tw.startup = () =>
			{
				q0 = local ? t.localRotation : t.rotation;
				e0 = q0.eulerAngles;
				e1 = tw.relative ? e0 + endValue : endValue;
				q1 = Quaternion.Euler(e1);
			};
			tw.apply = f =>
			{
				Quaternion q = mode == RotateMode.Fast ? Quaternion.SlerpUnclamped(q0, q1, f) : Quaternion.Euler(Vector3.LerpUnclamped(e0, e1, f));
				if (local)
					t.localRotation = q;
				else
					t.rotation = q;
			};
			return tw;
		}
	}
}

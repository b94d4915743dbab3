// Stand-in for the Unity engine (UnityEngine): trigger and collision messages (bodies move in the
// frame loop, by their velocity only; nothing is pushed apart). Each frame the enabled
// colliders of active objects whose bounds overlap (3D with 3D, 2D with 2D) touch when one of the two has a rigidbody
// (a CharacterController counts as a kinematic one) and the two are not parts of the same body. A new contact sends
// OnTriggerEnter(2D) (one of them a trigger) or, where one body is not kinematic, OnCollisionEnter(2D) to both
// objects; a contact that ends between colliders still in play sends the Exit message.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	internal static class Contacts
	{
		private sealed class Shape
		{
			public Component c; public bool trigger, dynamic, flat; public Component body;
			private Bounds? b;
			public Bounds Bounds { get { return (b ?? (b = flat ? ((Collider2D)c).bounds : ((Collider)c).bounds)).Value; } }
		}
		private static readonly Dictionary<Tuple<Component, Component>, bool> touching = new Dictionary<Tuple<Component, Component>, bool>();

		internal static void Reset() { touching.Clear(); }

		internal static void Step()
		{
			var shapes = new List<Shape>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>().Where(c => c.enabled))
			{
				Rigidbody rb = c.GetComponentInParent<Rigidbody>();
				shapes.Add(new Shape { c = c, trigger = c.isTrigger, body = (Component)rb ?? c as CharacterController, dynamic = rb != null && !rb.isKinematic });
			}
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled))
			{
				Rigidbody2D rb = c.GetComponentInParent<Rigidbody2D>();
				if (rb == null || rb.simulated)
					shapes.Add(new Shape { c = c, trigger = c.isTrigger, body = rb, dynamic = rb != null && !rb.isKinematic, flat = true });
			}
			shapes = shapes.OrderBy(s => s.body == null).ToList();
			var now = new Dictionary<Tuple<Component, Component>, bool>();
			for (int i = 0; i < shapes.Count && shapes[i].body != null; i++)
				for (int j = i + 1; j < shapes.Count; j++)
				{
					Shape a = shapes[i], o = shapes[j];
					bool trigger = a.trigger || o.trigger;
					if (a.flat != o.flat || a.body == o.body || a.c.gameObject == o.c.gameObject || !(trigger || a.dynamic || o.dynamic) || !Overlap(a.Bounds, o.Bounds, a.flat)) continue;
					var key = Tuple.Create(a.c, o.c);
					now[key] = trigger;
					if (!touching.ContainsKey(key)) Send(key, trigger, "Enter");
				}
			foreach (var kv in touching)
				if (!now.ContainsKey(kv.Key) && InPlay(kv.Key.Item1) && InPlay(kv.Key.Item2)) Send(kv.Key, kv.Value, "Exit");
			touching.Clear();
			foreach (var kv in now) touching.Add(kv.Key, kv.Value);
		}

		internal static bool Overlap(Bounds a, Bounds b, bool flat)
		{
			for (int k = 0; k < (flat ? 2 : 3); k++)
				if (a.min[k] >= b.max[k] || b.min[k] >= a.max[k]) return false;
			return true;
		}

		private static bool InPlay(Component c)
		{
			return !c.destroyed && c.gameObject.activeInHierarchy && (c is Collider ? ((Collider)c).enabled : ((Collider2D)c).enabled);
		}

		private static void Send(Tuple<Component, Component> pair, bool trigger, string phase)
		{
			bool flat = pair.Item1 is Collider2D;
			string message = (trigger ? "OnTrigger" : "OnCollision") + phase + (flat ? "2D" : "");
			pair.Item1.gameObject.SendMessage(message, Argument(pair.Item2, trigger, flat), SendMessageOptions.DontRequireReceiver);
			pair.Item2.gameObject.SendMessage(message, Argument(pair.Item1, trigger, flat), SendMessageOptions.DontRequireReceiver);
		}

		private static object Argument(Component other, bool trigger, bool flat)
		{
			if (trigger) return other;
			if (flat) return new Collision2D();
			return new Collision { gameObject = other.gameObject };
		}
	}
}

// Part of the tween stand-ins (iTween, DOTween): the easing curves that both name, as "InQuad", "OutBounce",
// "InOutSine" and so on.
using UnityEngine;

internal static class Easing
{
	/// <summary>Progress 0..1 to eased progress 0..1 for an ease named In, Out or InOut and its curve.</summary>
	internal static float Ease(string name, float t)
	{
		if (name.StartsWith("InOut"))
		{
			string curve = name.Substring(5);
			return t < 0.5f ? In(curve, 2 * t) / 2 : 1 - In(curve, 2 - 2 * t) / 2;
		}
		if (name.StartsWith("Out"))
			return 1 - In(name.Substring(3), 1 - t);
		return In(name.Substring(2), t);
	}

	static float In(string curve, float t)
	{
		switch (curve)
		{
		case "Sine": return 1 - Mathf.Cos(t * Mathf.PI / 2);
		case "Quad": return t * t;
		case "Cubic": return t * t * t;
		case "Quart": return t * t * t * t;
		case "Quint": return t * t * t * t * t;
		case "Expo": return t <= 0 ? 0 : Mathf.Pow(2, 10 * (t - 1));
		case "Circ": return 1 - Mathf.Sqrt(Mathf.Max(0, 1 - t * t));
		case "Back": return t * t * (2.70158f * t - 1.70158f);
		default: return 1 - BounceOut(1 - t);
		}
	}

	static float BounceOut(float t)
	{
		const float k = 7.5625f;
		if (t < 1 / 2.75f)
			return k * t * t;
		if (t < 2 / 2.75f)
			return k * (t -= 1.5f / 2.75f) * t + 0.75f;
		if (t < 2.5f / 2.75f)
			return k * (t -= 2.25f / 2.75f) * t + 0.9375f;
		return k * (t -= 2.625f / 2.75f) * t + 0.984375f;
	}
}

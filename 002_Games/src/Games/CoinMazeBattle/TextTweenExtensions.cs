using System;
using DG.Tweening;
using UnityEngine.UI;

namespace Games.CoinMazeBattle
{
	public static class TextTweenExtensions
	{
		/// <summary>
		/// Counts the text from one number to another over duration, showing each value through format.
		/// </summary>
		public static Tweener DOTextFloat(this Text text, float from, float to, float duration, Func<float, string> format)
		{
			float value = from;
			text.text = format(value);
			return DOTween.To(() => value, v => { value = v; text.text = format(v); }, to, duration);
		}
	}
}

/*
 * Splash screen that fades the logo in over 0.4 s, holds it, fades it out and then replaces the
 * scene with the start scene.
 */
using Monster.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Monster.UI.PreStartMenu
{
	public class PreStartMenu : MonoBehaviour
	{
		[SerializeField]
		private Image logo;

		private IEnumerator Start()
		{
			logo.color = new Color(1, 1, 1, 0);
			float fadeTime = 0.4f;
			iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", fadeTime, "onupdate", "ColorUpdate", "onupdatetarget", gameObject));
			// A 1.5 s wait keeps the logo fully visible for 1.1 s; with the fade-out and a 0.1 s
			// margin the scene changes 2.0 s after start.
			yield return new WaitForSeconds(fadeTime + 1.1f);
			iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "time", fadeTime, "onupdate", "ColorUpdate", "onupdatetarget", gameObject));
			yield return new WaitForSeconds(fadeTime + 0.1f);
			Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Start);
		}

		/// <summary>
		/// Receives the tweened alpha by name from the iTween onupdate hook.
		/// </summary>
		private void ColorUpdate(float value)
		{
			logo.color = new Color(1, 1, 1, value);
		}
	}
}

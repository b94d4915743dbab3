using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the BGM and the sound effects named by Const.AudioName from the External/Sounds folders, at
/// the volumes kept under Const.PlayerPrefsKey.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
	private AudioSource bgmSource;
	private readonly List<AudioSource> seSources = new List<AudioSource>();
	private readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
	private float bgmVolume;
	private float seVolume;
	private Coroutine fade;

	private string currentBgm;

	void Awake()
	{
		bgmSource = gameObject.AddComponent<AudioSource>();
		bgmSource.loop = true;
		bgmVolume = PlayerPrefs.GetFloat(Const.PlayerPrefsKey.BGM_VOLUME_KEY, 1.0f);
		seVolume = PlayerPrefs.GetFloat(Const.PlayerPrefsKey.SE_VOLUME_KEY, 1.0f);
	}

	private AudioClip Clip(string dir, string name)
	{
		AudioClip clip;
		if (!clips.TryGetValue(dir + name, out clip))
		{
			clip = Resources.Load<AudioClip>(dir + name);
			clips[dir + name] = clip;
		}
		return clip;
	}

	/// <summary>
	/// Changes the BGM, fading it in over fadeTime seconds; the BGM that is already playing goes on.
	/// </summary>
	public void PlayBGM(string name, float fadeTime = 1f)
	{
		if (name == currentBgm && bgmSource.isPlaying)
		{
			return;
		}
		if (fade != null)
		{
			StopCoroutine(fade);
		}
		fade = StartCoroutine(FadeInBgm(name, fadeTime));
	}

	public IEnumerator FadeInBgm(string name, float fadeTime = 1f)
	{
		currentBgm = name;
		bgmSource.clip = Clip(Const.DirPath.BGM_DIR_PATH, name);
		bgmSource.volume = 0;
		bgmSource.Play();
		for (float t = 0; t < fadeTime; t += Time.deltaTime)
		{
			bgmSource.volume = bgmVolume * t / fadeTime;
			yield return null;
		}
		bgmSource.volume = bgmVolume;
	}

	public void StopBGM()
	{
		if (fade != null)
		{
			StopCoroutine(fade);
		}
		bgmSource.Stop();
		currentBgm = null;
	}

	/// <summary>
	/// Plays a sound effect on a free source; followMuteSetting false plays it at full volume
	/// whatever the SE setting.
	/// </summary>
	public void PlaySE(string name, bool loop = false, bool followMuteSetting = true)
	{
		var source = seSources.Find(s => !s.isPlaying);
		if (source == null)
		{
			source = gameObject.AddComponent<AudioSource>();
			seSources.Add(source);
		}
		source.clip = Clip(Const.DirPath.SE_DIR_PATH, name);
		source.loop = loop;
		source.volume = followMuteSetting ? seVolume : 1f;
		source.Play();
	}

	public void StopSE()
	{
		foreach (var source in seSources)
		{
			source.Stop();
		}
	}

	public void ChangeVolume(float bgm, float se)
	{
		bgmVolume = bgm;
		seVolume = se;
		bgmSource.volume = bgm;
		PlayerPrefs.SetFloat(Const.PlayerPrefsKey.BGM_VOLUME_KEY, bgm);
		PlayerPrefs.SetFloat(Const.PlayerPrefsKey.SE_VOLUME_KEY, se);
	}
}

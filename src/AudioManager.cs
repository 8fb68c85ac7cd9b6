using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Plays the scene's sound effects on a pool of AudioSources (one child object each, reused once a
/// source has stopped) and fades sounds out. One lives in each scene; instance is the current one.
/// </summary>
public class AudioManager : MonoBehaviour {
	public static AudioManager instance;

	public AudioMixerGroup mixerGroupBGM;
	public AudioMixerGroup mixerGroupSFX;
	public AudioMixerGroup mixerGroupSFX_Voice;

	// Button click (GUIManager.AttachUIAudio), error, gold bought, and upgrade results by index:
	// 0 failed, 1 upgraded, 2 reached the max.
	public AudioClip acClick;
	public AudioClip acError;
	public AudioClip acGoldBought;
	public AudioClip[] acUpgrades;

	List<AudioSource> sources = new List<AudioSource>();

	void Awake() {
		instance = this;
	}

	/// <summary>The saved music and sound settings, applied to the mixer.</summary>
	void Start() {
		ConfigManager.RefreshSettings();
	}

	/// <summary>
	/// Plays a clip once and returns the source it plays on, so the caller can loop, adjust or fade
	/// it. A positional sound plays in 3D at pos; otherwise pos is ignored. With no group given, it
	/// goes through the SFX group.
	/// </summary>
	public AudioSource Play(AudioClip clip, bool isPositional = false, Vector3 pos = default(Vector3), float volume = 1f, float delay = 0f, AudioMixerGroup group = null) {
		AudioSource source = GetFreeSource();

		// A reused source gets back the settings a previous caller may have changed.
		source.clip = clip;
		source.loop = false;
		source.volume = volume;
		source.pitch = 1f;
		source.spatialBlend = isPositional ? 1f : 0f;
		source.rolloffMode = AudioRolloffMode.Logarithmic;
		source.minDistance = 1f;
		source.maxDistance = 500f;
		source.outputAudioMixerGroup = group != null ? group : mixerGroupSFX;
		source.transform.position = isPositional ? pos : transform.position;

		if (delay > 0) {
			source.PlayDelayed(delay);
		} else {
			source.Play();
		}
		return source;
	}

	AudioSource GetFreeSource() {
		for (int i = 0; i < sources.Count; i++) {
			if (!sources[i].isPlaying) {
				return sources[i];
			}
		}

		GameObject go = new GameObject("AudioSource" + sources.Count);
		go.transform.SetParent(transform);
		AudioSource source = go.AddComponent<AudioSource>();
		source.playOnAwake = false;
		sources.Add(source);
		return source;
	}

	/// <summary>
	/// Lowers the source's volume to 0 over the given seconds of real time, then stops it.
	/// </summary>
	public void FadeOut(AudioSource source, float duration) {
		StartCoroutine(_FadeOut(source, duration));
	}

	IEnumerator _FadeOut(AudioSource source, float duration) {
		float startVolume = source.volume;
		float t = 0;
		while (t < duration) {
			t += Time.unscaledDeltaTime;
			source.volume = Mathf.Lerp(startVolume, 0f, t / duration);
			yield return null;
		}
		source.volume = 0f;
		source.Stop();
	}

	public void OnGoldBought() {
		Play(acGoldBought);
	}

	public void OnError() {
		Play(acError);
	}

	/// <summary>
	/// 0 = the upgrade failed, 1 = upgraded, 2 = upgraded to the max.
	/// </summary>
	public void OnUpgrade(int result) {
		Play(acUpgrades[result]);
	}
}

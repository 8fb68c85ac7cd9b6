using UnityEngine;

/// <summary>
/// Plays the AudioSource on its object each time it is enabled and stops it when disabled. With
/// useFadeOut the sound fades to silence over fadeTime × fadeMult seconds, so a stronger (more
/// charged) attack is heard longer.
/// </summary>
public class AutoAudio : MonoBehaviour {
	public bool useFadeOut;
	public float fadeMult = 1;
	/// <summary>Seconds the fade lasts at fadeMult 1.</summary>
	public float fadeTime = 0.5f;

	AudioSource source;
	float oriVolume;
	float playedTime;

	void Awake() {
		source = GetComponent<AudioSource>();
		oriVolume = source.volume;
	}

	void OnEnable() {
		source.volume = oriVolume;
		source.Play();
		playedTime = 0;
	}

	void Update() {
		// Read each frame: AttackBox sets the fade after the object has been enabled.
		if (useFadeOut && source.isPlaying) {
			playedTime += Time.deltaTime;
			source.volume = oriVolume * Mathf.Clamp01(1 - playedTime / (fadeTime * fadeMult));
			if (source.volume <= 0) {
				source.Stop();
			}
		}
	}

	void OnDisable() {
		source.Stop();
	}
}

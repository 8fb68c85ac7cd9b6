// Stand-in for Unity's rendering, particle and audio components: they keep the values the game sets and
// play nothing. An AudioSource "plays" for its clip's length in scaled time; a ParticleSystem for its
// duration.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public class Renderer : Component {
		public bool enabled = true;
		public Material material = new Material();
		public Material[] materials { get { return new[] { material }; } set { material = value.Length > 0 ? value[0] : material; } }
		public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}
	public class SkinnedMeshRenderer : Renderer { }
	public class LineRenderer : Renderer {
		public int positionCount;
		public float startWidth, endWidth;
		/// <summary>
		/// The point is thrown away here, whereas Unity stores it, so GetPosition would return it.
		/// </summary>
		public void SetPosition(int i, Vector3 p) { }
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class ParticleSystem : Component {
		bool playing;
		float startedAt;
		public float duration = 1;
		public bool loop;
		public Color startColor = Color.white;
		public float startSize = 1, startLifetime = 1;
		public int maxParticles = 1000;
		public bool isPlaying { get { return playing && (loop || Time.time - startedAt < duration); } }
		public void Play() { Play(true); }
		public void Play(bool withChildren) {
			playing = true; startedAt = Time.time;
			if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Play(false);
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) {
			playing = false;
			if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Stop(false);
		}
		public void Clear() { }
		public void Clear(bool withChildren) { }
	}

	public class AudioClip : Object {
		public float length = 1;
	}
	public enum AudioRolloffMode { Logarithmic, Linear }
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1, pitch = 1, spatialBlend, minDistance = 1, maxDistance = 500;
		public bool loop, playOnAwake = true;
		public AudioRolloffMode rolloffMode;
		public Audio.AudioMixerGroup outputAudioMixerGroup;
		bool playing;
		float startedAt, _time;
		public float time { get { return playing ? Time.time - startedAt : _time; } set { _time = value; startedAt = Time.time - value; } }
		public bool isPlaying { get { return playing && clip != null && (loop || Time.time - startedAt < clip.length / Math.Max(0.01f, Math.Abs(pitch))); } }
		public void Play() { playing = true; startedAt = Time.time - _time; _time = 0; }
		/// <summary>
		/// The delay is ignored and playback starts at once, whereas Unity starts it d seconds
		/// later.
		/// </summary>
		public void PlayDelayed(float d) { Play(); }
		public void Stop() { playing = false; _time = 0; }
		void Awake() { if (playOnAwake && clip != null) Play(); }
	}

	/// <summary>An orthographic camera: world/screen conversion from its position, size and the Screen size.</summary>
	public class Camera : Behaviour {
		public float orthographicSize = 5;
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public static Camera main {
			get {
				foreach (var c in Object.FindObjectsOfType<Camera>()) if (c.enabled && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}
		float UnitsPerPixel { get { return orthographicSize * 2 / pixelHeight; } }
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / UnitsPerPixel + pixelWidth / 2f, (p.y - c.y) / UnitsPerPixel + pixelHeight / 2f, p.z - c.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) {
			Vector3 c = transform.position;
			return new Vector3((s.x - pixelWidth / 2f) * UnitsPerPixel + c.x, (s.y - pixelHeight / 2f) * UnitsPerPixel + c.y, c.z + s.z);
		}
	}
	public class Light : Behaviour {
		public Color color = Color.white;
	}
}

namespace UnityEngine.Audio {
	public class AudioMixer : Object {
		Dictionary<string, float> values = new Dictionary<string, float>();
		/// <summary>
		/// Every name is stored, true is returned and each call logs here, whereas Unity returns
		/// false for a parameter the mixer does not expose.
		/// </summary>
		public bool SetFloat(string n, float v) { values[n] = v; Debug.Log("[Audio] mixer " + n + " " + v + " dB"); return true; }
		public bool GetFloat(string n, out float v) { return values.TryGetValue(n, out v); }
	}
	public class AudioMixerGroup : Object { public AudioMixer audioMixer = new AudioMixer(); }
}

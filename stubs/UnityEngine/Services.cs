// Stand-in for Unity's engine services the game calls: Time, Debug, PlayerPrefs (kept in memory, saved
// to a JSON file), Resources (text files under Resources/, blank art, prefabs registered by the host),
// Application, Screen, Input (fed by the host), yield instructions, AnimationCurve, LayerMask and the
// inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {

	public static class Time {
		public static float timeScale = 1;
		public static float deltaTime, unscaledDeltaTime, time, unscaledTime, realtimeSinceStartup, timeSinceLevelLoad;
		public static float fixedDeltaTime = 0.02f;
		public static int frameCount;
		internal static void BeginFrame(float dt) {
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			time += deltaTime; timeSinceLevelLoad += deltaTime;
			unscaledTime += dt; realtimeSinceStartup += dt;
			frameCount++;
		}
		internal static void Reset() { timeScale = 1; deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = timeSinceLevelLoad = 0; frameCount = 0; fixedDeltaTime = 0.02f; }
	}

	public static class Debug {
		/// <summary>Where the log goes: standard output unless a test points it elsewhere.</summary>
		public static Action<string> output = s => Console.WriteLine(s);
		public static void Log(object message) { output(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { output("Warning: " + message); }
		public static void LogError(object message) { output("Error: " + message); }
		public static void LogException(Exception ex) { output("Exception: " + ex); }
	}

	/// <summary>Values in memory; Save() writes them to filePath (when set) and the next start reads them back.</summary>
	public static class PlayerPrefs {
		static Dictionary<string, object> values;
		static string _filePath;
		public static string filePath { get { return _filePath; } set { _filePath = value; values = null; } }
		static Dictionary<string, object> Values {
			get {
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (_filePath != null && File.Exists(_filePath)) {
					foreach (var p in JsonDocument.Parse(File.ReadAllText(_filePath)).RootElement.EnumerateObject()) {
						var v = p.Value;
						values[p.Name] = v.ValueKind == JsonValueKind.String ? v.GetString() : v.TryGetInt32(out int i) ? (object)i : (object)(float)v.GetDouble();
					}
				}
				return values;
			}
		}
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteAll() { Values.Clear(); }
		public static void SetString(string key, string v) { Values[key] = v; }
		public static void SetInt(string key, int v) { Values[key] = v; }
		public static void SetFloat(string key, float v) { Values[key] = v; }
		public static string GetString(string key, string def = "") { object v; return Values.TryGetValue(key, out v) && v is string s ? s : def; }
		public static int GetInt(string key, int def = 0) { object v; return Values.TryGetValue(key, out v) && v is int i ? i : def; }
		public static float GetFloat(string key, float def = 0) {
			object v;
			if (!Values.TryGetValue(key, out v)) return def;
			return v is float f ? f : v is int i ? i : def;
		}
		public static void Save() {
			// Nothing is written without a filePath, and only an explicit Save writes here,
			// whereas Unity also writes its prefs when the application quits.
			if (_filePath == null) return;
			File.WriteAllText(_filePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
		}
		/// <summary>Forgets what is in memory (the next read goes back to the file): a new start.</summary>
	}

	public class TextAsset : Object {
		public string text { get; private set; }
		public TextAsset(string text) { this.text = text; }
		public override string ToString() { return text; }
	}

	public class Texture : Object { }
	public class Texture2D : Texture {
		public Texture2D() { }
	}
	public class Sprite : Object {
		public Rect rect = new Rect(0, 0, 1, 1);
	}
	public class Material : Object {
		public Color color = Color.white;
		public Material() { }
	}

	public static class Resources {
		/// <summary>Folders searched for text assets, the build output's Resources/ by default.</summary>
		public static List<string> roots = new List<string> { Path.Combine(AppContext.BaseDirectory, "Resources") };
		static Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
		static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static Dictionary<string, Object> art = new Dictionary<string, Object>();

		/// <summary>The host registers each prefab by its Resources path; it is built once, as an asset, when first loaded.</summary>
		public static void RegisterPrefab(string path, Func<GameObject> builder) { prefabBuilders[path] = builder; prefabs.Remove(path); }
		internal static void Reset() { prefabs.Clear(); art.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type) {
			if ((type == typeof(Object) || type == typeof(GameObject)) && prefabBuilders.ContainsKey(path)) {
				GameObject g;
				if (!prefabs.TryGetValue(path, out g)) prefabs[path] = g = Engine.BuildAsset(prefabBuilders[path]);
				return g;
			}
			if (type == typeof(GameObject)) return null;
			if (type == typeof(Object) || type == typeof(TextAsset)) {
				foreach (string root in roots)
					foreach (string ext in new[] { ".json", ".txt", ".bytes", ".csv", ".xml" }) {
						string f = Path.Combine(root, path + ext);
						// Each load builds a new TextAsset here, whereas Unity hands back the same
						// loaded asset for the same path on later loads.
						if (File.Exists(f)) return new TextAsset(File.ReadAllText(f)) { name = Path.GetFileName(path) };
					}
				if (type == typeof(TextAsset)) return null;
			}
			if (type == typeof(Object)) return null;
			// art is a blank placeholder with the asked name
			Object a;
			string key = type.Name + ":" + path;
			if (!art.TryGetValue(key, out a)) {
				a = (Object)Activator.CreateInstance(type);
				a.name = Path.GetFileName(path);
				art[key] = a;
			}
			return a;
		}
	}

	public enum RuntimePlatform { WindowsEditor, LinuxPlayer }

	public static class Application {
		public static int targetFrameRate = -1;
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static bool quitRequested;
		/// <summary>
		/// Only the flag is set and a line logged, so nothing stops here, whereas a built Unity
		/// player shuts down.
		/// </summary>
		public static void Quit() { quitRequested = true; Debug.Log("Application.Quit"); }
	}

	public struct Resolution { public int width, height, refreshRate; }
	public static class Screen {
		public static int width = 1280, height = 720;
		public static bool fullScreen;
		/// <summary>
		/// refreshRate is always 60 here, whereas Unity reports the display's actual rate.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public enum KeyCode { Escape = 27, F1 = 282, F2, Mouse0 = 323 }

	public enum TouchPhase { Began, Stationary, Ended, Canceled }
	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	/// <summary>Input as the host feeds it: keys and mouse buttons pressed or released this frame, the pointer position.</summary>
	public static class Input {
		static HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		public static Vector3 mousePosition;
		public static bool multiTouchEnabled = true;
		public static List<Touch> touches = new List<Touch>();
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int i) { return touches[i]; }
		public static void Press(KeyCode k) { down.Add(k); held.Add(k); }
		public static void Release(KeyCode k) { held.Remove(k); up.Add(k); }
		public static bool GetKeyDown(KeyCode k) { return down.Contains(k); }
		public static bool GetMouseButtonDown(int b) { return down.Contains(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonUp(int b) { return up.Contains(KeyCode.Mouse0 + b); }
		public static bool GetMouseButton(int b) { return held.Contains(KeyCode.Mouse0 + b); }
		internal static void EndFrame() { down.Clear(); up.Clear(); }
		internal static void Reset() { down.Clear(); up.Clear(); held.Clear(); touches.Clear(); mousePosition = Vector3.zero; }
	}

	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction { public float seconds; public WaitForSeconds(float s) { seconds = s; } }
	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation = true;
	}

	public struct Keyframe {
		public float time, value, inTangent, outTangent;
		public Keyframe(float t, float v) { time = t; value = v; inTangent = outTangent = 0; }
		public Keyframe(float t, float v, float i, float o) { time = t; value = v; inTangent = i; outTangent = o; }
	}
	/// <summary>Hermite curve through its keys, as Unity evaluates one.</summary>
	[Serializable]
	public class AnimationCurve {
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public float Evaluate(float t) {
			if (keys == null || keys.Length == 0) return 0;
			if (t <= keys[0].time) return keys[0].value;
			if (t >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
			int i = 0;
			while (keys[i + 1].time < t) i++;
			Keyframe a = keys[i], b = keys[i + 1];
			float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
		}
		public static AnimationCurve Linear(float t0, float v0, float t1, float v1) {
			float tan = (v1 - v0) / (t1 - t0);
			return new AnimationCurve(new Keyframe(t0, v0, 0, tan), new Keyframe(t1, v1, tan, 0));
		}
		public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) { return new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1)); }
	}

	public struct LayerMask {
		static List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		public static int NameToLayer(string n) {
			int i = names.IndexOf(n);
			if (i >= 0) return i;
			// An unknown name is added as a new layer and its index is returned, whereas Unity's
			// NameToLayer returns -1 for a name with no layer.
			names.Add(n);
			return names.Count - 1;
		}
		public static string LayerToName(int i) { return i >= 0 && i < names.Count ? names[i] : ""; }
	}

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float h) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	public class PropertyAttribute : Attribute { }
}

namespace UnityEngine.SceneManagement {
	public struct Scene {
		public int buildIndex;
		public string name;
		public bool isLoaded;
	}

	/// <summary>Scenes by index: the host registers a builder for each; a load takes effect at the end of the frame.</summary>
	public static class SceneManager {
		static Dictionary<int, Action> builders = new Dictionary<int, Action>();
		static int pending = -1;
		static List<AsyncOperation> asyncOps = new List<AsyncOperation>();
		static Dictionary<AsyncOperation, int> asyncTargets = new Dictionary<AsyncOperation, int>();
		static Scene active = new Scene { buildIndex = -1, name = "" };

		public static void RegisterScene(int index, Action builder) { builders[index] = builder; }
		public static Scene GetActiveScene() { return active; }
		internal static void Reset() { pending = -1; asyncOps.Clear(); asyncTargets.Clear(); active = new Scene { buildIndex = -1, name = "" }; }

		public static void LoadScene(int index) { pending = index; }
		public static AsyncOperation LoadSceneAsync(int index) {
			var op = new AsyncOperation();
			asyncOps.Add(op);
			asyncTargets[op] = index;
			return op;
		}

		/// <summary>Loads at once (the host's first scene; Unity's player opening scene 0).</summary>
		public static void Open(int index) {
			Engine.UnloadScene();
			// The scene name is "Scene" plus the index here, whereas Unity gives the name of the
			// scene asset.
			active = new Scene { buildIndex = index, name = "Scene" + index, isLoaded = true };
			Time.timeSinceLevelLoad = 0;
			Debug.Log("[Scene] loaded scene " + index);
			Action b;
			if (builders.TryGetValue(index, out b)) Engine.BuildScene(b);
		}

		internal static void ProcessPending() {
			foreach (var op in asyncOps.ToArray()) {
				if (!op.allowSceneActivation) { op.progress = 0.9f; continue; }
				asyncOps.Remove(op);
				// progress jumps straight from 0, or from 0.9 while activation was held, to 1 at
				// the end of a frame, whereas Unity raises it gradually as loading proceeds.
				op.progress = 1;
				pending = asyncTargets[op];
				asyncTargets.Remove(op);
				op.isDone = true;
			}
			if (pending >= 0) {
				int i = pending;
				pending = -1;
				Open(i);
			}
		}
	}
}

// Stand-in for the Unity player loop: object registry, lifecycle messages (found by name like Unity's),
// frames, coroutines, Instantiate, Destroy and scene loading. Not a Unity type: the host and the tests
// drive it (Engine.Step), where Unity's player would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal float resumeAt;
		internal bool done;
	}

	public static class Engine {
		static List<GameObject> objects = new List<GameObject>();
		static List<Behaviour> behaviours = new List<Behaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<KeyValuePair<float, Object>> delayedDestroys = new List<KeyValuePair<float, Object>>();
		static List<Behaviour> pendingAwake;
		internal static bool buildingAsset;
		static Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
		static float fixedAccum;

		/// <summary>Exceptions thrown by scripts' messages (Unity logs them and goes on).</summary>
		public static List<Exception> exceptions = new List<Exception>();
		/// <summary>Called after LateUpdate each frame (the 2D physics' trigger contacts).</summary>
		public static event Action afterLateUpdate;
		/// <summary>Called at the end of each frame, after destroys and scene loads.</summary>
		public static event Action endOfFrame;

		public static IEnumerable<GameObject> LiveObjects() { return objects.Where(o => !o.destroyed && !o.isAsset).ToArray(); }

		/// <summary>Forgets every object, coroutine and pending load: a new start.</summary>
		public static void Reset() {
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); delayedDestroys.Clear();
			pendingAwake = null; buildingAsset = false; fixedAccum = 0; exceptions.Clear();
			afterLateUpdate = null; endOfFrame = null;
			Time.Reset(); Input.Reset();
			Application.quitRequested = false;
			SceneManagement.SceneManager.Reset();
			Resources.Reset();
		}

		/// <summary>Runs the builder with Awake/OnEnable held back, then sends them to all it made, as a scene load does.</summary>
		public static void BuildScene(Action builder) {
			var outer = pendingAwake;
			pendingAwake = new List<Behaviour>();
			try { builder(); }
			finally {
				var list = pendingAwake;
				pendingAwake = outer;
				foreach (var b in list) if (!b.destroyed && b.gameObject.activeInHierarchy) Wake(b);
			}
		}

		/// <summary>Runs the builder making an asset (a prefab): its objects get no messages and live outside the scene.</summary>
		public static GameObject BuildAsset(Func<GameObject> builder) {
			bool was = buildingAsset;
			buildingAsset = true;
			try { return builder(); } finally { buildingAsset = was; }
		}

		internal static void Register(GameObject g) { objects.Add(g); }

		internal static void OnComponentAdded(Component c) {
			Behaviour b = c as Behaviour;
			if (b == null || c.gameObject.isAsset) return;
			behaviours.Add(b);
			if (pendingAwake != null) { pendingAwake.Add(b); return; }
			if (c.gameObject.activeInHierarchy) Wake(b);
		}

		static void Wake(Behaviour b) {
			if (!b.awoken) {
				b.awoken = true;
				Send(b, "Awake");
			}
			if (b.enabled && b.gameObject.activeInHierarchy && !b.destroyed) Send(b, "OnEnable");
		}

		internal static void OnActiveChanged(GameObject g, bool nowActive) {
			if (g.isAsset) return;
			if (pendingAwake != null && nowActive) {
				foreach (var b in Hierarchy(g).SelectMany(o => o.components).OfType<Behaviour>())
					if (!pendingAwake.Contains(b)) pendingAwake.Add(b);
				return;
			}
			foreach (GameObject o in Hierarchy(g)) {
				if (o != g && !o.activeSelfFlag) continue;
				foreach (Behaviour b in o.components.OfType<Behaviour>().ToArray()) {
					if (b.destroyed) continue;
					if (nowActive) Wake(b);
					else {
						if (b.enabled && b.awoken) Send(b, "OnDisable");
						StopCoroutines(b as MonoBehaviour, c => true);
					}
				}
			}
		}

		static IEnumerable<GameObject> Hierarchy(GameObject g) {
			yield return g;
			foreach (Transform c in g.transform.children.ToArray())
				if (c.gameObject.activeSelfFlag)
					foreach (var x in Hierarchy(c.gameObject)) yield return x;
		}

		internal static void OnEnabledChanged(Behaviour b, bool value) {
			if (b.gameObject == null || b.gameObject.isAsset || !b.gameObject.activeInHierarchy || pendingAwake != null && pendingAwake.Contains(b)) return;
			if (value) Wake(b);
			else if (b.awoken) Send(b, "OnDisable");
		}

		/// <summary>The method a message of that name reaches (the most derived, any visibility, at most one parameter).</summary>
		internal static MethodInfo FindMethod(Type t, string name) {
			MethodInfo m;
			if (methodCache.TryGetValue((t, name), out m)) return m;
			for (Type x = t; x != null && x != typeof(MonoBehaviour); x = x.BaseType) {
				m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(mi => mi.Name == name && mi.GetParameters().Length <= 1).OrderBy(mi => mi.GetParameters().Length).FirstOrDefault();
				if (m != null) break;
			}
			methodCache[(t, name)] = m;
			return m;
		}

		/// <summary>Sends a message to one script, as Unity does: by name, any visibility. Returns false when it has none.</summary>
		public static bool Send(Component c, string name, object arg = null) {
			MethodInfo m = FindMethod(c.GetType(), name);
			if (m == null) return false;
			try {
				object r = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
				// Any message whose method returns an IEnumerator, Update and Awake included, is
				// run as a coroutine here. Unity does this only for some messages, such as Start,
				// and ignores the returned enumerator for others.
				if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
			} catch (TargetInvocationException ex) {
				LogException(ex.InnerException);
			}
			return true;
		}

		internal static void LogException(Exception ex) {
			exceptions.Add(ex);
			Debug.LogException(ex);
		}

		/// <summary>One frame of dt seconds (unscaled): Start, FixedUpdate, Update, coroutines, LateUpdate, triggers, destroys, loads.</summary>
		public static void Step(float dt) {
			Time.BeginFrame(dt);
			RunStarts();
			fixedAccum += Time.deltaTime;
			float frameDelta = Time.deltaTime;
			while (fixedAccum >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0) {
				fixedAccum -= Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
			}
			Time.deltaTime = frameDelta;
			Broadcast("Update");
			StepCoroutines();
			Broadcast("LateUpdate");
			afterLateUpdate?.Invoke();
			EndFrame();
			Input.EndFrame();
		}

		/// <summary>Start to the scripts that have not had it, as Unity does before their first Update or input event.</summary>
		public static void RunStarts() {
			foreach (var b in behaviours.ToArray())
				if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Send(b, "Start"); }
		}

		/// <summary>
		/// The player's quit: OnApplicationQuit to the live scripts, then every object goes (OnDisable,
		/// OnDestroy), and PlayerPrefs are written.
		/// </summary>
		public static void Quit() {
			foreach (var b in behaviours.ToArray()) if (b.isActiveAndEnabled) Send(b, "OnApplicationQuit");
			foreach (var g in objects.Where(o => !o.isAsset && o.transform.parent == null).ToArray()) DestroyNow(g);
			PlayerPrefs.Save();
		}

		static void Broadcast(string name) {
			foreach (var b in behaviours.ToArray())
				if (b.started && b.isActiveAndEnabled) Send(b, name);
		}

		static void EndFrame() {
			foreach (var d in delayedDestroys.Where(d => d.Key <= Time.time).ToArray()) {
				delayedDestroys.Remove(d);
				DestroyNow(d.Value);
			}
			foreach (var g in objects.Where(o => o.destroyQueued && !o.destroyed).ToArray()) DestroyNow(g);
			foreach (var b in behaviours.Where(o => o.destroyQueued && !o.destroyed).ToArray()) DestroyNow(b);
			SceneManagement.SceneManager.ProcessPending();
			endOfFrame?.Invoke();
		}

		internal static void Destroy(Object obj, float t) {
			if (obj == null) return;
			if (t > 0) { delayedDestroys.Add(new KeyValuePair<float, Object>(Time.time + t, obj)); return; }
			obj.destroyQueued = true;
			// Components that are not Behaviours are removed at once here, unlike Unity, which
			// delays every Destroy until after the current update loop. Behaviours and GameObjects
			// wait for EndFrame, as in Unity.
			if (obj is Component c && !(obj is Behaviour)) DestroyNow(c);
		}

		internal static void DestroyNow(Object obj) {
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			if (obj is GameObject g) {
				// As in Unity, the whole hierarchy is disabled (OnDisable, parent first) before any of it is destroyed.
				if (g.activeInHierarchy) OnActiveChanged(g, false);
				DestroyTree(g);
			} else if (obj is Component comp) {
				DestroyComponent(comp, comp.gameObject.activeInHierarchy);
				comp.gameObject.components.Remove(comp);
			} else obj.destroyed = true;
		}

		static void DestroyTree(GameObject g) {
			foreach (Transform c in g.transform.children.ToArray()) if (!c.gameObject.destroyed) DestroyTree(c.gameObject);
			foreach (var comp in g.components.ToArray()) DestroyComponent(comp, false);
			g.destroyed = true;
			if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
			objects.Remove(g);
		}

		static void DestroyComponent(Component c, bool active) {
			if (c is Behaviour b && !c.gameObject.isAsset) {
				if (active && b.enabled && b.awoken) Send(b, "OnDisable");
				if (b.awoken) Send(b, "OnDestroy");
				StopCoroutines(b as MonoBehaviour, x => true);
				behaviours.Remove(b);
			}
			c.destroyed = true;
		}

		/// <summary>Destroys every scene object not kept by DontDestroyOnLoad (a scene change).</summary>
		internal static void UnloadScene() {
			foreach (var g in objects.Where(o => !o.isAsset && o.transform.parent == null && !o.dontDestroy).ToArray()) DestroyNow(g);
			delayedDestroys.Clear();
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			if (routine == null) return null;
			var co = new Coroutine { owner = owner, root = routine, methodName = MethodNameOf(routine) };
			co.stack.Push(routine);
			if (!owner.gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!"); co.done = true; return co; }
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		static string MethodNameOf(IEnumerator e) {
			string n = e.GetType().Name; // compiler names: <Method>d__12
			int a = n.IndexOf('<'), b = n.IndexOf('>');
			return a >= 0 && b > a ? n.Substring(a + 1, b - a - 1) : n;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which) {
			if (ReferenceEquals(owner, null)) return;
			foreach (var c in coroutines.Where(c => ReferenceEquals(c.owner, owner) && which(c)).ToArray()) { c.done = true; coroutines.Remove(c); }
		}

		static void StepCoroutines() {
			foreach (var co in coroutines.ToArray()) {
				if (co.done) continue;
				if (!Ready(co)) continue;
				co.waitingOn = null;
				Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		static bool Ready(Coroutine co) {
			switch (co.waitingOn) {
				case null: return true;
				case WaitForSeconds w: return Time.time >= co.resumeAt;
				case AsyncOperation op: return op.isDone;
				case Coroutine c: return c.done;
				// Any other yielded object resumes at the next frame's coroutine step, whatever it
				// stands for. Unity resumes, for example, WaitForEndOfFrame at the end of the
				// frame and WaitForFixedUpdate after the physics step.
				default: return true;
			}
		}

		static void Advance(Coroutine co) {
			while (co.stack.Count > 0) {
				bool more;
				try { more = co.stack.Peek().MoveNext(); }
				catch (Exception ex) { LogException(ex); more = false; co.stack.Clear(); break; }
				if (co.done) return;
				if (!more) { co.stack.Pop(); continue; }
				object y = co.stack.Peek().Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.waitingOn = y;
				if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
				if (Ready(co) && (y is Coroutine || y is AsyncOperation)) { co.waitingOn = null; continue; }
				return;
			}
			co.done = true;
			coroutines.Remove(co);
		}

		// ---- Instantiate ----
		internal static Object Clone(Object original, Transform parent, bool place, Vector3 pos, Quaternion rot) {
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>();
			bool was = buildingAsset;
			buildingAsset = false;
			var outer = pendingAwake;
			pendingAwake = new List<Behaviour>();
			GameObject copy;
			try {
				copy = CopyObject(src, map);
				foreach (var kv in map.ToArray())
					if (kv.Key is Component oc && !(oc is Transform)) CopyFields(oc, kv.Value, map);
				if (parent != null) copy.transform.SetParent(parent, false);
				if (place) { copy.transform.position = pos; copy.transform.rotation = rot; }
				copy.name = src.name + "(Clone)";
			} finally {
				buildingAsset = was;
				var list = pendingAwake;
				pendingAwake = outer;
				if (outer != null) outer.AddRange(list);
				else foreach (var b in list) if (!b.destroyed && b.gameObject.activeInHierarchy) Wake(b);
			}
			return original is GameObject ? (Object)copy : (Object)map[original];
		}

		static GameObject CopyObject(GameObject src, Dictionary<object, object> map) {
			var g = new GameObject(src.name) { layer = src.layer, tag = src.tag };
			g.activeSelfFlag = src.activeSelfFlag;
			map[src] = g; map[src.transform] = g.transform;
			var st = src.transform; var dt = (RectTransform)g.transform;
			dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
			if (st is RectTransform sr) { dt.sizeDelta = sr.sizeDelta; dt.anchorMin = sr.anchorMin; dt.anchorMax = sr.anchorMax; dt.pivot = sr.pivot; }
			foreach (Transform c in st.children) {
				GameObject cc = CopyObject(c.gameObject, map);
				cc.transform.SetParent(g.transform, false);
			}
			foreach (var comp in src.components) {
				if (comp is Transform || comp.destroyed) continue;
				var nc = (Component)Activator.CreateInstance(comp.GetType());
				nc.gameObject = g;
				g.components.Add(nc);
				map[comp] = nc;
			}
			// components are registered (and woken) after their fields are copied
			return g;
		}

		static void CopyFields(Component src, object dst, Dictionary<object, object> map) {
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!IsSerialized(f)) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
			}
			if (src is Behaviour sb) ((Behaviour)dst).enabledRaw = sb.enabled;
			OnComponentAdded((Component)dst);
		}

		static bool IsSerialized(FieldInfo f) {
			if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			Type t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) ? f.FieldType.GetGenericArguments()[0] : f.FieldType;
			if (typeof(Events.UnityEventBase).IsAssignableFrom(t)) return f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
			// Any struct counts as serializable here, so Instantiate copies a field of a custom
			// struct without [Serializable], unlike Unity, which skips such fields. The struct is
			// also copied whole, non-serialized fields and all.
			bool serializable = t.IsPrimitive || t.IsEnum || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsSerializable && t.IsClass && !t.IsGenericType;
			if (!serializable) return false;
			if (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) return true;
			return (f.DeclaringType.Namespace ?? "").StartsWith("UnityEngine");
		}

		static object CopyValue(object v, Dictionary<object, object> map) {
			if (v == null) return null;
			if (v is Object o) { object m; return map.TryGetValue(o, out m) ? m : o; }
			if (v is Events.UnityEventBase ue) return ue.CopyFor(x => x is Object xo && map.TryGetValue(xo, out object xm) ? xm : x);
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
			if (v is Array a) {
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var x in (IList)v) nl.Add(CopyValue(x, map));
				return nl;
			}
			// Only [Serializable] classes in the global namespace with a parameterless constructor
			// are deep-copied. An instance of one declared in a namespace falls through, so the
			// clone shares the same instance, unlike Unity, which gives each copy its own.
			if (t.IsSerializable && !(v is Delegate) && t.GetConstructor(Type.EmptyTypes) != null && t.Namespace == null) {
				object n = Activator.CreateInstance(t);
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsStatic) f.SetValue(n, CopyValue(f.GetValue(v), map));
				return n;
			}
			return v;
		}
	}
}

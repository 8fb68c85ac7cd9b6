// Stand-in for Unity's Animator (Mecanim) and its assets: AnimationClip, AnimationEvent, AnimatorClipInfo and a
// placeholder RuntimeAnimatorController that a prefab holds. Plain: no poses, only the base layer's state
// machine. A state is a blank clip with a length and animation events; transitions are taken on parameter
// conditions (at once) or when the clip ends; the events crossed are sent by name to the scripts on the
// Animator's object, as Unity's animation events are.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	[Serializable]
	public class AnimationEvent {
		public float time;
		public string functionName;
		public int intParameter;
		public float floatParameter;
		public string stringParameter;
		public Object objectReferenceParameter;
	}

	public class AnimationClip : Object {
		public float length;
		public bool isLooping;
		public AnimationEvent[] events = new AnimationEvent[0];
		public void AddEvent(AnimationEvent e) { events = events.Concat(new[] { e }).OrderBy(x => x.time).ToArray(); }
	}

	public struct AnimatorClipInfo {
		public AnimationClip clip;
		public float weight;
	}

	public enum AnimatorConditionMode { If = 1, IfNot = 2, Greater = 3, Less = 4, Equal = 6, NotEqual = 7 }

	/// <summary>A condition on a parameter: If/IfNot for a trigger or bool; Greater/Less/Equal/NotEqual for an int or float.</summary>
	[Serializable]
	public class AnimatorCondition {
		public AnimatorConditionMode mode;
		public string parameter;
		public float threshold;
		public static AnimatorCondition If(string p) { return new AnimatorCondition { mode = AnimatorConditionMode.If, parameter = p }; }
		public static AnimatorCondition IfNot(string p) { return new AnimatorCondition { mode = AnimatorConditionMode.IfNot, parameter = p }; }
		public static AnimatorCondition Greater(string p, float v) { return new AnimatorCondition { mode = AnimatorConditionMode.Greater, parameter = p, threshold = v }; }
		public static AnimatorCondition Equal(string p, float v) { return new AnimatorCondition { mode = AnimatorConditionMode.Equal, parameter = p, threshold = v }; }
	}

	/// <summary>
	/// A move to another state when all its conditions hold: at once (hasExitTime false), or when the clip
	/// has ended (hasExitTime true; a clip that does not loop keeps waiting at its end for the conditions).
	/// </summary>
	[Serializable]
	public class AnimatorTransition {
		public string destination;
		public List<AnimatorCondition> conditions = new List<AnimatorCondition>();
		public bool hasExitTime;
		/// <summary>For a transition from any state: whether it may restart the state it leads to.</summary>
		public bool canTransitionToSelf;
	}

	[Serializable]
	public class AnimatorState {
		public string name;
		/// <summary>The state's blank clip: its name is the state's, with the length and the events.</summary>
		public AnimationClip clip;
		public bool loop;
		public List<AnimatorTransition> transitions = new List<AnimatorTransition>();

		public AnimatorState AddEvent(float time, string function) { return AddEvent(new AnimationEvent { time = time, functionName = function }); }
		public AnimatorState AddEvent(float time, string function, int value) { return AddEvent(new AnimationEvent { time = time, functionName = function, intParameter = value }); }
		public AnimatorState AddEvent(AnimationEvent e) { clip.AddEvent(e); return this; }
		/// <summary>Goes to destination as soon as the conditions hold.</summary>
		public AnimatorState AddTransition(string destination, params AnimatorCondition[] conditions) {
			transitions.Add(new AnimatorTransition { destination = destination, conditions = conditions.ToList() });
			return this;
		}
		/// <summary>Goes to destination when the clip ends, if the conditions hold (e.g. idle by HeightLevel).</summary>
		public AnimatorState AddExitTransition(string destination, params AnimatorCondition[] conditions) {
			transitions.Add(new AnimatorTransition { destination = destination, conditions = conditions.ToList(), hasExitTime = true });
			return this;
		}
	}

	/// <summary>The placeholder controller asset: the base layer's states, the transitions from any state, the default state.</summary>
	public class RuntimeAnimatorController : Object {
		public List<AnimatorState> states = new List<AnimatorState>();
		public List<AnimatorTransition> anyStateTransitions = new List<AnimatorTransition>();
		/// <summary>The state entered first; the first state when null.</summary>
		public string defaultState;

		public AnimatorState FindState(string stateName) { return states.FirstOrDefault(s => s.name == stateName); }

		public AnimatorState AddState(string stateName, float length, bool loop = false) {
			var s = new AnimatorState { name = stateName, loop = loop, clip = new AnimationClip { name = stateName, length = length, isLooping = loop } };
			states.Add(s);
			return s;
		}
		/// <summary>Goes to destination from whatever state as soon as the conditions hold.</summary>
		public RuntimeAnimatorController AddAnyStateTransition(string destination, params AnimatorCondition[] conditions) {
			anyStateTransitions.Add(new AnimatorTransition { destination = destination, conditions = conditions.ToList() });
			return this;
		}
	}

	public class Animator : Behaviour {
		[SerializeField] RuntimeAnimatorController controller;
		public float speed = 1;
		public bool keepAnimatorControllerStateOnDisable;

		[NonSerialized] AnimatorState state;
		[NonSerialized] float time, eventMark;
		[NonSerialized] int version;
		[NonSerialized] bool bound;
		[NonSerialized] Dictionary<string, bool> bools = new Dictionary<string, bool>();
		[NonSerialized] Dictionary<string, int> ints = new Dictionary<string, int>();
		[NonSerialized] Dictionary<string, float> floats = new Dictionary<string, float>();
		[NonSerialized] HashSet<string> triggers = new HashSet<string>();
		[NonSerialized] Dictionary<int, float> layerWeights = new Dictionary<int, float>();
		static readonly AnimationClip noClip = new AnimationClip { name = "" };

		public RuntimeAnimatorController runtimeAnimatorController {
			get { return controller; }
			set { controller = value; Rebind(); }
		}

		/// <summary>Back to the default state with every parameter cleared (as when the Animator is enabled again).</summary>
		public void Rebind() {
			bools.Clear(); ints.Clear(); floats.Clear(); triggers.Clear(); layerWeights.Clear();
			bound = true;
			state = null;
			if (controller == null || controller.states.Count == 0) return;
			Enter(controller.defaultState != null ? controller.FindState(controller.defaultState) : controller.states[0], 0);
		}

		void OnEnable() {
			if (!bound || !keepAnimatorControllerStateOnDisable) Rebind();
		}

		// ---- parameters ----
		public void SetTrigger(string n) { triggers.Add(n); }
		public void ResetTrigger(string n) { triggers.Remove(n); }
		public void SetBool(string n, bool v) { bools[n] = v; }
		public bool GetBool(string n) { bool v; return bools.TryGetValue(n, out v) && v; }
		public void SetInteger(string n, int v) { ints[n] = v; }

		public void SetLayerWeight(int layer, float w) { layerWeights[layer] = w; }

		// ---- states ----
		/// <summary>Unity's hash of a name (CRC-32 of its UTF-8 bytes).</summary>
		public static int StringToHash(string name) {
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name)) {
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return (int)~crc;
		}

		public bool HasState(int layer, int stateID) {
			return layer == 0 && controller != null && controller.states.Any(s => StringToHash(s.name) == stateID);
		}

		/// <summary>Goes to the state at once. With no time given, a state already playing goes on from where it is.</summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) {
			AnimatorState s = controller != null ? controller.FindState(stateName) : null;
			if (s == null) { Debug.LogWarning("Animator.GotoState: State could not be found (" + stateName + ") on " + name); return; }
			bool keep = float.IsNegativeInfinity(normalizedTime);
			if (keep && s == state) return;
			Enter(s, keep ? 0 : normalizedTime * s.clip.length);
		}

		/// <summary>One clip: the current state's (a clip with an empty name when there is none).</summary>
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layer) {
			return new[] { new AnimatorClipInfo { clip = layer == 0 && state != null ? state.clip : noClip, weight = 1 } };
		}

		void Enter(AnimatorState s, float t) {
			state = s;
			time = t;
			eventMark = t > 0 ? t : -1; // events at the very start fire on the first advance
			version++;
		}

		void Update() {
			if (state == null) return;
			AnimatorTransition t = FindTransition(false);
			if (t != null) Take(t);
			Advance(Time.deltaTime * speed);
		}

		void Advance(float dt) {
			int v = version;
			float len = state.clip.length;
			time += dt;
			if (!FireEvents(v)) return;
			while (time >= len) {
				AnimatorTransition t = FindTransition(true);
				if (t != null) { Take(t); return; }
				if (!state.loop || len <= 0) return;
				time -= len;
				eventMark = -1;
				if (!FireEvents(v)) return;
			}
		}

		/// <summary>Sends the events passed since the last mark; false when one of them moved the state.</summary>
		bool FireEvents(int v) {
			float upto = Math.Min(time, state.clip.length);
			foreach (AnimationEvent e in state.clip.events) {
				if (e.time <= eventMark || e.time > upto) continue;
				eventMark = e.time;
				SendEvent(e);
				if (version != v || state == null) return false;
			}
			eventMark = Math.Max(eventMark, upto);
			return true;
		}

		AnimatorTransition FindTransition(bool atEnd) {
			if (controller == null) return null;
			if (!atEnd)
				foreach (var t in controller.anyStateTransitions)
					if ((t.canTransitionToSelf || t.destination != state.name) && t.conditions.All(Met)) return t;
			foreach (var t in state.transitions)
				if (t.hasExitTime == atEnd && t.conditions.All(Met)) return t;
			return null;
		}

		bool Met(AnimatorCondition c) {
			switch (c.mode) {
				case AnimatorConditionMode.If: return triggers.Contains(c.parameter) || GetBool(c.parameter);
				case AnimatorConditionMode.IfNot: return !triggers.Contains(c.parameter) && !GetBool(c.parameter);
				case AnimatorConditionMode.Greater: return Number(c.parameter) > c.threshold;
				case AnimatorConditionMode.Less: return Number(c.parameter) < c.threshold;
				case AnimatorConditionMode.Equal: return Number(c.parameter) == c.threshold;
				case AnimatorConditionMode.NotEqual: return Number(c.parameter) != c.threshold;
			}
			return false;
		}

		float Number(string n) { int i; float f; return ints.TryGetValue(n, out i) ? i : floats.TryGetValue(n, out f) ? f : 0; }

		void Take(AnimatorTransition t) {
			foreach (var c in t.conditions) if (c.mode == AnimatorConditionMode.If) triggers.Remove(c.parameter);
			AnimatorState s = controller.FindState(t.destination);
			if (s == null) { Debug.LogWarning("Animator: transition to a missing state " + t.destination + " on " + name); return; }
			Enter(s, 0);
		}

		// ---- animation events: every script on the object with a method of that name gets it ----
		void SendEvent(AnimationEvent e) {
			bool received = false;
			foreach (var mb in gameObject.GetComponents<MonoBehaviour>()) {
				MethodInfo m = Engine.FindMethod(mb.GetType(), e.functionName);
				if (m == null) continue;
				received = true;
				Engine.Send(mb, e.functionName, Argument(m, e));
			}
			if (!received) Debug.LogError("'" + name + "' AnimationEvent '" + e.functionName + "' on animation '" + state.name + "' has no receiver! Are you missing a component?");
		}

		static object Argument(MethodInfo m, AnimationEvent e) {
			var ps = m.GetParameters();
			if (ps.Length == 0) return null;
			Type t = ps[0].ParameterType;
			if (t == typeof(int)) return e.intParameter;
			if (t == typeof(float)) return e.floatParameter;
			if (t == typeof(string)) return e.stringParameter;
			if (t == typeof(AnimationEvent)) return e;
			if (t.IsEnum) return Enum.ToObject(t, e.intParameter);
			if (typeof(Object).IsAssignableFrom(t)) return e.objectReferenceParameter;
			return null;
		}
	}
}

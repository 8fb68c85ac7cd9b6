// Stand-in for the NGUI-style tween scripts the game's scenes use (UITweener and its Tween* family,
// EventDelegate, RealTime, UIRoot), written from the game's calls: a tween runs while enabled, moving
// its factor from 0 (from) to 1 (to) or back over its duration (unscaled time unless ignoreTimeScale is
// off), after its delay; a Once tween then stops and calls its finished callbacks, whichever way it ran.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class RealTime {
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}

/// <summary>A finished callback, as the scene's inspector holds one.</summary>
public class EventDelegate {
	public delegate void Callback();
	readonly Callback call;
	public EventDelegate(Callback call) { this.call = call; }
	public void Execute() { call(); }
}

public abstract class UITweener : MonoBehaviour {
	public enum Style { Once, Loop, PingPong }

	public Style style = Style.Once;
	public AnimationCurve animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float factor;
	int dir = 1;
	float wait;

	/// <summary>0 at from, 1 at to.</summary>
	public float tweenFactor { get { return factor; } set { factor = Mathf.Clamp01(value); } }

	void OnEnable() { wait = delay; }

	void Update() {
		float dt = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		if (wait > 0) {
			wait -= dt;
			return;
		}
		factor += dir * (duration > 0 ? dt / duration : 1);
		if (factor > 1 || factor < 0) {
			if (style == Style.Once) {
				factor = Mathf.Clamp01(factor);
				Apply();
				enabled = false;
				foreach (EventDelegate d in onFinished.ToArray()) d.Execute();
				return;
			}
			if (style == Style.Loop) factor -= dir;
			else {
				factor = dir > 0 ? 2 - factor : -factor;
				dir = -dir;
			}
		}
		Apply();
	}

	void Apply() { OnUpdate(animationCurve.Evaluate(factor), false); }

	/// <summary>Runs toward to (forward) or from; the value is shown at once where it stands.</summary>
	public void Play(bool forward) {
		dir = forward ? 1 : -1;
		enabled = true;
		if (gameObject.activeInHierarchy) Apply();
	}
	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	/// <summary>Back to the start of the way it runs (from when forward, to when reversed), delay included.</summary>
	public void ResetToBeginning() {
		factor = dir > 0 ? 0 : 1;
		wait = delay;
		Apply();
	}

	public void SetOnFinished(EventDelegate.Callback call) {
		onFinished.Clear();
		onFinished.Add(new EventDelegate(call));
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenAlpha : UITweener {
	public float from = 1f;
	public float to = 1f;
	/// <summary>The object's CanvasGroup alpha when it has one, else its graphic's or sprite's.</summary>
	public float value {
		get {
			var cg = GetComponent<CanvasGroup>();
			if (cg != null) return cg.alpha;
			var g = GetComponent<Graphic>();
			if (g != null) return g.color.a;
			var sr = GetComponent<SpriteRenderer>();
			return sr != null ? sr.color.a : 1f;
		}
		set {
			var cg = GetComponent<CanvasGroup>();
			if (cg != null) { cg.alpha = value; return; }
			var g = GetComponent<Graphic>();
			if (g != null) { g.color.a = value; return; }
			var sr = GetComponent<SpriteRenderer>();
			if (sr != null) sr.color.a = value;
		}
	}
	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.LerpUnclamped(from, to, factor); }
}

public class TweenScale : UITweener {
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;
	protected override void OnUpdate(float factor, bool isFinished) { transform.localScale = Vector3.LerpUnclamped(from, to, factor); }
}

public class TweenPosition : UITweener {
	public Vector3 from;
	public Vector3 to;
	public bool worldSpace;
	protected override void OnUpdate(float factor, bool isFinished) {
		Vector3 p = Vector3.LerpUnclamped(from, to, factor);
		if (worldSpace) transform.position = p; else transform.localPosition = p;
	}
}

public class TweenRotation : UITweener {
	public Vector3 from;
	public Vector3 to;
	protected override void OnUpdate(float factor, bool isFinished) { transform.localRotation = Quaternion.Euler(Vector3.LerpUnclamped(from, to, factor)); }
}

public class TweenColor : UITweener {
	public Color from = Color.white;
	public Color to = Color.white;
	protected override void OnUpdate(float factor, bool isFinished) {
		Color c = Color.Lerp(from, to, factor);
		var g = GetComponent<Graphic>();
		if (g != null) { g.color = c; return; }
		var sr = GetComponent<SpriteRenderer>();
		if (sr != null) { sr.color = c; return; }
		var l = GetComponent<Light>();
		if (l != null) l.color = c;
	}
}

public class TweenOrthoSize : UITweener {
	public float from = 1f;
	public float to = 1f;
	protected override void OnUpdate(float factor, bool isFinished) {
		var c = GetComponent<Camera>();
		if (c != null) c.orthographicSize = Mathf.LerpUnclamped(from, to, factor);
	}
}

public class UIRoot : MonoBehaviour {
}

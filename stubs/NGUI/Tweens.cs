// Stand-in for the NGUI-style tween scripts the game's scenes use (UITweener and its Tween* family,
// EventDelegate, RealTime, UIRoot), written from the game's calls: a tween advances each frame while
// enabled (unscaled time unless ignoreTimeScale is off) and calls its finished callbacks at the end of
// either direction.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class RealTime {
	public static float time { get { return Time.unscaledTime; } }
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}

public class EventDelegate {
	public delegate void Callback();
	Callback callback;
	public bool oneShot;
	public EventDelegate(Callback call) { callback = call; }
	public bool Execute() { if (callback == null) return false; callback(); return true; }
	public static void Execute(List<EventDelegate> list) {
		foreach (var d in list.ToArray()) {
			d.Execute();
			if (d.oneShot) list.Remove(d);
		}
	}
	public static EventDelegate Set(List<EventDelegate> list, Callback call) { list.Clear(); return Add(list, call); }
	public static EventDelegate Add(List<EventDelegate> list, Callback call, bool oneShot = false) {
		var d = new EventDelegate(call) { oneShot = oneShot };
		list.Add(d);
		return d;
	}
}

public abstract class UITweener : MonoBehaviour {
	public static UITweener current;
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
	public enum Style { Once, Loop, PingPong }

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted;
	float mStartTime;
	float mDuration;
	float mAmountPerDelta = 1000f;
	float mFactor;

	public float amountPerDelta {
		get {
			if (mDuration != duration) {
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs(duration > 0f ? 1f / duration : 1000f) * Mathf.Sign(mAmountPerDelta);
			}
			return mAmountPerDelta;
		}
	}
	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }
	public int direction { get { return amountPerDelta < 0f ? -1 : 1; } }

	protected virtual void Start() { Update(); }

	protected void Update() {
		float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		float time = ignoreTimeScale ? RealTime.time : Time.time;
		if (!mStarted) {
			delta = 0;
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;
		mFactor += (duration == 0f) ? 1f : amountPerDelta * delta;
		if (style == Style.Loop) {
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		} else if (style == Style.PingPong) {
			if (mFactor > 1f) { mFactor = 1f - (mFactor - Mathf.Floor(mFactor)); mAmountPerDelta = -mAmountPerDelta; }
			else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= Mathf.Floor(mFactor); mAmountPerDelta = -mAmountPerDelta; }
		}
		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f)) {
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			if (current != this) {
				UITweener before = current;
				current = this;
				EventDelegate.Execute(onFinished);
				current = before;
			}
		} else Sample(mFactor, false);
	}

	public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }
	public void SetOnFinished(EventDelegate del) { onFinished.Clear(); onFinished.Add(del); }

	protected virtual void OnDisable() { mStarted = false; }

	public void Sample(float factor, bool isFinished) {
		float val = Mathf.Clamp01(factor);
		if (method == Method.EaseIn) val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
		else if (method == Method.EaseOut) val = Mathf.Sin(0.5f * Mathf.PI * val);
		else if (method == Method.EaseInOut) val = val - Mathf.Sin(val * 2f * Mathf.PI) / (2f * Mathf.PI);
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
	}

	public void Play() { Play(true); }
	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }
	public virtual void Play(bool forward) {
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward) mAmountPerDelta = -mAmountPerDelta;
		if (!enabled) { enabled = true; mStarted = false; }
		if (gameObject.activeInHierarchy) Update();
	}
	public void ResetToBeginning() {
		mStarted = false;
		mFactor = (amountPerDelta < 0f) ? 1f : 0f;
		Sample(mFactor, false);
	}
	public void Toggle() {
		if (mFactor > 0f) mAmountPerDelta = -amountPerDelta;
		else mAmountPerDelta = Mathf.Abs(amountPerDelta);
		enabled = true;
	}
	public virtual void SetStartToCurrentValue() { }
	public virtual void SetEndToCurrentValue() { }
	protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenAlpha : UITweener {
	[Range(0f, 1f)] public float from = 1f;
	[Range(0f, 1f)] public float to = 1f;
	/// <summary>Drives the object's CanvasGroup when it has one, else its graphic's or sprite's colour.</summary>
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
	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }
	public override void SetStartToCurrentValue() { from = value; }
	public override void SetEndToCurrentValue() { to = value; }
}

public class TweenScale : UITweener {
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;
	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }
	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
	public override void SetStartToCurrentValue() { from = value; }
	public override void SetEndToCurrentValue() { to = value; }
}

public class TweenPosition : UITweener {
	public Vector3 from;
	public Vector3 to;
	public bool worldSpace;
	public Vector3 value {
		get { return worldSpace ? transform.position : transform.localPosition; }
		set { if (worldSpace) transform.position = value; else transform.localPosition = value; }
	}
	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
	public override void SetStartToCurrentValue() { from = value; }
	public override void SetEndToCurrentValue() { to = value; }
}

public class TweenRotation : UITweener {
	public Vector3 from;
	public Vector3 to;
	public Quaternion value { get { return transform.localRotation; } set { transform.localRotation = value; } }
	protected override void OnUpdate(float factor, bool isFinished) {
		value = Quaternion.Euler(new Vector3(Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor)));
	}
}

public class TweenColor : UITweener {
	public Color from = Color.white;
	public Color to = Color.white;
	public Color value {
		get {
			var g = GetComponent<Graphic>();
			if (g != null) return g.color;
			var sr = GetComponent<SpriteRenderer>();
			if (sr != null) return sr.color;
			var l = GetComponent<Light>();
			return l != null ? l.color : Color.white;
		}
		set {
			var g = GetComponent<Graphic>();
			if (g != null) { g.color = value; return; }
			var sr = GetComponent<SpriteRenderer>();
			if (sr != null) { sr.color = value; return; }
			var l = GetComponent<Light>();
			if (l != null) l.color = value;
		}
	}
	protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }
}

public class TweenOrthoSize : UITweener {
	public float from = 1f;
	public float to = 1f;
	public float value {
		get { var c = GetComponent<Camera>(); return c != null ? c.orthographicSize : 0; }
		set { var c = GetComponent<Camera>(); if (c != null) c.orthographicSize = value; }
	}
	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
}

public class UIRoot : MonoBehaviour {
}

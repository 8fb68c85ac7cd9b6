using UnityEngine;

/// <summary>
/// Tweens the width (sizeDelta.x) of a uGUI RectTransform, in the UITweener family.
/// </summary>
public class TweenWidthU : UITweener {
	public float from;
	public float to;

	protected override void OnUpdate(float factor, bool isFinished) {
		RectTransform rt = GetComponent<RectTransform>();
		rt.sizeDelta = new Vector2(from * (1f - factor) + to * factor, rt.sizeDelta.y);
	}
}

using UnityEngine;

/// <summary>
/// Tweens the progress of the ProgressBar it sits on (or under) from one value to another.
/// </summary>
public class TweenProg : UITweener {
	public float from = 0;
	public float to = 1;

	protected override void OnUpdate(float factor, bool isFinished) {
		ProgressBar bar = GetComponentInParent<ProgressBar>();
		if (bar != null) bar.progress = Mathf.Lerp(from, to, factor);
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extension methods the scripts share.
/// </summary>
public static class Extensions {
	public static void SetAlpha(this Graphic g, float alpha) {
		Color c = g.color;
		c.a = alpha;
		g.color = c;
	}

	/// <summary>
	/// Plays a tween forward from its start value, whatever state it was left in.
	/// </summary>
	public static void PlayFromStart(this UITweener tween) {
		tween.enabled = false;
		tween.tweenFactor = 0;
		tween.PlayForward();
	}
}

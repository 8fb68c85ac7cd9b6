/*
 * Shows a two-sprite target marker whose halves spread apart as a multiplier grows, and animates
 * the marker fading and sliding over a drop delay. SetMult stores the left and right positions,
 * and PlayAnimDropDelay later uses them as its tween destinations. StartTracking sets the sprite
 * alpha and resets the spread through SetMult(1). The isTracking flag is set only by StartTracking
 * and is cleared by Hide, PlayAnimDropDelay and OnEnable.
 */
using UnityEngine;

public class BombTarget : MonoBehaviour {
 
	public bool isTracking;

	public TweenAlpha[] twnDropDelayAlpha;

	public TweenPosition[] twnDropDelayPos;

	public SpriteRenderer[] srs;

	private Vector3 targetLeft;

	private Vector3 targetRight;

	public float mult = 1;

	public float maxMult = 3;

	void Start () {
	
	}

	void Update () {
	
	}

	/// <summary>
	/// Spreads the sprites symmetrically by (mult - 1) * 0.35 * (3 / maxMult). For example, mult 2
	/// with maxMult 3 gives x = -0.35 and +0.35, and mult 1 centres both. A mult of zero or below
	/// is treated as 1. srs needs at least two entries.
	/// </summary>
	public void SetMult(float mult) {
		if (mult <= 0) {
			mult = 1;
		}
		this.mult = mult;
		targetLeft = new Vector3(-(mult - 1) * 0.35f * (3.0f / maxMult), srs[0].transform.localPosition.y, srs[0].transform.localPosition.z);
		srs [0].transform.localPosition = targetLeft;
		targetRight = new Vector3((mult - 1) * 0.35f * (3.0f / maxMult), srs[1].transform.localPosition.y, srs[1].transform.localPosition.z);
		srs [1].transform.localPosition = targetRight;
	}

	public void StartTracking(bool visible) {
		isTracking = true;
		if (visible) {
			// Start showing
			for (int i = 0; i < twnDropDelayAlpha.Length; i++) {
				twnDropDelayAlpha [i].enabled = false;
			}
			for (int i = 0; i < srs.Length; i++) {
				Color c = srs [i].color;
				c.a = 0.25f;
				srs [i].color = c;
			}
		} else {
			for (int i = 0; i < srs.Length; i++) {
				Color c = srs [i].color;
				c.a = 0f;
				srs [i].color = c;
			}
		}
		SetMult (1);
	}

	public void Hide() {
		for (int i = 0; i < twnDropDelayAlpha.Length; i++) {
			twnDropDelayAlpha [i].PlayReverse ();
		}
		isTracking = false;
	}

	public void StopAnimDelay() {
		for (int i = 0; i < twnDropDelayAlpha.Length; i++) {
			twnDropDelayAlpha [i].enabled = false;
		}
		for (int i = 0; i < twnDropDelayPos.Length; i++) {
			twnDropDelayPos [i].enabled = false;
		}
	}

	public void PlayAnimDropDelay(float delay) {
		isTracking = false;
		for (int i = 0; i < twnDropDelayAlpha.Length; i++) {
			twnDropDelayAlpha [i].ResetToBeginning ();
			twnDropDelayAlpha [i].PlayForward ();
		}
		for (int i = 0; i < twnDropDelayPos.Length; i++) {
			// Tween 0 moves to the left position and every other tween moves to the right one,
			// both taken from the last SetMult call.
			twnDropDelayPos [i].to = (i == 0) ? targetLeft : targetRight;
			twnDropDelayPos [i].duration = delay;
			twnDropDelayPos [i].ResetToBeginning ();
			twnDropDelayPos [i].PlayForward ();
		}
	}

	/// <summary>
	/// Each time the object is enabled, the sprites start fully transparent and not tracking.
	/// </summary>
	void OnEnable() {
		for (int i = 0; i < srs.Length; i++) {
			Color c = srs [i].color;
			c.a = 0f;
			srs [i].color = c;
		}
		isTracking = false;
	}
}

using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Small helpers the scripts share.
/// </summary>
public static class Utils {
	/// <summary>
	/// Picks an index at random, each in proportion to its weight. Answers -1 when every weight is 0,
	/// so a caller with nothing to choose chooses nothing.
	/// </summary>
	public static int RollChance(float[] weights) {
		float total = 0;
		for (int i = 0; i < weights.Length; i++) total += weights[i];
		if (total <= 0) return -1;
		float roll = UnityEngine.Random.Range(0f, total);
		int last = -1;
		for (int i = 0; i < weights.Length; i++) {
			if (weights[i] <= 0) continue;
			last = i;
			if (roll < weights[i]) return i;
			roll -= weights[i];
		}
		return last;
	}

	/// <summary>The enum member at a declaration-order index.</summary>
	public static T GetEnumValueByIndex<T>(int index) {
		FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static);
		return (T)fields[index].GetValue(null);
	}

	/// <summary>The declaration-order index of an enum member.</summary>
	public static int GetEnumIndexByValue(Enum value) {
		FieldInfo[] fields = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static);
		for (int i = 0; i < fields.Length; i++) {
			if (fields[i].GetValue(null).Equals(value)) return i;
		}
		return -1;
	}

	/// <summary>-1 leaves the flag as it is, 0 sets it false, any other value true.</summary>
	public static void SetBoolByInt(ref bool flag, int value) {
		if (value == -1) return;
		flag = value != 0;
	}

	/// <summary>The nth term of a geometric series: a1 * q^(n-1).</summary>
	public static float Calc_geo_an(int n, float a1, float q) {
		return a1 * Mathf.Pow(q, n - 1);
	}

	/// <summary>
	/// The two points at distance dist on either side of from, perpendicular to the line from → to.
	/// </summary>
	public static Vector2[] CalcPerpendicularPoints2D(Vector2 from, Vector2 to, float dist) {
		Vector2 dir = (to - from).normalized;
		Vector2 perp = new Vector2(-dir.y, dir.x) * dist;
		return new Vector2[] { from + perp, from - perp };
	}

	/// <summary>Rotation about Z, in degrees, that turns the x axis from "from" toward "target".</summary>
	public static float Get2DRotationToward(Vector3 target, Vector3 from) {
		return Mathf.Atan2(target.y - from.y, target.x - from.x) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// Plays every tween together: forward or in reverse, from its start when fromStart, with its
	/// object made active when activate.
	/// </summary>
	public static void PlayTweens(UITweener[] tweens, bool forward = true, bool fromStart = true, bool activate = true) {
		foreach (UITweener tween in tweens) {
			if (activate) tween.gameObject.SetActive(true);
			if (fromStart) {
				tween.enabled = false;
				tween.tweenFactor = forward ? 0 : 1;
			}
			tween.Play(forward);
		}
	}
}

using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using LitJson;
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

	// ---- JsonData values: numbers may be stored as int, long, double or string ----

	public static float ToFloat(this JsonData data) {
		switch (data.GetJsonType()) {
			case JsonType.Int: return (int)data;
			case JsonType.Long: return (long)data;
			case JsonType.Double: return (float)(double)data;
			case JsonType.String: return ((string)data).ToFloat();
			case JsonType.Boolean: return (bool)data ? 1 : 0;
			default: return 0;
		}
	}

	/// <summary>Whole part of the value (a double is truncated).</summary>
	public static int ToInt(this JsonData data) {
		switch (data.GetJsonType()) {
			case JsonType.Int: return (int)data;
			case JsonType.Long: return (int)(long)data;
			case JsonType.Double: return (int)(double)data;
			case JsonType.String: return ((string)data).ToInt();
			case JsonType.Boolean: return (bool)data ? 1 : 0;
			default: return 0;
		}
	}

	public static bool ToBool(this JsonData data) {
		switch (data.GetJsonType()) {
			case JsonType.Boolean: return (bool)data;
			case JsonType.Int: return (int)data != 0;
			case JsonType.Long: return (long)data != 0;
			case JsonType.Double: return (double)data != 0;
			case JsonType.String: return ((string)data).ToBool();
			default: return false;
		}
	}

	public static float ToFloat(this string s) {
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	public static int ToInt(this string s) {
		return (int)double.Parse(s, CultureInfo.InvariantCulture);
	}

	public static bool ToBool(this string s) {
		return s.ToLowerInvariant() == "true" || s == "1";
	}

	public static float[] ToArrayFloat(this JsonData data) {
		float[] result = new float[data.Count];
		for (int i = 0; i < result.Length; i++) result[i] = data[i].ToFloat();
		return result;
	}

	public static string[] ToArrayString(this JsonData data) {
		string[] result = new string[data.Count];
		for (int i = 0; i < result.Length; i++) result[i] = data[i].ToString();
		return result;
	}

	public static Dictionary<string, float> ToDicFloat(this JsonData data) {
		Dictionary<string, float> result = new Dictionary<string, float>();
		foreach (DictionaryEntry entry in (IOrderedDictionary)data) {
			result.Add((string)entry.Key, ((JsonData)entry.Value).ToFloat());
		}
		return result;
	}

	/// <summary>A JSON object, even when the dictionary is empty.</summary>
	public static JsonData ToJsonData(this Dictionary<string, float> dic) {
		JsonData data = new JsonData();
		data.SetJsonType(JsonType.Object);
		foreach (KeyValuePair<string, float> pair in dic) data[pair.Key] = (double)pair.Value;
		return data;
	}

	// ---- JsonData objects: keys in the same order as data[i] ----

	public static string GetKeyByIndex(this JsonData data, int index) {
		int i = 0;
		foreach (DictionaryEntry entry in (IOrderedDictionary)data) {
			if (i == index) return (string)entry.Key;
			i++;
		}
		throw new System.ArgumentOutOfRangeException("index");
	}

	/// <summary>Position of the key, -1 when absent.</summary>
	public static int GetIndexByKey(this JsonData data, string key) {
		int i = 0;
		foreach (DictionaryEntry entry in (IOrderedDictionary)data) {
			if ((string)entry.Key == key) return i;
			i++;
		}
		return -1;
	}

	/// <summary>Whether a JSON array holds the string s.</summary>
	public static bool ContainsString(this JsonData data, string s) {
		for (int i = 0; i < data.Count; i++) {
			if (data[i] != null && data[i].IsString && (string)data[i] == s) return true;
		}
		return false;
	}

	/// <summary>
	/// A deep copy that shares nothing with the source and keeps each value's JSON type. The only
	/// caller passes false; the flag changes nothing.
	/// </summary>
	public static JsonData CloneData(this JsonData data, bool flag) {
		if (data == null) return null;
		JsonData copy;
		switch (data.GetJsonType()) {
			case JsonType.Object:
				copy = new JsonData();
				copy.SetJsonType(JsonType.Object);
				foreach (DictionaryEntry entry in (IOrderedDictionary)data) {
					copy[(string)entry.Key] = ((JsonData)entry.Value).CloneData(flag);
				}
				return copy;
			case JsonType.Array:
				copy = new JsonData();
				copy.SetJsonType(JsonType.Array);
				for (int i = 0; i < data.Count; i++) copy.Add(data[i].CloneData(flag));
				return copy;
			case JsonType.Int: return new JsonData((int)data);
			case JsonType.Long: return new JsonData((long)data);
			case JsonType.Double: return new JsonData((double)data);
			case JsonType.String: return new JsonData((string)data);
			case JsonType.Boolean: return new JsonData((bool)data);
			default: return new JsonData();
		}
	}

	/// <summary>Indented JSON text, for the debug log.</summary>
	public static string ToFormatedJson(this JsonData data) {
		JsonWriter writer = new JsonWriter();
		writer.PrettyPrint = true;
		data.ToJson(writer);
		return writer.ToString();
	}

	// ---- strings ----

	/// <summary>Whether s is one of the given values.</summary>
	public static bool In(this string s, params string[] set) {
		return System.Array.IndexOf(set, s) >= 0;
	}

	/// <summary>Whether the array holds s.</summary>
	public static bool In(this string[] set, string s) {
		return System.Array.IndexOf(set, s) >= 0;
	}

	/// <summary>"throw" → "Throw".</summary>
	public static string ToUpperFirstLetter(this string s) {
		if (s.Length == 0) return s;
		return char.ToUpper(s[0]) + s.Substring(1);
	}

	/// <summary>"WoooShiny" → "Wooo Shiny": first letter upper-cased, a space before each later capital.</summary>
	public static string ToUpperFirstLetterWithSpaces(this string s) {
		s = s.ToUpperFirstLetter();
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < s.Length; i++) {
			if (i > 0 && char.IsUpper(s[i]) && s[i - 1] != ' ') sb.Append(' ');
			sb.Append(s[i]);
		}
		return sb.ToString();
	}

	// ---- other receivers ----

	/// <summary>A random value within [r[0], r[1]].</summary>
	public static float GetRandomWithin(this float[] r) {
		return Random.Range(r[0], r[1]);
	}

	/// <summary>Resets the local position, rotation and scale to the parent's.</summary>
	public static void ZeroToParent(this Transform t, bool position = true, bool rotation = true, bool scale = true) {
		if (position) t.localPosition = Vector3.zero;
		if (rotation) t.localRotation = Quaternion.identity;
		if (scale) t.localScale = Vector3.one;
	}

	public static T GetOrAddComponent<T>(this GameObject go) where T : Component {
		T c = go.GetComponent<T>();
		if (c == null) c = go.AddComponent<T>();
		return c;
	}

	/// <summary>Makes the curve an ease-in from (0,0) to (1,1): slow at the start, fast at the end.</summary>
	public static void EaseIn(this AnimationCurve curve) {
		curve.keys = new Keyframe[] { new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 2f, 0f) };
	}

	/// <summary>Puts the elements in a random order, in place.</summary>
	public static void Shuffle<T>(this IList<T> list) {
		for (int i = list.Count - 1; i > 0; i--) {
			int j = Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}
}

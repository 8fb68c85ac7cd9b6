// Stand-ins for the effect scripts of third-party effect packs that the game's prefabs carry
// (FadeInOutShaderFloat, FadeInOutShaderColor, UVTextureAnimator), the FPS counter (FPS_CSharp) and the
// Standard Assets' SunShafts image effect. Nothing is drawn: each keeps its values and moves them on
// with time, so a test can see what the game asked of it.
using UnityEngine;

/// <summary>
/// A shader value that fades in to maxValue when the script is enabled (or Reset), and fades out to 0
/// fadeOutDelay seconds after SetupFadeOutDelay; InstantFadeOut drops it to 0 at once.
/// </summary>
public abstract class FadeInOutShader : MonoBehaviour {
	public float maxValue = 1;
	public float fadeInTime = 0.5f, fadeOutDelay = 1, fadeOutTime = 0.5f;
	/// <summary>The value given to the shader now.</summary>
	public float value;
	[System.NonSerialized] float fadeOutIn = -1;
	[System.NonSerialized] bool fadingOut;

	protected virtual void OnEnable() { Reset(); }

	public void Reset() {
		value = 0;
		fadingOut = false;
		fadeOutIn = -1;
	}

	public void SetupFadeOutDelay() { fadeOutIn = fadeOutDelay; }

	public void InstantFadeOut() {
		value = 0;
		fadingOut = true;
		fadeOutIn = -1;
	}

	protected virtual void Update() {
		if (fadeOutIn >= 0) {
			fadeOutIn -= Time.deltaTime;
			if (fadeOutIn < 0) fadingOut = true;
		}
		if (fadingOut) value = fadeOutTime > 0 ? Mathf.MoveTowards(value, 0, maxValue / fadeOutTime * Time.deltaTime) : 0;
		else value = fadeInTime > 0 ? Mathf.MoveTowards(value, maxValue, maxValue / fadeInTime * Time.deltaTime) : maxValue;
	}
}

/// <summary>Fades a float property of the effect's shader (e.g. a cut-out level).</summary>
public class FadeInOutShaderFloat : FadeInOutShader {
}

/// <summary>Fades the alpha of a colour property of the effect's shader; color carries the value as its alpha.</summary>
public class FadeInOutShaderColor : FadeInOutShader {
	public Color color = Color.white;
	protected override void Update() {
		base.Update();
		color.a = value;
	}
}

/// <summary>Steps through the frames of a texture sheet (columns × rows) at fps; Reset goes back to the first frame.</summary>
public class UVTextureAnimator : MonoBehaviour {
	public int rows = 4, columns = 4;
	public float fps = 20;
	public bool isLooping = true;
	/// <summary>The frame shown now.</summary>
	public int frame;
	[System.NonSerialized] float elapsed;

	public void Reset() {
		frame = 0;
		elapsed = 0;
	}

	void Update() {
		int count = rows * columns;
		if (count <= 0) return;
		elapsed += Time.deltaTime;
		int f = Mathf.FloorToInt(elapsed * fps);
		frame = isLooping ? f % count : Mathf.Min(f, count - 1);
	}
}

/// <summary>The on-screen FPS counter: fps holds the last frame's rate.</summary>
public class FPS_CSharp : MonoBehaviour {
	public float fps;
	void Update() { if (Time.unscaledDeltaTime > 0) fps = 1 / Time.unscaledDeltaTime; }
}

namespace UnityStandardAssets.ImageEffects {
	/// <summary>The light-shafts image effect: only turned on or off by the settings.</summary>
	public class SunShafts : MonoBehaviour { }
}

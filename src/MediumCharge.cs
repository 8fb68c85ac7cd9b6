using UnityEngine;

/// <summary>
/// The glow a character holds while charging a skill (Prefabs/Effects/Charges/&lt;skill id&gt;), one
/// per mount. BaseCharacter creates it once per skill and mount, hides the group when another skill
/// is equipped, and drives it through the charge.
/// </summary>
public class MediumCharge : MonoBehaviour {
	public BaseCharacter owner;
	public SkillData sd;
	public ParticleSystem effectMain;
	/// <summary>Played when the cast starts, just before the skill is fired (optional).</summary>
	public ParticleSystem effectPreLaunch;

	public void StartCharging() {
		gameObject.SetActive(true);
		effectMain.Play();
	}

	public void StopCharging() {
		effectMain.Stop();
		if (effectPreLaunch != null) {
			effectPreLaunch.Stop();
		}
	}

	/// <summary>
	/// The glow grows with the charge: power 1 to maxMult maps onto scale 1 to 2, as a skill's
	/// AttackBox does.
	/// </summary>
	public void SetChargeMult(float mult, float maxMult) {
		float scale = maxMult > 1 ? (mult - 1) / (maxMult - 1) + 1 : 1;
		effectMain.transform.localScale = Vector3.one * scale;
	}

	public void PlayEffectPreLaunch() {
		if (effectPreLaunch != null) {
			effectPreLaunch.Play();
		}
	}
}

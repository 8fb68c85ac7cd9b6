using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A fighter's HUD. Its owner pushes health, mana, ultimate and debuff values into the bars and
/// texts. The HUD itself keeps the trails behind the HP and MP bars: FadeHP/FadeMP mark the ratio a
/// bar had before a loss, and the trail then drains down to the bar.
/// </summary>
public class CharHud : MonoBehaviour {
	public BaseCharacter owner;
	public Image imgAvatar;

	public ProgressBar progHP;
	public ProgressBar progMP;
	public ProgressBar progUltimate;
	public ProgressBar progDebuff;
	public Text txtHP;
	public Text txtDebuff;
	public TweenAlpha twnAlpha_debuff;

	// The trails behind the HP and MP bars.
	public Image imgHPFade;
	public Image imgMPFade;
	public float fadeDelay = 0.3f;   // seconds a trail holds before draining
	public float fadeSpeed = 0.5f;   // bar fraction drained per second

	// Ultimate ready / true form.
	public Image effectUltiReady;
	public CanvasGroup cg_title;
	public Outline ol_title;
	public Text txtTitle;
	public TweenAlpha twnAlpha_title;

	public TweenAlpha twnAlpha_manaWarning;
	public TweenAlpha twnAlpha_manaWarningT;

	// Cooldown icons (the icon and its fill); a HUD may have none.
	public Image imgDashCD;
	public Image imgDashCD1;
	public Image imgShieldCD;
	public Image imgShieldCD1;

	public ListBase listBoosters;
	public GameObject[] scoreMarks;
	public GameObject[] scoreMarksBG;

	float hpFadeWait;
	float mpFadeWait;

	void Update() {
		Drain(imgHPFade, progHP, ref hpFadeWait);
		Drain(imgMPFade, progMP, ref mpFadeWait);
	}

	void Drain(Image trail, ProgressBar bar, ref float wait) {
		if (trail.fillAmount <= bar.progress) {
			// A gain shows at once.
			trail.fillAmount = bar.progress;
		} else if (wait > 0) {
			wait -= Time.deltaTime;
		} else {
			trail.fillAmount = Mathf.MoveTowards(trail.fillAmount, bar.progress, fadeSpeed * Time.deltaTime);
		}
	}

	/// <summary>
	/// Called before a hit lowers the health: the trail starts from the ratio before it. Hits in
	/// quick succession keep the highest trail.
	/// </summary>
	public void FadeHP(float ratioBefore) {
		imgHPFade.fillAmount = Mathf.Max(imgHPFade.fillAmount, ratioBefore);
		hpFadeWait = fadeDelay;
	}

	/// <summary>
	/// Like FadeHP for mana. Without the delay the trail drains at once.
	/// </summary>
	public void FadeMP(float ratioBefore, bool isDelayed = true) {
		imgMPFade.fillAmount = Mathf.Max(imgMPFade.fillAmount, ratioBefore);
		mpFadeWait = isDelayed ? fadeDelay : 0;
	}

	/// <summary>
	/// The ultimate bar glows once it is full: plays the ready effect's tweens.
	/// </summary>
	public void UGlow() {
		Utils.PlayTweens(effectUltiReady.GetComponentsInChildren<UITweener>(true));
	}

	/// <summary>
	/// Back to the start of a round: full bars, empty ultimate and debuff, no title, cooldowns
	/// ready. The score marks are kept.
	/// </summary>
	public void ResetAll() {
		progHP.progress = 1;
		progMP.progress = 1;
		imgHPFade.fillAmount = 1;
		imgMPFade.fillAmount = 1;
		hpFadeWait = mpFadeWait = 0;

		progUltimate.progress = 0;
		effectUltiReady.gameObject.SetActive(false);
		twnAlpha_title.enabled = false;
		cg_title.alpha = 0;

		progDebuff.progress = 0;
		txtDebuff.text = string.Empty;

		if (imgDashCD != null) {
			imgDashCD.SetAlpha(1);
			imgDashCD1.fillAmount = 0;
		}
		if (imgShieldCD != null) {
			imgShieldCD.SetAlpha(1);
			imgShieldCD1.fillAmount = 0;
		}
	}
}

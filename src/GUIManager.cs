using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu scene's UI manager: the stack of open forms, the gold/RP/energy labels, the camera zoom
/// onto a form, and the flags the fight scene leaves for the menu. In the fight scene there is none
/// (instance is null).
/// </summary>
public class GUIManager : BaseGameObject {
	public static GUIManager instance;

	// Hand-over flags set elsewhere (the fight, ConfigManager) and read by the next menu scene.
	public static bool isJustDefeatedGalaxyNode;
	public static bool isReturningFromGalaxy;
	public static bool isReturningFromIngame;
	public static string lastFormName;          // the form to open on return ("PopUpEnergy", "FormStats")
	public static string leveledUpHeroId;
	public static int newHeroSlotIndex = -1;    // -1 = no slot newly unlocked
	public static int newItemSlotIndex = -1;
	public static string newSystemUnlockId;
	public static string systemBossDebuffed;    // star system ids
	public static string systemBossWeakened;

	// The open forms, topmost last (FormBase.Open/Close keep it).
	public List<FormBase> formStack = new List<FormBase>();
	public SimpleTooltip sTooltip;

	// The menu's forms and pop-ups.
	public FormLottery formLottery;
	public FormGift formGift;
	public FormGold formGold;
	public FormGold formDiamond;        // the diamond shop: a FormGold whose packs open popUpDiamond
	public FormStats formStats;
	public FormEquip formEquip;
	public FormGalaxy formGalaxy;
	public FormVersus formVersus;
	public PopUpMisc popUpMisc;
	public PopUpUnlock popUpUnlock;
	public PopUpGift popUpGift;
	public PopUpUpgrade popUpUpgrade;
	public PopUpGold popUpGold;
	public PopUpDiamond popUpDiamond;
	public PopUpEquip popUpEquip;
	public PopUpEnergy popUpEnergy;
	public ButtonGift btnGift;

	// The menu's heroes, its start button (and the label sprite PopUpPreFight swaps in), the
	// top bar's gold button.
	public GameObject chars;
	public Button btnStart;
	public Image imgBtnStartText;
	public Sprite spriteBtnFight;
	public GameObject btnGold;

	// The settings form and its toggles: music, sound effects, HD (HD takes effect on the next start).
	public FormSettings formSettings;
	public Toggle tBGM;
	public Toggle tSFX;
	public Toggle tHD;

	public Color colorMaxStat;
	public Color colorUpgradeMax;
	public Color colorUpgradeNormal;

	// The label RefreshGold writes, and every gold label of the menu (a form may point txtGold at
	// its own, as FormGold does with txtGolds[3]).
	public Text txtGold;
	public Text[] txtGolds;
	public Text txtPowerRating;
	public Text txtDiamond;
	public Text txtRep;
	public Text txtEnergy;
	// A short notice that fades out (its TweenAlpha) when a hero levels up.
	public Text txtLevelUp;

	// The menu camera's tweens, used by ZoomTo.
	public TweenPosition twnPos_cam;
	public TweenOrthoSize twnOSize_cam;

	protected override void Awake() {
		base.Awake();
		instance = this;
	}

	protected override void Start() {
		base.Start();
		RefreshGold();
		RefreshRep();
		RefreshEnergy();
		UpdatePowerRating();

		// Back from a galaxy fight: the galaxy on its planet.
		if (isReturningFromIngame && isReturningFromGalaxy) formGalaxy.OpenAfterFight(isJustDefeatedGalaxyNode);
		isReturningFromIngame = isReturningFromGalaxy = isJustDefeatedGalaxyNode = false;

		// The form the fight asked for (the scoreboard's Upgrade, NOT ENOUGH ENERGY).
		if (lastFormName == "PopUpEnergy") popUpEnergy.Open();
		else if (lastFormName == "FormStats") formStats.Open();
		lastFormName = null;

		ShowNews();
	}

	/// <summary>
	/// What the fight or the save's update unlocked or changed, a line each in the message box;
	/// each is told once.
	/// </summary>
	void ShowNews() {
		string news = string.Empty;
		if (!string.IsNullOrEmpty(newSystemUnlockId)) news += "\nStar system <color=yellow>" + newSystemUnlockId + "</color> is unlocked.";
		if (newHeroSlotIndex >= 0) news += "\nHero slot " + (newHeroSlotIndex + 1) + " of your team is open.";
		if (newItemSlotIndex >= 0) news += "\nEmblem slot " + (newItemSlotIndex + 1) + " is open.";
		if (!string.IsNullOrEmpty(systemBossDebuffed)) news += "\nEvery planet boss of " + systemBossDebuffed + " is killed: its system boss has lost its strength.";
		if (!string.IsNullOrEmpty(systemBossWeakened)) news += "\nEvery planet of " + systemBossWeakened + " is conquered: its system boss is weakened.";
		if (ConfigManager.isQueuedV20Message) news += "\nThe upgrades have changed: yours are reset and their gold refunded.";
		if (news != string.Empty) popUpMisc.ShowPopUp("NEWS", news.Substring(1), null, true);
		newSystemUnlockId = systemBossDebuffed = systemBossWeakened = null;
		newHeroSlotIndex = newItemSlotIndex = -1;
		ConfigManager.isQueuedV20Message = false;
	}

	/// <summary>
	/// Makes every button under root play the click sound. Static, since the fight scene's UI uses
	/// it too.
	/// </summary>
	public static void AttachUIAudio(GameObject root) {
		foreach (Button btn in root.GetComponentsInChildren<Button>(true)) {
			btn.onClick.AddListener(PlayClickSound);
		}
	}

	static void PlayClickSound() {
		AudioManager.instance.Play(AudioManager.instance.acClick);
	}

	/// <summary>
	/// Gold and diamonds share this refresh (AddDiamond calls it too).
	/// </summary>
	public void RefreshGold() {
		string gold = ConfigManager.DATA_GAMESAVE["gold"].ToInt().ToString();
		foreach (Text t in txtGolds) t.text = gold;
		txtGold.text = gold;
		txtDiamond.text = ConfigManager.DATA_GAMESAVE["diamond"].ToInt().ToString();
	}

	public void RefreshRep() {
		txtRep.text = ConfigManager.DATA_GAMESAVE["rep"].ToInt().ToString();
	}

	/// <summary>
	/// Whole units of energy out of the max, e.g. "12/50".
	/// </summary>
	public void RefreshEnergy() {
		txtEnergy.text = Mathf.FloorToInt(ConfigManager.currentEnergy) + "/" + Mathf.FloorToInt(ConfigManager.maxEnergy);
	}

	/// <summary>
	/// Names the hero in leveledUpHeroId. ConfigManager.AddExp calls this before it stores the new
	/// exp, so the message does not show the level number.
	/// </summary>
	public void ShowLevelUpMessage() {
		txtLevelUp.text = ConfigManager.CONFIG_CHARACTERS[leveledUpHeroId]["name"].ToString().ToUpper() + " LEVEL UP!";
		txtLevelUp.gameObject.SetActive(true);
		txtLevelUp.GetComponent<TweenAlpha>().PlayFromStart();
	}

	/// <summary>
	/// Moves the menu camera onto the centre of rect and zooms until the whole rect fits the view.
	/// </summary>
	public void ZoomTo(RectTransform rect, float duration) {
		Camera cam = twnOSize_cam.GetComponent<Camera>();
		Vector3 centre = rect.TransformPoint(rect.rect.center);
		Vector2 size = Vector2.Scale(rect.rect.size, rect.lossyScale);

		twnPos_cam.worldSpace = true;
		twnPos_cam.from = cam.transform.position;
		twnPos_cam.to = new Vector3(centre.x, centre.y, cam.transform.position.z);
		twnPos_cam.duration = duration;
		twnPos_cam.ResetToBeginning();
		twnPos_cam.PlayForward();

		twnOSize_cam.from = cam.orthographicSize;
		twnOSize_cam.to = Mathf.Max(size.y / 2f, size.x / 2f / cam.aspect);
		twnOSize_cam.duration = duration;
		twnOSize_cam.ResetToBeginning();
		twnOSize_cam.PlayForward();
	}

	/// <summary>Shows or hides the menu's heroes (a full-screen form hides them).</summary>
	public void ShowChars(bool isShown) {
		chars.SetActive(isShown);
	}

	public void DisableStartButton() {
		btnStart.interactable = false;
	}

	public void EnableStartButton() {
		btnStart.interactable = true;
	}

	/// <summary>The top bar's gold button, hidden while a shop is open.</summary>
	public void ShowBtnGold(bool isShown) {
		btnGold.SetActive(isShown);
	}

	/// <summary>The current hero's power rating (ConfigManager.charId).</summary>
	public void UpdatePowerRating() {
		txtPowerRating.text = ConfigManager.GetPowerRating(ConfigManager.charId).ToString();
	}

	public void ShowSimpleTooltip(string text, Vector3 worldPos) {
		sTooltip.Show(text, worldPos);
	}

	/// <summary>Keys (and presses) are ignored while disabled, e.g. while a gift box opens.</summary>
	public void DisableKeys(bool isDisabled) {
		InputManager.isKeysEnabled = !isDisabled;
	}

	/// <summary>The settings form, its toggles showing the saved settings.</summary>
	public void OpenFormSettings() {
		tBGM.isOn = ConfigManager.SETTING_BGM;
		tSFX.isOn = ConfigManager.SETTING_SFX;
		tHD.isOn = ConfigManager.SETTING_HD;
		formSettings.Open();
	}

	public void OnToggleBGM(bool isOn) {
		ConfigManager.SETTING_BGM = isOn;
		ConfigManager.SetBGM(isOn);
	}

	public void OnToggleSFX(bool isOn) {
		ConfigManager.SETTING_SFX = isOn;
		ConfigManager.SetSFX(isOn);
	}

	public void OnToggleHD(bool isOn) {
		ConfigManager.SETTING_HD = isOn;
	}

	public void OpenFormVersus() {
		formVersus.Open();
	}

	/// <summary>
	/// Escape closes the topmost open form. The forms get the key first (InputManager), so this
	/// only acts on a form that let it through.
	/// </summary>
	public override bool ProcessKey(KeyCode key) {
		if (key == KeyCode.Escape && formStack.Count > 0) {
			formStack[formStack.Count - 1].Close();
			return true;
		}
		return base.ProcessKey(key);
	}
}

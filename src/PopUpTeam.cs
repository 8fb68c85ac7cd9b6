using UnityEngine;
using UnityEngine.UI;
using LitJson;

/// <summary>
/// The galaxy's team screen for one hero (ConfigManager.baseHeroIds[formGalaxy.selectedHeroIndex]):
/// its level, its stat upgrades paid with gold and rep (ListItemUpgrade's galaxy path: a row's first
/// click opens its upgrade, the second applies it), and the team's emblem slots
/// (equipped.equipSlots). An emblem won but in no slot goes to a free slot; with none free, the slots
/// light up (itemSelectBGs) and the one chosen is offered for replacement (PopUpReplaceItem); with
/// none waiting, a slot clicked puts its emblem on the hero.
/// </summary>
public class PopUpTeam : PopUpBase {
	public int heroLevel;
	public Text txtName;
	public Text txtLevel;
	public ListBase listUpgrades;

	// The team screen's tabs: 0 the emblem slots, 1 the stat upgrades.
	public GameObject[] tabs;
	public Image[] imgSlots;
	public GameObject[] itemSelectBGs;
	// An emblem won that no slot holds yet, or null.
	public string newEmblemId;
	public Image imgNewEmblem;
	public PopUpReplaceItem popUpReplaceItem;

	int _selectedUpgradeIndex = -1;

	/// <summary>The stat row whose upgrade is open (-1: none); opening one closes the others.</summary>
	public int selectedUpgradeIndex {
		get { return _selectedUpgradeIndex; }
		set {
			_selectedUpgradeIndex = value;
			for (int i = 0; i < listUpgrades.items.Count; i++) {
				ListItemUpgrade row = (ListItemUpgrade)listUpgrades.items[i];
				if (i == value) row.OpenUpgrade();
				else if (row.isUpgradeOpened) row.CloseUpgrade();
			}
		}
	}

	public override void Open() {
		base.Open();
		Refresh();
	}

	public void Refresh() {
		string heroId = ConfigManager.baseHeroIds[GUIManager.instance.formGalaxy.selectedHeroIndex];
		heroLevel = (int)ConfigManager.GetHeroLevel(heroId);
		txtName.text = ConfigManager.CONFIG_CHARACTERS[heroId]["name"].ToString().ToUpper();
		txtLevel.text = "LEVEL " + heroLevel;

		JsonData rows = JsonMapper.ToObject("[]");
		for (int i = 0; i < ConfigManager.CONFIG_Upgrades.Count; i++) rows.Add(GetItemDataAt(i));
		listUpgrades.RenderList(rows);
		for (int i = 0; i < listUpgrades.items.Count; i++) ((ListItemUpgrade)listUpgrades.items[i]).index = i;
		_selectedUpgradeIndex = -1;

		JsonData equipped = ConfigManager.DATA_GAMESAVE["equipped"];
		newEmblemId = null;
		for (int i = 0; i < equipped["emblems"].Count; i++) {
			string id = equipped["emblems"].GetKeyByIndex(i);
			if (equipped["emblems"][i].ToInt() > 0 && !equipped["equipSlots"].ContainsString(id)) {
				newEmblemId = id;
				break;
			}
		}
		if (newEmblemId != null) {
			for (int i = 0; i < equipped["equipSlots"].Count; i++) {
				if (equipped["equipSlots"][i].ToString() == string.Empty) {
					equipped["equipSlots"][i] = newEmblemId;
					newEmblemId = null;
					ConfigManager.SaveGame();
					break;
				}
			}
		}

		for (int i = 0; i < imgSlots.Length; i++) {
			string id = equipped["equipSlots"][i].ToString();
			bool hasEmblem = !id.In(string.Empty, "LOCKED");
			imgSlots[i].sprite = hasEmblem ? Resources.Load<Sprite>("Prefabs/GUI/Equip/Emblem/" + id) : null;
			// With every slot taken, the slots holding an emblem can take the new one.
			itemSelectBGs[i].SetActive(newEmblemId != null && hasEmblem);
		}
		imgNewEmblem.gameObject.SetActive(newEmblemId != null);
		if (newEmblemId != null) imgNewEmblem.sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Emblem/" + newEmblemId);
	}

	/// <summary>
	/// An emblem slot clicked: while a new emblem waits and this slot is lit, asks whether the new
	/// emblem replaces this slot's; with none waiting, the shown hero wears this slot's emblem.
	/// </summary>
	public void OnClickSlot(int index) {
		string slotEmblemId = ConfigManager.DATA_GAMESAVE["equipped"]["equipSlots"][index].ToString();
		if (newEmblemId == null && !slotEmblemId.In(string.Empty, "LOCKED")) Wear(slotEmblemId);
		if (newEmblemId == null || !itemSelectBGs[index].activeSelf) return;
		popUpReplaceItem.emblemId = newEmblemId;
		popUpReplaceItem.emblemIdOld = ConfigManager.DATA_GAMESAVE["equipped"]["equipSlots"][index].ToString();
		popUpReplaceItem.indexOld = index;
		popUpReplaceItem.Open();
	}

	/// <summary>The shown hero wears the emblem, and no other hero does any more (saved).</summary>
	void Wear(string emblemId) {
		JsonData bosses = ConfigManager.DATA_GAMESAVE["bosses"];
		for (int i = 0; i < bosses.Count; i++) {
			if (bosses[i]["emblem"].ToString() == emblemId) bosses[i]["emblem"] = string.Empty;
		}
		bosses[ConfigManager.baseHeroIds[GUIManager.instance.formGalaxy.selectedHeroIndex]]["emblem"] = emblemId;
		ConfigManager.SaveGame();
		GUIManager.instance.formGalaxy.RefreshHeroSlots();
	}

	/// <summary>Shows tab 0 (the emblem slots) or 1 (the stat upgrades).</summary>
	public void OnClickTeamEquip(int tab) {
		for (int i = 0; i < tabs.Length; i++) tabs[i].SetActive(i == tab);
	}

	/// <summary>The new emblem took the slot (PopUpReplaceItem saved it and refreshed this screen).</summary>
	public void OnClickAcceptReplace() {
		AudioManager.instance.OnUpgrade(1);
	}

	/// <summary>The new emblem was thrown away (PopUpReplaceItem saved it and refreshed this screen).</summary>
	public void OnClickCancelReplace() {
		AudioManager.instance.OnUpgrade(0);
	}

	/// <summary>The row of upgrade i for the hero chosen on the galaxy's team slots.</summary>
	public JsonData GetItemDataAt(int index) {
		return FormStats.GetUpgradeData(ConfigManager.baseHeroIds[GUIManager.instance.formGalaxy.selectedHeroIndex], index);
	}
}

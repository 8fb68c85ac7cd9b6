/*
 * Renders one stat-upgrade row from JSON item data and handles buying that stat's next level for
 * the selected hero. RenderItem fills the texts and icons, sets the level pips, and treats a gold
 * price of zero as the maxed state. ApplyUpgrade checks gold, reputation and hero level against
 * the save data. It then writes the new level, re-renders from the team popup's data at index,
 * spends the currency and saves. OnClick chooses between three paths: applying the upgrade,
 * selecting this row, or opening the separate upgrade popup, whose item uses Bling to pulse the
 * next pip.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class ListItemUpgrade : ListItem {
	public Button btnUpgrade;
	public Color upgradeValColor;
	public Color upgradeTextColor;
	public Color upgradeButtonColor;

	public GrowingGlow gGlow;
	public TweenColor twnColor_gold;
	public TweenColor twnColor_rep;
	public TweenAlpha twnAlpha_content;

	public bool isUpgradeOpened = false;
	public TweenPosition twnPos_upgrade;

	public Text txtRep;

	public Text txtRank;
	public Image imgRank;
	public Text txtTotal;
	public GameObject goldObj;
	public Image icon;
	public Text txtDesc;
	public Text txtPlus;
	public Text txtGold;

	public TweenAlpha[] twnAlpha_levels;

	public float minAlpha = 0.2f;

	/// <summary>
	/// Position of this row in the team popup's list; used to refetch fresh item data after an
	/// upgrade and stored as selectedUpgradeIndex when the row is selected.
	/// </summary>
	public int index = -1;

	/// <summary>
	/// Pip currently switched to PingPong by Bling, or -1 for none; PlayAnimLevels switches it back
	/// to Once before redrawing.
	/// </summary>
	private int blingIndex = -1;

	public override void RenderItem (JsonData _itemData)
	{
		base.RenderItem (_itemData);

		if (txtDesc != null){
			txtDesc.text = itemData["desc"].ToString();
		}

		if (txtTotal != null){
			txtTotal.text = itemData["total"].ToString();
		}

		// A gold cost of exactly zero marks the stat as maxed, which drives the MAX label, the
		// colours and the disabled button below.
		bool _isMax = itemData["gold"].ToFloat() == 0;

		if (txtPlus != null) {
			txtPlus.text = _isMax ? "MAX" : "UPGRADE";
			txtPlus.color = _isMax ? GUIManager.instance.colorMaxStat : upgradeButtonColor;
		}

		if (txtGold != null) {
			txtGold.text = itemData["gold"].ToString();
		}

		if (txtRep != null) {
			txtRep.text = itemData["rep"].ToString();
		}

		if (twnAlpha_levels != null) {
			PlayAnimLevels(itemData["level"].ToInt());
		}

		if (icon != null) {
			icon.sprite = Resources.Load<Sprite>("Prefabs/GUI/Stats/" + itemData["id"].ToString());
		}

		if (imgRank != null) {
			imgRank.sprite = Resources.Load<Sprite>("Prefabs/GUI/Shared/DifIcon" + itemData["rank"].ToString());
		}

		if (txtRank != null) {
			txtRank.text = itemData["rank"].ToString();

			txtRank.color = _isMax ? GUIManager.instance.colorMaxStat : upgradeTextColor;

			// The button's state is only updated inside this branch, so it changes only when
			// txtRank is assigned.
			btnUpgrade.interactable = !_isMax;
			btnUpgrade.image.SetAlpha(_isMax ? 0.25f : 0.75f);
		}
	}

	public void PlayAnimLevels(int level) {
		if (twnAlpha_levels != null) {
			// Pips lit equals the level within its group of ten: level 23 lights 3 and level 49
			// lights 9. Level 40 lights 0. Any level of 50 or more lights all 10 in the max
			// colour.
			if (level < 50) {
				level = level % 10;
			} else {
				level = 10;
			}

			// Stops the previously pulsing pip from ping-ponging forever before every pip is
			// reset.
			if (blingIndex >= 0) {
				twnAlpha_levels[blingIndex].style = UITweener.Style.Once;
				blingIndex = -1;
			}

			for (int i=0; i<twnAlpha_levels.Length; i++) {
				twnAlpha_levels[i].ResetToBeginning();
				
				Color _c = twnAlpha_levels[i].GetComponent<Image>().color;

				if (level == 10) {
					_c.r = GUIManager.instance.colorUpgradeMax.r;
					_c.g = GUIManager.instance.colorUpgradeMax.g;
					_c.b = GUIManager.instance.colorUpgradeMax.b;
				}
				else {
					_c.r = GUIManager.instance.colorUpgradeNormal.r;
					_c.g = GUIManager.instance.colorUpgradeNormal.g;
					_c.b = GUIManager.instance.colorUpgradeNormal.b;
				}

				// Every pip starts dim at alpha 0.2 with only its RGB changed. Pips below the
				// level fade in, and the rest have their tween disabled so they stay dim.
				_c.a = 0.2f;
				twnAlpha_levels[i].GetComponent<Image>().color = _c;

				if (i < level){
					twnAlpha_levels[i].PlayForward();
				}
				else {
					twnAlpha_levels[i].enabled = false;
				}
			}
		}
	}

	public void ApplyUpgrade() {
		// Costs are parsed back from the texts RenderItem wrote, so RenderItem must have run with
		// txtGold and txtRep assigned.
		float _gold = float.Parse(txtGold.text);
		float _rep = float.Parse(txtRep.text);
		string _heroId = ConfigManager.baseHeroIds[GUIManager.instance.formGalaxy.selectedHeroIndex];
		string _id = itemData["id"].ToString();
		// Target level is the saved level of this stat for the hero chosen in the galaxy form,
		// plus one.
		int _nuLevel = ConfigManager.DATA_GAMESAVE["bosses"][_heroId]["upgrades"][_id].ToInt() + 1;

		// Hero requirement uses integer division: next level 25 needs hero level 2, and levels 1
		// to 9 need 0.
		if (ConfigManager.DATA_GAMESAVE["gold"].ToFloat() >= _gold && ConfigManager.DATA_GAMESAVE["rep"].ToFloat() >= _rep && GUIManager.instance.formGalaxy.popUpTeam.heroLevel >= (_nuLevel / 10)) {
			// A target above 50 returns here, before any currency is spent or the game is saved.
			if (_nuLevel <= 50) {
				ConfigManager.DATA_GAMESAVE["bosses"][_heroId]["upgrades"][_id] = _nuLevel;

				GUIManager.instance.UpdatePowerRating();
				GPSManager.Instance.PutPowerRating ();
				GUIManager.instance.formGalaxy.txtPowerRating.text = ConfigManager.GetPowerRating(ConfigManager.baseHeroIds[GUIManager.instance.formGalaxy.selectedHeroIndex]).ToString();
				
				if (_nuLevel == 50) {
					GPSManager.Instance.UnLockAchievement(Achievement.achievementMaxedOut);

					bool _isAllMax = true;
					// Scans the hero's upgrades by position; the second achievement unlocks only
					// when none is below 50.
					for (int i=0; i<ConfigManager.DATA_GAMESAVE["bosses"][_heroId]["upgrades"].Count; i++) {
						if (ConfigManager.DATA_GAMESAVE["bosses"][_heroId]["upgrades"][i].ToInt() < 50) {
							_isAllMax = false;
							break;
						}
					}

					if (_isAllMax == true) {
						GPSManager.Instance.UnLockAchievement(Achievement.achievementArmedToTheTeeth);
					}
				}
			} else {
				return;
			}
			
			// Re-renders from the popup's refreshed data so costs, labels and pips reflect the new
			// level.
			RenderItem(GUIManager.instance.formGalaxy.popUpTeam.GetItemDataAt(index));

			AudioManager.instance.OnUpgrade(_nuLevel == 50 ? 2 : 1);
			Singleton<GoogleAnalyticManager>.Instance.ReportEvent(EventCategory.UpgradeStat, "stat: " + _id + "; level: " + _nuLevel);
			GPSManager.Instance.UnLockAchievement(Achievement.achievementUpgraded);

			// Reaching a multiple of ten, such as 10 or 20, plays the rank glow.
			if (_nuLevel % 10 == 0){
				PlayGlowRank();
			}

			// Currency is taken after the new level is written, and SaveGame then persists both.
			ConfigManager.AddGold(-_gold, false);
			ConfigManager.AddRep(-_rep, false);
			ConfigManager.SaveGame();

			GUIManager.instance.formGalaxy.popUpTeam.selectedUpgradeIndex = -1;
		} else {
			AudioManager.instance.OnError();
			
			// Each failed condition gives its own cue, so several can show at once.
			if (ConfigManager.DATA_GAMESAVE["gold"].ToFloat() < _gold) {
				twnColor_gold.PlayFromStart();
			}

			if (ConfigManager.DATA_GAMESAVE["rep"].ToFloat() < _rep) {
				twnColor_rep.PlayFromStart();
			}

			if (GUIManager.instance.formGalaxy.popUpTeam.heroLevel < (_nuLevel / 10)) {
				GUIManager.instance.popUpMisc.ShowPopUp("HIGHER LEVEL REQUIRED", "Level " + (_nuLevel / 10) + " hero is required.", null, true, 0.4f);
			}
		}
	}

	public void PlayGlowRank() {
		// Searches inactive children too, and caches the result for later calls.
		if (gGlow == null) {
			gGlow = GetComponentInChildren<GrowingGlow>(true);
		}
		
		gGlow.Play();
	}

	public void CloseUpgrade() {
		twnPos_upgrade.PlayReverse();
		twnAlpha_content.PlayReverse();
		isUpgradeOpened = false;

		// Decides between upgrade and max state from the "incr" text, not from the gold price
		// RenderItem uses.
		if (itemData["incr"].ToString() != "MAX") {
			txtPlus.text = "UPGRADE";
			txtPlus.color = upgradeButtonColor;
			btnUpgrade.image.SetAlpha(0.75f);
		} else {
			txtPlus.color = GUIManager.instance.colorMaxStat;
		}
	}

	public void OpenUpgrade() {
		twnPos_upgrade.PlayForward();
		twnAlpha_content.PlayForward();
		// While open, the label shows the increment and the button is dimmed; the next OnClick on
		// this row then calls ApplyUpgrade.
		isUpgradeOpened = true;

		// incr
		txtPlus.text = itemData["incr"].ToString() + " ";
		txtPlus.color = upgradeTextColor;
		btnUpgrade.image.SetAlpha(0.25f);

		if (itemData["id"].ToString() == "Spell") {
			GUIManager.instance.ShowSimpleTooltip("More powerful spell = higher <color=#00ffff>mana cost</color>", transform.position + Vector3.right * 30f);
		}
	}

	public void OnClick() {
		// With the galaxy form open, the first click selects this row and a click while the
		// upgrade panel is open applies it.
		if (GUIManager.instance.formGalaxy.isOpened) {
			// form open
			if (isUpgradeOpened) {
				ApplyUpgrade();
			} else {
				GUIManager.instance.formGalaxy.popUpTeam.selectedUpgradeIndex = index;
			}
		} else {
			// form NOT open
			GUIManager.instance.popUpUpgrade.Open();
			GUIManager.instance.popUpUpgrade.item.RenderItem(itemData);

			string _id = itemData["id"].ToString();
			// This path reads the level for ConfigManager.charId rather than for the galaxy form's
			// selected hero.
			int _level = ConfigManager.DATA_GAMESAVE["bosses"][ConfigManager.charId]["upgrades"][_id].ToInt();
			if (_level < 50) {
				// Pulses the pip for the next level within its group: at level 23 it pulses pip
				// index 3.
				GUIManager.instance.popUpUpgrade.item.Bling(_level % 10);

				GUIManager.instance.popUpUpgrade.singleButtonObj.SetActive(false);
				GUIManager.instance.popUpUpgrade.btnNo.gameObject.SetActive(true);
				GUIManager.instance.popUpUpgrade.btnYes.gameObject.SetActive(true);

				int _index = ConfigManager.CONFIG_Upgrades.GetIndexByKey(_id);

				GUIManager.instance.popUpUpgrade.RefreshChance(_index);
			} else {
				GUIManager.instance.popUpUpgrade.singleButtonObj.gameObject.SetActive(true);
				GUIManager.instance.popUpUpgrade.btnNo.gameObject.SetActive(false);
				GUIManager.instance.popUpUpgrade.btnYes.gameObject.SetActive(false);

				// A maxed stat shows only the single button and passes -1 to RefreshChance.
				GUIManager.instance.popUpUpgrade.RefreshChance(-1);
			}
		}

		
	}

	/// <summary>
	/// index must be a valid position in twnAlpha_levels; it is remembered so PlayAnimLevels can
	/// stop the pulse later.
	/// </summary>
	public void Bling(int index)
	{
		blingIndex = index;
		twnAlpha_levels[index].style = UITweener.Style.PingPong;
		twnAlpha_levels[index].PlayForward();
	}
}

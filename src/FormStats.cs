using UnityEngine;
using LitJson;

/// <summary>
/// The current hero's stat upgrades (ConfigManager.charId): one ListItemUpgrade row per upgrade of
/// the Upgrades config, in its order. A row's click opens PopUpUpgrade, which upgrades with a
/// chance and refreshes the row through GetItemDataAt.
/// </summary>
public class FormStats : FormBase {
	public ListBase list;

	public override void Open() {
		base.Open();
		GUIManager.instance.ZoomTo(zoomRect, 0.2f);

		JsonData data = JsonMapper.ToObject("[]");
		for (int i = 0; i < ConfigManager.CONFIG_Upgrades.Count; i++) {
			data.Add(GetItemDataAt(i));
		}
		list.RenderList(data);
	}

	public override void Close() {
		base.Close();
		gameObject.SetActive(false);
	}

	public JsonData GetItemDataAt(int index) {
		return GetUpgradeData(ConfigManager.charId, index);
	}

	/// <summary>
	/// The row of upgrade i for a hero: the next level costs baseUpgradePrice *
	/// upgradePriceRate^level gold (as GetTotalGoldUpgraded adds them up) and repPerGoldUpgrade of
	/// that in rep, succeeds with upgradeSuccessChance[level / 10], and adds incr; at
	/// maxUpgradeLevel the gold is 0 and incr "MAX".
	/// </summary>
	public static JsonData GetUpgradeData(string heroId, int index) {
		string id = ConfigManager.CONFIG_Upgrades.GetKeyByIndex(index);
		int level = ConfigManager.DATA_GAMESAVE["bosses"][heroId]["upgrades"][id].ToInt();
		bool isMax = level >= ConfigManager.maxUpgradeLevel;
		int gold = isMax ? 0 : Mathf.RoundToInt(Utils.Calc_geo_an(level + 1, ConfigManager.baseUpgradePrice, ConfigManager.upgradePriceRate));
		float total = ConfigManager.GetUpgradeAmount(id, level);

		JsonData item = new JsonData();
		item["id"] = id;
		item["label"] = ConfigManager.CONFIG_Upgrades[id]["name"].ToString().ToUpper();
		item["value"] = level.ToString();
		item["desc"] = ConfigManager.CONFIG_Upgrades[id]["desc"].ToString();
		item["total"] = total.ToString();
		item["gold"] = gold;
		item["rep"] = Mathf.RoundToInt(gold * ConfigManager.repPerGoldUpgrade);
		item["level"] = level;
		item["rank"] = level / 10;
		item["incr"] = isMax ? "MAX" : "+" + Mathf.Round((ConfigManager.GetUpgradeAmount(id, level + 1) - total) * 1000f) / 1000f;
		item["chance"] = isMax ? 0.0 : (double)ConfigManager.upgradeSuccessChance[level / 10];
		return item;
	}
}

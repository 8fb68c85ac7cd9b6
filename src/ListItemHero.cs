using UnityEngine;
using LitJson;

/// <summary>
/// A hero's row ({id, label: the hero's name, value}): in the versus form its click chooses the
/// hero to fight, in the galaxy the hero to join the team's empty slot.
/// </summary>
public class ListItemHero : ListItem {
	public static JsonData GetData(string heroId, string value) {
		JsonData row = new JsonData();
		row["id"] = heroId;
		row["label"] = ConfigManager.CONFIG_CHARACTERS[heroId]["name"].ToString().ToUpper();
		row["value"] = value;
		return row;
	}

	public void OnClick() {
		if (GetComponentInParent<FormVersus>() != null) GUIManager.instance.formVersus.OnChooseHero(itemData["id"].ToString());
		else GUIManager.instance.formGalaxy.OnChooseTeamHero(itemData["id"].ToString());
	}
}

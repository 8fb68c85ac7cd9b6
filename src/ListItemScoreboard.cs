using UnityEngine;
using UnityEngine.UI;
using LitJson;

/// <summary>
/// A row of the scoreboard: label and value, plus txtAdd listing the row's bonuses. The row data
/// carries them as two parallel arrays, "add" (bonus names) and "addVal" (their amounts).
/// </summary>
public class ListItemScoreboard : ListItem {
	public Text txtAdd;

	public override void RenderItem(JsonData _itemData) {
		base.RenderItem(_itemData);

		// One bonus a line, e.g. "+50 TIME".
		string adds = string.Empty;
		for (int i = 0; i < itemData["add"].Count; i++) {
			if (i > 0) adds += "\n";
			adds += "+" + itemData["addVal"][i].ToString() + " " + itemData["add"][i].ToString();
		}
		txtAdd.text = adds;
	}
}

/*
 * Extends a list row with a toggle whose state comes from the optional "isChecked" field; rows
 * without that field leave the toggle as it was.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class ListItem_Check : ListItem {
	public Toggle toggle;

	public override void RenderItem (JsonData _itemData)
	{
		base.RenderItem (_itemData);

		if (toggle != null && _itemData != null && _itemData.ContainsKey("isChecked")) {
			toggle.isOn = _itemData["isChecked"].ToBool();
		}
	}
}

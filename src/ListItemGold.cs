using UnityEngine;
using UnityEngine.UI;
using LitJson;

/// <summary>
/// A pack row of the gold shop or of the diamond shop (FormGold lists IAP.json's packs as
/// {gold, currency, bonus, sku}). Its click asks to confirm the purchase in that shop's pop-up.
/// </summary>
public class ListItemGold : ListItem {
	public Text txtGold;
	public Text txtCurrency;
	public Text txtBonus;

	public override void RenderItem(JsonData _itemData) {
		base.RenderItem(_itemData);
		txtGold.text = itemData["gold"].ToString();
		txtCurrency.text = itemData["currency"].ToString();
		txtBonus.text = itemData["bonus"].ToString();
	}

	/// <summary>Opens the diamond pop-up for a row of the diamond shop, else the gold pop-up.</summary>
	public void OnClick() {
		if (GetComponentInParent<FormGold>() == GUIManager.instance.formDiamond) {
			GUIManager.instance.popUpDiamond.item = this;
			GUIManager.instance.popUpDiamond.Open();
		} else {
			GUIManager.instance.popUpGold.item = this;
			GUIManager.instance.popUpGold.Open();
		}
	}
}

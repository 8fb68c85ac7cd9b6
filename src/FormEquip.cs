using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The emblems: choosing one (OnItemClicked) shows its name, quantity and price; Buy asks
/// PopUpEquip to add one more of it for gold, which then re-selects and refreshes this form.
/// </summary>
public class FormEquip : FormBase {
	public string selectedId;
	public Text txtName;
	public Text txtQuantity;
	public Text txtPrice;
	public Button btnBuy;

	public override void Open() {
		base.Open();
		GUIManager.instance.ZoomTo(zoomRect, 0.2f);
		Refresh();
	}

	public override void Close() {
		base.Close();
		gameObject.SetActive(false);
	}

	public void OnItemClicked(string emblemId) {
		selectedId = emblemId;
		Refresh();
	}

	/// <summary>Shows the chosen emblem; with none chosen, nothing can be bought.</summary>
	public void Refresh() {
		if (string.IsNullOrEmpty(selectedId)) {
			txtName.text = txtQuantity.text = txtPrice.text = string.Empty;
			btnBuy.interactable = false;
			return;
		}
		txtName.text = ConfigManager.CONFIG_Equips["emblem"][selectedId]["name"].ToString().ToUpper();
		txtQuantity.text = ConfigManager.DATA_GAMESAVE["equipped"]["emblems"][selectedId].ToInt() + "/" + ConfigManager.maxEmblemQuantity;
		txtPrice.text = ConfigManager.CONFIG_Equips["emblem"][selectedId]["price"].ToString();
		btnBuy.interactable = true;
	}

	public void OnClickBuy() {
		GUIManager.instance.popUpEquip.RenderItem(selectedId);
		GUIManager.instance.popUpEquip.Open();
	}
}

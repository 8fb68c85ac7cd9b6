using UnityEngine;
using UnityEngine.UI;
using LitJson;

/// <summary>
/// A consumable category's row in the pre-fight pop-up: {id: the category, items: the save's
/// {consumable id: count} of it}. Each item of the category has a button (its icon and count, in
/// the save's order); a click uses that item on the chosen hero.
/// </summary>
public class ListItemConsumable : ListItem {
	public int index;
	public Button[] btnItems;
	public Text[] txtCounts;

	void Awake() {
		for (int i = 0; i < btnItems.Length; i++) {
			int item = i;
			btnItems[i].onClick.AddListener(() => OnClickItem(item));
		}
	}

	public override void RenderItem(JsonData _itemData) {
		itemData = _itemData;
		JsonData items = itemData["items"];
		for (int i = 0; i < btnItems.Length; i++) {
			btnItems[i].gameObject.SetActive(i < items.Count);
			if (i >= items.Count) continue;
			btnItems[i].GetComponent<Image>().sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Consumable/" + items.GetKeyByIndex(i));
			txtCounts[i].text = items[i].ToInt().ToString();
		}
	}

	public void OnClickItem(int item) {
		GUIManager.instance.formGalaxy.popUpPreFight.OnClickConsumable(itemData["items"].GetKeyByIndex(item));
	}
}

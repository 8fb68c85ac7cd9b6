/*
 * Popup for buying one more copy of an emblem with gold. RenderItem stores the emblem id and price
 * for OnClickYes. It also switches between yes/no and a single button depending on whether the
 * owned count is below the maximum, and fills the stat list. OnClickYes buys the copy when there
 * is enough gold, then closes the popup and refreshes the equip form. Otherwise it plays the error
 * cue and flashes the gold.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using LitJson;

public class PopUpEquip : PopUpBase {
    public TweenColor twnColor_gold;
    public Image imgEmblem;

	public ListBase listStats;

	public Text txtGold;
	public GameObject singleButtonObj;

    private string eId;
    private int cost;

	public override void Close ()
	{
		base.Close ();

		// Closing returns the camera zoom to the equip form.
		GUIManager.instance.ZoomTo(GUIManager.instance.formEquip.zoomRect, 0.2f);
	}

	public override void Open ()
	{
		base.Open ();
	}

    public void RenderItem(string emblemId) {
        eId = emblemId;
        int _emblemCount = ConfigManager.DATA_GAMESAVE["equipped"]["emblems"][emblemId].ToInt();
        // Below the maximum quantity a purchase is offered; at the maximum only the single button
        // is shown.
        if (_emblemCount < ConfigManager.maxEmblemQuantity) {
			singleButtonObj.SetActive(false);
			btnNo.gameObject.SetActive(true);
			btnYes.gameObject.SetActive(true);
		} else {
			singleButtonObj.SetActive(true);
			btnNo.gameObject.SetActive(false);
			btnYes.gameObject.SetActive(false);
		}

        imgEmblem.sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Emblem/" + emblemId);

		RenderListStats(emblemId);

        cost = ConfigManager.CONFIG_Equips["emblem"][emblemId]["price"].ToInt();
        txtGold.text = cost.ToString();
    }

	public void RenderListStats(string id) {
		if (string.IsNullOrEmpty(id)) {
			listStats.gameObject.SetActive(false);
		} else {
			listStats.gameObject.SetActive(true);

			JsonData _data = ConfigManager.CONFIG_Equips["emblem"][id];
			float _count = ConfigManager.DATA_GAMESAVE["equipped"]["emblems"][id].ToFloat();

			JsonData _dataAddtional = new JsonData();
			for (int i=0; i<_data["stats"].Count; i++) {
				// Only stats with a positive value get a row.
				if (_data["stats"][i].ToFloat() > 0){
					JsonData _object = new JsonData();
					_object["label"] = _data["stats"].GetKeyByIndex(i).ToUpper();

					// Bonus equals the owned count clamped to 0 through max-1, times the per-copy
					// percent, doubled for the first stat. For example, owning 3 of a max of 5 at
					// 2% gives +6%, and +12% for the first stat.
					float _extra = Mathf.Clamp(_count, 0, ConfigManager.maxEmblemQuantity - 1) * ConfigManager.emblemQuantityAddPercent * (i == 0 ? 2 : 1);
					float _val = _data["stats"][i].ToFloat();
					_object["value"] = "<color=#50BBD7>" + Mathf.CeilToInt(_val).ToString() + "%</color>" + (_extra > 0 ? "<color=#14FF8A>  +  " + _extra + "%</color>" : string.Empty);

					// Rows are highlighted only when more than one copy is owned.
					if (_count > 1) {
						_object["highlight"] = true;
					}
					
					_dataAddtional.Add(_object);
				}
			}

			listStats.RenderList(_dataAddtional);
		}
	}

    public override void OnClickYes() {
        if (ConfigManager.DATA_GAMESAVE["gold"].ToFloat() >= cost) {
            // Order: add the emblem, deduct gold and save, then close through the base handler and
            // refresh the equip form.
            ConfigManager.AddEmblem(eId, ConfigManager.DATA_GAMESAVE["equipped"]["emblems"][eId].ToInt() + 1);
            ConfigManager.AddGold(-cost, false);
            ConfigManager.SaveGame();

            base.OnClickYes();
            GUIManager.instance.formEquip.OnItemClicked(eId);
			GUIManager.instance.formEquip.Refresh();
            AudioManager.instance.OnUpgrade(1);
			Singleton<GoogleAnalyticManager>.Instance.ReportEvent(EventCategory.BuyEmblem, "emblem: " + eId + "; level: " + ConfigManager.DATA_GAMESAVE["equipped"]["emblems"][eId].ToInt());
        } else {
            AudioManager.instance.OnError();
            twnColor_gold.PlayFromStart();
        }
    }
}

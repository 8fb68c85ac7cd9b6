/*
 * Gift popup that grants one of five fixed rewards, chosen by pack id, and then opens to show it.
 * Ids 0, 2 and 3 give gold, 1 gives reputation, and 4 rolls a random emblem weighted by each
 * emblem's configured dropChance. Closing records today's date under "GiftClaimed" in PlayerPrefs,
 * closes the gift form and resets the gift button.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopUpGift : PopUpBase {
	public Text txtTitle;
	public Text txtDesc;
    public Image imgGold;
    public Image imgRep;
    public Image imgEmblem;
    public Image imgEmblemGlow;
	public int packId = -1;

	public void Show(int pId) {
		Singleton<GoogleAnalyticManager>.Instance.ReportEvent(EventCategory.GiftReceived, "packId: " + pId);

		packId = pId;

        imgGold.gameObject.SetActive(false);
        imgRep.gameObject.SetActive(false);
        imgEmblem.gameObject.SetActive(false);

        // The description is built in three pieces: an opening colour tag, a case-specific colour
        // and text, and the closing tag added after the switch.
        txtDesc.text = "<color=";
        switch (pId) {
            case 0:
                imgGold.gameObject.SetActive(true);
                txtDesc.text += "yellow>" + 500 + " GOLD";
                // Gold and reputation are added with the flag set to true; only the emblem case
                // calls SaveGame here.
                ConfigManager.AddGold(500, true);
                break;
            case 1:
                imgRep.gameObject.SetActive(true);
                txtDesc.text += "#00ccff>" + 50 + " RP"; // REPUTATION
                ConfigManager.AddRep(50, true);
                break;
            case 2:
                imgGold.gameObject.SetActive(true);
                txtDesc.text += "yellow>" + 1000 + " GOLD";
                ConfigManager.AddGold(1000, true);
                break;
            case 3:
                imgGold.gameObject.SetActive(true);
                txtDesc.text += "yellow>" + 2500 + " GOLD";
                ConfigManager.AddGold(2500, true);
                break;
            case 4:
                imgEmblem.gameObject.SetActive(true);
                txtDesc.text += "#00ccff>EMBLEM";

                // Weights are read in the config's emblem order, so the index RollChance returns
                // maps back to an emblem id through GetKeyByIndex.
                float[] _dropChance = new float[ConfigManager.CONFIG_Equips["emblem"].Count];
                for (int i=0; i<ConfigManager.CONFIG_Equips["emblem"].Count; i++) {
                    _dropChance[i] = ConfigManager.CONFIG_Equips["emblem"][i]["dropChance"].ToFloat();
                }
                string _emblemId = ConfigManager.CONFIG_Equips["emblem"].GetKeyByIndex(Utils.RollChance(_dropChance));
                imgEmblem.sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Emblem/Ingame/" + _emblemId);
                imgEmblemGlow.sprite = imgEmblem.sprite;

                ConfigManager.AddEmblem(_emblemId, ConfigManager.DATA_GAMESAVE["equipped"]["emblems"][_emblemId].ToInt() + 1);
                ConfigManager.SaveGame();
                break;
        }
        txtDesc.text += "</color>";

		Open();
	}

	public override void Close ()
	{
		// The claim date is stored before the base close and before the gift form and button are
		// updated.
		ConfigManager.SetPlayerPrefsString("GiftClaimed", System.DateTime.Today.ToString());
		
		base.Close ();

		GUIManager.instance.formGift.Close();
		GUIManager.instance.btnGift.MakeReady(false);
	}
}

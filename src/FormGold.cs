/*
 * Shows the gold shop by zooming the GUI, widening a panel, fading in its background and close
 * button, and filling listGold with the gold, currency, bonus and sku of each IAP config entry as
 * strings. Close reverses these, then reopens lastForm if one was set. OnTwnCloseComplete
 * deactivates the object only if it was not reopened meanwhile.
 */
using UnityEngine;
using LitJson;

public class FormGold : FormBase {
    public ListBase listGold;
    public FormBase lastForm;
    public TweenAlpha twnAlpha_bg;
    public TweenWidthU twnWidthU;
    public TweenAlpha twnAlpha_close;

    public float minWidth = 491f;
    public float maxWidth = 1330f;

    public override void Open() {
        GUIManager.instance.txtGold = GUIManager.instance.txtGolds[3];
        gameObject.SetActive(true);
        GUIManager.instance.ZoomTo(zoomRect, 0.2f);


        // Width tweens start from the current width, so an open or close begun mid-tween continues
        // without a jump.
        twnWidthU.from = twnWidthU.GetComponent<RectTransform> ().sizeDelta.x;
        twnWidthU.to = maxWidth;
        twnWidthU.ResetToBeginning();
        twnWidthU.PlayForward();

        GUIManager.instance.ShowBtnGold(false);
        twnAlpha_close.PlayForward();
        twnAlpha_bg.PlayForward();

        JsonData data = new JsonData();
        for (int i = 0; i < ConfigManager.CONFIG_IAP["gold"].Count; i++) {			
			JsonData item = new JsonData();
            item["gold"] = ConfigManager.CONFIG_IAP["gold"][i]["gold"].ToString();
            item["currency"] = ConfigManager.CONFIG_IAP["gold"][i]["currency"].ToString();
            item["bonus"] = ConfigManager.CONFIG_IAP["gold"][i]["bonus"].ToString();
            item["sku"] = ConfigManager.CONFIG_IAP["gold"][i]["sku"].ToString();
			data.Add(item);
		}
        listGold.RenderList(data, false);

        base.Open();
	}

	public override void Close () {
        twnWidthU.from = twnWidthU.GetComponent<RectTransform> ().sizeDelta.x;
        twnWidthU.to = minWidth;
        twnWidthU.ResetToBeginning();
        twnWidthU.PlayForward();

        GUIManager.instance.ShowBtnGold(true);
        twnAlpha_close.PlayReverse();
        twnAlpha_bg.PlayReverse();
        
        base.Close ();

        if (lastForm != null) {
            // Cleared after opening so only one Close reopens it.
            lastForm.Open();
            lastForm = null;
        }
	}

	public void OnTwnCloseComplete() {
        if (!isOpened) {
            gameObject.SetActive(false);
        }
    }
}

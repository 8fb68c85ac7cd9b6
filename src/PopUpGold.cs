/*
 * Confirmation popup for buying a gold pack described by a ListItemGold. Yes closes the popup and
 * starts an in-app purchase of the item's sku. On success, OnIapDone adds the pack's gold, turns
 * ads off and unlocks an achievement. Both outcomes are reported to analytics. Closing zooms back
 * to the gold form.
 */
using UnityEngine;
using UnityEngine.UI;
using Rooster;

public class PopUpGold : PopUpBase {
	public ListItemGold item;

	public override void Close ()
	{
		base.Close ();
		
		GUIManager.instance.ZoomTo(GUIManager.instance.formGold.zoomRect, 0.2f);
	}

	public override void Open ()
	{
		base.Open ();
	}

	public override void OnClickYes ()
	{
		// Closing first means any result appears through popUpMisc after the purchase callback.
		base.OnClickYes ();

		string _sku = item.itemData["sku"].ToString();
		Singleton<InAppManager>.Instance.PurchaseProduct(_sku, (callback) => {
			if (callback.success){
				OnIapDone();
				Debug.Log("GOLD  " + ConfigManager.DATA_GAMESAVE["gold"]);
				Singleton<GoogleAnalyticManager>.Instance.ReportEvent(EventCategory.InAppSuccess, "sku: " + _sku + "; gold: " + ConfigManager.DATA_GAMESAVE["gold"].ToInt());
			}else{
				Singleton<GoogleAnalyticManager>.Instance.ReportEvent(EventCategory.InAppFail, _sku);
				GUIManager.instance.popUpMisc.ShowPopUp("UNSUCCESSFUL", "Something went wrong, purchase did not succeed.", null, false, 0.7f);
			}
		});
	}

	public void OnIapDone() {
		// buy gold
		ConfigManager.AddGold(item.itemData["gold"].ToFloat(), true);
		AudioManager.instance.OnGoldBought();

		// turn ads OFF
		ConfigManager.isAdsEnabled = false;
		GPSManager.Instance.UnLockAchievement(Achievement.achievementNobodyLikesAds);
		GUIManager.instance.popUpMisc.ShowPopUp("GOLD RECEIVED", "You have successfully purchased\n<color=yellow><size=90>" + item.itemData["gold"].ToFloat() + "</size> GOLD</color> + <color=#00DDFF>Remove Ads</color>", null, true, 0.7f);
	}
}

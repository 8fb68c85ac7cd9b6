/*
 * Confirmation popup for buying a diamond pack described by a ListItemGold. Yes closes the popup
 * and starts an in-app purchase of the item's sku. On success, OnIapDone credits the pack's "gold"
 * amount as diamonds, turns ads off and unlocks an achievement. Both outcomes are reported to
 * analytics. Closing zooms the GUI back to the diamond form.
 */
using UnityEngine;
using UnityEngine.UI;
using Rooster;

public class PopUpDiamond : PopUpBase {
	public ListItemGold item;

	public override void Close ()
	{
		base.Close ();

		GUIManager.instance.ZoomTo(GUIManager.instance.formDiamond.zoomRect, 0.2f);
	}

	public override void Open ()
	{
		base.Open ();
	}

	public override void OnClickYes ()
	{
		// The base handler closes the popup first, so the purchase result is shown through
		// popUpMisc instead.
		base.OnClickYes ();

		string _sku = item.itemData["sku"].ToString();
		Singleton<InAppManager>.Instance.PurchaseProduct(_sku, (callback) => {
			if (callback.success){
				OnIapDone();
				Singleton<GoogleAnalyticManager>.Instance.ReportEvent(EventCategory.InAppSuccess, "sku: " + _sku + "; diamond: " + ConfigManager.DATA_GAMESAVE["diamond"].ToInt());
			}else{
				Singleton<GoogleAnalyticManager>.Instance.ReportEvent(EventCategory.InAppFail, _sku);
				GUIManager.instance.popUpMisc.ShowPopUp("UNSUCCESSFUL", "Something went wrong, purchase did not succeed.", null, false, 0.7f);
			}
		});
	}

	public void OnIapDone() {
		// The pack's "gold" field holds the number of diamonds credited.
		ConfigManager.AddDiamond(item.itemData["gold"].ToFloat(), true);
		AudioManager.instance.OnGoldBought();

		// turn ads OFF
		ConfigManager.isAdsEnabled = false;
		GPSManager.Instance.UnLockAchievement(Achievement.achievementNobodyLikesAds);
		GUIManager.instance.popUpMisc.ShowPopUp("DIAMOND RECEIVED", "You have successfully purchased\n<color=yellow><size=90>" + item.itemData["gold"].ToFloat() + "</size> DIAMONDS</color> + <color=#00DDFF>Remove Ads</color>", null, true, 0.7f);
	}
}

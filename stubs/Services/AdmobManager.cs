// Stand-in for the ads service client: no network, so no ad ever loads; requests and shows are logged.
using UnityEngine;

public class AdmobManager : MonoBehaviour {

	public void RequestInterstitial() { Debug.Log("[Ads] RequestInterstitial (offline: none loaded)"); }
	public void ShowInterstitial() { Debug.Log("[Ads] ShowInterstitial (offline: none shown)"); }
}

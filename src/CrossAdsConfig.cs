/// <summary>
/// Cross-promotion settings, downloaded with the ad settings; full-screen ads are on until settings
/// say otherwise.
/// </summary>
public class CrossAdsConfig {
	public bool googlePlus;
	public bool interShow = true;
}

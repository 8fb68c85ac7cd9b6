/*
 * Defines plain data holders for server replies that wrap cross-promoted game entries and AdMob
 * settings with a status flag, plus a singleton GameContext holding the current cross-ad
 * configuration. Both GameContext query methods create a configuration when none is set and keep
 * it, so whichever runs first decides the defaults the other later reads.
 */
using System;
using System.Security.Cryptography;

using UnityEngine;

public class GameAdData
{
    public bool status;
    public GameAd[] data;
}
public class GameInfoData
{
    public bool status;
    public GameAd data;
}

public class AdmobConfigData
{
    public bool status;
    public AdmobConfig data;
}
[Serializable]
public class AdmobConfig
{
    public bool bannerShow;
    public bool interShow;

    public int showType;
    public int interNumberShow;
    public int interTimeShow;
    public string bannerId;
    public string interId;

}


public class GameConfig
{
    public int version;
    public bool forceUpdate;
    public string message;
    public string url;
}

public class GameAd
{
    public string _id;
    public string gameName;
    public string smallImageUrl;
    public string bigImageUrl;
    public string icon;
    public string url;
    public string gPlus;
    public GameConfig gameConfig;
    public bool adStatus;
    public bool isMoregame;
    public bool status;

    // For load image
    public Texture2D textureAdSmall;

    public Texture2D textureAdFull;
}

public class GameContext : SingletonGame<GameContext>
{

	public CrossAdsConfig crossAdConfig
    {
        get;
        set;
    }

    public bool IsGooglePlus()
    {
        // With no config set, a new one is stored with googlePlus false, so this returns false.
        if (crossAdConfig == null) {
            crossAdConfig = new CrossAdsConfig();
            crossAdConfig.googlePlus = false;
            return crossAdConfig.googlePlus;
        }
        return crossAdConfig.googlePlus;
    }

    public bool IsShowInter()
    {
        // With no config set, interstitials default to shown; the stored object keeps googlePlus
        // at whatever CrossAdsConfig starts with for later IsGooglePlus calls.
        if (crossAdConfig == null) {
            crossAdConfig = new CrossAdsConfig();
            crossAdConfig.interShow = true;
            return crossAdConfig.interShow;
        }
        return crossAdConfig.interShow;
    }
    public bool HasShowUpgradeVersion{get;set;}
}

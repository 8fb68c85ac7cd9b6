/*
 * Loads every JSON config from Resources and the player's save from PlayerPrefs into static
 * JsonData fields, then runs a chain of save migrations and derives tuning values that the rest of
 * the game reads. One MonoBehaviour instance persists across scenes: Awake runs LoadAll, Update
 * ticks energy regeneration and versus cooldowns, FixedUpdate grants daily gold and diamonds, and
 * quit or disable write state back. Static helpers edit DATA_GAMESAVE in place, and SaveGame
 * persists it by serialising the whole tree into one PlayerPrefs string. Energy, lifetime gold,
 * settings and achievement claims live in separate PlayerPrefs keys, all reached through wrappers
 * that prepend betaPrefix. Stat and power-rating formulas combine the Upgrades, Characters and
 * Game configs with each hero's upgrade levels and experience.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Facebook.Unity;
using UnityEngine.UI;
using LitJson;

public class ConfigManager : MonoBehaviour
{

    /// <summary>
    /// Besides capping upgrade levels in DebugSetHeroesMaxLevel, this value is also the target
    /// frame rate that ApplySettings uses when SETTING_Lockfps is off.
    /// </summary>
    public const int maxUpgradeLevel = 50;
    public const int maxHeroLevel = 5;

    /// <summary>
    /// The CONFIG_ fields hold parsed files from Resources/Configs; LoadAll fills them once, and
    /// code elsewhere treats them as read-only except for the derived achievement fields that
    /// BuildAchievements writes.
    /// </summary>
    public static JsonData CONFIG_GALAXY;
    public static JsonData CONFIG_TOOLTIP;
    public static JsonData CONFIG_HELP;

    /// <summary>
    /// Minutes needed to regenerate one energy point, read from the Game config's energy section;
    /// it stays zero until LoadAll runs.
    /// </summary>
    public static float minsPerEnergy;
    public static float timeTillNextEnergy;
    public static float energyPerDiamond;
    public static float loseCostEnergy;
    public static float winCostEnergy;
    /// <summary>
    /// Cached date string of the last diamond claim. It is filled lazily from PlayerPrefs, so the
    /// per-step polling in FixedUpdate compares strings instead of reading PlayerPrefs each time.
    /// </summary>
    private static string dailyDiamondClaimed;
    private static string dailyGoldClaimed;

    /// <summary>
    /// Taken from the save's "character" field. ConvertToMultiChars uses it as the target hero, and
    /// GetPowerRating falls back to it when no id is given.
    /// </summary>
    public static string charId;
    public static JsonData CONFIG_ACHIEVEMENTS;
    /// <summary>
    /// Map from achievement id to a claimed flag. It is stored under its own PlayerPrefs key, not
    /// inside DATA_GAMESAVE.
    /// </summary>
    public static JsonData AchievementClaims;

    public Color[] heroColors;

    /// <summary>
    /// Set to the first ConfigManager that wakes; Awake destroys any later copy so that this object
    /// keeps owning the static state and coroutines.
    /// </summary>
    public static ConfigManager instance;
    /// <summary>
    /// Built by LoadSkillData from the Skills config's "small" section and keyed by each entry's
    /// name in that section.
    /// </summary>
    public static Dictionary<string, SkillData> CONFIG_SmallSkillData;
    public static JsonData CONFIG_Tutorials;
    public static JsonData CONFIG_Equips;
    public static JsonData CONFIG_Game;
    public static JsonData CONFIG_Upgrades;
    public static JsonData CONFIG_IAP;
    public static JsonData CONFIG_AI;
    public static JsonData CONFIG_CHARACTERS;
    public static JsonData CONFIG_SKILLS;

    /// <summary>
    /// The whole save tree. Mutating helpers change it in memory; it reaches disk only through
    /// SaveGame or SaveData.
    /// </summary>
    public static JsonData DATA_GAMESAVE;
    /// <summary>
    /// These three multipliers are read from the AI config's StoryLevel section in LoadAll.
    /// </summary>
    public static float level_healthMultAdd;
    public static float level_manaMultAdd;
    public static float level_damageMultAdd;

    public static string storyId;
    /// <summary>
    /// Maps hero id to seconds of cooldown left. It is null until a cooldown is added or Update
    /// restores saved ones, and OnApplicationQuit writes it back into the save.
    /// </summary>
    public static Dictionary<string, float> versusCooldown;

    public const float DEFAULT_MAP_WIDTH = 30;
    public const float DEFAULT_MAP_HEIGHT = 10;

    /// <summary>
    /// The saved play time plus Time.time of the current session, recomputed every minute by
    /// CountTimePlayed.
    /// </summary>
    public static float timePlayed;

    public const float STANDARD_MELEE_DAMAGE = 5;
    public const float STANDARD_SKILL1_DAMAGE = 5;
    public const float STANDARD_SKILL2_DAMAGE = 20;
    public const float STANDARD_SKILL3_DAMAGE = 30;

    public static Dictionary<string, string> achievementsKeys;
    /// <summary>
    /// Raised by ConvertToV20 when an existing save had its upgrades refunded.
    /// </summary>
    public static bool isQueuedV20Message;

    /// <summary>
    /// Makes SetHD act only on its first call in a process.
    /// </summary>
    public static bool isRezSet;
    /// <summary>
    /// Set by RefreshLoginDebug from the save's debugLogin value being zero or more.
    /// </summary>
    internal static bool isLoggedInDebug;
    /// <summary>
    /// Several of these defaults are replaced in LoadAll from the Game config; the others keep the
    /// values written here.
    /// </summary>
    public static float systemBossStrengthenRate = 2;
    public static int maxArmorPRdif = 100;
    public static float armorInitFactor = 0.01f;
    public static float armorTensIncr = 0.005f;
    public static float focusUltiChargePerSec = 0.05f;
    /// <summary>
    /// Prepended to every PlayerPrefs key by the wrapper methods below, so changing it points every
    /// read and write at a different set of keys.
    /// </summary>
    public static string betaPrefix = string.Empty;

    public static float jumpOnKnockedDownBonus = 5;
    public static float repPerGoldUpgrade = 0.05f;
    public static float prDiffResistFactor = 0.01f;
    public static float prExpBonusRate = 26;
    public static float expRewardReplayRate = 0.5f;
    public static int heroLevelPRMult = 120;

    public static float spellUpgradeManaRate = 1;
    public static float burnUpgradeRate = 1;
    public static float bloodVampireRate = 0.25f;
    public static float bloodVampireChance = 0.1f;
    public static float minDoThealth = 2;
    public static float ultiChargeTakeHitRate = 2;
    public static float ultiChargeHitRate = 1;
    public static float focusManaRegenMult = 50;
    public static float focusHealthRegenMult = 1;
    public static List<string> minCubeHeroList
        = new List<string>() { "Goku", "Ironman", "Hulk" };

    public static float equippedEmblemBonus = 1;
    public static int maxGoldGalactic = 500;
    public static int maxAIPowerRating = 3400;

    /// <summary>
    /// Cyclic order of class indices (indices into heroClasses), used by compareClasses and
    /// GetClassString: FIRE, ELECTRIC, DARK, BLOOD, TOXIC, ICE, then back to FIRE.
    /// </summary>
    public static List<int> classOrder
        = new List<int> { 0, 5, 1, 4, 2, 3 };

    /// <summary>
    /// heroClasses and debuffTypes have the same length and are indexed by the same class index.
    /// </summary>
    public static string[] heroClasses = new string[] { "FIRE", "DARK", "TOXIC", "ICE", "BLOOD", "ELECTRIC" };
    public static string[] debuffTypes = new string[] { "BURNED", "CORRUPTED", "TOXIC", "COLD", "VAMPIRIC", "MANA LEAK" };
    public static string[] TIPS = new string[]{
        "More cubes can be found on stronger enemies.",
        "Rolling twice into one hero will make Awaken.",
        "Awaken heroes can do special transformations.",
        "Each class has their own buffs and debuffs.",
        "20 cubes are required for one roll.",
        "Each victory consumes 5 energy.",
        "1 energy is restored every 3 minutes.",
        "Energy is fully restored once a day.",
        "Sonic Blasts can block projectiles but beams.",
        "DRAGONBORN adds very high burn damage.",
        "RAGE can regenerate health very quickly.",
        "BIOHAZARD slows and adds high poison DoT.",
        "ELECTRIFIED boosts speed and mana burn.",
        "ETHEREAL makes invulnerable and boosts crits."
    };

    /// <summary>
    /// Energy loads lazily: the first read after startup, while the backing field still holds the
    /// -1 sentinel, pulls the value from PlayerPrefs. If no stored value exists, it is seeded with
    /// maxEnergy. The setter clamps to the range 0 to maxEnergy and does not persist anything;
    /// SaveEnergy does that.
    /// </summary>
    public static float currentEnergy
    {
        get
        {
            if (_currentEnergy < 0)
            {
                if (!IsPlayerPrefsHasKey("energy"))
                {
                    SetPlayerPrefsFloat("energy", maxEnergy);
                }
                // Clamped on load because the stored value can exceed the current cap, for example
                // when maxEnergy was lower or higher in an earlier session.
                _currentEnergy = Mathf.Clamp(GetPlayerPrefsFloat("energy"), 0, maxEnergy);
            }
            return _currentEnergy;
        }
        set
        {
            _currentEnergy = Mathf.Clamp(value, 0, maxEnergy);
        }
    }

    public static float winCostEnergyGalactic = 3;
    /// <summary>
    /// The initial -1 is the not-yet-loaded sentinel that the currentEnergy getter tests.
    /// </summary>
    public static float _currentEnergy = -1;
    /// <summary>
    /// Recomputed by RefreshMaxEnergy as baseMaxEnergy plus maxIncrPerPlanet for each planet with a
    /// boss kill.
    /// </summary>
    public static float maxEnergy = 50;
    public static float baseMaxEnergy = 50;
    public static float maxIncrPerPlanet = 10;

    public static Dictionary<string, float> oriDebufParticleRate = new Dictionary<string, float>();
    public static float[] debuffChance = new float[] { .1f, .2f, .3f };
    public static float[] debuffDur = new float[] { 1f, 2f, 3f };

    public static float groundY = -2.37f;
    public static bool isAdsEnabled = true;
    public static float versusStatIncr = 0.02f;
    public static float[] upgradeSuccessChance = new float[] { 1f, .9f, .7f, .5f, .3f };
    public static float upgradeAddedChance = 0.05f;
    public static float baseUpgradePrice = 100;
    /// <summary>
    /// Passed with baseUpgradePrice to Utils.Calc_geo_an for each upgrade level when
    /// GetTotalGoldUpgraded totals upgrade spending.
    /// </summary>
    public static float upgradePriceRate = 1.14f;
    public static float versusBonusIncr = 0.1f;
    public static float maxVersusBonus = 2.0f;
    /// <summary>
    /// SetHD overwrites this with 720 or 360, depending on the HD setting.
    /// </summary>
    public static int maxScreenHeight = 720;
    public static float maxStageLevel = 20;
    public static float refScreenHeight = 720;
    public static float versusRepCost = 30;
    public static float fixedRepReward = 50;
    public static float baseExpReward = 100;
    public static float expDifRate = 0.001f;
    public static float expBwA = 1.1f;
    public static float fixedRepRewardMin = 10;
    public static float redoRepIncr = 1;
    public static float screenWidthFingerPercent = 0.05f;
    public static List<string> skillTypes = new List<string> { "throw", "kame", "bomb" };

    public static int maxEmblemQuantity = 21;
    public static float emblemQuantityAddPercent = 1;

    /// <summary>
    /// Unlike the BGM, SFX and HD properties below, these flags are plain fields and are not read
    /// from or written to PlayerPrefs here.
    /// </summary>
    public static bool SETTING_Grass = false;
    public static bool SETTING_Leaf = true;
    public static bool SETTING_Distortion = false;
    public static bool SETTING_Lightshaft = false;
    public static bool SETTING_Lockfps = false;

    public static float MediumChargeManaRate = 0.75f;
    public static float minDashRange = 1f;
    public static float maxDashRange = 4f;
    public static float minCharGap = 0.3f;
    public static float dashCooldown = 0f;
    public static float stunTime = 0.2f;
    public static float minHeavyAttackRange = 0.5f;

    /// <summary>
    /// LoadAll replaces this array with the story roster it builds from the Game config.
    /// </summary>
    public static string[] currentHeroIds = new string[]{
        "Goku",
        "Hulk",
        "Ironman",
        "Frieza",
        "GreenArrow",
        "Thor",
        "Vivi",
        "Krobelus"
    };

    /// <summary>
    /// Lookup table: each number in the Game config's storyHeroes list is an index into this array.
    /// </summary>
    public static string[] baseHeroIds = new string[]{
        "Goku",
        "Hulk",
        "Ironman",
        "Frieza",
        "GreenArrow",
        "Thor",
        "Vivi",
        "Krobelus"
    };
    /// <summary>
    /// Copied from baseHeroIds once when the type initialises, so later changes to the array do not
    /// reach the list.
    /// </summary>
    public static List<string> baseHeroIdsList = new List<string>(baseHeroIds);
    /// <summary>
    /// LoadAll replaces this array with "Map" plus each entry of the Game config's storyMaps list.
    /// </summary>
    public static string[] currentMapIds = new string[]{
        "Map1",
        "Map2",
        "Map3",
        "Map4",
        "Map5",
        "Map6"
    };
    public static string[] baseMapIds = new string[]{
        "Map1",
        "Map2",
        "Map3",
        "Map4",
        "Map5",
        "Map6"
    };

    public static float STANDARD_DPS = 20;
    /// <summary>
    /// Scales the averaged stat sum in GetPowerRatingOmni.
    /// </summary>
    public static float powerRatingStatRate = 0.4f;
    public static float powerRatingDamageRate = 10f;


    /// <summary>
    /// Paired by index with debugPwds; DebugLogin returns the matching index as the login id.
    /// </summary>
    public static String[] debugIds = new String[] { "Creator", "Tester", "Reviewer" };
    static String[] debugPwds = new String[] { "<DEBUG_PASSWORD_1>", "<DEBUG_PASSWORD_2>", "<DEBUG_PASSWORD_3>" };
    /// <summary>
    /// -1 means no debug login.
    /// </summary>
    public static int debugLoginId = -1;

    /// <summary>
    /// Returns 1 when class1 sits directly before class2 in the cyclic classOrder, -1 when class2
    /// sits directly before class1, and 0 otherwise. Example: class1 0 (position 0) and class2 5
    /// (position 1) gives 1. Class 3 (position 5) against class 0 (position 0) also gives 1,
    /// because the second test of each branch wraps the last position round to the first.
    /// </summary>
    public static int compareClasses(int class1, int class2)
    {
        int class1Order = classOrder.IndexOf(class1);
        int class2Order = classOrder.IndexOf(class2);
        if (class1Order == class2Order - 1 || ((class2Order == 0) && (class1Order == classOrder.Count - 1)))
        {
            return 1;
        }
        else if (class2Order == class1Order - 1 || ((class1Order == 0) && (class2Order == classOrder.Count - 1)))
        {
            return -1;
        }
        else
            return 0;
    }

    /// <summary>
    /// Sets every upgrade level of every hero to 0 in memory only; callers must save.
    /// </summary>
    public static void ResetUpgrades()
    {
        for (int i = 0; i < DATA_GAMESAVE["bosses"].Count; i++)
        {
            for (int j = 0; j < DATA_GAMESAVE["bosses"][i]["upgrades"].Count; j++)
            {
                DATA_GAMESAVE["bosses"][i]["upgrades"][j] = 0;
            }
        }
    }

    /// <summary>
    /// For each hero and each upgrade at level n, adds Utils.Calc_geo_an(u, baseUpgradePrice,
    /// upgradePriceRate) for every u from 1 to n. An upgrade at level 3 therefore contributes three
    /// terms. ConvertToV20 uses the total as the gold refund.
    /// </summary>
    public static float GetTotalGoldUpgraded()
    {
        float count = 0;
        for (int i = 0; i < DATA_GAMESAVE["bosses"].Count; i++)
        {
            for (int j = 0; j < DATA_GAMESAVE["bosses"][i]["upgrades"].Count; j++)
            {
                int currentUpgrade = DATA_GAMESAVE["bosses"][i]["upgrades"][j].ToInt();
                if (currentUpgrade > 0)
                {
                    for (int u = 1; u <= currentUpgrade; u++)
                    {
                        count += Utils.Calc_geo_an(u, baseUpgradePrice, upgradePriceRate);
                    }
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Stores the raw backing value together with the current time as a DateTime.ToBinary string;
    /// LoadEnergy uses that timestamp to credit regeneration for the time away.
    /// </summary>
    public static void SaveEnergy()
    {
        SetPlayerPrefsFloat("energy", _currentEnergy);
        SetPlayerPrefsString("energyLastSaved", System.DateTime.Now.ToBinary().ToString());
    }

    /// <summary>
    /// The stored date is DateTime.Today.ToString(), compared as a plain string. On a missing key
    /// or a new day, energy refills to maxEnergy, the date is stored, and the energy and timestamp
    /// are saved.
    /// </summary>
    public static void ClaimDailyEnergy()
    {
        if (!IsPlayerPrefsHasKey("EnergyClaimed")
            || GetPlayerPrefsString("EnergyClaimed") != System.DateTime.Today.ToString())
        {
            currentEnergy = maxEnergy;
            SetPlayerPrefsString("EnergyClaimed", System.DateTime.Today.ToString());
            SaveEnergy();
        }
    }

    /// <summary>
    /// Returns -1 when nothing was granted (already claimed today, or the save has no galaxy yet).
    /// Otherwise it returns the amount added, which can be 0 when no conquered planet pays
    /// diamonds. FixedUpdate calls this every physics step, so the check relies on the cached date
    /// string.
    /// </summary>
    public static float ClaimDailyDiamond()
    {
        float claimed = -1f;
        if (string.IsNullOrEmpty(dailyDiamondClaimed) && IsPlayerPrefsHasKey("DailyDiamondClaimed"))
        {
            dailyDiamondClaimed = GetPlayerPrefsString("DailyDiamondClaimed");
        }
        
        // GetDailyDiamond indexes the galaxy branch, so nothing is granted until InitGalaxyData
        // has created it.
        if (DATA_GAMESAVE.ContainsKey("galaxy"))
        {
            if (dailyDiamondClaimed != System.DateTime.Today.ToString())
            {
                claimed = GetDailyDiamond();
                AddDiamond(claimed);
                SetPlayerPrefsString("DailyDiamondClaimed", System.DateTime.Today.ToString());
                // The cache is re-read from PlayerPrefs so it holds exactly the stored string that
                // the next comparison uses.
                dailyDiamondClaimed = GetPlayerPrefsString("DailyDiamondClaimed");
                SaveGame();
            }
        }

        return claimed;
    }

    /// <summary>
    /// Adds the config's dailyDiamond for each conquered planet whose config entry has that key;
    /// for example, conquered planets paying 5 and 10 give 15. Save and config are matched by
    /// position, so both must list systems and planets in the same order.
    /// </summary>
    public static float GetDailyDiamond()
    {
        float minDaily = 0;
        for (int i = 0; i < DATA_GAMESAVE["galaxy"].Count; i++)
        {
            for (int j = 0; j < DATA_GAMESAVE["galaxy"][i]["planets"].Count; j++)
            {
                if (DATA_GAMESAVE["galaxy"][i]["planets"][j]["isConquered"].ToBool()
                    && CONFIG_GALAXY[i]["planets"][j].ContainsKey("dailyDiamond"))
                {
                    minDaily += CONFIG_GALAXY[i]["planets"][j]["dailyDiamond"].ToFloat();
                }
            }
        }
        return minDaily;
    }

    public static float ClaimDailyGold()
    {
        float claimed = -1f;
        if (string.IsNullOrEmpty(dailyGoldClaimed) && IsPlayerPrefsHasKey("DailyGoldClaimed"))
        {
            dailyGoldClaimed = GetPlayerPrefsString("DailyGoldClaimed");
        }

        if (DATA_GAMESAVE.ContainsKey("galaxy"))
        {
            if (dailyGoldClaimed != System.DateTime.Today.ToString())
            {
                claimed = GetDailyGold();
                AddGold(claimed);
                SetPlayerPrefsString("DailyGoldClaimed", System.DateTime.Today.ToString());
                dailyGoldClaimed = GetPlayerPrefsString("DailyGoldClaimed");
                SaveGame();
            }
        }

        return claimed;
    }

    /// <summary>
    /// Same sum as GetDailyDiamond, but it reads dailyGold for every conquered planet, so each
    /// planet's config entry needs that key.
    /// </summary>
    public static float GetDailyGold()
    {
        float minDaily = 0;
        for (int i = 0; i < DATA_GAMESAVE["galaxy"].Count; i++)
        {
            for (int j = 0; j < DATA_GAMESAVE["galaxy"][i]["planets"].Count; j++)
            {
                if (DATA_GAMESAVE["galaxy"][i]["planets"][j]["isConquered"].ToBool())
                {
                    minDaily += CONFIG_GALAXY[i]["planets"][j]["dailyGold"].ToFloat();
                }
            }
        }
        return minDaily;
    }

    /// <summary>
    /// Grants the daily refill first, then credits the seconds elapsed since energyLastSaved.
    /// Example: with minsPerEnergy 3, a 900-second absence gives 900 / 180 = 5 energy, clamped by
    /// the setter. A clock set backwards gives a negative difference, which lowers energy to no
    /// less than 0.
    /// </summary>
    public static void LoadEnergy()
    {
        ClaimDailyEnergy();

        // On the first run there is no timestamp yet; seeding it with now makes the elapsed time
        // about zero.
        if (!IsPlayerPrefsHasKey("energyLastSaved"))
            SetPlayerPrefsString("energyLastSaved", System.DateTime.Now.ToBinary().ToString());

        long temp = System.Convert.ToInt64(GetPlayerPrefsString("energyLastSaved"));
        System.DateTime oldDate = System.DateTime.FromBinary(temp);
        System.TimeSpan difference = System.DateTime.Now.Subtract(oldDate);
        float energyAdded = (float)difference.TotalSeconds / (minsPerEnergy * 60);

        AddEnergy(energyAdded);
    }

    /// <summary>
    /// The currentEnergy setter clamps the sum; nothing is persisted here.
    /// </summary>
    public static void AddEnergy(float addedAmount)
    {
        currentEnergy += addedAmount;
        if (GUIManager.instance != null) GUIManager.instance.RefreshEnergy();
    }

    /// <summary>
    /// Fires the level-up message only when the new total reaches the next threshold above the
    /// current level, so a gain that spans several levels shows one message. At the top level no
    /// message fires. Example: expLevels [0,100,300], exp 90 at level 0 plus 20 gives 110, which is
    /// at least 100, so the message shows. The save is not written.
    /// </summary>
    public static void AddExp(string heroId, float addedAmount)
    {
        float currentExp = DATA_GAMESAVE["bosses"][heroId]["exp"].ToFloat();
        float newExp = currentExp + addedAmount;
        int currentLevel = (int)GetHeroLevel(heroId);
        if (currentLevel < ConfigManager.CONFIG_Game["expLevels"].Count - 1
            && newExp >= ConfigManager.CONFIG_Game["expLevels"][currentLevel + 1].ToFloat())
        {
            GUIManager.leveledUpHeroId = heroId;
            if (GUIManager.instance != null)
                GUIManager.instance.ShowLevelUpMessage();
        }
        // Stored as double because LitJson's JsonData has implicit conversions for double but not
        // for float.
        DATA_GAMESAVE["bosses"][heroId]["exp"] = (double)newExp;
    }

    /// <summary>
    /// Runs once per save, guarded by transferedToMultiChars. Each shared upgrade level is moved to
    /// the save's character only where that hero's level is lower: the hero gets the shared value
    /// times 5 and the shared entry becomes 0. Example: shared 4, hero 2 gives hero 20. With hero 5
    /// and shared 4, nothing changes. Both arrays are matched by position.
    /// </summary>
    public static void ConvertToMultiChars()
    {
        if (DATA_GAMESAVE["transferedToMultiChars"].ToBool())
        {
            return;
        }

        for (int i = 0; i < DATA_GAMESAVE["bosses"][charId]["upgrades"].Count; i++)
        {
            if (DATA_GAMESAVE["bosses"][charId]["upgrades"][i].ToInt()
                < DATA_GAMESAVE["upgrades"][i].ToInt())
            {
                DATA_GAMESAVE["bosses"][charId]["upgrades"][i] = DATA_GAMESAVE["upgrades"][i].ToInt() * 5;
                DATA_GAMESAVE["upgrades"][i] = 0;
            }
        }

        DATA_GAMESAVE["transferedToMultiChars"] = true;
        DATA_GAMESAVE["bosses"][charId]["isPlayed"] = true;
        SaveGame();
    }

    /// <summary>
    /// A missing key is seeded with 0 before it is read.
    /// </summary>
    public static int PlayThrough
    {
        get
        {
            if (!IsPlayerPrefsHasKey("PlayThrough"))
            {
                SetPlayerPrefsInt("PlayThrough", 0);
            }
            return GetPlayerPrefsInt("PlayThrough");
        }
        set
        {
            SetPlayerPrefsInt("PlayThrough", value);
        }
    }

    /// <summary>
    /// A missing key is stored as 1, so BGM defaults to on. The setter only stores the value;
    /// RefreshSettings applies it to the mixer.
    /// </summary>
    public static bool SETTING_BGM
    {
        get
        {
            if (!IsPlayerPrefsHasKey("BGM")) SetPlayerPrefsInt("BGM", 1);
            return IsPlayerPrefsHasKey("BGM") && GetPlayerPrefsInt("BGM") == 1;
        }
        set
        {
            SetPlayerPrefsInt("BGM", value ? 1 : 0);
        }
    }
    public static bool SETTING_SFX
    {
        get
        {
            if (!IsPlayerPrefsHasKey("SFX")) SetPlayerPrefsInt("SFX", 1);
            return IsPlayerPrefsHasKey("SFX") && GetPlayerPrefsInt("SFX") == 1;
        }
        set
        {
            SetPlayerPrefsInt("SFX", value ? 1 : 0);
        }
    }
    /// <summary>
    /// Stored as an int; SetHD applies it, and only on its first call.
    /// </summary>
    public static bool SETTING_HD
    {
        get
        {
            if (!IsPlayerPrefsHasKey("HD")) SetPlayerPrefsInt("HD", 1);
            return IsPlayerPrefsHasKey("HD") && GetPlayerPrefsInt("HD") == 1;
        }
        set
        {
            SetPlayerPrefsInt("HD", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Screen height relative to the 720-pixel reference; for example, 1080 gives 1.5.
    /// </summary>
    public static float sreenRate
    {
        get { return Screen.height / refScreenHeight; }
    }

    void Awake()
    {
        // The loader scene opens again on the way to a fight (BufferManager.toGame); the first
        // ConfigManager lives on.
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        // Keeps this object, and the coroutines it runs, alive across scene loads.
        DontDestroyOnLoad(gameObject);
        instance = this;
        // instance must be assigned before LoadAll, because LoadAll starts CheckDailyEnergy
        // through instance.
        LoadAll();
    }

    void Start()
    {
        // CountTimePlayed reschedules itself, so starting it once keeps it running for the whole
        // session.
        StartCoroutine(CountTimePlayed());
    }

    /// <summary>
    /// Starts or restarts a hero's cooldown at the Game config's versusCooldown value converted
    /// from minutes to seconds; for example, 5 gives 300. The dictionary is created on first use.
    /// </summary>
    public static void AddVersusCooldown(string heroId)
    {
        if (versusCooldown == null)
        {
            versusCooldown = new Dictionary<string, float>();
        }

        if (versusCooldown.ContainsKey(heroId))
        {
            versusCooldown[heroId] = ConfigManager.CONFIG_Game["versusCooldown"].ToFloat() * 60;
        }
        else
        {
            versusCooldown.Add(heroId, ConfigManager.CONFIG_Game["versusCooldown"].ToFloat() * 60);
        }
    }

    void Update()
    {
        // Regenerates one point every minsPerEnergy * 60 seconds of frame time; with 3 minutes,
        // each frame adds deltaTime / 180. Regeneration stops at the cap, and the setter clamps
        // any overshoot.
        if (currentEnergy >= 0 && currentEnergy < maxEnergy)
        {
            currentEnergy += Time.deltaTime / (minsPerEnergy * 60);
            if (GUIManager.instance != null) GUIManager.instance.RefreshEnergy();
        }

        // Cooldowns saved at the last quit are restored only while the in-memory dictionary is
        // still null and the saved set is not empty.
        if (versusCooldown == null && DATA_GAMESAVE["versusCooldown"].Count > 0)
        {
            versusCooldown = DATA_GAMESAVE["versusCooldown"].ToDicFloat();
        }

        if(versusCooldown != null)
        {
            // Changes are gathered during the loop and applied afterwards, because the dictionary
            // is being enumerated. An entry counts down while positive and is removed on the first
            // frame it is at or below zero. Example: 0.01 left with a 0.02 frame becomes -0.01,
            // and the next frame removes it.
            List<string> clearList = new List<string>();
            List<string> bonusList = new List<string>();
            List<float> bonusValues = new List<float>();
            foreach (var item in versusCooldown)
            {
                if (item.Value > 0)
                {
                    bonusList.Add(item.Key);
                    bonusValues.Add(item.Value - Time.deltaTime);
                }
                else
                {
                    clearList.Add(item.Key);
                }
            }

            for (int i = 0; i < bonusList.Count; i++)
            {
                versusCooldown[bonusList[i]] = bonusValues[i];
            }

            foreach (var rem in clearList)
            {
                versusCooldown.Remove(rem);
            }
        }
    }

    void FixedUpdate()
    {
        // Both calls compare the cached date string with today and grant only when it changes, so
        // this polling claims the daily rewards soon after midnight.
        ClaimDailyGold();
        ClaimDailyDiamond();
    }

    /// <summary>
    /// Every 60 seconds, recomputes timePlayed and reports achievement progress as a percentage of
    /// 1200 seconds (Gamer) and 60000 seconds (HardcoreGamer). Example: timePlayed 600 reports 50
    /// and 1. Instead of looping, each run starts a fresh coroutine. The saved total changes only
    /// in OnApplicationQuit.
    /// </summary>
    IEnumerator CountTimePlayed()
    {
        yield return new WaitForSeconds(60);
        timePlayed = ConfigManager.DATA_GAMESAVE["timePlayed"].ToFloat() + Time.time;
        SingletonGame<GPSManager>.Instance.SetProgressAchievement(Achievement.achievementGamer, Mathf.RoundToInt((100f * timePlayed) / 1200));
        SingletonGame<GPSManager>.Instance.SetProgressAchievement(Achievement.achievementHardcoreGamer, Mathf.RoundToInt((100f * timePlayed) / 60000));

        StartCoroutine(CountTimePlayed());
    }

    /// <summary>
    /// Loads the claim map; a missing or empty stored string gives an empty JsonData. Then, for
    /// each configured achievement, it stores the config key, a display label and reset isUnlocked
    /// and isRevealed flags, maps id to key, and adds a false claim for any unseen id. Finally it
    /// saves the claims and passes GPSManager's sync result to callback. A repeated id makes
    /// achievementsKeys.Add throw.
    /// </summary>
    public void BuildAchievements(System.Action<bool> callback)
    {
        achievementsKeys = new Dictionary<string, string>();

        if (IsPlayerPrefsHasKey("AchievementClaims"))
        {
            string rawData = GetPlayerPrefsString("AchievementClaims");
            if (string.IsNullOrEmpty(rawData))
            {
                AchievementClaims = new JsonData();
            }
            else
            {
                AchievementClaims = JsonMapper.ToObject(rawData);
            }
        }
        else
        {
            AchievementClaims = new JsonData();
        }

        for (int i = 0; i < CONFIG_ACHIEVEMENTS.Count; i++)
        {
            var temp = CONFIG_ACHIEVEMENTS[i]["id"].ToString();
            var key = CONFIG_ACHIEVEMENTS.GetKeyByIndex(i);
            CONFIG_ACHIEVEMENTS[i]["key"] = key;
            achievementsKeys.Add(temp, key);
            // The label is the config key with "achievement" removed, then passed through
            // ToUpperFirstLetterWithSpaces.
            CONFIG_ACHIEVEMENTS[i]["label"] = key
                .Replace("achievement", string.Empty)
                .ToUpperFirstLetterWithSpaces();
            CONFIG_ACHIEVEMENTS[i]["isUnlocked"] = false;
            CONFIG_ACHIEVEMENTS[i]["isRevealed"] = false;

            if (!AchievementClaims.ContainsKey(temp))
            {
                AchievementClaims[temp] = false;
            }
        }
        SaveAchievementClaims();
        SingletonGame<GPSManager>.Instance.SyncAchievements(success => callback.Invoke(success));
    }

    public static void SaveAchievementClaims()
    {
        SaveData("AchievementClaims", AchievementClaims);
    }

    /// <summary>
    /// Creates the galaxy branch if needed and adds each star system missing from the save with
    /// default flags. Only the first system in config order starts unlocked. Every system, new or
    /// old, then gets its missing planet fields filled in. The save is written at the end.
    /// </summary>
    public void InitGalaxyData()
    {
        if (!DATA_GAMESAVE.ContainsKey("galaxy"))
        {
            DATA_GAMESAVE["galaxy"] = new JsonData();
        }

        for (int g = 0; g < CONFIG_GALAXY.Count; g++)
        {
            string systemId = CONFIG_GALAXY.GetKeyByIndex(g);
            if (!DATA_GAMESAVE["galaxy"].ContainsKey(systemId))
            {
                DATA_GAMESAVE["galaxy"][systemId] = new JsonData();
                DATA_GAMESAVE["galaxy"][systemId]["isBossWeakened"] = false;
                DATA_GAMESAVE["galaxy"][systemId]["finalBossKilled"] = false;
                DATA_GAMESAVE["galaxy"][systemId]["isUnlocked"] = g == 0;
                DATA_GAMESAVE["galaxy"][systemId]["conquers"] = 0;
                DATA_GAMESAVE["galaxy"][systemId]["planets"] = new JsonData();

            }
            InitStarSystemData(DATA_GAMESAVE["galaxy"][systemId]["planets"], systemId);
        }
        SaveGame();
    }

    /// <summary>
    /// Returns -1 when every planet after the first is conquered, 0 when not all are conquered but
    /// each has at least one boss kill, and 1 otherwise. A system with a single planet always gives
    /// -1, because both checks loop over nothing.
    /// </summary>
    public static int GetSystemBossBuffStatus(string systemId)
    {
        if (GetSystemAllPlanetsCompleted(systemId))
        {
            return -1;
        }

        if (GetSystemAllBossesKilled(systemId))
        {
            return 0;
        }

        return 1;
    }

    public static bool GetSystemAllPlanetsCompleted(string systemId)
    {
        bool areAllPlanetsCompleted = true;
        // skip first planet
        for (int pl = 1; pl < DATA_GAMESAVE["galaxy"][systemId]["planets"].Count; pl++)
        {
            if (!DATA_GAMESAVE["galaxy"][systemId]["planets"][pl]["isConquered"].ToBool())
            {
                areAllPlanetsCompleted = false;
                break;
            }
        }
        return areAllPlanetsCompleted;
    }

    public static bool GetSystemAllBossesKilled(string systemId)
    {
        bool areAllBossesKilled = true;
        // skip first planet
        for (int pl = 1; pl < DATA_GAMESAVE["galaxy"][systemId]["planets"].Count; pl++)
        {
            if (DATA_GAMESAVE["galaxy"][systemId]["planets"][pl]["bossKills"].ToInt() <= 0)
            {
                areAllBossesKilled = false;
                break;
            }
        }
        return areAllBossesKilled;
    }

    /// <summary>
    /// Unlocks the first locked system in save order and records its key for GUIManager. It does
    /// nothing when all systems are unlocked, and it does not save.
    /// </summary>
    public static void UnlockStarSystem()
    {
        for (int i = 0; i < DATA_GAMESAVE["galaxy"].Count; i++)
        {
            if (!DATA_GAMESAVE["galaxy"][i]["isUnlocked"].ToBool())
            {
                DATA_GAMESAVE["galaxy"][i]["isUnlocked"] = true;
                GUIManager.newSystemUnlockId = DATA_GAMESAVE["galaxy"].GetKeyByIndex(i);
                break;
            }
        }
    }

    /// <summary>
    /// The first "Locked" team slot becomes "Empty" and its index is recorded for GUIManager; the
    /// save is not written.
    /// </summary>
    public static void UnlockHeroSlot()
    {
        for (int i = 0; i < DATA_GAMESAVE["teamHeroes"].Count; i++)
        {
            if (DATA_GAMESAVE["teamHeroes"][i].ToString() == "Locked")
            {
                DATA_GAMESAVE["teamHeroes"][i] = "Empty";
                GUIManager.newHeroSlotIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Item slots use the marker "LOCKED", not the "Locked" used by hero slots; an unlocked item
    /// slot becomes an empty string.
    /// </summary>
    public static void UnlockItemSlot()
    {
        for (int i = 0; i < DATA_GAMESAVE["equipped"]["equipSlots"].Count; i++)
        {
            if (DATA_GAMESAVE["equipped"]["equipSlots"][i].ToString() == "LOCKED")
            {
                DATA_GAMESAVE["equipped"]["equipSlots"][i] = string.Empty;
                GUIManager.newItemSlotIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Clears only the per-run lists. bossKills, isConquered, defeatedEnemies, links and pastLinks
    /// are kept.
    /// </summary>
    public static void ResetPlanetData(JsonData planetData)
    {
        planetData["currentDefeatedEnemies"] = JsonMapper.ToObject("[]");
        planetData["takenItemNodes"] = JsonMapper.ToObject("[]");
        planetData["currentPath"] = JsonMapper.ToObject("[]");
    }

    /// <summary>
    /// Clears the current planet and location, marks the current node defeated and rebuilds team
    /// health; nothing is saved.
    /// </summary>
    public static void ResetPlanetCurrentProg()
    {
        DATA_GAMESAVE["currentEnemyHealth"] = 1;
        DATA_GAMESAVE["currentPlanet"] = string.Empty;
        DATA_GAMESAVE["playerLocation"] = string.Empty;
        DATA_GAMESAVE["currentNodeDefeated"] = true;
        ResetTeamHealth();
    }

    /// <summary>
    /// Rebuilds both lists with one entry for every team slot, including locked and empty ones:
    /// health 1 and revived 0. GameManager, when present, is told that a reset happened.
    /// </summary>
    public static void ResetTeamHealth()
    {
        Debug.Log("RESET TEAM HEALTH");
        DATA_GAMESAVE["teamHealth"] = JsonMapper.ToObject("[]");
        DATA_GAMESAVE["teamRevived"] = JsonMapper.ToObject("[]");
        for (int i = 0; i < DATA_GAMESAVE["teamHeroes"].Count; i++)
        {
            DATA_GAMESAVE["teamHealth"].Add(1);
            DATA_GAMESAVE["teamRevived"].Add(0);
        }

        if (GameManager.instance != null)
        {
            GameManager.instance.isTeamHealthReset = true;
        }
    }

    /// <summary>
    /// For each planet in the system's config, creates the planet object if it is missing and adds
    /// any missing field with an empty or false default. Writes go through the DATA_GAMESAVE path
    /// while reads use planetsData, so callers must pass that same planets object.
    /// </summary>
    public void InitStarSystemData(JsonData planetsData, string systemId)
    {
        JsonData tempData = null;
        // When the ODIN system has an "ODIN I" entry and fewer than three planets, that entry is
        // taken out before defaults are filled. After the loop it is stored under "ODIN IV",
        // replacing what the loop created there, and "ODIN I" gets fresh defaults if the config
        // lists it.
        if (systemId == "ODIN"
            && planetsData.ContainsKey("ODIN I")
            && planetsData.Count < 3)
        {
            Debug.Log("FIXING ODIN");
            tempData = planetsData["ODIN I"];
            planetsData.Remove("ODIN I");
        }
        // Galaxy
        for (int p = 0; p < CONFIG_GALAXY[systemId]["planets"].Count; p++)
        {
            string planet = CONFIG_GALAXY[systemId]["planets"].GetKeyByIndex(p);
            if (!planetsData.ContainsKey(planet))
            {
                DATA_GAMESAVE["galaxy"][systemId]["planets"][planet] = new JsonData();
            }

            if (!planetsData[planet].ContainsKey("bossKills"))
            {
                DATA_GAMESAVE["galaxy"][systemId]["planets"][planet]["bossKills"] = 0;
            }
            if (!planetsData[planet].ContainsKey("isConquered"))
            {
                DATA_GAMESAVE["galaxy"][systemId]["planets"][planet]["isConquered"] = false;
            }
            if (!planetsData[planet].ContainsKey("links"))
            {
                DATA_GAMESAVE["galaxy"][systemId]["planets"][planet]["links"] = JsonMapper.ToObject("[]");
            }
            if (!planetsData[planet].ContainsKey("defeatedEnemies"))
            {
                DATA_GAMESAVE["galaxy"][systemId]["planets"][planet]["defeatedEnemies"] = JsonMapper.ToObject("[]");
            }
            if (!planetsData[planet].ContainsKey("currentDefeatedEnemies"))
            {
                DATA_GAMESAVE["galaxy"][systemId]["planets"][planet]["currentDefeatedEnemies"] = JsonMapper.ToObject("[]");
            }
            if (!planetsData[planet].ContainsKey("takenItemNodes"))
            {
                DATA_GAMESAVE["galaxy"][systemId]["planets"][planet]["takenItemNodes"] = JsonMapper.ToObject("[]");
            }
            if (!planetsData[planet].ContainsKey("currentPath"))
            {
                DATA_GAMESAVE["galaxy"][systemId]["planets"][planet]["currentPath"] = JsonMapper.ToObject("[]");
            }
            if (!planetsData[planet].ContainsKey("pastLinks"))
            {
                DATA_GAMESAVE["galaxy"][systemId]["planets"][planet]["pastLinks"] = JsonMapper.ToObject("[]");
            }
        }
        if (tempData != null)
        {
            planetsData["ODIN IV"] = tempData;
        }
    }

    /// <summary>
    /// Runs once per save, guarded by isEmblemFixed. Every emblem after index 0 whose level is
    /// exactly 1 is set to 0. The change stays in memory until a later SaveGame.
    /// </summary>
    public void FixEmblem()
    {
        if(ConfigManager.DATA_GAMESAVE.ContainsKey("isEmblemFixed")
            && ConfigManager.DATA_GAMESAVE["isEmblemFixed"].ToBool())
        {
            return;
        }
        for (int i = 1; i < ConfigManager.DATA_GAMESAVE["equipped"]["emblems"].Count; i++)
        {
            if (ConfigManager.DATA_GAMESAVE["equipped"]["emblems"][i].ToInt() == 1)
                ConfigManager.DATA_GAMESAVE["equipped"]["emblems"][i] = 0;
        }
        ConfigManager.DATA_GAMESAVE["isEmblemFixed"] = true;
    }

    /// <summary>
    /// The first pass empties equip slots holding an emblem at level 0. The second then clears each
    /// hero's emblem when no slot still holds it, so running the passes in this order also drops
    /// heroes' references to emblems the first pass removed.
    /// </summary>
    public void ValidateEquippedEmblems()
    {
        for (int j = 0; j < DATA_GAMESAVE["equipped"]["equipSlots"].Count; j++)
        {
            string emblemId = DATA_GAMESAVE["equipped"]["equipSlots"][j].ToString();
            if(!string.IsNullOrEmpty(emblemId)
                && DATA_GAMESAVE["equipped"]["emblems"][emblemId].ToInt() == 0)
            {
                DATA_GAMESAVE["equipped"]["equipSlots"][j] = string.Empty;
            }
        }

        for (int i = 0; i < DATA_GAMESAVE["bosses"].Count; i++)
        {
            string emblemId = DATA_GAMESAVE["bosses"][i]["emblem"].ToString();
            
            if (!string.IsNullOrEmpty(emblemId)
                && !DATA_GAMESAVE["equipped"]["equipSlots"].ContainsString(emblemId))
            {
                DATA_GAMESAVE["bosses"][i]["emblem"] = string.Empty;
            }
        }
    }

    /// <summary>
    /// Merges the old "Green Arrow" hero entry into "GreenArrow", but only for keys that
    /// "GreenArrow" already has. Strings, numbers (as double, through float) and booleans are
    /// copied; objects and arrays are not. The old entry is then removed. "GreenArrow" must already
    /// exist, which validation against the default save supplies.
    /// </summary>
    public void FixGreenArrow()
    {
        if (DATA_GAMESAVE["bosses"].ContainsKey("Green Arrow"))
        {
            for (int i = 0; i < DATA_GAMESAVE["bosses"]["Green Arrow"].Count; i++)
            {
                string key = DATA_GAMESAVE["bosses"]["Green Arrow"].GetKeyByIndex(i);
                if (DATA_GAMESAVE["bosses"]["GreenArrow"].ContainsKey(key))
                {
                    JsonData temp = DATA_GAMESAVE["bosses"]["Green Arrow"][key];
                    if (temp.IsString)
                    {
                        DATA_GAMESAVE["bosses"]["GreenArrow"][key] = temp.ToString();
                    }
                    else if (temp.IsInt || temp.IsLong || temp.IsDouble)
                    {
                        DATA_GAMESAVE["bosses"]["GreenArrow"][key] = (double)temp.ToFloat();
                    }
                    else if (temp.IsBoolean)
                    {
                        DATA_GAMESAVE["bosses"]["GreenArrow"][key] = temp.ToBool();
                    }
                }
            }
            DATA_GAMESAVE["bosses"].Remove("Green Arrow");
        }
    }

    /// <summary>
    /// Only ever sets doneTutorial to true, when either listed tutorial step is done; it never
    /// clears it.
    /// </summary>
    public void FixTutorialDone()
    {
        if(DATA_GAMESAVE["tutorial"]["Level4"]["isDone"].ToBool()
            || DATA_GAMESAVE["tutorial"]["Combined"]["isDone"].ToBool())
        {
            DATA_GAMESAVE["doneTutorial"] = true;
        }
    }

    /// <summary>
    /// Clamps only the stored PlayerPrefs value to the range 0 to maxEnergy, so it relies on
    /// RefreshMaxEnergy having set the cap. A missing key reads as 0 and is left as is.
    /// </summary>
    public void FixEnergy()
    {
        if(GetPlayerPrefsFloat("energy") < 0)
        {
            SetPlayerPrefsFloat("energy", maxEnergy);

        }else if (GetPlayerPrefsFloat("energy") > maxEnergy)
        {
            SetPlayerPrefsFloat("energy", maxEnergy);
        }
    }

    public void LoadAll()
    {
        // Configs load before the save, because LoadData checks the save against the GameSave
        // config file and the later steps read CONFIG_Game.
        CONFIG_GALAXY = LoadConfig("Galaxy");
        CONFIG_TOOLTIP = LoadConfig("Tooltips");
        CONFIG_HELP = LoadConfig("Help");
        CONFIG_ACHIEVEMENTS = LoadConfig("Achievements");
        CONFIG_Equips = LoadConfig("Equips");
        CONFIG_Game = LoadConfig("Game");
        systemBossStrengthenRate = CONFIG_Game["systemBossStrengthenRate"].ToInt();
        maxArmorPRdif = CONFIG_Game["maxArmorPRdif"].ToInt();
        armorInitFactor = CONFIG_Game["armorInitFactor"].ToFloat();
        armorTensIncr = CONFIG_Game["armorTensIncr"].ToFloat();
        jumpOnKnockedDownBonus = CONFIG_Game["jumpOnKnockedDownBonus"].ToFloat();
        prDiffResistFactor = CONFIG_Game["prDiffResistFactor"].ToFloat();
        prExpBonusRate = CONFIG_Game["prExpBonusRate"].ToFloat();
        CONFIG_Tutorials = CONFIG_Game["tutorial"];
        CONFIG_Upgrades = LoadConfig("Upgrades");
        CONFIG_IAP = LoadConfig("IAP");
        CONFIG_AI = LoadConfig("AI");
        CONFIG_CHARACTERS = LoadConfig("Characters");
        CONFIG_SKILLS = LoadConfig("Skills");
        // On a first run this copies the default GameSave config and stores it straight away.
        DATA_GAMESAVE = LoadData("GameSave");
        bloodVampireRate = CONFIG_Game["bloodVampireRate"].ToFloat();
        bloodVampireChance = CONFIG_Game["bloodVampireChance"].ToFloat();

        // Character Convert
        if (!string.IsNullOrEmpty(DATA_GAMESAVE["character"].ToString()))
        {
            charId = DATA_GAMESAVE["character"].ToString();
            ConvertToMultiChars();
        }

        // Migrations and fixes run before InitGalaxyData and RefreshMaxEnergy, which read the
        // galaxy and boss data these steps repair; FixEnergy clamps to the cap, so it runs after.
        ConvertToV20();
        FixGreenArrow();
        FixTutorialDone();
        FixEmblem();
        ValidateEquippedEmblems();
        // InitGalaxyData ends with SaveGame, which also writes the in-memory changes made just
        // before it by FixGreenArrow, FixTutorialDone, FixEmblem and ValidateEquippedEmblems.
        InitGalaxyData();
        LoadSkillData();

        currentHeroIds = DATA_GAMESAVE["story"]["bosses"].ToArrayString();
        currentMapIds = DATA_GAMESAVE["story"]["maps"].ToArrayString();

        level_healthMultAdd = CONFIG_AI["StoryLevel"]["healthMultAdd"].ToFloat(); ;
        level_manaMultAdd = CONFIG_AI["StoryLevel"]["manaMultAdd"].ToFloat(); ;
        level_damageMultAdd = CONFIG_AI["StoryLevel"]["damageMultAdd"].ToFloat(); ;
        burnUpgradeRate = CONFIG_Game["burnUpgradeRate"].ToFloat();
        spellUpgradeManaRate = CONFIG_Game["spellUpgradeManaRate"].ToFloat();

        ApplySettings();

        // Builds the final story roster: each storyHeroes entry indexes baseHeroIds, so [0, 2]
        // gives Goku and Ironman, and each storyMaps entry is appended to "Map", so 3 gives Map3.
        currentHeroIds = new string[CONFIG_Game["storyHeroes"].Count];
        for (int i = 0; i < CONFIG_Game["storyHeroes"].Count; i++)
        {
            currentHeroIds[i] = baseHeroIds[CONFIG_Game["storyHeroes"][i].ToInt()];
        }
        currentMapIds = new string[CONFIG_Game["storyMaps"].Count];
        for (int i = 0; i < CONFIG_Game["storyMaps"].Count; i++)
        {
            currentMapIds[i] = "Map" + CONFIG_Game["storyMaps"][i].ToString();
        }
        // The cap is derived from boss kills before FixEnergy clamps the stored energy to it.
        baseMaxEnergy = CONFIG_Game["energy"]["maxEnergy"].ToFloat();
        maxIncrPerPlanet = CONFIG_Game["energy"]["maxIncrPerPlanet"].ToFloat();
        RefreshMaxEnergy();
        FixEnergy();
        minsPerEnergy = CONFIG_Game["energy"]["minsPerEnergy"].ToFloat();
        energyPerDiamond = CONFIG_Game["energy"]["energyPerDiamond"].ToFloat();
        winCostEnergy = CONFIG_Game["energy"]["winCostEnergy"].ToFloat();
        winCostEnergyGalactic = CONFIG_Game["energy"]["winCostEnergyGalactic"].ToFloat();
        loseCostEnergy = CONFIG_Game["energy"]["loseCostEnergy"].ToFloat();
        // Started on the singleton, which Awake assigned before calling LoadAll.
        instance.StartCoroutine(instance.CheckDailyEnergy());

        RefreshLoginDebug();

        // The full save is written to the log only for a debug login or when running in the
        // Windows editor.
        if (isLoggedInDebug
            || Application.platform == RuntimePlatform.WindowsEditor)
        {
            Debug.Log("SAVE DATA " + this.name + ": " + DATA_GAMESAVE.ToFormatedJson());
        }
    }

    public static void RefreshLoginDebug()
    {
        // The save's debugLogin holds the index from DebugLogin; a missing key or a negative value
        // means no debug login.
        isLoggedInDebug = DATA_GAMESAVE.ContainsKey("debugLogin")
        && DATA_GAMESAVE["debugLogin"].ToInt() >= 0;
        if (isLoggedInDebug)
        {
            debugLoginId = DATA_GAMESAVE["debugLogin"].ToInt();
        }
    }

    /// <summary>
    /// Runs once per save, guarded by isV20. Saves with recorded play time are refunded the gold
    /// spent on upgrades, their upgrades are reset, analog input is enabled and a message is
    /// queued. The gold total is computed before ResetUpgrades, because it is derived from the
    /// current levels. New saves only get the flag.
    /// </summary>
    void ConvertToV20()
    {
        if (!DATA_GAMESAVE.ContainsKey("isV20"))
        {
            if (DATA_GAMESAVE["timePlayed"].ToFloat() > 0)
            {
                float upgradesGold = GetTotalGoldUpgraded();
                DATA_GAMESAVE["gold"] = DATA_GAMESAVE["gold"].ToFloat() + upgradesGold;
                ResetUpgrades();
                DATA_GAMESAVE["settings"]["isAnalog"] = true;
                isQueuedV20Message = true;
            }
            DATA_GAMESAVE["isV20"] = true;
            SaveGame();
        }
    }

    /// <summary>
    /// Example: baseMaxEnergy 50, maxIncrPerPlanet 10 and three planets with boss kills give 80.
    /// Current energy is not re-clamped here; the setter does that on its next write.
    /// </summary>
    public static void RefreshMaxEnergy()
    {
        float incrEnergy = 0f;
        for (int i = 0; i < DATA_GAMESAVE["galaxy"].Count; i++)
        {
            for (int j = 0; j < DATA_GAMESAVE["galaxy"][i]["planets"].Count; j++)
            {
                if (DATA_GAMESAVE["galaxy"][i]["planets"][j]["bossKills"].ToInt() > 0)
                    incrEnergy += maxIncrPerPlanet;
            }
        }
        maxEnergy = baseMaxEnergy + incrEnergy;
    }

    /// <summary>
    /// Claims the daily refill once, waits one second and ends; it does not repeat.
    /// </summary>
    public IEnumerator CheckDailyEnergy()
    {
        ClaimDailyEnergy();
        yield return new WaitForSeconds(1);
    }

    /// <summary>
    /// 0 dB plays the group at unity gain; -80 dB is the mixer's lowest level.
    /// </summary>
    public static void SetBGM(bool isOn)
    {
        AudioManager.instance.mixerGroupBGM.audioMixer.SetFloat("BGM_Volume", isOn ? 0 : -80);
    }

    public static void SetSFX(bool isOn)
    {
        AudioManager.instance.mixerGroupSFX.audioMixer.SetFloat("SFX_Volume", isOn ? 0 : -80);
    }

    /// <summary>
    /// Applies only on the first call in a process. It caps the display height at 720 for HD or 360
    /// otherwise, keeping the display's aspect ratio. Example: a 1920x1080 display with HD off
    /// becomes 640x360 full screen. A display no taller than the cap is left unchanged.
    /// </summary>
    public static void SetHD(bool isOn)
    {
        if (isRezSet)
            return;
        isRezSet = true;
        maxScreenHeight = isOn ? 720 : 360;
        float ratio = (float)Screen.currentResolution.width / (float)Screen.currentResolution.height;
        if (Screen.currentResolution.height > maxScreenHeight)
        {
            Screen.SetResolution(Mathf.RoundToInt(ratio * maxScreenHeight), maxScreenHeight, true);
        }
        ApplyRefRes();
    }

    public static void ApplyRefRes()
    {
    }

    /// <summary>
    /// Pushes the stored BGM and SFX settings into the audio mixer.
    /// </summary>
    public static void RefreshSettings()
    {
        SetBGM(ConfigManager.SETTING_BGM);
        SetSFX(ConfigManager.SETTING_SFX);
    }

    public void ApplySettings()
    {
        // storyId keeps its previous value when the save has no storyId key.
        if (DATA_GAMESAVE.ContainsKey("storyId"))
        {
            storyId = DATA_GAMESAVE["storyId"].ToString();
        }
        // A locked frame rate is 35 frames per second.
        Application.targetFrameRate = SETTING_Lockfps ? 35 : maxUpgradeLevel;
        SetHD(SETTING_HD);
    }

    /// <summary>
    /// Each entry of the Skills config's "small" section is converted with SkillData.FromJson and
    /// stored under its key.
    /// </summary>
    public static void LoadSkillData()
    {
        JsonData temp = CONFIG_SKILLS["small"];
        CONFIG_SmallSkillData = new Dictionary<string, SkillData>();
        for (int i = 0; i < temp.Count; i++)
        {
            CONFIG_SmallSkillData.Add(temp.GetKeyByIndex(i), SkillData.FromJson(temp[i]));
        }
    }

    /// <summary>
    /// A missing or empty stored string gives a fresh copy of the default config, which is saved at
    /// once. Otherwise the text is parsed, and keys that the default GameSave config has but the
    /// stored save lacks are added.
    /// </summary>
    public static JsonData LoadData(string name)
    {
        string savedData = GetPlayerPrefsString(name);

        if (string.IsNullOrEmpty(savedData))
        {
            JsonData jData = LoadConfig(name);
            SaveData(name, jData);
            return jData;
        }

        // Stored text where a versusCooldown key is followed directly by the dmgBooster key name
        // cannot be parsed as intended; the replacement inserts an empty versusCooldown object
        // before dmgBooster so that parsing succeeds.
        if(savedData.Contains("\"versusCooldown\":\"dmgBooster\""))
        {
            savedData = savedData.Replace("\"versusCooldown\":\"dmgBooster\"", "\"versusCooldown\":{},\"dmgBooster\"");
        }

        JsonData defData = JsonMapper.ToObject(savedData);
        JsonData jsonData = ValidateData(defData, name);
        return jsonData;
    }

    public static JsonData ValidateData(JsonData data, string name)
    {
        return ValidateDataRecusive(
            data, 
            LoadConfig(name));
    }

    /// <summary>
    /// For every key in refData: a missing key gets a clone of the reference value, a null value
    /// becomes an empty JsonData, and a nested object is checked recursively. Arrays and scalars
    /// already in the save are kept as they are, and keys found only in the save remain. Example:
    /// defaults {gold:0, settings:{isAnalog:false, sound:1}} against save
    /// {settings:{isAnalog:true}} adds gold and sound and keeps isAnalog true.
    /// </summary>
    public static JsonData ValidateDataRecusive(JsonData targetData, JsonData refData)
    {
        for (int i = 0; i < refData.Count; i++)
        {
            string key = refData.GetKeyByIndex(i);
            if (!targetData.ContainsKey(key))
            {
                targetData[key] = refData[key].CloneData(false);
            }
            else if (targetData[key] == null)
            {
                targetData[key] = new JsonData();
            }
            else if (targetData[key].IsObject)
            {
                targetData[key] = ValidateDataRecusive(targetData[key], refData[key]);
            }
        }
        return targetData;
    }

    public static bool IsPlayerPrefsHasKey(string name)
    {
        return PlayerPrefs.HasKey(betaPrefix + name);
    }

    public static string GetPlayerPrefsString(string name)
    {
        return PlayerPrefs.GetString(betaPrefix + name);
    }

    /// <summary>
    /// Each setter writes PlayerPrefs to disk straight away unless isSave is false, which lets
    /// several writes be grouped before one Save.
    /// </summary>
    public static void SetPlayerPrefsString(string name, string data, bool isSave = true)
    {
        PlayerPrefs.SetString(betaPrefix + name, data);
        if (isSave) PlayerPrefs.Save();
    }

    public static float GetPlayerPrefsFloat(string name)
    {
        return PlayerPrefs.GetFloat(betaPrefix + name);
    }

    public static void SetPlayerPrefsFloat(string name, float data, bool isSave = true)
    {
        PlayerPrefs.SetFloat(betaPrefix + name, data);
        if (isSave) PlayerPrefs.Save();
    }

    public static int GetPlayerPrefsInt(string name)
    {
        return PlayerPrefs.GetInt(betaPrefix + name);
    }

    public static void SetPlayerPrefsInt(string name, int data, bool isSave = true)
    {
        PlayerPrefs.SetInt(betaPrefix + name, data);
        if (isSave) PlayerPrefs.Save();
    }

    public static void SaveData(string name, JsonData data)
    {
        // Written through a JsonWriter: JsonData.ToJson() keeps the text of its first call and
        // would miss later changes made below the top level.
        JsonWriter writer = new JsonWriter();
        data.ToJson(writer);
        // The whole tree is stored as one string under the given key.
        SetPlayerPrefsString(name, writer.ToString());
    }

    public static JsonData LoadConfig(string name)
    {
        // Reads the TextAsset at Resources/Configs/name. If the asset is missing, Resources.Load
        // returns null and the ToString call in ReadFile throws.
        return JsonMapper.ToObject(ReadFile("Configs/" + name));
    }

    public static string ReadFile(string path)
    {
        return Resources.Load(path).ToString();
    }

    public static void SaveGame()
    {
        SaveData("GameSave", DATA_GAMESAVE);
    }

    /// <summary>
    /// Rounds the change to a whole number and floors the result at 0. Example: rep 10 plus -25.4
    /// rounds to -25, giving -15, which is stored as 0.
    /// </summary>
    public static void AddRep(float amount, bool save = true)
    {
        amount = Mathf.RoundToInt(amount);
        float currentRep = DATA_GAMESAVE["rep"].ToFloat();
        float newValue = currentRep + amount;
        if (newValue < 0)
            newValue = 0;

        DATA_GAMESAVE["rep"] = (double)newValue;
        if (GUIManager.instance != null)
            GUIManager.instance.RefreshRep();
        if (save)
            SaveGame();
    }

    /// <summary>
    /// Rounds the change to a whole number. Only positive amounts add to the lifetime GoldGained
    /// total and its achievements. Unlike AddRep, no floor is applied to the balance.
    /// </summary>
    public static void AddGold(float amount, bool save = true)
    {
        amount = Mathf.RoundToInt(amount);
        if (amount > 0)
        {
            AddGoldGained(amount);
        }
        float currentGold = DATA_GAMESAVE["gold"].ToFloat();
        DATA_GAMESAVE["gold"] = (double)(currentGold + amount);
        if (GUIManager.instance != null)
            GUIManager.instance.RefreshGold();
        if (save)
            SaveGame();
    }

    /// <summary>
    /// Diamonds share the gold display, so the GUI refresh is RefreshGold.
    /// </summary>
    public static void AddDiamond(float amount, bool save = true)
    {
        amount = Mathf.RoundToInt(amount);
        float current = DATA_GAMESAVE["diamond"].ToFloat();
        DATA_GAMESAVE["diamond"] = (double)(current + amount);
        if (GUIManager.instance != null)
            GUIManager.instance.RefreshGold();
        if (save)
            SaveGame();
    }

    /// <summary>
    /// The factor steps up every ten levels because level / 10 is integer division, and the result
    /// x / (1 + x) approaches 1 without reaching it. Example: level 20 gives a factor of 0.02, so x
    /// = 0.4 and the result is 0.4 / 1.4, about 0.286. Level 19 uses 0.015.
    /// </summary>
    public static float GetPRDifBonus(int level)
    {
        // e.g. if level is 20, increment in %IB is 0.01 * (20 / 10) = 0.02
        float incrPerArmorLevel = armorInitFactor + armorTensIncr * (level / 10);

        return incrPerArmorLevel * level / (1 + incrPerArmorLevel * level);
    }

    /// <summary>
    /// Armor and Resist use the same saturating curve as GetPRDifBonus, rounded to three decimals.
    /// Other ids look up a per-level increment from the config's "incr" table by band (level / 10).
    /// Health and Mana multiply that increment by the level. Melee and Spell treat the product as a
    /// percent: an increment of 2 at level 15 gives 30, which becomes 0.3. The table must reach
    /// index level / 10; level 50 needs six entries. Any other id returns 0.
    /// </summary>
    public static float GetUpgradeAmount(string id, int level)
    {
        float amount = 0;

        if (id.In(new string[] { "Armor", "Resist" }))
        {
            // e.g. if level is 20, increment in %IB is 0.01 * (20 / 10) = 0.02
            float incrPerArmorLevel = armorInitFactor + armorTensIncr * (level / 10);

            amount = Mathf.Round(1000 * incrPerArmorLevel * level / (1 + incrPerArmorLevel * level)) / 1000;
        }
        else
        {
            float incrPerLevel = CONFIG_Upgrades[id]["incr"][level / 10].ToFloat();
            if (id.In(new string[] { "Health", "Mana" }))
            {
                amount = incrPerLevel * level;
            }
            else if (id.In(new string[] { "Melee", "Spell" }))
            {
                amount = Mathf.Round(1000 * (incrPerLevel * level) / 100) / 1000;
            }
        }

        return amount;
    }

    public static float GetCurrentUpgradeAmount(string id, string charId)
    {
        // An empty hero id gives 0. Here the hero's upgrades are read by stat name, so each hero's
        // upgrades object must have keys such as "Melee".
        if (string.IsNullOrEmpty(charId)) return 0;
        return GetUpgradeAmount(id, DATA_GAMESAVE["bosses"][charId]["upgrades"][id].ToInt());
    }

    /// <summary>
    /// Returns the gold paid for a duplicate. An emblem that is new, or received at a higher level
    /// while below maxEmblemQuantity, is stored at the new level. Otherwise level times the
    /// config's emblemDupGold is paid: level 2 with emblemDupGold 100 gives 200. Only that
    /// duplicate path saves, through AddGold. The loop then scans every stored emblem level to
    /// decide the Collector and Completionist achievements.
    /// </summary>
    public static int AddEmblem(string emblemId, int level)
    {
        int convertedGold = 0;
        if (DATA_GAMESAVE["equipped"]["emblems"].ContainsKey(emblemId))
        {
            int lastLvl = DATA_GAMESAVE["equipped"]["emblems"][emblemId].ToInt();
            if (lastLvl < level && lastLvl < maxEmblemQuantity)
            {
                DATA_GAMESAVE["equipped"]["emblems"][emblemId] = level;
                convertedGold = 0;
            }
            else
            {
                Debug.Log("Lesser level emblem -> convert to gold");
                convertedGold = level * ConfigManager.CONFIG_Game["emblemDupGold"].ToInt();
                AddGold(convertedGold);
            }
        }
        else
        {
            DATA_GAMESAVE["equipped"]["emblems"][emblemId] = level;
            convertedGold = 0;
        }
        SingletonGame<GPSManager>.Instance.UnLockAchievement(Achievement.achievementWoooShiny);
        bool hasAllEmblems = true;
        bool hasAllMaxEmblems = true;
        for (int i = 0; i < DATA_GAMESAVE["equipped"]["emblems"].Count; i++)
        {
            int emblemLevel = DATA_GAMESAVE["equipped"]["emblems"][i].ToInt();
            if (emblemLevel <= 0)
            {
                hasAllEmblems = false;
            }
            else if (emblemLevel < maxEmblemQuantity)
            {
                hasAllMaxEmblems = false;
            }
        }
        if (hasAllEmblems) SingletonGame<GPSManager>.Instance.UnLockAchievement(Achievement.achievementCollector);
        if (hasAllMaxEmblems) SingletonGame<GPSManager>.Instance.UnLockAchievement(Achievement.achievementCompletionist);
        return convertedGold;
    }

    public static float GetStoryLevel()
    {
        // Stage counts down to level: with maxStageLevel 20, stage 1 gives 20 and stage 20 gives
        // 1.
        float result = maxStageLevel - DATA_GAMESAVE["story"]["stage"].ToInt() + 1;
        Debug.Log("GetStoryLevel " + result);
        return result;
    }

    public static float GetStoryScore()
    {
        float sumScore = 0;
        for (int i = 0; i < DATA_GAMESAVE["story"]["score"].Count; i++)
        {
            sumScore += DATA_GAMESAVE["story"]["score"][i].ToInt();
        }
        return sumScore;
    }

    /// <summary>
    /// Falls back to charId when no hero id is given and returns 0 when there is no hero. The hero
    /// level is truncated to a whole number before the stats are computed.
    /// </summary>
    public static int GetPowerRating(string cId = null)
    {
        float result = 0;
        if (string.IsNullOrEmpty(cId)) cId = charId;
        if (!string.IsNullOrEmpty(cId))
        {
            JsonData temp = DATA_GAMESAVE["bosses"][cId]["upgrades"];
            int heroLevel = (int)GetHeroLevel(cId);
            result = GetPowerRatingOmni(cId, heroLevel,
                temp["Health"].ToInt(),
                temp["Mana"].ToInt(),
                temp["Armor"].ToInt(),
                temp["Resist"].ToInt(),
                temp["Melee"].ToInt(),
                temp["Spell"].ToInt());
        }

        return (int)result;
    }

    /// <summary>
    /// Armor and Resist fractions are scaled by 1500 and Melee and Spell fractions by 100. The six
    /// results are averaged, multiplied by powerRatingStatRate and added to 37, then truncated.
    /// Example: stats summing to 600 give 37 + 0.4 * 100 = 77.
    /// </summary>
    public static int GetPowerRatingOmni(string cId, int hLevel, int health, int mana, int armor, int resist, int melee, int spell)
    {
        float result = 0;
        if (!string.IsNullOrEmpty(cId))
        {
            float healthStat = GetTotalUpgradeAmountOmni(cId, "Health", health, hLevel);
            float manaStat = GetTotalUpgradeAmountOmni(cId, "Mana", mana, hLevel);
            float armorStat = GetTotalUpgradeAmountOmni(cId, "Armor", armor, hLevel) * 1500;
            float resistStat = GetTotalUpgradeAmountOmni(cId, "Resist", resist, hLevel) * 1500;
            float meleeStat = GetTotalUpgradeAmountOmni(cId, "Melee", melee, hLevel) * 100;
            float spellStat = GetTotalUpgradeAmountOmni(cId, "Spell", spell, hLevel) * 100;

            result = 37 + powerRatingStatRate *
                (healthStat + manaStat + armorStat + resistStat + meleeStat + spellStat) / 6;
        }

        return (int)result;
    }

    /// <summary>
    /// AI opponents use one upgrade level for all six stats.
    /// </summary>
    public static int GetPowerRatingAi(string cId, int upgradeLevel, int heroLevel)
    {
        return GetPowerRatingOmni(cId, heroLevel, upgradeLevel, upgradeLevel, upgradeLevel, upgradeLevel, upgradeLevel, upgradeLevel);
    }

    public static float GetNetWorth()
    {
        // Net worth is lifetime gold gained, not the current balance.
        return GoldGained;
    }

    /// <summary>
    /// Kept as an int in its own PlayerPrefs key, separate from the save's gold; a missing key is
    /// seeded with 0.
    /// </summary>
    public static int GoldGained
    {
        get
        {
            if (!IsPlayerPrefsHasKey("goldGained"))
                SetPlayerPrefsInt("goldGained", 0);
            return GetPlayerPrefsInt("goldGained");
        }
        set
        {
            SetPlayerPrefsInt("goldGained", value);
        }
    }

    /// <summary>
    /// Also reports net worth and percentage progress toward 10,000, 100,000 and 1,000,000 gold.
    /// Example: 30,000 gold reports 300, 30 and 3; values above 100 are passed on as they are.
    /// </summary>
    public static void AddGoldGained(float amount)
    {
        GoldGained += (int)amount;
        SingletonGame<GPSManager>.Instance.PutNetWorth();

        SingletonGame<GPSManager>.Instance.SetProgressAchievement(Achievement.achievementDealer, Mathf.RoundToInt((100f * GoldGained) / 10000f));
        SingletonGame<GPSManager>.Instance.SetProgressAchievement(Achievement.achievementBroker, Mathf.RoundToInt((100f * GoldGained) / 100000f));
        SingletonGame<GPSManager>.Instance.SetProgressAchievement(Achievement.achievementTycoon, Mathf.RoundToInt((100f * GoldGained) / 1000000f));
    }

    void OnApplicationQuit()
    {
        // Cooldowns are copied back into the save, or replaced by an empty JsonData when there are
        // none, so Update can restore them on the next launch.
        if (versusCooldown != null)
        {
            DATA_GAMESAVE["versusCooldown"] = versusCooldown.ToJsonData();
        }
        else
        {
            DATA_GAMESAVE["versusCooldown"] = new JsonData();
        }

        // Time.time counts seconds since startup, so this adds the whole session to the saved
        // total.
        DATA_GAMESAVE["timePlayed"] = (double)(DATA_GAMESAVE["timePlayed"].ToFloat() + Time.time);

        SaveGame();
    }

    void OnDisable()
    {
        // Stores energy and the time it was saved, which LoadEnergy uses to credit regeneration
        // later.
        SaveEnergy();
    }

    void OnEnable()
    {
        // minsPerEnergy is zero until LoadAll has read the Game config; this guard keeps
        // LoadEnergy from dividing elapsed time by zero.
        if (minsPerEnergy > 0)
        {
            LoadEnergy();
        }
    }

    /// <summary>
    /// Returns only the stats whose configured level is above zero, keyed by stat name.
    /// </summary>
    public static Dictionary<string, int> GetEmblemStats(string emblemId)
    {
        Dictionary<string, int> result = new Dictionary<string, int>();

        for (int i = 0; i < CONFIG_Equips["emblem"][emblemId]["stats"].Count; i++)
        {
            // Stat Level
            int statLvl = CONFIG_Equips["emblem"][emblemId]["stats"][i].ToInt();
            // StatBuff
            if (statLvl > 0)
            {
                result.Add(CONFIG_Equips["emblem"][emblemId]["stats"].GetKeyByIndex(i), statLvl);
            }
        }
        return result;
    }

    public static float GetHeroLevel(string heroId)
    {
        float result = 0;
        float currentExp = ConfigManager.DATA_GAMESAVE["bosses"][heroId]["exp"].ToFloat();
        result = GetLevelByExp(currentExp);
        return result;
    }

    /// <summary>
    /// Walks the thresholds from the top and takes the first one the experience reaches, then
    /// interpolates toward the next threshold. Example: with [0,100,300], exp 200 gives 1 + 100/200
    /// = 1.5, exp 300 or more gives exactly 2, and exp below the first threshold gives 0. Callers
    /// cast the result to int to get the whole level.
    /// </summary>
    public static float GetLevelByExp(float heroExp)
    {
        float level = 0;
        for (int i = CONFIG_Game["expLevels"].Count - 1; i >= 0; i--)
        {
            float prevLvlExp = CONFIG_Game["expLevels"][i].ToFloat();
            if (prevLvlExp <= heroExp)
            {
                if (i < CONFIG_Game["expLevels"].Count - 1)
                {
                    float nextLvlExp = CONFIG_Game["expLevels"][i + 1].ToFloat();
                    float currentLvlExp = prevLvlExp;
                    float expDiff = nextLvlExp - currentLvlExp;

                    level = (float)i + (heroExp - currentLvlExp) / expDiff;
                }
                else
                {
                    level = i;
                }
                // Early leave from loop
                break;
            }
        }
        return level;
    }

    public static float GetTotalUpgradeAmount(string heroId, string statId, int level)
    {
        int heroLevel = (int)GetHeroLevel(heroId);
        return GetTotalUpgradeAmountOmni(heroId, statId, level, heroLevel);
    }

    /// <summary>
    /// Health and Mana start from the Game config's baseHealth or baseMana; the other stats start
    /// at 0. Every stat is multiplied by the character's lower-case statId plus "Bonus" value, such
    /// as healthBonus. Non-armor stats also gain the amount for an upgrade level of 10 times the
    /// hero level. Example: base 100, incr [10,11,12], level 5 and hero level 2 give 100 + 50 + 240
    /// = 390, times a bonus of 1.2 = 468.
    /// </summary>
    public static float GetTotalUpgradeAmountOmni(string heroId, string statId, int level, int heroLevel)
    {
        float baseStat = 0;
        float bonus = 0;
        switch (statId)
        {
            case "Health":
            case "Mana":
                baseStat = CONFIG_Game["base" + statId].ToFloat();
                break;
            default:
                // NOTE - Do nothing
                break;
        }

        bonus = CONFIG_CHARACTERS[heroId][statId.ToLower() + "Bonus"].ToFloat();

        if (statId.In(new string[] { "Armor", "Resist" }))
        {
            return (baseStat + GetUpgradeAmount(statId, level)) * bonus;
        }
        else
        {
            return (baseStat + GetUpgradeAmount(statId, level) + GetUpgradeAmount(statId, 10 * heroLevel)) * bonus;
        }
    }

    /// <summary>
    /// The gain from the previous upgrade level to this one, with the hero's current level held
    /// fixed.
    /// </summary>
    public static float GetAddedUpgradeAmount(string heroId, string statId, int level)
    {
        float oldAmount = GetTotalUpgradeAmount(heroId, statId, level - 1);
        float newAmount = GetTotalUpgradeAmount(heroId, statId, level);
        return newAmount - oldAmount;
    }

    /// <summary>
    /// Builds a rich-text chain of class names, each coloured by the Game config's classColors at
    /// that class index, in classOrder and joined by " &gt; ". The chain repeats the first class at
    /// the end to show that the order wraps round.
    /// </summary>
    public static string GetClassString()
    {
        string result = string.Empty;
        for (int i = 0; i < classOrder.Count; i++)
        {
            result += "<color=#" + CONFIG_Game["classColors"][classOrder[i]].ToString()
                + ">" + heroClasses[classOrder[i]]
                + "</color> > ";
        }
        result += "<color=#" + CONFIG_Game["classColors"][classOrder[0]].ToString()
            + ">" + heroClasses[classOrder[0]]
            + "</color>";
        return result;
    }

    /// <summary>
    /// Like the other debug helpers that do not call SaveGame, these changes stay in memory until
    /// something else saves.
    /// </summary>
    public static void DebugUnlockHeroes()
    {
        for (int i = 0; i < DATA_GAMESAVE["bosses"].Count; i++)
        {
            DATA_GAMESAVE["bosses"][i]["unlocked"] = true;
            DATA_GAMESAVE["bosses"][i]["isTransUnlocked"] = true;
        }
    }

    public static void DebugUnlockStarSystems()
    {
        for (int i = 0; i < DATA_GAMESAVE["galaxy"].Count; i++)
        {
            DATA_GAMESAVE["galaxy"][i]["isUnlocked"] = true;
        }
    }

    public static void DebugUnlockHeroSlots()
    {
        for (int i = 0; i < DATA_GAMESAVE["teamHeroes"].Count; i++)
        {
            if (DATA_GAMESAVE["teamHeroes"][i].ToString() == "Locked")
            {
                DATA_GAMESAVE["teamHeroes"][i] = "Empty";
            }
        }
    }

    public static void DebugSetHeroesMaxLevel()
    {
        for (int i = 0; i < DATA_GAMESAVE["bosses"].Count; i++)
        {
            // Experience at the last threshold makes GetLevelByExp return the top level exactly.
            DATA_GAMESAVE["bosses"][i]["exp"] = (double)CONFIG_Game["expLevels"][CONFIG_Game["expLevels"].Count - 1].ToFloat();
            for (int j = 0; j < DATA_GAMESAVE["bosses"][i]["upgrades"].Count; j++)
            {
                DATA_GAMESAVE["bosses"][i]["upgrades"][j] = maxUpgradeLevel;
            }
        }
    }

    public static void DebugAddHeroesExp()
    {
        for (int i = 0; i < DATA_GAMESAVE["bosses"].Count; i++)
        {
            // Goes through AddExp, so the level-up message can appear.
            AddExp(DATA_GAMESAVE["bosses"].GetKeyByIndex(i), 10000);
        }
    }

    /// <summary>
    /// Gold and rep are added without saving, but the positive gold still raises GoldGained and its
    /// achievement progress. Nulling versusCooldown drops all in-memory cooldowns.
    /// </summary>
    public static void DebugAddResources()
    {
        AddGold(1000000, false);
        AddRep(50000, false);
        DATA_GAMESAVE["lottery"]["tickets"] = DATA_GAMESAVE["lottery"]["tickets"].ToInt() + 500;
        currentEnergy = maxEnergy;
        versusCooldown = null;
    }

    public static void UnlockAll()
    {
        for (int i = 0; i < DATA_GAMESAVE["bosses"].Count; i++)
        {
            DATA_GAMESAVE["bosses"][i]["unlocked"] = true;
            DATA_GAMESAVE["bosses"][i]["isTransUnlocked"] = true;
            AddExp(DATA_GAMESAVE["bosses"].GetKeyByIndex(i), 2000);
        }
        AddGold(1000000, false);
        AddRep(10000, false);
        DATA_GAMESAVE["lottery"]["tickets"] = DATA_GAMESAVE["lottery"]["tickets"].ToInt() + 49;
        // Unlike the other debug helpers, this one saves at the end.
        SaveGame();
    }

    /// <summary>
    /// The id is matched case-insensitively and the password exactly; on no match the result is -1.
    /// Only debugLoginId is set here; isLoggedInDebug comes from the save's debugLogin through
    /// RefreshLoginDebug.
    /// </summary>
    public static int DebugLogin(string id, string pwd)
    {
        int loginId = -1;
        for (int i = 0; i < debugIds.Length; i++)
        {
            if (debugIds[i].ToLower() == id.ToLower() && debugPwds[i] == pwd)
            {
                loginId = i;
                break;
            }
        }
        debugLoginId = loginId;
        return loginId;
    }

    public static float GetEHP(float baseHP, float upgradeResist, float bonusResist)
    {
        // Example: base 100, upgradeResist 0.2 and bonusResist 1 give 100 / 0.8 = 125; bonusResist
        // 1.5 gives 100 / 0.4 = 250. An upgradeResist of 1 or a bonusResist of 2 makes the divisor
        // zero.
        return baseHP * (1 / ((1 - upgradeResist) * (2 - bonusResist)));
    }

    public static float GetEDmg(float baseDmg, float upgradeAmp, float bonusAmp)
    {
        // bonusAmp is a plain multiplier, not an added fraction: 10 * 1.3 * 1.2 gives 15.6, and a
        // bonusAmp of 0 gives 0.
        return baseDmg * (1 + upgradeAmp) * bonusAmp;
    }

    /// <summary>
    /// DeleteAll removes every PlayerPrefs key for the app, including energy, lifetime gold,
    /// achievement claims and keys under other prefixes. The fresh in-memory save is not written
    /// here; the next SaveGame stores it, or the next launch loads the defaults again.
    /// </summary>
    public static void ResetAll()
    {
        versusCooldown = null;
        DATA_GAMESAVE = LoadConfig("GameSave");
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }
}

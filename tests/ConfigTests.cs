/*
 * Checks how ConfigManager loads, migrates and saves the game state, and the rules behind its
 * numbers. Each test writes a save into PlayerPrefs under "GameSave" and starts the host, which
 * loads that save. It then reads ConfigManager's static data or calls its helpers and checks the
 * result. The first test is different: it runs two hosts over one file, so the second start reads
 * what the first host wrote and what its quit saved.
 */
using System;
using System.IO;
using Host;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// ConfigManager as the loader scene creates it: the data it loads, the save it keeps and the
/// rules of gold, energy, exp, emblems, upgrades and power.
/// </summary>
public class ConfigTests : TestBase {
	/// <summary>
	/// Parses the default save from the resources folder on every call, so each test edits its own
	/// copy.
	/// </summary>
	static JsonData DefaultSave() {
		return JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources/Configs/GameSave.json")));
	}

	/// <summary>Starts the loader with this saved game in PlayerPrefs.</summary>
	void StartWith(JsonData save) {
		// The loader reads this key when it starts, so the save must be written before host.Start.
		PlayerPrefs.SetString("GameSave", save.ToJson());
		host.Start(false);
	}

	[Fact]
	public void ASecondStartFindsWhatTheFirstSavedAndWhatItsQuitSaved() {
		// GetTempFileName creates the file and the next line deletes it. Both hosts then share an
		// unused path, and the second host finds only what the first one wrote there.
		string file = Path.GetTempFileName();
		File.Delete(file);
		try {
			var first = new GameHost(file);
			first.Start(false);
			first.Frames(2);
			Assert.Equal(Scenes.Menu, first.Scene);
			int gold = ConfigManager.DATA_GAMESAVE["gold"].ToInt();
			ConfigManager.AddGold(5);
			ConfigManager.AddVersusCooldown("Goku");
			first.Quit(); // the quit saves the time played and the versus cooldowns

			var second = new GameHost(file);
			second.Start(false);
			Assert.Equal(gold + 5, ConfigManager.DATA_GAMESAVE["gold"].ToInt());
			// Two frames ran before the quit, so the saved time played is expected to be twice the
			// frame time.
			Assert.Equal(2 * GameHost.FrameTime, ConfigManager.DATA_GAMESAVE["timePlayed"].ToFloat(), 3);
			Assert.True(ConfigManager.DATA_GAMESAVE["versusCooldown"].ContainsKey("Goku"));
			Assert.Empty(Engine.exceptions);
		} finally {
			File.Delete(file);
		}
	}

	[Fact]
	public void ASavedGameGetsTheMissingKeysAndKeepsItsArrays() {
		// This save lacks settings, the hero's upgrades and every other boss. Loading must add
		// those keys and keep gold 42, the one-hero team and Goku's exp 5 instead of replacing
		// them with defaults.
		JsonData save = JsonMapper.ToObject("{\"character\":\"\",\"gold\":42,\"teamHeroes\":[\"Goku\"],\"bosses\":{\"Goku\":{\"exp\":5}}}");
		StartWith(save);
		JsonData s = ConfigManager.DATA_GAMESAVE;
		Assert.Equal(42, s["gold"].ToInt());
		Assert.Equal(1, s["teamHeroes"].Count);
		Assert.Equal(5, s["bosses"]["Goku"]["exp"].ToInt());
		Assert.True(s["bosses"]["Goku"].ContainsKey("upgrades"));
		Assert.True(s["bosses"].ContainsKey("Hulk"));
		Assert.False(s["settings"]["isAnalog"].ToBool());
	}

	[Fact]
	public void V20RefundsUpgradesOfAPlayedSaveOnlyOnce() {
		JsonData save = DefaultSave();
		save["timePlayed"] = 100;
		save["bosses"]["Goku"]["upgrades"]["Health"] = 2;
		StartWith(save);
		JsonData s = ConfigManager.DATA_GAMESAVE;
		Assert.Equal(500 + 100 + 114, s["gold"].ToInt());
		Assert.Equal(0, s["bosses"]["Goku"]["upgrades"]["Health"].ToInt());
		Assert.True(s["settings"]["isAnalog"].ToBool());
		Assert.True(s["isV20"].ToBool());

		JsonData fresh = DefaultSave();
		new GameHost(null);
		StartWith(fresh);
		Assert.Equal(500, ConfigManager.DATA_GAMESAVE["gold"].ToInt());
		Assert.False(ConfigManager.DATA_GAMESAVE["settings"]["isAnalog"].ToBool());
	}

	[Fact]
	public void OldHeroNamesAndSharedUpgradesMoveOntoTheHeroes() {
		JsonData save = DefaultSave();
		// With isV20 already set, no refund runs, so only the old-name and shared-upgrade
		// migrations are checked.
		save["isV20"] = true;
		save["character"] = "Hulk";
		save["upgrades"]["Mana"] = 3;
		save["bosses"]["Green Arrow"] = JsonMapper.ToObject("{\"exp\":50,\"unlocked\":true,\"nothing\":1}");
		StartWith(save);
		JsonData s = ConfigManager.DATA_GAMESAVE;
		// The shared Mana upgrades move onto Hulk, the save's character: the shared value drops to
		// 0 and Hulk is marked as played.
		Assert.Equal(15, s["bosses"]["Hulk"]["upgrades"]["Mana"].ToInt());
		Assert.Equal(0, s["upgrades"]["Mana"].ToInt());
		Assert.True(s["bosses"]["Hulk"]["isPlayed"].ToBool());
		Assert.True(s["transferedToMultiChars"].ToBool());
		// The spaced key "Green Arrow" becomes "GreenArrow". Its exp and unlocked values are kept,
		// the unknown field "nothing" is dropped, and the old key is removed.
		Assert.Equal(50, s["bosses"]["GreenArrow"]["exp"].ToInt());
		Assert.True(s["bosses"]["GreenArrow"]["unlocked"].ToBool());
		Assert.False(s["bosses"].ContainsKey("Green Arrow"));
		Assert.False(s["bosses"]["GreenArrow"].ContainsKey("nothing"));
	}

	[Fact]
	public void EnergyRegeneratesGainsOfflineRefillsDailyAndItsCapGrowsWithBossKills() {
		// Today's claim stamp stops the daily refill at start, so only offline regeneration shows
		// in the first check.
		PlayerPrefs.SetString("EnergyClaimed", DateTime.Today.ToString());
		PlayerPrefs.SetFloat("energy", 55);
		PlayerPrefs.SetString("energyLastSaved", DateTime.Now.AddMinutes(-30).ToBinary().ToString());
		JsonData save = DefaultSave();
		save["galaxy"][0]["planets"][0]["bossKills"] = 1;
		save["galaxy"][1]["planets"][2]["bossKills"] = 2;
		StartWith(save);
		Assert.Equal(70, ConfigManager.maxEnergy);
		Assert.InRange(ConfigManager.currentEnergy, 64.9f, 65.1f);

		host.Seconds(180);
		Assert.InRange(ConfigManager.currentEnergy, 65.9f, 66.1f);

		ConfigManager.currentEnergy = 10;
		// A stamp from yesterday makes the claim fill energy up to the cap of 70. The claim stamps
		// today, so the second claim leaves 10 unchanged.
		PlayerPrefs.SetString("EnergyClaimed", DateTime.Today.AddDays(-1).ToString());
		ConfigManager.ClaimDailyEnergy();
		Assert.Equal(70, ConfigManager.currentEnergy);
		ConfigManager.currentEnergy = 10;
		ConfigManager.ClaimDailyEnergy();
		Assert.Equal(10, ConfigManager.currentEnergy);
	}

	[Fact]
	public void GoldRepAndDiamondsAddRoundedAndAreSaved() {
		host.Start(false);
		// 10.6 rounds to 11, so gold goes from 500 to 511. GoldGained counts only gains: the -600
		// takes gold to -89 and leaves GoldGained at 11.
		ConfigManager.AddGold(10.6f);
		Assert.Equal(511, ConfigManager.DATA_GAMESAVE["gold"].ToInt());
		Assert.Equal(11, ConfigManager.GoldGained);
		ConfigManager.AddGold(-600);
		Assert.Equal(-89, ConfigManager.DATA_GAMESAVE["gold"].ToInt());
		Assert.Equal(11, ConfigManager.GoldGained);

		// 7 then -20 is expected to leave rep at 0, not below it.
		ConfigManager.AddRep(7);
		ConfigManager.AddRep(-20);
		Assert.Equal(0, ConfigManager.DATA_GAMESAVE["rep"].ToInt());

		ConfigManager.AddDiamond(2.4f);
		// The diamond count is read back from the stored save, so AddDiamond saves at once. 2.4
		// rounds to 2.
		Assert.Equal(2, JsonMapper.ToObject(PlayerPrefs.GetString("GameSave"))["diamond"].ToInt());
	}

	[Fact]
	public void ExpReachingTheNextLevelFlagsTheHero() {
		host.Start(false);
		// 60 exp is short of level 1. The next 40 bring the total to 100, which reaches level 1
		// and sets GUIManager.leveledUpHeroId.
		ConfigManager.AddExp("Goku", 60);
		Assert.Null(GUIManager.leveledUpHeroId);
		ConfigManager.AddExp("Goku", 40);
		Assert.Equal("Goku", GUIManager.leveledUpHeroId);
		Assert.Equal(100, ConfigManager.DATA_GAMESAVE["bosses"]["Goku"]["exp"].ToInt());
		Assert.Equal(1, (int)ConfigManager.GetHeroLevel("Goku"));
	}

	[Fact]
	public void EmblemsKeepTheHigherLevelAndTurnDuplicatesIntoGold() {
		host.Start(false);
		// The first emblem "0" at level 2 is stored and pays nothing. A lower level 1 returns 50
		// gold (500 + 50 = 550) and leaves level 2 stored.
		Assert.Equal(0, ConfigManager.AddEmblem("0", 2));
		Assert.Equal(2, ConfigManager.DATA_GAMESAVE["equipped"]["emblems"]["0"].ToInt());
		Assert.Equal(50, ConfigManager.AddEmblem("0", 1));
		Assert.Equal(550, ConfigManager.DATA_GAMESAVE["gold"].ToInt());

		// With the stored value at maxEmblemQuantity, a level 22 emblem pays 22 × 50 gold and the
		// stored value ends at 21.
		ConfigManager.DATA_GAMESAVE["equipped"]["emblems"]["0"] = ConfigManager.maxEmblemQuantity;
		Assert.Equal(22 * 50, ConfigManager.AddEmblem("0", 22));
		Assert.Equal(21, ConfigManager.DATA_GAMESAVE["equipped"]["emblems"]["0"].ToInt());
	}

	[Fact]
	public void UpgradeAmountsPricesAndPowerRating() {
		host.Start(false);
		Assert.Equal(180, ConfigManager.GetUpgradeAmount("Health", 15));
		Assert.Equal(0.18f, ConfigManager.GetUpgradeAmount("Melee", 15), 3);
		Assert.Equal(0.286f, ConfigManager.GetUpgradeAmount("Armor", 20), 3);

		// Goku's default rating is 110, and 10 Health levels raise it to 118.
		Assert.Equal(110, ConfigManager.GetPowerRating("Goku"));
		ConfigManager.DATA_GAMESAVE["bosses"]["Goku"]["upgrades"]["Health"] = 10;
		Assert.Equal(118, ConfigManager.GetPowerRating("Goku"));
		ConfigManager.DATA_GAMESAVE["bosses"]["Goku"]["upgrades"]["Health"] = 3;
		// The total sums the price of each bought level, 100 + 114 + 129.96 for Health 1 to 3,
		// checked to one decimal place.
		Assert.Equal(100 + 114 + 129.96f, ConfigManager.GetTotalGoldUpgraded(), 1);
	}

	[Fact]
	public void ClassesBeatTheirNeighbourInTheCycle() {
		// compareClasses works on class indexes alone, so this test starts no host.
		Assert.Equal(-1, ConfigManager.compareClasses(5, 0));
		Assert.Equal(1, ConfigManager.compareClasses(3, 0));
		Assert.Equal(0, ConfigManager.compareClasses(0, 1));
	}

	[Fact]
	public void VersusCooldownCountsDownAndEnds() {
		host.Start(false);
		ConfigManager.AddVersusCooldown("Hulk");
		// The cooldown starts at 30 × 60 seconds and drops by game time. Once it runs out, the
		// entry is removed from the dictionary.
		Assert.Equal(30 * 60, ConfigManager.versusCooldown["Hulk"]);
		host.Seconds(1);
		Assert.InRange(ConfigManager.versusCooldown["Hulk"], 1798.9f, 1799.1f);
		ConfigManager.versusCooldown["Hulk"] = 0.01f;
		host.Frames(2);
		Assert.False(ConfigManager.versusCooldown.ContainsKey("Hulk"));
	}

	[Fact]
	public void ConqueredPlanetsPayGoldAndDiamondsOnceADay() {
		JsonData save = DefaultSave();
		save["galaxy"]["ODIN"]["planets"]["ODIN I"]["isConquered"] = true;
		save["galaxy"]["ODIN"]["planets"]["ODIN IV"]["isConquered"] = true;
		StartWith(save);
		host.Frames(2);
		Assert.Equal(500 + 200 + 100, ConfigManager.DATA_GAMESAVE["gold"].ToInt());
		Assert.Equal(3, ConfigManager.DATA_GAMESAVE["diamond"].ToInt());
		Assert.Equal(DateTime.Today.ToString(), PlayerPrefs.GetString("DailyGoldClaimed"));
		host.Frames(2);
		Assert.Equal(800, ConfigManager.DATA_GAMESAVE["gold"].ToInt());
	}

	[Fact]
	public void AchievementsAreLabelledAndClaimsKept() {
		// A claim is set before start. After BuildAchievements the stored claims hold one entry
		// per achievement: the preset one stays true and the others are false.
		PlayerPrefs.SetString("AchievementClaims", "{\"" + Achievement.achievementFirstBlood + "\":true}");
		host.Start(false);
		ConfigManager.instance.BuildAchievements(ok => { });
		Assert.Equal("First Blood", ConfigManager.CONFIG_ACHIEVEMENTS["achievementFirstBlood"]["label"].ToString());
		JsonData claims = JsonMapper.ToObject(PlayerPrefs.GetString("AchievementClaims"));
		Assert.True(claims[Achievement.achievementFirstBlood].ToBool());
		Assert.False(claims[Achievement.achievementTycoon].ToBool());
		Assert.Equal(ConfigManager.CONFIG_ACHIEVEMENTS.Count, claims.Count);
	}
}

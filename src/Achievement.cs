/// <summary>
/// The achievement ids, as in Achievements.json (the key is the constant's name).
/// </summary>
public static class Achievement {
	/// <summary>
	/// Every value is "achievement_" followed by the constant's name in snake case, e.g.
	/// achievementMeltDown gives "achievement_melt_down". As const fields, each string is copied
	/// into the calling code when that code is compiled, so another assembly sees a changed value
	/// only after it is rebuilt.
	/// </summary>
	public const string achievementFirstBlood = "achievement_first_blood";
	public const string achievementDeadOrAlive = "achievement_dead_or_alive";
	public const string achievementMercenary = "achievement_mercenary";
	public const string achievementBountyHunter = "achievement_bounty_hunter";
	public const string achievementMeatGrinder = "achievement_meat_grinder";
	public const string achievementDragonSlayer = "achievement_dragon_slayer";
	public const string achievementAngerControl = "achievement_anger_control";
	public const string achievementMeltDown = "achievement_melt_down";
	public const string achievementDefrost = "achievement_defrost";
	public const string achievementArrowDeflector = "achievement_arrow_deflector";
	/// <summary>
	/// Digits pass into the id unchanged, so achievement777 gives "achievement_777" and
	/// achievement666 gives "achievement_666".
	/// </summary>
	public const string achievement777 = "achievement_777";
	public const string achievement666 = "achievement_666";
	public const string achievementWarrior = "achievement_warrior";
	public const string achievementDuelist = "achievement_duelist";
	public const string achievementCarebear = "achievement_carebear";
	public const string achievementShadowApprentice = "achievement_shadow_apprentice";
	public const string achievementShadowCaptain = "achievement_shadow_captain";
	public const string achievementShadowMaster = "achievement_shadow_master";
	public const string achievementUpgraded = "achievement_upgraded";
	public const string achievementMaxedOut = "achievement_maxed_out";
	public const string achievementArmedToTheTeeth = "achievement_armed_to_the_teeth";
	public const string achievementNobodyLikesAds = "achievement_nobody_likes_ads";
	public const string achievementReady = "achievement_ready";
	public const string achievementGamer = "achievement_gamer";
	public const string achievementHardcoreGamer = "achievement_hardcore_gamer";
	/// <summary>
	/// The name's own spelling carries into the id, here "wooo" with three o's, so renaming the
	/// constant without the string, or the string without the constant, breaks the pairing.
	/// </summary>
	public const string achievementWoooShiny = "achievement_wooo_shiny";
	public const string achievementCollector = "achievement_collector";
	public const string achievementCompletionist = "achievement_completionist";
	public const string achievementDealer = "achievement_dealer";
	public const string achievementBroker = "achievement_broker";
	public const string achievementTycoon = "achievement_tycoon";
}

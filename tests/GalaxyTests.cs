/*
 * Opens the galaxy from the menu on ODIN II and checks how saved run state shows and changes. Run
 * state is the path, beaten nodes, team, health, consumables, emblems and upgrades. Each test
 * edits the live save before the clicks. It then checks the map, the team and pre-fight pop-ups,
 * and Saved(), which parses what was last written to PlayerPrefs. Fight tests start a galaxy fight
 * on the edited save, win or lose it, and check what the end of the fight stored and what the menu
 * shows next.
 */
using System;
using System.Linq;
using Host;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The galaxy, from the menu the start opens, with the galaxy form open on a planet (ODIN II: Node0,
/// lanes A1-A2 and B1-B2, the Boss, and the Item node after Node0): its map, the pre-fight pop-up,
/// the team screen's emblems and upgrades, and a galaxy fight opened from the pre-fight pop-up's start.
/// </summary>
public class GalaxyTests : FightTestBase {
	/// <summary>
	/// Hierarchy path prefixes for the galaxy form and its two pop-ups.
	/// </summary>
	const string Galaxy = "GUIManager/formGalaxy/";
	const string Pre = Galaxy + "popUpPreFight/";
	const string Team = Galaxy + "popUpTeam/";
	static FormGalaxy galaxy { get { return GUIManager.instance.formGalaxy; } }
	static PopUpPreFight pre { get { return galaxy.popUpPreFight; } }
	/// <summary>
	/// save is the live in-memory data, while Saved() rereads PlayerPrefs. Asserts on Saved()
	/// therefore prove a change was written, not only held in memory.
	/// </summary>
	static JsonData save { get { return ConfigManager.DATA_GAMESAVE; } }
	static JsonData Saved() { return JsonMapper.ToObject(PlayerPrefs.GetString("GameSave")); }
	static JsonData SavedPlanet() { return Saved()["galaxy"]["ODIN"]["planets"]["ODIN II"]; }

	/// <summary>The menu, the save edited, then the start button opens the galaxy and a click ODIN II's map.</summary>
	void OpenGalaxy(Action<JsonData> edit) {
		// The edit runs after one frame, on the save that the start loaded, and before the galaxy
		// is opened.
		host.Start(false);
		host.Frames(1);
		edit(save);
		Play("click GUIManager/btnStart", "click " + Galaxy + "planets/ODIN/ODIN II");
	}

	/// <summary>
	/// Single throws unless exactly one node on the open map has this name.
	/// </summary>
	static GalaxyEnemyNode Node(string name) { return galaxy.enemies.Single(n => n.name == name); }

	/// <summary>
	/// Builds a run on ODIN II. Each "a:b" link goes on the current path, a is marked beaten if
	/// missing, and b is marked beaten unless it is the location and the node is not defeated.
	/// Example: ("A1", true, "Node0:A1") gives path [Node0:A1] and beaten [Node0, A1]. With false,
	/// only Node0 would be beaten.
	/// </summary>
	static void Path(JsonData s, string location, bool defeated, params string[] path) {
		JsonData p = s["galaxy"]["ODIN"]["planets"]["ODIN II"];
		s["currentPlanet"] = "ODIN II";
		s["playerLocation"] = location;
		s["currentNodeDefeated"] = defeated;
		foreach (string link in path) {
			p["currentPath"].Add(link);
			string[] nodes = link.Split(':');
			if (!p["currentDefeatedEnemies"].ContainsString(nodes[0])) p["currentDefeatedEnemies"].Add(nodes[0]);
			if (defeated || nodes[1] != location) p["currentDefeatedEnemies"].Add(nodes[1]);
		}
	}

	[Fact]
	public void APlanetsMapDrawsAndSavesItsLinksShowsThePathGreysTheBranchNotTakenAndMarksBeatenNodes() {
		OpenGalaxy(s => {
			// This run went from Node0 to A1 and beat A1, and an earlier run took Node0:B1. That
			// gives one link of each look below.
			Path(s, "A1", true, "Node0:A1");
			s["galaxy"]["ODIN"]["planets"]["ODIN II"]["pastLinks"].Add("Node0:B1");
		});
		// every link drawn, and saved the first time the map opens
		Assert.Equal(7, galaxy.enemies.Sum(n => n.links.Count));
		Assert.Equal(7, SavedPlanet()["links"].Count);
		Assert.True(SavedPlanet()["links"].ContainsString("Node0:A1"));
		// a link's look: on this run's path, taken in an earlier run, or not yet taken
		Func<string, string, Image> link = (a, b) => Node(a).links[Node(b)].GetComponentInChildren<Image>();
		// The sprite follows where the link is saved: currentPath gives LinkPast, pastLinks gives
		// LinkFinished, and any other link gives LinkAvailable.
		Assert.Equal("LinkPast", link("Node0", "A1").sprite.name);
		Assert.Equal("LinkFinished", link("Node0", "B1").sprite.name);
		Assert.Equal("LinkAvailable", link("A1", "A2").sprite.name);
		// the lane not taken is out of reach
		Assert.Equal(Color.red * 0.8f, link("Node0", "B1").color);
		Assert.Equal(Color.grey, Node("B1").imgCore.color);
		Assert.Equal(Color.grey, Node("B2").imgCore.color);
		Assert.Equal(Color.white, Node("A2").imgCore.color);
		Assert.Equal(Color.white, Node("Boss").imgCore.color);
		// the X mark on the nodes beaten in this run, and the enemies' levels in stars
		Assert.True(Node("Node0").xMark.gameObject.activeSelf);
		Assert.True(Node("A1").xMark.gameObject.activeSelf);
		// A node without an X mark or stars has a null field rather than a hidden object. The Boss
		// shows two active stars.
		Assert.Null(Node("A2").xMark);
		Assert.Null(Node("Node0").starList);
		Assert.Equal(2, Node("Boss").starList.stars.Count(s => s.gameObject.activeSelf));
		// only a next node of the beaten one opens the pre-fight pop-up
		Play("click " + Galaxy + "maps/ODIN II/B2");
		Assert.False(pre.isOpened);
		Play("click " + Galaxy + "maps/ODIN II/A2");
		Assert.True(pre.isOpened);
		Assert.Equal("THOR", pre.txtName_P2.text);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AReachableItemNodeGivesItsItemOnceARunInsteadOfAFight() {
		// From a beaten Node0, the Item node can be reached. Two clicks give its quantity once,
		// record the node in takenItemNodes and play the reward tween, with no pop-up.
		OpenGalaxy(s => Path(s, "Node0", true));
		GalaxyEnemyNode item = Node("Item");
		Play("click " + Galaxy + "maps/ODIN II/Item", "click " + Galaxy + "maps/ODIN II/Item");
		Assert.False(pre.isOpened);
		Assert.Equal(item.itemQuantity, Saved()["consumable"]["heal"][item.itemId.ToString()].ToInt());
		Assert.True(SavedPlanet()["takenItemNodes"].ContainsString("Item"));
		Assert.True(item.twnPos_reward.enabled);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void PreFightShowsTheChosenHerosClassAdvantageRatingAndHealthADeadHeroBlocksTheStartAndConsumablesAreSpentAndSaved() {
		OpenGalaxy(s => {
			// Goku is at full health, Ironman is dead and Hulk is at half health, with consumables
			// to spend below.
			s["bosses"]["Hulk"]["unlocked"] = s["bosses"]["Ironman"]["unlocked"] = true;
			s["teamHeroes"] = JsonMapper.ToObject("[\"Goku\",\"Ironman\",\"Hulk\"]");
			s["teamHealth"] = JsonMapper.ToObject("[1,0,0.5]");
			s["consumable"]["revive"]["revive_1"] = 2;
			s["consumable"]["heal"]["heal_1"] = 1;
			s["consumable"]["dmg"]["dmg_1"] = 1;
			s["consumable"]["dmg"]["dmg_2"] = 1;
		});
		// Against Frieza, Goku's class is at a disadvantage: his shown rating is his rating × 0.9
		// rounded, and the enemy's is its rating × 1.1 rounded.
		Play("click " + Galaxy + "maps/ODIN II/Node0");  // Frieza
		int goku = ConfigManager.GetPowerRating("Goku"), enemyPr = Node("Node0").powerRating;
		Assert.Equal("GOKU", pre.txtName_P1.text);
		Assert.Equal("-10%", pre.txtBonus1.text);
		Assert.Equal(Mathf.RoundToInt(goku * 0.9f).ToString(), pre.txtPR1.text);
		Assert.Equal(Mathf.RoundToInt(enemyPr * 1.1f).ToString(), pre.txtPR2.text);
		Assert.Equal("HP 100%", pre.txtHP1.text);

		// Choosing Hulk flips the bonus to +10% with the cUp outline. Choosing Ironman hides the
		// bonus, sets both outlines to cEqual and shows HP 0%, so the start click fails.
		Play("click " + Pre + "heroButtons2");  // Hulk: the class advantage, half health
		Assert.Equal("+10%", pre.txtBonus1.text);
		Assert.Equal(pre.cUp, pre.ols1.effectColor);
		Assert.Equal("HP 50%", pre.txtHP1.text);
		Play("click " + Pre + "heroButtons1");  // Ironman: even classes, dead
		Assert.False(pre.txtBonus1.gameObject.activeSelf);
		Assert.Equal(pre.cEqual, pre.ols1.effectColor);
		Assert.Equal(pre.cEqual, pre.ols2.effectColor);
		Assert.Equal("HP 0%", pre.txtHP1.text);
		Assert.False(Find<Button>("GUIManager/btnStart").Click());

		// revive (its orb also heals 30%), once per mission
		Assert.Equal("REVIVE", pre.heroButtons[1].txtTop.text);
		// The revive spends one revive_1 (2 becomes 1), saves Ironman's health as 0.301 and
		// enables the start. After the health is set back to 0, a second revive is refused with
		// the once-per-mission message and no item spent.
		Play("click " + Pre + "heroButtons1/cgTop/btnTop");
		Assert.Equal(0.301f, Saved()["teamHealth"][1].ToFloat(), 3);
		Assert.Equal(1, Saved()["consumable"]["revive"]["revive_1"].ToInt());
		Assert.True(Find<Button>("GUIManager/btnStart").interactable);
		save["teamHealth"][1] = 0;
		Play("click " + Pre + "listItems/consumable(Clone)[0]/item0");
		Assert.Contains("only <color=yellow>once</color>", GUIManager.instance.popUpMisc.txtDesc.text);
		Assert.Equal(1, Saved()["consumable"]["revive"]["revive_1"].ToInt());

		// heal the wounded Hulk
		Play("click GUIManager/popUpMisc/singleButtonObj", "click " + Pre + "heroButtons2",
			"click " + Pre + "listItems/consumable(Clone)[1]/item0");
		// Closing the message, choosing Hulk and using heal_1 raises his health from 0.5 to 0.75
		// and spends the only heal_1.
		Assert.Equal(0.75f, Saved()["teamHealth"][2].ToFloat(), 3);
		Assert.Equal(0, Saved()["consumable"]["heal"]["heal_1"].ToInt());

		// a booster: the higher one replaces the lower, a lower one is kept
		Play("click " + Pre + "listItems/consumable(Clone)[2]/item1");
		Play("click " + Pre + "listItems/consumable(Clone)[2]/item0");
		// After both booster clicks, dmg_2 is the saved booster and is spent, while dmg_1 stays
		// unspent and the booster icon shows.
		Assert.Equal("dmg_2", Saved()["dmgBooster"].ToString());
		Assert.Equal(0, Saved()["consumable"]["dmg"]["dmg_2"].ToInt());
		Assert.Equal(1, Saved()["consumable"]["dmg"]["dmg_1"].ToInt());
		Assert.True(pre.imgDmgBooster.gameObject.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AWonEmblemWithNoFreeSlotReplacesTheChosenSlotsOnAcceptOrIsDroppedOnCancel() {
		OpenGalaxy(s => {
			// All three slots are full, emblem 5 at level 3 waits to be placed, and Goku wears
			// emblem 2.
			s["equipped"]["equipSlots"] = JsonMapper.ToObject("[\"0\",\"2\",\"3\"]");
			foreach (string e in new[] { "0", "2", "3" }) s["equipped"]["emblems"][e] = 1;
			s["equipped"]["emblems"]["5"] = 3;
			s["bosses"]["Goku"]["emblem"] = "2";
		});
		Play("click " + Galaxy + "heroSlot0", "click " + Team + "btnEmblems");
		// While a new emblem waits, every slot shows its select background.
		Assert.All(galaxy.popUpTeam.itemSelectBGs, bg => Assert.True(bg.activeSelf));
		Play("click " + Team + "tabEmblems/slot1");
		PopUpReplaceItem replace = galaxy.popUpTeam.popUpReplaceItem;
		Assert.True(replace.isOpened);
		Assert.Contains("LEVEL 03", replace.txtTooltip.text);
		// Accepting puts 5 into slot 1 and sets emblem 2's count to 0. It also clears Goku's
		// emblem, since he wore 2, and hides the backgrounds.
		Play("click " + Galaxy + "popUpReplaceItem/btnYes");
		JsonData saved = Saved();
		Assert.Equal("5", saved["equipped"]["equipSlots"][1].ToString());
		Assert.Equal(0, saved["equipped"]["emblems"]["2"].ToInt());
		Assert.Equal("", saved["bosses"]["Goku"]["emblem"].ToString());
		Assert.All(galaxy.popUpTeam.itemSelectBGs, bg => Assert.False(bg.activeSelf));

		// A new emblem 7 is cancelled at the replace pop-up, which drops it to 0 and leaves the
		// slots as the accept left them.
		save["equipped"]["emblems"]["7"] = 2;
		Play("click " + Team + "btnNo", "wait 0.5", "click " + Galaxy + "heroSlot0", "click " + Team + "btnEmblems",
			"click " + Team + "tabEmblems/slot0", "click " + Galaxy + "popUpReplaceItem/btnNo");
		saved = Saved();
		Assert.Equal(0, saved["equipped"]["emblems"]["7"].ToInt());
		Assert.Equal(new[] { "0", "5", "3" }, saved["equipped"]["equipSlots"].ToArrayString());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AnEmblemSlotClickedWithNoNewEmblemPutsItsEmblemOnTheShownHeroOnlyShownOnItsTeamSlotAndWornInItsFight() {
		string worn = null, other = null;
		OpenGalaxy(s => {
			// The first two emblem ids in the config fill two slots, and Hulk wears the first of
			// them.
			worn = ConfigManager.CONFIG_Equips["emblem"].GetKeyByIndex(0);
			other = ConfigManager.CONFIG_Equips["emblem"].GetKeyByIndex(1);
			s["skippedTutorial"] = true;
			s["bosses"]["Hulk"]["unlocked"] = true;
			s["teamHeroes"] = JsonMapper.ToObject("[\"Goku\",\"Hulk\",\"Locked\"]");
			s["equipped"]["equipSlots"] = JsonMapper.ToObject("[\"" + worn + "\",\"" + other + "\",\"\"]");
			s["equipped"]["emblems"][worn] = s["equipped"]["emblems"][other] = 1;
			s["bosses"]["Hulk"]["emblem"] = worn;
		});
		// With no new emblem waiting, clicking the slot moves its emblem from Hulk to Goku, the
		// hero shown. Only team slot 0 then shows it.
		Play("click " + Galaxy + "heroSlot0", "click " + Team + "btnEmblems", "click " + Team + "tabEmblems/slot0");
		JsonData saved = Saved();
		Assert.Equal(worn, saved["bosses"]["Goku"]["emblem"].ToString());
		Assert.Equal("", saved["bosses"]["Hulk"]["emblem"].ToString());
		Assert.Equal(worn, galaxy.imgHeroEmblems[0].sprite.name);
		Assert.False(galaxy.imgHeroEmblems[1].gameObject.activeSelf);

		Play("click " + Team + "btnNo", "wait 0.5");
		UnityEngine.Random.InitState(7);
		// The galaxy fight with Goku gives the player the emblem now saved on him.
		new Fight { mode = GameType.Galaxy, planet = "ODIN/ODIN II", hero = "Goku" }.ChooseInMenu(host);
		RunUntil(() => GameManager.isGameStarted, 10);
		Assert.Equal(worn, player.emblemId);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AnEmptyTeamSlotTakesAnUnlockedHeroNotInTheTeamWhoThenFightsFromThePreFight() {
		OpenGalaxy(s => {
			s["skippedTutorial"] = true;
			s["bosses"]["Hulk"]["unlocked"] = s["bosses"]["Ironman"]["unlocked"] = true;
			// Slot 1 starts dead and revived, so the check below proves that choosing a hero
			// resets both values.
			s["teamHealth"][1] = 0;
			s["teamRevived"][1] = 1;
		});
		Play("click " + Galaxy + "heroSlot1");
		// The list offers only unlocked heroes that are not in the team, so Goku is left out.
		Assert.Equal(new[] { "HULK", "IRONMAN" }, galaxy.listTeamHeroes.items.Select(i => i.txtLabel.text));
		Play("click " + Galaxy + "listTeamHeroes/hero(Clone)[1]");
		JsonData saved = Saved();
		Assert.Equal(new[] { "Goku", "Ironman", "Locked" }, saved["teamHeroes"].ToArrayString());
		Assert.Equal(1f, saved["teamHealth"][1].ToFloat());
		Assert.Equal(0, saved["teamRevived"][1].ToInt());
		Assert.Equal("IRONMAN", galaxy.txtHeroSlots[1].text);
		Assert.False(galaxy.listTeamHeroes.gameObject.activeSelf);

		UnityEngine.Random.InitState(7);
		new Fight { mode = GameType.Galaxy, planet = "ODIN/ODIN II", hero = "Ironman" }.ChooseInMenu(host);
		RunUntil(() => GameManager.isGameStarted, 10);
		Assert.Equal("Ironman", player.name);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void BelowTheEnergyCostTheStartOpensTheEnergyPopUpAndNoFight() {
		OpenGalaxy(s => { });
		// One point below the galaxy cost opens the energy pop-up. The scene stays the menu and no
		// run is saved, so currentPlanet stays empty.
		ConfigManager.currentEnergy = ConfigManager.winCostEnergyGalactic - 1;
		Play("click " + Galaxy + "maps/ODIN II/Node0", "click GUIManager/btnStart", "wait 0.5");
		Assert.True(GUIManager.instance.popUpEnergy.isOpened);
		Assert.Equal(Scenes.Menu, host.Scene);
		Assert.Equal("", Saved()["currentPlanet"].ToString());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ATeamStatUpgradeSpendsGoldAndRepUpToTheHerosLevelCapElseAHigherLevelIsRequired() {
		OpenGalaxy(s => {
			s["gold"] = 10000;
			s["rep"] = 1000;
			// Health level 8 can still go up. The first click opens the row, and the second buys
			// at the gold and rep prices the row shows.
			s["bosses"]["Goku"]["upgrades"]["Health"] = 8;
		});
		const string row = Team + "tabStats/listUpgrades/row(Clone)[0]";
		Play("click " + Galaxy + "heroSlot0");
		ListItemUpgrade health = (ListItemUpgrade)galaxy.popUpTeam.listUpgrades.items[0];
		int gold = int.Parse(health.txtGold.text), rep = int.Parse(health.txtRep.text);
		Play("click " + row);
		Assert.True(health.isUpgradeOpened);
		Play("click " + row);
		JsonData saved = Saved();
		Assert.Equal(9, saved["bosses"]["Goku"]["upgrades"]["Health"].ToInt());
		Assert.Equal(10000 - gold, saved["gold"].ToInt());
		Assert.Equal(1000 - rep, saved["rep"].ToInt());
		Assert.Equal(ConfigManager.GetPowerRating("Goku").ToString(), galaxy.txtPowerRating.text);

		// level 10 needs a level 1 hero
		Play("click " + row, "click " + row);
		Assert.Contains("HIGHER LEVEL REQUIRED", GUIManager.instance.popUpMisc.txtTitle.text);
		// The refused purchase leaves the level at 9 and the gold at what the first purchase left.
		Assert.Equal(9, Saved()["bosses"]["Goku"]["upgrades"]["Health"].ToInt());
		Assert.Equal(10000 - gold, Saved()["gold"].ToInt());
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>The galaxy fight chosen as the start command chooses it, on the save as edited.</summary>
	void StartGalaxyFight(Action<JsonData> edit, string planet = "ODIN/ODIN II") {
		// The seed makes the fight repeatable, and skippedTutorial keeps the tutorial out of the
		// way of the start.
		UnityEngine.Random.InitState(7);
		host.Start(false);
		host.Frames(1);
		save["skippedTutorial"] = true;
		edit(save);
		new Fight { mode = GameType.Galaxy, planet = planet, hero = "Goku" }.ChooseInMenu(host);
		RunUntil(() => GameManager.isGameStarted, 10);
	}

	/// <summary>Knocks the enemy out and clicks the scoreboard's CONTINUE; the menu has started.</summary>
	void WinAndContinue() {
		// At 1 health the enemy falls to one hit. The wait gives the scoreboard time before
		// CONTINUE is clicked.
		enemy.health = 1;
		Play("tap 0 -1.2", "wait 0.4", "tap enemy");
		RunUntil(() => gm.scoreBoard.gameObject.activeSelf, 10);
		Play("wait 3", "click GameManager/ScoreBoard/btnQuit");
		RunUntil(() => host.Scene == Scenes.Menu, 10);
		host.Frames(1);
	}

	[Fact]
	public void AGalaxyFightCarriesTheHealthInAppliesBoostersAndSavesTheBeatenBossItsPlanetItsDropAndTheEnergyOrTheHealthLeft() {
		StartGalaxyFight(s => {
			// The run reached A2 and every lane node is beaten, so the Boss is the next node. ODIN
			// II's planet boss is Goku.
			Path(s, "A2", true, "Node0:A1", "A1:A2");
			foreach (string n in new[] { "Node0", "A1", "A2", "B1", "B2" }) s["galaxy"]["ODIN"]["planets"]["ODIN II"]["defeatedEnemies"].Add(n);
			s["teamHealth"][0] = 0.6;
			s["currentEnemyHealth"] = 0.8;
			s["dmgBooster"] = "dmg_2";
		});
		Assert.True(GameManager.isPlanetBoss);
		Assert.Equal("Goku", enemy.name);
		// The saved healths of 0.6 and 0.8 carry into the fight, and booster dmg_2 sets the damage
		// factor to 1.2.
		Assert.Equal(0.6f * player.maxHealth, player.health, 2);
		Assert.Equal(0.8f * enemy.maxHealth, enemy.health, 2);
		Assert.Equal(1.2f, gm.dmgBooster, 3);
		float energy = ConfigManager.currentEnergy;

		enemy.health = 1;
		Play("tap 0 -1.2", "wait 0.4", "tap enemy");
		RunUntil(() => gm.scoreBoard.gameObject.activeSelf, 10);
		// The win marks the Boss beaten, counts one boss kill and conquers the planet. It also
		// clears the path and currentPlanet and saves the boss's emblem drop.
		JsonData saved = Saved(), planet = SavedPlanet();
		Assert.True(planet["defeatedEnemies"].ContainsString("Boss"));
		Assert.Equal(1, planet["bossKills"].ToInt());
		Assert.True(planet["isConquered"].ToBool());
		Assert.Equal(0, planet["currentPath"].Count);
		Assert.Equal("", saved["currentPlanet"].ToString());
		Assert.True(saved["equipped"]["emblems"]["2"].ToInt() > 0);  // the planet boss's emblem
		// The galaxy energy cost is taken only at the win, in memory and in the stored "energy"
		// pref alike.
		Assert.Equal(energy - ConfigManager.winCostEnergyGalactic, ConfigManager.currentEnergy);
		Assert.Equal(energy - ConfigManager.winCostEnergyGalactic, ConfigManager.GetPlayerPrefsFloat("energy"));

		// a new run, lost on time with the enemy the healthier: both healths are kept for the next try
		new GameHost(null);
		// A new run begins at Node0.
		StartGalaxyFight(s => { });
		Assert.Equal("Node0", save["playerLocation"].ToString());
		player.health = 0.2f * player.maxHealth;
		enemy.health = 0.9f * enemy.maxHealth;
		// Time runs out with the enemy healthier. Both healths are saved for the next try, and the
		// node stays undefeated.
		gm.remainingGameTime = 0.1f;
		RunUntil(() => gm.scoreBoard.gameObject.activeSelf, 10);
		saved = Saved();
		Assert.Equal(0.2f, saved["teamHealth"][0].ToFloat(), 2);
		Assert.Equal(0.9f, saved["currentEnemyHealth"].ToFloat(), 2);
		Assert.False(saved["currentNodeDefeated"].ToBool());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AGalaxyWinsContinueLeadsToTheGalaxyOnItsPlanetWithTheBeatenNodesXMarkAnimated() {
		StartGalaxyFight(s => { });
		WinAndContinue();
		// CONTINUE returns to the galaxy on ODIN II and plays the beaten node's X mark tween. The
		// just-defeated flag is cleared after use.
		Assert.True(galaxy.isOpened);
		Assert.Equal("ODIN II", galaxy.planetId);
		Assert.True(Node("Node0").xMark.GetComponent<TweenScale>().enabled);
		Assert.False(GUIManager.isJustDefeatedGalaxyNode);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ASystemBossKillThatConquersTheSystemTellsTheMenuOnceOfTheNewStarSystemHeroSlotAndWeakenedBoss() {
		StartGalaxyFight(s => {
			JsonData planets = s["galaxy"]["ODIN"]["planets"];
			// Every other ODIN planet is conquered, and ODIN I's run stands at a beaten B1, so the
			// next fight is the system boss.
			for (int p = 1; p < planets.Count; p++) {
				planets[p]["bossKills"] = 1;
				planets[p]["isConquered"] = true;
			}
			planets[0]["defeatedEnemies"] = JsonMapper.ToObject("[\"Node0\",\"A1\",\"A2\",\"B1\"]");
			planets[0]["currentPath"].Add("Node0:B1");
			s["currentPlanet"] = "ODIN I";
			s["playerLocation"] = "B1";
			s["currentNodeDefeated"] = true;
		}, "ODIN/ODIN I");
		Assert.True(GameManager.isSystemBoss);
		WinAndContinue();
		// The menu news names the new hero, slot 3, which becomes "Empty", and the weakened system
		// boss. The GUIManager flags are reset afterwards, so the news shows only once.
		string news = GUIManager.instance.popUpMisc.txtDesc.text;
		Assert.Contains("FREYA", news);
		Assert.Contains("Hero slot 3", news);
		Assert.Equal("Empty", save["teamHeroes"][2].ToString());
		Assert.Contains("ODIN is conquered: its system boss is weakened", news);
		Assert.Null(GUIManager.newSystemUnlockId);
		Assert.Equal(-1, GUIManager.newHeroSlotIndex);
		Assert.Null(GUIManager.systemBossWeakened);
		Assert.Empty(Engine.exceptions);
	}
}

/*
 * Starts the game into the menu and works each menu job the way a player would, through click,
 * wait and key lines. It then checks both the live objects under GUIManager and the save as parsed
 * from PlayerPrefs. StartMenu lets a test edit the in-memory save after the first frame and gives
 * one more frame before input begins. Roll is the shared path for a lottery spin: choose a cube
 * type, stop the strip, wait for a result pop-up, and find the one highlighted item lined up at x
 * 0. Random.InitState seeds fix which lottery items, gift packs and upgrade rolls each test meets.
 */
using System;
using System.Linq;
using Host;
using LitJson;
using Rooster;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The menu scene as the start opens it (through the loader), each job done with the host's input
/// lines: the lottery, the daily gift, the gold and diamond shops, energy, emblems, stat upgrades,
/// help, versus and the message box.
/// </summary>
public class MenuTests : TestBase {
	/// <summary>
	/// Prefix of every menu object path used in the click lines and lookups.
	/// </summary>
	const string Menu = "GUIManager/";
	static GUIManager gm { get { return GUIManager.instance; } }
	/// <summary>
	/// save is the live in-memory data, which can run ahead of Saved(), the copy written to
	/// PlayerPrefs.
	/// </summary>
	static JsonData save { get { return ConfigManager.DATA_GAMESAVE; } }

	/// <summary>The game as saved in PlayerPrefs (what the next start would load).</summary>
	static JsonData Saved() { return JsonMapper.ToObject(PlayerPrefs.GetString("GameSave")); }

	/// <summary>
	/// Edits go in after the first frame, once the menu is up, and one more frame runs before the
	/// test acts.
	/// </summary>
	void StartMenu(Action<JsonData> edit = null) {
		host.Start(false);
		host.Frames(1);
		Assert.Equal(Scenes.Menu, host.Scene);
		edit?.Invoke(save);
		host.Frames(1);
	}

	static Text Label(string path) { return GameHost.FindPath(Menu + path).GetComponent<Text>(); }

	/// <summary>
	/// The result of Click tells whether the button took the click, which is how the tests check
	/// that a button is blocked.
	/// </summary>
	static bool Clickable(string path) { return GameHost.FindPath(Menu + path).GetComponent<Button>().Click(); }

	// ---- lottery ----

	FormLottery lottery { get { return gm.formLottery; } }

	/// <summary>Rolls a cube type from the open lottery and stops; returns the won item once its pop-up shows.</summary>
	ListItemLottery Roll(int type) {
		// Choosing a type starts the strip rolling and spends its cubes; the half-second wait
		// comes before the stop.
		Play("click " + Menu + "formLottery/cubeTypes/type" + type, "wait 0.5");
		Assert.True(lottery.isRolling);
		Play("click " + Menu + "formLottery/btnRoll");
		// A hero result opens the unlock pop-up and any other result opens the message pop-up, so
		// either one ends the wait.
		RunUntil(() => gm.popUpUnlock.isOpened || gm.popUpMisc.isOpened, 15);
		Play("wait 0.5");
		// The won item is the only one at full alpha, and its x plus the container's offset must
		// come to 0 to three places.
		ListItemLottery won = lottery.items.Single(i => i.cg.alpha == 1f);
		Assert.Equal(0f, won.transform.localPosition.x + lottery.itemContainer.localPosition.x, 3);
		return won;
	}

	[Fact]
	public void LotteryRollsTheStripStopsOnAnItemAndUnlocksAwakensOrLevelsAHeroSaved() {
		// Seed 1 fixes the roll order the later steps rely on: a locked hero first, then Goku
		// twice.
		UnityEngine.Random.InitState(1);
		StartMenu(s => s["lottery"]["tickets"] = 10);
		Play("click " + Menu + "btnLottery", "wait 0.5", "click " + Menu + "formLottery/cubeTypes/type0");
		// With 10 cubes and 20 needed, type 0 refuses to roll and says so in txtStart.
		Assert.Equal("<color=#FF9999>NOT ENOUGH CUBES (10/20)</color>", lottery.txtStart.text);
		Assert.False(lottery.isRolling);

		save["lottery"]["tickets"] = 60;
		// With 60 cubes the roll takes 20, and the save shows 40 straight away.
		Play("wait 2.1", "click " + Menu + "formLottery/cubeTypes/type0");
		Assert.True(lottery.isRolling);
		Assert.Equal(40, Saved()["lottery"]["tickets"].ToInt());
		// the strip runs left and wraps round to the right end
		bool wrapped = false;
		// Over 50 frames every item moves left by exactly maxSpeed times the frame time, to two
		// places, except on a frame where its x grows because it wrapped; at least one wrap must
		// happen.
		for (int f = 0; f < 50; f++) {
			float[] before = lottery.items.Select(i => i.transform.localPosition.x).ToArray();
			host.Frames(1);
			for (int i = 0; i < before.Length; i++) {
				float x = lottery.items[i].transform.localPosition.x;
				if (x > before[i]) wrapped = true;
				else Assert.Equal(before[i] - lottery.maxSpeed * GameHost.FrameTime, x, 2);
			}
		}
		Assert.True(wrapped);

		Play("click " + Menu + "formLottery/btnRoll", "wait 1");
		// A second after the stop the strip is slowing down, with its speed between minSnapSpeed
		// and 70% of maxSpeed.
		Assert.InRange(lottery.moveSpeed, lottery.minSnapSpeed, lottery.maxSpeed * 0.7f);
		RunUntil(() => gm.popUpUnlock.isOpened, 15);
		Play("wait 0.5");
		// the first roll gives a locked hero: unlocked and saved, shown in the unlock pop-up
		ListItemLottery won = lottery.items.Single(i => i.cg.alpha == 1f);
		Assert.Equal(0f, won.transform.localPosition.x + lottery.itemContainer.localPosition.x, 3);
		Assert.Equal("hero", won.itemId);
		Assert.True(Saved()["bosses"][won.heroId]["unlocked"].ToBool());
		Assert.Contains(ConfigManager.CONFIG_CHARACTERS[won.heroId]["name"].ToString().ToUpper(), gm.popUpUnlock.txtDesc.text);
		// The unlock pop-up shows the container at the hero's index in baseHeroIds.
		Assert.True(gm.popUpUnlock.heroContainers[Array.IndexOf(ConfigManager.baseHeroIds, won.heroId)].activeSelf);
		Play("click " + Menu + "popUpUnlock/btnYes", "wait 0.5");
		// Closing the pop-up brings back the prompt to choose a type.
		Assert.True(lottery.txtStart.gameObject.activeSelf);
		Assert.Equal("SELECT CUBE TYPE", lottery.txtStart.text);

		// the second roll gives Goku, awakened
		won = Roll(0);
		Assert.Equal("Goku", won.heroId);
		Assert.True(Saved()["bosses"]["Goku"]["isTransUnlocked"].ToBool());
		Assert.Contains("AWAKEN", gm.popUpUnlock.txtDesc.text);
		Play("click " + Menu + "popUpUnlock/btnYes", "wait 0.5");

		// Goku again (as a second roll), with the heroes' total exp at the top level: an awakened
		// hero rolled above his level is levelled to it
		save["lottery"]["rollsMade"] = 1;
		save["bosses"]["Hulk"]["exp"] = 3000.0;
		won = Roll(0);
		Assert.Equal("Goku", won.heroId);
		Assert.True(won.heroLevel > 0);
		// The saved exp is set to exactly the expLevels threshold of the level shown on the won
		// item.
		Assert.Equal(ConfigManager.CONFIG_Game["expLevels"][won.heroLevel].ToFloat(), Saved()["bosses"]["Goku"]["exp"].ToFloat());
		Assert.DoesNotContain("AWAKEN", gm.popUpUnlock.txtDesc.text);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void LotteryGivesTheWonCurrencyOrConsumableSaved() {
		// 100 cubes are enough for five type-0 rolls at 20 each.
		StartMenu(s => { s["lottery"]["tickets"] = 100; s["lottery"]["rollsMade"] = 2; });
		Play("click " + Menu + "btnLottery", "wait 0.5");
		for (int roll = 0; roll < 5; roll++) {
			JsonData before = Saved();
			ListItemLottery won = Roll(0);
			JsonData saved = Saved();
			if (won.itemId == "hero") { // the heroes' rolls: the test above
				Play("click " + Menu + "popUpUnlock/btnYes", "wait 0.5");
				continue;
			}
			// Each reward is checked against the save from before the roll: rp adds 50, gold500
			// adds 500, any other gold item adds 1500, and a consumable adds one under the
			// category named by its id's text before the first underscore.
			if (won.itemId == "rp") Assert.Equal(before["rep"].ToInt() + 50, saved["rep"].ToInt());
			else if (won.itemId.StartsWith("gold")) Assert.Equal(before["gold"].ToInt() + (won.itemId == "gold500" ? 500 : 1500), saved["gold"].ToInt());
			else {
				string cat = won.itemId.Substring(0, won.itemId.IndexOf('_'));
				Assert.Equal(before["consumable"][cat][won.itemId].ToInt() + 1, saved["consumable"][cat][won.itemId].ToInt());
			}
			Assert.True(gm.popUpMisc.isOpened);
			Assert.Contains(won.txtLabel.text, gm.popUpMisc.txtDesc.text);
			Play("click " + Menu + "popUpMisc/btnYes", "wait 0.5");
		}
		Assert.Empty(Engine.exceptions);
	}

	// ---- gift ----

	[Fact]
	public void AGiftBoxOpensItsPopUpWithTheRewardSavedAndClosingClaimsToday() {
		// Seed 5 fixes which pack box 2 holds; the test reads packId rather than assuming it.
		UnityEngine.Random.InitState(5);
		StartMenu(s => s["gold"] = 0);
		Play("click " + Menu + "btnGift", "wait 0.5", "click " + Menu + "formGift/box2");
		GiftBoxAnimEvent box = gm.formGift.giftBoxes[2];
		// While the box opens it takes no clicks and key input is off; both come back when the
		// gift pop-up shows, between 0.8 and 2 seconds after the click.
		Assert.False(Clickable("formGift/box2"));
		Assert.False(InputManager.isKeysEnabled);
		Play("wait 0.8");
		Assert.False(gm.popUpGift.isOpened);
		Play("wait 1.2");
		Assert.True(gm.popUpGift.isOpened);
		Assert.True(InputManager.isKeysEnabled);
		JsonData saved = Saved();
		// Gold by packId, with the save starting at 0 gold; pack 1 gives 50 rep instead, and pack
		// 4 gives one emblem, counted over all emblem ids.
		int[] gold = { 500, 0, 1000, 2500, 0 };
		Assert.Equal(gold[box.packId], saved["gold"].ToInt());
		Assert.Equal(box.packId == 1 ? 50 : 0, saved["rep"].ToInt());
		int emblems = 0;
		foreach (string id in saved["equipped"]["emblems"].Keys) emblems += saved["equipped"]["emblems"][id].ToInt();
		Assert.Equal(box.packId == 4 ? 1 : 0, emblems);

		Play("click " + Menu + "popUpGift/btnYes", "wait 0.5");
		// Closing claims the day: GiftClaimed holds today's date text and the gift button no
		// longer takes clicks.
		Assert.Equal(DateTime.Today.ToString(), PlayerPrefs.GetString("GiftClaimed"));
		Assert.False(gm.formGift.gameObject.activeSelf);
		Assert.False(Clickable("btnGift"));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheHeroesAndTheStartButtonComeBackWhenTheLotteryOrTheGiftCloses() {
		StartMenu();
		Play("click " + Menu + "btnLottery", "wait 0.5");
		// The lottery hides the heroes and blocks Start; closing it, or closing the gift pop-up
		// after opening a box, restores both.
		Assert.False(gm.chars.activeSelf);
		Assert.False(Clickable("btnStart"));
		Play("click " + Menu + "formLottery/btnClose", "wait 0.5");
		Assert.True(gm.chars.activeSelf);
		Play("click " + Menu + "btnGift", "wait 0.5", "click " + Menu + "formGift/box0", "wait 2");
		Assert.False(gm.chars.activeSelf);
		Play("click " + Menu + "popUpGift/btnYes", "wait 0.5");
		Assert.True(gm.chars.activeSelf);
		Assert.True(Clickable("btnStart"));
		Assert.Empty(Engine.exceptions);
	}

	// ---- shops ----

	[Fact]
	public void GoldPacksFromIapBuyThroughBillingGoldOnlyWhenPaid() {
		StartMenu();
		Play("click " + Menu + "btnGold", "wait 0.5");
		JsonData packs = ConfigManager.CONFIG_IAP["gold"];
		// The gold list holds one item per gold pack in CONFIG_IAP, in the same order and with the
		// same gold text.
		Assert.Equal(packs.Count, gm.formGold.listGold.items.Count);
		for (int i = 0; i < packs.Count; i++)
			Assert.Equal(packs[i]["gold"].ToString(), ((ListItemGold)gm.formGold.listGold.items[i]).txtGold.text);

		// [1] picks the second pack clone; while answerPaid is false the purchase fails, gold
		// stays 500 and ads stay on.
		Play("click " + Menu + "formGold/listGold/pack(Clone)[1]", "wait 0.5");
		Assert.True(gm.popUpGold.isOpened);
		Play("click " + Menu + "popUpGold/btnYes", "wait 0.5");
		Assert.Contains("UNSUCCESSFUL", gm.popUpMisc.txtTitle.text);
		Assert.Equal(500, save["gold"].ToInt());
		Assert.True(ConfigManager.isAdsEnabled);
		// a message with no answer to give shows only its single button, which closes it
		Assert.True(gm.popUpMisc.singleButtonObj.activeSelf);
		Assert.False(gm.popUpMisc.btnYes.gameObject.activeSelf);
		Play("click " + Menu + "popUpMisc/singleButtonObj", "wait 0.5");
		Assert.False(gm.popUpMisc.gameObject.activeSelf);

		Play("click " + Menu + "formGold/listGold/pack(Clone)[1]", "wait 0.5");
		// answerPaid makes InAppManager report the payment as made; finally sets it back because
		// the singleton is shared by later tests.
		Singleton<InAppManager>.Instance.answerPaid = true;
		try {
			Play("click " + Menu + "popUpGold/btnYes", "wait 0.5");
		} finally {
			Singleton<InAppManager>.Instance.answerPaid = false;
		}
		Assert.Contains("GOLD RECEIVED", gm.popUpMisc.txtTitle.text);
		Assert.Equal(500 + packs[1]["gold"].ToInt(), Saved()["gold"].ToInt());
		// A paid purchase also turns ads off.
		Assert.False(ConfigManager.isAdsEnabled);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void DiamondPacksBuyThroughBillingDiamondsOnlyWhenPaid() {
		StartMenu();
		Play("click " + Menu + "btnDiamond", "wait 0.5", "click " + Menu + "formDiamond/listGold/pack(Clone)[2]", "wait 0.5");
		Assert.True(gm.popUpDiamond.isOpened);
		// A diamond pack opens its own pop-up, not the gold one.
		Assert.False(gm.popUpGold.isOpened);
		Play("click " + Menu + "popUpDiamond/btnYes", "wait 0.5");
		Assert.Contains("UNSUCCESSFUL", gm.popUpMisc.txtTitle.text);
		Assert.Equal(0, save["diamond"].ToInt());

		Play("click " + Menu + "popUpMisc/singleButtonObj", "click " + Menu + "formDiamond/listGold/pack(Clone)[2]", "wait 0.5");
		Singleton<InAppManager>.Instance.answerPaid = true;
		try {
			Play("click " + Menu + "popUpDiamond/btnYes", "wait 0.5");
		} finally {
			Singleton<InAppManager>.Instance.answerPaid = false;
		}
		Assert.Contains("DIAMOND RECEIVED", gm.popUpMisc.txtTitle.text);
		JsonData saved = Saved();
		// The diamonds given equal the gold field of CONFIG_IAP's gold pack at the clicked index
		// 2, and gold is untouched.
		Assert.Equal(ConfigManager.CONFIG_IAP["gold"][2]["gold"].ToInt(), saved["diamond"].ToInt());
		Assert.Equal(500, saved["gold"].ToInt());
		Assert.False(ConfigManager.isAdsEnabled);
		Assert.Empty(Engine.exceptions);
	}

	// ---- energy ----

	[Fact]
	public void EnergyRefillsFullyOrPartlyWithDiamondsAndWithNoneOffersTheDiamondShop() {
		StartMenu(s => s["diamond"] = 10);
		// At 20 energy a full refill costs 6 of the 10 diamonds, leaving 4 and energy at 50 in
		// both memory and PlayerPrefs.
		ConfigManager.currentEnergy = 20;
		Play("click " + Menu + "btnEnergy", "wait 0.5");
		Assert.Equal("6", Label("popUpEnergy/txtDiamond").text);
		Play("click " + Menu + "popUpEnergy/btnYes", "wait 0.5");
		Assert.Contains("FULLY REFILLED", gm.popUpMisc.txtTitle.text);
		Assert.Equal(50f, ConfigManager.currentEnergy);
		Assert.Equal(4, Saved()["diamond"].ToInt());
		Assert.Equal(50f, PlayerPrefs.GetFloat("energy"));

		Play("click " + Menu + "popUpMisc/singleButtonObj", "wait 0.5");
		// At 5 energy the remaining 4 diamonds buy only part of the refill: energy reaches 25 and
		// diamonds 0.
		ConfigManager.currentEnergy = 5;
		Play("wait 0.1", "click " + Menu + "popUpEnergy/btnYes", "wait 0.5");
		Assert.Contains("PARTIALLY REFILLED", gm.popUpMisc.txtTitle.text);
		Assert.Equal(25, Mathf.FloorToInt(ConfigManager.currentEnergy));
		Assert.Equal(0, Saved()["diamond"].ToInt());

		// With no diamonds the message offers the diamond shop; its Yes closes the energy pop-up
		// and opens the diamond form.
		Play("click " + Menu + "popUpMisc/singleButtonObj", "wait 0.5", "click " + Menu + "popUpEnergy/btnYes", "wait 0.5");
		Assert.Contains("NOT ENOUGH DIAMOND", gm.popUpMisc.txtTitle.text);
		Assert.Equal(25, Mathf.FloorToInt(ConfigManager.currentEnergy));
		Play("click " + Menu + "popUpMisc/btnYes", "wait 0.5");
		Assert.False(GameHost.FindPath(Menu + "popUpEnergy").activeSelf);
		Assert.True(gm.formDiamond.isOpened);
		Assert.Empty(Engine.exceptions);
	}

	// ---- emblems ----

	[Fact]
	public void AnEmblemIsBoughtForItsPriceOnlyWithEnoughGold() {
		// Emblem 0 costs 800, so 1000 gold buys one and leaves 200, and the quantity reads 1/21.
		StartMenu(s => s["gold"] = 1000);
		Play("click " + Menu + "btnEquip", "click " + Menu + "formEquip/emblems/0", "click " + Menu + "formEquip/btnBuy", "wait 0.5");
		Assert.True(gm.popUpEquip.isOpened);
		Assert.Equal("800", gm.popUpEquip.txtGold.text);
		Play("click " + Menu + "popUpEquip/btnYes", "wait 0.5");
		JsonData saved = Saved();
		Assert.Equal(1, saved["equipped"]["emblems"]["0"].ToInt());
		Assert.Equal(200, saved["gold"].ToInt());
		Assert.False(gm.popUpEquip.isOpened);
		Assert.Equal("1/21", gm.formEquip.txtQuantity.text);

		// A second buy with only 200 gold changes nothing: the pop-up stays open with its gold
		// color tween running.
		Play("click " + Menu + "formEquip/btnBuy", "wait 0.5", "click " + Menu + "popUpEquip/btnYes", "wait 0.1");
		Assert.True(gm.popUpEquip.isOpened);
		Assert.True(gm.popUpEquip.twnColor_gold.enabled);
		Assert.Equal(1, save["equipped"]["emblems"]["0"].ToInt());
		Assert.Equal(200, save["gold"].ToInt());
		Assert.Empty(Engine.exceptions);
	}

	// ---- stat upgrades ----

	[Fact]
	public void AStatUpgradeRaisesTheLevelOrAddsToTheChanceAndChargesGoldButNotAtMax() {
		// Health 50 is at the max, so its row offers only the single button; Melee 49 is set up
		// for the failing roll below.
		StartMenu(s => {
			s["gold"] = 100000;
			s["bosses"]["Goku"]["upgrades"]["Health"] = 50;
			s["bosses"]["Goku"]["upgrades"]["Melee"] = 49;
		});
		Play("click " + Menu + "btnStats", "wait 0.5");
		// at the max: only the single button, nothing to pay
		Play("click " + Menu + "formStats/list/row(Clone)[0]", "wait 0.5");
		Assert.True(gm.popUpUpgrade.isOpened);
		Assert.False(Clickable("popUpUpgrade/btnYes"));
		Play("click " + Menu + "popUpUpgrade/singleButtonObj", "wait 0.5");
		Assert.Equal(100000, save["gold"].ToInt());

		// Mana 0 -> 1 always succeeds at level 0
		Play("click " + Menu + "formStats/list/row(Clone)[1]", "wait 0.5", "click " + Menu + "popUpUpgrade/btnYes", "wait 0.5");
		JsonData saved = Saved();
		Assert.Equal(1, saved["bosses"]["Goku"]["upgrades"]["Mana"].ToInt());
		// The first Mana step costs 100 gold.
		Assert.Equal(100000 - 100, saved["gold"].ToInt());
		Assert.Equal("1", ((ListItemUpgrade)gm.formStats.list.items[1]).txtValue.text);

		// Melee 49 at 30%: this roll fails, the chance grows by 5% and the gold is spent anyway
		int cost = Mathf.RoundToInt(Utils.Calc_geo_an(50, ConfigManager.baseUpgradePrice, ConfigManager.upgradePriceRate));
		// Seed 2 fixes the failing roll.
		UnityEngine.Random.InitState(2);
		Play("click " + Menu + "formStats/list/row(Clone)[4]", "wait 0.5");
		Assert.Equal("Success: 30%", gm.popUpUpgrade.txtSuccess.text);
		Play("click " + Menu + "popUpUpgrade/btnYes", "wait 0.5");
		Assert.Contains("UPGRADE FAILED", gm.popUpMisc.txtTitle.text);
		Assert.Equal("Success: 35%", gm.popUpUpgrade.txtSuccess.text);
		saved = Saved();
		Assert.Equal(49, saved["bosses"]["Goku"]["upgrades"]["Melee"].ToInt());
		Assert.Equal(100000 - 100 - cost, saved["gold"].ToInt());
		Assert.Empty(Engine.exceptions);
	}

	// ---- help, versus, message box, Escape ----

	[Fact]
	public void HelpPagesGoNextAndBackRoundTheEnds() {
		StartMenu();
		// Next from page 1 goes to page 2, which is CONFIG_HELP[1]; Back twice wraps from 2 past 1
		// to 7, and Next from 7 wraps round to 1.
		Play("click " + Menu + "btnHelp", "click " + Menu + "popUpHelp/btnNext");
		Assert.Equal(ConfigManager.CONFIG_HELP[1]["title"].ToString(), gm.GetComponentInChildren<PopUpHelp>().txtTitle.text);
		Assert.Equal("2/7", Label("popUpHelp/txtPageNumber").text);
		Play("click " + Menu + "popUpHelp/btnBack", "click " + Menu + "popUpHelp/btnBack");
		Assert.Equal("7/7", Label("popUpHelp/txtPageNumber").text);
		Assert.Equal(ConfigManager.CONFIG_HELP[6]["desc"].ToString(), Label("popUpHelp/txtDesc").text);
		Play("click " + Menu + "popUpHelp/btnNext");
		Assert.Equal("1/7", Label("popUpHelp/txtPageNumber").text);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void VersusYesListsTheUnlockedHeroesAndTheOneChosenFightsAWinRestsItForItsCooldown() {
		// Seed 7 fixes the fight's random choices; unlocking Hulk makes the versus list show two
		// heroes.
		UnityEngine.Random.InitState(7);
		StartMenu(s => {
			s["bosses"]["Hulk"]["unlocked"] = true;
			s["skippedTutorial"] = true;
		});
		Play("click " + Menu + "btnVersus", "wait 0.5", "click " + Menu + "popUpVersus/btnNo", "wait 0.5");
		Assert.False(gm.formVersus.isOpened);
		// Gold changed in memory before Yes shows up in the save afterwards, so opening versus
		// writes the save.
		save["gold"] = 777;
		Play("click " + Menu + "btnVersus", "wait 0.5", "click " + Menu + "popUpVersus/btnYes", "wait 0.5");
		Assert.Equal(777, Saved()["gold"].ToInt());
		Assert.Equal(new[] { "GOKU", "HULK" }, gm.formVersus.listHeroes.items.Select(i => i.txtLabel.text));

		Play("click " + Menu + "formVersus/listHeroes/hero(Clone)[0]");
		RunUntil(() => GameManager.isGameStarted, 10);
		GameManager fight = GameManager.instance;
		Assert.Equal(GameType.Versus, GameManager.gameType);
		Assert.Equal("Goku", fight.char0.name);
		fight.char1.health = 1;
		Play("tap 0 -1.2", "wait 0.4", "tap enemy");
		RunUntil(() => fight.scoreBoard.gameObject.activeSelf, 10);
		Play("wait 3");
		// A won versus match shows its round and a 10% versus bonus on the gold row.
		Assert.Equal("ROUND 1 WIN", fight.scoreBoard.txtWin.text);
		Assert.Contains(fight.scoreBoard.listStats.items, i => i.txtLabel.text == "GOLD" && ((ListItemScoreboard)i).txtAdd.text == "+10% VERSUS BONUS");

		// back in the menu Goku rests: his time left shows and he can't fight until it has passed
		Play("click GameManager/ScoreBoard/btnQuit");
		RunUntil(() => host.Scene == Scenes.Menu, 10);
		Play("wait 0.5", "click " + Menu + "btnVersus", "wait 0.5", "click " + Menu + "popUpVersus/btnYes", "wait 0.5");
		// A resting hero shows its time left as minutes and seconds starting at 30 or 29, and
		// clicking it keeps the menu.
		Assert.Matches(@"^(30|29):\d\d$", gm.formVersus.listHeroes.items[0].txtValue.text);
		Play("click " + Menu + "formVersus/listHeroes/hero(Clone)[0]", "wait 0.5");
		Assert.Equal(Scenes.Menu, host.Scene);
		// Shortening Goku's cooldown to half a second clears the label within the one-second wait,
		// and the hero can fight again.
		ConfigManager.versusCooldown["Goku"] = 0.5f;
		Play("wait 1");
		Assert.Equal("", gm.formVersus.listHeroes.items[0].txtValue.text);
		Play("click " + Menu + "formVersus/listHeroes/hero(Clone)[0]");
		RunUntil(() => host.Scene == Scenes.Fight, 1);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void MusicTurnedOffInTheSettingsIsOffAgainOnTheNextStart() {
		// The temp file is deleted at once, so the host is given a path with nothing in it;
		// finally removes whatever the test wrote there.
		string file = System.IO.Path.GetTempFileName();
		System.IO.File.Delete(file);
		float volume;
		try {
			new GameHost(file);
			StartMenu();
			Play("click " + Menu + "btnSettings", "click " + Menu + "formSettings/tBGM");
			Assert.True(AudioManager.instance.mixerGroupBGM.audioMixer.GetFloat("BGM_Volume", out volume));
			// -80 is the mixer value the BGM toggle sets when music is turned off.
			Assert.Equal(-80f, volume);

			// A second host on the same file acts as the next start: music stays at -80 while
			// sound effects stay at 0 with their toggle on.
			new GameHost(file);
			StartMenu();
			Assert.True(AudioManager.instance.mixerGroupBGM.audioMixer.GetFloat("BGM_Volume", out volume));
			Assert.Equal(-80f, volume);
			Assert.True(AudioManager.instance.mixerGroupSFX.audioMixer.GetFloat("SFX_Volume", out volume));
			Assert.Equal(0f, volume);
			Play("click " + Menu + "btnSettings");
			Assert.False(gm.tBGM.isOn);
			Assert.True(gm.tSFX.isOn);
			Assert.Empty(Engine.exceptions);
		} finally {
			System.IO.File.Delete(file);
		}
	}

	[Fact]
	public void TheMessageBoxAnswersNoAndEscapeClosesOnlyTheTopForm() {
		StartMenu();
		ConfigManager.currentEnergy = 20;
		// With energy at 20 and no diamonds, the refill brings up the two-button message instead
		// of the single button.
		Play("click " + Menu + "btnEnergy", "wait 0.5", "click " + Menu + "popUpEnergy/btnYes", "wait 0.5");
		Assert.True(gm.popUpMisc.btnNo.gameObject.activeSelf);
		Assert.False(gm.popUpMisc.singleButtonObj.activeSelf);
		// No closes only the message: the diamond form stays shut and the energy pop-up is still
		// last in formStack.
		Play("click " + Menu + "popUpMisc/btnNo", "wait 0.5");
		Assert.False(gm.popUpMisc.gameObject.activeSelf);
		Assert.False(gm.formDiamond.isOpened);
		Assert.True(gm.formStack.Last() is PopUpEnergy);

		// Escape closes only the top form each time
		Play("click " + Menu + "popUpEnergy/btnYes", "wait 0.5", "key Escape", "wait 0.5");
		Assert.False(gm.popUpMisc.gameObject.activeSelf);
		Assert.True(gm.formStack.Last() is PopUpEnergy);
		// The second Escape closes the energy pop-up and leaves the stack empty.
		Play("key Escape", "wait 0.5");
		Assert.Empty(gm.formStack);

		Assert.Empty(Engine.exceptions);
	}
}

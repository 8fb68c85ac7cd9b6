/*
 * Drives whole matches through StartFight, Play input lines and RunUntil, then reads the outcome
 * from GameManager's scores, the scoreboard rows and the save as written to PlayerPrefs. The
 * private helpers supply each phase. KnockOut ends a round by a hit and TimeOut by draining the
 * clock. NextRound waits for the started flag to fall and rise again. RunUntilScoreBoard waits for
 * the board and then three more seconds before the rows are read. Each test ends by asserting that
 * the engine recorded no exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// The match around the fighting: the AI opponent by its difficulty, the Auto button, rounds won
/// by KO and by time-out, the scoreboard and the rewards it saves, and the scoreboard's ways on
/// (next stage, restart, main menu).
/// </summary>
public class MatchFlowTests : FightTestBase {
	/// <summary>The player dashes in from the start line and lands a hit on an enemy left at 1 health.</summary>
	void KnockOut() {
		// At 1 health a single hit is enough; the first tap moves the player in, the tap on the
		// enemy attacks, and the wait for the death is capped at 3.
		enemy.health = 1;
		Play("tap 0 -1.2", "wait 0.4", "tap enemy");
		RunUntil(() => enemy.isDead, 3);
	}

	/// <summary>Runs on until the next round's "FIGHT".</summary>
	void NextRound() {
		// Waiting for the flag to fall first keeps this from returning at once while the current
		// round is still under way; both waits are capped at 10.
		RunUntil(() => !GameManager.isGameStarted, 10);
		RunUntil(() => GameManager.isGameStarted, 10);
	}

	/// <summary>The round's clock runs out now.</summary>
	void TimeOut() {
		// The ten frames that follow give the last 0.1 seconds of the clock time to run out and
		// the round to be scored.
		gm.remainingGameTime = 0.1f;
		host.Frames(10);
	}

	void RunUntilScoreBoard() {
		RunUntil(() => gm.scoreBoard.gameObject.activeSelf, 10);
		Play("wait 3");
	}

	Dictionary<string, string> Rows() {
		// Maps each shown stat row's label to its value text; hidden rows are skipped, so a reward
		// not offered is absent from the keys, as RP is in versus.
		return gm.scoreBoard.listStats.items.Where(i => i.gameObject.activeSelf).ToDictionary(i => i.txtLabel.text, i => i.txtValue.text);
	}

	bool Shown(string button) {
		return gm.scoreBoard.transform.Find(button).gameObject.activeSelf;
	}

	static JsonData SavedGame() {
		// Parses the save as written to PlayerPrefs, not the in-memory DATA_GAMESAVE, so the
		// assertions show what was actually persisted.
		return JsonMapper.ToObject(ConfigManager.GetPlayerPrefsString("GameSave"));
	}

	/// <summary>The player backs off and fires eight Ki bursts at an AI of the level given; the actions the AI reports.</summary>
	List<string> ShootAtAi(int level) {
		// Set before StartFight so that the new fight's AI uses this level.
		GameManager.aiLevel = level;
		StartFight(GameType.Versus);
		var actions = new List<string>();
		gm.aiCtrl.onAction = a => actions.Add(a);
		// The tap at -8 backs the player off; each loop pass picks skill slot 0 and holds on the
		// enemy for 0.3 seconds.
		Play("tap -8 -1.2", "wait 0.5");
		for (int i = 0; i < 8; i++) Play("slot 0", "hold enemy 0.3", "wait 0.5");
		return actions;
	}

	[Fact]
	public void AnAiOfHighLevelFightsBackWhereALevelZeroAiMayNotShield() {
		List<string> low = ShootAtAi(0);
		Assert.DoesNotContain("SHIELD", low);
		Assert.True(enemy.health < enemy.maxHealth);

		new GameHost(null); // a fresh launch for the second fight
		List<string> high = ShootAtAi(5);
		// The level-5 AI has to answer with an attack or a charge release; shielding alone would
		// not pass.
		Assert.True(high.Contains("ATTACK") || high.Contains("RELEASE CHARGING"));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheAutoButtonHandsTheHeroToTheAiAndBack() {
		StartFight(GameType.Training);
		Play("click GameManager/btnAuto");
		Assert.False(gm.charCtrl.enabled);
		Assert.True(gm.aiCtrl2.gameObject.activeSelf);
		RunUntil(() => enemy.health < enemy.maxHealth, 15);

		Play("click GameManager/btnAuto");
		Assert.True(gm.charCtrl.enabled);
		Assert.False(gm.aiCtrl2.gameObject.activeSelf);
		Play("wait 1.5", "tap -8 -1.2", "wait 0.5");
		Assert.True(player.transform.position.x < -6);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AStoryMatchIsWonByAKoAndATimeOutPaysItsRewardsAndContinuesToTheNextStage() {
		// The save edit puts Goku at 95 exp, the base the EXP row is measured against later;
		// winScore 2 means two round wins take the match.
		StartFight(GameType.Story, enemyId: "Hulk", save: s => s["bosses"]["Goku"]["exp"] = 95);
		Assert.Equal(2, GameManager.winScore);
		float energy = ConfigManager.currentEnergy;

		// Round 1 by KO: the banner, then the next round with both fighters fresh.
		BaseCharacter firstEnemy = enemy;
		KnockOut();
		Assert.Equal(1, gm.char0Score);
		Assert.Equal("VICTORY", gm.txtWin.text);
		NextRound();
		Assert.NotSame(firstEnemy, enemy);
		Assert.Equal(enemy.maxHealth, enemy.health);
		Assert.False(gm.scoreBoard.gameObject.activeSelf);

		// Round 2 by time-out: the enemy keeps more health but a smaller share of it.
		player.health = player.maxHealth * 0.9f;
		enemy.health = enemy.maxHealth * 0.8f;
		Assert.True(enemy.health > player.health);
		TimeOut();
		// The player is scored this round although the enemy has more health left, so the time-out
		// goes to the larger share of max health.
		Assert.Equal(2, gm.char0Score);
		RunUntilScoreBoard();

		Dictionary<string, string> rows = Rows();
		Assert.Equal(new[] { "EXP", "MAX COMBO", "RP", "CUBE", "GOLD" }, rows.Keys);
		JsonData saved = SavedGame();
		// Each saved total is checked as the start value plus the row shown; 500 gold and 20
		// tickets are what the fixture's save begins with.
		Assert.Equal(500 + int.Parse(rows["GOLD"]), saved["gold"].ToInt());
		Assert.Equal(int.Parse(rows["RP"]), saved["rep"].ToInt());
		Assert.True(int.Parse(rows["RP"]) >= ConfigManager.fixedRepReward);
		Assert.Equal(20 + int.Parse(rows["CUBE"]), saved["lottery"]["tickets"].ToInt());
		// EXP is the rounded-up gain over the 95 set at the start; that gain brings Goku to level
		// 1 and records him as the leveled-up hero.
		Assert.Equal(int.Parse(rows["EXP"]), Mathf.CeilToInt(saved["bosses"]["Goku"]["exp"].ToFloat() - 95));
		Assert.Equal(1, (int)ConfigManager.GetHeroLevel("Goku"));
		Assert.Equal("Goku", GUIManager.leveledUpHeroId);
		// The saved stage moves to 19, the index the next fight's enemy and map are taken from
		// below.
		Assert.Equal(19, saved["story"]["stage"].ToInt());
		// Winning costs winCostEnergy; the comparison is to one decimal place.
		Assert.Equal(energy - ConfigManager.winCostEnergy, ConfigManager.GetPlayerPrefsFloat("energy"), 1);
		// A won story match offers Continue and not Restart; the lost-match test checks the
		// reverse.
		Assert.True(Shown("btnContinue"));
		Assert.False(Shown("btnRestart"));

		Play("click GameManager/ScoreBoard/btnContinue");
		NextRound();
		// stageLevel 1 and a zero score show that Continue started a new match, not another round.
		Assert.Equal(1, GameManager.stageLevel);
		Assert.Equal(ConfigManager.currentHeroIds[19], enemy.name);
		Assert.Equal(ConfigManager.currentMapIds[19], EnvironmentManager.instance.name);
		Assert.Equal(0, gm.char0Score);
		Assert.False(gm.scoreBoard.gameObject.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ReplayingABeatenStoryStagePaysTheSmallerRepAndKeepsTheStoryProgress() {
		// A saved stage of 18 with stageLevel 1 makes this a stage already beaten, which is paid
		// the smaller redo rep.
		StartFight(GameType.Story, save: s => { s["story"]["stage"] = 18; GameManager.stageLevel = 1; });
		KnockOut();
		NextRound();
		KnockOut();
		RunUntilScoreBoard();
		// Expected rep is the minimum plus one redo increment, the 1 matching the stageLevel set
		// above; the range allows one either way for rounding.
		float rep = ConfigManager.fixedRepRewardMin + 1 * ConfigManager.redoRepIncr;
		Assert.InRange(int.Parse(Rows()["RP"]), rep - 1, rep + 1);
		Assert.Equal(18, SavedGame()["story"]["stage"].ToInt());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ATimeOutAtEqualHealthReplaysTheRoundAndALostStoryMatchPaysNothingButEnergyAndRestarts() {
		StartFight(GameType.Story);
		float energy = ConfigManager.currentEnergy;
		// Both fighters start at full health, so the first time-out is a draw: the round is
		// replayed and neither side scores.
		TimeOut();
		NextRound();
		Assert.Equal(0, gm.char0Score + gm.char1Score);

		for (int round = 1; round <= 2; round++) {
			// At half health the player is behind, so each time-out goes to the enemy; the second
			// loss ends the match, so no NextRound follows it.
			player.health = player.maxHealth / 2;
			TimeOut();
			Assert.Equal(round, gm.char1Score);
			if (round == 1) NextRound();
		}
		RunUntilScoreBoard();
		Assert.Equal("DEFEATED", gm.scoreBoard.txtWin.text);
		Assert.Equal("0", Rows()["GOLD"]);
		Assert.Equal("0", Rows()["CUBE"]);
		JsonData saved = SavedGame();
		// Nothing is earned: gold stays at the starting 500 and the stage at 20, while the loss
		// still costs loseCostEnergy.
		Assert.Equal(500, saved["gold"].ToInt());
		Assert.Equal(20, saved["story"]["stage"].ToInt());
		Assert.Equal(energy - ConfigManager.loseCostEnergy, ConfigManager.GetPlayerPrefsFloat("energy"), 1);
		Assert.False(Shown("btnContinue"));

		string enemyId = enemy.name;
		Play("click GameManager/ScoreBoard/btnRestart");
		NextRound();
		// Restart keeps the same opponent, with stageLevel 0, a clean score and full health.
		Assert.Equal(0, GameManager.stageLevel);
		Assert.Equal(enemyId, enemy.name);
		Assert.Equal(0, gm.char1Score);
		Assert.Equal(player.maxHealth, player.health);
		Assert.False(gm.scoreBoard.gameObject.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ALaterVersusRoundRaisesTheAiLevelUpToTheTopOfTheTable() {
		// Exp set to the level-5 threshold in expLevels makes Goku level 5, which the AI level
		// matches.
		StartFight(GameType.Versus, save: s => s["bosses"]["Goku"]["exp"] = ConfigManager.CONFIG_Game["expLevels"][5].ToFloat());
		Assert.Equal(5, gm.aiCtrl.aiLevel);
		GameManager.versusGameIndex = 6; // five versus wins in a row before this one
		KnockOut();
		RunUntilScoreBoard();
		Play("click GameManager/ScoreBoard/btnContinue");
		NextRound();
		// A later versus round raises the AI level, but 5 is already the top of the table, so it
		// stays 5.
		Assert.Equal(5, gm.aiCtrl.aiLevel);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void MainMenuOnTheScoreBoardClosesTheGateAndLoadsTheMenu() {
		StartFight(GameType.Versus);
		KnockOut();
		RunUntilScoreBoard();
		// Versus pays no RP row, and the in-memory win streak counts this win.
		Assert.False(Rows().ContainsKey("RP"));
		Assert.Equal(1, ConfigManager.DATA_GAMESAVE["winStreakVS"].ToInt());

		Play("click GameManager/ScoreBoard/btnQuit");
		// The scene has not changed when the click returns; the menu loads over later frames.
		Assert.Equal(Scenes.Fight, host.Scene);
		RunUntil(() => host.Scene == Scenes.Menu, 10);
		Assert.True(GUIManager.isReturningFromIngame);
		// Quitting saves the win streak back to 0.
		Assert.Equal(0, SavedGame()["winStreakVS"].ToInt());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ContinueWithoutEnoughEnergyOffersTheEnergyPopUpAndTheMenuOpensIt() {
		StartFight(GameType.Versus);
		KnockOut();
		RunUntilScoreBoard();
		// One below the win cost is too little for another match, so Continue shows the message
		// pop-up instead of starting a fight.
		ConfigManager.currentEnergy = ConfigManager.winCostEnergy - 1;

		Play("click GameManager/ScoreBoard/btnContinue");
		Assert.True(Find<PopUpMisc>("GameManager/IngameGUIManager/popUpMisc").gameObject.activeSelf);
		Assert.Equal(Scenes.Fight, host.Scene);
		// Yes on that message goes to the menu, where a frame later the energy pop-up is open and
		// no last form name is left.
		Play("click GameManager/IngameGUIManager/popUpMisc/btnYes");
		RunUntil(() => host.Scene == Scenes.Menu, 10);
		host.Frames(1);
		Assert.True(GUIManager.instance.popUpEnergy.isOpened);
		Assert.Null(GUIManager.lastFormName);
		Assert.Empty(Engine.exceptions);
	}
}

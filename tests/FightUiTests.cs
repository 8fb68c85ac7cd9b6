/*
 * Drives the fight scene by scripted clicks, taps, keys and waits, then checks the GameManager,
 * the in-game GUI and the camera. Each test starts a fight through the FightTestBase helpers, or
 * through host.StartFight when it must act before the fight begins. Multiplayer tests set
 * MultiplayerController fields before the start and count the messages it logs. Debug-tool tests
 * turn on debugLogin in the saved game and drive the dropdowns, which apply at once or, for
 * fighters, when the pause ends.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The fight's menus and helpers as the player meets them: pause, resume and settings, Escape, the
/// camera, a multiplayer match against the server stand-in, and the debug tools of a debug login.
/// </summary>
public class FightUiTests : FightTestBase {
	/// <summary>
	/// Hierarchy path prefixes that the clicks in Play resolve against in the fight scene.
	/// </summary>
	const string Igm = "GameManager/IngameGUIManager/";
	const string Pm = Igm + "formSettings/";
	const string Dbg = "GameManager/debugContainer/";

	IngameGUIManager igm { get { return IngameGUIManager.instance; } }
	CameraFollow cam { get { return CameraFollow.instance; } }

	/// <summary>The saved game the loader will find: the default one with the changes given.</summary>
	static void SavedGame(Action<JsonData> edit) {
		JsonData s = JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources/Configs/GameSave.json")));
		edit(s);
		PlayerPrefs.SetString("GameSave", s.ToJson());
	}

	/// <summary>
	/// Counts the log lines for one message kind by prefix, so a message is counted whatever
	/// arguments follow it.
	/// </summary>
	int Sent(string message) { return log.Count(l => l.StartsWith("[Multiplayer] " + message)); }

	// ---- pause, resume, settings, Escape

	[Fact]
	public void StartButtonPausesTheFightAndResumeRunsItAgainAfterTheCountdown() {
		StartFight(enemyAi: false);
		Play("click " + Igm + "btnStart");
		// Pausing sets timeScale to 0, so the fight clock does not move during the following
		// second.
		Assert.True(gm.isPaused);
		Assert.Equal(0, Time.timeScale);
		Assert.True(igm.cg_pauseMenu.interactable);
		Assert.False(gm.canvasHUD.gameObject.activeSelf);
		float clock = gm.remainingGameTime;
		Play("wait 1");
		Assert.Equal(clock, gm.remainingGameTime);

		// Resume closes the menu and shows the HUD at once. The fight stays paused at timeScale 0
		// through a countdown and runs again within two seconds.
		Play("click " + Igm + "pauseMenu/btnResume", "wait 0.5");
		Assert.False(igm.cg_pauseMenu.interactable);
		Assert.True(gm.canvasHUD.gameObject.activeSelf);
		Assert.True(gm.isPaused);
		Assert.Equal(0, Time.timeScale);
		RunUntil(() => !gm.isPaused, 2);
		Assert.Equal(1, Time.timeScale);
		Play("wait 1");
		Assert.True(gm.remainingGameTime < clock - 0.5f);
	}

	[Fact]
	public void SettingsTogglesChangeTheSettingsAndTheMapOnlyWhileTheFormIsOpen() {
		StartFight(enemyAi: false);
		EnvironmentManager env = EnvironmentManager.instance;
		// With the settings form closed, the click changes nothing and grass stays off.
		Play("click " + Pm + "tGrass");
		Assert.False(ConfigManager.SETTING_Grass);

		Play("click " + Igm + "btnStart", "click " + Igm + "pauseMenu/btnSettings");
		// While the form is open, each toggle flips the ConfigManager setting and its scene object
		// together. Locking fps sets the target rate to 35 and unlocking sets it to 50.
		Play("click " + Pm + "tGrass", "click " + Pm + "tLeaf", "click " + Pm + "tLightshaft", "click " + Pm + "tDistortion", "click " + Pm + "tLockfps");
		Assert.True(ConfigManager.SETTING_Grass);
		Assert.True(env.grassContainer.gameObject.activeSelf);
		Assert.False(ConfigManager.SETTING_Leaf);
		Assert.False(env.effectLeaf.gameObject.activeSelf);
		Assert.True(ConfigManager.SETTING_Lightshaft);
		Assert.True(gm.ieSunshaft.enabled);
		Assert.True(ConfigManager.SETTING_Distortion);
		Assert.True(ConfigManager.SETTING_Lockfps);
		Assert.Equal(35, Application.targetFrameRate);

		Play("click " + Pm + "tGrass", "click " + Pm + "tLockfps");
		Assert.False(ConfigManager.SETTING_Grass);
		Assert.False(env.grassContainer.gameObject.activeSelf);
		Assert.Equal(50, Application.targetFrameRate);
	}

	[Fact]
	public void EscapeIsIgnoredBeforeTheFightThenClosesAnOpenPopupBeforeTogglingPause() {
		// Seeding Unity's random makes the fight's random choices the same on every run.
		UnityEngine.Random.InitState(7);
		host.StartFight(new Fight { mode = GameType.Versus, hero = "Goku", enemy = "Hulk" });
		ConfigManager.DATA_GAMESAVE["skippedTutorial"] = true;
		RunUntil(() => gm != null && gm.char0 != null, 5);
		// Escape before isGameStarted is true does not pause the fight.
		Play("key Escape");
		Assert.False(gm.isPaused);
		RunUntil(() => GameManager.isGameStarted, 10);

		Play("key Escape");
		Assert.True(gm.isPaused);
		Assert.Equal(0, Time.timeScale);
		Play("click " + Igm + "pauseMenu/btnQuit");
		Assert.True(igm.popUpMisc.isOpened);
		// With a popup open, Escape closes only the popup. The gate stays open and the fight stays
		// paused.
		Play("key Escape");
		Assert.False(igm.popUpMisc.isOpened);
		Assert.False(igm.isGateClosed);
		Assert.True(gm.isPaused);

		// Escape from the pause menu resumes at once at timeScale 1, without the countdown the
		// resume button runs.
		Play("key Escape");
		Assert.False(gm.isPaused);
		Assert.Equal(1, Time.timeScale);
		Assert.True(gm.canvasHUD.gameObject.activeSelf);
		Assert.False(igm.cg_pauseMenu.interactable);
	}

	// ---- camera

	[Fact]
	public void CameraFollowsTheFightersZoomsOutWhenApartAndZoomsInAndShakesOnAHit() {
		StartFight(enemyAi: false);
		Assert.Equal(GameManager.medCamSize, cam.cam.orthographicSize);

		// The tap moves the player left of -6. The gap zooms the camera out to maxCamSize and
		// centres it within 0.2 of the midpoint.
		Play("tap -9 -1.2", "wait 1");
		float middle = (player.transform.position.x + enemy.transform.position.x) / 2;
		Assert.True(player.transform.position.x < -6);
		Assert.Equal(GameManager.maxCamSize, cam.cam.orthographicSize, 2);
		Assert.Equal(middle, cam.transform.position.x, 0.2f);

		Play("tap 0 -1.2", "wait 1");
		middle = (player.transform.position.x + enemy.transform.position.x) / 2;
		Assert.Equal(GameManager.medCamSize, cam.cam.orthographicSize, 2);
		Assert.Equal(middle, cam.transform.position.x, 0.2f);

		// A landed hit zooms in to minCamSize minus two steps of hitZoomIncrRate, drops the camera
		// below 0 and starts the shake. The size then eases back to medCamSize within four
		// seconds.
		Play("tap enemy");
		RunUntil(() => enemy.health < enemy.maxHealth, 2);
		Assert.Equal(GameManager.minCamSize - 2 * CameraFollow.hitZoomIncrRate, cam.cam.orthographicSize, 2);
		Assert.True(cam.transform.position.y < 0);
		Assert.True(cam.currentShakeTimer > 0 && cam.currentShakeAmount > 0);
		RunUntil(() => Mathf.Abs(cam.cam.orthographicSize - GameManager.medCamSize) < 0.01f, 4);
	}

	[Fact]
	public void CameraRisesAndZoomsOutWhileAFighterFliesAndComesBackOnLanding() {
		StartFight(enemyAi: false);
		Play("tap 0 -1.2", "wait 1");
		float x = player.transform.position.x;
		// A tap high above the player's x makes it fly, which lifts the camera to maxCamHeight and
		// zooms it out. A tap on the ground lands the player and brings both values back.
		Play("tap " + x + " 2", "wait 1");
		Assert.True(player.isFlying);
		Assert.Equal(GameManager.maxCamHeight, cam.transform.position.y, 0.1f);
		Assert.Equal(GameManager.maxCamSize, cam.cam.orthographicSize, 2);

		Play("tap " + x + " -1.2", "wait 1.5");
		Assert.False(player.isFlying);
		Assert.Equal(GameManager.minCamHeight, cam.transform.position.y, 0.1f);
		Assert.Equal(GameManager.medCamSize, cam.cam.orthographicSize, 2);
	}

	// ---- multiplayer

	[Fact]
	public void MultiplayerGivesThePlayerTheSideOfItsTeamAndSendsReadyAndUpdates() {
		SavedGame(s => s["character"] = "Goku");
		MultiplayerController mp = MultiplayerController.Instance;
		// Team id 1 puts the player's hero on char1 and the enemy hero on char0. charCtrl drives
		// char1 and mpCharCtrl drives char0, and both AI controllers stay off.
		mp.myTeamId = 1;
		mp.enemyHeroId = "Hulk";
		StartFight(GameType.Multiplayer);
		Assert.True(GameManager.isMultiplayer);
		Assert.Equal("Hulk", gm.char0.name);
		Assert.Equal("Goku", gm.char1.name);
		Assert.Same(gm.char1, gm.charCtrl.targetBC);
		Assert.Same(gm.char0, gm.mpCharCtrl.targetBC);
		Assert.True(gm.mpCharCtrl.enabled);
		Assert.False(gm.aiCtrl.gameObject.activeSelf);
		Assert.False(gm.aiCtrl2.gameObject.activeSelf);
		Assert.Equal(1, Sent("SendReady"));

		int updates = Sent("SendMyUpdate");
		Play("tap 0 -1.2", "wait 1");
		// In one second the number of updates sent falls between 5 and updateTimesPerSec + 1. A
		// melee is sent once plus messageRepeat repeats.
		Assert.InRange(Sent("SendMyUpdate") - updates, 5, MultiplayerController.updateTimesPerSec + 1);
		Play("tap enemy", "wait 0.2");
		Assert.Equal(1 + MultiplayerController.messageRepeat, Sent("SendMelee"));
	}

	[Fact]
	public void MultiplayerWaitsForTheOpponentAndPausingThereKeepsTimeRunning() {
		MultiplayerController mp = MultiplayerController.Instance;
		// While the opponent is not ready, the fight does not start even after six seconds, the
		// waiting text shows, and ready is sent only once.
		mp.isEnemyReady = false;
		host.StartFight(new Fight { mode = GameType.Multiplayer, hero = "Goku", enemy = "Hulk" });
		ConfigManager.DATA_GAMESAVE["skippedTutorial"] = true;
		Play("wait 6");
		Assert.False(GameManager.isGameStarted);
		Assert.True(gm.mpTxtWaiting.gameObject.activeSelf);
		Assert.Equal(1, Sent("SendReady"));

		mp.isEnemyReady = true;
		// One frame after the opponent becomes ready, the waiting text hides.
		host.Frames(1);
		Assert.False(gm.mpTxtWaiting.gameObject.activeSelf);
		RunUntil(() => GameManager.isGameStarted, 5);

		float clock = gm.remainingGameTime;
		// In multiplayer, pausing keeps timeScale at 1, so the clock keeps running.
		Play("key Escape", "wait 1");
		Assert.True(gm.isPaused);
		Assert.Equal(1, Time.timeScale);
		Assert.True(gm.remainingGameTime < clock - 0.5f);
	}

	[Fact]
	public void AMultiplayerMatchRebuiltForAChangedFighterWarmsUpAgain() {
		// debugLogin 1 shows the debug tools, which include the enemy dropdown used below.
		SavedGame(s => s["debugLogin"] = 1);
		StartFight(GameType.Multiplayer);
		BaseCharacter first = enemy;
		Play("click " + Igm + "btnStart");
		// An enemy changed during the pause rebuilds the match on Escape. The new fighter sends a
		// second ready and warms up until the fight starts again.
		gm.ddEnemy.value = 6;
		Play("key Escape");
		RunUntil(() => enemy != first, 1);
		RunUntil(() => GameManager.isGameStarted, 10);
		Assert.Equal(2, Sent("SendReady"));
		Assert.False(gm.mpTxtWaiting.gameObject.activeSelf);
	}

	// ---- debug tools

	[Fact]
	public void DebugLoginGetsTheToolsAndAChangedFighterWaitsForTheUnpause() {
		SavedGame(s => s["debugLogin"] = 1);
		StartFight(enemyAi: false);
		Assert.True(gm.debugContainer.activeSelf);
		Assert.True(gm.btnAuto2.activeSelf);
		JsonData save = ConfigManager.DATA_GAMESAVE;
		int gold = save["gold"].ToInt(), tickets = save["lottery"]["tickets"].ToInt();

		// Unlock-all adds 1,000,000 gold and unlocks every boss. Add-resources adds another
		// 1,000,000 gold and 49 + 500 tickets, and refills energy.
		Play("click " + Dbg + "btnUnlockAll");
		Assert.True(save["bosses"]["Krobelus"]["unlocked"].ToBool());
		Assert.Equal(gold + 1000000, save["gold"].ToInt());
		ConfigManager.currentEnergy = 0;
		Play("click " + Dbg + "btnAddResources");
		Assert.Equal(gold + 2000000, save["gold"].ToInt());
		Assert.Equal(tickets + 49 + 500, save["lottery"]["tickets"].ToInt());
		Assert.Equal(ConfigManager.maxEnergy, ConfigManager.currentEnergy);

		// The map and AI dropdowns apply at once, and the AI level goes to both controllers.
		gm.ddMap.value = 3;
		Assert.Equal("Map3", EnvironmentManager.instance.name);
		gm.ddAI.value = 4;
		Assert.Equal(4, gm.aiCtrl.aiLevel);
		Assert.Equal(4, gm.aiCtrl2.aiLevel);

		// Fighters changed during the pause are still Goku and Hulk after a second. Escape
		// rebuilds them as Frieza and Thor and keeps the map and AI level chosen earlier.
		Play("click " + Igm + "btnStart");
		gm.ddEnemy.value = 6;
		Find<Dropdown>(Dbg + "ddHero").value = 4;
		Play("wait 1");
		Assert.Equal("Goku", player.name);
		Assert.Equal("Hulk", enemy.name);
		Play("key Escape");
		RunUntil(() => player.name == "Frieza", 1);
		Assert.Equal("Thor", enemy.name);
		RunUntil(() => GameManager.isGameStarted, 10);
		Assert.Equal("Map3", EnvironmentManager.instance.name);
		Assert.Equal(4, gm.aiCtrl.aiLevel);
	}

	[Fact]
	public void WithoutADebugLoginTheToolsAreHidden() {
		// Without debugLogin in the save, the debug container and the second auto button stay
		// hidden.
		StartFight(enemyAi: false);
		Assert.False(gm.debugContainer.activeSelf);
		Assert.False(gm.btnAuto2.activeSelf);
	}
}

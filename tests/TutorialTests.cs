/*
 * Drives whole fights through scripted player input and checks how the tutorial steps advance,
 * finish, skip and persist to the "GameSave" player pref. Each test starts a fight from
 * FightTestBase with the tutorial not marked done. It then issues Play commands (clicks on scene
 * paths, taps and holds at coordinates or on the enemy, pad moves, waits) and reads
 * TutorialManager's current id and awaited action. Saved state is checked by parsing that pref's
 * JSON string back, so assertions see what a later load would.
 */
using Host;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// The tutorial a fight starts when the save holds an unfinished one, played as a player would.
/// </summary>
public class TutorialTests : FightTestBase {
	TutorialManager tut { get { return TutorialManager.instance; } }

	/// <summary>
	/// Waits half a second so the manager has picked "Level1" and awaits the control choice; every
	/// test built on this starts from that step.
	/// </summary>
	void StartTutorialFight() {
		StartFight(tutorialDone: false);
		host.Seconds(0.5f);
		Assert.Equal("Level1", tut.currentTutId);
		Assert.Equal(TutorialAction.SelectControl, tut.listeningTutAction);
	}

	[Fact]
	public void EachStepMovesOnOnlyWhenThePlayerDoesItAndFinishingSavesItAndGivesTheFightItsTutorialStageRules() {
		StartTutorialFight();
		Play("click GameManager/TutorialManager/twnControlSelector/btnTap");
		Assert.Equal(TutorialAction.MoveBackward, tut.listeningTutAction);
		// Clicking the dialog and waiting must leave the step unchanged; only the backward move
		// advances it.
		Play("click GameManager/dialogBox", "wait 2");
		Assert.Equal(TutorialAction.MoveBackward, tut.listeningTutAction);
		Play("tap -4 -1.2", "wait 1");
		Assert.Equal(TutorialAction.MoveForward, tut.listeningTutAction);
		Play("tap -1 -1.2", "wait 1");
		Assert.Equal(TutorialAction.FireSkill1Quick, tut.listeningTutAction);

		float health = enemy.health;
		// A plain tap on the enemy leaves the step on FireSkill1Quick; the hold below is what both
		// hurts the enemy and advances it.
		Play("tap enemy", "wait 1");
		Assert.Equal(TutorialAction.FireSkill1Quick, tut.listeningTutAction);
		Play("hold enemy 0.1", "wait 2");
		Assert.True(enemy.health < health);
		Assert.Equal(TutorialAction.ApproachMelee, tut.listeningTutAction);
		Play("tap 0 -1.2", "wait 1", "tap enemy", "wait 1.5");
		// After the melee step nothing is awaited, yet the id stays set until the closing dialog
		// is clicked.
		Assert.Equal(TutorialAction.None, tut.listeningTutAction);
		Assert.Equal("Level1", tut.currentTutId);

		Play("click GameManager/dialogBox");
		Assert.Null(tut.currentTutId);
		Assert.True(JsonMapper.ToObject(PlayerPrefs.GetString("GameSave"))["tutorial"]["Level1"]["isDone"].ToBool());
		Assert.True(gm.isOnTutorialStage);
		Assert.False(player.canDie);
		Assert.True(enemy.canDie);
		Assert.False(gm.canTimeout);
		Assert.True(gm.charCtrl.enabled);
	}

	[Fact]
	public void TheNextFightPicksTheNextUnfinishedTutorialAndNoneWhenAllAreDoneOrSkipped() {
		StartFight(tutorialDone: false, save: s => s["tutorial"]["Level1"]["isDone"] = true);
		host.Seconds(0.5f);
		Assert.Equal("Level2", tut.currentTutId);

		var next = new GameHost(null);
		// Clears the prefs left by the first fight before the second one starts.
		PlayerPrefs.DeleteAll();
		StartFight(tutorialDone: false, save: s => {
			foreach (string id in new[] { "Level1", "Level2", "Level3", "Level4" }) s["tutorial"][id]["isDone"] = true;
		});
		// With all four ids done no tutorial is picked, so the tutorial manager is inactive and
		// the AI controller is active instead.
		Assert.Null(GameManager.tutId);
		Assert.False(gm.tutMan.gameObject.activeSelf);
		Assert.True(gm.aiCtrl.gameObject.activeSelf);
	}

	[Fact]
	public void SkippingFromThePauseMenuEndsTheTutorialForGood() {
		StartTutorialFight();
		// Opens the pause menu, chooses skip and confirms; this marks both skippedTutorial and the
		// current Level1 as done.
		Play("click GameManager/IngameGUIManager/btnStart", "click GameManager/IngameGUIManager/pauseMenu/btnSkipTut",
			"click GameManager/IngameGUIManager/popUpMisc/btnYes");
		Assert.Null(tut.currentTutId);
		Assert.False(gm.dialogBox.gameObject.activeSelf);
		JsonData saved = JsonMapper.ToObject(PlayerPrefs.GetString("GameSave"));
		Assert.True(saved["skippedTutorial"].ToBool());
		Assert.True(saved["tutorial"]["Level1"]["isDone"].ToBool());
	}

	[Fact]
	public void ChoosingTheControlTypeSavesItAndSwitchesTheControls() {
		StartTutorialFight();
		Play("click GameManager/TutorialManager/twnControlSelector/btnAnalog");
		Assert.True(gm.charCtrl.isAnalog);
		Assert.True(gm.charCtrl.analogContainer.activeSelf);
		Assert.False(gm.charCtrl.tapContainer.activeSelf);
		Assert.True(JsonMapper.ToObject(PlayerPrefs.GetString("GameSave"))["settings"]["isAnalog"].ToBool());
		Assert.Equal(TutorialAction.MoveBackward, tut.listeningTutAction);

		// Pad input, not a tap, advances from MoveBackward, so the chosen controls are live.
		Play("pad left 3 0.2", "wait 1");
		Assert.Equal(TutorialAction.MoveForward, tut.listeningTutAction);
	}
}

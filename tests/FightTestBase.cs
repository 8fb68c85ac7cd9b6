using System;
using Host;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// A fight opened as the menu opens one, through the loader, on a save whose tutorial is done
/// (unless a test wants it), with the player's input given as the host's input lines.
/// </summary>
public abstract class FightTestBase : TestBase {
	protected GameManager gm { get { return GameManager.instance; } }
	protected BaseCharacter player { get { return GameManager.instance.char0; } }
	protected BaseCharacter enemy { get { return GameManager.instance.char1; } }

	/// <summary>Opens the fight and runs until "FIGHT" (the player has control).</summary>
	protected void StartFight(GameType mode = GameType.Versus, string hero = "Goku", string enemyId = "Hulk",
		string map = null, bool tutorialDone = true, bool enemyAi = true, Action<JsonData> save = null) {
		host.StartFight(new Fight { mode = mode, hero = hero, enemy = enemyId, map = map });
		UnityEngine.Random.InitState(7);
		if (tutorialDone) ConfigManager.DATA_GAMESAVE["skippedTutorial"] = true;
		save?.Invoke(ConfigManager.DATA_GAMESAVE);
		RunUntil(() => GameManager.isGameStarted, 10);
		if (!enemyAi) gm.aiCtrl.gameObject.SetActive(false);
	}
}

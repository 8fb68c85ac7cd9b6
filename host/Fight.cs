using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host {
	/// <summary>
	/// The menu's choices before a fight, which the menu code would set: mode, map, player hero, enemy
	/// hero, and "auto" (the Auto button clicked, so the AI plays the player).
	/// </summary>
	public class Fight {
		public GameType mode = GameType.Story;
		public string map, hero, enemy;
		public bool auto;

		/// <summary>Sets GameManager's statics as the menu does before it opens scene 2.</summary>
		public void Apply() {
			GameManager.gameType = mode;
			GameManager.isMultiplayer = mode == GameType.Multiplayer;
			GameManager.char0Id = hero ?? ConfigManager.DATA_GAMESAVE["teamHeroes"][0].ToString();
			int stage = ConfigManager.DATA_GAMESAVE["story"]["stage"].ToInt();
			if (mode == GameType.Story) {
				GameManager.stageLevel = ConfigManager.maxStageLevel - stage;
				GameManager.mapId = map ?? ConfigManager.currentMapIds[stage];
				GameManager.char1Id = enemy ?? ConfigManager.currentHeroIds[stage];
			} else {
				GameManager.mapId = map ?? (mode == GameType.Training ? "Training" : ConfigManager.baseMapIds[0]);
				GameManager.char1Id = enemy ?? ConfigManager.baseHeroIds[1];
				GameManager.aiPowerRating = ConfigManager.GetPowerRating(GameManager.char1Id);
			}
			if (auto) Engine.endOfFrame += ClickAuto;
		}

		/// <summary>The Auto button, clicked once the fighters are in (it shows from then on).</summary>
		static void ClickAuto() {
			if (GameManager.instance == null || GameManager.instance.char0 == null) return;
			Engine.endOfFrame -= ClickAuto;
			GameManager.instance.btnAuto.GetComponent<Toggle>().isOn = true;
		}
	}
}

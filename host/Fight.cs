using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host {
	/// <summary>
	/// The menu's choices before a fight, which the menu code would set: mode, map, player hero, enemy
	/// hero, and "auto" (the Auto button clicked, so the AI plays the player). A Galaxy fight is
	/// chosen in the menu itself, by clicks: its planet ("SYSTEM/PLANET"), the node (by default the
	/// first the run can reach) and the team's hero; a Versus fight by its hero.
	/// </summary>
	public class Fight {
		public GameType mode = GameType.Story;
		public string map, hero, enemy, planet, node;
		public bool auto;

		/// <summary>
		/// The galaxy's clicks in the menu: the start button opens the galaxy, the planet's button its
		/// map, the node the pre-fight pop-up, where the hero is chosen; the start button, now FIGHT,
		/// opens the fight.
		/// </summary>
		public void ChooseInMenu(GameHost host) {
			if (mode == GameType.Versus) {
				ChooseVersus(host);
				return;
			}
			const string galaxy = "GUIManager/formGalaxy/";
			host.Execute("click GUIManager/btnStart");
			string sys = ConfigManager.CONFIG_GALAXY.GetKeyByIndex(0);
			host.Execute("click " + galaxy + "planets/" + (planet ?? sys + "/" + ConfigManager.CONFIG_GALAXY[sys]["planets"].GetKeyByIndex(0)));
			FormGalaxy g = GUIManager.instance.formGalaxy;
			host.Execute("click " + galaxy + "maps/" + g.planetId + "/" + (node ?? Array.Find(g.enemies, g.IsReachable).name));
			if (hero != null) {
				int slot = Array.IndexOf(ConfigManager.DATA_GAMESAVE["teamHeroes"].ToArrayString(), hero);
				host.Execute("click " + galaxy + "popUpPreFight/heroButtons" + slot);
			}
			host.Execute("click GUIManager/btnStart");
			if (auto) Engine.endOfFrame += ClickAuto;
		}

		/// <summary>
		/// Versus: the menu's button, Yes, and the hero's row (by default the first that may fight);
		/// the enemy and map, when given, replace the ones the menu picked at random.
		/// </summary>
		void ChooseVersus(GameHost host) {
			host.Execute("click GUIManager/btnVersus");
			host.Execute("click GUIManager/popUpVersus/btnYes");
			var rows = GUIManager.instance.formVersus.listHeroes.items;
			int row = rows.FindIndex(r => hero != null ? r.itemData["id"].ToString() == hero : FormVersus.GetCooldown(r.itemData["id"].ToString()) <= 0);
			host.Execute("click GUIManager/formVersus/listHeroes/hero(Clone)[" + row + "]");
			if (enemy != null) GameManager.char1Id = enemy;
			if (map != null) GameManager.mapId = map;
			if (auto) Engine.endOfFrame += ClickAuto;
		}

		/// <summary>Sets GameManager's statics as the menu does before it opens scene 2.</summary>
		public void Apply() {
			GameManager.gameType = mode;
			GameManager.isMultiplayer = mode == GameType.Multiplayer;
			// a multiplayer match takes the menu's hero and the opponent the server finds
			if (hero != null) ConfigManager.charId = hero;
			if (enemy != null) MultiplayerController.Instance.enemyHeroId = enemy;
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

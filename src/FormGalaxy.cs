using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using LitJson;

/// <summary>
/// The galaxy: the team's hero slots, and a planet's map of enemy nodes (Galaxy.json's star
/// systems and planets; each planet's map is the child of `maps` named after it). A run on a
/// planet goes from its first node along the links to its boss; the save keeps the run
/// (currentPlanet, playerLocation, currentNodeDefeated, the planet's currentPath and
/// currentDefeatedEnemies) and the links ever taken (pastLinks). A reachable node opens the
/// pre-fight pop-up, whose start (the menu's start button, then reading FIGHT) opens the fight.
/// </summary>
public class FormGalaxy : FormBase {
	public Transform maps;
	public GameObject prefabArrow;
	public PopUpPreFight popUpPreFight;
	public PopUpTeam popUpTeam;

	// The team's slots: each hero's name (or LOCKED / EMPTY), health and emblem.
	public Text[] txtHeroSlots;
	public ProgressBar[] progHeroSlots;
	public Image[] imgHeroEmblems;
	// The power rating of the hero the team screen shows.
	public Text txtPowerRating;
	// The unlocked heroes not in the team, offered for the empty slot clicked (selectedSlotIndex).
	public ListBase listTeamHeroes;
	public int selectedSlotIndex;

	public int selectedSystemIndex;
	public int selectedPlanetIndex;
	public string systemId;
	public string planetId;
	// The save of the open planet.
	public JsonData planetData;
	// ConfigManager.GetSystemBossBuffStatus of the open system: its first planet's enemies are
	// stronger (1) or weaker (-1) by systemBossStrengthenRate, or as they are (0).
	public int systemBossBuffStatus;
	public GalaxyEnemyNode[] enemies;
	public int selectedEnemyIndex;
	// An index of ConfigManager.baseHeroIds: the hero the team screen shows.
	public int selectedHeroIndex;

	public override void Open() {
		base.Open();
		RefreshHeroSlots();
	}

	public override void Close() {
		base.Close();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// The menu's start button: with the pre-fight pop-up open it starts that fight, otherwise it
	/// opens the galaxy.
	/// </summary>
	public void OnClickStart() {
		if (popUpPreFight.isOpened) StartFight();
		else Open();
	}

	public void RefreshHeroSlots() {
		JsonData save = ConfigManager.DATA_GAMESAVE;
		for (int i = 0; i < txtHeroSlots.Length; i++) {
			string heroId = save["teamHeroes"][i].ToString();
			bool isHero = !heroId.In("Locked", "Empty");
			txtHeroSlots[i].text = isHero ? ConfigManager.CONFIG_CHARACTERS[heroId]["name"].ToString().ToUpper() : heroId.ToUpper();
			progHeroSlots[i].gameObject.SetActive(isHero);
			if (isHero) progHeroSlots[i].progress = save["teamHealth"][i].ToFloat();
			string emblemId = isHero ? save["bosses"][heroId]["emblem"].ToString() : string.Empty;
			imgHeroEmblems[i].gameObject.SetActive(emblemId != string.Empty);
			if (emblemId != string.Empty) imgHeroEmblems[i].sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Emblem/" + emblemId);
		}
	}

	/// <summary>
	/// Back from a galaxy fight: the galaxy on the fight's planet; a won fight's node (the one the
	/// run stands on, or the boss whose kill ended the run) shows its X mark animated.
	/// </summary>
	public void OpenAfterFight(bool isNodeDefeated) {
		Open();
		OpenPlanet(GameManager.selectedStarSystemIndex, ConfigManager.CONFIG_GALAXY[GameManager.selectedStarSystem]["planets"].GetIndexByKey(GameManager.selectedPlanet));
		if (isNodeDefeated) (CurrentNode() ?? Array.Find(enemies, n => n.isBoss)).ShowXMark(true, false);
	}

	/// <summary>
	/// A team slot clicked: its hero's team screen (stats and emblems); an empty one lists the
	/// heroes that can join the team there.
	/// </summary>
	public void OnClickHeroSlot(int slot) {
		JsonData team = ConfigManager.DATA_GAMESAVE["teamHeroes"];
		string heroId = team[slot].ToString();
		if (heroId == "Empty") {
			selectedSlotIndex = slot;
			JsonData rows = JsonMapper.ToObject("[]");
			foreach (string id in ConfigManager.baseHeroIds) {
				if (ConfigManager.DATA_GAMESAVE["bosses"][id]["unlocked"].ToBool() && !team.ContainsString(id)) rows.Add(ListItemHero.GetData(id, string.Empty));
			}
			listTeamHeroes.RenderList(rows);
			listTeamHeroes.gameObject.SetActive(true);
			return;
		}
		if (heroId == "Locked") return;
		selectedHeroIndex = Array.IndexOf(ConfigManager.baseHeroIds, heroId);
		txtPowerRating.text = ConfigManager.GetPowerRating(heroId).ToString();
		popUpTeam.Open();
	}

	/// <summary>The hero chosen joins the team in the empty slot, at full health and not yet revived (saved).</summary>
	public void OnChooseTeamHero(string heroId) {
		JsonData save = ConfigManager.DATA_GAMESAVE;
		save["teamHeroes"][selectedSlotIndex] = heroId;
		save["teamHealth"][selectedSlotIndex] = 1;
		save["teamRevived"][selectedSlotIndex] = 0;
		ConfigManager.SaveGame();
		listTeamHeroes.gameObject.SetActive(false);
		RefreshHeroSlots();
	}

	/// <summary>
	/// Shows a planet's map (of an unlocked system): the links between its nodes (saved the first
	/// time), each link's state from the planet's past and current path, the run's moves so far
	/// (the branches not taken greyed out, with what only they lead to), the X mark on the nodes
	/// beaten or taken in this run, and each enemy's level in stars.
	/// </summary>
	public void OpenPlanet(int systemIndex, int planetIndex) {
		string sys = ConfigManager.CONFIG_GALAXY.GetKeyByIndex(systemIndex);
		if (!ConfigManager.DATA_GAMESAVE["galaxy"][sys]["isUnlocked"].ToBool()) {
			AudioManager.instance.OnError();
			return;
		}
		selectedSystemIndex = systemIndex;
		selectedPlanetIndex = planetIndex;
		systemId = sys;
		planetId = ConfigManager.CONFIG_GALAXY[sys]["planets"].GetKeyByIndex(planetIndex);
		planetData = ConfigManager.DATA_GAMESAVE["galaxy"][sys]["planets"][planetId];
		systemBossBuffStatus = ConfigManager.GetSystemBossBuffStatus(sys);

		for (int i = 0; i < maps.childCount; i++) maps.GetChild(i).gameObject.SetActive(maps.GetChild(i).name == planetId);
		enemies = maps.Find(planetId).GetComponentsInChildren<GalaxyEnemyNode>();

		// A map is linked once per scene (linking again would leave the first arrows behind).
		bool needInitLinks = planetData["links"].Count == 0;
		foreach (GalaxyEnemyNode node in enemies) {
			if (node.links == null) node.LinkToNextNodes(needInitLinks);
		}
		foreach (GalaxyEnemyNode node in enemies) {
			node.ShowLevel();
			node.ShowXMark(planetData["currentDefeatedEnemies"].ContainsString(node.name) || planetData["takenItemNodes"].ContainsString(node.name));
		}
		for (int i = 0; i < planetData["currentPath"].Count; i++) {
			string[] link = planetData["currentPath"][i].ToString().Split(':');
			FindNode(link[0]).UpdateLinks(FindNode(link[1]));
		}
		if (needInitLinks) ConfigManager.SaveGame();
	}

	GalaxyEnemyNode FindNode(string nodeName) {
		return Array.Find(enemies, n => n.name == nodeName);
	}

	/// <summary>
	/// The node the player stands on in this planet's run, or null when no run is under way here.
	/// </summary>
	GalaxyEnemyNode CurrentNode() {
		JsonData save = ConfigManager.DATA_GAMESAVE;
		if (save["currentPlanet"].ToString() != planetId) return null;
		return FindNode(save["playerLocation"].ToString());
	}

	/// <summary>
	/// A run starts at the first node; from a beaten node it goes on to one of its next nodes; a
	/// node not beaten yet must be fought again.
	/// </summary>
	public bool IsReachable(GalaxyEnemyNode node) {
		GalaxyEnemyNode current = CurrentNode();
		if (current == null) return node == enemies[0];
		if (!ConfigManager.DATA_GAMESAVE["currentNodeDefeated"].ToBool()) return node == current;
		return Array.IndexOf(current.nextNodes, node) >= 0;
	}

	/// <summary>
	/// A node clicked: a reachable one opens the pre-fight pop-up against its enemy; an item node
	/// gives its item instead, once a run.
	/// </summary>
	public void OnClickNode(GalaxyEnemyNode node) {
		if (!IsReachable(node) || planetData["takenItemNodes"].ContainsString(node.name)) {
			AudioManager.instance.OnError();
			return;
		}
		selectedEnemyIndex = Array.IndexOf(enemies, node);
		if (node.itemId != NodeItem.NONE) TakeItem(node);
		else popUpPreFight.Open();
	}

	/// <summary>The node's consumable, itemQuantity of it, the node taken for this run (saved).</summary>
	void TakeItem(GalaxyEnemyNode node) {
		string itemId = node.itemId.ToString();
		JsonData items = ConfigManager.DATA_GAMESAVE["consumable"][itemId.Substring(0, itemId.IndexOf('_'))];
		items[itemId] = items[itemId].ToInt() + node.itemQuantity;
		planetData["takenItemNodes"].Add(node.name);
		ConfigManager.SaveGame();
		node.PlayAnimRewardItem();
	}

	/// <summary>
	/// The player moves onto the chosen node (the link taken joins the run's path and the links
	/// ever taken; all saved) and fights its enemy with the hero chosen in the pre-fight pop-up:
	/// GameManager's statics set as the fight reads them, then the fight scene. Below the fight's
	/// energy cost there is no fight, but the energy pop-up.
	/// </summary>
	public void StartFight() {
		if (ConfigManager.currentEnergy < ConfigManager.winCostEnergyGalactic) {
			AudioManager.instance.OnError();
			GUIManager.instance.popUpEnergy.Open();
			return;
		}
		JsonData save = ConfigManager.DATA_GAMESAVE;
		GalaxyEnemyNode node = enemies[selectedEnemyIndex];
		GalaxyEnemyNode current = CurrentNode();
		if (current != null && current != node) {
			string link = current.name + ":" + node.name;
			planetData["currentPath"].Add(link);
			if (!planetData["pastLinks"].ContainsString(link)) planetData["pastLinks"].Add(link);
		}
		save["currentPlanet"] = planetId;
		save["playerLocation"] = node.name;
		save["currentNodeDefeated"] = false;
		ConfigManager.SaveGame();

		GameManager.gameType = GameType.Galaxy;
		GameManager.isMultiplayer = false;
		GameManager.selectedStarSystem = systemId;
		GameManager.selectedStarSystemIndex = selectedSystemIndex;
		GameManager.selectedPlanet = planetId;
		GameManager.mapId = ConfigManager.CONFIG_GALAXY[systemId]["planets"][planetId]["map"].ToString();
		GameManager.teamHeroIndex = popUpPreFight.selectedHeroIndex;
		GameManager.char0Id = save["teamHeroes"][popUpPreFight.selectedHeroIndex].ToString();
		GameManager.char1Id = node.heroId;
		GameManager.isPlanetBoss = node.isBoss;
		// The boss of a system's first planet is the system's boss.
		GameManager.isSystemBoss = node.isBoss && selectedPlanetIndex == 0;
		GameManager.systemBossStatus = systemBossBuffStatus;
		GameManager.aiExpLevel = node.level;
		GameManager.aiUpgradeLevel = node.upgrade;
		GameManager.aiPowerRating = node.powerRating;
		GameManager.isGalaxyAwaken = node.isAwaken;
		GameManager.aiLevel = node.aiLevel;
		GameManager.canKnockdown = node.canKnockdown;
		GameManager.canUseHeavy = node.canUseHeavy;
		GameManager.canDefMultiKnockdown = node.canDefMultiKnockdown;
		GameManager.canUseMultiKnockdown = node.canUseMultiKnockdown;
		GameManager.canUseShield = node.canUseShield;
		GameManager.canUseSkill1 = node.canUseSkill1;
		GameManager.canUseSkill2 = node.canUseSkill2;
		GameManager.canUseSkill3 = node.canUseSkill3;
		SceneManager.LoadScene(2);
	}
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using LitJson;

/// <summary>
/// Versus: the player's unlocked heroes, a row each. A hero that won a versus fight rests for its
/// cooldown (ConfigManager.versusCooldown, the time left shown on its row) and can't be chosen.
/// The hero chosen starts a run of versus fights through the loader, the first set up as
/// GameManager's own versus continue sets up the next.
/// </summary>
public class FormVersus : FormBase {
	public ListBase listHeroes;

	public override void Open() {
		base.Open();
		listHeroes.RenderList(GetHeroRows());
	}

	public override void Close() {
		base.Close();
		gameObject.SetActive(false);
	}

	// The time left counts down on the rows.
	protected override void Update() {
		base.Update();
		listHeroes.RenderList(GetHeroRows(), true);
	}

	/// <summary>{id, label: the hero's name, value: the cooldown left as "mm:ss", or empty}.</summary>
	JsonData GetHeroRows() {
		JsonData rows = JsonMapper.ToObject("[]");
		foreach (string heroId in ConfigManager.baseHeroIds) {
			if (!ConfigManager.DATA_GAMESAVE["bosses"][heroId]["unlocked"].ToBool()) continue;
			int left = Mathf.CeilToInt(GetCooldown(heroId));
			rows.Add(ListItemHero.GetData(heroId, left > 0 ? string.Format("{0:00}:{1:00}", left / 60, left % 60) : string.Empty));
		}
		return rows;
	}

	/// <summary>The seconds the hero still rests, 0 when it may fight.</summary>
	public static float GetCooldown(string heroId) {
		float left;
		return ConfigManager.versusCooldown != null && ConfigManager.versusCooldown.TryGetValue(heroId, out left) ? Mathf.Max(left, 0f) : 0f;
	}

	/// <summary>
	/// A hero chosen: unless it rests, its versus fight: the stage from the story's progress (and
	/// its map), an opponent other than the last one, the first game of the run.
	/// </summary>
	public void OnChooseHero(string heroId) {
		if (GetCooldown(heroId) > 0) {
			AudioManager.instance.OnError();
			return;
		}
		GameManager.gameType = GameType.Versus;
		GameManager.isMultiplayer = false;
		GameManager.char0Id = heroId;
		GameManager.versusGameIndex = 1;
		GameManager.stageLevel = ConfigManager.maxStageLevel - ConfigManager.DATA_GAMESAVE["story"]["stage"].ToInt();
		GameManager.stageLevel = Mathf.Clamp(GameManager.stageLevel + Random.Range(-1, 1 + GameManager.versusGameIndex / 2), 0, ConfigManager.maxStageLevel);
		GameManager.mapId = ConfigManager.currentMapIds[(int)ConfigManager.maxStageLevel - (int)GameManager.stageLevel];
		List<string> hIds = new List<string>(ConfigManager.baseHeroIds);
		hIds.Remove(GameManager.char1Id);
		GameManager.char1Id = hIds[Random.Range(0, hIds.Count)];
		// The opponent copies the chosen hero's level and upgrades (BaseCharacter.LoadStats).
		GameManager.aiPowerRating = ConfigManager.GetPowerRating(heroId);
		BufferManager.toGame = true;
		SceneManager.LoadScene(0);
	}
}

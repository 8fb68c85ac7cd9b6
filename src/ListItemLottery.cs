using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One slot of the lottery strip. While the strip runs it moves itself left at the form's
/// moveSpeed, wraps round to the right end once it passes -maxDistance (drawing a new reward), and
/// fades with its distance from the centre. Its reward: itemId is a key of the lottery's weight
/// table ("rp", "gold500", "gold1500", a consumable id, or "hero" with heroId and heroLevel).
/// </summary>
public class ListItemLottery : ListItem {
	public CanvasGroup cg;
	public Image icon;
	public string itemId;
	public string heroId;
	public int heroLevel;
	public int index;

	FormLottery form { get { return GUIManager.instance.formLottery; } }

	protected override void Update() {
		base.Update();
		if (form.moveSpeed <= 0f) return;

		Vector3 pos = transform.localPosition;
		pos.x -= form.moveSpeed * Time.deltaTime;
		if (pos.x < -form.maxDistance) {
			pos.x += form.items.Length * (form.itemWidth + FormLottery.itemGap);
			SetRandomData();
		}
		transform.localPosition = pos;

		cg.alpha = Mathf.Clamp01(1f - (Mathf.Abs(pos.x) - form.visibleDistance) / (form.itemWidth + FormLottery.itemGap));
	}

	/// <summary>
	/// Draws a reward by the form's weights. A forced pool (the first roll: the locked heroes; the
	/// awakening cube: the heroes not awakened) or a forced hero (the second roll) makes every slot
	/// that hero reward. A drawn hero comes from the heroes the cheapest cube gives
	/// (ConfigManager.minCubeHeroList) for cube type 0, else from all base heroes, at a level up to
	/// the form's highestHeroLevel.
	/// </summary>
	public void SetRandomData() {
		heroId = null;
		heroLevel = 0;
		if (form.forceHeroPool != null && form.forceHeroPool.Count > 0) {
			itemId = "hero";
			heroId = form.forceHeroPool[Random.Range(0, form.forceHeroPool.Count)];
		} else if (!string.IsNullOrEmpty(form.forceHeroId)) {
			itemId = "hero";
			heroId = form.forceHeroId;
		} else {
			itemId = form.keys[Utils.RollChance(form.weights)];
			if (itemId == "hero") {
				if (form.currentCubeType == 0) {
					heroId = ConfigManager.minCubeHeroList[Random.Range(0, ConfigManager.minCubeHeroList.Count)];
				} else {
					heroId = ConfigManager.baseHeroIds[Random.Range(0, ConfigManager.baseHeroIds.Length)];
				}
			}
		}

		if (itemId == "hero") {
			heroLevel = Random.Range(0, form.highestHeroLevel + 1);
			icon.sprite = form.icons[heroId];
		} else {
			icon.sprite = form.icons[itemId.StartsWith("gold") ? "gold" : itemId];
		}
		txtLabel.text = string.Empty;
	}
}

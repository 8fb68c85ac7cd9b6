/// <summary>
/// The reward a galaxy map node holds instead of an enemy: NONE for an enemy node, otherwise a
/// consumable id of Equips.json (its icon is Prefabs/GUI/Equip/Consumable/&lt;id&gt;).
/// </summary>
public enum NodeItem {
	NONE,
	revive_1,
	heal_1,
	heal_2,
	dmg_1,
	dmg_2,
	tf_1,
	tf_2,
	exp_1,
	exp_2
}

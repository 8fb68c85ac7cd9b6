using UnityEngine;

/// <summary>
/// A hero's row ({id, label, value}): in the versus form its click chooses the hero to fight.
/// </summary>
public class ListItemHero : ListItem {
	public void OnClick() {
		GUIManager.instance.formVersus.OnChooseHero(itemData["id"].ToString());
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu's gift button (GUIManager.btnGift): it opens the gift form and glows while today's gift
/// is still to be claimed (PopUpGift.Close writes GiftClaimed with today's date).
/// </summary>
public class ButtonGift : MonoBehaviour {
	public GameObject glow;

	void Start() {
		MakeReady(!ConfigManager.IsPlayerPrefsHasKey("GiftClaimed")
			|| ConfigManager.GetPlayerPrefsString("GiftClaimed") != System.DateTime.Today.ToString());
	}

	/// <summary>Ready: the button can be used and glows; not ready: it can't until tomorrow.</summary>
	public void MakeReady(bool isReady) {
		GetComponent<Button>().interactable = isReady;
		glow.SetActive(isReady);
	}
}

using UnityEngine;

/// <summary>
/// The menu's small text tooltip (GUIManager.sTooltip). When it is open and auto-hiding, the next
/// Escape hides it (InputManager).
/// </summary>
public class SimpleTooltip : MonoBehaviour {
	public bool isOpened;
	public bool isAutoHide;

	public void Hide() {
		isOpened = false;
		gameObject.SetActive(false);
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu's small text tooltip (GUIManager.sTooltip). When it is open and auto-hiding, the next
/// Escape hides it (InputManager).
/// </summary>
public class SimpleTooltip : MonoBehaviour {
	public bool isOpened;
	public bool isAutoHide;
	public Text txtDesc;

	/// <summary>Shows the text at a world position; it hides on the next Escape.</summary>
	public void Show(string text, Vector3 worldPos) {
		txtDesc.text = text;
		transform.position = worldPos;
		isOpened = true;
		isAutoHide = true;
		gameObject.SetActive(true);
	}

	public void Hide() {
		isOpened = false;
		gameObject.SetActive(false);
	}
}

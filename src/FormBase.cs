using UnityEngine;

/// <summary>
/// Base of every form and pop-up. An open form sits on GUIManager's form stack (when there is a
/// GUIManager, i.e. in the menu scene), so keys reach the topmost form first. Close does not hide
/// the object: each form fades itself out and deactivates when its closing tween ends.
/// </summary>
public class FormBase : BaseGameObject {
	public bool isOpened;
	// The part of the menu the camera zooms onto while this form is on top. May be null.
	public RectTransform zoomRect;

	public virtual void Open() {
		gameObject.SetActive(true);
		isOpened = true;

		if (GUIManager.instance != null) {
			// A form is on the stack once; reopening it brings it to the top.
			GUIManager.instance.formStack.Remove(this);
			GUIManager.instance.formStack.Add(this);
		}
	}

	public virtual void Close() {
		isOpened = false;

		if (GUIManager.instance != null) {
			GUIManager.instance.formStack.Remove(this);
		}
	}

	/// <summary>
	/// Escape closes the form and is consumed, so only the topmost form closes.
	/// </summary>
	public override bool ProcessKey(KeyCode key) {
		if (key == KeyCode.Escape) {
			Close();
			return true;
		}
		return base.ProcessKey(key);
	}
}

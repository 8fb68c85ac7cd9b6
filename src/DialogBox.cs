using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial's dialog box. A blocking dialog (the player is blocked meanwhile) is moved on by
/// the player's click on it, unless its action is disabled; a dialog teaching an action is moved on
/// by TutorialManager when the action is done.
/// </summary>
public class DialogBox : MonoBehaviour {
	public Text txtDialog;

	Action onNext;
	bool isClickToNext;

	/// <summary>
	/// Shows the text with the box at pos (its anchored position; (0,0) is the default place).
	/// adjustRange is false for dialogs that come with a focus target; the box does nothing with it.
	/// </summary>
	public void ShowDialog(string text, Action onNext, Vector2 pos, bool block, bool adjustRange, bool actionEnabled) {
		gameObject.SetActive(true);
		txtDialog.text = text;
		((RectTransform)transform).anchoredPosition = pos;

		this.onNext = onNext;
		isClickToNext = block && actionEnabled;
	}

	/// <summary>
	/// The click on the dialog (its button).
	/// </summary>
	public void OnClick() {
		if (isClickToNext && onNext != null) {
			// Cleared first: onNext shows the next dialog, which sets its own.
			isClickToNext = false;
			onNext();
		}
	}

	public void HideDialog() {
		onNext = null;
		isClickToNext = false;
		gameObject.SetActive(false);
	}
}

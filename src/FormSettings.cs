using UnityEngine;

/// <summary>
/// The settings panel of the pause menu. It opens by widening its inner panel and closes by
/// narrowing it again; the form is deactivated once the closing tween has ended.
/// </summary>
public class FormSettings : FormBase {
	public TweenWidthU twnWidthU_inner;

	protected override void Awake() {
		base.Awake();
		twnWidthU_inner.SetOnFinished(OnTwnFinished);
	}

	public override void Open() {
		base.Open();
		twnWidthU_inner.PlayForward();
	}

	public override void Close() {
		base.Close();
		twnWidthU_inner.PlayReverse();
	}

	/// <summary>
	/// Deactivates only if the form was not reopened while the closing tween was playing.
	/// </summary>
	public void OnTwnFinished() {
		if (!isOpened) {
			gameObject.SetActive(false);
		}
	}
}

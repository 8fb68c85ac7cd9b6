using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A cube-type button of the lottery: its label shows the cubes a roll costs (FormLottery.Awake),
/// its click chooses the type and rolls (FormLottery.OnClickType).
/// </summary>
public class ListItemCubeType : MonoBehaviour {
	public int index;
	public Text txtQuantity;
	public CanvasGroup cg;
	public TweenAlpha twnAlpha;

	public void OnClick() {
		GUIManager.instance.formLottery.OnClickType(index);
	}

	/// <summary>
	/// Shown, the button can be used again; hidden, it can't. Instantly sets the alpha at once,
	/// otherwise it fades (the chosen type fades while the others vanish).
	/// </summary>
	public void Show(bool isShown, bool isInstant) {
		cg.interactable = isShown;
		if (isInstant) {
			twnAlpha.enabled = false;
			cg.alpha = isShown ? 1f : 0f;
		} else {
			twnAlpha.from = cg.alpha;
			twnAlpha.to = isShown ? 1f : 0f;
			twnAlpha.ResetToBeginning();
			twnAlpha.PlayForward();
		}
	}
}

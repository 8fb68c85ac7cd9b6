using UnityEngine;

/// <summary>
/// The tutorial's focus box: a box of a given size placed over what the player should look at. It
/// lives on the screen-space UI, so a game-world position is first turned into a screen point
/// through the game camera (as the floating texts are). Focused on a Transform, it follows it.
/// </summary>
public class BoxedMask : MonoBehaviour {
	// Zooms the box in onto its target.
	public TweenScale twnScale_box;

	Transform target;
	Vector3 targetOffset;
	bool isTargetInWorld;

	/// <summary>
	/// pos + offset is the centre, sizePx the box size in UI units. isWorldPos: pos is a game-world
	/// position (otherwise a UI position). isAnimated: the box zooms in.
	/// </summary>
	public void FocusOn(Vector3 pos, Vector2 sizePx, bool isAnimated = false, bool isWorldPos = false, Vector3 offset = default(Vector3)) {
		target = null;
		Show(pos + offset, sizePx, isAnimated, isWorldPos);
	}

	public void FocusOn(Transform target, Vector2 sizePx, bool isAnimated = false, bool isWorldPos = false, Vector3 offset = default(Vector3)) {
		Show(target.position + offset, sizePx, isAnimated, isWorldPos);
		this.target = target;
		targetOffset = offset;
		isTargetInWorld = isWorldPos;
	}

	void Show(Vector3 pos, Vector2 sizePx, bool isAnimated, bool isWorldPos) {
		gameObject.SetActive(true);
		RectTransform rt = (RectTransform)transform;
		rt.sizeDelta = sizePx;
		Place(pos, isWorldPos);
		if (isAnimated) {
			twnScale_box.PlayFromStart();
		}
	}

	void Place(Vector3 pos, bool isWorldPos) {
		transform.position = isWorldPos ? Camera.main.WorldToScreenPoint(pos) : pos;
	}

	void LateUpdate() {
		if (target != null) {
			Place(target.position + targetOffset, isTargetInWorld);
		}
	}

	public void Hide() {
		target = null;
		gameObject.SetActive(false);
	}
}

using UnityEngine;

/// <summary>
/// Keeps an object that lives elsewhere in the hierarchy following its target: its position is the
/// target's minus offsetPos (set by whoever attaches it).
/// </summary>
public class AttachTransform : MonoBehaviour {
	public Transform target;
	public Vector3 offsetPos;
	/// <summary>Follow the target's position.</summary>
	public bool position;

	void LateUpdate() {
		if (position) {
			transform.position = target.position - offsetPos;
		}
	}
}

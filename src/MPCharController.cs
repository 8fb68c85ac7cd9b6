using UnityEngine;

/// <summary>
/// Drives the remote player's character in a Multiplayer match (GameManager enables it and sets
/// targetBC instead of an AI). The character is never dashed locally: BaseCharacter moves it toward
/// targetDashPos, and this controller settles its lane on arrival.
/// </summary>
public class MPCharController : MonoBehaviour {
	public BaseCharacter targetBC;

	/// <summary>
	/// BaseCharacter skips the arrival logic for the remote character, so a lane change is settled
	/// here once it reaches its target.
	/// </summary>
	void Update() {
		if (targetBC.isChangingHeight && targetBC.transform.position == targetBC.targetDashPos) {
			targetBC.heightLevel = targetBC.queueHeightLevel;
			targetBC.isFlying = targetBC.heightLevel > 0;
			targetBC.queueHeightLevel = -1;
			targetBC.isChangingHeight = false;
		}
	}
}

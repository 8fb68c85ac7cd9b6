using UnityEngine;

/// <summary>
/// Drives the remote player's character in a Multiplayer match (GameManager enables it and sets
/// targetBC instead of an AI). Each method applies one message the opponent sent, the counterpart
/// of a MultiplayerController.Send* call on their side. The character is never dashed locally:
/// BaseCharacter moves it toward targetDashPos, and this controller settles its lane on arrival.
/// </summary>
public class MPCharController : MonoBehaviour {
	public BaseCharacter targetBC;

	/// <summary>The periodic state (SendMyUpdate): lane, dash target x, aim point, heavy attack.</summary>
	public void OnReceiveUpdate(int heightLevel, float dashX, float fireX, float fireY, bool isHeavy) {
		if (heightLevel != targetBC.heightLevel && heightLevel != targetBC.queueHeightLevel) {
			targetBC.ToZone(heightLevel);
		}
		int level = targetBC.queueHeightLevel >= 0 ? targetBC.queueHeightLevel : targetBC.heightLevel;
		targetBC.targetDashPos = new Vector3(dashX, GameManager.heights[level], targetBC.transform.position.z);
		targetBC.targetFirePos = new Vector3(fireX, fireY, 0);
		if (isHeavy && !targetBC.isUsingHeavyAttack) {
			targetBC.UseHeavyAttack();
		} else if (!isHeavy && targetBC.isUsingHeavyAttack) {
			targetBC.StopHeavyAttack();
		}
	}

	public void OnReceiveChangeHeight(int heightLevel) {
		targetBC.ToZone(heightLevel);
		targetBC.targetDashPos = new Vector3(targetBC.targetDashPos.x, GameManager.heights[heightLevel], targetBC.targetDashPos.z);
	}

	public void OnReceiveMelee() {
		targetBC.Attack();
	}

	public void OnReceiveFocus(bool isOn) {
		if (isOn) {
			targetBC.UseSkillFocus();
		} else {
			targetBC.StopUsingFocus();
		}
	}

	public void OnReceiveShield() {
		targetBC.UseSkillSonicBlast();
	}

	public void OnReceiveStartMedium(int skillSlot, int forceCrit) {
		targetBC.SelectedSkillSlot = skillSlot;
		targetBC.StartChargingMedium();
	}

	/// <summary>totalMult is the power, or for a throw the number of shots.</summary>
	public void OnReceiveReleaseMedium(int totalMult, Vector2 firePos) {
		targetBC.targetFirePos = firePos;
		targetBC.totalMedChargeMult = totalMult;
		targetBC.ReleaseMedium();
	}

	public void OnReceiveCancelMedium() {
		targetBC.CancelMedium();
	}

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

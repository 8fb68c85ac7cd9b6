using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's aim marker on the HUD while a skill charges (BaseCharacter puts it at the screen
/// point of the aim). It shows the charge level and draws the aim line from the hand to the aim.
/// </summary>
public class TargetLock : MonoBehaviour {
	public CanvasGroup cgrp;
	/// <summary>The ring around the marker: the share of the charge.</summary>
	public Image imgLevel;
	/// <summary>The aim line, in world space.</summary>
	public LineRenderer laser;
	/// <summary>The level at which a non-throw ring is full (PowerMult shows levels 1 to 3).</summary>
	public float maxLevel = 3;

	/// <summary>
	/// For a throw the level is already a share of the full volley (shots / maxMult); otherwise it
	/// is the power level.
	/// </summary>
	public void SetLevel(float level, bool isThrow) {
		cgrp.alpha = 1;
		imgLevel.fillAmount = isThrow ? level : level / maxLevel;
	}

	/// <summary>
	/// A beam's line keeps its width; a throw's widens from the hand to width at the aim, showing
	/// the spread.
	/// </summary>
	public void LaserPoint(Vector3 from, Vector3 to, float width, bool isBeam = false) {
		laser.enabled = true;
		laser.positionCount = 2;
		laser.SetPosition(0, from);
		laser.SetPosition(1, to);
		laser.startWidth = isBeam ? width : 0;
		laser.endWidth = width;
	}

	public void HideLaserPoint() {
		laser.enabled = false;
	}

	public void Hide() {
		cgrp.alpha = 0;
		HideLaserPoint();
	}
}

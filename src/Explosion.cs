using UnityEngine;

/// <summary>
/// A hit or blast effect. AttackBox.ShowHitEffect tells it which box hit (atkBox), shows its lines
/// and places it at the hit plus hitOffset × the box's power.
/// </summary>
public class Explosion : MonoBehaviour {
	public AttackBox atkBox;
	/// <summary>Offset of the blast from the hit point at power 1.</summary>
	public Vector3 hitOffset;
	/// <summary>Streak lines, shown one more for each power level of the box that hit.</summary>
	public GameObject[] lines = new GameObject[0];

	public void EnableLines() {
		for (int i = 0; i < lines.Length; i++) {
			lines[i].SetActive(i < atkBox.powerMult);
		}
	}
}

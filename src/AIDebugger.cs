using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Debug overlay (GameManager's DEBUG button shows it): tells the last evade of the enemy AI and
/// counts them.
/// </summary>
public class AIDebugger : MonoBehaviour {
	public Text txtEvade;
	public int evadeUpCount;
	public int evadeDownCount;

	public void Evade(bool up) {
		if (up) {
			evadeUpCount++;
		} else {
			evadeDownCount++;
		}
		txtEvade.text = "EVADE " + (up ? "UP" : "DOWN") + " (up " + evadeUpCount + ", down " + evadeDownCount + ")";
	}
}

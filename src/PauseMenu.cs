/*
 * Pause menu panel that copies the five graphics settings from ConfigManager into their toggles
 * every time it is enabled, so reopening it always shows the current values.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour {
	public Toggle tLightshaft;
	public Toggle tDistortion;
	public Toggle tLockfps;
	public Toggle tGrass;
	public Toggle tLeaf;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnEnable() {
		tLightshaft.isOn = ConfigManager.SETTING_Lightshaft;
		tDistortion.isOn = ConfigManager.SETTING_Distortion;
		tLockfps.isOn = ConfigManager.SETTING_Lockfps;
		tGrass.isOn = ConfigManager.SETTING_Grass;
		tLeaf.isOn = ConfigManager.SETTING_Leaf;
	}
}

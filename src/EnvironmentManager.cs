using UnityEngine;

/// <summary>
/// Root script of a map prefab (Prefabs/Environment/Maps/&lt;map id&gt;). It registers itself in
/// Awake, inside the Instantiate that loads the map, since GameManager.LoadMap places the walls on
/// the next line. It loads with the settings applied; GameManager's settings then turn its
/// containers on and off.
/// </summary>
public class EnvironmentManager : MonoBehaviour {
	public static EnvironmentManager instance;

	/// <summary>The side walls (layer Wall), placed half a unit outside the map edges.</summary>
	public GameObject wallLeft;
	public GameObject wallRight;
	public Transform backgroundContainer;
	public Transform foregroundContainer;
	public Transform grassContainer;
	public ParticleSystem effectLeaf;
	/// <summary>Baked light shafts, shown while the light-shaft effect is off.</summary>
	public GameObject[] staticLightShafts = new GameObject[0];

	void Awake() {
		instance = this;
		grassContainer.gameObject.SetActive(ConfigManager.SETTING_Grass);
		effectLeaf.gameObject.SetActive(ConfigManager.SETTING_Leaf);
		foreach (GameObject go in staticLightShafts) go.SetActive(!ConfigManager.SETTING_Lightshaft);
	}
}

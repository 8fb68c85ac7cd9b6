using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of stars over a galaxy node's avatar: its enemy's level (0 to 5).
/// </summary>
public class StarList : MonoBehaviour {
	public Image[] stars;

	/// <summary>Lights the first `level` stars and hides the rest.</summary>
	public void Show(int level) {
		for (int i = 0; i < stars.Length; i++) {
			stars[i].gameObject.SetActive(i < level);
		}
	}
}

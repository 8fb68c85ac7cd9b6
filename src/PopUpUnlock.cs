using UnityEngine;

/// <summary>
/// The lottery's hero reward notice: PopUpMisc's box with the won hero's portrait (one container
/// per base hero, FormLottery shows the right one) and the hero's level as stars.
/// </summary>
public class PopUpUnlock : PopUpMisc {
	public string heroId;
	public GameObject[] heroContainers;
	// One star per hero level: level 0 shows the first star only.
	public GameObject[] stars;

	public void ShowStars(string heroId) {
		int level = (int)ConfigManager.GetHeroLevel(heroId);
		for (int i = 0; i < stars.Length; i++) {
			stars[i].SetActive(i <= level);
		}
	}
}

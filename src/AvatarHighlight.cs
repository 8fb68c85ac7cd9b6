using UnityEngine;

/// <summary>The glow behind the lottery's won item: Play shows it and plays its tweens from the start.</summary>
public class AvatarHighlight : MonoBehaviour {
	public void Play() {
		gameObject.SetActive(true);
		Utils.PlayTweens(GetComponentsInChildren<UITweener>(true));
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One on-screen pad of the analog controls (CharController's actrlLeft / actrlRight). Button i sits
/// at imgHighlights[i], which lights while it is held; button 0 is the pad's centre. A touch that
/// begins within buttonRadius pixels of a button presses it ("organic") and follows one finger
/// until it ends. As a joystick, the held thumb slides between buttons: leaving one releases it and
/// reaching another presses that one, not organic.
/// </summary>
public class AnalogControl : MonoBehaviour {
	public delegate void ButtonDownHandler(int index, bool isOrganic);
	public delegate void ButtonUpHandler(int index);

	public event ButtonDownHandler EventOnButtonDown;
	public event ButtonUpHandler EventOnButtonUp;

	public bool isJoystick;
	public Image[] imgHighlights = new Image[0];
	/// <summary>Glows that FlashButtonG turns on while a form boosts that button's move.</summary>
	public Image[] imgGlows = new Image[0];
	/// <summary>Cooldown fills, driven by BaseCharacter (their own order, not the buttons').</summary>
	public Image[] cooldowns = new Image[0];
	public float buttonRadius = 70f;

	/// <summary>The finger on this pad (its last state; position in screen pixels).</summary>
	public Touch currentTouch;
	/// <summary>The held button, -1 for none.</summary>
	public int currentButton = -1;

	int fingerId = -1;

	void Update() {
		for (int i = 0; i < Input.touchCount; i++) {
			Touch t = Input.GetTouch(i);
			if (fingerId < 0) {
				if (t.phase == TouchPhase.Began) {
					int b = GetButtonAt(t.position);
					if (b >= 0) {
						fingerId = t.fingerId;
						currentTouch = t;
						Press(b, true);
					}
				}
			} else if (t.fingerId == fingerId) {
				currentTouch = t;
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
					Release();
					fingerId = -1;
				} else if (isJoystick) {
					int b = GetButtonAt(t.position);
					if (b >= 0 && b != currentButton) {
						Release();
						Press(b, false);
					}
				}
			}
		}
	}

	/// <summary>The nearest button within buttonRadius of a screen point, or -1.</summary>
	int GetButtonAt(Vector2 pos) {
		int best = -1;
		float bestDist = buttonRadius;
		for (int i = 0; i < imgHighlights.Length; i++) {
			float d = Vector2.Distance(pos, imgHighlights[i].transform.position);
			if (d <= bestDist) {
				bestDist = d;
				best = i;
			}
		}
		return best;
	}

	void Press(int index, bool isOrganic) {
		currentButton = index;
		imgHighlights[index].enabled = true;
		if (EventOnButtonDown != null) {
			EventOnButtonDown(index, isOrganic);
		}
	}

	void Release() {
		if (currentButton < 0) {
			return;
		}
		int index = currentButton;
		currentButton = -1;
		imgHighlights[index].enabled = false;
		if (EventOnButtonUp != null) {
			EventOnButtonUp(index);
		}
	}

	public void FlashButtonG(int index, bool isOn) {
		imgGlows[index].gameObject.SetActive(isOn);
	}

	/// <summary>
	/// Back to a fresh pad for a new round: nothing held, no highlight or glow, cooldowns empty.
	/// </summary>
	public void Refresh() {
		currentButton = -1;
		fingerId = -1;
		for (int i = 0; i < imgHighlights.Length; i++) {
			imgHighlights[i].enabled = false;
		}
		for (int i = 0; i < imgGlows.Length; i++) {
			imgGlows[i].gameObject.SetActive(false);
		}
		for (int i = 0; i < cooldowns.Length; i++) {
			cooldowns[i].fillAmount = 0;
		}
	}
}

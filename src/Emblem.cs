using UnityEngine;

/// <summary>
/// The emblem a fighter wears (Prefabs/Effects/Emblem), shown above it. When the player wins the
/// final round, the defeated enemy's emblem is either captured (it drops for the player) or
/// explodes; either way it is gone after hideDelay.
/// </summary>
public class Emblem : MonoBehaviour {
	public SpriteRenderer srIcon;
	public ParticleSystem effectCapture;
	public ParticleSystem effectExplode;
	/// <summary>Where it hangs from its owner.</summary>
	public Vector3 offset = new Vector3(0, 2.5f, 0);
	/// <summary>Seconds the capture or explosion plays before the emblem is put away.</summary>
	public float hideDelay = 1.5f;
	public string emblemId;
	public Transform owner;

	float currentHideTime = -1;

	public void Init(string id, Transform owner) {
		emblemId = id;
		this.owner = owner;
		srIcon.sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Emblem/Ingame/" + id);
		srIcon.enabled = true;
		transform.SetParent(owner);
		transform.localPosition = offset;
		currentHideTime = -1;
	}

	public void Capture() {
		srIcon.enabled = false;
		effectCapture.Play();
		currentHideTime = hideDelay;
	}

	public void Explode() {
		srIcon.enabled = false;
		effectExplode.Play();
		currentHideTime = hideDelay;
	}

	void Update() {
		if (currentHideTime > 0) {
			currentHideTime -= Time.deltaTime;
			if (currentHideTime <= 0) {
				currentHideTime = -1;
				gameObject.SetActive(false);
			}
		}
	}
}

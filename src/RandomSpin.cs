using UnityEngine;

/// <summary>
/// Spins its object about a random axis, no faster than maxAVel (degrees per frame at 50 fps);
/// lowering maxAVel slows the spin at once.
/// </summary>
public class RandomSpin : MonoBehaviour {
	public float maxAVel = 1.5f;
	Vector3 axis = Vector3.up;

	/// <summary>Picks a new random axis.</summary>
	public void InitSpin() {
		axis = Random.onUnitSphere;
	}

	void Update() {
		transform.Rotate(axis, maxAVel * 50f * Time.deltaTime);
	}
}

using UnityEngine;

/// <summary>
/// Keeps this object at a fixed offset in target's own space and copies its rotation; target must
/// be set before Awake.
/// </summary>
public class StickToBone : MonoBehaviour {
    public Transform target;
    Vector3 offset;

    void Awake () {
        offset = Quaternion.Inverse(target.rotation) * (transform.position - target.position);
    }
	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// LateUpdate runs after animation has moved the bone this frame, so the follow does not lag a
    /// frame.
    /// </summary>
    void LateUpdate () {
        transform.position = target.position + target.rotation * offset;
        transform.rotation = target.rotation;
    }
}

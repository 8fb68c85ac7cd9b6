using UnityEngine;

public class BaseGameObject : MonoBehaviour {

	// Use this for initialization
	protected virtual void Awake () {
	}

	protected virtual void Start () {
	
	}

	// Update is called once per frame
	protected virtual void Update () {
	
	}

	/// <summary>
	/// Returns false by default, so a subclass that doesn't override this handles no keys.
	/// </summary>
	public virtual bool ProcessKey(KeyCode key) {
		return false;
	}
}

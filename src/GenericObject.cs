using UnityEngine;
using DG.Tweening;

/// <summary>
/// Thin wrapper that lets tweens or UI events toggle this object's active state.
/// </summary>
public class GenericObject : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	public void Disable ()
	{
		gameObject.SetActive (false);
	}

	public void Enable ()
	{
		gameObject.SetActive (true);
	}
}

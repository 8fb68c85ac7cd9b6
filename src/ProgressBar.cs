using UnityEngine;
using UnityEngine.UI;

public class ProgressBar:MonoBehaviour {
	public Image fill;
	
	public TweenProg twnProg;
	
	[Range(0,1)] private float _progress;
	
	public float progress {
		get {
			return _progress;
		}
		set {
			// Writes straight to the fill with no animation. Use PlayAnimFill for the animated
			// version.
			_progress=value;
			fill.fillAmount=_progress;
		}
	}
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Animates the fill from 0 up to the current progress. Does nothing without twnProg.
	/// </summary>
	public void PlayAnimFill() {
		if (twnProg!=null) {
			twnProg.to=progress;
			twnProg.from=0;
			twnProg.PlayFromStart();
		}
	}
}

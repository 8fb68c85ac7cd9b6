/*
 * Base for modal yes/no popups. It fades a CanvasGroup with a TweenAlpha and reports the choice
 * through the onAnswer callback. Awake turns the tween into a disabled 0.2 second fade from 0 to
 * 1. Open plays the fade forward and makes the group interactive, and Close plays it in reverse
 * and stops interaction. The tween's finish handler deactivates the object once the fade has ended
 * at alpha zero.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(TweenAlpha))]
public class PopUpBase : FormBase {
    public delegate void OnAnswer(bool isYes);

    public TweenAlpha _twnAlpha_cg = null;
	/// <summary>
	/// Gets or adds the component on first access, so the tween exists even when nothing was
	/// assigned in the Inspector.
	/// </summary>
	public TweenAlpha twnAlpha_cg { 
		set{ _twnAlpha_cg = value; }
		get {
			if (_twnAlpha_cg == null) {
				_twnAlpha_cg = gameObject.GetOrAddComponent<TweenAlpha>();
			}

			return _twnAlpha_cg;
		}
	}

	public CanvasGroup _cnvGrp = null;
	public CanvasGroup cnvGrp { 
		set{ _cnvGrp = value; }
		get {
			if (_cnvGrp == null) {
				_cnvGrp = gameObject.GetOrAddComponent<CanvasGroup>();
			}
			
			return _cnvGrp;
		}
	}
	
	public Button btnYes;
	public Button btnNo;

	public OnAnswer onAnswer;

	protected override void Awake ()
	{
		base.Awake ();

		twnAlpha_cg.enabled = false;
		twnAlpha_cg.from = 0;
		twnAlpha_cg.to = 1;
		twnAlpha_cg.duration = 0.2f;
		twnAlpha_cg.animationCurve.EaseIn();
		twnAlpha_cg.SetOnFinished(OnFinishClose);
	}

	public virtual void OnClickYes() {
		if (onAnswer != null){
			onAnswer(true);
		}

		// The answer is delivered before the popup starts closing.
		Close();
	}

	public virtual void OnClickNo() {
		if (onAnswer != null){
			onAnswer(false);
		}

		Close();
	}

	public override void Open ()
	{
		base.Open ();

		if (twnAlpha_cg != null) {
			twnAlpha_cg.PlayForward();

			cnvGrp.interactable = true;
			cnvGrp.blocksRaycasts = true;
		}
	}

	public override void Close ()
	{
		base.Close ();

		if (twnAlpha_cg != null) {
			twnAlpha_cg.PlayReverse();

			cnvGrp.interactable = false;
		}
	}

	public virtual void OnFinishClose() {
		// Runs after every finished fade. Only a reverse play, which ends at alpha 0, turns the
		// object off.
		if (cnvGrp.alpha == 0) {
			gameObject.SetActive(false);
		}
	}

	protected override void Update ()
	{
		base.Update ();
	}

}

/*
 * Hero slot button in the galaxy form's pre-fight popup. Clicks only forward this button's index
 * to that popup, which decides what a hero choice or top-button press does. ShowBtnTop fades and
 * slides the top button in or out.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreFightHeroButton:MonoBehaviour {
	public Image iconGlow;//the bright icon at the top
	public Image icon;
	public GrowingGlow glow;
	
	public string consumableId;
	public Text txtTopQuantity;
	public TweenScale twnScale_quantity;
	
	public Text txtName;
	
	public string heroId;
	public int powerRating;
	public int heroType;
	public int index;
	
	public ProgressBar prog;
	
	public TweenAlpha twnAlphaTop;
	public TweenPosition twnPosTop;
	public TweenScale twnScale_Lens;
	public Button btnTop;
	public Text txtTop;
	public CanvasGroup cgTop;
	public Image imgArrow;
	
	public CanvasGroup cg;
	
	public void OnClickTop() {
		GUIManager.instance.formGalaxy.popUpPreFight.OnClickTop(index);
	}
	
	public void OnClick() {
		GUIManager.instance.formGalaxy.popUpPreFight.OnChooseHero(index,false);
	}
	
	public void ShowBtnTop(bool isShown) {
		// Raycasts switch at once, so while hiding, the top button stops taking clicks before its
		// reverse tweens finish.
		cgTop.blocksRaycasts=isShown;
		if (isShown) {
			icon.gameObject.SetActive(true);
			twnAlphaTop.PlayForward();
			twnPosTop.PlayForward();
		} else {
			twnAlphaTop.PlayReverse();
			twnPosTop.PlayReverse();
		}
	}
	
	public void ShowGlow() {
		// Plays every tweener on the glow icon together rather than a single one.
		UITweener[] es=iconGlow.GetComponents<UITweener>();
		Utils.PlayTweens(es,true,true,true);
	}
}

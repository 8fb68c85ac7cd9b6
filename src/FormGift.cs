/*
 * Runs a gift-box form that fades in and out through a canvas group tween, hiding the characters
 * and disabling the start button while it is open. Each Open calls Refresh, which deals shuffled
 * pack ids to the boxes, returns them to idle and makes their parent buttons clickable again.
 * OnFinishClosing deactivates the object only once alpha has reached zero.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using UnityEngine.UI;

public class FormGift : FormBase {
	public AudioClip acGiftOpen;
	public AudioClip acGiftOpenFinish;
	public TweenAlpha twnAlpha_flare;
	public GiftBoxAnimEvent[] giftBoxes;

	// CANVAS GROUP
    public TweenAlpha twnAlpha_form;
    public CanvasGroup cgForm;

    public void OnFinishClosing() {
        if (cgForm.alpha <= 0) {
            gameObject.SetActive(false);
        }
    }

    public void Refresh() {
        // Eight ids with 0 three times and 1 twice, dealt one per box after shuffling.
        List<int> list = new List<int>() { 0, 0, 0, 1, 1, 2, 3, 4 };
        list.Shuffle();
        if (giftBoxes == null || giftBoxes.Length == 0) giftBoxes = GetComponentsInChildren<GiftBoxAnimEvent>(true);
        for (int i = 0; i < giftBoxes.Length; i++) {
            giftBoxes[i].packId = list[i];
            giftBoxes[i].Idle();
            giftBoxes[i].transform.parent.GetComponent<Button>().interactable = true;
        }
        twnAlpha_flare.gameObject.SetActive(false);
    }

    public override void Open() {
        base.Open();
        cgForm.alpha = 0f;
        twnAlpha_form.PlayForward();
        cgForm.interactable = true;
        Refresh();
        GUIManager.instance.ShowChars(false);
        GUIManager.instance.DisableStartButton();
    }

	public override void Close () {
		base.Close ();
        twnAlpha_form.PlayReverse();
        cgForm.interactable = false;
        GUIManager.instance.ShowChars(true);
        GUIManager.instance.EnableStartButton();
	}


}

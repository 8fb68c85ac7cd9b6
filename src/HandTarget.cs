/*
 * Animates a tutorial hand over a target in tap, hold or swipe mode. Each Play method recentres
 * the object and restarts the tweens its mode needs. It also resets the other tweens to fixed
 * poses and disables them, so any mode can follow any other.
 */
using UnityEngine;
using UnityEngine.UI;

public class HandTarget : MonoBehaviour
{
    public Image redFinger;
    public TweenScale twnScale_hand;
    public TweenColor twnColor_target;
    public TweenScale twnScale_target;
    public TweenAlpha twnAlpha_text;
    public TweenRotation twnRot_hand;
    public TweenPosition twnPos_text;
    public TweenPosition twnPos_hand;

    void Start()
    {
        
    }
        
    void Update()
    {
        
    }
    
    /// <summary>
    /// Text shows DOUBLE TAP, or PRESS for an analog controller, else TAP. The hand presses to 0.9
    /// scale in 0.25 s, the target tweens over 0.5 s, and the text fades to 0.
    /// </summary>
    public void PlayAnimTap(bool isDouble = false)
    {
        twnScale_target.gameObject.SetActive(true);
        
        transform.localPosition = Vector3.zero;

        twnScale_hand.from = Vector3.one;
        twnScale_hand.to = Vector3.one * 0.9f;
        twnScale_hand.duration = 0.25f;
        twnScale_hand.PlayFromStart();

        twnColor_target.duration = 0.5f;
        twnColor_target.PlayFromStart();

        twnScale_target.duration = 0.5f;
        twnScale_target.PlayFromStart();
        
        twnAlpha_text.GetComponent<Text>().text = isDouble ? "DOUBLE TAP" : (GameManager.instance.charCtrl.isAnalog ? "PRESS" : "TAP");
        twnAlpha_text.duration = 0.5f;
        twnAlpha_text.to = 0;
        twnAlpha_text.PlayFromStart();
        
        // The rotation, text and hand positions go back to the rest poses that hold and swipe move
        // away from.
        twnRot_hand.transform.localRotation = Quaternion.Euler(0, 0, 12);
        twnRot_hand.enabled = false;
        redFinger.gameObject.SetActive(false);
        
        twnPos_text.transform.localPosition = new Vector3(155, 35);
        twnPos_text.enabled = false;
        
        twnPos_hand.transform.localPosition = Vector3.zero;
        twnPos_hand.enabled = false;
    }
    
    /// <summary>
    /// Hold uses faster 0.25 s target tweens and fades the text to 0.75 within 0.1 s. It also tilts
    /// the hand with the red finger shown.
    /// </summary>
    public void PlayAnimHold()
    {
        twnScale_target.gameObject.SetActive(true);

        transform.localPosition = Vector3.zero;

        twnScale_hand.transform.localScale = Vector3.one;
        twnScale_hand.enabled = false;

        twnColor_target.duration = 0.25f;
        twnColor_target.PlayFromStart();
        
        twnScale_target.duration = 0.25f;
        twnScale_target.PlayFromStart();
        
        twnAlpha_text.GetComponent<Text>().text = "HOLD";
        twnAlpha_text.duration = 0.1f;
        twnAlpha_text.to = 0.75F;
        twnAlpha_text.PlayFromStart();
        
        twnRot_hand.PlayFromStart();
        redFinger.gameObject.SetActive(true);
        
        twnPos_text.PlayFromStart();
        
        twnPos_hand.transform.localPosition = Vector3.zero;
        twnPos_hand.enabled = false;
    }
    
    /// <summary>
    /// Swipe hides the target and text and moves the hand between the two given local positions.
    /// </summary>
    public void PlayAnimSwipe(Vector2 from, Vector2 to)
    {
        transform.localPosition = Vector3.zero;

        twnScale_hand.transform.localScale = Vector3.one;
        twnScale_hand.enabled = false;

        twnColor_target.GetComponent<Image>().color = Color.white;
        twnColor_target.enabled = false;
        twnScale_target.gameObject.SetActive(false);
        
        twnAlpha_text.GetComponent<Text>().text = string.Empty;
        twnAlpha_text.enabled = false;
        
        twnRot_hand.transform.localRotation = Quaternion.Euler(0, 0, 12);
        twnRot_hand.enabled = false;
        redFinger.gameObject.SetActive(false);
        
        twnPos_text.transform.localPosition = new Vector3(155, 35);
        twnPos_text.enabled = false;
        
        twnPos_hand.from = from;
        twnPos_hand.to = to;
        twnPos_hand.PlayFromStart();
    }
}

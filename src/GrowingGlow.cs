/*
 * Keeps the image invisible from Awake until Play restarts its alpha and scale tweens, fetching
 * both from this object when unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class GrowingGlow : MonoBehaviour
{
    public Image img;
    public TweenAlpha twnAlpha;
    public TweenScale twnScale;

    void Awake()
    {
        if (img == null) img = GetComponent<Image>();
        img.SetAlpha(0);
    }

    void Start()
    {
        
    }
        
    void Update()
    {
        
    }

    public void Play()
    {
        if (twnAlpha == null) twnAlpha = GetComponent<TweenAlpha>();
        if (twnScale == null) twnScale = GetComponent<TweenScale>();
        twnAlpha.PlayFromStart(); twnScale.PlayFromStart();
    }
}

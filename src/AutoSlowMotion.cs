/*
 * After delay seconds from each enable, starts slow motion through GameManager and a camera dim
 * through CameraFollow, skipping either whose duration isn't positive.
 */
using UnityEngine;

public class AutoSlowMotion : MonoBehaviour
{
    public float delay;
    private float currentDelay = -1;

    public float timeScale = 0.1f;
    public float slowDur = 1.0f;
    public float dimDur = 0.4f;

    private void Update()
    {
        if (currentDelay > 0)
        {
            currentDelay -= Time.deltaTime;
        }
        else if (currentDelay > -1)
        {
            currentDelay = -1;
            StartEffect();
        }
    }

    private void OnEnable()
    {
        // The default delay of 0 fires on the first Update; only -1 or lower stays idle.
        currentDelay = delay;
    }

    public void StartEffect()
    {
        if (slowDur > 0)
        {
            GameManager.instance.PlaySlowMotionEffect(timeScale, slowDur);
        }

        if (dimDur > 0)
        {
            // The second argument is a quarter of dimDur: the default 0.4 passes 0.1 and 0.4.
            CameraFollow.instance.Dim(true, dimDur / 4, dimDur);
        }
    }
}

/*
 * Deactivates its GameObject lifeTime seconds after each enable, counting down in Update, where -1
 * marks the timer as idle.
 */
using UnityEngine;

public class AutoDisable : MonoBehaviour {

    public float lifeTime = -1;
    private float currentLifeTime = -1;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (currentLifeTime > 0)
        {
            currentLifeTime -= Time.deltaTime;
        }
        else if (currentLifeTime > -1)
        {
            // Reached once the countdown falls to zero or below; setting -1 first keeps it from
            // firing again.
            currentLifeTime = -1;
            gameObject.SetActive(false);
        }
	}

    void OnDisable()
    {
        currentLifeTime = -1;
    }

    void OnEnable()
    {
        // A lifeTime of -1 or lower, such as the default, leaves the timer idle so the object
        // stays active.
        currentLifeTime = lifeTime;
    }

    public void SetLifeTime(float lifeTime)
    {
        this.lifeTime = lifeTime;
        // Restarts the countdown at once, even while one is already running.
        currentLifeTime = this.lifeTime;
    }
}

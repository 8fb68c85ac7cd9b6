/*
 * Destroys its GameObject once the AudioSource stops playing, checked every frame; without an
 * assigned or found AudioSource, the object stays.
 */
using UnityEngine;

public class AutoDestroyAudio : MonoBehaviour
{
    public AudioSource aSrc;

    void Awake()
    {
        if (aSrc == null)
        {
            aSrc = GetComponent<AudioSource>();
        }
    }

	void Start ()
    {
		
	}
	
	void Update ()
    {
		if (aSrc != null)
        {
            if (!aSrc.isPlaying)
            {
                Destroy(gameObject);
            }
        }
	}
}

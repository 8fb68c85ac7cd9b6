/*
 * Flies a projectile toward a target Transform, turning gradually and fading its particle trail as
 * it closes in. StartFlying must run first, since it sets the target and the starting distance
 * that Update reads. Once inside the hit radius, the object deactivates at once, or after its
 * particle system finishes playing.
 */
using UnityEngine;
using Holoville.HOTween;
using DarkTonic.MasterAudio;

public class HolmingProjectile : MonoBehaviour {

	public float moveSpeed = 1;
	public float hitDistance = 0.1f;
	public bool isRandomRot = true;
	public Transform target;

	public float offset = 0;
	Vector3 offsetVector ;

	public float curveAmount = 0;

	public ParticleSystem ps;

	bool isHit ;

	float startDist;

	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
		// After a hit, a projectile with particles waits until they have stopped playing before it
		// deactivates.
		if (isHit) {
			if(ps!=null && !ps.isPlaying){
				gameObject.SetActive(false);
			}
			return;
		}
		float dist = Vector2.Distance(transform.position, target.position);
		// The hit radius grows by offset, matching the random aim offset applied in StartFlying.
		if(dist < (hitDistance + offset)){
			isHit = true;
			if(ps!=null){
				ps.Stop();
				
			}else{
				gameObject.SetActive(false);
			}
			return;
		}

			// RotateTowards turns at most curveAmount degrees per second toward the offset aim
			// point, so curveAmount 0 keeps the starting heading.
			Quaternion lookDir = Quaternion.LookRotation ((target.position+offsetVector) - transform.position,Vector3.forward);
			transform.rotation = Quaternion.RotateTowards (transform.rotation, lookDir, curveAmount * Time.deltaTime);
			transform.position += transform.forward * Time.deltaTime * moveSpeed;
		
		if(ps!=null){
			Color newColor = ps.startColor;
			// Alpha falls from about 1 to 0 over the flight: with startDist 10, hitDistance 0.1,
			// offset 0 and dist 5.1, alpha is 0.5.
			newColor.a = (dist-hitDistance-offset)/startDist;
			ps.startColor = newColor;
		}
	}

	public void StartFlying(Transform targ){
		target = targ;
		if(ps!=null){
			ps.Play();
		}
		if(isRandomRot){
			transform.rotation = Quaternion.Euler(Random.value*360, Random.value*360, 0);
		}
		isHit = false;
		// When offset is 0, offsetVector is not reassigned and keeps its previous value, which
		// starts as zero.
		if (offset > 0) {
			offsetVector = new Vector3(Random.Range(-offset, offset), Random.Range(-offset, offset), 0);		
		}

		startDist = Vector2.Distance(transform.position, target.position);
	}


}

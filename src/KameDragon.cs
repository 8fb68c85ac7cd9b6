/*
 * Moves an effect in 2D toward targetPos while spinning its model. As it nears the target, the two
 * dragon particle systems slide in toward the centre. StartMoving only resets orientation and
 * particle offsets, so targetPos has to be set separately.
 */
using UnityEngine;
using DTUnity;
using DarkTonic.MasterAudio;

public class KameDragon : MonoBehaviour {

	public ParticleSystem[] dragons;
	public bool isMoving ;
	public Transform model ;

	Vector3 startPos;
	public Vector3 targetPos;

	public float moveSpeed = 1;
	public float rorateSpeed = 1;

	public float maxLength = -1 ;
	float shrinkDistance = 1 ;

	// Use this for initialization
	void Start () {
	
	}

	void Awake(){
	}
	
	// Update is called once per frame
	void Update () {
		if (isMoving) {
			transform.position = Vector2.MoveTowards(transform.position, targetPos, moveSpeed*Time.deltaTime);
			model.Rotate(Vector3.down, Time.deltaTime * rorateSpeed);

			// Despite its name, perc is the remaining distance to the target in world units.
			float perc = Vector2.Distance(targetPos, transform.position);
			if(perc<shrinkDistance){
				// Within shrinkDistance 1, the offsets scale with the remaining distance: at 0.5
				// units left the dragons sit at z -0.5 and +0.5.
				dragons[0].transform.localPosition = new Vector3(0, 0, -1)*(perc/shrinkDistance);
				dragons[1].transform.localPosition = new Vector3(0, 0, 1)*(perc/shrinkDistance);
			}


			// Movement stops more than 20 units from the camera or within 0.01 of the target.
			if(((Vector2)transform.position-(Vector2)CameraFollow.instance.transform.position).magnitude > 20 || perc<0.01f){
				isMoving = false;
			}
		}
	}



	public void StartMoving(Vector3 direction)
	{
		startPos = transform.position;
		transform.rotation = Quaternion.LookRotation(direction);
		model.localRotation = Quaternion.Euler(0, -90, -90);
		dragons[0].transform.localPosition = new Vector3(0, 0, -1);
		dragons[1].transform.localPosition = new Vector3(0, 0, 1);
		isMoving = true;
	}
}

/*
 * Drives an orthographic camera that follows the midpoint of two characters. It zooms between
 * three sizes based on their distance and whether either one is flying. While a hit is in
 * progress, following stops and the camera snaps to a tighter zoom for a short time. It also runs
 * a timed screen dim and a shake that fades out. Update keeps separate countdown timers for the
 * dim, the hit and the shake. Each timer uses -1 as its idle value so that its end action fires
 * only once.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {

	public TweenAlpha twnAlpha_camDim;
	public float shakeAmount;
	public float currentShakeAmount;
	public Vector3 oriPos;
	public TweenOrthoSize twnOSize;
	public Camera cam;
	private float followSpeed = 4;
	private int maxHitLevel = 7;
	private int minHitLevel = 2;
	public int zoomLevel = 1;
	public float dimDur = 0.05f;
	public float dimLifeTime = -1;
	public float shakeTimer = -1;
	public float currentShakeTimer = -1;

	public static float hitZoomIncrRate = 0.1f;
	public static float hitEffectTime = 0.3f;
	private float currentHitEffectTime = -1;

	public static CameraFollow instance;

	/// <summary>
	/// While this is true, Update skips following and zoom switching.
	/// </summary>
	public bool isInAction {
		get {
			return hitLevel > 0 || GameManager.instance.isUsingUlti;
		}
	}

	public bool isFlying;

	public Vector3 targetPos;

	private int hitLevel;

	private float preHitZoomAmount;
	private Vector3 preHitPos;

	/// <summary>
	/// Dimming is instant because the duration is 0. Update counts down lifeTime + dur and then
	/// fades the dim back out over dur.
	/// </summary>
	public void Dim(bool isDimmed, float dur = 0.05f, float lifeTime = 0.2f) {
		if (isDimmed) {
			twnAlpha_camDim.duration = 0;
			twnAlpha_camDim.PlayForward ();
			dimDur = dur;
			dimLifeTime = lifeTime + dur;
		} else {
			twnAlpha_camDim.duration = dur;
			twnAlpha_camDim.PlayReverse ();
		}
	}

	void Awake(){
		instance = this;
		oriPos = transform.position;
		twnOSize = gameObject.GetComponent<TweenOrthoSize> ();
		cam = gameObject.GetComponent<Camera> ();
		targetPos = transform.position;
	}

	void Start() {
	}

	public void OnHit(Vector3 pos, bool sloMo = false, bool heavy = false) {
		// The pre-hit position is saved only on the first hit of a chain.
		if (hitLevel == 0) {
			preHitPos = transform.position;
		}
		// A heavy hit goes straight to level 7. Otherwise the level is raised to at least 2. Zoom
		// size is minCamSize - hitLevel * 0.1, so level 2 gives minCamSize - 0.2 and a heavy hit
		// gives minCamSize - 0.7.
		if (heavy) {
			hitLevel = maxHitLevel;
		} else if (hitLevel < minHitLevel) {
			hitLevel = minHitLevel;
		} 
		currentHitEffectTime = hitEffectTime;

		pos.x = (GameManager.instance.char0.transform.position.x
			+ GameManager.instance.char1.transform.position.x) / 2f;
		// Below the maximum level, y moves only a quarter of the way toward the hit height.
		if (hitLevel < maxHitLevel) {
			pos.y = (transform.position.y * 3 + pos.y) / 4f;
		}

		ZoomTo (pos, GameManager.minCamSize - hitLevel * hitZoomIncrRate, 0, true);


		if (sloMo) {
			GameManager.instance.PlaySlowMotionEffect (0.1f, 0.5f);
		}
	}

	public float GetCamWidth() {
		float f = cam.orthographicSize * 2;
		return cam.aspect * f;
	}

	void Update () {
		if (!GameManager.isGameStarted) {
			return;
		}
		// The dim timer runs only while it is above 0. The first frame at or below 0 sets -1 and
		// starts the fade-out once.
		if (dimLifeTime > 0) {
			dimLifeTime -= Time.deltaTime;
		} else if (dimLifeTime > -1) {
			dimLifeTime = -1;
			Dim (false, dimDur, 0.2f);
		}

		if (!isInAction) {
			// Calculate target pos
			float camHeight = cam.orthographicSize * 2;
			float camWidth = cam.aspect * camHeight;

			// Calculate x
			targetPos.x = (GameManager.instance.char0.transform.position.x
				+ GameManager.instance.char1.transform.position.x) / 2f;

			// Update y when flying
			if (GameManager.instance.char0.isFlying || GameManager.instance.char1.isFlying) {
				// targetPos.y changes only when flying starts or stops, never on every frame.
				if (!isFlying) {
					isFlying = true;
					targetPos.y = GameManager.maxCamHeight / 1;
				}
			} else {
				if (isFlying) {
					isFlying = false;
					targetPos.y = GameManager.minCamHeight;
				}
			}

			// Zoom camera when two characters is too far away
			float distance = Mathf.Abs(GameManager.instance.char0.transform.position.x -
				GameManager.instance.char1.transform.position.x);

			// Uses 0/1/2 for min/medium/max. Max is chosen when the characters are far apart or
			// one is flying, and medium otherwise.
			if (zoomLevel != 2 && (distance >= GameManager.charDistanceThreshold || isFlying)) {
				ZoomToMax ();
			} else if (zoomLevel != 1 && distance < GameManager.charDistanceThreshold && !isFlying) {
				targetPos.x = (GameManager.instance.char0.transform.position.x
					+ GameManager.instance.char1.transform.position.x) / 2f;
				ZoomToMedium ();
			}

			// If at the edge, make sure camera still follow
			float halfMaxDist = GameManager.maxCharDistance / 2;
			float missingWidth = 0;
			// Keeps the target within half of maxCharDistance of char0.
			if (targetPos.x < GameManager.instance.char0.transform.position.x - halfMaxDist + missingWidth) {
				targetPos.x = GameManager.instance.char0.transform.position.x - halfMaxDist + missingWidth;
			} else if (targetPos.x > GameManager.instance.char0.transform.position.x + halfMaxDist - missingWidth) {
				targetPos.x = GameManager.instance.char0.transform.position.x + halfMaxDist - missingWidth;
			}

			if (transform.position != targetPos) {
				// The step is Time.deltaTime * 4, so at 50 fps the camera covers about 8% of the
				// remaining gap each frame.
				transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * followSpeed);
			}
		}

		// Restore the zoom level when the hit effect ends
		if (currentHitEffectTime > 0) {
			currentHitEffectTime -= Time.deltaTime;
		} else if (currentHitEffectTime > -1) {
			// When the hit ends, hitLevel goes back to 0 and the size tweens over 0.2 seconds to
			// the size matching the current zoomLevel.
			currentHitEffectTime = -1;
			hitLevel = 0;
			switch (zoomLevel) {
			case 0:
				ZoomTo (transform.position, GameManager.minCamSize, 0.2f, false);
				break;
			case 1:
				ZoomTo (transform.position, GameManager.medCamSize, 0.2f, false);
				break;
			case 2:
				ZoomTo (transform.position, GameManager.maxCamSize, 0.2f, false);
				break;
			}
		}

		// Shaking effect
		if (currentShakeTimer > 0) {
			// The shake scales linearly with the time left. For example, power 0.5 over 0.4
			// seconds gives 0.25 at 0.2 seconds left. The offset is added to the position on each
			// frame.
			currentShakeAmount = shakeAmount * (currentShakeTimer / shakeTimer);
			Vector2 shake = Random.insideUnitCircle * currentShakeAmount;
			transform.position += (Vector3)shake;
			currentShakeTimer -= RealTime.deltaTime;
		}
	}

	public void ZoomToMin() {
		if (zoomLevel != 0) {
			ZoomTo (transform.position, GameManager.minCamSize, 0.3f, true);
			zoomLevel = 0;
		}
	}

	public void ZoomToMedium() {
		if (zoomLevel != 1) {
			ZoomTo (transform.position, GameManager.medCamSize, 0.3f, true);
			zoomLevel = 1;
		}
	}

	public void ZoomToMax() {
		if (zoomLevel != 2) {
			ZoomTo (transform.position, GameManager.maxCamSize, 0.3f, true);
			zoomLevel = 2;
		}
	}

	/// <summary>
	/// Duration zero or below sets the size directly and disables the tween so it cannot override
	/// the new size. Otherwise the tween starts from the current size. z is always kept.
	/// </summary>
	public void ZoomTo(Vector3 pos, float zoomSize, float dur = 0.5f, bool updatePos = true) {

		if (updatePos && pos != transform.position) {
			transform.position = new Vector3 (pos.x, pos.y, transform.position.z);
		}

		if (dur <= 0) {
			// Instant zoom
			twnOSize.enabled = false;
			cam.orthographicSize = zoomSize;
		} else {
			// Custom zoom
			twnOSize.from = cam.orthographicSize;
			twnOSize.to = zoomSize;
			twnOSize.duration = dur;
			twnOSize.ResetToBeginning ();
			twnOSize.PlayForward ();
		}
	}


	public void ShakeCamera(float shakePwr, float shakeDur) {
		shakeAmount = shakePwr;
		currentShakeAmount = shakeAmount;
		shakeTimer = shakeDur;
		currentShakeTimer = shakeTimer;
	}

	/// <summary>
	/// Returns true only when the renderer's whole width lies past the left edge or past the right
	/// edge of the screen. Only x is tested.
	/// </summary>
	public bool isOutsideViewport(Renderer sr) {
		var left = cam.WorldToScreenPoint (new Vector3 (sr.bounds.center.x + sr.bounds.size.x / 2, 0, 0));
		var right = cam.WorldToScreenPoint (new Vector3 (sr.bounds.center.x - sr.bounds.size.x / 2, 0, 0));
		return (left.x < 0) || (right.x > cam.pixelWidth);
	}
}

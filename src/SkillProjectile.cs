using UnityEngine;

/// <summary>
/// An AttackBox that flies: a skill's projectile or beam. The owner creates it at its hard point
/// (held, moveSpeed 0), then Launch fires it. It moves along targetDirection each frame, turning
/// toward targetObj by curveAmount degrees per second. It hits through AttackBox: its collider's
/// trigger contacts, or for a ray box (a beam) the box cast of CastRay. AttackBox ends it when its
/// lifetime runs out or when a hit hides it.
/// </summary>
public class SkillProjectile : AttackBox
{
	public float moveSpeed;
	/// <summary>Degrees per second the flight turns toward targetObj; 0 flies straight.</summary>
	public float curveAmount;
	/// <summary>Spread of a throw volley shot, in degrees off the aim (see CalcSpreadRotationShort).</summary>
	public short spreadDir;
	public Vector3 targetDirection;
	/// <summary>The owner's aim marker.</summary>
	public GameObject targetObj;
	/// <summary>Where a bomb comes down (the owner's aim when it was released).</summary>
	public Vector3 bombTarget;
	public bool isLaunched;

	protected override void Awake() {
		// A projectile never acts as a melee strike (no owner snap, no melee miss, no box doubling).
		isMelee = false;
		base.Awake();
	}

	/// <summary>
	/// v is the target position for a teleporting skill, Vector3.up for a bomb, or else the
	/// normalised aim direction. A throw turns it by its spreadDir.
	/// </summary>
	public virtual void Launch(Vector3 v) {
		if (skillData.isTeleport) {
			transform.position = new Vector3(v.x, v.y, 0);
			targetDirection = Vector3.zero;
			moveSpeed = 0;
		} else {
			v.z = 0;
			targetDirection = v.normalized;
			if (skillData.type == "throw") {
				targetDirection = Quaternion.Euler(0, 0, spreadDir) * targetDirection;
			}
			// A bomb keeps its pose; shots and beams point along their flight.
			if (skillData.type != "bomb") {
				FaceDirection();
			}
		}
		isLaunched = true;
		if (!GameManager.instance.projectiles.Contains(this)) {
			GameManager.instance.projectiles.Add(this);
		}
		Attack();
	}

	/// <summary>
	/// A random spread for one shot of a volley: whole degrees within ±spread of the aim given by
	/// forward, as a short.
	/// </summary>
	public static short CalcSpreadRotationShort(Vector3 pos, Vector3 forward, float spread) {
		return (short)Mathf.RoundToInt(Random.Range(-spread, spread));
	}

	protected override void Update() {
		base.Update();
		if (isLaunched && moveSpeed > 0) {
			Fly();
		}
	}

	protected virtual void Fly() {
		if (curveAmount > 0 && targetObj != null) {
			Vector3 toTarget = targetObj.transform.position - transform.position;
			if (toTarget.x != 0 || toTarget.y != 0) {
				float angle = Mathf.Atan2(targetDirection.y, targetDirection.x) * Mathf.Rad2Deg;
				float delta = Mathf.DeltaAngle(angle, Mathf.Atan2(toTarget.y, toTarget.x) * Mathf.Rad2Deg);
				float turn = curveAmount * Time.deltaTime;
				angle += Mathf.Clamp(delta, -turn, turn);
				targetDirection = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0);
				FaceDirection();
			}
		}
		transform.position += targetDirection * moveSpeed * Time.deltaTime;
	}

	void FaceDirection() {
		transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(targetDirection.y, targetDirection.x) * Mathf.Rad2Deg);
	}

	/// <summary>
	/// A beam: a box cast from the projectile along its direction, rayHeight × power tall and across
	/// the map, against the enemy's characters. Each character hit goes through ProcessCollision; a
	/// single-hit beam stops at its first hit.
	/// </summary>
	public override void CastRay() {
		int enemyLayer = LayerMask.NameToLayer("Char" + (owner.teamId == 0 ? 1 : 0));
		RaycastHit2D[] hits = Physics2D.BoxCastAll(transform.position, new Vector2(0.1f, skillData.rayHeight * powerMult), 0,
			targetDirection, GameManager.mapWidth, 1 << enemyLayer);
		for (int i = 0; i < hits.Length; i++) {
			ProcessCollision(hits[i].collider, hits[i].point);
			if (isHitAlready && isOnlyHitOnce) {
				break;
			}
		}
	}

	public override void ShowHitEffect(BaseCharacter bc, Vector3 hitPos = default(Vector3), bool isCrit = false, float flyMult = 1) {
		base.ShowHitEffect(bc, hitPos, isCrit, flyMult);
		if (isStopOnImpact) {
			moveSpeed = 0;
		}
	}

	/// <summary>
	/// A pooled projectile comes back held: not launched and no longer listed with its owner.
	/// </summary>
	protected override void OnDisable() {
		base.OnDisable();
		isLaunched = false;
		if (owner != null) {
			owner.myProjectiles.Remove(this);
		}
	}
}

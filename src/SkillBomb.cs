using UnityEngine;

/// <summary>
/// A bomb skill's projectile. It is launched upward and waits there; the owner's bomb-launch
/// animation event calls CastBombRay, which drops it from above its bombTarget onto the ground
/// (the owner's BombTarget marker plays the drop delay) together with its self-clones on either
/// side. A box bomb hits what it falls on; a ray bomb (no box) strikes the column rayHeight × power
/// to each side of its x when it lands. It is the owner's currentBomb while it is out.
/// </summary>
public class SkillBomb : SkillProjectile
{
	public bool isWaitingForCastRay;
	/// <summary>True for the copies a bomb drops beside itself.</summary>
	public bool isCloned;
	/// <summary>Copies dropped beside the bomb; GameManager pools that many with it.</summary>
	public int selfClones;
	/// <summary>The prefab of the copies; none means copies of the bomb itself.</summary>
	public GameObject prefabClone;
	/// <summary>Height above the ground the bomb falls from.</summary>
	public float dropHeight = 8f;
	/// <summary>Seconds from the cast to the landing.</summary>
	public float dropTime = 0.6f;
	/// <summary>Distance on x between neighbouring bombs of one cast.</summary>
	public float cloneGap = 2.5f;

	bool isDropping;

	public override void Launch(Vector3 v) {
		base.Launch(v);
		isWaitingForCastRay = !skillData.isTeleport;
		owner.currentBomb = this;
	}

	public void CastBombRay() {
		isWaitingForCastRay = false;
		transform.position = new Vector3(bombTarget.x, ConfigManager.groundY + dropHeight, 0);
		targetDirection = Vector3.down;
		moveSpeed = dropHeight / dropTime;
		isDropping = true;
		if (box != null) {
			box.enabled = true;
		}
		owner.currentBomb = this;
		if (!isCloned) {
			owner.objBombTarget.PlayAnimDropDelay(dropTime);
			// Copies alternate sides: one gap to the left, one to the right, then two gaps...
			for (int i = 0; i < selfClones; i++) {
				float offset = cloneGap * (i / 2 + 1) * (i % 2 == 0 ? -1 : 1);
				DropClone(bombTarget + Vector3.right * offset);
			}
		}
	}

	void DropClone(Vector3 target) {
		GameObject go = prefabClone != null ? PoolManager.GetObject(prefabClone) : PoolManager.GetObject("Prefabs/Effects/" + skillData.id);
		SkillBomb clone = go.GetComponent<SkillBomb>();
		clone.isCloned = true;
		clone.transform.SetParent(transform.parent);
		clone.transform.position = transform.position;
		AttackBox[] abs = clone.GetComponentsInChildren<AttackBox>();
		for (int i = 0; i < abs.Length; i++) {
			abs[i].owner = owner;
		}
		clone.skillData = skillData;
		clone.SetMult(powerMult, maxPowerMult);
		clone.damage = damage;
		clone.bombTarget = target;
		clone.isLaunched = true;
		if (!GameManager.instance.projectiles.Contains(clone)) {
			GameManager.instance.projectiles.Add(clone);
		}
		// Copies show no muzzle (none is pooled for them).
		clone.Attack(false);
		clone.CastBombRay();
	}

	protected override void Fly() {
		base.Fly();
		if (!isDropping) {
			return;
		}
		// The lifetime is held full during the fall, so it counts from the landing.
		currentAttackLifeTime = attackLifeTime;
		if (transform.position.y <= ConfigManager.groundY) {
			transform.position = new Vector3(transform.position.x, ConfigManager.groundY, 0);
			isDropping = false;
			moveSpeed = 0;
			Land();
		}
	}

	void Land() {
		if (useRayCast) {
			float r = skillData.rayHeight * powerMult;
			int enemyLayer = LayerMask.NameToLayer("Char" + (owner.teamId == 0 ? 1 : 0));
			RaycastHit2D[] hits = Physics2D.BoxCastAll(new Vector2(transform.position.x, ConfigManager.groundY + dropHeight),
				new Vector2(r * 2, 0.1f), 0, Vector2.down, dropHeight, 1 << enemyLayer);
			for (int i = 0; i < hits.Length; i++) {
				ProcessCollision(hits[i].collider, hits[i].point);
				if (isHitAlready && isOnlyHitOnce) {
					break;
				}
			}
		}
		if (!isHitAlready) {
			OnHitFloor(true, transform.position);
		}
		if (!isCloned) {
			owner.objBombTarget.Hide();
		}
	}

	protected override void OnDisable() {
		base.OnDisable();
		isWaitingForCastRay = false;
		isDropping = false;
		isCloned = false;
		if (owner != null && owner.currentBomb == this) {
			owner.currentBomb = null;
		}
	}
}

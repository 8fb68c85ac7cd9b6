/*
 * Runs one attack hitbox through its life: arm, strike, fade and deactivate, then settle what each
 * hit does. Attack() restarts the hit-delay timer and activates the object. Update moves through
 * three timers in turn: the hit delay turns the collider on and starts the lifetime, the end of
 * the lifetime calls FadeOut, and the end of the fade-out calls Disable. Trigger contacts go
 * through ProcessCollision, which handles walls and floors, enemy characters (damage, crits, mana
 * burn, life steal, class debuffs) and enemy attack boxes. ShowHitEffect then spawns the pooled
 * impact effect, shakes the camera and picks the target's reaction animation from the HitType that
 * SetMult derived, so SetMult should run before Attack.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attack box.
/// </summary>
public class AttackBox : MonoBehaviour
{
        /// <summary>
        /// Chosen by SetMult from powerMult, and raised further in Shake and ShowHitEffect; a
        /// higher type means a stronger camera shake and a heavier reaction animation.
        /// </summary>
        public enum HitType {
                Normal,
                Heavy,
                Knockdown
        }

		//DUP FROM SkillData FOR FAST ACCESS
		public AttackBoxType abType;
		/// <summary>
		/// When true, OnEnable calls Attack, so simply activating the object fires the box.
		/// </summary>
		public bool alwaysAttack;
		/// <summary>
		/// Ray-cast boxes skip the collider lookup in Awake, and Update calls CastRay on every
		/// frame of the lifetime.
		/// </summary>
		public bool useRayCast;
		/// <summary>
		/// Seconds between FadeOut and Disable; zero or less makes FadeOut disable the object at
		/// once.
		/// </summary>
		public float fadeOutTime;

		/// <summary>
		/// When true, hitting a floor, a character or a stronger enemy box calls FadeOut.
		/// </summary>
		public bool isHiddenOnImpact;
		public bool isStopOnImpact;

		/// <summary>
		/// Fraction of the damage that reaches health and is healed back to the owner; OnEnable
		/// overwrites it whenever skillData is set.
		/// </summary>
		public float vampireRate = 0;
		public float vampireChance = 1;

		/// <summary>
		/// Extra factor on critMult; OnDisable resets it to 1, so it applies only to one
		/// activation.
		/// </summary>
		public float frcCritMult = 1;
		//END DUP

		public bool addsOwnerUltiCharge = true;

        public bool isDimT = false;
        public bool isSloMoT = false;
        /// <summary>
        /// Forces every hit to crit until the object is disabled, because OnDisable clears it.
        /// </summary>
        public bool isForceCrit = false;
        /// <summary>
        /// Lets an enemy projectile that is at least as strong end this box, and lets a stronger
        /// box with isForceDestroySmaller remove it.
        /// </summary>
        public bool isDestroyedOnHitBigger = true;

		/// <summary>
		/// Used instead of prefabHit while the owner has isOnTrans set.
		/// </summary>
		public GameObject prefabHitT;

        /// <summary>
        /// Stops AutoAudio from fading out even when the attack is below full power.
        /// </summary>
        public bool isNoFadeoutAudio;

        /// <summary>
        /// Moves the hit point to the box's x and 0.5 above the target's pivot, so the effect sits
        /// on the body.
        /// </summary>
        public bool isAlwaysHitOnEnemy;
        public bool isEnableColReachGround;

        /// <summary>
        /// When false, hits still deal damage, but ShowHitEffect plays no reaction or block
        /// animation on the target.
        /// </summary>
        public bool canDisrupt = true;
		public bool isCanceledOnGotHit;

		private SkillData _skillData;
		/// <summary>
		/// The setter logs an error when the skill id differs from the GameObject name. It parses
		/// the skill type with its first letter in uppercase into AttackBoxType, so "shield"
		/// becomes Shield, and copies addsOwnerUltiCharge; a null value leaves abType unchanged.
		/// </summary>
		public SkillData skillData {
				get { return _skillData; }
				set {
						_skillData = value;
						if (_skillData != null && _skillData.id != name) {
								Debug.LogError("WRONG SKILL DATA id " + _skillData.id + " :: name " + name);
						}
						if (_skillData != null) {
								// Enum.Parse throws when the capitalised type matches no
								// AttackBoxType member.
								abType = (AttackBoxType)System.Enum.Parse (typeof(AttackBoxType), _skillData.type.ToUpperFirstLetter ());

								addsOwnerUltiCharge = skillData.addsOwnerUltiCharge;
						}
				}
		}

        /// <summary>
        /// When set, this box ends any enemy projectile whose powerMult is not higher than its own.
        /// </summary>
        public bool isForceDestroySmaller = false;
        /// <summary>
        /// Seconds after Attack before the collider turns on; zero or less turns it on inside
        /// Attack.
        /// </summary>
        public float attackHitDelay = 0.1f;
        /// <summary>
        /// Multiplied by powerMult to give the fly distance factor for knockdown animations;
        /// powerMult 3 gives about 1.
        /// </summary>
        public float knockbackFlyPowerMult = 0.3333f;

        /// <summary>
        /// Only a positive value turns on scaling of the impact effect with power; maxImpactScale
        /// is the size reached at full power.
        /// </summary>
        public float impactMultScale = 0;
        public float maxImpactScale = 2;

        public bool isScaledWithMult = true;
        /// <summary>
        /// When set, the lifetime drains at 1/powerMult speed; with powerMult 2 a 0.1 s lifetime
        /// lasts 0.2 s.
        /// </summary>
        public bool isAttackLifeTimeMultDependant = false;
        public float powerMult = 1;
        public float maxPowerMult = 1;
        public float stunTime;
        /// <summary>
        /// With this set, LateUpdate clears isHitEnabled after the first hit, and the collider is
        /// switched off on impact.
        /// </summary>
        public bool isOnlyHitOnce = true;
        public bool isHitAlready = false;
        public bool isHitEnabled = true;
        public GameObject model;
        public bool affectCharacters = true;
        public bool affectProjectiles = true;
        public bool affectFloors = true;

        public bool isMelee = true;

        /// <summary>
        /// Timers below use -1 for idle; a positive value counts down, and a value in (-1, 0] means
        /// the stage has just ended, so its transition runs once and the timer goes back to -1.
        /// </summary>
        public float attackLifeTime = 0.1f; 
        float currentAttackHitDelay = -1;
        public float currentAttackLifeTime = -1;
        protected float currentFadeOutTime = -1; 

        /// <summary>
        /// Base damage before powerMult, crit, electrified, frozen and blood-lust factors are
        /// applied.
        /// </summary>
        public float damage = -1;

		public HitType hitType = HitType.Normal;

		public GameObject prefabHit;
		public GameObject prefabMuzzle;
		public BaseCharacter owner = null;
        public Collider2D box = null;

		public GameObject goHit;
		public GameObject goMuzzle;

		private int nudgeFrames = -1;

        bool isRayCasting = false;
        /// <summary>
        /// When true, non-melee contacts with the Wall layer skip the wall handling and go on to
        /// the character and attack-box checks.
        /// </summary>
        protected bool isWallHitProtected = false;

        /// <summary>
        /// Passed to PlayAnimGetHit to pick which hit animation the target plays.
        /// </summary>
        public int animIndex = -1;

        /// <summary>
        /// The scale runs linearly from 1 at mult 1 to 2 at maxMult; with maxMult 3 and mult 2 it
        /// is 1.5. The maxPowerMult &gt; 1 check keeps the division from reaching zero. Below 2 the
        /// hit type is Normal, below 3 it is Heavy, and 3 or more is Knockdown unless the skill
        /// forbids knockdowns.
        /// </summary>
        public virtual void SetMult(float mult, float maxMult) {
                powerMult = mult;
				maxPowerMult = maxMult;
                if (maxPowerMult > 1) {
						if (isScaledWithMult) {
                                transform.localScale = Vector3.one * ((powerMult - 1) / (maxPowerMult - 1) + 1);
						}
				} else {
						if (isScaledWithMult) {
                                transform.localScale = Vector3.one;
						}
				}
                if (powerMult < 2) {
                        hitType = HitType.Normal;
                } else if (powerMult < 3) {
						hitType = HitType.Heavy;
				} else {
						if (skillData == null || skillData.canKnockdown) {
								hitType = HitType.Knockdown;
						} else {
								hitType = HitType.Heavy;
						}
                }
        }

        /// <summary>
        /// The collider starts disabled so nothing can be hit before Attack and the hit delay turn
        /// it on.
        /// </summary>
        protected virtual void Awake() {
                if (!useRayCast && box == null) {
                        box = GetComponentInChildren<Collider2D>();
                }
                if (box != null) {
                        box.enabled = false;
                }
        }

        /// <summary>
        /// Start runs once per component, so melee boxes (except the one named ABHeavyAttack)
        /// double their BoxCollider2D size once, even when pooled objects are re-enabled.
        /// </summary>
        protected virtual void Start() {
                if (isMelee && name != "ABHeavyAttack") {
                        box.GetComponent<BoxCollider2D>().size *= 2;
                }
        }

        /// <summary>
        /// isHitAlready is set by ShowHitEffect, so a single-hit box stops reacting to triggers
        /// after its first impact.
        /// </summary>
        protected virtual void LateUpdate() {
                if (isHitAlready && isOnlyHitOnce) {
                        isHitEnabled = false;
                }
        }

        private void OnDrawGizmos() {
        }

        // Update is called once per frame
        protected virtual void Update() {
                if (currentAttackHitDelay > 0) {
                        currentAttackHitDelay -= Time.deltaTime;
                } else {
                        if (currentAttackHitDelay > -1) {
                                currentAttackHitDelay = -1;
                                if (box != null) {
                                        // SkillBomb boxes keep their collider off here unless the
                                        // skill is a teleport.
                                        if (!(this is SkillBomb) || (skillData != null && skillData.isTeleport)) {
                                                box.enabled = true;
                                        }
                                }
                                // The lifetime only begins once the hit delay has ended.
                                currentAttackLifeTime = attackLifeTime;
                        }
                }
                if (currentAttackLifeTime > 0) {
                        if (isAttackLifeTimeMultDependant) {
                                currentAttackLifeTime -= Time.deltaTime / powerMult;
                        } else {
                                currentAttackLifeTime -= Time.deltaTime;
                        }
                        if (useRayCast && skillData.type != "bomb" && isHitEnabled) {
                                CastRay();
                        }
                } else {
                        if (currentAttackLifeTime > -1) {
                                currentAttackLifeTime = -1;
								// A melee box whose lifetime ends without a hit shows a miss
								// effect.
								if (!isHitAlready && isMelee) {
										GameManager.instance.ShowMissEffectAt(transform.position);
								}
                                FadeOut();
                        }
                }
                // This stage is idle until FadeOut sets a positive fade time.
                if (currentFadeOutTime > 0) {
                        currentFadeOutTime -= Time.deltaTime;
                } else {
                        if (currentFadeOutTime > -1) {
                                currentFadeOutTime = -1;
                                Disable();
                        }
                }
        }

        /// <summary>
        /// Does nothing here; ray-cast subclasses override it to find their targets each frame.
        /// </summary>
        public virtual void CastRay() {

        }

        /// <summary>
        /// The collider is turned off first, so a box fired again waits for its new delay.
        /// Activating an inactive object runs OnEnable, which resets the hit flags and vampire
        /// values.
        /// </summary>
        public virtual void Attack(bool showMuzzle = true) {
                if (twnScale == null) {
                        twnScale = gameObject.GetComponent<TweenScale>();
                }
                if (twnScale != null) {
                        twnScale.ResetToBeginning();
				twnScale.PlayForward();
                }
                if (box != null) {
                        box.enabled = false;
                }
                currentAttackHitDelay = attackHitDelay;
                gameObject.SetActive(true);
                if (box != null && currentAttackHitDelay <= 0) {
                        if (!(this is SkillBomb) || (skillData != null && skillData.isTeleport)) {
                                box.enabled = true;
                        }
                }
                // The muzzle effect comes from the pool, goes into the projectile container and is
                // cleared before it plays, so a reused emitter starts fresh.
                if (showMuzzle && prefabMuzzle != null) {
						goMuzzle = PoolManager.GetObject(prefabMuzzle, false);
						goMuzzle.transform.parent = GameManager.instance.projectileContainer;
						goMuzzle.transform.position = transform.position;
						ParticleSystem emitter = goMuzzle.GetComponent<ParticleSystem>();
						if (emitter != null) {
								emitter.Clear(true);
								emitter.Play(true);
						}
                }
                // Full-power attacks, or boxes with isNoFadeoutAudio, play their sound without
                // fading; weaker ones fade using powerMult as the fade factor.
                AutoAudio aa = gameObject.GetComponent<AutoAudio>();
                if (aa != null) {
                        if (powerMult >= maxPowerMult || isNoFadeoutAudio) {
                                aa.useFadeOut = false;
                        } else {
                                aa.useFadeOut = true;
                                aa.fadeMult = powerMult;
                        }
                }
        }

        /// <summary>
        /// The dirt effect is placed at a fixed height of -2.5. A zero hitPos counts as "not
        /// given", and the box's x is used instead.
        /// </summary>
        public virtual void ShowFloorDetail(Vector3 hitPos = default(Vector3)) {
                int groundHitMult = 2;
				ParticleSystem goGroundHit = PoolManager.GetObject("Prefabs/Effects/GroundDirtHit", false).GetComponent<ParticleSystem>();
				goGroundHit.transform.SetParent(GameManager.instance.projectileContainer);
				if (hitPos == default(Vector3)) {
						goGroundHit.transform.position = new Vector3(transform.position.x, -2.5f, 0);
				} else {
						goGroundHit.transform.position = new Vector3(hitPos.x, -2.5f, 0);
				}
				ParticleSystem[] dirtSystems = goGroundHit.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < dirtSystems.Length; i++) {
                        // powerMult is cut to a whole number before doubling; 2.7 gives 4
                        // particles per system.
                        dirtSystems[i].maxParticles = (int)powerMult * groundHitMult;
                }
        }

        protected virtual void OnTriggerEnter2D(Collider2D col) {
                if (isHitEnabled) {
                        ProcessCollision(col, hitPos: default(Vector3));
                }
        }

        /// <summary>
        /// Shows the impact, optionally the dirt detail, turns a single-hit collider off, and fades
        /// the box when it hides on impact.
        /// </summary>
        public void OnHitFloor(bool useFloorDetail = true, Vector3 hitPos = default(Vector3), bool showEffect = true) {
                        if (showEffect) {
                                ShowHitEffect(null, hitPos, false);
                        }
                        if (useFloorDetail) {
            ShowFloorDetail(hitPos);
			}
                        if (box != null && isOnlyHitOnce) {
                                box.enabled = false;
                        }
                        if (isHiddenOnImpact) {
                                FadeOut();
                        }
        }

        /// <summary>
        /// The collider goes off at once, so nothing is hit during the fade-out.
        /// </summary>
        public void FadeOut() {
                if (box != null) {
                        box.enabled = false;
                }
                if (fadeOutTime > 0) {
                        currentFadeOutTime = fadeOutTime;
                } else {
                        Disable();
                }
        }

        /// <summary>
        /// Deactivating runs OnDisable, which clears the timers and the forced-crit state.
        /// </summary>
        public void Disable() {
                gameObject.SetActive(false);
        }

        /// <summary>
        /// A null collider is handled as a ground hit without dirt detail.
        /// </summary>
        public virtual void ProcessCollision(Collider2D col, Vector3 hitPos = default(Vector3)) {
                if (col == null) {
                        OnHitFloor(false, showEffect: true, hitPos: hitPos);
                        return;
                }
                // For non-melee boxes hitting the Wall layer with affectFloors on: objects tagged
                // Floor get dirt detail, other walls get a plain impact, and bomb skills do
                // nothing. All three cases return without checking characters.
                if (!isMelee && col.gameObject.layer == LayerMask.NameToLayer("Wall")) {
                        if (!isWallHitProtected) {
                                if (affectFloors) {
                                        if (col.gameObject.tag == "Floor") {
                                                OnHitFloor(true, hitPos: hitPos);
                                        } else {
                                                if (skillData.type == "bomb") {
                                                        //wait
                                                } else {
                                                        OnHitFloor(false, hitPos: hitPos);
                                                }
                                        }
                                        return;
                                }
                        }
                }
                BaseCharacter bc = (BaseCharacter)col.GetComponent<BaseCharacter>();
                // Only enemy characters take damage; a box with affectCharacters off falls to the
                // attack-box branch.
                if (bc != null && owner.teamId != bc.teamId && affectCharacters) {
                                // Against a DARK target, a non-ELECTRIC owner that isn't on trans
                                // has a configured random chance to make the target backtrack, and
                                // the whole hit is then cancelled.
                                if (!owner.isOnTrans && bc.heroClass == HeroClass.DARK && owner.heroClass != HeroClass.ELECTRIC && bc.currentBacktrackCooldown <= 0 && ConfigManager.CONFIG_Game["darkBacktrackRate"].ToFloat() >= UnityEngine.Random.value) {
                                        bc.Backtrack(true);
                                        return;
                                }
                                if (abType == AttackBoxType.Shield) {
                                        if (bc.isKnockdownFlying)
                                                return; //dont
                                }
                                if (isAlwaysHitOnEnemy) {
                                        hitPos.y = bc.transform.position.y + 0.5f;
                                        hitPos.x = transform.position.x;
                                }
                                // Melee hits miss when the target is changing height or stands on
                                // a different height level than the owner.
                                if (isMelee) {
                                        if (bc.isChangingHeight || bc.heightLevel != owner.heightLevel) {
                                                //MISS
                                                return;
                                        }
                                }
                                // Only the "burnMana" key in the owner's melee config has an
                                // effect. With rate 0.1, maxMana 100 and powerMult 2 against an
                                // electrified owner, burnAmt is -40. FIRE targets are immune.
                                // FadeMP gets the ratio from before the burn.
                                if (isMelee && ConfigManager.CONFIG_SKILLS["melee"].ContainsKey(owner.name)) {
                                        for (int i = 0; i < ConfigManager.CONFIG_SKILLS["melee"][owner.name].Count; i++) {
                                                string key = ConfigManager.CONFIG_SKILLS["melee"][owner.name].GetKeyByIndex(i);
                                                switch (key) {
                                                case "burnMana":
                                                    if (bc.heroClass != HeroClass.FIRE) {
                                                        bc.hud.FadeMP(bc.mana / bc.maxMana);
                                                        float burnAmt = -ConfigManager.CONFIG_SKILLS["melee"][owner.name][key].ToFloat() * bc.maxMana * powerMult * (owner.isElectrified ? 2 : 1);
                                                        bc.AddMana(burnAmt);
                                                        GameManager.instance.ShowManaBurnEffectAt(bc.transform.position, Mathf.CeilToInt(burnAmt));
                                                    }
                                                    break;
                                                }
                                        }
                                }
                                // Skill-level mana burn uses the same formula and the same FIRE
                                // exemption as the melee config entry.
                                if (skillData != null && skillData.burnMana > 0) {
                                    if (bc.heroClass != HeroClass.FIRE) {
                                        bc.hud.FadeMP(bc.mana / bc.maxMana);
                                        float burnAmt = -skillData.burnMana * bc.maxMana * powerMult * (owner.isElectrified ? 2 : 1);
                                        bc.AddMana(burnAmt);
                                        GameManager.instance.ShowManaBurnEffectAt(bc.transform.position, Mathf.CeilToInt(burnAmt));
                                    }
                                }
                                float bloodLustMult = 1f;
                                // Blood lust raises throw damage by half and, through
                                // bloodLustMult > 1, also forces a crit below.
                                if (owner.isBloodLust && skillData != null && skillData.type == "throw") {
                                        bloodLustMult = 1.5f;
                                }
                                bool isCrit = false;
                                float critMult = 1;
                                if (owner != null && !bc.isBiohazard) {
										if (owner.bcEnemy.heroClass != HeroClass.ICE || owner.heroClass != HeroClass.FIRE) { //ice and fire no more reflecting crit
										        // Owner or skill flags force a crit. Otherwise the
										        // critRate roll happens only if the target isn't
										        // blocking, the hit is Knockdown, or it is Heavy
										        // while the owner isn't raging and the target can't
										        // block heavy hits.
										        if (owner.isKeen || bloodLustMult > 1 || (isMelee && owner.isKeenMelee) || isForceCrit || (skillData != null && (skillData.forceCrit || (bc.isKnockdown && skillData.knockdownCrit)) || ((!bc.isBlocking || hitType == HitType.Knockdown || hitType == HitType.Heavy && (!owner.isRage && !bc.canBlockHeavy)) && owner.critRate >= UnityEngine.Random.value))) {
										                isCrit = true;
										                // With owner.critMult 1.5 on a keen melee hit,
										                // critMult is 3.75; a critPowerAdd debuff of 0.2
										                // lifts it by a fifth, to 4.5.
										                critMult = owner.critMult * (isMelee && owner.isKeenMelee ? 2.5f : 1) * frcCritMult;
										                if (bc.currentDebuffDur > 0 && bc.debuffData.ContainsKey("critPowerAdd")) {
										                        critMult += critMult * bc.debuffData["critPowerAdd"].ToFloat();
										                }
										                owner.totalCrits++;
										                owner.totalCritMult += critMult;
										                if (isMelee && owner.isKeenMelee) {
										                        CameraFollow.instance.Dim(true, 0.2f);
										                }
										        } 
										}
								}
                                // Example: damage 10, powerMult 2, crit 1.5 on a frozen target
                                // gives 10 × 2 × 1.5 × 2 = 60; electrified owners halve non-melee
                                // damage.
                                float initDamage = damage * powerMult * (isCrit ? critMult : 1) * ((owner.isElectrified && !isMelee) ? 0.5f : 1) * (bc.curFrozenDur > 0 ? 2 : 1) * bloodLustMult;
                                // TakeHit returns the amount that reached health, which drives
                                // life steal and hitLand below.
                                float damageToHealth = bc.TakeHit(initDamage, this, (hitPos == default(Vector3)) ? transform.position : hitPos);

								//vampire effect
								if (bc.heroClass != HeroClass.DARK && vampireRate > 0 && UnityEngine.Random.value <= vampireChance) {
										// 50 health damage at rate 0.2 heals the owner by 10; DARK
										// targets never feed life steal.
										float vamp = damageToHealth * vampireRate;
										owner.AddHealth(vamp);
										GameManager.instance.ShowHealingEffectAt(owner.transform.position, Mathf.CeilToInt(vamp));
										HolmingProjectile go = PoolManager.GetObject("Prefabs/Effects/VampireEffect", false).GetComponent<HolmingProjectile>();
										go.transform.position = transform.position;

										go.StartFlying(owner.transform);

									// A life-steal hit can also clear an active Toxic debuff on
									// the owner, by a configured chance.
									if (owner.currentDebuffType == "Toxic" && Random.value <= ConfigManager.CONFIG_Game["bloodPurifyRate"].ToFloat() && owner.currentDebuffDur > 0) {
											owner.currentDebuffDur = 0;
											GameManager.instance.ShowMessageEffectAt(owner.transform.position, "PURGED", default(Color), -1, default(Color), 1);
									}
								}
                                
                                // A melee hit snaps the owner to its approach position and makes
                                // that its dash target too.
                                if (isMelee && !owner.bcEnemy.isChangingHeight) {
                                    owner.transform.position = owner.GetMeleeApproachPos();
                                    owner.targetDashPos = owner.transform.position;
                                }
								
                                // The owner's character type indexes the configured class debuff
                                // list; an empty entry or an unknown debuff skips this step.
                                int charType = ConfigManager.CONFIG_CHARACTERS[owner.name]["type"].ToInt();
                                string classDebuff = ConfigManager.CONFIG_Game["classDebuffs"][charType].ToString();
                                if (!string.IsNullOrEmpty(classDebuff) && ConfigManager.CONFIG_SKILLS["debuff"].ContainsKey(classDebuff)) {
                                        LitJson.JsonData debuffSkillData = ConfigManager.CONFIG_SKILLS["debuff"][classDebuff];
                                        // Melee always applies level 1 and shields apply maxLevel;
                                        // other boxes use whole-number powerMult times maxLevel/3
                                        // (integer division, clamped to 1..maxLevel), so maxLevel
                                        // 9 with powerMult 2.5 gives 2 × 3 = 6. Without maxLevel
                                        // the level stays 1.
                                        int debuffLevel = 1;
                                        if (debuffSkillData.ContainsKey("maxLevel")) {
                                                int maxLevel = debuffSkillData["maxLevel"].ToInt();
                                                if (isMelee) {
                                                        debuffLevel = 1;
                                                } else {
                                                        if (abType == AttackBoxType.Shield) {
                                                                debuffLevel = maxLevel;
                                                        } else {
                                                                debuffLevel = (int)powerMult * Mathf.Clamp(maxLevel / 3, 1, maxLevel);
                                                        }
                                                }
                                        }
                                        float chanceRate = debuffSkillData["chanceRate"].ToFloat();
                                        // While on trans, ethereal melee or sub-zero owners set
                                        // the chance to 1, and the roll below doubles it again;
                                        // shields always apply the debuff.
                                        if (owner.isOnTrans)
                                        {
                                            if (isMelee && owner.isEthereal)
                                                chanceRate = 1.0f;
                                            if (owner.isSubZero)
                                                chanceRate = 1.0f;
                                        }
                                        if (debuffLevel >= 0) {
                                                if (chanceRate * (owner.isOnTrans ? 2 : 1) >= UnityEngine.Random.value || abType == AttackBoxType.Shield) {
                                                        bc.SetDebuff(debuffLevel, classDebuff, this);
                                                }
                                        }
                                }
                                // hitLand comes before ShowHitEffect, and the knockdown fly factor
                                // is powerMult times knockbackFlyPowerMult.
                                owner.hitLand(bc, damageToHealth, this);
                                ShowHitEffect(bc, hitPos, isCrit,  powerMult * knockbackFlyPowerMult);

                                if (box != null && isOnlyHitOnce) {
                                        box.enabled = false;
                                }
                                if (isHiddenOnImpact) {
                                        FadeOut();
                                }
                } else {
                        // Only non-melee boxes react to enemy boxes, and only to projectiles or to
                        // melee boxes above power 1.
                        AttackBox ab = col.GetComponent<AttackBox>();
                        if (ab != null) {
                                if (ab.owner.teamId != owner.teamId && !isMelee) {
										//reentrant prevention: (runs looped at least once when it counters)
										if (!ab.isMelee || ab.powerMult > 1) { //yeah its a projectile or strong attack
												if (affectProjectiles) {
														// This box ends the other box when it forces the
														// smaller one out and the other is no stronger.
														if (isForceDestroySmaller && ab.isDestroyedOnHitBigger && ab.powerMult <= powerMult) { //deadlock prevention
																ab.ShowHitEffect(null, hitPos, false);
																ab.FadeOut();
														}
														// The other box is at least as strong, so this one
														// shows its impact and may fade; with equal power
														// both sides can end. When the other belongs to a
														// "Sonic Blast" parent, the owner's enemy gets a
														// shield block and, if configured, mana scaled by
														// this box's damage and power.
														if (isDestroyedOnHitBigger && ab.powerMult >= powerMult) {
																if (ab.transform.parent.name.Contains("Sonic Blast")) {
														                        owner.bcEnemy.totalShieldBlocks++;
																        if (ConfigManager.CONFIG_SKILLS["small"][ab.skillData.id].ContainsKey("damageToMana")) {
																		owner.bcEnemy.AddMana(ConfigManager.CONFIG_SKILLS["small"][ab.skillData.id]["damageToMana"].ToFloat() * damage * powerMult);																
																	}  
																}
																ShowHitEffect(null, hitPos, false);
																if (isHiddenOnImpact) {
                                                                        FadeOut();
                                                                }
														}
										        }
                                        }
                                }
                        }
                }
        }

    /// <summary>
    /// Boxes more than half the camera width from the camera's x cause no shake. A crit or a raging
    /// owner raises a Normal shake to Heavy.
    /// </summary>
    public void Shake(bool isCrit = false) {
        float nearestCharDist = CameraFollow.instance.GetCamWidth() / 2;
        if (Mathf.Abs(transform.position.x - CameraFollow.instance.transform.position.x) > nearestCharDist)
            return;

        HitType c_hitType = hitType;
        if (c_hitType == HitType.Normal) {
            if (isCrit || owner.isRage) {
                c_hitType = HitType.Heavy;
            }
        }
        
        switch (c_hitType) {
        case HitType.Normal:
            CameraFollow.instance.ShakeCamera(0.1f, 0.05f); 
            break;
        case HitType.Heavy:
            CameraFollow.instance.ShakeCamera(0.35f, 0.15f); 
            break;
        case HitType.Knockdown:
            CameraFollow.instance.ShakeCamera(0.7f, 0.3f); 
            break;
        default: break;
        }
    }

    /// <summary>
    /// Sets isHitAlready, which LateUpdate uses to end single-hit boxes. The effect is moved by the
    /// Explosion offset scaled by powerMult and kept at or above groundY.
    /// </summary>
    public virtual void ShowHitEffect(BaseCharacter bc, Vector3 hitPos = default(Vector3), bool isCrit = false, float flyMult = 1) {
        isHitAlready = true;
        if (prefabHit != null) {
            goHit = PoolManager.GetObject((owner.isOnTrans && prefabHitT != null) ? prefabHitT : prefabHit, false);
            goHit.transform.parent = GameManager.instance.projectileContainer;

            if (hitPos == default(Vector3)) {
                        hitPos = transform.position;
            }

            Explosion exp = goHit.GetComponent<Explosion>();
            if (exp != null) {
                exp.atkBox = this;
                exp.EnableLines();
                hitPos += exp.hitOffset * powerMult;
            }

			if (hitPos.y < ConfigManager.groundY) {
					hitPos.y = ConfigManager.groundY;
			}
			goHit.transform.position = hitPos;

			if (impactMultScale > 0 && maxPowerMult > 1) {
					// With maxImpactScale 2, powerMult 2 and maxPowerMult 3 the effect scale is 1
					// × 1/2 + 1 = 1.5, reaching maxImpactScale at full power.
					goHit.transform.localScale = Vector3.one * ((maxImpactScale - 1) * (powerMult - 1) / (maxPowerMult - 1) + 1);
			} else {
					goHit.transform.localScale = Vector3.one;
			}

			if (isCrit) {
				GameManager.instance.ShowCritEffectAt(hitPos);
			}
        }
        Shake(isCrit);

		HitType c_hitType = hitType;
		// Raging melee hits react as Heavy; a dead target always plays the knockdown, and
		// knockdown-immune targets drop to Heavy.
		if (owner.isRage && isMelee && c_hitType == HitType.Normal) {
				c_hitType = HitType.Heavy;
		}
		if (bc != null) {
				if (bc.isDead) {
						c_hitType = HitType.Knockdown;
				} else if (bc.isKnockdownImmune && c_hitType == HitType.Knockdown) {
						c_hitType = HitType.Heavy;
				}

				if (canDisrupt) {
						switch (c_hitType) {
						case HitType.Normal:
						    // Blocking targets play the block animation unless the owner is keen,
						    // is a keen melee attacker, or is blood-lusting with a throw.
						    if (!bc.isBlocking || (owner != null && (owner.isKeen || isMelee && owner.isKeenMelee || (owner.isBloodLust && skillData != null && skillData.type == "throw")))) {
						            bc.PlayAnimGetHit(animIndex);
						    } else {
						            bc.PlayAnimBlock();
						    }
						    break;
						case HitType.Heavy:
						    // A target already knocked down plays only the normal get-hit
						    // animation for a Heavy hit.
						    if (!bc.isKnockdown) {
						            if (owner.isRage || (!bc.isBlocking || !bc.canBlockHeavy) || (owner != null && (owner.isKeen || isMelee && owner.isKeenMelee))) {
						                    bc.PlayAnimGetHitHeavy();
						            } else {
						                    bc.PlayAnimBlock();
						            }
						    } else {
						            bc.PlayAnimGetHit(animIndex);
						    }
						    break;
						case HitType.Knockdown:
						    // The direction flag is whether the target's own enemy stands to its
						    // right.
						    bc.PlayAnimGetHitKnockdown(bc.bcEnemy.transform.position.x > bc.transform.position.x, flyMult);
						    break;
						default:
						    break;
						}
				}
		}

    }

    /// <summary>
    /// Hit flags reset on every activation. Life steal uses the skill's on-trans values while the
    /// owner is on trans and they exist, then the BLOOD class config values, then the skill's
    /// normal values.
    /// </summary>
    protected virtual void OnEnable() {
        isHitEnabled = true;
        isHitAlready = false;
                if (_skillData != null) {
						if (_skillData.vampireRateT > 0 && owner.isOnTrans) {
								vampireRate = _skillData.vampireRateT;
								vampireChance = _skillData.vampireChanceT;
						} else if (owner.heroClass == HeroClass.BLOOD) {
								vampireRate = ConfigManager.bloodVampireRate;
								vampireChance = ConfigManager.bloodVampireChance;
						} else {
								vampireRate = _skillData.vampireRate;
								vampireChance = _skillData.vampireChance;
						}
                }

        if (alwaysAttack) {
            Attack();
        }
    }

    /// <summary>
    /// Timers reset so a re-enabled box doesn't pick up a stage it left unfinished; the forced-crit
    /// settings last only one activation.
    /// </summary>
    protected virtual void OnDisable() {
        currentAttackLifeTime = -1;
        currentAttackHitDelay = -1;
		isForceCrit = false;
		frcCritMult = 1;
    }

	/// <summary>
	/// Found lazily on the first Attack; Attack restarts it from the beginning each time.
	/// </summary>
	public TweenScale twnScale;
	private static Dictionary<string, int> ann;
}

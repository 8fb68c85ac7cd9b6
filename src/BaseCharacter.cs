/*
 * Runs one fighter in a two-character side-view duel. It covers movement along x and between three
 * fixed height lanes, dashes, melee and heavy attacks, charged skills, block and shield, debuffs,
 * a timed transformation and knockdown flight. It also keeps health, mana and ultimate charge,
 * with the HUD bars that mirror them. Each character keeps its opponent in bcEnemy and reads that
 * opponent's position, lane, class and flags all through its logic, so both sides must be linked
 * before Update runs. Awake wires components and animation-event callbacks, LoadStats derives
 * stats from config and save data, Spawn resets per-round state, and Update ticks every timer and
 * moves the body toward targetDashPos. Many timers use -1 for idle and a positive value while
 * counting down; on the first frame at or below zero, a one-time finishing step runs and the timer
 * goes back to -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using Lean.Touch;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// The virtual members (Awake, Start, Update, TeleportTo, DashTo, Attack, TakeHit, Spawn, Die,
/// LoadStats, hitLand, UseSkillFocus, isBusyPlayingAnim, Run) are the points where a derived class
/// can replace behaviour. Most state gates test the Animator's current clip name, so renaming a
/// clip in an animator controller changes which actions are allowed.
/// </summary>
public class BaseCharacter : MonoBehaviour
{
    /// <summary>
    /// The values are given explicitly, so BIG is 1 and MEDIUM is 2 even though MEDIUM is declared
    /// last; anything that stores or compares these as integers depends on these numbers, not on
    /// the declaration order.
    /// </summary>
    public enum SuperBarSlotNames { SMALL = 0, BIG = 1, MEDIUM = 2 }

    /// <summary>
    /// Clip-name groups are tested with In() against currentClipName. Being in idleClipNames is
    /// what isIdle, isBlocking and isControlBlocked treat as free to act, and what Update's idle
    /// branch uses to cancel stray charges and turn toward the enemy.
    /// </summary>
    public static string[] idleClipNames = new string[]{"IdleStay","IdleFly"};
    /// <summary>
    /// Five entries, the same count as the HitIndex values 0 to 4 that PlayAnimGetHit picks at
    /// random. TeleportTo, UseHeavyAttack and isReadyToChangeSkill accept these clips as
    /// interruptible, just like idle.
    /// </summary>
    public static string[] lightHitClipNames = new string[]{"GetHit0","GetHit1","GetHit2","GetHit3","GetHit4"};
    /// <summary>
    /// isControlBlocked(true) returns false while one of these clips plays, which lets DashTo and
    /// ToZone redirect a dash that is already running.
    /// </summary>
    public static string[] dashClipNames = new string[]{"DashForward","DashBackward","DashUp","DashDown"};
    /// <summary>
    /// Normal and transformed melee clips. Attack refuses to start a new swing while either set
    /// plays, and Update will not end a transformation in the middle of one.
    /// </summary>
    public static string[] clipNames_Attack = new string[]{"Attack","Attack1","Attack2","Attack3"};
    public static string[] clipNames_AttackT= new string[]{"AttackT","AttackT1","AttackT2","AttackT3"};
    /// <summary>
    /// While flying, any of these clips (or an active charge or release) sets Animator layer 1
    /// weight to 0.6 in Update; otherwise the weight is 0.
    /// </summary>
    public static string[] lowerClipNames = new string[]
    {
        "IdleStay","IdleFly",
        "KiBlast_fireL","KiBlast_fireR","KiBlast_charge",
        "SpiritBomb_fire","SpiritBomb_charge",
        "Kame_fire_pre","Kame_fire_channel","Kame_charge",
        "PowerUp_channel","PowerUp_pre"
    };

    /// <summary>
    /// Multiplier applied by AddUltiCharge to every ultimate-charge gain, from focusing and from
    /// taking or landing hits.
    /// </summary>
    public float ultiChargeAddRate = 1;
    /// <summary>
    /// Base horizontal speed for knockdown flight. The knockdownFlySpeed property raises it with
    /// the character's height when the knockdown starts.
    /// </summary>
    private const float _knockdownFlySpeed = 10;

    /// <summary>
    /// When true, TakeHit sets the damage to 0 before any other modifier, so blocking, boosters and
    /// score all work on zero.
    /// </summary>
    public bool isImmortal;
    
    /// <summary>
    /// While carried, control is blocked (isControllerBlocked, isControlBlocked), damage-over-time
    /// ticks are skipped, the body push-apart in ProcessTriggerEnter is skipped, and
    /// Backtrack(false) leaves the hit box disabled.
    /// </summary>
    public bool isCarried;
    /// <summary>
    /// Chooses where throw-type charge effects mount in SetMediumChargeGroup: 0 left hand, 1 right
    /// hand, 2 both hands, 3 belly front. Any other value creates no throw charge effect.
    /// </summary>
    public int kiBlastHand = 2;
    /// <summary>
    /// When 0 or more, forces this hand index for every throw in _ReleaseMedium and onFire. At -1
    /// the throws alternate between index 0 and 1 through lastHandIndex.
    /// </summary>
    public int singleThrowHand = -1;

    /// <summary>
    /// When true, starting focus doubles the startSize of every aliveParticles entry and
    /// StopUsingFocus restores the sizes saved in oriAliveParticleSize.
    /// </summary>
    public bool focusAliveParticles = true;
    public ParticleSystem[] aliveParticles;
    /// <summary>
    /// Filled by Spawn at the same indices as aliveParticles, so the two arrays must stay the same
    /// length.
    /// </summary>
    private float[] oriAliveParticleSize;

    /// <summary>
    /// One flag per skill slot 0 to 2. While isOnTrans is set, a flagged slot resolves to the skill
    /// id with " T" appended (GetSkillIdAt, EquipSmallSkill).
    /// </summary>
    public bool[] transSkillSlots = new bool[3];

    /// <summary>
    /// Backing value for ultiCharge, kept in 0..1 by the property. DoTransformation writes it
    /// directly to 0, which skips the HUD update and the ready-effect check in the setter.
    /// </summary>
    public float _ultiCharge = 0;
    public float ultiCharge
    {
        get { return _ultiCharge; }
        set{
            // Captured before clamping, so the ready glow fires only on the set that first reaches
            // 1, not on every later set while the bar is already full.
            bool chargedAlready = _ultiCharge >= 1;
            // Out-of-range input is clamped: setting 1.3 stores 1 and setting -0.2 stores 0.
            _ultiCharge = Mathf.Clamp(value,0,1);
            hud.progUltimate.progress = _ultiCharge;

            if (_ultiCharge >= 1 && !chargedAlready)
            {
                hud.effectUltiReady.gameObject.SetActive(true);
                hud.effectUltiReady.fillAmount = 1;
                hud.UGlow();
            }
        }
    }
    /// <summary>
    /// Set in LoadStats from the character's config entry. Class checks elsewhere include: TOXIC
    /// ignores Cold and cannot freeze; FIRE hit by an ELECTRIC enemy skips stun and hit reactions;
    /// DARK records positions for Backtrack.
    /// </summary>
    public HeroClass heroClass;
    /// <summary>
    /// Parent of the character model.
    /// </summary>
    public Transform modelContainer;

    /// <summary>
    /// Aim tuning values. When isBeamAimFromCharge is true, the kame aim laser in Update starts at
    /// the first charge effect instead of the current hard point.
    /// </summary>
    public float flyBeamModelOffset = 0;
    public bool isBeamAimFromCharge = false;

    #region // TRANSFORMATION
    [Header(">> TRANSFORMATION")]
    public Transform bodyParticleContainer;
    public ParticleSystem effectDebuff;
    private Vector3 oriTransMeshScale;

    /// <summary>
    /// DoTransformation shows transMesh and hides oriMesh. On return to normal it only re-enables
    /// oriMesh; transMesh is hidden later by OnFinishTwnScaleTransMesh.
    /// </summary>
    public GameObject transMesh;
    public GameObject oriMesh;

    /// <summary>
    /// When true, Update does not count currentTransDur down, so the transformation lasts until
    /// something else sets the timer.
    /// </summary>
    public bool isTransForever;
    
    /// <summary>
    /// Transformation effect flags. DoTransformation sets and clears them from the character's
    /// transformEffects config keys, and charging, stun, block, debuff and damage code reads them.
    /// </summary>
    public bool isRage;
    public bool isBiohazard;
    public bool isDragonborn;
    public bool isKeen;
    public bool isKeenMelee;
    public bool isKnockdownImmune;
    public bool isEthereal;
    public bool isSubZero;
    public bool isElectrified;
    public bool isBloodLust;

    /// <summary>
    /// Required for DoTransformation to do anything and for any ultimate-charge gain. LoadStats
    /// sets it from the save data for the player and from game mode and power rating for the AI.
    /// </summary>
    public bool isTransUnlocked;
    
    /// <summary>
    /// attackSlashesT holds pooled slash objects, one per child of attackSlashesTContainer, built
    /// by InitAttackSlashesT and shown by onAttack at the index of the melee frame.
    /// </summary>
    public ParticleSystem slashT_particle;
    public GameObject[] attackSlashesT;
    public Transform attackSlashesTContainer;
    public GameObject prefabTransMeleeSlash;

    /// <summary>
    /// oriMat and transMat are swapped onto every meshRenderers entry by Backtrack and
    /// DoTransformation. Nothing is swapped when transMat is null.
    /// </summary>
    public Material oriMat;
    public Material transMat;
    public ParticleSystem effectTransBuff;
    /// <summary>
    /// Shader animators and fades that DoTransformation resets and restarts when entering or
    /// leaving the transformation.
    /// </summary>
    public UVTextureAnimator[] transMatAnims;
    public FadeInOutShaderFloat[] transMatFades;
    public FadeInOutShaderColor[] transMatColorFades;
    public SkinnedMeshRenderer[] meshRenderers;
    #endregion

    private float resetRotSpeed = 360;

    [Space(20)]
    public bool isFemale = false;

    /// <summary>
    /// Projectiles this character created through CreateSkillMediumProjectile. TakeHit deactivates
    /// those flagged isCanceledOnGotHit.
    /// </summary>
    public List<SkillProjectile> myProjectiles;

    #region // Enemy AI Reactions
    /// <summary>
    /// Created on first use in TrackMedium as a small trigger circle on layer "Targ"+teamId. It
    /// follows oriFirePos and becomes the projectile's targetObj; OnDisable destroys it.
    /// </summary>
    public GameObject aimTargetObj;
    /// <summary>
    /// When true, ToZone, DashTo, Attack, focus, charging, sonic blast and heavy attack skip most
    /// of their state and permission checks, and a queued attack fires at dash end whatever the
    /// distance.
    /// </summary>
    public bool hasMultiExcuse = false;
    /// <summary>
    /// Horizontal distance within which a queued attack fires when a dash ends, and within which
    /// Attack lifts a knocked-down enemy back to standing.
    /// </summary>
    private float meleeReach = 2;
    #endregion

    #region // BOMB RELATED
    /// <summary>
    /// The bomb whose ray OnAnimLaunchBombFinish casts when the launch animation event arrives.
    /// Spawn clears it.
    /// </summary>
    public SkillProjectile currentBomb;
    #endregion

    /// <summary>
    /// Collider of the last sonic-blast attack box that affects characters, saved in
    /// UseSkillSonicBlast.
    /// </summary>
    public Collider2D abShieldChar;
    public float spawnX;

    /// <summary>
    /// A non-zero value overrides the final x of every range-limited DashTo, so 0 means no anchor.
    /// </summary>
    public float anchorX;
    public float minDashRangeOverride;

    /// <summary>
    /// acChargeUp is played by StartChargingMedium; the returned source is stored in asChargeUp so
    /// release and cancel can fade it out.
    /// </summary>
    public AudioClip acChargeUp;
    public AudioSource asChargeUp;
    /// <summary>
    /// Used as the ultimate bar tint (at 85%) in Spawn and as the title outline colour when
    /// transforming.
    /// </summary>
    public Color mainColor;
    /// <summary>
    /// Added upward to the standing hit-box offset while flying (isFlying setter).
    /// </summary>
    public float flyHitBoxOffset;
    /// <summary>
    /// Callbacks: onKnockdownRecover fires when the recovery timer ends, onDashFinish when a dash
    /// reaches its target, onGettingAttacked in every TakeHit, and onTriggerAttack in Attack. Spawn
    /// clears onTriggerAttack and onDashFinish only.
    /// </summary>
    public EventOnKnockdownRecover onKnockdownRecover;
    public delegate void EventOnKnockdownRecover();
    public OnDashFinish onDashFinish;
    public delegate void OnDashFinish();
    public OnGettingAttacked onGettingAttacked;
    public delegate void OnGettingAttacked();
    public OnTriggerAttack onTriggerAttack;
    public delegate void OnTriggerAttack();
    /// <summary>
    /// Start point of the throw aim laser drawn in Update while charging.
    /// </summary>
    public Transform scatterAimRot;

    public ParticleSystem effectFocus;
    public ParticleSystem effectDash;
    public ParticleSystem effectMiniShield;
    public AttackBox ultiAB;
    /// <summary>
    /// Hover tween on the animator object, fetched in Awake. It plays while flying, is disabled on
    /// landing and while frozen, and is re-enabled when the freeze ends in flight.
    /// </summary>
    public TweenPosition twnFly;
    /// <summary>
    /// Ground marker for bomb skills. The bombTarget setter moves it along x only while it is
    /// tracking.
    /// </summary>
    public BombTarget objBombTarget;
    public ParticleSystem[] effectFly;

    /// <summary>
    /// Heavy-attack hit box. UseHeavyAttack activates it, StopHeavyAttack hides it, and LoadStats
    /// sets its damage to three times baseDamage.
    /// </summary>
    public AttackBox abHeavyAttack;
    /// <summary>
    /// Glasses tweens found in Awake under the face sprite. PlayAnimWin plays them, which requires
    /// a face sprite with a "Glasses" child.
    /// </summary>
    private TweenAlpha twnAlpha_Glasses;
    private TweenPosition twnPos_Glasses;
    public SpriteRenderer bodySprite_Glasses;

    /// <summary>
    /// Local positions the mini-shield effect moves to when isFlying changes.
    /// </summary>
    public Transform posMiniShieldStand;
    public Transform posMiniShieldFly;

    /// <summary>
    /// Templates only. Their offset and size are copied into hitBox when standing, flying or
    /// knocked down.
    /// </summary>
    public BoxCollider2D hitBoxStand;
    public BoxCollider2D hitBoxKnockdown;
    public float kameAngleOffset;
    public float kameAngleOffsetFly;
    public float kiblastAngleOffset;
    public float critRate = 0;
    public ParticleSystem effect_preMiniKame;

    /// <summary>
    /// Attachment points for charge effects (SetMediumChargeGroup) and for the throw hard point in
    /// onFire.
    /// </summary>
    public Transform mount_handLeft;
    public Transform mount_handRight;
    public Transform mount_bellyFront;
    public Transform mount_bellyBack;
    public Transform mount_headOver;

    /// <summary>
    /// Charge effects for the equipped skill, rebuilt by SetMediumChargeGroup on every equip.
    /// Starting and stopping a charge iterates over this list.
    /// </summary>
    public List<MediumCharge> mediumCharge;

    /// <summary>
    /// Found in Awake as the child named "SpriteFace". SetFaceSprite shows it, and Update hides it
    /// while idle unless it is locked or focus is active.
    /// </summary>
    public SpriteRenderer bodySprite_Face;
    /// <summary>
    /// After Start runs, this points to an inserted holder transform above the original animated
    /// bone, so rotations written here add to the animation instead of being overwritten by it.
    /// </summary>
    public Transform bone_hip;
    /// <summary>
    /// Stores the hip's world rotation. UpdateHipRelation copies it every frame, and SetHipRotation
    /// writes it back during release and finishing time.
    /// </summary>
    public Transform rot_BoneHip;

    /// <summary>
    /// Remaining seconds per skill id. Spawn creates it again; before that it is null,
    /// CheckSkillCoolingDown reports no cooldown and AddSkillCooldown ignores the call.
    /// </summary>
    public Dictionary<string, float> skillsCooldown;
    /// <summary>
    /// Permission flags checked by DashTo, ToZone, focus, charging, heavy attack and sonic blast
    /// when hasMultiExcuse is false. canMoveY0..2 allow each lane separately, and SelectedSkillSlot
    /// refuses a slot whose canSkill flag is false.
    /// </summary>
    public bool canMove = true;
    public bool canMoveX = true;
    public bool canMoveY = true;
    public bool canMoveY0 = true;
    public bool canMoveY1 = true;
    public bool canMoveY2 = true;
    public bool canFocus = true;
    public bool canShield = true;
    public bool canHeavy = true;
    public bool canSkill0 = true;
    public bool canSkill1 = true;
    public bool canSkill2 = true;
    public bool canMoveFree = true;

    /// <summary>
    /// Saved in Awake and restored by EquipSmallSkill whenever a bomb skill is equipped.
    /// </summary>
    private Vector3 oriAnimChargeContainerPos;
    /// <summary>
    /// Copied into currentAttackRestTime on each melee hit frame; Attack refuses while that timer
    /// is positive.
    /// </summary>
    public float meleeRestTime;
    /// <summary>
    /// Copied into every attack box's stunTime by LoadStats.
    /// </summary>
    public float hitStunTime;
    /// <summary>
    /// isStunned is true while this is positive. SetStun only ever raises it, and Update counts it
    /// down.
    /// </summary>
    public float currentStunTime = -1;

    public float voicePitch = 1;
    /// <summary>
    /// Final multiplier on incoming damage in TakeHit, before blocking.
    /// </summary>
    public float damageTakenMult = 1;
    public float critMult = 1;

    public ParticleSystem blood;

    /// <summary>
    /// Config record for the current debuff type. Its keys drive damage over time in Update, the
    /// blockHealing check in health, and the fear, frozen and Cold slow rolls in SetDebuff.
    /// </summary>
    public JsonData debuffData;
    /// <summary>
    /// Full durations used as the denominators of the HUD debuff bar.
    /// </summary>
    public float maxFearDur;
    public float maxFrozenDur;
    public float maxDebuffDur;
    public string currentDebuffType;

    /// <summary>
    /// Multiplies animator speed in ApplyAnimSpeed. Cold lowers it and debuff expiry resets it to
    /// 1.
    /// </summary>
    public float animDebuffRate = 1;
    /// <summary>
    /// Last base speed requested. ApplyAnimSpeed(-1) reuses it so debuff changes keep any
    /// transformation speed-up.
    /// </summary>
    private float curAnimSpeed = 1;

    /// <summary>
    /// Sentinel timers: -1 means inactive and a positive value means seconds left. Their property
    /// setters also refresh the HUD.
    /// </summary>
    private float _curFearDur = -1;
    private float _curFrozenDur = -1;
    private float _currentDebuffDur = -1;
    /// <summary>
    /// SetDebuff refuses any level below this value. It resets to 0 when the debuff runs out, so
    /// any level is accepted after that.
    /// </summary>
    public int currentDebuffLevel = -1;
    private ParticleSystem effectFear;
    private ParticleSystem effectFrozen;
    /// <summary>
    /// Materials already appended by AddMaterial. A material in this list is not appended again.
    /// </summary>
    private List<Material> addedMaterials = new List<Material>();

    /// <summary>
    /// Die returns without effect while this is false. Spawn sets it back to true.
    /// </summary>
    public bool canDie = true;
    /// <summary>
    /// Lets one release of the transformation's special skill end the transformation: set when it
    /// happens, cleared when a new transformation starts.
    /// </summary>
    public bool usedTransSkill;
    public bool isOnTrans;
    /// <summary>
    /// Loaded from config. When set, each melee hit frame during a transformation sets
    /// currentTransDur to 0.001 so the form ends on the next Update frame that allows it.
    /// </summary>
    public bool isTransMelee;

    /// <summary>
    /// Set from config by Backtrack(true) and counted down in Update.
    /// </summary>
    public float currentBacktrackCooldown = -1;
    /// <summary>
    /// Recorded positions, newest first, at most maxBacktrackTicks entries, sampled every
    /// backtrackRecordTime for the DARK class. Backtrack jumps to the last entry, the oldest one:
    /// with 20 entries every 0.1 s, about two seconds back.
    /// </summary>
    private List<Vector3> backtrackPos = new List<Vector3>();
    /// <summary>
    /// How long the hit box stays off and the transformation look stays on after a backtrack.
    /// </summary>
    private float backtrackTime = 0.3f;
    private float currentBacktrackTime = -1;

    /// <summary>
    /// Seconds of transformation left; -1 when not transformed. Once it drops to 0 or below, Update
    /// returns to normal at the first frame the character is not mid-attack or charging.
    /// </summary>
    public float currentTransDur = -1;

    /// <summary>
    /// The clamped aim point at the full original distance; the targetFirePos property holds the
    /// same direction at one unit from the charge container.
    /// </summary>
    public Vector3 oriFirePos;

    #region RESOURCES & COMPONENT
    public Vector3 _targetFirePos;
    public BaseCharacter bcEnemy;
    /// <summary>
    /// A [min, max] limit on dash x, applied only when it has exactly two entries. Spawn clears it.
    /// </summary>
    public float[] dashXOverride;
    /// <summary>
    /// Animation-event relay on the animator object. Awake subscribes this class's handlers to it.
    /// </summary>
    public BaseCharEvent bce;
    public Animator animator;
    /// <summary>
    /// Disabled in Awake but still given FireSkillIndex when a skill fires.
    /// </summary>
    public Animator animatorCharge;
    public Transform animChargeContainer;
    /// <summary>
    /// The charged skill currently equipped. EquipSmallSkill sets it, and Update, charging and
    /// release all read it.
    /// </summary>
    public SkillData skillDataSmall;
    public SkillData skillDataUlti;
    public Transform hardPoint_throw;
    public Transform hardPoint_kame;
    public Transform hardPoint_disc;
    public Transform hardPoint_bomb;
    /// <summary>
    /// Hard point for the equipped skill type, chosen in EquipSmallSkill. onFire moves it to a hand
    /// for throws.
    /// </summary>
    public Transform currentHardPoint;
    public CharHud hud;
    public Transform dashContainer;
    public TweenAlpha twnAlpha_Landing;
    public TweenAlpha twnAlpha_Focus;
    public TweenScale twnScale_Focus;
    #endregion

    #region FOCUS
    public bool isUsingFocus;
    /// <summary>
    /// Seconds spent in the current focus; -1 when not focusing.
    /// </summary>
    public float focusedTime = -1;
    public bool isFaceLocked;
    #endregion

    #region HEALTH & MODEL
    /// <summary>
    /// Set to blockTime by PlayAnimBlock. On the first frame it ends, Update fires BlockEnd once
    /// and resets it to -1.
    /// </summary>
    private float currentBlockTime = -1;
    public bool _isAttackQueued;
    /// <summary>
    /// Indexed by the melee frame number passed to onAttack. Rage sets isForceCrit on index 4, so a
    /// character with rage in its transformation effects needs at least five boxes.
    /// </summary>
    public AttackBox[] attackBoxes;

    /// <summary>
    /// The character's config entry, set on first LoadStats. Spawn calls LoadStats only while this
    /// is still null.
    /// </summary>
    public JsonData statData;
    public BoxCollider2D hitBox;
    public BoxCollider2D clickBox;
    public float baseDamage;
    public float maxHealth;
    public float maxMana;
    /// <summary>
    /// Units per second toward targetDashPos, scaled by animator.speed and by 1.5 during a heavy
    /// attack.
    /// </summary>
    [Range(0, 2000)]
    public float moveSpeed = 1;
    /// <summary>
    /// Config holds the per-second rates as percentages; LoadStats multiplies them by 0.01 so they
    /// are fractions of the maximum per second. With maxMana 100 and a config genManaPerSec of 2,
    /// regeneration is 0.02 × 100 = 2 mana per second.
    /// </summary>
    public float maxUlti = 10;
    public float manaPerMeleeHit = 2;
    public float genHPPerSec = 0;
    public float genManaPerSec = 2;
    public float focusManaPerSec = 2;
    public float flyManaPerSec = 2;
    public float genUltiPerSec = 1;
    #endregion

    #region MOVEMENT
    /// <summary>
    /// Health regeneration waits until currentGenHPDelay reaches 0. TakeHit and every
    /// damage-over-time tick reset the delay to genHPDelay.
    /// </summary>
    public float genHPDelay = 1;
    public float currentGenHPDelay = -1;
    /// <summary>
    /// Lane to commit when the current vertical dash arrives; -1 when none is pending.
    /// </summary>
    public int queueHeightLevel = -1;
    /// <summary>
    /// Frame countdown. At 2 it lets two more Update frames pass, then clears the fly trails once
    /// and returns to -1.
    /// </summary>
    private int queuedForEffectFlyClear = -1;

    /// <summary>
    /// Locks actions after a skill fires. When it runs out, Update fires FireSkillDone;
    /// isControlBlocked reports blocked while it is positive.
    /// </summary>
    public float currentFireFinishingTime = -1;
    /// <summary>
    /// Animator's resting local position, restored on landing because the hover tween moves it.
    /// </summary>
    private Vector3 oriAnimatorPos;

    public bool _isFlying = false;
    public bool _isDashing = false;
    public bool isChangingHeight = false;
    public Vector3 targetDashPos;
    private Quaternion defaultHipRot = Quaternion.Euler(Vector3.zero);
    /// <summary>
    /// Set when a dash goes to lane 0. At dash arrival it plays the landing tween once.
    /// </summary>
    public bool isLandingQueued = false;
    /// <summary>
    /// Lane 0 to 2, also used as an index into GameManager.heights; the property mirrors it to the
    /// Animator.
    /// </summary>
    private int _heightLevel;

    private float blockTime = 0.1f;
    /// <summary>
    /// Copied into currentFinishDashTime when a dash arrives.
    /// </summary>
    private float finishDashTime = 0.3f;
    #endregion

    #region HEALTH & MANA
    public float _health;
    public float _mana;
    public bool isDead;
    #endregion

    #region COLLIDER
    /// <summary>
    /// Raycast length used by isObstructedOn to detect the enemy body ahead.
    /// </summary>
    private float charGap = 1;
    /// <summary>
    /// The zero vector means "not yet recorded", so no travelled distance is measured for a frame
    /// that starts exactly at the origin.
    /// </summary>
    private Vector3 posLastFrame = new Vector3();
    #endregion

    #region BACKTRACK
    /// <summary>
    /// With 20 entries sampled every 0.1 s, the backtrack history covers about two seconds.
    /// </summary>
    private int maxBacktrackTicks = 20;
    private float backtrackRecordTime = 0.1f;
    private float currentBacktrackRecordTime = 0.1f;
    #endregion

    #region DASHDISTANCE

    /// <summary>
    /// Hand used by the previous throw; _ReleaseMedium flips between 0 and 1 unless singleThrowHand
    /// is set.
    /// </summary>
    public int lastHandIndex = 0;
    public float prevFrameY = 0;
    /// <summary>
    /// When true, DashTo limits each dash to twice ConfigManager.maxDashRange from the current x
    /// (heavy attacks and height changes excepted).
    /// </summary>
    public bool isDashClamped = true;

    #endregion

    #region KNOCKDOWN FLY
    /// <summary>
    /// Base speed grows linearly with height above lane 0: with a base of 10 it is 10 on the
    /// ground, 15 halfway to the top lane and 20 at the top lane.
    /// </summary>
    private float knockdownFlySpeed {get{ return _knockdownFlySpeed + (_knockdownFlySpeed * Mathf.Abs(transform.position.y - GameManager.height0) / Mathf.Abs(GameManager.height2 - GameManager.height0));}}
    /// <summary>
    /// Set to knockdownRecoverTime (1.2 s) when the knockdown flight lands. isKnockdown stays true
    /// while it is positive.
    /// </summary>
    public float currentKnockdownRecoverTime = -1;
    private float knockdownRecoverTime = 1.2f;
    public float currentFinishDashTime = 0;
    #endregion

    /// <summary>
    /// Attack refuses while this is positive; Update counts it down.
    /// </summary>
    public float currentAttackRestTime;
    
    /// <summary>
    /// Distance moved during the previous frame, used by the hpPerUnit damage over time so it only
    /// ticks while the character moves.
    /// </summary>
    private float distanceTraveledLastFrame;

    #region ULTI
    /// <summary>
    /// Set by Attack and cleared each idle frame in onIdle. While set, Update will not end a
    /// transformation.
    /// </summary>
    public bool isUsingMelee = false;
    #endregion

    #region LACK OF MANA TIME
    public bool isLackOfMana = false;
    #endregion

    /// <summary>
    /// Knockdown flight state: fall speed, horizontal speed, extra deceleration, and the start
    /// position.
    /// </summary>
    private float currentFallSpeed;
    private float currentKnockdownFlySpeed;
    private float currentKnockdownFlySpeedAdd;
    private Vector3 knockdownOriPos;

    public bool isBreakingFireFinishingTime = false;

    #region UPGRADES
    /// <summary>
    /// Multipliers from statData. TakeHit uses the attacker's bonusMelee or bonusSpell times (2 -
    /// own bonusArmor or bonusResist), so a bonusArmor of 1.2 gives a 0.8 factor.
    /// </summary>
    public float bonusArmor = 1;
    public float bonusResist = 1;
    public float bonusMelee = 1;
    public float bonusSpell = 1;
    public float powerRating;
    public string sonicId;
    /// <summary>
    /// Share of blocked damage paid with mana instead of health. At 0.5, half of a blocked hit's
    /// damage is moved onto mana.
    /// </summary>
    public float shieldHealthToMana = 0.5f;

    public Emblem objEmblem;

    /// <summary>
    /// Additive upgrade values. TakeHit uses 1 + attacker upgrade - defender upgrade as a damage
    /// factor.
    /// </summary>
    public float upgradeArmor;
    public float upgradeResist;
    public float upgradeMelee;
    public float upgradeSpell;
    public string emblemId;
    public bool canBlockHeavy = false;
    /// <summary>
    /// Extra emblem strength derived in LoadStats from the emblem quantity: (quantity - 1) times
    /// emblemQuantityAddPercent percent, or 0 when the quantity is 1 or less.
    /// </summary>
    public float emblemQuantityAdd = 0;
    public int emblemLevel = 0;
    public int heroLevel;
    /// <summary>
    /// Fraction removed from incoming damage and damage over time, set by RefreshPRDiffBonus when
    /// this character's power rating is higher.
    /// </summary>
    public float prDiffResistBonus;
    #endregion

    #region ULTI
    public bool isUsingUlti;
    public GameObject effectUltiInit;
    public GameObject effectUltiProjectile;
    /// <summary>
    /// Seconds spent charging and firing in PlayUltiAnimSeq.
    /// </summary>
    private float ultiAnimChargeTime_kame = 1;
    private float ultiAnimFireTime_kame = 1;
    #endregion

    #region KNOCKDOWN FLY
    /// <summary>
    /// Default rotation of the charge container, restored before each charge and for bomb skills.
    /// </summary>
    private Quaternion oriAnimChargeRot = Quaternion.Euler(0,-90,0);
    public bool knockdownFlyToLeft;
    public bool isKnockdownFlying = false;
    #endregion

    #region MEDIUM CHARGE
    public AudioSource asFocus;

    /// <summary>
    /// -1 when not charging. From 0 up to mediumChargeMaxTime while charging; Update converts it
    /// into totalMedChargeMult.
    /// </summary>
    public float currentMediumChargeTime = -1;
    /// <summary>
    /// Recomputed every Update as (maxMult - 1) / multPerSec. With maxMult 5 and multPerSec 2, a
    /// full charge takes 2 seconds.
    /// </summary>
    public float mediumChargeMaxTime = 1;
    public float maxChargeEffectERate = 200;
    public float minChargeEffectERate = 50;
    private float focusedStartedTime = 0;
    /// <summary>
    /// Set when a trackable skill starts charging. On the first frame a "charge" clip plays, Update
    /// resets the hip and clears it; TrackMedium does not aim while it is set.
    /// </summary>
    private bool isQueuedInitRelRot = false;

    /// <summary>
    /// Cache of charge effects keyed by (skill, mount) so equipping a skill again reuses the
    /// objects it created before.
    /// </summary>
    public Dictionary<KeyValuePair<SkillData,Transform>,MediumCharge> mediumCharges;
    /// <summary>
    /// Projectile being prepared for the current release; UseSkillMedium sets it back to null after
    /// launching.
    /// </summary>
    public SkillProjectile skillMediumProjectile;
    public Vector3 _bombTarget;
    /// <summary>
    /// Backing value for remainingKiblastShots: -1 means no throw burst, a positive value means
    /// shots still to fire.
    /// </summary>
    private int _queuedSkillFireTimes = -1;
    /// <summary>
    /// Multiplier saved for onFire when the skill waits for an animation event to launch.
    /// </summary>
    private int queuedMult = -1;
    /// <summary>
    /// Set after each launch so the next Update runs UpdateRotOffset once.
    /// </summary>
    private bool queuedUpdateRotOffset = false;
    public float _totalMedChargeMult;
    public bool isReleasingMedium = false;
    /// <summary>
    /// One direction per shot of a throw burst, indexed by remainingKiblastShots as it counts down.
    /// </summary>
    public short[] spreads;
    /// <summary>
    /// tmpSelectedSkillSLot is the pending request, _SelectedSkillSlot the slot actually equipped,
    /// and the static myLastSelectedSkillSlot the player's last choice, shared by every instance.
    /// </summary>
    public int tmpSelectedSkillSLot = 0;
    private int _SelectedSkillSlot = 0;
    public static int myLastSelectedSkillSlot = 0;
    #endregion

    #region SONIC BLAST
    /// <summary>
    /// The shield skill's data, which also supplies transformDur for DoTransformation and the
    /// transformation HUD bar.
    /// </summary>
    public SkillData sonicBlastData;
    /// <summary>
    /// Particle systems of the pooled sonic-blast prefab, used as base lifetimes when scaling each
    /// spawned copy.
    /// </summary>
    ParticleSystem[] sonicBlastBasePSs;
    #endregion

    #region HEAVY ATTACK
    public SkillData heavyAttackData;
    public bool isUsingHeavyAttack = false;
    #endregion

    #region BATTLE NOTIFICATION
    /// <summary>
    /// Tweens of the notice effect created in initAINotice and played by ShowAINotice.
    /// </summary>
    private TweenAlpha twnAlphaAINotice;
    private TweenScale twnScaleAINotice;
    #endregion
    #region PROPERTIES

    /// <summary>
    /// Builds one pooled slash per child of attackSlashesTContainer, attaches each under its child
    /// through ZeroToParent and hides it; onAttack later shows the one matching the melee frame.
    /// The container is moved under the projectile container, so it no longer follows the
    /// character; Attack copies position and scale onto it before each swing.
    /// </summary>
    public void InitAttackSlashesT()
    {
        // The array is sized from the child count; Spawn calls this method every round while the
        // container exists.
        attackSlashesT = new GameObject[attackSlashesTContainer.childCount];
        attackSlashesTContainer.SetParent(GameManager.instance.projectileContainer);
        for (int i = 0; i < attackSlashesTContainer.childCount; i++)
        {
            GameObject slash = PoolManager.GetObject(prefabTransMeleeSlash, true);
            slash.transform.SetParent(attackSlashesTContainer.GetChild(i));
            slash.transform.ZeroToParent(true, true, false);
            slash.SetActive(false);
            attackSlashesT[i] = slash;
        }
    }
    
    /// <summary>
    /// True while feared, frozen or carried. This differs from isControlBlocked, which looks at the
    /// current clip and finishing time.
    /// </summary>
    public bool isControllerBlocked
    {
        get
        {
            return curFearDur > 0 || curFrozenDur>0 || isCarried;
        }
    }
    /// <summary>
    /// Final speed = requested base × animDebuffRate × (0 while frozen, else 1). An electrified
    /// base of 1.5 with a Cold slow of 0.3 gives 1.5 × 0.7 = 1.05; freezing gives 0 whatever the
    /// other factors.
    /// </summary>
    public void ApplyAnimSpeed(float speed = -1)
    {
        // -1 means "keep the previous base", which lets debuff changes reapply speed without
        // losing a transformation speed-up.
        if (speed == -1)
        {
            speed = curAnimSpeed;
        }

        curAnimSpeed = speed;
        animator.speed = curAnimSpeed * animDebuffRate * (curFrozenDur>0? 0 : 1);
    }

    /// <summary>
    /// While fear lasts, the HUD debuff bar shows fear progress. When it ends and the label still
    /// reads FEAR, the label and colour go back to the current debuff, if there is one.
    /// </summary>
    public float curFearDur
    {
        get { return _curFearDur; }
        set
        {
            _curFearDur = value;
            if (_curFearDur > 0)
            {
                hud.progDebuff.progress = _curFearDur/ maxFearDur;
            }
            if (_curFearDur <= 0 && debuffData != null && hud.txtDebuff.text == "FEAR")
            {
                hud.txtDebuff.text = debuffData["name"].ToString();
                hud.progDebuff.fill.color = GameManager.instance.colorDebuffBar;
            }
        }
    }
    /// <summary>
    /// Same handover as curFearDur, but for the FROZEN label.
    /// </summary>
    public float curFrozenDur
    {
        get { return _curFrozenDur; }
        set
        {
            _curFrozenDur = value;
            if (_curFrozenDur > 0)
            {
                hud.progDebuff.progress = _curFrozenDur / maxFrozenDur;
            }
            if (_curFrozenDur <= 0 && debuffData != null && hud.txtDebuff.text == "FROZEN")
            {
                hud.txtDebuff.text = debuffData["name"].ToString();
                hud.progDebuff.fill.color = GameManager.instance.colorDebuffBar;
            }
        }
    }
    /// <summary>
    /// The transition checks come before the assignment so they compare old and new values: the
    /// debuff panel fades in when the timer goes from 0 or less to positive, and fades out on the
    /// opposite change.
    /// </summary>
    public float currentDebuffDur
    {
        get { return _currentDebuffDur; }
        set
        {
            if (_currentDebuffDur > 0 && value <= 0)
            {
                hud.twnAlpha_debuff.PlayReverse();
            }
            else if (_currentDebuffDur <= 0 && value > 0)
            {
                hud.twnAlpha_debuff.PlayForward();
            }
            _currentDebuffDur = value;
            // Fear owns the debuff bar while it lasts; the plain debuff progress is shown only
            // when fear is not active.
            if (curFearDur <= 0)
            {
                hud.progDebuff.progress = _currentDebuffDur / maxDebuffDur;
            }

            if (_currentDebuffDur <= 0)
            {
                // Expiry sets the level to 0, so SetDebuff accepts the next debuff at any level.
                currentDebuffLevel = 0;
            }
        }
    }
    /// <summary>
    /// Applies or refreshes a debuff from config: checks immunity and level, updates the HUD label
    /// and duration, attaches the particle effect, rolls for fear and freeze, and applies the Cold
    /// slow. sourceAtk is not read.
    /// </summary>
    public void SetDebuff(int level, string type, AttackBox sourceAtk = null)
    {
        // TOXIC characters ignore Cold entirely.
        if (type == "Cold" && heroClass == HeroClass.TOXIC)
        {
            return;
        }

        // Equal levels refresh the debuff; lower levels are ignored. With level 2 active, a level
        // 1 hit returns here and a level 2 hit restarts the duration.
        if (level >= currentDebuffLevel)
        {
            currentDebuffLevel = level;
        }
        else
        {
            return;
        }

        currentDebuffType = type;
            
        debuffData = ConfigManager.CONFIG_SKILLS["debuff"][currentDebuffType];

        // Leaves a FEAR or FROZEN label in place while those run. Levels above 1 add a yellow
        // "x2", "x3" and so on.
        if (curFearDur <= 0 && curFrozenDur <= 0)
        {
            hud.txtDebuff.text = debuffData["name"].ToString() +
                                 (currentDebuffLevel > 1
                                     ? " <color=yellow>x" + currentDebuffLevel + "</color>"
                                     : string.Empty);
            hud.progDebuff.fill.color = GameManager.instance.colorDebuffBar;
        }
        // Duration is the third base debuff duration from config times this debuff's durRate.
        maxDebuffDur = ConfigManager.debuffDur[2] * debuffData["durRate"].ToFloat();
        currentDebuffDur = maxDebuffDur;
        // Effects are named after their type, so a name mismatch means the debuff type changed and
        // a new pooled effect is needed.
        if (effectDebuff == null || effectDebuff.name != type)
        {
            effectDebuff = PoolManager.GetObject("Prefabs/Effects/Buffs/"+type).GetComponent<ParticleSystem>();
            effectDebuff.name = type;
            effectDebuff.transform.SetParent(bodyParticleContainer);
            effectDebuff.transform.ZeroToParent(true);
        }
        effectDebuff.Play();
        if (debuffData.ContainsKey("fearChance"))
        {
            float fearChance = debuffData["fearChance"].ToFloat();
            float fearDur = debuffData["fearDur"].ToFloat();

            float rand = Random.value;

            // Chance grows with level: fearChance 0.1 at level 2 gives 0.3, so fear lands when
            // Random.value is 0.3 or less. A failed roll gives -1, which never replaces an active
            // fear.
            float curFearDur = fearChance * (level + 1) >= rand ? fearDur : -1;
            if (curFearDur > this.curFearDur)
            {
                this.maxFearDur = curFearDur;
                this.curFearDur = this.maxFearDur;

            }
            // SetFear runs whenever fear is active after the roll, even if this roll did not
            // extend it, so the effects and label restart.
            if (this.curFearDur > 0)
            {
                SetFear();
            }
        }
        
        // TOXIC cannot be frozen. An enemy with subzero forces the chance to 1, and since
        // Random.value never exceeds 1, the freeze always lands.
        if (heroClass != HeroClass.TOXIC && debuffData.ContainsKey("frozenChance"))
        {
            float frozenChance = debuffData["frozenChance"].ToFloat();
            float frozenDur = debuffData["frozenDur"].ToFloat();

            if (bcEnemy.isSubZero)
            {
                frozenChance = 1;
            }
            float rand = Random.value;

            float curFrozenDur = frozenChance * (level + 1) >= rand ? frozenDur : -1;
            
            if (curFrozenDur > this.curFrozenDur)
            {
                this.maxFrozenDur = curFrozenDur;
                this.curFrozenDur = this.maxFrozenDur;

            }
            if (this.curFrozenDur > 0)
            {
                SetFrozen();
            }

        }
        
        switch (type)
        {
            case "Cold":

                // Cold slows animation to 1 - slowRate; for FIRE characters the slow is first
                // scaled by the iceSlowFireRate config value. A slowRate of 0.4 with a scale of
                // 0.5 leaves 0.8 speed.
                animDebuffRate = 1 - debuffData["slowRate"].ToFloat() * (heroClass == HeroClass.FIRE? ConfigManager.CONFIG_Game["iceSlowFireRate"].ToFloat() :1);
                ApplyAnimSpeed(-1);
                break;
        }
    }

    /// <summary>
    /// Cancels movement, focus and charging, creates the fear effect the first time, and sets the
    /// HUD to FEAR. While fear lasts, Update calls ToRandomPosFear every frame.
    /// </summary>
    public void SetFear()
    {
        StopAllActions();
        if (effectFear == null)
        {
            effectFear = PoolManager.GetObject("Prefabs/Effects/Buffs/Fear").GetComponent<ParticleSystem>();
            effectFear.transform.SetParent(bodyParticleContainer);
            effectFear.transform.ZeroToParent(true);
        }
        effectFear.gameObject.SetActive(true);
        effectFear.Play();
        GameManager.instance.ShowFearEffectAt(transform.position+Vector3.up*0.5f);
        hud.txtDebuff.text = "FEAR";
        hud.progDebuff.fill.color = GameManager.instance.colorFearBar;

    }
    /// <summary>
    /// Unity's sharedMaterials getter returns a copy, so the material is added by building an array
    /// one longer and assigning it back.
    /// </summary>
    public void AddMaterial(Material targetMat, Renderer renderer)
    {
        if (addedMaterials.Contains(targetMat))
        {
            return;
        }
        addedMaterials.Add(targetMat);

        int matLen = renderer.sharedMaterials.Length + 1;
        Material[] newMaterials = new Material[matLen];
        renderer.sharedMaterials.CopyTo(newMaterials, 0);
        newMaterials[matLen - 1] = targetMat;
        renderer.sharedMaterials = newMaterials;
    }
    
    /// <summary>
    /// Stops all actions and applies freeze visuals. ApplyAnimSpeed sees curFrozenDur &gt; 0 and
    /// sets animator speed to 0, the frozen material is appended to each renderer, and the
    /// renderers move to the "Lighted" layer. Update undoes the layer, material alpha, tween and
    /// light when the freeze ends.
    /// </summary>
    public void SetFrozen()
    {
        StopAllActions();
        if (effectFrozen == null)
        {
            effectFrozen = PoolManager.GetObject("Prefabs/Effects/Buffs/Frozen").GetComponent<ParticleSystem>();
            effectFrozen.transform.SetParent(bodyParticleContainer);
            effectFrozen.transform.ZeroToParent(true);
        }
        effectFrozen.gameObject.SetActive(true);
        effectFrozen.Play();
        GameManager.instance.ShowFrozenEffectAt(transform.position + Vector3.up * 0.5f);
        hud.txtDebuff.text = "FROZEN";
        hud.progDebuff.fill.color = GameManager.instance.colorFearBar;
        ApplyAnimSpeed();
        if (meshRenderers.Length > 0)
        {
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                AddMaterial(GameManager.instance.frozenMat, meshRenderers[i]);
                meshRenderers[i].gameObject.layer = LayerMask.NameToLayer("Lighted");
            }

            // frozenMat and frozenLight belong to GameManager, so both characters share the alpha
            // change and the light.
            Color col = GameManager.instance.frozenMat.color;
            col.a = 0.8f;
            GameManager.instance.frozenMat.color = col;
        }

        if (isFlying && twnFly != null)
        {
            twnFly.enabled = false;
        }

        GameManager.instance.frozenLight.gameObject.SetActive(true);
    }
    /// <summary>
    /// Called every frame while feared. Nothing happens while already moving or stunned; otherwise
    /// a coin flip picks either a random lane 0 to 2 or a dash to a random x within the map. ToZone
    /// and DashTo still apply their own checks.
    /// </summary>
    public void ToRandomPosFear()
    {
        if (isDashing || isChangingHeight || isStunned)
        {
            return;
        }
        if (Random.value > 0.5f)
        {
            ToZone(Random.Range(0,3));
        }
        else
        {
            DashTo(transform.position + Vector3.right * UnityEngine.Random.Range(-GameManager.mapWidth/2,GameManager.mapWidth/2));
        }
    }
    /// <summary>
    /// DARK class ability. With isOn, it jumps to the oldest recorded position, disables the hit
    /// box and shows the transformation look for backtrackTime. Update calls it with false once
    /// that timer ends.
    /// </summary>
    public void Backtrack(bool isOn)
    {
        if (isOn)
        {
            // No backtrack while knocked down.
            if (isKnockdown)
            {
                return;
            }
            currentBacktrackCooldown = ConfigManager.CONFIG_Game["darkBacktrackCooldown"].ToFloat();
            GameManager.instance.ShowBacktrackEffectAt(transform.position);
            currentBacktrackTime = backtrackTime;
            hitBox.enabled = false;
            if (transMat != null)
            {
                for (var i = 0; i < meshRenderers.Length; i++)
                {
                    meshRenderers[i].material = transMat;
                }
            }
            if (effectTransBuff != null)
            {
                effectTransBuff.Play();
            }

            // With no recorded history the character stays in place, but the cooldown,
            // invisibility and sound still apply.
            if (backtrackPos.Count > 0)
            {
                transform.position = backtrackPos[backtrackPos.Count - 1];
                targetDashPos = transform.position;
                
                // Recorded positions can lie between lanes, so the body is snapped to the nearest
                // lane before stopping.
                SnapToClosestHeight();
                StopAllMovements();
                SetIdle();
            }
            PlayTeleportSound();
        }
        else
        {
            // Setting -1 makes Update's one-time expiry branch stop calling this.
            currentBacktrackTime = -1;
            // While transformed, the hit box and transformation material stay under
            // DoTransformation's control.
            if (!isOnTrans)
            {
                if (!isCarried)
                {
                    hitBox.enabled = true;
                }

                if (transMat != null)
                {
                    for (var i = 0; i < meshRenderers.Length; i++)
                    {
                        meshRenderers[i].material = oriMat;
                    }
                }
                if (effectTransBuff != null)
                {
                    effectTransBuff.Stop();
                }
            }
        }
    }
    /// <summary>
    /// Enters the transformation, or leaves it when toNormal is true. It swaps materials and
    /// meshes, starts or stops the shader fades, and sets or clears the effect flags named by the
    /// keys of the character's transformEffects config. It then equips the selected slot again so
    /// its " T" variant is added or removed.
    /// </summary>
    public void DoTransformation(bool toNormal = false)
    {
        if (!isTransUnlocked)
        {
            return;
        }

        // Writes the backing value directly, so the ultimate HUD is updated by the explicit HUD
        // lines further down, not by the ultiCharge setter.
        _ultiCharge = 0;
        if (transMat != null)
        {
            for (var i = 0; i < meshRenderers.Length; i++)
            {
                meshRenderers[i].material = toNormal? oriMat : transMat;
            }
        }

        if (transMatAnims != null && transMatAnims.Length>0)
        {
            for (int i = 0; i < transMatAnims.Length; i++)
            {
                transMatAnims[i].Reset();
                transMatAnims[i].enabled = !toNormal;
            }
        }
        
        currentTransDur = toNormal ? -1 : sonicBlastData.transformDur;
        
        // The order of keys matters: the first key becomes the HUD title when transforming.
        JsonData transEffects = ConfigManager.CONFIG_CHARACTERS[name]["transformEffects"];

        if (toNormal)
        {
            // Resets the counter of consecutive electrified kame uses for whichever AI controller
            // drives this character.
            if (GameManager.instance.aiCtrl.targetBC == this)
            {
                GameManager.instance.aiCtrl.electrifiedSlot1Uses = 0;
            }
            else if (GameManager.instance.aiCtrl2.targetBC == this)
            {
                GameManager.instance.aiCtrl2.electrifiedSlot1Uses = 0;
            }
            
            currentTransDur = -1;
            isOnTrans = false;
            animator.SetBool("isTrans", false);
            hud.effectUltiReady.gameObject.SetActive(false);
            hud.progUltimate.progress = 0;
            hud.twnAlpha_title.PlayFromStart();
            if (transMesh != null)
            {
                oriMesh.SetActive(true);
            }


            for (int i = 0; i < transEffects.Count; i++)
            {
                string key = transEffects.GetKeyByIndex(i);
                switch (key)
                {
                    case "ethereal":
                        isEthereal = false;
                        hitBox.enabled = true;
                        // Turning the hit box back on can leave the bodies overlapping, so the
                        // character is pushed out to the sum of both scaled half-widths plus 0.35.
                        // Half-widths of 0.5 and 0.4 give a distance of 1.25 from the enemy.
                        float clipZDis = Mathf.Abs(bcEnemy.hitBox.transform.lossyScale.x)*bcEnemy.hitBox.size.x/2 + Mathf.Abs(hitBox.transform.lossyScale.x) * hitBox.size.x/2 + 0.35f;

                        if (bcEnemy.heightLevel == heightLevel)
                        {
                            if (Mathf.Abs(bcEnemy.transform.position.x - transform.position.x) < clipZDis)
                            {
                                // With equal x there is no side to keep, so the push goes toward
                                // the map centre: left of an enemy at positive x, right otherwise.
                                if (bcEnemy.transform.position.x == transform.position.x)
                                {
                                    transform.position =
                                        new Vector3(bcEnemy.transform.position.x + (bcEnemy.transform.position.x > 0?-clipZDis:clipZDis),
                                            transform.position.y, transform.position.z);

                                }
                                else
                                {
                                    transform.position =
                                        new Vector3(bcEnemy.transform.position.x + (transform.position.x < bcEnemy.transform.position.x?-clipZDis:clipZDis),
                                            transform.position.y, transform.position.z);

                                }
                                StopAllMovements();
                            }
                        }
                        break;
                    case "isKnockdownImmune":
                        isKnockdownImmune = false;
                        break;
                    case "keen":
                        isKeen = false;
                        break;
                    case "keenMelee":
                        isKeenMelee = false;
                        // Control-button mapping used here and when entering: analog buttons 0 and
                        // 2 for rage and keenMelee, button 1 or slot 2 for biohazard, button 4 or
                        // slot 1 for dragonborn, button 3 or slot 0 for bloodlust.
                        if (GameManager.instance.charCtrl.targetBC == this && GameManager.instance.charCtrl.isAnalog)
                        {
                            GameManager.instance.charCtrl.actrlRight.FlashButtonG(0,false);
                            GameManager.instance.charCtrl.actrlRight.FlashButtonG(2,false);
                        }
                        break;
                    case "electrified":
                        isElectrified = false;
                        ApplyAnimSpeed(1);
                        break;
                    case "dragonborn":
                        isDragonborn = false;
                        if (GameManager.instance.charCtrl.targetBC == this)
                        {
                            if (GameManager.instance.charCtrl.isAnalog)
                            {
                                GameManager.instance.charCtrl.actrlRight.FlashButtonG(4,false);
                            }else{
                                GameManager.instance.FlashSkillSlotHighlight(1,false);
                            }
                        }
                        break;
                    case "biohazard":
                        isBiohazard = false;
                        if (GameManager.instance.charCtrl.targetBC == this)
                        {
                            if (GameManager.instance.charCtrl.isAnalog)
                            {
                                GameManager.instance.charCtrl.actrlRight.FlashButtonG(1,false);
                            }else{
                                GameManager.instance.FlashSkillSlotHighlight(2,false);
                            }
                        }
                        break;
                    case "rage":
                        isRage = false;
                        if (GameManager.instance.charCtrl.targetBC == this && GameManager.instance.charCtrl.isAnalog)
                        {
                            GameManager.instance.charCtrl.actrlRight.FlashButtonG(0,false);
                            GameManager.instance.charCtrl.actrlRight.FlashButtonG(2,false);
                        }
                        break;
                    case "subzero":
                        isSubZero = false;
                        break;
                    case "bloodlust":
                        isBloodLust = false;
                        if (GameManager.instance.charCtrl.targetBC == this)
                        {
                            if (GameManager.instance.charCtrl.isAnalog)
                            {
                                GameManager.instance.charCtrl.actrlRight.FlashButtonG(3,false);
                            }else{
                                GameManager.instance.FlashSkillSlotHighlight(0,false);
                            }
                        }
                        break;
                }

            }
                    
            if (transMatColorFades != null && transMatColorFades.Length > 0)
            {
                for (int i = 0; i < transMatColorFades.Length; i++)
                {
                    transMatColorFades[i].Reset();

                    // Turning each fade off and back on restarts it after Reset; SetupFadeOutDelay
                    // then makes it play as a fade-out.
                    transMatColorFades[i].enabled = false;
                    transMatColorFades[i].enabled = true;
                    transMatColorFades[i].SetupFadeOutDelay();
                }
            }
            if (transMatFades != null && transMatFades.Length > 0)
            {
                for (int i = 0; i < transMatFades.Length; i++)
                {
                    transMatFades[i].Reset();

                    transMatFades[i].enabled = false;
                    transMatFades[i].enabled = true;
                    transMatFades[i].SetupFadeOutDelay();
                }
            }
            // isOnTrans is already false here, so the equipped id loses its " T" suffix.
            if (transSkillSlots[_SelectedSkillSlot])
            {
                EquipSmallSkill(_SelectedSkillSlot);
            }

        }
        else
        {
            TutorialManager.OnFinishAction(TutorialAction.UseTrans);
            // Cleared so that one release of the special skill can end this transformation.
            usedTransSkill = false;
            if (transMatColorFades != null && transMatColorFades.Length > 0)
            {
                for (int i = 0; i < transMatColorFades.Length; i++)
                {
                    transMatColorFades[i].Reset();
                    transMatColorFades[i].enabled = false;
                    transMatColorFades[i].enabled = true;
                }
            }
            if (transMatFades != null && transMatFades.Length > 0)
            {
                for (int i = 0; i < transMatFades.Length; i++)
                {
                    transMatFades[i].Reset();
                    transMatFades[i].enabled = false;
                    transMatFades[i].enabled = true;
                }
            }
            isOnTrans = true;
            animator.SetBool("isTrans",true);
            hud.ol_title.effectColor = mainColor;
            hud.cg_title.alpha = 1;
            hud.progUltimate.progress = 1;
            // The first transformEffects key becomes the HUD title.
            hud.txtTitle.text = transEffects.GetKeyByIndex(0);
            if (transMesh != null)
            {
                transMesh.SetActive(true);
                oriMesh.SetActive(false);
            }
			
            for (int i = 0; i < transEffects.Count; i++)
            {
                string key = transEffects.GetKeyByIndex(i);
                switch (key)
                {
                    case "isKnockdownImmune":
                        isKnockdownImmune = true;
                        break;
                    case "ethereal":
                        isEthereal = true;
                        // Against an ELECTRIC enemy the hit box stays on, so ethereal gives no
                        // invulnerability in that match-up.
                        if (bcEnemy.heroClass != HeroClass.ELECTRIC)
                        {
                            hitBox.enabled = false;

                        }
                        break;
                    case "keen":
                        isKeen = true;
                        break;
                    case "keenMelee":
                        isKeenMelee = true;
                        // keenMelee and rage make the heavy attack ready at once.
                        if (CheckSkillCoolingDown("Heavy Attack",false))
                        {
                            skillsCooldown["Heavy Attack"] = 0;
                        }
                        if (GameManager.instance.charCtrl.targetBC == this && GameManager.instance.charCtrl.isAnalog)
                        {
                            
                            GameManager.instance.charCtrl.actrlRight.FlashButtonG(0,true);
                            GameManager.instance.charCtrl.actrlRight.FlashButtonG(2,true);
								
                        }
                        break;
                    case "electrified":
                        isElectrified = true;
                        ApplyAnimSpeed(1.5f);
                        break;
                    case "dragonborn":
                        isDragonborn = true;
                        if (GameManager.instance.charCtrl.targetBC == this)
                        {
                            if (GameManager.instance.charCtrl.isAnalog)
                            {
                                GameManager.instance.charCtrl.actrlRight.FlashButtonG(4,true);
                            }else{
                                GameManager.instance.FlashSkillSlotHighlight(1,true);
                            }
                        }
                        // isOnTrans is already true, so GetSkillDataAt resolves the " T" id when
                        // the slot is flagged, and that cooldown is cleared.
                        string smid = GetSkillDataAt(1).id;
                        if (CheckSkillCoolingDown(smid,false))
                        {
                            skillsCooldown[smid] = 0;
                        }

                        break;
                    case "biohazard":
                        isBiohazard = true;
                        if (GameManager.instance.charCtrl.targetBC == this)
                        {
                            if (GameManager.instance.charCtrl.isAnalog)
                            {
                                GameManager.instance.charCtrl.actrlRight.FlashButtonG(1,true);
                            }else{
                                GameManager.instance.FlashSkillSlotHighlight(2,true);
                            }
                        }
                        string smid2 = GetSkillDataAt(2).id;
                        if (CheckSkillCoolingDown(smid2,false))
                        {
                            skillsCooldown[smid2] = 0;
                        }

                        break;
                    case "rage":
                        isRage = true;
                        // Rage heals 5% of max health (50 at 1000) and forces crits on attack box
                        // 4.
                        float heal = maxHealth*0.05f;
                        AddHealth(heal);
                        GameManager.instance.ShowHealingEffectAt(transform.position,Mathf.CeilToInt(heal));
                        if (CheckSkillCoolingDown("Heavy Attack",false))
                        {
                            skillsCooldown["Heavy Attack"] = 0;
                        }
                        if (GameManager.instance.charCtrl.targetBC == this && GameManager.instance.charCtrl.isAnalog)
                        {
                            GameManager.instance.charCtrl.actrlRight.FlashButtonG(0,true);
                            GameManager.instance.charCtrl.actrlRight.FlashButtonG(2,true);
                            
                        }
                        attackBoxes[4].isForceCrit = true;
                        break;
                    case "subzero":
                        isSubZero = true;
                        break;
                    case "bloodlust":
                        isBloodLust = true;

                        string smid3 = GetSkillDataAt(0).id;

                        if (CheckSkillCoolingDown(smid3))
                        {
                            skillsCooldown[smid3] = 0;
                        }
                        
                        if (GameManager.instance.charCtrl.targetBC == this)
                        {
                            if (GameManager.instance.charCtrl.isAnalog)
                            {
                                GameManager.instance.charCtrl.actrlRight.FlashButtonG(3,true);
                            }else{
                                GameManager.instance.FlashSkillSlotHighlight(0,true);
                            }
                        }
                        break;
                }

            }

            if (transSkillSlots[_SelectedSkillSlot])
            {
                EquipSmallSkill(_SelectedSkillSlot);
            }
        }

        if (effectTransBuff != null)
        {
            if (toNormal)
            {
                effectTransBuff.Stop();
            }
            else
            {
                effectTransBuff.Play();
            }
        }
    }
    /// <summary>
    /// Looks up the skill data for a slot, including the transformation variant when active.
    /// </summary>
    public SkillData GetSkillDataAt(int index)
    {
        return ConfigManager.CONFIG_SmallSkillData[GetSkillIdAt(index)];
    }
    /// <summary>
    /// Reads the slot's base id from the character config and appends " T" while transformed if the
    /// slot is flagged, so "X" becomes "X T".
    /// </summary>
    public string GetSkillIdAt(int index)
    {
        string id =  ConfigManager.CONFIG_CHARACTERS[name]["small"][index].ToString();
        if (isOnTrans && transSkillSlots[index])
        {
            id += " T";
        }
        return id;
    } 
    /// <summary>
    /// An empty id in the config leaves the current skill equipped.
    /// </summary>
    public void EquipSmallSkill(int slotIndex)
    {
        string skillId = ConfigManager.CONFIG_CHARACTERS[name]["small"][slotIndex].ToString();
        if (string.IsNullOrEmpty(skillId))
        {
            return;
        }
        if (isOnTrans && transSkillSlots[slotIndex])
        {
            skillId += " T";
        }
        EquipSmallSkill(skillId);
        
    }
    /// <summary>
    /// Equips a skill by id: picks the hard point by type and rebuilds the charge effects. A type
    /// not listed here keeps the previous hard point.
    /// </summary>
    public void EquipSmallSkill(string skillId)
    {
        skillDataSmall = ConfigManager.CONFIG_SmallSkillData[skillId];
        switch (skillDataSmall.type)
        {
            case "throw":
                currentHardPoint = hardPoint_throw;
                break;
            case "kame":
                currentHardPoint = hardPoint_kame;
                break;
            case "disc":
                currentHardPoint = hardPoint_disc;
                break;
            case "bomb":
                currentHardPoint = hardPoint_bomb;
                // Bomb skills reset the charge container to its default rotation and position.
                animChargeContainer.localRotation = oriAnimChargeRot;
                animChargeContainer.localPosition = oriAnimChargeContainerPos;
                break;
        }
        SetMediumChargeGroup(skillDataSmall);
    }
    /// <summary>
    /// Setting this clamps the aim so it is never steeper than 40 degrees above or below
    /// horizontal. oriFirePos receives the clamped point at the original distance; the stored value
    /// becomes the clamped point one unit from the charge container.
    /// </summary>
    public Vector3 targetFirePos
    {
        get { return _targetFirePos; }
        set
        {
            _targetFirePos = value;
            float limitAngle = 40;
            Transform sourceTrans = animChargeContainer;
            // Vector3.Angle gives 0 to 180 from the +x axis, without sign; the sign is added back
            // below from whether the target is above.
            float targetAngle = Vector3.Angle(( _targetFirePos- sourceTrans.position).normalized, Vector3.right);
            // Angles between 40 and 90 become 40, and angles from 90 up to 140 become 140. An aim
            // at 60 degrees fires at 40, one at 100 degrees at 140; 20 and 150 stay unchanged.
            if (targetAngle > limitAngle && targetAngle < 90)
            {
                targetAngle = limitAngle;
            }
            else if (targetAngle < 180 - limitAngle && targetAngle >= 90)
            {
                targetAngle = 180 - limitAngle;
            }
            oriFirePos = sourceTrans.position + Quaternion.Euler(0, 0, _targetFirePos.y > sourceTrans.position.y ? targetAngle : -targetAngle) * Vector3.right * (( _targetFirePos- sourceTrans.position).magnitude);
            _targetFirePos = sourceTrans.position +  Quaternion.Euler(0, 0, _targetFirePos.y > sourceTrans.position.y ? targetAngle : -targetAngle) * Vector3.right;
        }
    }

    /// <summary>
    /// Returns a point one unit from oriPos at the given angle, mirrored for a left-facing shot.
    /// With isTop, the right case rotates Vector3.right counter-clockwise and the left case rotates
    /// Vector3.left clockwise, so both tilt upward.
    /// </summary>
    public Vector3 CalcPosByAngle(float angle, Vector3 oriPos, bool isLeft, bool isTop)
    {
        if (isLeft)
        {
            return (oriPos + Quaternion.Euler(0, 0, isTop ? -angle : angle) * Vector3.left);
        }
        else
        {
            return (oriPos + Quaternion.Euler(0, 0, isTop ? angle : -angle) * Vector3.right);
        }
    }
    public bool isAttackQueued
    {
        get
        {
            return _isAttackQueued;
        }
        set
        {
            // Mirrored into the Animator so the controller can chain into an attack.
            _isAttackQueued = value;

            if (animator != null)
            {
                animator.SetBool("IsAttackQueued",_isAttackQueued);
            }
        }
    }

    public int _teamId = 1;
    /// <summary>
    /// Team 0 or 1 chooses the collision layers in isObstructedOn and the aim-target layer. Team 1
    /// takes extra damage from dmgBooster; team 0's transformation drains more slowly through
    /// tfBooster.
    /// </summary>
    public int teamId
    {
        get { return _teamId; }
        set
        {
            _teamId = value;
        }
    }
    public bool isFlying
    {
        get
        {
            return _isFlying;
        }
        set
        {
            _isFlying = value;
            // Flying takes priority over knockdown for the hit-box offset: flying uses the
            // standing offset raised by flyHitBoxOffset, a grounded knockdown uses the knockdown
            // offset, and otherwise the standing offset applies.
            effectMiniShield.transform.localPosition = _isFlying ? posMiniShieldFly.transform.localPosition : posMiniShieldStand.transform.localPosition;
            if (_isFlying)
            {
                hitBox.offset = hitBoxStand.offset + Vector2.up * flyHitBoxOffset;
            }
            else if (isKnockdown)
            {
                hitBox.offset = hitBoxKnockdown.offset;
            }else{
                hitBox.offset = hitBoxStand.offset;
            }

            if (effectFly != null)
            {
                for (int i = 0; i < effectFly.Length; i++)
                {
					if (_isFlying == false){
						if (effectFly[i].isPlaying){
							effectFly[i].Stop();
						}
					}else 
                    if (effectFly[i].isPlaying == false)
                    {
                        effectFly[i].Play();
                    }
                }
            }
            if (twnFly != null)
            {
                if (_isFlying)
                {
                    twnFly.PlayForward();
                }
                else
                {
                    // The tween is disabled and the animator put back at its resting position so
                    // the hover does not leave the model floating above the ground lane.
                    twnFly.enabled = false;
                    animator.transform.localPosition = oriAnimatorPos;
                }

            }
        }
    }

    public bool isDashing
    {
        get
        {

            return _isDashing;
        }
        set
        {
            _isDashing = value;
            // Ending a dash also ends any height change and stops the dash effect; fly trails stop
            // only when the character is not flying.
            if (!_isDashing)
            {
                isChangingHeight = false;
                effectDash.Stop();


                if (effectFly != null)
                {
                    for (int i = 0; i < effectFly.Length; i++)
                    {
                        if (isFlying == false && effectFly[i].isPlaying)
                        {
                            effectFly[i].Stop();
                        }
                    }
                }

            }
        }
    }

    public int heightLevel
    {
        get{return _heightLevel;}
        set
        {
            _heightLevel = value;
            // The Animator reads HeightLevel to choose ground or air clips.
            animator.SetInteger("HeightLevel",_heightLevel);
        }
    }
    public void AddHealth(float val)
    {
        health += val;
    }
    public void AddMana(float val)
    {
        mana += val;
    }

    public float health
    {
        get { return _health; }
        set
        {
            // Increases are dropped while a debuff with a blockHealing key is active; damage still
            // applies.
            if (value > _health && currentDebuffDur>0 && debuffData.ContainsKey("blockHealing"))
            {
                return;
            }
            _health = value;

            // Anything below 1 counts as death: 0.6 becomes 0 and triggers Die once.
            if (_health < 1)
            {
                _health = 0;
                if (!isDead)
                {
                    Die();
                }
            }
            else if (_health > maxHealth)
            {
                _health = maxHealth;
            }
            // The HP text shows the value rounded down, and is emptied after death.
            hud.progHP.progress = _health/maxHealth;
            if (isDead)
            {
                hud.txtHP.text = string.Empty;
                hud.progHP.progress = 0;
            }else{hud.txtHP.text = Mathf.FloorToInt(_health).ToString();
            }

        }
    }

    public float mana
    {
        get { return _mana; }
        set
        {
            _mana = value;
            // Running out of mana while flying with a positive fly cost warns and sends the
            // character back to lane 0.
            if (_mana <= 0)
            {
                _mana = 0;
                if (isFlying && flyManaPerSec > 0)
                {
                    ShowWarningMana();
                    ToZone(0);
                }
            }
            else if (_mana > maxMana)
            {
                _mana = maxMana;
            }

            hud.progMP.progress = _mana / maxMana;
        }
    }

    

    public void PlayAnimDashUp()
    {
        // A pending dashFinish trigger is cleared first, so it cannot cut the new dash clip short;
        // heightLevel changes only when the dash arrives.
        animator.ResetTrigger("dashFinish");
        animator.Play("DashUp");

        if (GameManager.instance.charCtrl.targetBC == this)
        {
            TutorialManager.OnFinishAction(TutorialAction.MoveUp);
        }
        totalHeightChanges++;
    }
    public void PlayAnimDashDown()
    {
        animator.ResetTrigger("dashFinish");
        animator.Play("DashDown");
        if (GameManager.instance.charCtrl.targetBC == this)
        {
            TutorialManager.OnFinishAction(TutorialAction.MoveDown);
        }
        totalHeightChanges++;
    }

    /// <summary>
    /// True when the horizontal gap is within both unscaled half-widths plus minCharGap. Widths of
    /// 1 and 1 with a gap of 0.2 overlap when the distance is 1.2 or less.
    /// </summary>
    public bool isVertOverlapEnemy
    {
        get
        {
            return transform.position.x <= bcEnemy.transform.position.x + hitBox.size.x/2+bcEnemy.hitBox.size.x/2 + ConfigManager.minCharGap &&
                   transform.position.x >= bcEnemy.transform.position.x - hitBox.size.x/2-bcEnemy.hitBox.size.x/2 - ConfigManager.minCharGap;
        }
    }
    /// <summary>
    /// Places the character exactly at the edge of that overlap range on the chosen side.
    /// </summary>
    public void SolveVertOverlap(bool toLeft)
    {
        if (toLeft)
        {

            transform.position = new Vector3(bcEnemy.transform.position.x - hitBox.size.x/2-bcEnemy.hitBox.size.x/2 - ConfigManager.minCharGap, transform.position.y,transform.position.z);
        }
        else
        {

            transform.position = new Vector3(bcEnemy.transform.position.x +  hitBox.size.x/2+bcEnemy.hitBox.size.x/2 + ConfigManager.minCharGap, transform.position.y,transform.position.z);
        }
    }
    /// <summary>
    /// Starts a vertical dash to lane hLevel. It refuses during knockdown, when already in that
    /// lane or changing lanes, or when blocked. The lane is committed in Update when the dash
    /// arrives; isFlying turns on at once when going up and landing is queued when going to 0.
    /// </summary>
    public void ToZone(int hLevel)
    {
        if (isKnockdown || hLevel == heightLevel || isChangingHeight)
        {
            return;
        }
        if (!hasMultiExcuse)
        {
            if (isChangingHeight)
            {
                return;
            }
            var curClipName = currentClipName;
            if (!canMoveY || isStunned || remainingKiblastShots > 0  || isUsingHeavyAttack || effectDash.isPlaying ||
                isControlBlocked(true))
            {
                return;
            }
            
        }
        // Changing lanes cancels any pending throw burst.
        remainingKiblastShots = -1;

        // Moving into the enemy's lane while overlapping in x first shifts the character aside, so
        // the two bodies do not end up stacked.
        if (isVertOverlapEnemy && bcEnemy.heightLevel == hLevel)
        {

            SolveVertOverlap(transform.position.x < bcEnemy.transform.position.x);
        }

        // Each lane's permission flag is checked here, after the burst has been cancelled.
        float hDes = 0;

        switch (hLevel)
        {
            case 0:
                if (!canMoveY0) return;
                hDes = GameManager.height0;
                break;
            case 1:
                if (!canMoveY1) return;
                hDes = GameManager.height1;
                break;
            case 2:
                if (!canMoveY2) return;
                hDes = GameManager.height2;
                break;
        }
        if (hLevel > 0)
        {
            PlayAnimDashUp();
            isFlying = true;
        }
        else
        {
            PlayAnimDashDown();
        }

        // Stored and then committed by Update at dash arrival, so heightLevel keeps the origin
        // lane while the dash is moving.
        queueHeightLevel = hLevel;
        isChangingHeight = true;
        DashTo(new Vector3(transform.position.x, hDes, transform.position.z));
        isLandingQueued = hLevel == 0;

        // Only the locally controlled character sends the lane change to the peer.
        if (GameManager.isMultiplayer && GameManager.instance.charCtrl.targetBC == this)
        {
            MultiplayerController.Instance.SendChangeHeight(hLevel);
        }
    }

    public void PlayAnimDashForward()
    {
        animator.ResetTrigger("dashFinish");
        animator.Play("DashForward");


        if (GameManager.instance.charCtrl.targetBC == this)
        {
            TutorialManager.OnFinishAction(TutorialAction.MoveForward);
            TutorialManager.OnFinishAction(TutorialAction.ApproachMelee);
        }
    }

    public void PlayAnimDashBackward()
    {
        animator.ResetTrigger("dashFinish");
        animator.Play("DashBackward");
        if (GameManager.instance.charCtrl.targetBC == this)
        {
            TutorialManager.OnFinishAction(TutorialAction.MoveBackward);
        }
    }

    /// <summary>
    /// Jumps straight to targetPos, snapped to the nearest lane, with no dash. With lanes at 0, 2
    /// and 4, a target y of 2.9 is 2.9, 0.9 and 1.1 away, so lane 1 at y = 2 is picked; ties keep
    /// the lower lane because the comparison is strict.
    /// </summary>
    public virtual void TeleportTo(Vector2 targetPos)
    {

        var curClipName = currentClipName;
        Debug.Log("TP!!");
        if (isUsingHeavyAttack)
        {
            return;
        }
        StopAllMovements();
        // Refused while knocked down, stunned, bursting, finishing a fire, or in any clip other
        // than idle, light hit or dash.
        if (isKnockdown || isStunned || remainingKiblastShots > 0 || currentFireFinishingTime>0 ||
            (!curClipName.In(idleClipNames) && !curClipName.In(lightHitClipNames) &&
             !curClipName.In(dashClipNames)))
        {
            return;
        }
        Debug.Log("TP!!2");

        
        int hei = 0;
        float minDis = Mathf.Abs(targetPos.y - GameManager.height0);
        float clipY = GameManager.height0;
        float tmpDis = Mathf.Abs(targetPos.y - GameManager.height1);
        if (tmpDis < minDis)
        {
            minDis = tmpDis;
            clipY = GameManager.height1;
            hei = 1;
        }
        tmpDis = Mathf.Abs(targetPos.y - GameManager.height2);
        if (tmpDis < minDis)
        {
            minDis = tmpDis;
            clipY = GameManager.height2;
            hei = 2;
        }

        isDashing = false;
        animator.ResetTrigger("dashFinish");
        targetPos = new Vector2(targetPos.x,clipY);
        heightLevel = hei;
        // Any pending lane change is discarded, since the lane is set directly.
        queueHeightLevel = -1;
        switch (hei)
        {

            case 0:
                animator.Play("IdleStay");
                isFlying = false;
                break;
            case 1:
            case 2:
                animator.Play("IdleFly");
                isFlying = true;
                break;
        }

        targetDashPos = targetPos;
        transform.position = targetPos;
    }

    /// <summary>
    /// Sets a new dash target that Update then moves toward. It checks the guards, limits x,
    /// refuses blocked directions, turns to face the enemy and picks a forward or backward dash
    /// clip. With queueAttack, the obstruction test is skipped and Update attacks on arrival if the
    /// enemy is within reach.
    /// </summary>
    public virtual void DashTo(Vector3 targetPos, bool showEffect = false, bool queueAttack = false)
    {
        // The multiplayer mirror character takes no local dash commands.
        if (GameManager.isMultiplayer && GameManager.instance.mpCharCtrl.targetBC == this)
        {
            return;
        }
        // Control blocking is ignored during a heavy attack or while a dash is already running, so
        // those can be redirected.
        if (isAttackQueued || isKnockdown || (!isUsingHeavyAttack && !isDashing && isControlBlocked(true)))
        {
            return;
        }
        if (!hasMultiExcuse)
        {
            if (!canMoveFree && !isAttackQueued)
                return;

            if (!canMove || isStunned || remainingKiblastShots>0 || effectDash.isPlaying)
                return;

            if (!canMoveX)
            {
                if (targetPos.x != transform.position.x)
                {
                    return;
                }
            }

            // During a height change, the x target is locked to the current x.
            if (isChangingHeight)
            {
                if (targetPos.x != transform.position.x)
                {
                    targetPos.x = transform.position.x;
                }
            }
        }
        if (!hasMultiExcuse)
        {

            if (!isUsingHeavyAttack && !isChangingHeight && isDashClamped)
            {
                // The limits run in order: within 2 × maxDashRange of the current x, within
                // maxCharDistance of the enemy, inside the map, inside dashXOverride, then
                // anchorX. From x = 0 with maxDashRange 3, a target of 10 becomes 6; with the
                // enemy at -2 and maxCharDistance 7 it becomes 5.
                targetPos.x = Mathf.Clamp(targetPos.x, transform.position.x - ConfigManager.maxDashRange*2, transform.position.x + ConfigManager.maxDashRange*2);

            }
            targetPos.x = Mathf.Clamp(targetPos.x, bcEnemy.transform.position.x - GameManager.maxCharDistance,
                bcEnemy.transform.position.x + GameManager.maxCharDistance);

            targetPos.x = Mathf.Clamp(targetPos.x, -GameManager.mapWidth / 2, GameManager.mapWidth / 2);

            if (dashXOverride != null && dashXOverride.Length == 2)
            {
                targetPos.x = Mathf.Clamp(targetPos.x, dashXOverride[0], dashXOverride[1]);
            }

            if (anchorX != 0)
            {
                targetPos.x = anchorX;
            }
            if (!hasMultiExcuse && !isChangingHeight)
            {
                // A move of less than 0.01 is dropped unless a height change is in progress.
                if (Mathf.Abs(targetPos.x - transform.position.x) < 0.01f)
                {
                    return;
                }
            }
            
        }

        if (isUsingFocus)
            StopUsingFocus();

        // Fly trails are cleared two frames after the dash starts.
        queuedForEffectFlyClear = 2;
        remainingKiblastShots = -1;
        
        // A blocked direction cancels the horizontal part of any current dash.
        if (!queueAttack && isObstructedOn(targetPos-transform.position))
        {
            targetDashPos.x = transform.position.x;
            return;
        }
        if (!isUsingHeavyAttack)
        {
            
            if (targetPos.y == transform.position.y)
            {
                // Face target
                var targTf = bcEnemy.transform;

                // A positive localScale.x means facing left (see SetFacingDirection). The
                // character first turns toward the enemy, then moving left while facing left plays
                // DashForward and moving left while facing right plays DashBackward.
                if (targTf.position.x <= transform.position.x)
                {
                    if (transform.localScale.x < 0)
                    {
                        SetFacingDirection(true);
                    }
                }
                else if (targTf.position.x > transform.position.x)
                {
                    if (transform.localScale.x > 0)
                    {

                        SetFacingDirection(false);
                    }

                }

                if (targetPos.x < transform.position.x)
                {
                    if (transform.localScale.x > 0)
                    {
                        PlayAnimDashForward();
                    }
                    else
                    {
                        PlayAnimDashBackward();
                    }
                }
                else
                {
                    if (transform.localScale.x > 0)
                    {
                        PlayAnimDashBackward();
                    }
                    else
                    {
                        PlayAnimDashForward();
                    }
                }
            }
        }

        //sizable dash
        if (showEffect)
        {
            // The dash effect only shows for vertical moves or horizontal moves of at least
            // minDashRange.
            if (targetPos.y != transform.position.y ||
                (targetPos.x <= transform.position.x - ConfigManager.minDashRange || targetPos.x >= transform.position.x + ConfigManager.minDashRange))
            {
                effectDash.Play();
                dashContainer.LookAt(targetPos,Vector3.right);
                if (transform.localScale.x < 0)
                {
                    // When facing right the parent is mirrored, so the effect's yaw is negated to
                    // keep it pointing at the target.
                    dashContainer.transform.localRotation = Quaternion.Euler(dashContainer.transform.localRotation.eulerAngles.x, dashContainer.transform.localRotation.eulerAngles.y * -1, dashContainer.transform.localRotation.eulerAngles.z);
                }

            }
        }
        isDashing = true;
        if (effectFly != null)
        {
            for (int i = 0; i < effectFly.Length; i++)
            {
                if (effectFly[i].isPlaying == false)
                {
                    effectFly[i].Play();
                }
            }
        }
        targetDashPos = targetPos;
        // Update reads this at arrival and attacks if the enemy is within reach in the same lane.
        isAttackQueued = queueAttack;
    }

    #endregion

    /// <summary>
    /// Finds the required children by name ("Anim", "AnimCharge", "ClickBox", a "SpriteFace" with a
    /// "Glasses" child), saves resting poses, assigns this character as owner of its attack boxes
    /// and subscribes to the animation events. It then moves the click box out under the stage
    /// container so it follows by position only.
    /// </summary>
    protected virtual void Awake()
    {
        initAINotice();
        asFocus = effectFocus.GetComponent<AudioSource>();
        asFocus.playOnAwake = false;
        asFocus.Stop();
        if (animator == null)
        {
            animator = transform.Find("Anim").GetComponentInChildren<Animator>();
        }
        oriAnimatorPos = animator.transform.localPosition;
        twnFly = animator.GetComponent<TweenPosition>();
        animChargeContainer = transform.Find("AnimCharge");
        animatorCharge = animChargeContainer.GetComponentInChildren<Animator>();
        if (animatorCharge != null)
        {
            animatorCharge.enabled = false;
        }
        if (bone_hip == null)
        {
            // Default hip bone path when none is assigned; the charge aim rotates this bone.
            bone_hip = animator.transform.Find("Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1");
        }
        var sprs = animator.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < sprs.Length; i++)
        {
            switch (sprs[i].gameObject.name)
            {
                case "SpriteFace":
                    bodySprite_Face = sprs[i];
                    break;
            }
        }
        if (bodySprite_Face != null)
        {
            bodySprite_Glasses = bodySprite_Face.transform.Find("Glasses").GetComponent<SpriteRenderer>();
            twnAlpha_Glasses = bodySprite_Glasses.GetComponent<TweenAlpha>();
            twnPos_Glasses = bodySprite_Glasses.GetComponent<TweenPosition>();
        }
        oriAnimChargeContainerPos = animChargeContainer.transform.localPosition;
        
        // HIT BOX FETCH
        if (attackBoxes == null || attackBoxes.Length == 0)
        {
            // Only used when no attack boxes were assigned.
            attackBoxes = transform.GetComponentsInChildren<AttackBox>(true);
        }
        if (attackBoxes != null)
        {
            foreach(AttackBox ab in attackBoxes)
            {
                ab.owner = this;
            }
        }

        if (hitBox == null)
        {
            hitBox = GetComponent<BoxCollider2D>();
        }
        if (clickBox == null)
        {
            clickBox = transform.Find("ClickBox").GetComponent<BoxCollider2D>();
        }


        dashContainer = effectDash.transform.parent;
        effectDash.Stop();
        effectFocus.Stop();
        
        bce = animator.gameObject.GetComponent<BaseCharEvent>();
       
        
        // These handlers are how animation frames drive hits, throws, fire timing, knockdown hit
        // boxes and bomb rays.
        bce.onAttack+= onAttack;
        bce.onFinish1Throw += onFinish1Throw;
        bce.onFinishKameFire += onFinishKameFire;
        bce.onFire += onFire;
        bce.onKnockdownStart += onKnockdownStart;
        bce.onKnockdownEnd += onKnockdownEnd;
        bce.onBlockEnd += onBlockEnd;
        bce.onLaunchBombFinish += OnAnimLaunchBombFinish;

        // The non-player's click box is moved 0.1 toward the camera.
        if (GameManager.instance.charCtrl.targetBC != this)
        {
            clickBox.transform.localPosition = new Vector3(0, 0, -0.1f);
        }
        clickBox.transform.SetParent(GameManager.instance.stageContainer);
        AttachTransform attachTransform = clickBox.gameObject.AddComponent<AttachTransform>();
        attachTransform.target = transform;
        // The offset is fixed once here; AttachTransform keeps the click box at that distance from
        // the character.
        attachTransform.offsetPos = transform.localPosition-clickBox.transform.localPosition;
        attachTransform.position = true;
    }

    /// <summary>
    /// Runs on every idle frame. It ends the melee state, stops the transformation slash particles,
    /// and eases the hip holder back to its default rotation at 30 × deltaTime × animator speed.
    /// </summary>
    private void onIdle()
    {
        isUsingMelee = false;
        if (slashT_particle != null && slashT_particle.isPlaying)
        {
            slashT_particle.Stop();
        }
        if (bone_hip.localRotation != defaultHipRot)
        {
            bone_hip.localRotation = Quaternion.Lerp(bone_hip.localRotation,defaultHipRot,Time.deltaTime*30*animator.speed);
        }


    }

    public void onBlockEnd()
    {
        animator.ResetTrigger("Block");
    }
    public void onKnockdownStart()
    {

        // Switches the collider to the knockdown shape when the knockdown clip starts. Recovery
        // and Attack switch it back to the standing shape.
        hitBox.offset = hitBoxKnockdown.offset;
        hitBox.size = hitBoxKnockdown.size;
    }

    public void onKnockdownEnd()
    {
    }
    /// <summary>
    /// Animation event for skills flagged waitForFireEvent, launching with the multiplier
    /// _ReleaseMedium saved. For throws, event index 0 puts the hard point at the right hand and
    /// any other index at the left, unless singleThrowHand forces one.
    /// </summary>
    public void onFire(int index)
    {
        if (skillDataSmall.waitForFireEvent)
        {

            if (skillDataSmall.type == "throw")
            {
                if (singleThrowHand >= 0)
                {
                    index = singleThrowHand;
                }
                currentHardPoint.position = index == 0 ? mount_handRight.position : mount_handLeft.position;
            }
            UseSkillMedium(queuedMult);
        }
    }
    public void onFinishKameFire()
    {

        // When the skill has a finishing time, Update fires FireSkillDone once that timer ends
        // instead.
        if (!isUsingUlti &&  skillDataSmall.fireFinishingTime <= 0)
        {
            SetAnimatorTrigger("FireSkillDone");
        }
    }
    /// <summary>
    /// Animation event at the end of each throw. With shots left it starts the next throw and
    /// releases again, which counts remainingKiblastShots down; a multiplier of 3 gives two more
    /// throws after the first.
    /// </summary>
    public void onFinish1Throw()
    {
        if (remainingKiblastShots > 0)
        {
            SetAnimatorTrigger("UseThrow");
            ReleaseMedium();
        }
        else
        {
            remainingKiblastShots = -1;
        }
    }

    /// <summary>
    /// Animation event for each melee hit frame, where frame indexes attackBoxes and
    /// attackSlashesT. It starts the rest timer, attacks with the matching box, restarts the
    /// matching slash by toggling it off and on, and finishes the tutorial on the last frame.
    /// </summary>
    public void onAttack(int frame)
    {
        currentAttackRestTime = meleeRestTime;
        if (attackBoxes != null && attackBoxes.Length >= (frame + 1))
        {
            attackBoxes[frame].Attack();
            if (isOnTrans && attackSlashesTContainer != null && attackSlashesT.Length > 0)
            {
                if (attackSlashesT[frame].activeSelf)
                {
                    attackSlashesT[frame].SetActive(false);
                }

                attackSlashesT[frame].SetActive(true);
            }

            if (frame == attackBoxes.Length - 1)
            {
                TutorialManager.FinishTutorial("Attack");
            }
        }

        // A transformed melee hit ends the transformation on the next Update frame that allows it.
        if (isOnTrans && isTransMelee)
        {
            currentTransDur = 0.001f;
        }
    }
    /// <summary>
    /// Inserts an empty holder between the hip bone and its parent and points bone_hip at the
    /// holder. The Animator keeps animating the original bone while aim rotations go on the holder,
    /// so the two stack.
    /// </summary>
    protected virtual void Start()
    {

        targetDashPos = transform.position;
        if (bone_hip != null)
        {
            var holder = new GameObject();
            holder.transform.SetParent(bone_hip.parent);
            holder.transform.ZeroToParent(true, true, true);
            bone_hip.SetParent(holder.transform);
            bone_hip = holder.transform;
        }
    }

    /// <summary>
    /// True when the enemy body is within charGap in the given direction on the opposing team's
    /// layer (neither side ethereal), or when moving away from an enemy already at maxCharDistance.
    /// An enemy 8 units to the left with a limit of 8 blocks a move to the right.
    /// </summary>
    public bool isObstructedOn(Vector3 direction)
    {
        bool isEnemyObstructed;
        bool isPassThrough = isEthereal || bcEnemy.isEthereal;
        bool xTest0 = (direction.x > 0 && bcEnemy.transform.position.x < transform.position.x);
        bool xTest1 = (direction.x < 0 && bcEnemy.transform.position.x > transform.position.x);
        if (!isPassThrough && (teamId == 0 && Physics2D.Raycast(transform.position, direction, charGap, 1 << LayerMask.NameToLayer("Char1")) || teamId==1 && Physics2D.Raycast(transform.position, direction, charGap, 1 << LayerMask.NameToLayer("Char0"))))
        {
            isEnemyObstructed = true;
        }
        else if ((xTest0 || xTest1) && Mathf.Abs(bcEnemy.transform.position.x - transform.position.x)>= GameManager.maxCharDistance)
        {

            isEnemyObstructed = true;
        }
        else
        {
            isEnemyObstructed = false;
        }
        return isEnemyObstructed;
    }

    public void ClearEffectFly()
    {
        if (effectFly != null)
        {
            for (int i = 0; i < effectFly.Length; i++)
            {
                effectFly[i].Clear();
            }
        }
    }
    /// <summary>
    /// The per-frame driver for the whole character. Timers and debuffs tick first; everything
    /// after the ultimate check stops while an ultimate plays, everything after the death check
    /// stops after death, and everything after the frozen check stops while frozen.
    /// </summary>
    protected virtual void Update()
    {
        var curClipName = currentClipName;
        if (curClipName.In(idleClipNames))
        {
            onIdle();
        }

        if (currentBacktrackCooldown > 0)
        {
            currentBacktrackCooldown -= Time.deltaTime;
        }

        if (currentBacktrackTime > 0)
        {
            currentBacktrackTime -= Time.deltaTime;
        }
        else if (currentBacktrackTime > -1)
        {
            Backtrack(false);
        }

        // A knocked-down or dead character that slipped into an idle clip is forced back into the
        // knockdown clip.
        if (curClipName.In(idleClipNames) && (isKnockdown || isDead))
        {
            animator.Play("Knockdown");
        }

        if (GameManager.isGameStarted && GameManager.instance.isBothAlive)
        {
            if (queuedUpdateRotOffset)
            {
                UpdateRotOffset();
            }

            // Distance is measured from the second frame on; hpPerUnit damage over time uses it.
            if (posLastFrame != default(Vector3))
            {
                distanceTraveledLastFrame = Vector2.Distance(transform.position, posLastFrame);
            }
            

            posLastFrame = transform.position;

            // Each key in the debuff config selects a damage-over-time rule. The result is added
            // to health, so the sign of the config value decides the direction. Health is held at
            // minDoThealth or above, so damage over time alone cannot kill. Each tick resets the
            // regen delay and adds score for its size.
            if (currentDebuffDur > 0)
            {
                currentDebuffDur -= Time.deltaTime;
                for (int i = 0; i < debuffData.Count; i++)
                {
                    switch (debuffData.GetKeyByIndex(i))
                    {
                        // Scales with distance moved last frame, so standing still takes nothing.
                        // The terms are value × level × (1 + own upgradeSpell × burnUpgradeRate) ×
                        // enemy bonusSpell × (2 - own bonusResist) × distance × (1 -
                        // prDiffResistBonus).
                        case "hpPerUnit":
                            if (distanceTraveledLastFrame > 0 && health>ConfigManager.minDoThealth && !isCarried)
                            {
                                float doTHeal =
                                    debuffData[i].ToFloat() * currentDebuffLevel *
                                    (1 + upgradeSpell* ConfigManager.burnUpgradeRate)*(bcEnemy.bonusSpell*(2-bonusResist))*distanceTraveledLastFrame* (1 - prDiffResistBonus);
                                health = Mathf.Clamp(health + doTHeal, ConfigManager.minDoThealth,maxHealth);

                                float doTScore = (100 * Mathf.Abs(doTHeal) / maxHealth);
                                GameManager.instance.score += doTScore + (doTScore * GameManager.instance.comboBonusRate);
                            }
                            currentGenHPDelay = genHPDelay;
                            break;
                        case "hpPerSecond":
                            if (health > ConfigManager.minDoThealth && !isCarried)
                            {

                                // Per-second form of the same product, using (1 + upgradeSpell)
                                // without the burn rate.
                                float doTHeal =debuffData[i].ToFloat()*currentDebuffLevel*(1+upgradeSpell)*(bcEnemy.bonusSpell*(2-bonusResist))* Time.deltaTime* (1 - prDiffResistBonus);
                                health = Mathf.Clamp(health + doTHeal, ConfigManager.minDoThealth,
                                    maxHealth);

                                float doTScore = (100 * Mathf.Abs(doTHeal) / maxHealth);
                                GameManager.instance.score += doTScore + (doTScore * GameManager.instance.comboBonusRate);
                            }
                            currentGenHPDelay = genHPDelay;
                            break;
                        case "hppPerSecond":
                            if (health > ConfigManager.minDoThealth && !isCarried)
                            {

                                // Fraction of max health per second. A value of 0.01 at level 1
                                // with 1000 max health and the other factors at 1 changes health
                                // by 10 per second.
                                float doTHeal =debuffData[i].ToFloat()*currentDebuffLevel*maxHealth*(1+upgradeSpell)*(bcEnemy.bonusSpell*(2-bonusResist))*Time.deltaTime* (1 - prDiffResistBonus);
                                health = Mathf.Clamp(health + doTHeal, ConfigManager.minDoThealth,
                                    maxHealth);

                                float doTScore = (100 * Mathf.Abs(doTHeal) / maxHealth);
                                GameManager.instance.score += doTScore + (doTScore * GameManager.instance.comboBonusRate);
                            }
                            currentGenHPDelay = genHPDelay;
                            break;
                    }
                }
            }
            else if (currentDebuffDur > -1)
            {
                // The expiry runs only once: it stops the effect and removes the Cold slow.
                currentDebuffDur = -1;
                if (effectDebuff != null)
                {
                    effectDebuff.Stop();
                }

                animDebuffRate = 1;
                ApplyAnimSpeed();
            }
        }
        if (currentTransDur > 0)
        {
            if (!isTransForever)
            {
                // Team 0 drains by 1 / tfBooster, so a booster of 2 makes the player's
                // transformation last twice as long.
                currentTransDur -= Time.deltaTime * (teamId == 0? 1/GameManager.instance.tfBooster : 1);
            }

            hud.progUltimate.progress = currentTransDur / sonicBlastData.transformDur;
            hud.effectUltiReady.fillAmount = hud.progUltimate.progress;
        }
        else if (currentTransDur > -1 && !isUsingHeavyAttack && !isAttackQueued && !curClipName.In(clipNames_AttackT) &&
                 !curClipName.In(clipNames_Attack) && !isUsingMelee && currentMediumChargeTime <= 0 &&
                 !isReleasingMedium && remainingKiblastShots < 0)
        {
            // Ending waits until no attack, charge, release or burst is in progress; until then
            // the timer stays between -1 and 0.
            DoTransformation(true);
        }

        if (GameManager.instance.charCtrl.targetBC == this && myLastSelectedSkillSlot!= tmpSelectedSkillSLot)
        {
            // Takes over the player's last slot choice; the slot changes once isReadyToChangeSkill
            // allows it.
            tmpSelectedSkillSLot = myLastSelectedSkillSlot;
        }
        if (GameManager.instance.charCtrl.targetBC == this && GameManager.instance.charCtrl.enabled &&skillDataSmall != null&& tmpSelectedSkillSLot >= 0 && _SelectedSkillSlot != tmpSelectedSkillSLot && isReadyToChangeSkill())
        {
            SelectedSkillSlot = tmpSelectedSkillSLot;
        }

        // FOCUS
        if (isUsingFocus)
        {
            // Focus time adds to both the current session and the battle stat.
            focusedTime += Time.deltaTime;
            totalFocusDuration += Time.deltaTime;
            if (GameManager.instance.charCtrl.targetBC == this && mana >= maxMana * 0.95f)
            {
                TutorialManager.OnFinishAction(TutorialAction.UseFocus);
            }
        }
        

        // Counts the two frames set by DashTo or SetAnimatorTrigger, then clears the fly trails
        // once.
        if (queuedForEffectFlyClear > 0)
        {
            queuedForEffectFlyClear--;
        }else if (queuedForEffectFlyClear > -1)
        {
            queuedForEffectFlyClear = -1;
            ClearEffectFly();
        }
        if (currentGenHPDelay > 0)
        {
            currentGenHPDelay -= Time.deltaTime;
        }

        // The hip rotation is saved every frame so release and finishing time can write it back
        // after the Animator moves the bone.
        UpdateHipRelation();

        // DASH CHECK

        if (currentFinishDashTime > 0)
            currentFinishDashTime -= Time.deltaTime;

        // SPEND COOLDOWN

        if (GameManager.instance.isUsingUlti)
        {
            // During an ultimate, cooldowns and everything below (movement, knockdown, fear,
            // freeze, regen, world limits) are frozen.
            return;
        }

        if (skillsCooldown != null && skillsCooldown.Count > 0)
        {
            // The keys are copied because changing a dictionary value through its indexer while
            // enumerating the dictionary throws.
            List<string> skillIds = new List<string>(skillsCooldown.Keys);

            foreach (string sId in skillIds)
            {
                if (GameManager.instance.charCtrl.targetBC == this)
                {
                    Image cdImage = null;
                    // Cooldown fill goes to the analog button or the slot indicator for the skill
                    // type; throw, kame and bomb map to button 2, 3 or 0, and slot 0, 1 or 2.
                    if (ConfigManager.CONFIG_SmallSkillData[sId].type == "throw")
                    {
                        cdImage = GameManager.instance.charCtrl.isAnalog ? GameManager.instance.charCtrl.actrlRight.cooldowns[2] : GameManager.instance.skillSlotProgs[0];
                    }
                    else if (ConfigManager.CONFIG_SmallSkillData[sId].type == "kame")
                    {
                        cdImage = GameManager.instance.charCtrl.isAnalog ? GameManager.instance.charCtrl.actrlRight.cooldowns[3] : GameManager.instance.skillSlotProgs[1];
                    }
                    else if (ConfigManager.CONFIG_SmallSkillData[sId].type == "bomb")
                    {
                        cdImage = GameManager.instance.charCtrl.isAnalog ? GameManager.instance.charCtrl.actrlRight.cooldowns[0] : GameManager.instance.skillSlotProgs[2];
                    }

                    if (cdImage != null)
                    {
                        float maxTime = ConfigManager.CONFIG_SmallSkillData[sId].cooldown;
                        cdImage.fillAmount = skillsCooldown[sId] / maxTime;
                    }
                }
                
                if (skillsCooldown[sId] > 0)
                {

                    skillsCooldown[sId] -= Time.deltaTime;

                    if (ConfigManager.CONFIG_SmallSkillData[sId].type == "shield" && hud.imgShieldCD != null)
                    {
                        float maxTime = ConfigManager.CONFIG_SmallSkillData[sId].cooldown;
                        hud.imgShieldCD1.fillAmount = skillsCooldown[sId] / maxTime;
                        if (GameManager.instance.charCtrl.targetBC == this && GameManager.instance.charCtrl.isAnalog)
						{
							GameManager.instance.charCtrl.actrlLeft.cooldowns[0].fillAmount = hud.imgShieldCD1.fillAmount;
                        }
                        // (max - remaining) / max stays below 1 while cooldown remains, so the
                        // icon stays dim. On the frame the timer crosses 0 the ratio reaches 1,
                        // the icon turns fully opaque and the pop tween plays once.
                        if ((maxTime - skillsCooldown[sId]) / maxTime < 1)
                        {

                            hud.imgShieldCD.SetAlpha(0.3f);
                        }
                        else
                        {
                            
                            hud.imgShieldCD.SetAlpha(1);
                            TweenScale twnB = hud.imgShieldCD.GetComponent<TweenScale>();
                            twnB.ResetToBeginning();
                            twnB.PlayForward();
                        }

                    }
                    if (ConfigManager.CONFIG_SmallSkillData[sId].type == "break" && hud.imgDashCD != null)
                    {
                        float maxTime = ConfigManager.CONFIG_SmallSkillData[sId].cooldown;
                        hud.imgDashCD1.fillAmount = skillsCooldown[sId] / maxTime;
                        if (GameManager.instance.charCtrl.targetBC == this && GameManager.instance.charCtrl.isAnalog)
                        {
                            GameManager.instance.charCtrl.actrlRight.cooldowns[1].fillAmount = hud.imgDashCD1.fillAmount;
                        }
                        if ((maxTime - skillsCooldown[sId]) / maxTime < 1)
                        {

                            hud.imgDashCD.SetAlpha(0.3f);
                        }
                        else
                        {
                            
                            hud.imgDashCD.SetAlpha(1);
                            TweenScale twnB = hud.imgDashCD.GetComponent<TweenScale>();
                            twnB.ResetToBeginning();
                            twnB.PlayForward();
                        }

                    }
                }
            }
        }
        
      
        if (currentStunTime > 0)
        {
            currentStunTime -= Time.deltaTime;
        }

        if (currentAttackRestTime > 0)
        {
            currentAttackRestTime -= Time.deltaTime;
        }

        float yProg = (transform.position.y- GameManager.height0) / (GameManager.height2 - GameManager.height0);

        prevFrameY = transform.position.y;


        if (!isKnockdown)
        {
            if (!isDashing)
            {
                // A dash clip still playing after the dash ended gets its finish trigger here.
                if (curClipName.Contains("Dash"))
                {
                    SetAnimatorTrigger("dashFinish");
                }

                if (isAttackQueued)
                {
                    isAttackQueued = false;
                }
            }

            {
                // The multiplayer mirror moves toward its target without an obstruction test;
                // during a heavy attack it moves 1.5 times faster and turns toward its direction
                // of travel.
                if (GameManager.isMultiplayer && GameManager.instance.mpCharCtrl.targetBC == this)
                {
                    if(targetDashPos != transform.position)
                    {
                        transform.position = Vector3.MoveTowards(transform.position, targetDashPos,
                            Time.deltaTime * moveSpeed * animator.speed * (isUsingHeavyAttack ? 1.5f : 1));

                        if (isUsingHeavyAttack)
                        {
                            if (transform.position.x < targetDashPos.x)
                            {
                                if (transform.localScale.x > 0)
                                {
                                    SetFacingDirection(false);
                                }
                            }else if(transform.position.x > targetDashPos.x)
                            {
                                if (transform.localScale.x < 0)
                                {
                                    SetFacingDirection(true);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (targetDashPos != transform.position)
                    {
                        // A blocked direction cancels the horizontal target instead of pushing
                        // into the enemy; the arrival branch then runs on a later frame.
                        if (isObstructedOn(targetDashPos - transform.position))
                        {
                            targetDashPos.x = transform.position.x;
                        }
                        else
                        {
                            var curPos = transform.position;
                            transform.position = Vector3.MoveTowards(transform.position, targetDashPos,
                                Time.deltaTime * moveSpeed * animator.speed * (isUsingHeavyAttack ? 1.5f : 1));

                            // Only horizontal travel is added to the movement stat.
                            totalMovedDistance += Mathf.Abs(transform.position.x - curPos.x);
                        }
                    }
                    else if (isDashing)
                    {
                        // Arrival: fire callbacks, commit the queued lane, attack if queued and
                        // within reach, play the landing tween, and end any heavy attack.
                        if (onDashFinish != null)
                        {
                            onDashFinish();
                        }

                        SetAnimatorTrigger("dashFinish");
                        currentFinishDashTime = finishDashTime;
                        isDashing = false;
                        if (queueHeightLevel >= 0)
                        {
                            heightLevel = queueHeightLevel;
                            isFlying = heightLevel > 0;
                            queueHeightLevel = -1;
                        }

                        if (isAttackQueued)
                        {

                            isAttackQueued = false;
                            // hasMultiExcuse skips the reach test; otherwise the enemy must be in
                            // the same lane and within meleeReach in x.
                            if (hasMultiExcuse || bcEnemy.heightLevel == heightLevel &&
                                Mathf.Abs(bcEnemy.transform.position.x - transform.position.x) <=
                                meleeReach)
                            {
                                Attack();
                            }
                        }

                        if (isLandingQueued)
                        {
                            isLandingQueued = false;
                            twnAlpha_Landing.transform.position =
                                new Vector3(transform.position.x, twnAlpha_Landing.transform.position.y,
                                    twnAlpha_Landing.transform.position.z);
                            twnAlpha_Landing.ResetToBeginning();
                            twnAlpha_Landing.PlayForward();
                        }

                        StopHeavyAttack();

                        if (GameManager.instance.charCtrl.targetBC == this)
                        {
                            if (Mathf.Abs(transform.position.x - bcEnemy.transform.position.x) >=
                                ConfigManager.minHeavyAttackRange)
                            {
                                TutorialManager.OnFinishAction(TutorialAction.ApproachHeavy);
                            }
                        }


                    }
                }
            }

            if (skillDataSmall != null)
            {
                // On the first charge frame of a trackable skill, the hip and its saved rotation
                // are reset so the aim starts from a neutral pose.
                if (isQueuedInitRelRot && bone_hip != null && curClipName.Contains("charge"))
                {
                    isQueuedInitRelRot = false;
                    bone_hip.localRotation = defaultHipRot;
                    rot_BoneHip.rotation = bone_hip.rotation;
                }
                // Recomputed each frame so it follows the equipped skill; StartChargingMedium may
                // set it early for instant-max charges.
                mediumChargeMaxTime = ((skillDataSmall.maxMult - 1) / skillDataSmall.multPerSec);
                if (!isReleasingMedium)
                {
                    if (currentMediumChargeTime > 0)
                    {
                        // While charging, the character turns to face the aim point instead of the
                        // enemy.
                        if (targetFirePos.x <= transform.position.x)
                        {
                            if (transform.localScale.x < 0)
                            {
                                SetFacingDirection(true);
                            }
                        }
                        else if (targetFirePos.x > transform.position.x)
                        {
                            if (transform.localScale.x > 0)
                            {
                                SetFacingDirection(false);
                            }

                        }

                        if (GameManager.instance.charCtrl.targetBC == this)
                        {
                            GameManager.instance.targetLock.transform.position =
                                CameraFollow.instance.cam.WorldToScreenPoint(oriFirePos);
                            if (skillDataSmall.type == "kame")
                            {
                                // Laser width grows from 1.1 × rayHeight at multiplier 1 to 2.2 ×
                                // rayHeight at maxMult, because (mult - 1) / (maxMult - 1) + 1
                                // runs from 1 to 2.
                                GameManager.instance.targetLock.LaserPoint(
                                    isBeamAimFromCharge ? mediumCharge[0].transform.position : currentHardPoint.position,
                                    oriFirePos,
                                    (1.1f * skillDataSmall.rayHeight) *
                                    ((totalMedChargeMult - 1) / (skillDataSmall.maxMult - 1) + 1), true);
                            }
                            else if (skillDataSmall.type == "throw")
                            {


                                // The throw preview width is the spread cone scaled by the
                                // distance to the aim point.
                                GameManager.instance.targetLock.LaserPoint(
                                    scatterAimRot.position,
                                    oriFirePos,
                                    (skillDataSmall.spread + skillDataSmall.spreadPerMult *
                                        ((totalMedChargeMult - 1) / (skillDataSmall.maxMult - 1) + 1)) * 5 *
                                    (scatterAimRot.position - oriFirePos).magnitude);

                            }
                            else
                            {
                                GameManager.instance.targetLock.HideLaserPoint();
                            }
                        }

                        TrackMedium();

                    }

                    if (currentMediumChargeTime >= 0 && currentMediumChargeTime < mediumChargeMaxTime)
                    {
                        isLackOfMana = false;
                        // Mana cost per frame = deltaTime × skill mana × (1 + upgradeSpell ×
                        // spellUpgradeManaRate) × multPerSec × MediumChargeManaRate. It is halved
                        // for the transformation's slot skill and is 0 while electrified.
                        float manaPerFrame = Time.deltaTime * skillDataSmall.mana *
                                             (1 + upgradeSpell * ConfigManager.spellUpgradeManaRate) *
                                             skillDataSmall.multPerSec * ConfigManager.MediumChargeManaRate;

                        if (isBiohazard && _SelectedSkillSlot== 2 || isDragonborn && _SelectedSkillSlot == 1)
                        {
                            manaPerFrame *= 0.5f;
                        }

                        if (isElectrified)
                        {
                            manaPerFrame = 0;
                        }
                        // Without enough mana for this frame the charge stalls instead of
                        // cancelling, and the warning shows.
                        if (manaPerFrame <= mana)
                        {
                            float chargeTime = 1;
                            if ((isDragonborn && skillDataSmall.type == "kame") || (isBiohazard && skillDataSmall.type == "bomb") || isElectrified || (isBloodLust && skillDataSmall.type == "throw"))
                            {
                                // Transformation-boosted skills charge 20 times faster.
                                chargeTime = 20;
                            }
                            currentMediumChargeTime = Mathf.Clamp(currentMediumChargeTime + Time.deltaTime * chargeTime, 0,
                                mediumChargeMaxTime);
                            AddMana(-manaPerFrame);

                            // multPerSec 2 after 0.75 s gives 2.5, which the property rounds down
                            // to 2.
                            totalMedChargeMult = (currentMediumChargeTime* skillDataSmall.multPerSec + 1);
                        }
                        else
                        {
                            ShowWarningMana();
                            isLackOfMana = true;
                        }
                    }
                    else if (currentMediumChargeTime > mediumChargeMaxTime)
                    {
                        currentMediumChargeTime = mediumChargeMaxTime;
                    }
                }
                else
                {
                    if (bone_hip != null)
                    {
                        // During release the hip keeps the aim rotation saved before the Animator
                        // overwrote it.
                        SetHipRotation(rot_BoneHip.rotation);
                    }
                }

                if (currentFireFinishingTime > 0)
                {
                    currentFireFinishingTime -= Time.deltaTime;
                }else if (currentFireFinishingTime > -1)
                {
                    currentFireFinishingTime = -1;
                    // Runs once when the post-fire lock ends, releasing the fire clip.
                    SetAnimatorTrigger("FireSkillDone");
                }
            }
        }
        else
        {
            if (isKnockdownFlying)
            {
                // Horizontal speed drops at (40 + extra) per second, where the extra grows 15 per
                // second, so the slide slows down faster and faster.
                currentKnockdownFlySpeedAdd += Time.deltaTime * 15;
                currentKnockdownFlySpeed -= Time.deltaTime * (40 + currentKnockdownFlySpeedAdd);
                
                // Hitting a map edge turns the slide back and cuts its speed to 10%.
                if (transform.position.x > GameManager.mapWidth/2)
                {

                    knockdownFlyToLeft = true;
                    currentKnockdownFlySpeed *= 0.1f;
                }else if (transform.position.x < -GameManager.mapWidth/2)
                {
                    knockdownFlyToLeft = false;
                    currentKnockdownFlySpeed *= 0.1f;
                }
                transform.position += (knockdownFlyToLeft ? Vector3.left : Vector3.right) * currentKnockdownFlySpeed * Time.deltaTime;
                if (transform.position.y > GameManager.height0)
                {
                    
                    // Falling accelerates at 100 units per second squared until lane 0.
                    currentFallSpeed += Time.deltaTime * 100;
                    transform.position += Vector3.down * currentFallSpeed * Time.deltaTime;
                }
                if (transform.position.y < GameManager.height0)
                {
                    transform.position = new Vector3(transform.position.x,GameManager.height0,transform.position.z);
                }
                // The flight ends only once the horizontal speed is used up and the body is on the
                // ground; the 1.2 s recovery timer then starts.
                if (currentKnockdownFlySpeed <= 0)
                {
                    if (transform.position.y <= GameManager.height0)
                    {
                        animator.SetBool("isKnockdown",false);
                        ResetAnimatorTrigger("KnockdownRecover");
                        SetAnimatorTrigger("KnockdownFlyEnd");
                        isKnockdownFlying = false;
                        currentKnockdownRecoverTime = knockdownRecoverTime;
                        targetDashPos = transform.position;
                        heightLevel = 0;
                        isFlying = false;
                    }

                }
            }

        }

        float hitLayer = isFlying && (curClipName.In(lowerClipNames) || currentMediumChargeTime > 0 || isReleasingMedium)? 0.6f:0;
        animator.SetLayerWeight(1, hitLayer);
        // A single named character also drives layer 2 while flying during kame clips.
        if (name == "Vivi")
        {
            float upperLayer = isFlying && curClipName.Contains("Kame")  ? 1:0;
            animator.SetLayerWeight(2, upperLayer);
        }

        if (isDead)
        {
            return;
        }

        if (curFearDur > 0)
        {
            // Fear counts down here and moves the character randomly every frame.
            curFearDur -= Time.deltaTime;
            ToRandomPosFear();
        }
        else if(effectFear != null && effectFear.isPlaying)
        {
            effectFear.Stop();
            curFearDur = -1;
        }

        if (curFrozenDur > 0)
        {
            curFrozenDur -= Time.deltaTime;
            // While frozen, the rest of Update (block timer, idle turning, regen, recovery,
            // backtrack recording and the world limits) is skipped.
            return;
        }
        else if(effectFrozen != null && effectFrozen.isPlaying)
        {
            // Runs once when the freeze ends and reverses what SetFrozen did.
            effectFrozen.Stop();
            curFrozenDur = -1;
            ApplyAnimSpeed();
            if (meshRenderers.Length > 0)
            {
                for (int i = 0; i < meshRenderers.Length; i++)
                {
                    meshRenderers[i].gameObject.layer = LayerMask.NameToLayer("Character");
                }
            }
            Color col1 = GameManager.instance.frozenMat.color;
            col1.a = 0;
            GameManager.instance.frozenMat.color = col1;
            
            
            if (twnFly != null && isFlying)
            {
                twnFly.enabled = true;
            }

            GameManager.instance.frozenLight.gameObject.SetActive(false);
        }


        if (currentBlockTime > 0)
        {
            currentBlockTime -= Time.deltaTime;
        }
        else if (currentBlockTime > -1)
        {
            // Runs once: block ends by trigger after blockTime.
            currentBlockTime = -1;
            animator.SetTrigger("BlockEnd");
        }

        if (curClipName.In(idleClipNames)  || curClipName == "PowerUp_channel")
        {
            if (curClipName.In(idleClipNames))
            {
                if (currentMediumChargeTime >= 0)
                {
                    // A charge still pending while back in idle is cancelled.
                    CancelMedium();
                }
                if (bodySprite_Face != null && bodySprite_Face.gameObject.activeSelf && !isFaceLocked && !isUsingFocus)
                {
                    bodySprite_Face.gameObject.SetActive(false);
                }

                if (!isDashing && !isKnockdown)
                {
                    // While idle on the ground, a character more than maxCharDistance away dashes
                    // back to 0.5 inside that limit.
                    if (Mathf.Abs(transform.position.x - bcEnemy.transform.position.x) > GameManager.maxCharDistance)
                    {
                        if (transform.position.x < bcEnemy.transform.position.x)
                        {
                            DashTo(new Vector3(bcEnemy.transform.position.x - GameManager.maxCharDistance + 0.5f,
                                transform.position.y, transform.position.z));
                        }
                        else
                        {
                            DashTo(new Vector3(bcEnemy.transform.position.x + GameManager.maxCharDistance - 0.5f, transform.position.y, transform.position.z));
                        }
                    }
                }
            }

            if (!isDashing)
            {
                // Idle characters always turn to face the enemy.
                var targTf = bcEnemy.transform;

                if (targTf.position.x <= transform.position.x)
                {
                    if (transform.localScale.x < 0)
                    {
                        SetFacingDirection(true);
                    }
                }
                else if (targTf.position.x > transform.position.x)
                {
                    if (transform.localScale.x > 0)
                    {

                        SetFacingDirection(false);
                    }

                }
            }
        }

        if (GameManager.instance.isBothAlive && GameManager.isGameStarted)
        {
            if (genHPPerSec != 0 && currentGenHPDelay <= 0)
            {
                health += genHPPerSec * maxHealth * Time.deltaTime;
            }

            // Flying costs flyManaPerSec × maxMana per second instead of regenerating; on the
            // ground, regeneration runs only when not charging (time -1), and focus adds its own
            // rate on top. With maxMana 100, regen 0.02, focus 0.06 and flying 0.05: ground 2/s,
            // ground focus 8/s, flying -5/s.
            mana += ((isFlying ? -flyManaPerSec * maxMana : currentMediumChargeTime <= -1 ? genManaPerSec * maxMana : 0) + (isUsingFocus ? focusManaPerSec * maxMana : 0)) * Time.deltaTime;
            if (isUsingFocus && !isOnTrans && isTransUnlocked)
            {
                // Focus also fills the ultimate bar while the transformation is unlocked and not
                // active.
                AddUltiCharge(Time.deltaTime *ConfigManager.focusUltiChargePerSec);
            }
        }
        if (currentKnockdownRecoverTime > 0)
        {
            currentKnockdownRecoverTime -= Time.deltaTime;
        }
        else if (currentKnockdownRecoverTime > -1)
        {
            // Runs once: recovery from knockdown restores the standing lane, hit box and
            // animation.
            currentKnockdownRecoverTime = -1;
            StopAllMovements();
            heightLevel = 0;
            isFlying = false;
            if (!isDead)
            {
                hitBox.offset = hitBoxStand.offset;
                hitBox.size = hitBoxStand.size;
                SetAnimatorTrigger("KnockdownRecover");
                if (onKnockdownRecover != null)
                {
                    onKnockdownRecover();
                }
                transform.position += Vector3.right * 0.001f;// nudge so the trigger check runs again
            }
        }
        if (currentFireFinishingTime > 0)
        {
            SetHipRotation(rot_BoneHip.rotation);
        }
		
        if (heroClass == HeroClass.DARK)
        {
            if (currentBacktrackRecordTime > 0)
            {
                currentBacktrackRecordTime -= Time.deltaTime;
            }
            else
            {
                currentBacktrackRecordTime = backtrackRecordTime;
                // Drops the oldest entries so that, after inserting the newest at index 0, at most
                // maxBacktrackTicks positions are kept.
                while (backtrackPos.Count >= maxBacktrackTicks)
                {
                    backtrackPos.RemoveAt(backtrackPos.Count - 1);
                }
                backtrackPos.Insert(0,transform.position);

            }
        }
        
        // WORLD BOUND CLAMP
        if (transform.position.x > GameManager.mapWidth / 2)
        {
            // Final clamp keeps the body inside the map whatever moved it this frame.
            transform.position = new Vector3(GameManager.mapWidth / 2, transform.position.y, transform.position.z);
        }
        else if (transform.position.x < -GameManager.mapWidth / 2)
        {
            transform.position = new Vector3(-GameManager.mapWidth / 2, transform.position.y, transform.position.z);
        }

    }

    /// <summary>
    /// The ultiCharge setter clamps the total to 1 and fires the ready effect.
    /// </summary>
    public void AddUltiCharge(float amount)
    {
        ultiCharge += amount*ultiChargeAddRate;
    }

    /// <summary>
    /// Keeps the charged skill aimed at targetFirePos while charging. Bombs move their ground
    /// target and held projectile; trackable skills rotate the charge container and hip. The aim
    /// collider is created here on first use and moved to oriFirePos.
    /// </summary>
    public void TrackMedium(bool isSmooth = false)
    {
        if (isReleasingMedium)
        {
            return;
        }
        if (skillDataSmall.type == "bomb")
        {
            if (!skillDataSmall.isTeleport)
            {
                bombTarget = oriFirePos;
                if (objBombTarget != null && !objBombTarget.isTracking)
                {
                    objBombTarget.StartTracking(GameManager.instance.charCtrl.targetBC == this);
                }
                if (skillMediumProjectile != null)
                {
                    // The held bomb projectile sits at the hard point, one unit toward the camera.
                    skillMediumProjectile.transform.position = currentHardPoint.position + Vector3.back;
                }
            }
        }else 
        if (skillDataSmall.trackable && !isQueuedInitRelRot)
        {
            bombTarget = default(Vector3);
            Quaternion oriRot = animChargeContainer.transform.localRotation;
            animChargeContainer.LookAt(targetFirePos, Vector3.right);
            float rotOffset = 0;
            Quaternion targetRot = Quaternion.Euler(
                animChargeContainer.transform.localRotation.eulerAngles.x + rotOffset,
                animChargeContainer.transform.localRotation.eulerAngles.y * (transform.localScale.x < 0 ? -1: 1),
                0);
            
            if (isSmooth)
            {
                // The smooth mode turns at most 180 degrees per second.
                animChargeContainer.transform.localRotation = Quaternion.RotateTowards(oriRot,targetRot,Time.deltaTime*180);
            }
            else
            {
                animChargeContainer.transform.localRotation = targetRot;
            }
            if (bone_hip != null)
            {
                SetHipRotation(rot_BoneHip.rotation);
            }
        }

        if (aimTargetObj == null)
        {
            aimTargetObj = new GameObject();
            aimTargetObj.name = "AimTargetObj "+teamId;
            aimTargetObj.transform.SetParent(transform.parent);
            var col = aimTargetObj.AddComponent<CircleCollider2D>();
            col.radius = 0.2f;
            aimTargetObj.layer = LayerMask.NameToLayer("Targ" + teamId);
            col.isTrigger = true;
        }
        aimTargetObj.transform.position = oriFirePos;
    }
    
    public void UpdateHipRelation()
    {
        rot_BoneHip.rotation = bone_hip.rotation;
    }
    public void SetHipRotation(Quaternion rot)
    {
        bone_hip.rotation = rot;
    }
    public void ShowWarningMana()
    {
        // Only for the player, and only when the warning is not already playing, so repeated calls
        // do not restart it.
        if (GameManager.instance.charCtrl.targetBC == this && hud.twnAlpha_manaWarning != null && !hud.twnAlpha_manaWarning.enabled)
        {
            hud.twnAlpha_manaWarning.ResetToBeginning();
            hud.twnAlpha_manaWarning.PlayForward();
            hud.twnAlpha_manaWarningT.ResetToBeginning();
            hud.twnAlpha_manaWarningT.PlayForward();
        }
    }

    /// <summary>
    /// Starts a melee swing. Within reach on the ground, it lifts a knocked-down enemy straight
    /// back to standing. It also aligns the detached slash container, plays the transformation
    /// attack clip when one exists, and tells the peer in multiplayer.
    /// </summary>
    public virtual void Attack()
    {
        if (isKnockdown)
        {
            return;
        }
        string clipName = currentClipName;
        if (!hasMultiExcuse)
        {
            if (clipName.In(clipNames_Attack) || clipName.In(clipNames_AttackT) || currentAttackRestTime > 0)
            {
                return;
            }
        }

        if (bcEnemy.currentKnockdownRecoverTime > 0 || bcEnemy.isKnockdownFlying)
        {
            if (heightLevel == 0)
            {
                if (Mathf.Abs(transform.position.x-bcEnemy.transform.position.x) <= meleeReach)
                {
                    // Setting the enemy's recovery to 0 ends its knockdown at once and restores
                    // its standing hit box so the swing can land.
                    bcEnemy.currentKnockdownRecoverTime = 0;
                    bcEnemy.hitBox.offset = bcEnemy.hitBoxStand.offset;
                    bcEnemy.hitBox.size = bcEnemy.hitBoxStand.size;
                    bcEnemy.hitBox.enabled = true;
                }
            }
        }

        if (attackSlashesTContainer != null)
        {
            // The slash container lives outside this character, so it is moved to the current
            // position and facing before each swing.
            if (attackSlashesTContainer.position != transform.position)
            {
                attackSlashesTContainer.position = transform.position;
            }

            if (attackSlashesTContainer.localScale != transform.localScale)
            {
                attackSlashesTContainer.localScale = transform.localScale;
            }
        }
        if (slashT_particle!=null)
        {
            slashT_particle.Play();
        }
        animator.Play(isOnTrans && animator.HasState(0,Animator.StringToHash("AttackT")) ? "AttackT" : "Attack");
        isUsingMelee = true;
        if (onTriggerAttack != null)
        {
            onTriggerAttack();
        }

        if (GameManager.instance.charCtrl.targetBC == this)
        {
            TutorialManager.OnFinishAction(TutorialAction.AttackMelee);
        }

        if (GameManager.isMultiplayer && GameManager.instance.charCtrl.targetBC == this)
        {
            StartCoroutine(SendMelee(MultiplayerController.messageRepeat));
        }
        

    }

    /// <summary>
    /// Sends the message now and repeat more times one frame apart, each through a new coroutine;
    /// with messageRepeat 2 the peer gets it three times.
    /// </summary>
    IEnumerator SendMelee(int repeat)
    {
        MultiplayerController.Instance.SendMelee();
        if (repeat > 0)
        {
            yield return new WaitForSeconds(Time.deltaTime);
            repeat--;
            StartCoroutine(SendMelee(repeat));
        }
    }
    /// <summary>
    /// Name of the first clip on base layer 0, or null when none plays.
    /// </summary>
    public string currentClipName 
    {
        get
        {
            AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);
            if (clipInfo.Length > 0)
            {
                return clipInfo[0].clip.name;
            }

            return null;
        }
    }

    /// <summary>
    /// The longest stun wins: a shorter stun still cancels actions but leaves the timer alone. FIRE
    /// characters hit by an ELECTRIC enemy, and characters with rage, ignore stun.
    /// </summary>
    public void SetStun(float duration)
    {

        if (bcEnemy.heroClass == HeroClass.ELECTRIC && heroClass == HeroClass.FIRE)
        {
            return;
        }
        
        if (duration > 0 && !isRage)
        {
            if (duration > currentStunTime)
            {
                currentStunTime = duration;
            }
            StopAllActions();
        }
    }

    /// <summary>
    /// Point just outside the enemy, 0.4 beyond both half-widths. With the enemy at x = 3 and both
    /// widths 1 on its left side, it returns 3 - (0.5 + 0.5 + 0.4) = 1.6. At equal x, it picks the
    /// side nearer the map centre.
    /// </summary>
    public Vector3 GetMeleeApproachPos()
    {
        Vector3 newDasPos = new Vector3();

        float distance = 0.4f;


        bool isLeft = true;
        if (transform.position.x == bcEnemy.transform.position.x)
        {
            isLeft = transform.position.x > 0;
        }
        else
        {
            isLeft = transform.position.x < bcEnemy.transform.position.x; 
        }

        newDasPos = bcEnemy.transform.position + (isLeft ? Vector3.left : Vector3.right) *
                    (bcEnemy.hitBox.size.x / 2 + hitBox.size.x / 2 + distance);

        return newDasPos;
    }
    
    /// <summary>
    /// Applies one hit and returns the damage dealt. Steps: turn toward strong hits, shake the
    /// camera, stun, cancel projectiles and charging, scale damage by stats, convert part of it to
    /// mana when blocking, apply boosters, round up, subtract health, fill ultimate bars, update
    /// the attacker's stats and add score.
    /// </summary>
    public virtual float TakeHit(float damage, AttackBox sourceAttack, Vector3 hitPos)
    {
        if (damage < 0)
        {
            damage = 0;
        }
        
        #region //---- FACING
        if (sourceAttack != null)
        {
            // Melee hits and projectiles with powerMult 3 or more turn the victim toward the
            // attacker.
            if (sourceAttack.isMelee || sourceAttack.powerMult >= 3)
            {
                if (bcEnemy.transform.position.x <= transform.position.x)
                {
                    if (transform.localScale.x < 0)
                    {
                        SetFacingDirection(true);
                    }
                }
                else if (bcEnemy.transform.position.x > transform.position.x)
                {
                    if (transform.localScale.x > 0)
                    {

                        SetFacingDirection(false);
                    }

                }
            }
        }
        #endregion

        #region //---- CAMERA SHAKE
        if (sourceAttack != null)
        {
            if (sourceAttack.isMelee)
            {
                CameraFollow.instance.OnHit(transform.position,sourceAttack.owner.isOnTrans && (sourceAttack.owner.attackSlashesTContainer != null || sourceAttack.isSloMoT), sourceAttack.owner.isOnTrans && sourceAttack.owner.isTransMelee);
                if (sourceAttack.powerMult > 1)
                {
                    // Hit counters are kept on the attacker (bcEnemy), not the victim.
                    bcEnemy.totalHeavyAttackHits++;
                }
                else
                {
                    bcEnemy.totalMeleeHits++;
                }
            }
            if (sourceAttack.owner.isOnTrans && sourceAttack.isDimT)
            {
                CameraFollow.instance.Dim(true,0.2f,0.2f);
            }
            
            #endregion
            if (sourceAttack.canDisrupt)
            {
                // Normal hits stun for half of stunTime and heavy hits for 1.5 times. Melee from a
                // rage or keenMelee attacker counts as heavy with a further ×1.5, so a stunTime of
                // 0.4 gives 0.2, 0.6 or 0.9.
                var stun = ConfigManager.stunTime;
                var hitType = sourceAttack.hitType;
                if (sourceAttack.owner.isRage || sourceAttack.owner.isKeenMelee)
                {
                    if (sourceAttack.isMelee)
                    {
                        hitType = AttackBox.HitType.Heavy;
                        stun *= 1.5f;
                    }
                }

                switch (hitType)
                {

                    case AttackBox.HitType.Normal:
                        SetStun(stun * 0.5f);
                        break;
                    case AttackBox.HitType.Heavy:
                        SetStun(stun * 1.5f);
                        break;
                }
            }

            if (TutorialManager.instance != null && TutorialManager.instance.isOn && teamId == 1 && sourceAttack.skillData != null)
            {
                if (TutorialManager.instance.listeningTutAction == TutorialAction.Hit3Times)
                {
                    if (sourceAttack.skillData.type == "kame" && !sourceAttack.isMelee)
                    {
                        TutorialManager.instance.kameHitTimes++;
                        if (TutorialManager.instance.kameHitTimes == 3)
                        {
                            TutorialManager.OnFinishAction(TutorialAction.Hit3Times);
                        }
                    }
                }
                else if (sourceAttack.skillData.type == "kame" && sourceAttack.powerMult == sourceAttack.maxPowerMult)
                {
                    TutorialManager.OnFinishAction(TutorialAction.FireSkill2Full);
                }
                else if (sourceAttack.skillData.type == "bomb" && sourceAttack.powerMult == sourceAttack.maxPowerMult)
                {
                    TutorialManager.OnFinishAction(TutorialAction.FireSkill3Full);

                }else if (sourceAttack.skillData.type == "throw")
                {
                    TutorialManager.OnFinishAction(TutorialAction.FireSkill1Quick);
                    
                }
            }
            
        }

        currentGenHPDelay = genHPDelay;


        for (var i = 0; i < myProjectiles.Count; i++)
        {
            if (myProjectiles[i].isCanceledOnGotHit)
            {
                myProjectiles[i].gameObject.SetActive(false);
            }
        }
        if (sourceAttack.hitType == AttackBox.HitType.Knockdown ||bcEnemy.heroClass != HeroClass.ELECTRIC || heroClass != HeroClass.FIRE)
        {
            CancelAllCharging();
        }

        #region //---- CALCULATE ACTUAL DAMAGE

        #region //---- APPLY STAT-BASED DAMAGE (UPGRADES, EMBLEM)
        float calculatedDmg = 1;
        if (sourceAttack.isMelee)
        {
            // With attacker upgradeMelee 0.2, defender upgradeArmor 0.1, bonusMelee 1.1 and
            // bonusArmor 1.2: (1 + 0.2 - 0.1) × 1.1 × (2 - 1.2) = 1.1 × 0.88 = 0.968.
            calculatedDmg *= (1 + sourceAttack.owner.upgradeMelee - upgradeArmor);
            calculatedDmg *= sourceAttack.owner.bonusMelee*(2-bonusArmor);
        }else
        {
            calculatedDmg *= (1 + sourceAttack.owner.upgradeSpell - upgradeResist);
            calculatedDmg *= sourceAttack.owner.bonusSpell*(2-bonusResist);
        }
        #endregion
        #endregion

        float actualDmg = isImmortal? 0 :damage * calculatedDmg*damageTakenMult;
        actualDmg -= actualDmg * prDiffResistBonus;
        // Hitting a knocked-down target with a skill that carries its owner multiplies the damage
        // and shows a message.
        if (isKnockdown && sourceAttack != null && (sourceAttack.skillData != null && sourceAttack.skillData.carryOwner))
        {
            actualDmg *= ConfigManager.jumpOnKnockedDownBonus;
            GameManager.instance.ShowMessageEffectAt(transform.position,"BRUTAL",Color.white,100,new Color(1,0,0,1),3);
        }
        if (onGettingAttacked != null)
        {
            onGettingAttacked();
        }
        hud.FadeHP(health / maxHealth);
        #region //---- BLOCKING LOGIC
        bool isShielded = false;
        // isBlocking is true in idle as well as in Block, so an idle character converts every hit
        // except knockdown hits. With maxHealth 1000, ratio 0.5 and 100 damage, the mana cost is
        // 5% of the bar; with enough mana, health loses 50.
        if (isBlocking && sourceAttack != null && sourceAttack.hitType != AttackBox.HitType.Knockdown)
        {
            float actDmgToManaUnit = actualDmg/maxHealth*shieldHealthToMana;
            float healthLeft = 0;
            hud.FadeMP(mana/maxMana, false);
            if (mana/maxMana < actDmgToManaUnit)
            {
                // With too little mana, only a share of the conversion applies. With 2% mana left
                // against a 5% cost, health loses 100 × (1 - 0.5 × 0.02 / 0.05) = 80 and mana
                // empties.
                healthLeft = actualDmg * (1- shieldHealthToMana *((mana / maxMana)/actDmgToManaUnit));
                mana = 0;
            }
            else
            {
                healthLeft = actualDmg * (1- shieldHealthToMana);
                mana -= (actDmgToManaUnit * maxMana);
            }
            actualDmg = healthLeft;
            isShielded = true;
        }
        #endregion

        if (teamId == 1)
        {
            actualDmg *= GameManager.instance.dmgBooster;
        }
        // Damage is rounded up to whole points. mydamage is limited to the remaining health so
        // score does not count overkill.
        actualDmg = Mathf.CeilToInt(actualDmg);
        float mydamage = actualDmg;
        if (health < actualDmg)
        {
            mydamage = health;
        }
        health -= actualDmg;

        #region // HIT EFFECT XP
        if (sourceAttack.canDisrupt || damage > 0)
        {
            GameManager.instance.ShowDmgNumEffectAt(hitPos,actualDmg,isShielded);
        }
        #endregion

        #region // ULTIMATE CHARGE
        float actUltCharge = 0;
        switch (sourceAttack.hitType)
        {
            case AttackBox.HitType.Normal:
                // Base ultimate gain per hit type: 0.02, 0.04, 0.06. Non-melee kame hits double it
                // and bombs multiply it by 2.5, so a heavy kame gives 0.08 before the rates below.
                actUltCharge = 0.02f;
                break;
            case AttackBox.HitType.Heavy:
                actUltCharge = 0.04f;
                break;
            case AttackBox.HitType.Knockdown:
                actUltCharge = 0.06f;
                break;
            

        }

        if (!sourceAttack.isMelee)
        {
            switch (sourceAttack.abType)
            {
                case AttackBoxType.Kame:
                    actUltCharge *= 2;
                    break;
                case AttackBoxType.Bomb:
                    actUltCharge *= 2.5f;
                    break;
            }
        }

        if (sourceAttack.skillData != null && sourceAttack.skillData.id == "Spirit Bomb 4 T")
        {
            actUltCharge /= 5;
        }
        // Both fighters gain: the victim at ultiChargeTakeHitRate, and the attacker at
        // ultiChargeHitRate when the attack box allows it, each only while its transformation is
        // unlocked and inactive.
        if (!isOnTrans && isTransUnlocked)
        {
            AddUltiCharge(actUltCharge* ConfigManager.ultiChargeTakeHitRate);
        }
        if (!bcEnemy.isOnTrans && bcEnemy.isTransUnlocked && sourceAttack.addsOwnerUltiCharge)
        {
            bcEnemy.AddUltiCharge(actUltCharge*ConfigManager.ultiChargeHitRate);
        }

        if (sourceAttack != null)
        {
            if (sourceAttack.skillData != null)
            {
                // Per-skill hit, damage and knockdown stats go to the attacker.
                switch (sourceAttack.skillData.type)
                {
                    case "throw":
                        bcEnemy.skill1totalHits++;
                        bcEnemy.skill1totalDamage += actualDmg;
                        break;
                    case "kame":
                        bcEnemy.skill2totalHits++;
                        bcEnemy.skill2totalDamage += actualDmg;
                        if (sourceAttack.powerMult == sourceAttack.maxPowerMult)
                        {
                            bcEnemy.skill2totalKnockdowns++;
                        }
                        break;
                    case "bomb":
                        bcEnemy.skill3totalHits++;
                        bcEnemy.skill3totalDamage += actualDmg;
                        if (sourceAttack.powerMult == sourceAttack.maxPowerMult)
                        {
                            bcEnemy.skill3totalKnockdowns++;
                        }
                        break;
                    case "shield":
                        bcEnemy.totalShieldKnockdowns++;
                        break;
                }
            }

            if (sourceAttack.isMelee)
            {
                if (sourceAttack.powerMult > 1)
                {
                    bcEnemy.totalHeavyAttackDamage += actualDmg;
                }
                else
                {
                    bcEnemy.totalMeleeDamage += actualDmg;
                }
            }
            
        }
        #endregion

        #region // SCORE ADD
        // Score and combo only grow when the victim is not the player.
        if (GameManager.instance.charCtrl.targetBC != this)
        {
            float scrToAdd = 100 * mydamage / maxHealth;
            GameManager.instance.score += scrToAdd + (scrToAdd * GameManager.instance.comboBonusRate);
            GameManager.instance.AddCombo(sourceAttack.isMelee,sourceAttack.hitType);
        }

        if (GameManager.instance.charCtrl.targetBC != this && health <= 0)
        {
            GameManager.instance.lastHitDamage = actualDmg;
            GameManager.instance.totalLastHitDamage += actualDmg;
        }
        #endregion
        return actualDmg;
    }

    /// <summary>
    /// Stops any charge, focus, release coroutine or pending fire lock, and clears the skill
    /// triggers so a queued fire cannot play after being interrupted.
    /// </summary>
    private void CancelAllCharging()
    {
        if (currentMediumChargeTime > 0)
        {
            CancelMedium();
        }

        if (isUsingFocus)
        {
            StopUsingFocus();
        }

        remainingKiblastShots = -1;
        totalMedChargeMult = 0;
        if (isReleasingMedium)
        {
            isReleasingMedium = false;
            StopCoroutine(releaseMediumRoutine);
        }

        if (currentFireFinishingTime > 0)
        {
            currentFireFinishingTime = 0;
            // The finishing lock is ended early and flagged as broken.
            isBreakingFireFinishingTime = true;
        }
        animator.ResetTrigger("UseKame");
        animator.ResetTrigger("UseThrow");
        animator.ResetTrigger("UseBomb");
        animator.ResetTrigger("FireSkill");
        animator.ResetTrigger("Attack");
    }
    /// <summary>
    /// Per-round reset: loads stats on the first spawn only, clears timers, debuffs, cooldowns and
    /// callbacks, refills health and mana, places the character on the ground lane and rebuilds the
    /// transformation slashes. It sets the bomb marker's max multiplier from slot 2 and saves the
    /// alive-particle sizes used by focus.
    /// </summary>
    public virtual void Spawn()
    {
        canDie = true;
        if (statData == null)
        {
            // LoadStats sets statData, so later spawns keep the stats from the first one.
            LoadStats();
        }

        isDead = false;
        if (transMatFades != null && transMatFades.Length > 0)
        {
            for (var i = 0; i < transMatFades.Length; i++)
            {
                transMatFades[i].InstantFadeOut();
            }
        }
        currentBomb = null;
        isLackOfMana = false;
        currentBacktrackCooldown = -1;
        currentBacktrackRecordTime = -1;
        currentBacktrackTime = -1;
        curFrozenDur = -1;
        curFearDur = -1;
        dashXOverride = null;
        // A fresh dictionary clears every cooldown between rounds.
        skillsCooldown = new Dictionary<string, float>();
        ResetBlockerAnimTriggers();
        animator.SetBool("IsDead", false);
        hitBox.enabled = true;
        clickBox.enabled = true;
        health = maxHealth;

        mana = maxMana;
        targetDashPos = transform.position;
        isDashing = false;
        heightLevel = 0;

        isFlying = false;
        curAnimSpeed = 1;
        animDebuffRate = 1;
        hud.txtHP.color = Color.white;
        hud.twnAlpha_debuff.PlayReverse();
        onTriggerAttack = null;
        onDashFinish = null;
        StopAllActions();
        spawnX = transform.position.x;
        hud.progUltimate.fill.color = mainColor * 0.85f;
        hud.progUltimate.fill.SetAlpha(0.85f);

        if (attackSlashesTContainer != null)
        {
            InitAttackSlashesT();
        }

        objBombTarget.maxMult = GetSkillDataAt(2).maxMult;
        
        if (aliveParticles.Length > 0)
        {
            oriAliveParticleSize = new float[aliveParticles.Length];
            for (int i = 0; i < aliveParticles.Length; i++)
            {
                aliveParticles[i].Play();
                // Saved here so UseSkillFocus can double these sizes and StopUsingFocus can
                // restore them.
                oriAliveParticleSize[i] = aliveParticles[i].startSize;
            }
        }
    }

    public void PlayAnimWin()
    {
        twnAlpha_Glasses.ResetToBeginning();
        twnAlpha_Glasses.PlayForward();
        twnPos_Glasses.ResetToBeginning();
        twnPos_Glasses.PlayForward();
    }
    /// <summary>
    /// Animation event. The bomb's ray is cast once, when the bomb was waiting for it.
    /// </summary>
    public void OnAnimLaunchBombFinish()
    {
        if (currentBomb != null)
        {
            var bomb = currentBomb.GetComponent<SkillBomb>();
            if (bomb.isWaitingForCastRay)
            {
                bomb.isWaitingForCastRay = false;
                bomb.CastBombRay();

            }
        }
    }

    /// <summary>
    /// Ends this fighter: cancels charging, leaves the transformation, plays a knockdown away from
    /// the enemy, sets health to 0 and hands the win to the enemy. It does nothing when already
    /// dead or when canDie is false.
    /// </summary>
    public virtual void Die()
    {
        if (isDead || !canDie)
        {
            return;
        }

        CancelAllCharging();
        if (isOnTrans)
        {
            DoTransformation(true);
        }
        GameManager.instance.isBothAlive = false;

        animator.SetBool("IsDead", true);
        PlayAnimGetHitKnockdown((bcEnemy.transform.position.x > transform.position.x));
        isDead = true;
        if (health > 0)
        {
            health = 0;
        }
        PlayDyingVoice();
        
        GameManager.instance.SetWin(bcEnemy);
        for (int i = 0; i < aliveParticles.Length; i++)
        {
            aliveParticles[i].Stop();
        }
    }

    public void PlayTeleportSound()
    {
        PlaySound(GameManager.instance.acTeleport);
    }
    public void PlayGetHitMiniShield()
    {
        PlaySound(GameManager.instance.acMiniShieldHit);
    }
    public void PlayDyingVoice()
    {
        PlayVoice(isFemale ?GameManager.instance.acDie_girl : GameManager.instance.acDie);
    }

    public void PlayGetHitLightVoice()
    {
        PlayVoice(isFemale ? GameManager.instance.acGetHitLight_girl : GameManager.instance.acGetHitLight);
    }
    public void PlayGetHitHeavyVoice()
    {
        PlayVoice(isFemale ? GameManager.instance.acGetHitHeavy_girl : GameManager.instance.acGetHitHeavy);
    }

    /// <summary>
    /// Plays a random clip from the set on the voice mixer group, with this character's pitch,
    /// lower volume for female voices and a linear 50-unit falloff.
    /// </summary>
    public void PlayVoice(AudioClip[] acs)
    {
        AudioSource aso = PlaySound(acs);
        aso.outputAudioMixerGroup = AudioManager.instance.mixerGroupSFX_Voice;
        aso.pitch = voicePitch;
        aso.volume = isFemale?0.35f:1f;
        aso.rolloffMode = AudioRolloffMode.Linear;
        aso.maxDistance = 50;
        aso.minDistance = 50;
    }
    /// <summary>
    /// Picks one clip at random and plays it at this character's position.
    /// </summary>
    public AudioSource PlaySound(AudioClip[] acs)
    {
        AudioClip ac = acs[UnityEngine.Random.Range(0,acs.Length)];
        AudioSource aso = AudioManager.instance.Play(ac, true,transform.position);
        return aso;
    }
    public virtual bool isBusyPlayingAnim()
    {
        return false;
    }

    /// <summary>
    /// Each call takes a new pooled emblem and attaches it to this character.
    /// </summary>
    public void AttachEmblem(string id)
    {
        emblemId = id;
        objEmblem = PoolManager.GetObject("Prefabs/Effects/Emblem").GetComponent<Emblem>();
        objEmblem.Init(emblemId,transform);

        

    }
    /// <summary>
    /// Computes all battle stats. It first works out whether this is the player, the AI or the
    /// multiplayer opponent, and from that the hero level, upgrade level, power rating and emblem.
    /// Then health, mana, damage, crit and block values come from config plus upgrades, emblem and
    /// hero level. Finally, enemy difficulty boosters scale the opponent's totals.
    /// </summary>
    public virtual void LoadStats()
    {
        isTransMelee = ConfigManager.CONFIG_CHARACTERS[name]["isTransMelee"].ToBool();
        Debug.Log("AI UPGRADE LEVEL: "+GameManager.aiUpgradeLevel);
        heroClass = (HeroClass)Utils.GetEnumValueByIndex<HeroClass>( ConfigManager.CONFIG_CHARACTERS[name]["type"].ToInt());
        if (GameManager.instance.charCtrl.targetBC == this)
        {
            isTransUnlocked = ConfigManager.DATA_GAMESAVE["bosses"][name]["isTransUnlocked"].ToBool() || GameManager.instance.isTraining;
              heroLevel = (int) ConfigManager.GetHeroLevel(name);
            powerRating = ConfigManager.GetPowerRating(name);
        }else if (GameManager.instance.aiCtrl.targetBC == this)
        {
            
            if (GameManager.gameType == GameType.Galaxy)
            {
                this.heroLevel = GameManager.aiExpLevel;
            }else if (GameManager.gameType == GameType.Story)
            {
                this.heroLevel = Mathf.RoundToInt(5* (GameManager.stageLevel/ConfigManager.maxStageLevel));
                // The AI upgrade level is capped just below the next hero level's range: hero
                // level 2 caps it at 29.
                GameManager.aiUpgradeLevel = Mathf.Clamp(Mathf.RoundToInt(50 * (GameManager.stageLevel / ConfigManager.maxStageLevel)),0,((this.heroLevel+1)*10)-1);
            }
            else
            {
                string enemyId = GameManager.instance.charCtrl.targetBC.name;
                heroLevel = (int) ConfigManager.GetHeroLevel(enemyId);
                int totalUpgradeLvel = 0;
                for (int i = 0; i < ConfigManager.DATA_GAMESAVE["bosses"][enemyId]["upgrades"].Count; i++)
                {
                    totalUpgradeLvel += ConfigManager.DATA_GAMESAVE["bosses"][enemyId]["upgrades"][i].ToInt();
                }

                // In other modes the AI mirrors the player's hero level and averages the player's
                // six upgrade levels with integer division, so a total of 20 gives 3.
                GameManager.aiUpgradeLevel = (int)(totalUpgradeLvel/6);
            }

            GameManager.aiPowerRating = Mathf.RoundToInt(ConfigManager.GetPowerRatingAi(name, GameManager.aiUpgradeLevel, heroLevel));
            
            powerRating = GameManager.aiPowerRating;
            // The AI can transform from stage 7 on, in training, in an awakened Galaxy match, or
            // in Versus when the player can transform or the AI's power rating is above 12.5% of
            // the maximum.
            isTransUnlocked = GameManager.stageLevel >= 7 || GameManager.instance.isTraining || GameManager.gameType == GameType.Galaxy && GameManager.isGalaxyAwaken || GameManager.gameType == GameType.Versus && ((GameManager.instance.charCtrl.targetBC.isTransUnlocked) || GameManager.aiPowerRating > ConfigManager.maxAIPowerRating*0.125f);
        }


        Debug.Log("LOADSTATS POWERRATING: "+powerRating + " "+ name);
        if (GameManager.instance.aiCtrl.targetBC == this)
        {
            Debug.Log("AI HERO LEVEL "+heroLevel+"; AI UPGRADE LEVEL "+GameManager.aiUpgradeLevel);
        }

        float rangeMult = GameManager.gameType == GameType.Story || GameManager.mapId == "Training"
                              || GameManager.gameType == GameType.Galaxy ? 1 :1+ ConfigManager.versusBonusIncr*GameManager.versusGameIndex;
        emblemQuantityAdd = 0;
        JsonData emblemExtraData = null;

        // The emblem is chosen in the first game only; later games reuse the ids saved per team.
        if (GameManager.instance.gameNumber == 0)
        {

            if (GameManager.instance.charCtrl.targetBC == this)
            {
                emblemId = ConfigManager.DATA_GAMESAVE["bosses"][name]["emblem"].ToString();
            }else if (GameManager.instance.mpCharCtrl.targetBC == this)
            {
                emblemId = MultiplayerController.Instance.enemyEmblemId;
            }else if (GameManager.gameType == GameType.Galaxy)
            {
                if (GameManager.isPlanetBoss)
                {
                    emblemId = GameManager.currentPlanetData["dropType"].ToString();
                    emblemLevel = UnityEngine.Random.Range(GameManager.currentPlanetData["dropLevel"][0].ToInt(),
                        GameManager.currentPlanetData["dropLevel"][1].ToInt() + 1);
                    emblemQuantityAdd = emblemLevel;

                }



            }
            else
            {
                    float chance = 0; 
                    // Chance is 0 up to hero level 1, otherwise 0.2 + 0.5 × upgrade / 50 + 0.5 ×
                    // hero / 5. Upgrade 25 and hero 3 give 0.2 + 0.25 + 0.3 = 0.75.
                    chance = heroLevel <= 1? 0: (0.2f+ (0.5f*GameManager.aiUpgradeLevel/50+0.5f*heroLevel/5));

                float[] emblemRates = new float[ConfigManager.CONFIG_Equips["emblem"].Count];
                int favIndex = ConfigManager.CONFIG_Equips["emblem"].GetIndexByKey(ConfigManager.CONFIG_CHARACTERS[name]["favoriteEmblem"].ToString());
                for (int i = 0; i < emblemRates.Length; i++)
                {
                    // The favourite emblem gets weight length / 4 (integer division) and every
                    // other emblem weight 1; with 8 emblems the favourite has weight 2.
                    emblemRates[i]= (i==favIndex?emblemRates.Length/4:1);
                }
                int emblemIndex = Utils.RollChance(emblemRates);

                if (chance >= Random.value)
                    {
                        emblemId = ConfigManager.CONFIG_Equips["emblem"].GetKeyByIndex(emblemIndex);
                    }
            }

        }else
        {
            if (teamId == 0)
            {
                emblemId = GameManager.instance.emblemId0;
            }else{
                emblemId = GameManager.instance.emblemId1;
            }
        }

        if (GameManager.forceNoEmblem || GameManager.instance.isTraining)
        {
            emblemId = null;
        }
        JsonData emblemData = null;
        if (!string.IsNullOrEmpty(emblemId))
        {
            emblemData = ConfigManager.CONFIG_Equips["emblem"][emblemId]["stats"];

            AttachEmblem(emblemId);

            if (teamId == 0)
            {
                GameManager.instance.emblemId0 = emblemId;
            }
            else
            {
                GameManager.instance.emblemId1 = emblemId;
            }
            if (GameManager.instance.charCtrl.targetBC == this)
            {
                emblemQuantityAdd = ConfigManager.DATA_GAMESAVE["equipped"]["emblems"][emblemId].ToFloat();
            }else if (GameManager.instance.mpCharCtrl.targetBC == this)
            {
                emblemQuantityAdd = MultiplayerController.Instance.enemyEmblemLevel;
            }else if (GameManager.gameType != GameType.Galaxy)
            {
                emblemQuantityAdd =
                    Mathf.Round(UnityEngine.Random.Range(0, GameManager.stageLevel / ConfigManager.maxStageLevel) * ConfigManager.maxEmblemQuantity);
                emblemLevel = Mathf.CeilToInt(emblemQuantityAdd);

            }

        }
        float realQ = emblemQuantityAdd;
        // Quantity above 1 adds (quantity - 1) × emblemQuantityAddPercent percent; quantity 5 at
        // 10 percent gives 0.4.
        if (emblemQuantityAdd > 1)
        {
            emblemQuantityAdd--;
            emblemQuantityAdd *= ConfigManager.emblemQuantityAddPercent*0.01f;
        }
        else
        {
            emblemQuantityAdd = 0;
        }
        

        if (statData == null)
        {
            statData = ConfigManager.CONFIG_CHARACTERS[this.gameObject.name];
        }

        sonicId = ConfigManager.DATA_GAMESAVE["bosses"][name]["sonic"].ToString();

        sonicBlastData = ConfigManager.CONFIG_SmallSkillData[sonicId];

        heavyAttackData = ConfigManager.CONFIG_SmallSkillData["Heavy Attack"];

        upgradeArmor = 0;
        upgradeResist = 0;
        upgradeMelee = 0;
        upgradeSpell = 0;
        
        // Order of the opponent's stat array received in multiplayer.
        List<string> statKeys = new List<string>(){"Health","Mana","Armor","Resist","Melee","Spell"};
        if (GameManager.instance.charCtrl.targetBC == this)
        {
            upgradeArmor = ConfigManager.GetCurrentUpgradeAmount("Armor",name);
            upgradeResist = ConfigManager.GetCurrentUpgradeAmount("Resist",name);
            upgradeMelee = ConfigManager.GetCurrentUpgradeAmount("Melee",name);
            upgradeSpell = ConfigManager.GetCurrentUpgradeAmount("Spell",name);
            


        }else if (GameManager.instance.mpCharCtrl.targetBC == this)
        {
            upgradeArmor = ConfigManager.GetUpgradeAmount("Armor", MultiplayerController.Instance.enemyStats[statKeys.IndexOf("Armor")]);
            upgradeResist = ConfigManager.GetUpgradeAmount("Resist", MultiplayerController.Instance.enemyStats[statKeys.IndexOf("Resist")]);
            upgradeMelee = ConfigManager.GetUpgradeAmount("Melee", MultiplayerController.Instance.enemyStats[statKeys.IndexOf("Melee")]);
            upgradeSpell = ConfigManager.GetUpgradeAmount("Spell", MultiplayerController.Instance.enemyStats[statKeys.IndexOf("Spell")]);
        }
        else
        {
                upgradeMelee = ConfigManager.GetUpgradeAmount("Melee", GameManager.aiUpgradeLevel);
                upgradeSpell = ConfigManager.GetUpgradeAmount("Spell", GameManager.aiUpgradeLevel);
                upgradeArmor = ConfigManager.GetUpgradeAmount("Armor", GameManager.aiUpgradeLevel);
                upgradeResist = ConfigManager.GetUpgradeAmount("Resist", GameManager.aiUpgradeLevel);                
        }
        // Each hero level adds the amount of ten upgrade levels to melee and spell.
        upgradeMelee += ConfigManager.GetUpgradeAmount("Melee", 10 * heroLevel);

        upgradeSpell += ConfigManager.GetUpgradeAmount("Spell", 10*heroLevel);


        
        // Emblem stats are percentages turned into fractions. The quantity bonus adds only to
        // positive stats, and the sum is scaled by equippedEmblemBonus. emblemExtraData stays null
        // in this method, so its terms add 0.
        if (emblemData != null)
        {
            float armor = emblemData["Armor"].ToFloat() * 0.01f;
            if (armor > 0)
            {
                armor += emblemQuantityAdd;
            }

            upgradeArmor += armor * ConfigManager.equippedEmblemBonus + (emblemExtraData == null ? 0 : emblemExtraData["Armor"].ToFloat());
            float resist = emblemData["Resist"].ToFloat()*0.01f;
            if (resist > 0)
            {
                resist += emblemQuantityAdd;
            }


            upgradeResist += resist * ConfigManager.equippedEmblemBonus + (emblemExtraData == null ? 0 : emblemExtraData["Resist"].ToFloat());
            float melee = emblemData["Melee"].ToFloat()*0.01f;
            if (melee > 0)
            {
                melee += emblemQuantityAdd;
            }


            upgradeMelee +=melee*ConfigManager.equippedEmblemBonus + (emblemExtraData == null ? 0 : emblemExtraData["Melee"].ToFloat());
            float spell = emblemData["Spell"].ToFloat()*0.01f;
            if (spell > 0)
            {
                spell += emblemQuantityAdd;
            }


            upgradeSpell += spell*ConfigManager.equippedEmblemBonus+ (emblemExtraData == null ? 0 : emblemExtraData["Spell"].ToFloat());
        }
        genHPPerSec = statData["genHPPerSec"].ToFloat();
        
        // Max health = base + upgrades, raised by the emblem percentage (the quantity bonus counts
        // twice for the player and the multiplayer opponent), plus ten upgrade levels per hero
        // level, then times healthBonus.
        maxHealth =  statData["health"].ToFloat();
        if (GameManager.instance.charCtrl.targetBC == this)
        {
            maxHealth += ConfigManager.GetCurrentUpgradeAmount("Health",name);
        }else if (GameManager.instance.mpCharCtrl.targetBC == this)
        {
            maxHealth += ConfigManager.GetUpgradeAmount("Health",MultiplayerController.Instance.enemyStats[statKeys.IndexOf("Health")]);
        }
        else
        {
                maxHealth += ConfigManager.GetUpgradeAmount("Health", GameManager.aiUpgradeLevel);
        }

        if (emblemData != null)
        {
            float maxHP = emblemData["Health"].ToFloat() * 0.01f;
            if (maxHP > 0)
            {
                maxHP += emblemQuantityAdd * ((GameManager.instance.charCtrl.targetBC == this || GameManager.instance.mpCharCtrl.targetBC == this) ? 2 : 1);
            }

            maxHealth += maxHealth * maxHP * ConfigManager.equippedEmblemBonus + (maxHealth *(emblemExtraData==null?0:emblemExtraData["Health"].ToFloat()));
            float genHP = emblemData["HP Regen"].ToFloat() * 0.01f;
            if (genHP > 0)
            {
                genHP += emblemQuantityAdd;
            }
            genHPPerSec += (genHPPerSec * genHP * ConfigManager.equippedEmblemBonus) + (genHPPerSec *(emblemExtraData==null?0:emblemExtraData["HP Regen"].ToFloat()));
            
        }
        maxHealth += ConfigManager.GetUpgradeAmount("Health", 10 * heroLevel);

        maxHealth *= statData["healthBonus"].ToFloat();
        health = maxHealth;

        genManaPerSec = statData["genManaPerSec"].ToFloat();
        flyManaPerSec = statData["flyManaPerSec"].ToFloat();
        
        // Max mana follows the same chain as health, with the emblem quantity counted once.
        maxMana = statData["mana"].ToFloat();
        if (GameManager.instance.charCtrl.targetBC == this)
        {
            maxMana += ConfigManager.GetCurrentUpgradeAmount("Mana",name);
        }else if (GameManager.instance.mpCharCtrl.targetBC == this)
        {
            maxMana += ConfigManager.GetUpgradeAmount("Mana",MultiplayerController.Instance.enemyStats[statKeys.IndexOf("Mana")]);
        }
        else
        {
                maxMana += ConfigManager.GetUpgradeAmount("Mana", GameManager.aiUpgradeLevel);
        }

        if (emblemData != null)
        {
            float maxMp = emblemData["Mana"].ToFloat() * 0.01f;
            if (maxMp > 0)
            {
                maxMp += emblemQuantityAdd;
            }

            maxMana += maxMana * maxMp * ConfigManager.equippedEmblemBonus + (maxMana * (emblemExtraData == null ? 0 : emblemExtraData["Mana"].ToFloat()));
            float genMp = emblemData["MP Regen"].ToFloat() * 0.01f;
            if (genMp > 0)
            {
                genMp += emblemQuantityAdd;
            }
            genManaPerSec += (genManaPerSec * genMp * ConfigManager.equippedEmblemBonus) + (genManaPerSec * (emblemExtraData == null ? 0 : emblemExtraData["MP Regen"].ToFloat()));
        }
        maxMana += ConfigManager.GetUpgradeAmount("Mana", 10 * heroLevel);

        maxMana *= statData["manaBonus"].ToFloat();
        mana = maxMana;

        baseDamage = statData["damage"].ToFloat();
        moveSpeed = statData["moveSpeed"].ToFloat();

        manaPerMeleeHit = statData["manaPerMeleeHit"].ToFloat();
        genHPDelay = statData["genHPDelay"].ToFloat();


        genUltiPerSec = statData["genUltiPerSec"].ToFloat();

        this.maxUlti = statData["maxUlti"].ToFloat();

        #region ///--- HIT STUN LOADSTATS
        hitStunTime = statData["hitStunTime"].ToFloat();
        #endregion

        meleeRestTime = statData["meleeRestTime"].ToFloat();
        #region ///--- CHARGE LOADSTATS
        critRate = statData["critRate"].ToFloat();
        critMult = statData["critMult"].ToFloat();
        if (heroClass == HeroClass.FIRE)
        {
            critRate += ConfigManager.CONFIG_Game["fireCritRateAdd"].ToFloat();
            critMult += ConfigManager.CONFIG_Game["fireCritMultAdd"].ToFloat();
        }

        if (emblemData != null)
        {
            float cr = emblemData["Crit Rate"].ToFloat()*0.01f;
            if (cr > 0)
            {
                cr += emblemQuantityAdd;
            }
            critRate += cr *ConfigManager.equippedEmblemBonus + (emblemExtraData == null ? 0 : emblemExtraData["Crit Rate"].ToFloat());
            float cp =  emblemData["Crit Power"].ToFloat()*0.01f;
            if (cp > 0)
            {
                cp += emblemQuantityAdd;
            }
            critMult += cp*ConfigManager.equippedEmblemBonus + (emblemExtraData == null ? 0 : emblemExtraData["Crit Power"].ToFloat());
        }
        #endregion

        #region ///--- BLOCK LOADSTATS
        shieldHealthToMana = statData["shieldHealthToMana"].ToFloat();
        canBlockHeavy = statData["canBlockHeavy"].ToBool();
        #endregion

        EquipSmallSkill(0);

        string ulti = ConfigManager.DATA_GAMESAVE["bosses"][name]["ulti"].ToString();
        if (!string.IsNullOrEmpty(ulti))
        {
            skillDataUlti = SkillData.FromJson(ConfigManager.CONFIG_SKILLS["ulti"][ConfigManager.DATA_GAMESAVE["bosses"][name]["ulti"].ToString()]);

        }

        bonusArmor = statData["armorBonus"].ToFloat();
        bonusResist = statData["resistBonus"].ToFloat();
        bonusMelee = statData["meleeBonus"].ToFloat();
        bonusSpell = statData["spellBonus"].ToFloat();

        // Turns the percentage rates from config into fractions of max per second; focus regen is
        // derived after this conversion.
        genHPPerSec *= 0.01f;
        genManaPerSec *= 0.01f;
        focusManaPerSec = genManaPerSec * ConfigManager.focusManaRegenMult;
        flyManaPerSec *= 0.01f;

        if (attackBoxes != null)
        {
            foreach (AttackBox ab in attackBoxes)
            {
                // Every attack box takes the character's stun time and base damage; the heavy
                // attack gets three times the base.
                ab.stunTime = hitStunTime;
                ab.damage = baseDamage;
            }
        }

        if (abHeavyAttack != null)
        {
            abHeavyAttack.damage = baseDamage*3;
        }
        // Enemy difficulty scaling. System bosses are stronger or weaker depending on their
        // status; in Versus from the second game on, the multiplier is (index - 1) × (1 +
        // versusIncrRate), so index 3 with a rate of 0.1 gives 2.2.
        float tmpMultEnemyDifficultyBooster = 1;
        if (GameManager.instance.charCtrl.targetBC != this)
        {
            if (GameManager.gameType == GameType.Galaxy && GameManager.isSystemBoss)
            {
                if (GameManager.systemBossStatus == 0)
                {
                    tmpMultEnemyDifficultyBooster = ConfigManager.systemBossStrengthenRate;
                }else if (GameManager.systemBossStatus == -1)
                {
                    tmpMultEnemyDifficultyBooster = (1.0f/ConfigManager.systemBossStrengthenRate);
                }

            }
            else if (GameManager.versusGameIndex > 1)
            {
                tmpMultEnemyDifficultyBooster = ((GameManager.versusGameIndex-1)*
                (1+ConfigManager.CONFIG_Game["versusIncrRate"].ToFloat()));
            }
        }

        maxHealth *= tmpMultEnemyDifficultyBooster;
        health *= tmpMultEnemyDifficultyBooster;
        maxMana *= tmpMultEnemyDifficultyBooster;
        mana *= tmpMultEnemyDifficultyBooster;
        bonusSpell *= tmpMultEnemyDifficultyBooster;
        bonusMelee *= tmpMultEnemyDifficultyBooster;
        powerRating *= tmpMultEnemyDifficultyBooster;

        if (GameManager.instance.charCtrl.targetBC != this)
        {
            GameManager.aiPowerRating = (int) powerRating;
        }
        
    }

    /// <summary>
    /// Only the stronger fighter gets a resist bonus. The power-rating gap is divided by 0.6 ×
    /// enemy rating + 220, clamped to 0..1, scaled to maxArmorPRdif and looked up. At 700 against
    /// 500, the limit is 520 and the ratio about 0.385. A weaker fighter keeps its previous value.
    /// </summary>
    public void RefreshPRDiffBonus()
    {
        if (powerRating > bcEnemy.powerRating)
        {
            float prLimit = bcEnemy.powerRating * 1.6f + 220-bcEnemy.powerRating;
            prDiffResistBonus = ConfigManager.GetPRDifBonus(Mathf.RoundToInt(Mathf.Clamp((powerRating-bcEnemy.powerRating)/prLimit,0,1)*ConfigManager.maxArmorPRdif));
            Debug.Log("DIFF POWERRATING -> RESIST BONUS: " + prDiffResistBonus + " " + name);
        }
        
    }
    public virtual void Run()
    {

    }
    /// <summary>
    /// Puts the body on the nearest lane (ties go to the lower lane), drops any pending lane, and
    /// with stopDash also ends the dash. isFlying follows the lane.
    /// </summary>
    public void SnapToClosestHeight(bool stopDash = true)
    {
        float yMinDis = Mathf.Abs(transform.position.y - GameManager.height0);
        int hType = 0;


        if (Mathf.Abs(transform.position.y - GameManager.height1) < yMinDis)
        {
            yMinDis = Mathf.Abs(transform.position.y - GameManager.height1);
            hType = 1;
        }
        if (Mathf.Abs(transform.position.y - GameManager.height2) < yMinDis)
        {
            hType = 2;
        }

        heightLevel = hType;
        queueHeightLevel = -1;
        transform.position =
            new Vector3(transform.position.x, GameManager.heights[heightLevel], transform.position.z);

        isChangingHeight = false;
        if (stopDash)
        {
            isDashing = false;
            targetDashPos = transform.position;
            SetAnimatorTrigger("dashFinish");
        }


        isFlying = heightLevel > 0;
        isLandingQueued = false;
    }

    /// <summary>
    /// During a height change, the body snaps to the nearest lane instead of stopping between
    /// lanes. A queued attack and a heavy attack are both cancelled.
    /// </summary>
    public void StopAllMovements()
    {
        if (!isChangingHeight)
        {
            isDashing = false;
            targetDashPos = transform.position;
            SetAnimatorTrigger("dashFinish");
        }
        else
        {
            SnapToClosestHeight();
        }

        isAttackQueued = false;
        StopHeavyAttack();
    }

    /// <summary>
    /// Ends a heavy attack: trigger the end clip and hide its hit box.
    /// </summary>
    public void StopHeavyAttack()
    {
        if (isUsingHeavyAttack)
        {
            isUsingHeavyAttack = false;
            animator.ResetTrigger("AttackHeavy");
            animator.SetTrigger("AttackHeavyEnd");
            abHeavyAttack.gameObject.SetActive(false);
        }
    }

    public void PlayUltiStartAnim()
    {
        if (skillDataUlti != null)
        {
            StartCoroutine(PlayUltiAnimSeq());
        }
    }
    /// <summary>
    /// For one specific ultimate id, plays the charge, fire and done triggers over
    /// ultiAnimChargeTime_kame and ultiAnimFireTime_kame, showing and hiding the ultimate effects.
    /// </summary>
    IEnumerator PlayUltiAnimSeq()
    {
        animChargeContainer.transform.localRotation = oriAnimChargeRot;
        if (skillDataUlti.id == "Kamehameha")
        {
            SetAnimatorTrigger("UseKame");
            effectUltiInit.SetActive(true);
            yield return new WaitForSeconds(ultiAnimChargeTime_kame);
            ResetAnimatorTrigger("FireSkillDone");
            SetAnimatorTrigger("FireSkill");
            effectUltiProjectile.SetActive(true);
            yield return new WaitForSeconds(ultiAnimFireTime_kame);
            SetAnimatorTrigger("FireSkillDone");
            effectUltiInit.SetActive(false);
            effectUltiProjectile.SetActive(false);


        }
        else if (skillDataUlti.id == "Destructo")
        {
            
        }
    }
    /// <summary>
    /// Rage only allows a block from idle. The block lasts blockTime, after which Update fires
    /// BlockEnd.
    /// </summary>
    public void PlayAnimBlock()
    {
        if (isRage && !isIdle)
        {
            return;
        }
        animator.ResetTrigger("BlockEnd");
        animator.SetTrigger("Block");
        animator.Play("Block");
        currentBlockTime = blockTime;
        effectMiniShield.Clear();
        effectMiniShield.Play();
        PlayGetHitMiniShield();
        if (GameManager.instance.charCtrl.targetBC == this)
        {
            TutorialManager.OnFinishAction(TutorialAction.UseBlock);
        }

        totalHandBlocks++;
    }

    /// <summary>
    /// FIRE against ELECTRIC and rage outside idle skip hit reactions. While knocked down, index -2
    /// is used and each hit adds 0.1 s to the recovery; otherwise a random index 0 to 4 is picked.
    /// </summary>
    public void PlayAnimGetHit(int hitIndex = -1)
    {
        if (bcEnemy.heroClass == HeroClass.ELECTRIC && heroClass == HeroClass.FIRE)
        {
            return;
        }
        
        if (isRage && !isIdle)
        {
            return;
        }
        if (isKnockdown)
        {
            hitIndex = -2;
            if (currentKnockdownRecoverTime > 0)
            {
                currentKnockdownRecoverTime += 0.1f;
            }
        }
        else if (hitIndex < 0)
        {
            hitIndex = UnityEngine.Random.Range(0, 5);
        }

        animator.SetInteger("HitIndex", hitIndex);
        SetAnimatorTrigger("GetHit");
        PlayGetHitLightVoice();
    }

    public void PlayAnimGetHitHeavy()
    {
        if (bcEnemy.heroClass == HeroClass.ELECTRIC && heroClass == HeroClass.FIRE)
        {
            return;
        }
        if (isRage && !isIdle)
        {
            return;
        }
        SetAnimatorTrigger("GetHitHeavy");
        PlayGetHitHeavyVoice();
    }

    /// <summary>
    /// Starts knockdown flight from any state: knockdown clip, ground lane, and a starting speed
    /// from the current height times flyMult. Update then runs the slide and fall.
    /// </summary>
    public void PlayAnimGetHitKnockdown(bool toLeft, float flyMult = 1)
    {
        PlayGetHitHeavyVoice();
        animator.ResetTrigger("Attack");
        ResetAnimatorTrigger("KnockdownRecover");
        animator.SetBool("isKnockdown", true);
        SetAnimatorTrigger("GetHitKnockdown");
        animator.Play("KnockdownFly");
        StopAllMovements();
        isKnockdownFlying = true;
        knockdownOriPos = transform.position;
        heightLevel = 0;
        isFlying = false;
        knockdownFlyToLeft = toLeft;
        currentFallSpeed = 0;
        currentKnockdownFlySpeed = knockdownFlySpeed * flyMult;
        currentKnockdownFlySpeedAdd = 0;
    }

    /// <summary>
    /// Starts focus, which raises mana regeneration in Update and fills the ultimate bar. It
    /// refuses while knocked down and, without hasMultiExcuse, while blocked, stunned or bursting.
    /// </summary>
    public virtual void UseSkillFocus()
    {
        if (isKnockdown)
        {
            return;
        }
        if (!hasMultiExcuse)
        {
            if (!canFocus || isStunned || remainingKiblastShots > 0 || isKnockdown || isControlBlocked())
            {
                return;
            }
        }

        focusedTime = 0;        
        remainingKiblastShots = -1;
        isUsingFocus = true;
        effectFocus.Play();
        asFocus.Play();
        ResetAnimatorTrigger("FocusEnd");
        SetAnimatorTrigger("Focus");
        totalFocusTimes++;
        if (GameManager.isMultiplayer && GameManager.instance.charCtrl.targetBC == this)
        {
            StartCoroutine(SendFocus(true,MultiplayerController.messageRepeat));
        }

        if (focusAliveParticles)
        {
            for (int i = 0; i < aliveParticles.Length; i++)
            {
                aliveParticles[i].startSize = oriAliveParticleSize[i]*2;
            }
        }
    }
    IEnumerator SendFocus(bool isOn, int repeat)
    {
        MultiplayerController.Instance.SendFocus(isOn);
        if (repeat > 0)
        {
            yield return new WaitForSeconds(Time.deltaTime);
            repeat--;
            StartCoroutine(SendFocus(isOn, repeat));
        }
    }
    /// <summary>
    /// A null id shows the face with its current sprite; a locked face or a missing face sprite is
    /// left alone.
    /// </summary>
    public void SetFaceSprite(string spriteId)
    {
        if (bodySprite_Face == null || isFaceLocked)
        {
            return;
        }
        if (spriteId != null)
        {
            Sprite spr = Resources.Load<Sprite>("Prefabs/Characters/AddOn/Face/"+spriteId);
            bodySprite_Face.sprite = spr;
        }

        bodySprite_Face.gameObject.SetActive(true);
    }

    /// <summary>
    /// Each landed melee hit refunds manaPerMeleeHit mana.
    /// </summary>
    public virtual void hitLand(BaseCharacter targetBC, float finalDamage, AttackBox sourceAB)
    {
        if (sourceAB.isMelee)
        {
            AddMana(manaPerMeleeHit);
        }
    }

    #region // MEDIUM CHARGE
    /// <summary>
    /// Starts charging the equipped skill. It pays the base mana cost up front, counts the use,
    /// fires the skill's Animator trigger and starts the charge effects. Update then grows the
    /// charge and charges the per-frame mana. For the player, instant-max skills start full.
    /// </summary>
    public void StartChargingMedium()
    {
        string clipName = currentClipName;
        
        isLackOfMana = false;
        // Charging is refused while knocked down or beyond maxCharDistance from the enemy.
        if (isKnockdown || Mathf.Abs(transform.position.x - bcEnemy.transform.position.x) > GameManager.maxCharDistance)
        {
            return;
        }

        // Up-front cost = mana × (1 + upgradeSpell × spellUpgradeManaRate); mana 20 with
        // upgradeSpell 0.5 and rate 0.2 costs 22, or 11 when halved for the transformation's slot.
        var manaNeeded = skillDataSmall.mana + skillDataSmall.mana * upgradeSpell * ConfigManager.spellUpgradeManaRate;

        if ((isBiohazard && _SelectedSkillSlot==2) || (isDragonborn &&  _SelectedSkillSlot == 1) || isElectrified)
        {
            manaNeeded *= 0.5f;
        }
        
        if (!hasMultiExcuse)
        {
            if (isStunned || remainingKiblastShots > 0 || isControlBlocked() || CheckSkillCoolingDown(skillDataSmall.id,true))
            {
                return;
            }

            if (mana < manaNeeded)
            {
                ShowWarningMana();
                return;
            }

        }

        switch (skillDataSmall.type)
        {
            case "throw":
                if (!canSkill0)
                {
                    return;
                }

                skill1totalUses++;
                break;
            case "kame":
                if (!canSkill1)
                {
                    return;
                }

                skill2totalUses++;
                break;
            case "bomb":
                if (!canSkill2)
                {
                    return;
                }
                skill3totalUses++;
                break;
        }


        animChargeContainer.transform.localRotation = oriAnimChargeRot;

        AddMana(-manaNeeded);
        currentMediumChargeTime = 0;

        animator.ResetTrigger("FireSkillPre");
        ResetAnimatorTrigger("FireSkill");
        ResetAnimatorTrigger("CancelCharging");
        switch (skillDataSmall.type)
        {
            case "throw":
                SetAnimatorTrigger("UseThrow");
                asChargeUp = AudioManager.instance.Play(acChargeUp,true,transform.position);
                asChargeUp.volume = 0.2f;
                break;
            case "kame":
                SetAnimatorTrigger("UseKame");
                asChargeUp = AudioManager.instance.Play(acChargeUp,true,transform.position);
                break;
            case "disc":
                SetAnimatorTrigger("UseDisc");
                break;
            case "bomb":
                SetAnimatorTrigger("UseBomb");
                // Bomb charge sound only plays for a fixed list of character names.
                if (name == "Ironman"|| name == "GreenArrow" || name == "Thor" || name == "Vivi")
                {
                    asChargeUp = AudioManager.instance.Play(acChargeUp,true,transform.position);
                }
                break;
        }

        bombTarget = default(Vector3);
        foreach (MediumCharge c in mediumCharge)
        {
            c.StartCharging();
        }
        totalMedChargeMult = 1;
        // Only the player's instant-max skills jump to full here; an AI reaches full through the
        // 20x charge rate in Update.
        if (GameManager.instance.charCtrl.targetBC == this && GameManager.instance.charCtrl.enabled && isInstantMax)
        {
            currentMediumChargeTime = mediumChargeMaxTime = (skillDataSmall.maxMult - 1) / skillDataSmall.multPerSec;
            totalMedChargeMult = skillDataSmall.maxMult;
        }

        if (skillDataSmall.trackable)
        {

            isQueuedInitRelRot = true;
        }
    }
    /// <summary>
    /// Sends the start to the peer, then repeat more times one frame apart.
    /// </summary>
    IEnumerator SendStartMedium(int skillIndex, int forceCrit,int repeat)
    {
        MultiplayerController.Instance.SendStartMedium(SelectedSkillSlot,forceCrit);
        if (repeat > 0)
        {
            yield return new WaitForSeconds(Time.deltaTime);
            repeat--;
            StartCoroutine(SendStartMedium(skillIndex, forceCrit,repeat));
        }
    }

    /// <summary>
    /// Returns the charge effect for this (skill, mount) pair, creating it from the prefab named
    /// after the skill id on first use and parenting it to the mount. Later equips of the same pair
    /// reuse the same object.
    /// </summary>
    private MediumCharge CreateMediumCharge(SkillData sd, Transform mount = null)
    {
        if (mediumCharges == null)
        {
            mediumCharges = new Dictionary<KeyValuePair<SkillData, Transform>, MediumCharge>();
        }

        if (mediumCharges.ContainsKey(new KeyValuePair<SkillData, Transform>(sd, mount)))
        {
            return mediumCharges[new KeyValuePair<SkillData, Transform>(sd, mount)];
        }else
        {
            
            MediumCharge obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Effects/Charges/" + sd.id)).GetComponent<MediumCharge>();
            mediumCharges.Add(new KeyValuePair<SkillData, Transform>(sd, mount),obj);
            obj.name = "[Charge] " + sd.id;
            obj.owner = this;
            obj.sd = sd;
            obj.effectMain.Stop();
            if (mount != null)
            {
                obj.transform.SetParent(mount);
                obj.transform.ZeroToParent(true, true);
            }
            return obj;
        }
    }
    /// <summary>
    /// Hides the previous group's effects and builds the list for the new skill: hands (per
    /// kiBlastHand) for throw, belly front for kame, above the head for disc and bomb.
    /// </summary>
    public void SetMediumChargeGroup(SkillData sd)
    {
        if (mediumCharge != null)
        {
            for (int i = 0; i < mediumCharge.Count; i++)
            {
                mediumCharge[i].gameObject.SetActive(false);
            }
        }

        mediumCharge = new List<MediumCharge>();
        switch (sd.type)
        {
            case "throw":
                switch (kiBlastHand)
                {
                    case 0:
                        mediumCharge.Add(CreateMediumCharge(sd,mount_handLeft));
                        break;
                    case 1:
                        mediumCharge.Add(CreateMediumCharge(sd,mount_handRight));
                        break;
                    case 2:
                        mediumCharge.Add(CreateMediumCharge(sd,mount_handLeft));
                        mediumCharge.Add(CreateMediumCharge(sd,mount_handRight));
                        break;
                    case 3:
                        mediumCharge.Add(CreateMediumCharge(sd,mount_bellyFront));
                        break;
                }

                break;
            case "kame":
                mediumCharge.Add(CreateMediumCharge(sd,mount_bellyFront));
                break;
            case "disc":
                mediumCharge.Add(CreateMediumCharge(sd,mount_headOver));
                break;
            case "bomb":
                mediumCharge.Add(CreateMediumCharge(sd,mount_headOver));
                break;
        }
    }

    /// <summary>
    /// Prepares the projectile for the next launch unless one is already prepared. During a throw
    /// burst it uses slot 0's prefab. The Vector2 cast places it at the hard point with z set to 0.
    /// </summary>
    public void CreateSkillMediumProjectile()
    {
        if (skillMediumProjectile != null)
        {
            return;
        }

        string skillId = skillDataSmall.id;
        if (remainingKiblastShots > 0)
        {
            skillId = GetSkillDataAt(0).id;
        }
        skillMediumProjectile = PoolManager.GetObject("Prefabs/Effects/" + skillId).GetComponent<SkillProjectile>();
        myProjectiles.Add(skillMediumProjectile);
        skillMediumProjectile.skillData = skillDataSmall;
        skillMediumProjectile.transform.SetParent(GameManager.instance.projectileContainer);
        skillMediumProjectile.transform.position = (Vector2)currentHardPoint.position;
        
        AttackBox[] projAbs = skillMediumProjectile.GetComponentsInChildren<AttackBox>();
        for (int i = 0; i < projAbs.Length; i++)
        {
            projAbs[i].owner = this;
        }
        // Starts at multiplier 1, not moving and not launched; UseSkillMedium sets the real
        // multiplier and speed.
        skillMediumProjectile.SetMult(1,skillDataSmall.maxMult);
        skillMediumProjectile.damage = skillDataSmall.damage;
        skillMediumProjectile.moveSpeed = 0;
        skillMediumProjectile.isLaunched = false;
        if (aimTargetObj != null)
        {
            skillMediumProjectile.targetObj = aimTargetObj;
        }
    }
    public Vector3 bombTarget
    {
        get{ return _bombTarget;}
        // The ground marker follows only along x and only while tracking.
        set
        {
            _bombTarget = value;
            if (objBombTarget != null)
            {
                if (objBombTarget.transform.position.x != _bombTarget.x && objBombTarget.isTracking)
                {
                    objBombTarget.transform.position = new Vector3(_bombTarget.x, objBombTarget.transform.position.y,
                        objBombTarget.transform.position.z);
                }
            }

        }
    }
    /// <summary>
    /// Launches the prepared projectile with the given multiplier. The direction is the aim point
    /// for teleport skills, straight up for bombs, and otherwise the normalised vector from the
    /// hard point to oriFirePos. Afterwards it clears the charge effects, drops the projectile
    /// reference and asks Update to run UpdateRotOffset.
    /// </summary>
    public void UseSkillMedium(float mult)
    {
        TutorialManager.FinishTutorial("Technique");
        // Counts consecutive kame uses while electrified for the controlling AI; any other skill
        // resets the count.
        if (isElectrified)
        {
            if (skillDataSmall.type == "kame")
            {
                if (GameManager.instance.aiCtrl.targetBC == this)
                {
                    GameManager.instance.aiCtrl.electrifiedSlot1Uses++;
                }else if(GameManager.instance.aiCtrl2.targetBC == this)
                {
                    GameManager.instance.aiCtrl2.electrifiedSlot1Uses++;
                }
            }
            else
            {
                if (GameManager.instance.aiCtrl.targetBC == this)
                {
                    GameManager.instance.aiCtrl.electrifiedSlot1Uses = 0;
                }else if(GameManager.instance.aiCtrl2.targetBC == this)
                {
                    GameManager.instance.aiCtrl2.electrifiedSlot1Uses = 0;
                }
            }
        }
        CreateSkillMediumProjectile();
        skillMediumProjectile.SetMult(mult,skillDataSmall.maxMult);
        skillMediumProjectile.moveSpeed = skillDataSmall.moveSpeed;
        if (skillDataSmall.type == "throw" && spreads != null)
        {
            // Burst shots use the spreads in reverse order: with multiplier 3, the first shot uses
            // index 2, then 1, then 0, as remainingKiblastShots counts down.
            skillMediumProjectile.spreadDir = spreads[remainingKiblastShots];
            if (name == "GreenArrow")
            {
                if(isBloodLust)
                {
                    skillMediumProjectile.curveAmount = 225;

                }else{
                    skillMediumProjectile.curveAmount = 0.01f;
                }
            }
        }
        if(skillMediumProjectile.skillData.type == "bomb"){
            skillMediumProjectile.bombTarget = bombTarget;
        }
        if (skillDataSmall.isTeleport)
        {
            skillMediumProjectile.Launch(oriFirePos);
        }
        else if(skillDataSmall.type == "bomb")
        {
            skillMediumProjectile.Launch(Vector3.up);
        }
        else
        {
            Vector3 normalDir = (oriFirePos - currentHardPoint.position).normalized;
            skillMediumProjectile.Launch(normalDir);
        }

        if (mediumCharge != null)
        {
            for (int i = 0; i < mediumCharge.Count; i++)
            {
                mediumCharge[i].effectMain.Clear(true);
            }
        }

        skillMediumProjectile = null;
        queuedUpdateRotOffset = true;
    }

    /// <summary>
    /// Resets the hip to its default under the default charge rotation, saves that as the reference
    /// rotation, then puts the aim rotation back on the container and applies the reference to the
    /// hip.
    /// </summary>
    public void UpdateRotOffset()
    {
        queuedUpdateRotOffset = false;
        Quaternion oriRot = animChargeContainer.localRotation;
        animChargeContainer.localRotation = oriAnimChargeRot;

        // BUG FIX FOR ROT OFFSET
        bone_hip.localRotation = defaultHipRot;
        rot_BoneHip.rotation = bone_hip.rotation;
        animChargeContainer.localRotation = oriRot;
        bone_hip.rotation = rot_BoneHip.rotation;
    }

    /// <summary>
    /// Values are rounded down on assignment and pushed to every charge effect. For the player's
    /// first shot (no burst pending) the power UI shows the level, and bombs update the marker; 0
    /// hides the UI.
    /// </summary>
    public float totalMedChargeMult
    {
        get
        {
            return _totalMedChargeMult;
        }
        set
        {
            _totalMedChargeMult = Mathf.Floor(value);
            foreach (MediumCharge m in mediumCharge)
            {
                m.SetChargeMult(_totalMedChargeMult,skillDataSmall.maxMult);
            }
            if (_totalMedChargeMult > 0)
            {
                if (remainingKiblastShots <= 0)
                {
                    if (GameManager.instance.charCtrl.targetBC == this)
                    {
                        GameManager.instance.uiPowerMult.Show(skillDataSmall.type);
                        GameManager.instance.uiPowerMult.SetLevel(Mathf.FloorToInt(_totalMedChargeMult));
                    }

                    if (skillDataSmall.type == "bomb")
                    {
                        objBombTarget.SetMult(_totalMedChargeMult);
                    }
                }
            }
            else
            {
                GameManager.instance.uiPowerMult.Hide();
            }
        }
    }
        #endregion
    private void OnTriggerEnter2D(Collider2D col)
    {
        ProcessTriggerEnter(col);
    }

    /// <summary>
    /// Overlap is tested by hand every physics step, which handles bodies that stay overlapped and
    /// never raise a new trigger event.
    /// </summary>
    private void FixedUpdate()
    {
        if (hitBox.enabled && bcEnemy.hitBox.enabled)
        {
            if (((Collider2D) hitBox).bounds.Intersects(bcEnemy.hitBox.bounds))
            {
                ProcessTriggerEnter(bcEnemy.hitBox);
            }
        }
    }

    /// <summary>
    /// Keeps the bodies apart. In the same lane with neither changing height, this character is
    /// placed 0.35 beyond both scaled half-widths on its own side. If this character is changing
    /// height into the enemy, the lane change is cancelled and its AI controller is told.
    /// </summary>
    private void ProcessTriggerEnter(Collider2D col)
    {
        if (LayerMask.LayerToName(col.gameObject.layer) == "Clickable")
        {
            return;
        }

        BaseCharacter hitboxBC = col.gameObject.GetComponent<BaseCharacter>();
        if (hitboxBC == bcEnemy && !isCarried && !bcEnemy.isCarried)
        {
            
            if (!isChangingHeight)
            {
                if (!hitboxBC.isChangingHeight && heightLevel == hitboxBC.heightLevel)
                {
                    float distance = 0.35f;
                    transform.position =
                        new Vector3(transform.position.x <= hitboxBC.transform.position.x
                                ? hitboxBC.transform.position.x - Mathf.Abs(hitboxBC.hitBox.transform.lossyScale.x)*hitboxBC.hitBox.size.x/2 -
                                  Mathf.Abs(hitBox.transform.lossyScale.x)*hitBox.size.x/2 - distance
                                : hitboxBC.transform.position.x+ Mathf.Abs(hitboxBC.hitBox.transform.lossyScale.x)*hitboxBC.hitBox.size.x/2 + Mathf.Abs(hitBox.transform.lossyScale.x)*hitBox.size.x/2 +  distance, transform.position.y, transform.position.z);
                    targetDashPos.x = transform.position.x;
                }
            }
            else
            {
                StopAllMovements();
                if(GameManager.instance.aiCtrl.targetBC == this)
                {
                    GameManager.instance.aiCtrl.OnCancelChangeHeight();
                }
                else if(GameManager.instance.aiCtrl2.targetBC == this)
                {
                    GameManager.instance.aiCtrl2.OnCancelChangeHeight();
                }
            }
        }
    }

    /// <summary>
    /// Ends focus and restores the alive-particle sizes saved at Spawn.
    /// </summary>
    public void StopUsingFocus()
    {
        isUsingFocus = false;
        effectFocus.Stop();
        SetAnimatorTrigger("FocusEnd");
        focusedTime = -1;
        if (GameManager.isMultiplayer && GameManager.instance.charCtrl.targetBC == this)
        {
            StartCoroutine(SendFocus(false, MultiplayerController.messageRepeat));
        }
        if (focusAliveParticles)
        {
            for (int i = 0; i < aliveParticles.Length; i++)
            {
                aliveParticles[i].startSize = oriAliveParticleSize[i];
            }
        }

    }

    /// <summary>
    /// Mirrored to the Animator so the controller can chain throws while shots remain.
    /// </summary>
    public int remainingKiblastShots
    {
        get
        {
            return _queuedSkillFireTimes;
        }
        set
        {
            _queuedSkillFireTimes = value;
            animator.SetInteger("queuedSkillFireTimes",_queuedSkillFireTimes);
        }
    }
    /// <summary>
    /// The coroutine handle is saved so CancelAllCharging can stop a release midway.
    /// </summary>
    public void ReleaseMedium()
    {
        if (!isReleasingMedium)
        {
            releaseMediumRoutine = StartCoroutine(_ReleaseMedium());
        }
    }

    /// <summary>
    /// True for dragonborn kame, biohazard bomb, electrified, or a skill flagged isInstantMax.
    /// </summary>
    public bool isInstantMax {
        get
        {
            return ((isDragonborn && skillDataSmall.type == "kame")|| (isBiohazard && skillDataSmall.type=="bomb") || isElectrified || skillDataSmall.isInstantMax);
        }
    }
    private Coroutine releaseMediumRoutine;

    /// <summary>
    /// Fires the charged skill. It fades the charge sound, sets the cooldown, updates stats, sets
    /// up a throw burst, waits the cast time scaled by animator speed, then triggers FireSkill and
    /// launches now or through onFire. A release of the transformation's special skill ends the
    /// transformation once.
    /// </summary>
    public IEnumerator _ReleaseMedium()
    {
        if (asChargeUp != null)
        {
            AudioManager.instance.FadeOut(asChargeUp, 0.2f);
        }
        
        TrackMedium();
        if (isInstantMax && skillDataSmall.type !="throw")
        {
            totalMedChargeMult = skillDataSmall.maxMult;
        }

        // Cooldown is 0 while electrified (AddSkillCooldown ignores it) and 2.2 times longer for
        // dragonborn kame.
        AddSkillCooldown(skillDataSmall.id,isElectrified?0:skillDataSmall.cooldown*(isDragonborn && skillDataSmall.type=="kame"?2.2f:1));
        isReleasingMedium = true;
        int index = 0;

        bool isThrowing = false;
        bool isFirstKiBlastShot = false;
        switch (skillDataSmall.type)
        {
            case "throw":
                // The first throw records max or min charge stats; burst throws only count down.
                if (remainingKiblastShots <= 0)
                {
                    if (totalMedChargeMult >= skillDataSmall.maxMult)
                    {
                        skill1maxCharges++;
                    }
                    else if (totalMedChargeMult == 1)
                    {
                        skill1minCharges++;
                    }
                    isFirstKiBlastShot = true;
                    
                    currentMediumChargeTime = 0.01f;
                }
                else
                {
                    remainingKiblastShots--;
                    isThrowing = true;
                }

                if (singleThrowHand < 0)
                {
                    index = lastHandIndex == 0 ? 1 : 0;
                }
                else
                {
                    index = singleThrowHand;
                }

                lastHandIndex = index;
                break;
            case "kame":
                spreads = null;
                if (totalMedChargeMult >= skillDataSmall.maxMult)
                {
                    skill2maxCharges++;
                }
                else if (totalMedChargeMult == 1)
                {
                    skill2minCharges++;
                }

                remainingKiblastShots = -1;
                break;
            case "disc":
                spreads = null;
                remainingKiblastShots = -1;
                break;
            case "bomb":
                spreads = null;
                if (totalMedChargeMult >= skillDataSmall.maxMult)
                {
                    skill3maxCharges++;
                }
                else if (totalMedChargeMult == 1)
                {
                    skill3minCharges++;
                }
                remainingKiblastShots = -1;
                break;
        }

        // The first throw turns the charge into a burst: multiplier 4 gives 3 more shots and 4
        // spreads, and every bullet then fires at multiplier 1. Bloodlust forces the full burst.
        if (!isThrowing && skillDataSmall.type == "throw")
        {
            if (isBloodLust)
            {
                totalMedChargeMult = skillDataSmall.maxMult;
            }
            
            remainingKiblastShots = (int) totalMedChargeMult-1;
            spreads = GetSpreads();
            totalMedChargeMult = 1;
        }
        // SEND MEDIUM CHARGE RELEASE
        if (GameManager.isMultiplayer && GameManager.instance.charCtrl.targetBC == this && !isThrowing)
        {
            // For throws the peer gets the shot count instead of the multiplier.
            StartCoroutine(SendReleaseMedium(skillDataSmall.type=="throw"?remainingKiblastShots+1:(int)totalMedChargeMult,oriFirePos,MultiplayerController.messageRepeat));
        }
        if (GameManager.instance.charCtrl.targetBC == this)
        {
            GameManager.instance.uiPowerMult.Hide();
        }

        if (TutorialManager.instance != null && TutorialManager.instance.isOn && GameManager.instance.charCtrl.targetBC == this)
        {
            switch (skillDataSmall.type)
            {
                case "throw":
                    if (remainingKiblastShots >=  (skillDataSmall.maxMult - 1))
                    {
                        TutorialManager.OnFinishAction(TutorialAction.FireSkill1Full);
                    }
                    break;
            }
        }

        // Waits about a frame and a half before firing.
        yield return new WaitForSeconds(Time.deltaTime * 1.5f);
        if (skillDataSmall.castTime > 0)
        {
            
            if (skillDataSmall.type != "throw" || isFirstKiBlastShot)
            {
                

                float actualCastTime = skillDataSmall.castTime;
                // A first throw with at most one more shot uses a third of the cast time.
                if (isFirstKiBlastShot && remainingKiblastShots<=1)
                {
                    actualCastTime *= 0.33f;
                }
                if (skillDataSmall.prelaunchOffset != default(Vector3))
                {
                    CreateSkillMediumProjectile();
                    skillMediumProjectile.transform.localPosition += skillDataSmall.prelaunchOffset;
                }
 
                foreach (MediumCharge mc in mediumCharge)
                {
                    mc.PlayEffectPreLaunch();
                }
                
                ResetAnimatorTrigger("FireSkill");
                animator.SetTrigger("FireSkillPre");
                // Scaling by 1 / animator.speed keeps the wait in step with the animation: at
                // speed 0.5 the wait doubles.
                yield return new WaitForSeconds(actualCastTime * (1f/animator.speed));
                // A cancel during the wait clears isReleasingMedium, and the release stops here.
                if (!isReleasingMedium)
                {
                    yield break;
                }
            }
        } 
        animator.SetInteger("FireSkillIndex", index);
        animatorCharge.SetInteger("FireSkillIndex", index);
        ResetAnimatorTrigger("FireSkillDone");
        SetAnimatorTrigger("FireSkill");
        
        // Skills flagged isFireFinishingTimeMult scale the lock by the multiplier: 0.5 s at
        // multiplier 3 gives 1.5 s.
        currentFireFinishingTime = isElectrified?0:skillDataSmall.fireFinishingTime * (skillDataSmall.isFireFinishingTimeMult ? totalMedChargeMult : 1);
        isBreakingFireFinishingTime = false;

        if (!skillDataSmall.waitForFireEvent)
        {
            UseSkillMedium(totalMedChargeMult);

        }
        else
        {
            // Saved for onFire, which launches when the animation event arrives.
            queuedMult = (int) totalMedChargeMult;
        }

        foreach (MediumCharge mc in mediumCharge)
        {
            mc.StopCharging();
        }

        currentMediumChargeTime = -1;

        if (isOnTrans && !usedTransSkill && ((isBiohazard && skillDataSmall.type == "bomb") || (isDragonborn && skillDataSmall.type == "kame") || (isBloodLust && skillDataSmall.type == "throw")))
        {
            usedTransSkill = true;
            currentTransDur = 0.001f;
        }
        isReleasingMedium = false;
    }

    /// <summary>
    /// One spread per shot, computed from the hard point, the charge container's forward direction
    /// (x flipped when facing right) and a cone of spread + (mult - 1) × spreadPerMult; spread 10,
    /// 5 per step and multiplier 3 give 20.
    /// </summary>
    public short[] GetSpreads()
    {
        short[] spreads = new short[(int)totalMedChargeMult];
        Vector3 tmpOriRot = transform.localScale.x > 0?animChargeContainer.transform.forward : Vector3.Reflect(animChargeContainer.transform.forward, Vector3.right);
        float spread = skillDataSmall.spread + (totalMedChargeMult-1) * skillDataSmall.spreadPerMult;
        

        for (int i = 0; i < spreads.Length; i++)
        {
            spreads[i] = SkillProjectile.CalcSpreadRotationShort(currentHardPoint.position,tmpOriRot,spread);
        }
        return spreads;

    }

    /// <summary>
    /// Sends the release to the peer, then repeat more times one frame apart.
    /// </summary>
    IEnumerator SendReleaseMedium(int totalMult, Vector2 firePos, int repeat)
    {
        MultiplayerController.Instance.SendReleaseMedium(totalMult,firePos);
        if (repeat > 0)
        {
            yield return new WaitForSeconds(Time.deltaTime);
            repeat--;
            StartCoroutine(SendReleaseMedium(totalMult, firePos,repeat));
        }
    }

    /// <summary>
    /// Cancels the charge and resets the charge and burst state, fading the sound and clearing
    /// skill triggers. For the player it hides the power UI and bomb marker and tells the peer.
    /// </summary>
    public void CancelMedium()
    {

        SetAnimatorTrigger("CancelCharging");
        if (asChargeUp != null)
        {
            AudioManager.instance.FadeOut(asChargeUp, 0.2f);
        }

        foreach (MediumCharge c in mediumCharge)
        {
            c.StopCharging();
        }

        currentMediumChargeTime = -1;
        remainingKiblastShots = -1;
        totalMedChargeMult = 0;
        skillMediumProjectile = null;
        animator.ResetTrigger("UseKame");
        animator.ResetTrigger("UseThrow");
        animator.ResetTrigger("UseBomb");
        animator.ResetTrigger("FireSkill");
        animator.ResetTrigger("Attack");
        if (GameManager.instance.charCtrl.targetBC == this)
        {
            GameManager.instance.uiPowerMult.Hide();
            if (objBombTarget != null)
            {
                objBombTarget.Hide();
            }
        }

        if (GameManager.isMultiplayer && GameManager.instance.charCtrl.targetBC == this)
        {
            MultiplayerController.Instance.SendCancelMedium();
        }

    }

    public void SetAnimatorTrigger(string triggerName)
    {
        // A dash finish clears the fly trails now and again two frames later, to catch particles
        // emitted in between.
        if (triggerName == "dashFinish")
        {
            ClearEffectFly();
            queuedForEffectFlyClear = 2;
        }
        animator.SetTrigger(triggerName);

    }

    public void ResetAnimatorTrigger(string triggerName)
    {
        animator.ResetTrigger(triggerName);
    }

    /// <summary>
    /// Clears triggers and the knockdown flag left over from the previous round so the Animator
    /// starts clean.
    /// </summary>
    public void ResetBlockerAnimTriggers()
    {
        ResetAnimatorTrigger("FireSkillDone");
        ResetAnimatorTrigger("FireSkill");
        animator.ResetTrigger("FireSkillPre");
        ResetAnimatorTrigger("FocusEnd");
        ResetAnimatorTrigger("CancelCharging");
        ResetAnimatorTrigger("KnockdownRecover");
        animator.ResetTrigger("dashFinish");
        animator.SetBool("isKnockdown", false);
    }

    /// <summary>
    /// Stops movement, focus and any charge that has begun filling; a charge at time 0 is left
    /// alone.
    /// </summary>
    public void StopAllActions()
    {
        StopAllMovements();
        if (isUsingFocus)
        {
            StopUsingFocus();
        }

        if (currentMediumChargeTime > 0)
        {
            CancelMedium();
        }
    }

    public void SetIdle()
    {

        animator.Play(heightLevel == 0?"IdleStay":"IdleFly");
    }

    public void SetFacingDirection(bool isLeft)
    {
        // isLeft makes scale.x positive, so a positive scale means facing left throughout this
        // class.
        transform.localScale = new Vector3(isLeft ? Mathf.Abs(transform.localScale.x) : -Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
    }

    /// <summary>
    /// Ready when no charge, release or burst is in progress and the clip is idle or a light hit;
    /// mustBeIdle false ignores the clip.
    /// </summary>
    public bool isReadyToChangeSkill(bool mustBeIdle = true)
    {
        var curClipName = currentClipName;
        return currentMediumChargeTime <= 0 && !isReleasingMedium && remainingKiblastShots<0 &&
               (curClipName.In(idleClipNames) || curClipName.In(lightHitClipNames) || !mustBeIdle);
    }

    /// <summary>
    /// Changes the equipped skill slot. Slots whose permission flag is off are refused. For the
    /// player the request is saved and applied now when ready, otherwise Update applies it later;
    /// the slot icons are updated either way. For other characters the slot changes only when ready
    /// at that moment.
    /// </summary>
    public int SelectedSkillSlot
    {
        get
        {
            return _SelectedSkillSlot;
        }
        set
        {
            switch(value){
            case 0:
                if (!canSkill0)
                {
                    return;
                }
                break;
            case 1:
                if (!canSkill1)
                {
                    return;
                }
                break;
            case 2:
                if (!canSkill2)
                {
                    return;
                }
                break;
            }

            if (GameManager.instance.charCtrl.targetBC == this)
            {
				myLastSelectedSkillSlot = value;
                tmpSelectedSkillSLot = value;
                if (GameManager.instance.charCtrl.enabled && isReadyToChangeSkill())
                {
                    
                    _SelectedSkillSlot = value;
                    EquipSmallSkill(_SelectedSkillSlot);

                }else if (isReadyToChangeSkill(false))
                {
                    _SelectedSkillSlot = value;
                    EquipSmallSkill(_SelectedSkillSlot);
                }
                for (int i = 0; i < GameManager.instance.skillSlotIcons.Length; i++)
                {
                    if (GameManager.instance.skillSlotIcons[i].gameObject.activeSelf)
                    {
					Color c = GameManager.instance.skillSlotIcons[i].color;
					c.a = (i == value ? 1f : 0.3f);
					GameManager.instance.skillSlotIcons[i].color = c;
                        GameManager.instance.skillSlots[i].isOn = i == value;
                    }
                }
                TutorialManager.FinishTutorial("Select");
            }else if (isReadyToChangeSkill(false))
            {
                
                _SelectedSkillSlot = value;
                EquipSmallSkill(_SelectedSkillSlot);
            }

        }
    }
    /// <summary>
    /// Equips the slot right away, skipping permissions and readiness, and updates the shared slot
    /// icons whichever character calls it.
    /// </summary>
    public void ForceEquipSkillSlot(int index)
    {
        _SelectedSkillSlot = index;
        tmpSelectedSkillSLot = _SelectedSkillSlot;
        for (int i = 0; i < GameManager.instance.skillSlotIcons.Length; i++)
        {
            if (GameManager.instance.skillSlotIcons[i].gameObject.activeSelf)
            {
                Color c = GameManager.instance.skillSlotIcons[i].color;
                c.a = (i == _SelectedSkillSlot? 1f : 0.3f);
                GameManager.instance.skillSlotIcons[i].color = c;
                GameManager.instance.skillSlots[i].isOn = i == _SelectedSkillSlot;
            }
        }
        EquipSmallSkill(_SelectedSkillSlot);

    }

    public bool isKnockdown
    {
        get
        {
            // Covers both the flight and the recovery on the ground.
            return isKnockdownFlying || currentKnockdownRecoverTime > 0;
        }
    }
    public bool isStunned
    {
        get
        {
            // Playing the Block clip also counts as stunned.
            return currentStunTime > 0 || currentClipName == "Block";
        }
    }

    public void CancelAllToIdle()
    {
        SetAnimatorTrigger("CancelAllToIdle");
    }

    /// <summary>
    /// Blocked while carried, in any clip other than idle (dash clips pass when excludeDash is
    /// set), or during the post-fire lock.
    /// </summary>
    public bool isControlBlocked(bool excludeDash = false)
    {
        string clipName = currentClipName;
        
        if (isCarried)
            return true;
        if (excludeDash && clipName.In(dashClipNames))
            return false;
        
        if (!clipName.In(idleClipNames))
            return true;
    
        if (currentFireFinishingTime > 0)
            return true;

        return false;
    }

    /// <summary>
    /// Fires the shield burst. It checks state, mana and cooldown, transforms first if the ultimate
    /// is full, spawns the pooled explosion and sets up its attack boxes. Then it pays the mana,
    /// sets the cooldown and may purge the current debuff.
    /// </summary>
    public void UseSkillSonicBlast()
    {
        if (!hasMultiExcuse)
        {
            // During knockdown recovery it is allowed only in the last quarter: with 1.2 s
            // recovery, when 0.3 s or less is left.
            if (!canShield || isStunned || isKnockdownFlying || currentKnockdownRecoverTime > 0.25f*knockdownRecoverTime)
            {
                return;
            }
            if (mana < sonicBlastData.mana * (1 + upgradeSpell * ConfigManager.spellUpgradeManaRate))
            {
                ShowWarningMana();
                return;
            }
            if (CheckSkillCoolingDown(sonicId,true))
            {

                return;
            }
        }
        if (ultiCharge >= 1 && sonicBlastData.transformDur > 0)
        {
            DoTransformation();
        }

        string filePath = "Prefabs/Effects/" + sonicId;
        if (sonicBlastBasePSs == null)
        {
            sonicBlastBasePSs = PoolManager.POOLprefab[filePath].GetComponentsInChildren<ParticleSystem>();
        }
        Explosion sb = PoolManager.GetObject(filePath).GetComponent<Explosion>();
        sb.transform.position = transform.position;
        AttackBox[] attacks = sb.GetComponentsInChildren<AttackBox>(true);
        foreach (AttackBox ab in attacks)
        {
            ab.name = sonicId;
            ab.skillData = sonicBlastData;
            ab.owner = this;
            ab.damage = sonicBlastData.damage;
            ab.attackLifeTime = 1.5f;
            ab.Attack();
            if (ab.affectCharacters)
            {
                abShieldChar = ab.box;
                ab.box.GetComponent<TweenScale>().to = Vector3.one * 4f;
            }
        }
        ParticleSystem[] ps = sb.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < ps.Length; i++)
        {
            // Particle lifetimes scale with the attack duration: base × (1.5 + 0.2) = 1.7 times.
            // The arrays are matched by position, so the spawned copy must keep the prefab's
            // order.
            ps[i].startLifetime = sonicBlastBasePSs[i].startLifetime *(attacks[0].attackLifeTime+0.2f);
        }
        // The explosion disables itself 2.7 s after spawning.
        sb.GetComponent<AutoDisable>().SetLifeTime(attacks[0].attackLifeTime+1.2f); 
        AddMana(-sonicBlastData.mana  * (1 + upgradeSpell* ConfigManager.spellUpgradeManaRate));
        AddSkillCooldown(sonicId, sonicBlastData.cooldown);
        CameraFollow.instance.ShakeCamera(0.7f, 0.3f);

        if (GameManager.instance.charCtrl.targetBC == this)
        {
            TutorialManager.OnFinishAction(TutorialAction.UseShield);
        }
        
        totalShieldActivations++;
        if (GameManager.isMultiplayer && GameManager.instance.charCtrl.targetBC == this)
        {
            StartCoroutine(SendShield(MultiplayerController.messageRepeat));
        }
        // A config-driven chance to clear the active debuff at once.
        if (currentDebuffDur > 0 && ConfigManager.CONFIG_Game["shieldPurgeRate"].ToFloat() >= UnityEngine.Random.value)
        {
            currentDebuffDur = 0;
            GameManager.instance.ShowMessageEffectAt(transform.position,"PURGED");
        }
    }

    IEnumerator SendShield(int repeat)
    {
        MultiplayerController.Instance.SendShield();
        if (repeat > 0)
        {
            yield return new WaitForSeconds(Time.deltaTime);
            repeat--;
            StartCoroutine(SendShield(repeat));
        }
    }
    public bool isBlocking
    {
        get
        {
            var curClipName = currentClipName;
            // Idle counts as blocking, which is why TakeHit converts hits on an idle character
            // into mana loss.
            return curClipName.In(idleClipNames) || curClipName == "Block";
        }
    }

    /// <summary>
    /// False when the cooldown table does not exist yet or has no entry for the id.
    /// </summary>
    public bool CheckSkillCoolingDown(string skillId, bool showWarning = false)
    {
        bool isCooldown = false;
        if (skillsCooldown == null)
        {
            return false;
        }
        if (skillsCooldown.ContainsKey(skillId))
        {

            isCooldown = skillsCooldown[skillId] > 0;
            
        }
        return isCooldown;
    }
    /// <summary>
    /// Replaces any remaining cooldown instead of adding to it; non-positive values are ignored.
    /// </summary>
    public void AddSkillCooldown(string skillId, float cooldown)
    {
        if (cooldown <= 0 || skillsCooldown == null)
        {
            return;

        }
        if (skillsCooldown.ContainsKey(skillId))
        {
            skillsCooldown[skillId] = cooldown;
        }
        else
        {
            skillsCooldown.Add(skillId,cooldown);
        }
    }

    public bool isHeavyAttackReady
    {
        get
        {
            // The heavy attack needs at least minHeavyAttackRange between the fighters, since it
            // is a dash.
            return !isUsingHeavyAttack && Mathf.Abs(transform.position.x - bcEnemy.transform.position.x) >= ConfigManager.minHeavyAttackRange && !CheckSkillCoolingDown("Heavy Attack");
        }
    }
    /// <summary>
    /// Launches a dash attack toward the map edge on the enemy's side. A lane change in progress is
    /// abandoned and the body put back on its current lane. DashTo skips its obstruction test
    /// because queueAttack is true, but Update's per-frame test stops the dash at the enemy; the
    /// arrival branch then attacks if in reach and ends the heavy attack.
    /// </summary>
    public void UseHeavyAttack()
    {
        if (isKnockdown || (!hasMultiExcuse && (!canHeavy || !isHeavyAttackReady)))
        {
            return;
        }

        if (isChangingHeight)
        {
            queueHeightLevel = -1;
            transform.position =
                new Vector3(transform.position.x, GameManager.heights[heightLevel], transform.position.z);

            isChangingHeight = false;
            isFlying = heightLevel > 0;
            isLandingQueued = false;
        }

        StopAllMovements();
        var clipName = currentClipName;
        if (!hasMultiExcuse)
        {
            if (isStunned || remainingKiblastShots > 0  || currentFireFinishingTime>0 ||
                (!clipName.In(idleClipNames) && !clipName.In(lightHitClipNames) &&
                 !clipName.In(dashClipNames)))
            {
                return;
            }
        }
        AddSkillCooldown("Heavy Attack",heavyAttackData.cooldown);
        isUsingHeavyAttack = true;
        abHeavyAttack.gameObject.SetActive(true);
        abHeavyAttack.Attack();
        
        animator.ResetTrigger("dashFinish");
        animator.ResetTrigger("AttackHeavyEnd");
        animator.Play(isOnTrans&&animator.HasState(0,Animator.StringToHash("AttackHeavyT")) ? "AttackHeavyT" : "AttackHeavy");

        float distance = 0f;
        Vector3 newDasPos = new Vector3(
            bcEnemy.transform.position.x > transform.position.x ? GameManager.mapWidth / 2 : -GameManager.mapWidth / 2,
            transform.position.y, transform.position.z);

        DashTo(newDasPos,true,true);


        if (GameManager.instance.charCtrl.targetBC == this)
        {
            TutorialManager.OnFinishAction(TutorialAction.UseHeavy);
        }

        totalHeavyAttacks++;
    }

    /// <summary>
    /// True only in idle clips.
    /// </summary>
    public bool isIdle
    {
        get
        {
            var curClipName = currentClipName;
            if (curClipName.In(idleClipNames))
            {
                return true;
            }

            return false;
        }
    }

    public void ShowAINotice()
    {
        if (twnAlphaAINotice == null)
        {
            return;
        }

        twnAlphaAINotice.PlayFromStart();
        twnScaleAINotice.PlayFromStart();
        
    }
    /// <summary>
    /// The notice sits two units above the character and is played by ShowAINotice.
    /// </summary>
    private void initAINotice(){
        GameObject aiNotice = PoolManager.GetObject("Prefabs/Effects/NoticeEffect", true);
        aiNotice.transform.SetParent(transform);
        aiNotice.transform.localPosition = new Vector3(0, 2, 0);
        twnAlphaAINotice = aiNotice.GetComponent<TweenAlpha>();
        twnScaleAINotice = aiNotice.GetComponent<TweenScale>();

    }

    public bool isEnemyOnTheLeft
    {
        get
        {
            return bcEnemy.transform.position.x < transform.position.x;
        }
    }

    private void OnDisable()
    {
        // These objects were moved outside this character's hierarchy, so they are destroyed
        // separately.
        if(aimTargetObj != null)
            Destroy(aimTargetObj);
        if(attackSlashesTContainer != null)
            Destroy(attackSlashesTContainer.gameObject);
    }

    private void OnDestroy()
    {
        // The click box lives under the stage container, so it is destroyed with the character.
        if(clickBox != null)
            Destroy(clickBox.gameObject);
    }
    
    private void OnEnable()
    {
        
    }
    public void OnFinishTwnScaleTransMesh()
    {
        // Called at the end of the transformation mesh's shrink tween to hide it.
        transMesh.SetActive(false);
    }

    /// <summary>
    /// Builds "name: value; " pairs from the battle counters in a fixed order.
    /// </summary>
    public string GenerateAnalyticString()
    {
        
        string stats = string.Empty;
        
        // SPELL STATS
        stats += "skill1totalDamage: " + skill1totalDamage + "; ";
        stats += "skill1totalUses: " + skill1totalUses + "; ";
        stats += "skill1minCharges: " + skill1minCharges + "; ";
        stats += "skill1maxCharges: " + skill1maxCharges + "; ";
        stats += "skill1totalHits: " + skill1totalHits + "; ";
        stats += "skill2totalDamage: " + skill2totalDamage + "; ";
        stats += "skill2totalUses: " + skill2totalUses + "; ";
        stats += "skill2minCharges: " + skill2minCharges + "; ";
        stats += "skill2maxCharges: " + skill2maxCharges + "; ";
        stats += "skill2totalHits: " + skill2totalHits + "; ";
        stats += "skill2totalKnockdowns: " + skill2totalKnockdowns + "; ";
        stats += "skill3totalDamage: " + skill3totalDamage + "; ";
        stats += "skill3totalUses: " + skill3totalUses + "; ";
        stats += "skill3minCharges: " + skill3minCharges + "; ";
        stats += "skill3maxCharges: " + skill3maxCharges + "; ";
        stats += "skill3totalHits: " + skill3totalHits + "; ";
        stats += "skill3totalKnockdowns: " + skill3totalKnockdowns + "; ";
        
        // MOVEMENT STATS
        stats += "totalMovedDistance: " + totalMovedDistance + "; ";
        stats += "totalHeightChanges: " + totalHeightChanges + "; ";
        
        // MELEE STATS
        stats += "totalMeleeHits: " + totalMeleeHits + "; ";
        stats += "totalHeavyAttacks: " + totalHeavyAttacks + "; ";
        stats += "totalHeavyAttackHits: " + totalHeavyAttackHits + "; ";
        stats += "totalMeleeDamage: " + totalMeleeDamage + "; ";
        stats += "totalHeavyAttackDamage: " + totalHeavyAttackDamage + "; ";
        
        // FOCUS
        stats += "totalFocusTimes: " + totalFocusTimes + "; ";
        stats += "totalFocusDuration: " + totalFocusDuration + "; ";
        
        // SHIELD & BLOCKING
        stats += "totalShieldActivations: " + totalShieldActivations + "; ";
        stats += "totalShieldKnockdowns: " + totalShieldKnockdowns + "; ";
        stats += "totalShieldBlocks: " + totalShieldBlocks + "; ";

        stats += "totalHandBlocks: " + totalHandBlocks + "; ";
        
        // CRIT
        stats += "totalCrits: " + totalCrits + "; ";
        stats += "totalCritMult: " + totalCritMult + "; ";
        




        return stats;
    }

    #region // BATTLE STATS
    /// <summary>
    /// Battle counters. TakeHit adds hits, damage and knockdowns to the attacker's fields (through
    /// bcEnemy), while uses, charges, movement, focus, shield and block counts are added by the
    /// acting character.
    /// </summary>
    [HideInInspector]public float skill1totalDamage;
    [HideInInspector]public int skill1totalUses;
    [HideInInspector]public int skill1minCharges;
    [HideInInspector]public int skill1maxCharges;
    [HideInInspector]public int skill1totalHits;

    [HideInInspector]public float skill2totalDamage;
    [HideInInspector]public int skill2totalUses;
    [HideInInspector]public int skill2minCharges;
    [HideInInspector]public int skill2maxCharges;
    [HideInInspector]public int skill2totalHits;
    [HideInInspector]public int skill2totalKnockdowns;

    [HideInInspector]public float skill3totalDamage;
    [HideInInspector]public int skill3totalUses;
    [HideInInspector]public int skill3minCharges;
    [HideInInspector]public int skill3maxCharges;
    [HideInInspector]public int skill3totalHits;
    [HideInInspector]public int skill3totalKnockdowns;

    [HideInInspector]public float totalMovedDistance;
    [HideInInspector]public int totalHeightChanges;

    [HideInInspector]public int totalMeleeHits;
    [HideInInspector]public int totalHeavyAttacks;
    [HideInInspector]public int totalHeavyAttackHits;
    [HideInInspector]public float totalMeleeDamage;
    [HideInInspector]public float totalHeavyAttackDamage;

    [HideInInspector]public int totalFocusTimes;
    [HideInInspector]public float totalFocusDuration;

    [HideInInspector]public int totalShieldActivations;
    [HideInInspector]public int totalShieldKnockdowns;
    [HideInInspector]public int totalShieldBlocks;
    [HideInInspector]public int totalHandBlocks;
    [HideInInspector]public int totalCrits = 0;
    [HideInInspector]public float totalCritMult = 0;
    #endregion
}

/*
 * Drives a computer-controlled fighter through targetBC, with targetBC.bcEnemy as its opponent.
 * Each physics step, FixedUpdate runs CheckIncomingDanger, which marks height levels unsafe by
 * casting against one AI collider per level and may trigger a timed TakeReaction (evade, block or
 * sonic-blast shield). TakeInstantAction then handles focus, charge release, height moves and the
 * melee or ranged pursuits, and only when none applies does an idle character run a timed
 * TakeAction. Update counts the timers down while they are positive, with -1 marking an idle
 * timer. InitAI must run first, because it loads the difficulty tables the timers draw from.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIController : MonoBehaviour {

    #region AI Config

    private bool isOnAction;

    /// <summary>
    /// When true, RangedPursuit skips its too-close retreat and shield logic and charges from any
    /// distance.
    /// </summary>
    public bool canShootAtAnyRange;
    /// <summary>
    /// Loaded per difficulty level; TakeReaction scales it by how long the enemy has focused,
    /// relative to maxEnemyFocusedTime, to roll an attempt to interrupt the focus.
    /// </summary>
    public float stopEnemyFocusChance;

    /// <summary>
    /// Per-level timing ranges from the DifLevel table; each is turned into a matching current*
    /// countdown through GetRandomWithin.
    /// </summary>
    private float[] timeTillNextAction;
    private float[] timeTillNextReaction;
    private float[] timeTillNextDash;

    /// <summary>
    /// Capability switches set by ApplyDifLevel from the level table and then passed through the
    /// GameManager counterparts; they gate which offensive and defensive branches can fire.
    /// </summary>
    public bool canUseMultiKnockdown;
    public bool canDefMultiKnockdown;
    public bool canKnockdown;
    public bool canUseHeavy;
    public bool canUseShield;
    public bool canUseSkill1;
    public bool canUseSkill2;
    public bool canUseSkill3;
    /// <summary>
    /// ApplyDifLevel does not set this; when true, RangedPursuit charges every skill to its maxMult
    /// and ignores targetMedMultOverride.
    /// </summary>
    public bool alwaysMaxCharge;

    private float[] evadeDelay;
    private float currentEvadeDelay;

    /// <summary>
    /// Parent of the level detection colliders; FixedUpdate moves it to the character's x each
    /// step, with y fixed at 0.
    /// </summary>
    public Transform tAiCol;
    /// <summary>
    /// One collider per height level. The array index is the level, so unsafeLevels[i] and the
    /// result of GetClosestSafeHeight map directly onto heightLevel values.
    /// </summary>
    public BoxCollider2D[] aiCols;

    private float[] timeTillRandomShield;
    private float currentTimeTillRandomShield;

    private float[] timeTillRandomFocus;
    private float currentTimeTillRandomFocus;

    private float[] meleePursuitTime;
    private float sonicBlastKnockdownRadius = 1.5f;

    /// <summary>
    /// The character this AI drives; its bcEnemy is read throughout for distance, charge, shield
    /// and focus state.
    /// </summary>
    public BaseCharacter targetBC;

    private float[] changePosTime;
    private float[] changeHeightTime;

    /// <summary>
    /// The fields ending in R keep the value a countdown started with, while the unsuffixed field
    /// is the one Update decrements.
    /// </summary>
    public float currentChangeHeightTime;
    public float currentChangeHeightTimeR;
    private float[] aimOffsetY;
    private float currentAimOffsetY;

    private float[] skillPursuitTime;
    /// <summary>
    /// Charge multiplier at which TakeInstantAction releases a medium skill; RangedPursuit fixes it
    /// when a skill pursuit has enough mana.
    /// </summary>
    private float targetMedMult;

    /// <summary>
    /// Fractions of maxMana. Focus starts when mana drops below currentManaToStartFocus and may
    /// stop once mana reaches manaToStopFocus; CalcNextFocus rerolls both each time focus begins.
    /// </summary>
    public float currentManaToStartFocus;
    public float manaToStopFocus;
    private float currentFocusDelay;

    /// <summary>
    /// TakeInstantAction cannot end focus until currentTimeToStopFocus, which UseFocus resets to
    /// minFocusTime, has run down.
    /// </summary>
    private float minFocusTime = 1f;
    private float currentTimeToStopFocus = 1f;

    private float knockdownPreMeleeTime = 1f;

    /// <summary>
    /// Indexed by skill slot; disabled slots hold null so that later entries keep their slot
    /// numbers.
    /// </summary>
    public List<string> availableSkills;

    /// <summary>
    /// Set by the onGettingAttacked event and cleared in every LateUpdate, so it only lasts from
    /// the event to the end of that frame.
    /// </summary>
    private bool isBeingAttacked;

    /// <summary>
    /// Parallel data built by InitRandomSkillChances: availSkillSlots[k] is a usable slot and
    /// randomSkillChances[k] is its weight from skillChance.
    /// </summary>
    private float[] randomSkillChances;
    private List<int> availSkillSlots;

    /// <summary>
    /// Range for the delay before an unprompted sonic blast while transformation is available; the
    /// countdown stays -1 until InitAI draws it.
    /// </summary>
    private float[] timeTillOffTrans = new float[]{0, 10};
    private float currentTimeTillOffTrans = -1f;

    /// <summary>
    /// Optional listener, called with a short label such as "EVADE" or "START SKILL PURSUIT"
    /// whenever the AI commits to an action.
    /// </summary>
    public OnAction onAction = null;

    public delegate void OnAction(string actionId);

    #endregion

    // inspector vars

    public float[] incomingBombRange;

    // instances
    private bool isIncomingMelee = false;
    /// <summary>
    /// Danger flags rebuilt by every CheckIncomingDanger. Ranged means the current level is not the
    /// closest safe one. RangedV means the character stands inside the horizontal span of an enemy
    /// bomb.
    /// </summary>
    private bool isIncomingRanged = false;
    private bool isIncomingRangedV = false;
    private AttackBox.HitType incomingRangedType;
    public float maxEvadeChance = 1f;
    public float maxOffensePrio = 1f;
    /// <summary>
    /// Divisor for the enemy's focus time in the interrupt roll. At 1.5 s of focus the roll uses
    /// the full stopEnemyFocusChance, and past that point the probability exceeds it.
    /// </summary>
    private float maxEnemyFocusedTime = 1.5f;

    /// <summary>
    /// Countdowns use -1 for idle. Update decrements them only while they are positive, so an
    /// expired timer rests at or just below 0 rather than exactly at -1, and callers test for both.
    /// </summary>
    private float currentTimeTillNextAction = -1;
    private float currentTimeTillNextReaction = -1;
    private float currentTimeTillNextDash = -1;

    /// <summary>
    /// Nearest height level with no incoming danger, or -1 when every level is unsafe.
    /// </summary>
    private int closestSafeLevel;

    private bool[] unsafeLevels;

    /// <summary>
    /// Set when an overlapping teleport-type projectile is not destroyed on hitting something
    /// bigger; it rules out the shield reaction.
    /// </summary>
    private bool incomingPierceShield = false;

    public bool canUseHeavyRange = true;

    /// <summary>
    /// Weights per skill slot for SelectRandomSkill; ApplyDifLevel replaces them with the level
    /// table's values.
    /// </summary>
    public float[] skillChance = new float[]{1f / 3f, 1f / 3f, 1f / 3f};
    public float shieldBlockChance = 0.3f;

    public TutorialAction tutAction;

    #region AI Stuff
    /// <summary>
    /// Fraction of maxMana needed to stay on or move to a flying level; InitAI sets it to 0 for
    /// characters whose flight costs no mana.
    /// </summary>
    private float safeFlyManaPerc = 0.05f;

    /// <summary>
    /// incomingDetectRange is the cast length for beams and projectiles. dangerousMeleeDistance and
    /// sonicBlastRange are fractions of ConfigManager.maxDashRange.
    /// </summary>
    public float incomingDetectRange = 15;
    public float dangerousMeleeDistance = 0.75f;
    public float sonicBlastRange = 0.5f;

    public bool enableSkills = true, enableMelee = true;
    public int aiLevel = -1;

    private int lastEvadedHeight = -1;
    public float aiOffMeleeChance = 0.4f;

    /// <summary>
    /// Melee and skill pursuit countdowns, started by StartMeleePursuit and StartSkillPursuit and
    /// consumed by MeleePursuit and RangedPursuit.
    /// </summary>
    public float currentMeleePursuitTime = -1;
    public float currentMeleePursuitTimeR = -1;

    private int targetHeightLevel = GameManager.MID_LEVEL;

    public float currentSkillPursuitTime = -1;
    public float currentSkillPursuitTimeR = -1;
    private float minManaToStartFocus = 0.05f;
    private float minAddedManaToStopFocus = 0.2f;
    private float focusDelay = 2f;
    private float rndSkillPursuitTime = -1;

    /// <summary>
    /// Level chosen by the last evade; onDashFinish clears it to -1.
    /// </summary>
    public int evadeToHeight = -1;

    private float sonicBlastDur = 1f;
    private float sonicBlastWait = -1f;

    /// <summary>
    /// Per-character weights loaded by FetchConfig. The aiDef* values feed the evade, block and
    /// shield roll in TakeReaction; the aiOff* values weight the offensive options.
    /// </summary>
    public float aiDefRanEvade = 1f;
    public float aiDefRanBlock = 1f;
    public float aiDefRanShield = 1f;
    public float aiDefMelEvade = 1f;
    public float aiDefMelBlock = 1f;
    public float aiDefMelShield = 1f;

    public float aiOffRanShield = 0.5f;
    public float aiOffRanBeam = 1f;
    public float aiOffRanScatter = 1f;
    public float aiOffRanBall = 1f;
    public float aiOffRanUlti = 1f;
    public float aiOffMelQuick = 1f;
    public float aiOffMelHeavy = 1f;
    /// <summary>
    /// Chance that ToRandomHeight changes level; otherwise it dashes horizontally.
    /// </summary>
    public float randomHeightChance = 0.5f;
    /// <summary>
    /// The opponent's configured melee chance. When it exceeds aiOffMeleeChance by more than 0.19,
    /// this AI drops melee and prefers to dash away from the opponent.
    /// </summary>
    private float enemyMeleeChance = -1f;
    /// <summary>
    /// A melee pursuit ends after this many level switches spent chasing the enemy.
    /// </summary>
    private int maxPursuitHeightChanges = 2;
    private int pursuitHeightChanges = 0;

    public float forceAimOffsetY = 99; // forces the AI's next aim offset when not 99
    #endregion

    /// <summary>
    /// Resolves the difficulty level, then loads the character weights and the level's tables. An
    /// explicit lvl wins. Otherwise GameManager.aiLevel is used if set, else heroLevel plus
    /// aiUpgradeLevel integer-divided by 19: hero level 2 with upgrade level 40 gives 2 + 2 = 4.
    /// The result indexes the DifLevel table, so it is clamped to 0 through 5.
    /// </summary>
    public void ApplyDifLevel(int lvl = -1) {
        if (lvl >= 0) {
            aiLevel = lvl;
        } else {
            if (GameManager.aiLevel >= 0) {
                aiLevel = GameManager.aiLevel;
            } else {
                aiLevel = Mathf.Clamp(targetBC.heroLevel + GameManager.aiUpgradeLevel / 19, 0, 5);
            }
            // galaxy mode
            if (GameManager.gameType == GameType.Galaxy && GameManager.isSystemBoss && GameManager.systemBossStatus == 1) {
                // A system boss with status 1 plays one level harder, still capped at 5. In that
                // case the versus-round increase below does not apply.
                aiLevel = Mathf.Clamp(aiLevel + 1, 0, 5);
            } else if (GameManager.versusGameIndex > 1) {
                // Later versus rounds add difficulty at the configured rate. For example, game
                // index 3 at rate 0.5 adds 1. The result is clamped to the 0–5 table.
                aiLevel = Mathf.Clamp(aiLevel + Mathf.FloorToInt((GameManager.versusGameIndex - 1) * ConfigManager.CONFIG_Game["versusAiIncrRate"].ToFloat()), 0, 5);
            }
        }
        Debug.Log(">>>>>> AI LEVEL: " + aiLevel);

        // Reads weights keyed by targetBC.name, so targetBC must be assigned and its GameObject
        // name must match a character config entry.
        FetchConfig();

        var lvlConfig = ConfigManager.CONFIG_AI["DifLevel"][aiLevel];
        stopEnemyFocusChance = lvlConfig["stopEnemyFocusChance"].ToFloat();
        evadeDelay = lvlConfig["evadeDelay"].ToArrayFloat();
        timeTillNextAction = lvlConfig["timeTillNextAction"].ToArrayFloat();
        timeTillNextReaction = lvlConfig["timeTillNextReaction"].ToArrayFloat();
        timeTillNextDash = lvlConfig["timeTillNextDash"].ToArrayFloat();
        meleePursuitTime = lvlConfig["meleePursuitTime"].ToArrayFloat();
        skillPursuitTime = lvlConfig["skillPursuitTime"].ToArrayFloat();
        changeHeightTime = lvlConfig["changeHeightTime"].ToArrayFloat();
        aimOffsetY = lvlConfig["aimOffsetY"].ToArrayFloat();

        canUseSkill1 = lvlConfig["canUseSkill1"].ToBool();
        canUseSkill2 = lvlConfig["canUseSkill2"].ToBool();
        canUseSkill3 = lvlConfig["canUseSkill3"].ToBool();
        skillChance = lvlConfig["skillChance"].ToArrayFloat();

        canKnockdown = lvlConfig["canKnockdown"].ToBool();
        canUseHeavy = lvlConfig["canUseHeavy"].ToBool();
        canUseShield = lvlConfig["canUseShield"].ToBool();
        canDefMultiKnockdown = lvlConfig["canDefMultiKnockdown"].ToBool();
        canUseMultiKnockdown = lvlConfig["canUseMultiKnockdown"].ToBool();
        maxOffensePrio = lvlConfig["maxOffensePrio"].ToFloat();
        minFocusTime = lvlConfig["minFocusTime"].ToFloat();
        maxEvadeChance = lvlConfig["maxEvadeChance"].ToFloat();

        timeTillRandomFocus = lvlConfig["timeTillRandomFocus"].ToArrayFloat();
        timeTillRandomShield = lvlConfig["timeTillRandomShield"].ToArrayFloat();

        minManaToStartFocus = lvlConfig["minManaToStartFocus"].ToFloat();
        minAddedManaToStopFocus = lvlConfig["minAddedManaToStopFocus"].ToFloat();

        // Each flag is passed with its GameManager counterpart to Utils.SetBoolByInt after the
        // level table, so the global settings get the last chance to change these flags.
        Utils.SetBoolByInt(ref canKnockdown, GameManager.canKnockdown);
        Utils.SetBoolByInt(ref canUseHeavy, GameManager.canUseHeavy);
        Utils.SetBoolByInt(ref canDefMultiKnockdown, GameManager.canDefMultiKnockdown);
        Utils.SetBoolByInt(ref canUseMultiKnockdown, GameManager.canUseMultiKnockdown);
        Utils.SetBoolByInt(ref canUseShield, GameManager.canUseShield);
        Utils.SetBoolByInt(ref canUseSkill1, GameManager.canUseSkill1);
        Utils.SetBoolByInt(ref canUseSkill2, GameManager.canUseSkill2);
        Utils.SetBoolByInt(ref canUseSkill3, GameManager.canUseSkill3);

        // Builds one entry per small skill in the character config. A throw, kame or bomb skill
        // whose canUseSkill flag is off becomes null, which keeps the list index equal to the
        // slot. Skills of any other type are always kept.
        availableSkills = new List<string>();
        for (int skillSlot = 0; skillSlot < ConfigManager.CONFIG_CHARACTERS[targetBC.name]["small"].Count; skillSlot++) {
            string skillId = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["small"][skillSlot].ToString();
            switch (ConfigManager.CONFIG_SmallSkillData[skillId].type) {
                case "throw":
                    if (!canUseSkill1) {
                        availableSkills.Add(null);
                        continue;
                    }
                    break;
                case "kame":
                    if (!canUseSkill2) {
                        availableSkills.Add(null);
                        continue;
                    }
                    break;
                case "bomb":
                    if (!canUseSkill3) {
                        availableSkills.Add(null);
                        continue;
                    }
                    break;
            }
            availableSkills.Add(skillId);
        }

        // Must follow the list build, since weights are assigned per available slot.
        InitRandomSkillChances();

        // Read from the opponent's config entry; the comparisons in ToRandomPos, TakeReaction and
        // TakeAction depend on it.
        enemyMeleeChance = ConfigManager.CONFIG_CHARACTERS[targetBC.bcEnemy.name]["AI"]["Offense"]["MeleeChance"].ToFloat();
    }

    void Awake() {

    }

    void Start() {

    }

    /// <summary>
    /// Sizes each level collider to the hit box, with index 0 at the hit box offset and the others
    /// shifted up by flyHitBoxOffset. It then loads difficulty, subscribes to the character's
    /// events and seeds the first timers. ApplyDifLevel must run before the GetRandomWithin calls
    /// below, which read the arrays it fills.
    /// </summary>
    public void InitAI() {
        if (aiCols != null) {
            for (int i = 0; i < aiCols.Length; i++) {
                aiCols[i].size = targetBC.hitBox.size;
                if (i == 0) {
                    aiCols[i].offset = targetBC.hitBox.offset;
                } else {
                    aiCols[i].offset = targetBC.hitBox.offset + (Vector2.up * targetBC.flyHitBoxOffset);
                }
            }
        }

        ApplyDifLevel();

        targetBC.onGettingAttacked += OnGettingAttacked;
        targetBC.onTriggerAttack += OnTriggerAttack;
        targetBC.onDashFinish += onDashFinish;

        QueueNextAction();
        currentChangeHeightTime = changeHeightTime.GetRandomWithin();
        currentChangeHeightTimeR = currentChangeHeightTime;

        // Starting from the current level means TakeInstantAction has no height move to make until
        // something picks a new target.
        targetHeightLevel = targetBC.heightLevel;
        // The first focus threshold is drawn between minManaToStartFocus and 1 -
        // minAddedManaToStopFocus; level values replace the defaults, which would give 0.05 to
        // 0.8.
        currentManaToStartFocus = Random.Range(minManaToStartFocus, 1f - minAddedManaToStopFocus);
        currentTimeTillOffTrans = timeTillOffTrans.GetRandomWithin();
        currentTimeTillRandomFocus = timeTillRandomFocus.GetRandomWithin();

        // A character whose flight costs no mana needs no mana floor to fly.
        if (targetBC.flyManaPerSec == 0) {
            safeFlyManaPerc = 0;
        } else {
            safeFlyManaPerc = 0.05f;
        }
    }

    /// <summary>
    /// Clears the flag after the frame's other updates, so an attack event only counts within its
    /// own frame.
    /// </summary>
    void LateUpdate() {
        isBeingAttacked = false;
    }

    private void OnGettingAttacked() {
        isBeingAttacked = true;
    }

    /// <summary>
    /// A finished dash ends any evade-to-height intent.
    /// </summary>
    private void onDashFinish() {
        evadeToHeight = -1;
    }

    /// <summary>
    /// Setting -1 instead of 0 ends the pursuit silently, because MeleePursuit only sends STOP
    /// MELEE PURSUIT for a timer that has expired but is still above -1.
    /// </summary>
    private void OnTriggerAttack() {
        // Cancel melee pursuit once an attack is triggered
        currentMeleePursuitTime = -1;
    }

    /// <summary>
    /// FixedUpdate calls TakeAction once this value has been decremented to 0 or below.
    /// </summary>
    public void QueueNextAction() {
        currentTimeTillNextAction = timeTillNextAction.GetRandomWithin();
    }

    /// <summary>
    /// Collects the slots that are configured, enabled and not cooling down at the time of the
    /// call, together with their weights. For example, availableSkills [A, null, C] with C off
    /// cooldown gives slots [0, 2] and chances [skillChance[0], skillChance[2]]. With no usable
    /// slot, randomSkillChances becomes null and SelectRandomSkill does nothing. Cooldowns are
    /// sampled only here, when ApplyDifLevel runs.
    /// </summary>
    void InitRandomSkillChances() {
        availSkillSlots = new List<int>();
        for (int i = 0; i < availableSkills.Count; i++) {
            if (availableSkills[i] != null && !targetBC.CheckSkillCoolingDown(availableSkills[i])) {
                if (i == 1 && !canUseSkill2) continue;
                if (i == 2 && !canUseSkill3) continue;
                availSkillSlots.Add(i);
            }
        }
        if (availSkillSlots.Count > 0) {
            randomSkillChances = new float[availSkillSlots.Count];
            for (int i = 0; i < randomSkillChances.Length; i++) {
                randomSkillChances[i] = skillChance[availSkillSlots[i]];
            }
        } else {
            randomSkillChances = null;
        }
    }

    /// <summary>
    /// RollChance returns a position in randomSkillChances, which availSkillSlots maps back to a
    /// slot; position 1 in the example above selects slot 2.
    /// </summary>
    public void SelectRandomSkill() {
        if (randomSkillChances != null) {
            targetBC.SelectedSkillSlot = availSkillSlots[Utils.RollChance(randomSkillChances)];
        }
    }

    /// <summary>
    /// True only when the enemy's shield object exists, is active in the hierarchy and has its
    /// component enabled.
    /// </summary>
    public bool enemyHasShieldOn {
        get {
            return targetBC.bcEnemy.abShieldChar != null
                && targetBC.bcEnemy.abShieldChar.gameObject.activeInHierarchy
                && targetBC.bcEnemy.abShieldChar.enabled;
        }
    }

    /// <summary>
    /// Does nothing while the enemy's shield is up and able to knock this character down.
    /// Otherwise, one time in three when not carried, it first tries UseJump, which may also start
    /// a skill pursuit. The melee timer then starts either way, and the height-change counter
    /// resets.
    /// </summary>
    public void StartMeleePursuit() {
        if (enemyHasShieldOn && canBeShieldKnockdown) return;
        if (!targetBC.isCarried && Random.value < 0.33f) UseJump();
        pursuitHeightChanges = 0;
        currentMeleePursuitTime = meleePursuitTime.GetRandomWithin();
        currentMeleePursuitTimeR = currentMeleePursuitTime;
    }

    /// <summary>
    /// rndSkillPursuitTime keeps the starting length, so RangedPursuit can tell when less than half
    /// of the pursuit remains.
    /// </summary>
    public void StartSkillPursuit() {
        currentSkillPursuitTime = skillPursuitTime.GetRandomWithin();
        rndSkillPursuitTime = currentSkillPursuitTime;
        currentSkillPursuitTimeR = currentSkillPursuitTime;
    }

    /// <summary>
    /// Returns one flag per aiCols entry, true where an enemy beam or projectile would reach that
    /// level. Instant skills are tested with a box cast while the enemy releases or finishes
    /// firing. Teleport projectiles are tested by box overlap, and other projectiles by three rays
    /// along their direction. Also resets and recomputes incomingPierceShield.
    /// </summary>
    public bool[] GetRangedUnsafeHeightLevels() {
        incomingPierceShield = false;
        bool[] levels = new bool[aiCols.Length];
        if (targetBC.bcEnemy.skillDataSmall.isInstant) {
            if (targetBC.bcEnemy.isReleasingMedium || targetBC.bcEnemy.currentFireFinishingTime > 0) {
                // Vector3.Reflect across Vector3.right negates x, so the cast direction is
                // mirrored when the enemy's x scale is negative.
                var rp = targetBC.bcEnemy.transform.localScale.x < 0 ? Vector3.Reflect(targetBC.bcEnemy.animChargeContainer.transform.forward, Vector3.right) : targetBC.bcEnemy.animChargeContainer.transform.forward;
                // The box is 0.1 wide and as tall as rayHeight times the charge multiplier; for
                // example, 0.5 at multiplier 3 gives 1.5. Only the AI Collider layer is tested,
                // and every collider hit marks its level.
                var hits = Physics2D.BoxCastAll(targetBC.bcEnemy.currentHardPoint.position,
                    new Vector2(0.1f, targetBC.bcEnemy.skillDataSmall.rayHeight * targetBC.bcEnemy.totalMedChargeMult),
                    0, rp, incomingDetectRange, 1 << LayerMask.NameToLayer("AI Collider"));
                if (hits != null) {
                    for (int h = 0; h < hits.Length; h++) {
                        for (int i = 0; i < aiCols.Length; i++) {
                            if (hits[h].collider.gameObject == aiCols[i].gameObject) {
                                levels[i] = true;
                            }
                        }
                    }
                }
            }
        }

        foreach (var projectile in GameManager.instance.projectiles) {
            if (projectile.gameObject.activeSelf && projectile.box != null) {
                // Projectiles from the AI's own team are never treated as danger.
                if (projectile.owner.teamId == targetBC.teamId) continue;
                if (projectile.skillData.isTeleport) {
                    // An enabled teleport box is compared with each level collider by bounds
                    // overlap.
                    if (projectile.box.enabled) {
                        for (int i = 0; i < aiCols.Length; i++) {
                            if (aiCols[i].bounds.Intersects(projectile.box.bounds)) {
                                levels[i] = true;
                                if (!projectile.isDestroyedOnHitBigger) incomingPierceShield = true;
                            }
                        }
                    } else {
                        // A projectile that already hit and only hits once is ignored. Otherwise a
                        // disabled box is measured by hand from its BoxCollider2D offset and size,
                        // scaled by lossyScale. Any other collider shape leaves b as a zero-size
                        // box at the origin.
                        if (projectile.isHitAlready && projectile.isOnlyHitOnce) continue;
                        Bounds b = new Bounds();
                        if (projectile.box is BoxCollider2D) {
                            BoxCollider2D bc = projectile.box as BoxCollider2D;
                            b.center = new Vector3(
                                projectile.box.transform.position.x + (bc.offset.x * projectile.box.transform.lossyScale.x),
                                projectile.box.transform.position.y + (bc.offset.y * projectile.box.transform.lossyScale.y),
                                0
                            );
                            b.size = new Vector3(
                                bc.size.x * projectile.box.transform.lossyScale.x,
                                bc.size.y * projectile.box.transform.lossyScale.y,
                                0
                            );
                        }
                        for (int i = 0; i < aiCols.Length; i++) {
                            if (aiCols[i].bounds.Intersects(b)) {
                                levels[i] = true;
                                if (!projectile.isDestroyedOnHitBigger) incomingPierceShield = true;
                            }
                        }
                    }
                } else {
                    if (projectile.box.enabled) {
                        // cls holds two points offset to either side of the flight path by the
                        // box's half-height, so the three parallel rays sweep the projectile's
                        // width.
                        Vector2[] cls = Utils.CalcPerpendicularPoints2D((Vector2)projectile.transform.position, (Vector2)(projectile.transform.position + projectile.targetDirection), projectile.box.bounds.extents.y);
                        // Physics2D.Raycast returns only the first collider along the ray, so each
                        // ray marks at most one level.
                        var rc = Physics2D.Raycast((Vector2)projectile.transform.position, projectile.targetDirection, incomingDetectRange, 1 << LayerMask.NameToLayer("AI Collider"));
                        var rc2 = Physics2D.Raycast(cls[0], projectile.targetDirection, incomingDetectRange, 1 << LayerMask.NameToLayer("AI Collider"));
                        var rc3 = Physics2D.Raycast(cls[1], projectile.targetDirection, incomingDetectRange, 1 << LayerMask.NameToLayer("AI Collider"));

                        if (rc.collider != null || rc2.collider != null || rc3.collider != null) {
                            if (rc.collider != null) {
                                for (int i = 0; i < aiCols.Length; i++) {
                                    if (rc.collider.gameObject == aiCols[i].gameObject) {
                                        levels[i] = true;
                                    }
                                }
                            }
                            if (rc2.collider != null) {
                                for (int i = 0; i < aiCols.Length; i++) {
                                    if (rc2.collider.gameObject == aiCols[i].gameObject) {
                                        levels[i] = true;
                                    }
                                }
                            }
                            if (rc3.collider != null) {
                                for (int i = 0; i < aiCols.Length; i++) {
                                    if (rc3.collider.gameObject == aiCols[i].gameObject) {
                                        levels[i] = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return levels;
    }

    /// <summary>
    /// Builds the unsafe flags itself when none are passed, and measures from the queued level
    /// during a height change. Returns the safe index nearest that level, or -1 when all levels are
    /// unsafe. On a tie the lower index wins, because later candidates need a strictly smaller
    /// distance. For example, current level 1 with [false, true, false] returns 0.
    /// </summary>
    public int GetClosestSafeHeight(bool[] unsafeLevels = null) {
        if (unsafeLevels == null) {
            unsafeLevels = GetRangedUnsafeHeightLevels();
        }
        int closest = -1;
        int currLevel = targetBC.isChangingHeight ? targetBC.queueHeightLevel : targetBC.heightLevel;
        var l = unsafeLevels.Length;
        for (int i = 0; i < unsafeLevels.Length; i++) {
            if (!unsafeLevels[i]) {
                if (closest < 0 || Mathf.Abs(i - currLevel) < l) {
                    l = Mathf.Abs(i - currLevel);
                    closest = i;
                }
            }
        }
        return closest;
    }

    public bool isEnemyCharging() {
        if (targetBC.bcEnemy.currentMediumChargeTime > 0) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Copies this character's defensive and offensive AI weights, plus aiOffMeleeChance, from the
    /// config entry for targetBC.name.
    /// </summary>
    public void FetchConfig() {

        aiDefRanEvade = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Defense"]["Ranged"]["Evade"].ToFloat();
        aiDefRanBlock = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Defense"]["Ranged"]["Block"].ToFloat();
        aiDefRanShield = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Defense"]["Ranged"]["Shield"].ToFloat();

        aiDefMelEvade = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Defense"]["Melee"]["Evade"].ToFloat();
        aiDefMelBlock = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Defense"]["Melee"]["Block"].ToFloat();
        aiDefMelShield = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Defense"]["Melee"]["Shield"].ToFloat();

        aiOffRanShield = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Offense"]["Ranged"]["Shield"].ToFloat();
        aiOffRanBeam = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Offense"]["Ranged"]["Beam"].ToFloat();
        aiOffRanScatter = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Offense"]["Ranged"]["Scatter"].ToFloat();
        aiOffRanBall = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Offense"]["Ranged"]["Ball"].ToFloat();
        aiOffRanUlti = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Offense"]["Ranged"]["Ulti"].ToFloat();

        aiOffMelQuick = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Offense"]["Melee"]["Quick"].ToFloat();
        aiOffMelHeavy = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Offense"]["Melee"]["Heavy"].ToFloat();

        aiOffMeleeChance = ConfigManager.CONFIG_CHARACTERS[targetBC.name]["AI"]["Offense"]["MeleeChance"].ToFloat();
    }

    /// <summary>
    /// Uses unsafeLevels from the latest CheckIncomingDanger. With probability randomHeightChance
    /// it picks a random safe level, allowing only the low level when mana is under the flying
    /// floor, and sets targetHeightLevel for TakeInstantAction to reach. Otherwise, when no height
    /// change is under way, it dashes horizontally. Returns false when the needed axis is locked or
    /// no level qualifies.
    /// </summary>
    public bool ToRandomHeight() {
        if (randomHeightChance > Random.value) {
            if (!targetBC.canMoveY)
                return false;

            List<int> l = new List<int>();
            for (int i = 0; i < unsafeLevels.Length; i++) {
                if (!unsafeLevels[i]) {
                    if(i != GameManager.LOW_LEVEL && targetBC.mana < safeFlyManaPerc * targetBC.maxMana) continue;
                    l.Add(i);
                }
            }
            if (l.Count > 0) {
                int lv = l[Random.Range(0, l.Count)];
                targetHeightLevel = lv;
                if (onAction != null) onAction("CHANGE HEIGHT");
                return true;
            }
        } else if (!targetBC.isChangingHeight) {
            if (!targetBC.canMoveX)
                return false;

            ToRandomPos();
            return true;
        }
        return false;
    }

    /// <summary>
    /// rr true means a dash to the left, toward negative x. The minimum distance defaults to
    /// ConfigManager.minDashRange and is capped at maxDashRange.
    /// </summary>
    public void ToRandomPos(float minDashR = 0) {
        if (minDashR == 0) minDashR = ConfigManager.minDashRange;
        if (minDashR > ConfigManager.maxDashRange) minDashR = ConfigManager.maxDashRange;

        bool rr = Random.value > 0.5f;
        // When the opponent leans much more on melee (for example 0.7 against 0.4 + 0.19), the
        // direction is forced away from it. A left dash with the enemy on the left becomes a right
        // dash, and the reverse.
        if (enemyMeleeChance > (aiOffMeleeChance + 0.19f)) {
            if (rr && targetBC.bcEnemy.transform.position.x < targetBC.transform.position.x) {
                rr = false;
            } else if (!rr && targetBC.bcEnemy.transform.position.x > targetBC.transform.position.x) {
                rr = true;
            }
        }
        // The direction flips when the chosen wall is nearer than the minimum dash distance.
        if (rr) {
            if (Mathf.Abs(targetBC.transform.position.x - EnvironmentManager.instance.wallLeft.transform.position.x) < minDashR) {
                rr = false;
            }
        } else {
            if (Mathf.Abs(targetBC.transform.position.x - EnvironmentManager.instance.wallRight.transform.position.x) < minDashR) {
                rr = true;
            }
        }
        // The offset is drawn between minDashR and maxDashRange on the chosen side; with 2 and 5,
        // a left dash lands 2 to 5 units left of the current x.
        if (rr) {
            DashTo(new Vector3(targetBC.transform.position.x + Random.Range(-ConfigManager.maxDashRange, -minDashR), targetBC.transform.position.y));
        } else {
            DashTo(new Vector3(targetBC.transform.position.x + Random.Range(minDashR, ConfigManager.maxDashRange), targetBC.transform.position.y));
        }
    }

    /// <summary>
    /// Stores the x span an enemy bomb would cover, or [0, 0] when there is no bomb. The radius is
    /// half the box width or the circle radius times |lossyScale.x|, or rayHeight times powerMult
    /// for ray-cast bombs. For example, a bomb at x = 3 with radius 1.5 gives [1.5, 4.5].
    /// </summary>
    public void GetIncomingBombRange() {
        incomingBombRange = new float[2];
        if (targetBC.bcEnemy.currentBomb != null) {
            float r = 0;
            if (targetBC.bcEnemy.currentBomb.box != null) {
                r = Mathf.Abs(targetBC.bcEnemy.currentBomb.box.transform.lossyScale.x) * (
                    targetBC.bcEnemy.currentBomb.box is BoxCollider2D
                    ? targetBC.bcEnemy.currentBomb.box.GetComponent<BoxCollider2D>().size.x / 2f
                    : targetBC.bcEnemy.currentBomb.box.GetComponent<CircleCollider2D>().radius
                );
            } else if(targetBC.bcEnemy.currentBomb.useRayCast) {
                r = targetBC.bcEnemy.currentBomb.skillData.rayHeight * targetBC.bcEnemy.currentBomb.powerMult;
            }
            incomingBombRange[0] = targetBC.bcEnemy.currentBomb.transform.position.x - r;
            incomingBombRange[1] = targetBC.bcEnemy.currentBomb.transform.position.x + r;
        }
    }

    /// <summary>
    /// Refreshes the three danger flags and closestSafeLevel, then, when danger is present, runs
    /// the reaction countdown and calls TakeReaction once it expires in a suitable animation state.
    /// </summary>
    public void CheckIncomingDanger() {
        if (!isIncomingMelee && !isIncomingRanged && !isIncomingRangedV) {
            // Flags still hold the previous step's result here. With no danger last step, a
            // pending reaction delay is dropped, unless the enemy is focusing or it is charging
            // while this character is knocked down.
            if (!(targetBC.bcEnemy.currentMediumChargeTime > 0 || targetBC.bcEnemy.isReleasingMedium) || !targetBC.isKnockdown)
                if(!targetBC.bcEnemy.isUsingFocus) currentTimeTillNextReaction = -1;
        }

        string clip = targetBC.currentClipName;

        isIncomingMelee = false;
        isIncomingRanged = false;
        isIncomingRangedV = false;

        // Ranged attack detection
        unsafeLevels = GetRangedUnsafeHeightLevels();
        closestSafeLevel = GetClosestSafeHeight(unsafeLevels);

        // Any mismatch between the safe level and the current or queued level counts as incoming,
        // including -1 when no level is safe.
        isIncomingRanged = closestSafeLevel != (targetBC.isChangingHeight ? targetBC.queueHeightLevel : targetBC.heightLevel);

        GetIncomingBombRange();
        // Equal ends mean no bomb, or a bomb with zero radius.
        if (incomingBombRange[0] != incomingBombRange[1]) {
            float r = Mathf.Abs(targetBC.hitBox.transform.lossyScale.x) * targetBC.hitBox.GetComponent<BoxCollider2D>().size.x / 2f;
            // Danger when the bomb span overlaps this character's hit box half-width around its x,
            // or whenever the enemy's bomb is a clone, wherever it is.
            if (incomingBombRange[0] <= targetBC.transform.position.x + r && incomingBombRange[1] >= targetBC.transform.position.x - r || (targetBC.bcEnemy.currentBomb != null && targetBC.bcEnemy.currentBomb.GetComponent<SkillBomb>().isCloned)) {
                isIncomingRangedV = true;
            } else {
                isIncomingRangedV = false;
            }
        } else {
            isIncomingRangedV = false;
        }

        // Melee attack detection
        bool canEvadeMelee = Mathf.Abs(targetBC.bcEnemy.transform.position.x - targetBC.transform.position.x) <= ConfigManager.maxDashRange * dangerousMeleeDistance;
        // Melee danger needs the enemy within the dangerous fraction of dash range, dashing
        // forward or heavy-attacking on the same level, and the sign of its x scale matched
        // against which side this character stands on.
        if (canEvadeMelee && targetBC.bcEnemy.isDashing && targetBC.bcEnemy.heightLevel == targetBC.heightLevel) {
            if (targetBC.bcEnemy.currentClipName == "DashForward" || targetBC.bcEnemy.isUsingHeavyAttack) {
                if (targetBC.bcEnemy.transform.localScale.x > 0 && targetBC.transform.position.x < targetBC.bcEnemy.transform.position.x
                || targetBC.bcEnemy.transform.localScale.x < 0 && targetBC.transform.position.x > targetBC.bcEnemy.transform.position.x) {
                    isIncomingMelee = true;
                    // The current level is marked unsafe, so the safe level is recomputed away
                    // from the incoming dash.
                    unsafeLevels[targetBC.heightLevel] = true;
                    closestSafeLevel = GetClosestSafeHeight(unsafeLevels);
                }
            }
        }

        isEnemyChargingSkill = targetBC.bcEnemy.currentMediumChargeTime > 0 || targetBC.bcEnemy.isReleasingMedium;
        // && binds tighter than ||, so enemy focus triggers the reaction path by itself. Other
        // danger only counts while remainingKiblastShots is negative.
        if ((isIncomingMelee || isIncomingRanged || isIncomingRangedV || (isEnemyChargingSkill && targetBC.isKnockdown)) 
            && targetBC.remainingKiblastShots < 0 
            || targetBC.bcEnemy.isUsingFocus
        ) {
            // -1 starts a fresh reaction delay. A delay that has run out reacts only in an idle or
            // light-hit clip, while knocked down, or against enemy focus.
            if (currentTimeTillNextReaction == -1) {
                currentTimeTillNextReaction = timeTillNextReaction.GetRandomWithin();
            } else if (currentTimeTillNextReaction <= 0) {
                if (clip.In(BaseCharacter.idleClipNames) || clip.In(BaseCharacter.lightHitClipNames) || targetBC.isKnockdown || targetBC.bcEnemy.isUsingFocus) {
                    // A successful reaction clears the action timer, so FixedUpdate queues a fresh
                    // delay instead of also taking an action.
                    if (TakeReaction()) {
                        currentTimeTillNextAction = -1;
                    }
                }
            }
        }
    }

    bool isEnemyChargingSkill;
    public int electrifiedSlot1Uses;
    bool isQueuedForHeavyAttack = false;
    bool isChargingMediumStarted = false;
    public float targetMedMultOverride;

    /// <summary>
    /// Weighs evade, block and shield when there is danger, or when a multi-knockdown needs
    /// defending; the first successful choice returns true. Without a defensive choice it may
    /// counter-attack an enemy that is focusing or charging. Returns false when nothing was
    /// started.
    /// </summary>
    public bool TakeReaction() {
        targetBC.ShowAINotice();
        float bonusDefMultiKnockdown = 1f; // Increase skill chance of shielding during AI knockdown
        // While knocked down against a charging enemy whose beam cannot pierce the shield (or when
        // an ethereal transformation is ready), the shield weight is multiplied by 100 to defend
        // against a chained knockdown.
        if (canDefMultiKnockdown && targetBC.isKnockdown && (targetBC.bcEnemy.currentMediumChargeTime > 0 || targetBC.bcEnemy.isReleasingMedium) && (!targetBC.bcEnemy.skillDataSmall.isInstant || !targetBC.bcEnemy.skillDataSmall.canBeamPierceShield || (ConfigManager.CONFIG_CHARACTERS[targetBC.name]["transformEffects"].ContainsKey("ethereal") && targetBC.isTransUnlocked && targetBC.ultiCharge >= 1f))) {
            bonusDefMultiKnockdown = 100f;
        }

        // Any reaction cancels running pursuits first.
        currentMeleePursuitTime = -1;
        currentSkillPursuitTime = -1;
        if ((isIncomingRanged || isIncomingRangedV || isIncomingMelee) || bonusDefMultiKnockdown > 1f) {
            // The shield only pays off in melee when the enemy is within the sonic blast fraction
            // of dash range.
            bool canKeepShield = Mathf.Abs(targetBC.bcEnemy.transform.position.x - targetBC.transform.position.x) <= ConfigManager.maxDashRange * sonicBlastRange;
            
            // Blocking needs this character not to be charging or releasing; ranged blocks are
            // ruled out for the Knockdown hit type and melee blocks against a heavy attack.
            float blockChance = 0;
            if (!targetBC.isReleasingMedium && targetBC.currentMediumChargeTime <= 0) {
                if (isIncomingRanged || isIncomingRangedV) {
                    if (incomingRangedType != AttackBox.HitType.Knockdown) {
                        blockChance = aiDefRanBlock;
                    }
                } else if (!targetBC.bcEnemy.isUsingHeavyAttack) {
                    blockChance = aiDefMelBlock;
                }
            }

            float shieldChance = 0;
            if (canUseShield && !incomingPierceShield) {
                // Cost check with spell upgrades: base mana 20, upgradeSpell 2 and a rate of 0.1
                // cost 24. Too little mana, or a sonic blast on cooldown, leaves shieldChance at
                // 0.
                if (targetBC.sonicBlastData.mana * (1f + (targetBC.upgradeSpell * ConfigManager.spellUpgradeManaRate)) > targetBC.mana || targetBC.CheckSkillCoolingDown(targetBC.sonicId)) {

                } else
                if (isIncomingRanged || isIncomingRangedV || bonusDefMultiKnockdown > 1f || targetBC.currentDebuffDur > 0) {
                    shieldChance = (!targetBC.bcEnemy.skillDataSmall.isInstant || !targetBC.bcEnemy.skillDataSmall.canBeamPierceShield || (ConfigManager.CONFIG_CHARACTERS[targetBC.name]["transformEffects"].ContainsKey("ethereal") && targetBC.isTransUnlocked && targetBC.ultiCharge >= 1f) || targetBC.currentDebuffDur > 0) ? aiDefRanShield * bonusDefMultiKnockdown : 0f;
                    // An active debuff raises the weight by level times remaining fraction: weight
                    // 1, level 2 and 3 of 6 s remaining add 1, giving 2.
                    if (targetBC.currentDebuffDur > 0)
                        shieldChance += shieldChance * targetBC.currentDebuffLevel * targetBC.currentDebuffDur / targetBC.maxDebuffDur;
                } else {
                    shieldChance = canKeepShield ? aiDefMelShield : 0;
                    if (targetBC.bcEnemy.isUsingHeavyAttack) {
                        // Against a heavy attack the melee shield weight is ten times higher.
                        shieldChance *= 10;
                    }
                }
            }

            float evadeChance = 0;
            // Evading is weighed only when a safe level exists or there is nothing else to pick,
            // and only once dash and evade delays allow it.
            if (closestSafeLevel >= 0 || (blockChance < .001f && shieldChance < .001f)) {
                if (isDashReady && currentEvadeDelay <= 0) {
                    if (isIncomingRanged || isIncomingRangedV) {
                        evadeChance = aiDefRanEvade;
                    } else {
                        evadeChance = aiDefMelEvade;
                    }
                }
            }

            // RollChance returns the chosen position: 0 evade, 1 block, 2 shield.
            int index = Utils.RollChance(new float[] { evadeChance, blockChance, shieldChance });

            // An evade roll still needs to pass maxEvadeChance, and when it passes it starts the
            // next evade delay.
            if (index == 0 && Random.value <= maxEvadeChance) {
                currentEvadeDelay = evadeDelay.GetRandomWithin();

                bool useChangePos = false;
                // Both ranged and bomb danger move horizontally only against a bomb stronger than
                // power 2; bomb danger alone always moves horizontally, and projectile danger
                // alone changes height.
                if (isIncomingRanged && isIncomingRangedV) {
                    if (targetBC.bcEnemy.currentBomb.powerMult > 2) {
                        useChangePos = true;
                    } else {
                        useChangePos = false;
                    }
                } else if (isIncomingRanged) {
                    useChangePos = false;
                } else if (isIncomingRangedV) {
                    useChangePos = true;
                }

                // A jump to a distant enemy counts as the evade.
                if (UseJump()) return true;
                else

                if (useChangePos) {
                    // Half the time a ready heavy attack replaces the sideways dash; if the heavy
                    // is not ready, nothing moves but the height timer still restarts.
                    if (Random.value > 0.5f && canUseHeavy) {
                        if (targetBC.isHeavyAttackReady) {
                            UseHeavyAttack();
                            return true;
                        }
                    } else {
                        ToRandomPos(ConfigManager.maxDashRange);
                    }
                    currentChangeHeightTime = changeHeightTime.GetRandomWithin();
                    currentChangeHeightTimeR = currentChangeHeightTime;
                } else {
                    // With no safe level, a full-range dash replaces the height change.
                    if (closestSafeLevel >= 0) {
                        evadeToHeight = closestSafeLevel;
                        if (targetBC.teamId == 1) {
                            GameManager.instance.aiDebugger.Evade(evadeToHeight > targetBC.heightLevel);
                        }
                        targetHeightLevel = evadeToHeight;
                    } else {
                        ToRandomPos(ConfigManager.maxDashRange);
                    }
                    currentChangeHeightTime = changeHeightTime.GetRandomWithin();
                    currentChangeHeightTimeR = currentChangeHeightTime;
                }
                if(onAction != null) onAction("EVADE");
                return true;
            } else if (index == 1) {
                // Blocking works by stopping all current actions.
                targetBC.StopAllActions();
                if(onAction != null) onAction("BLOCK");
                return true;
            } else if (index == 2) {
                UseSkillSonicBlast();
                if (onAction != null) onAction("SHIELD");
                return true;
            }
        }

        // A melee-heavy opponent (by more than 0.19) removes this AI's melee option.
        float meleeChance = enemyMeleeChance > (aiOffMeleeChance + 0.19f) ? 0 : aiOffMeleeChance;

        // A roll rather than the enemy's focus state: stopEnemyFocusChance 0.6 with 0.75 s focused
        // gives 0.6 × 0.5 = 0.3.
        bool isEnemyUsingFocus = Random.value < stopEnemyFocusChance * (targetBC.bcEnemy.focusedTime / maxEnemyFocusedTime);
        // The skill branch runs with probability 1 - meleeChance when skills are enabled; the
        // melee branch otherwise, if melee is enabled.
        if (enableSkills && meleeChance < Random.value) {
            if (isEnemyUsingFocus && targetBC.mana > targetBC.maxMana * .2f) {
                // Stop enemy focusing
                targetBC.SelectedSkillSlot = Random.Range(0, canUseSkill2 ? 2 : 1);
                // Random.Range with int arguments excludes the maximum: slot 0 or 1 (only 0
                // without skill 2), and multiplier 2 or 3 (only 2 without knockdown).
                targetMedMultOverride = Random.Range(2, canKnockdown ? 4 : 3);
                StartSkillPursuit();
                if (onAction != null) onAction("START SKILL PURSUIT");
                return true;
            } else {
                // While this character is knocked down and the enemy is charging within 70% of
                // maxCharDistance, slot 0 at multiplier 2 is lined up, and fired only if off
                // cooldown.
                bool isOnKnockdownRange = false;
                if (isEnemyChargingSkill && targetBC.isKnockdown) {
                    if (Mathf.Abs(targetBC.bcEnemy.transform.position.x - targetBC.transform.position.x) < GameManager.maxCharDistance * .7f) {
                        targetBC.SelectedSkillSlot = 0;
                        targetMedMultOverride = 2f;
                        isOnKnockdownRange = true;
                    }
                }
                if (isOnKnockdownRange && !targetBC.CheckSkillCoolingDown(targetBC.skillDataSmall.id)) {
                    StartSkillPursuit();
                    if (onAction != null) onAction("START SKILL PURSUIT");
                    return true;
                }
            }
        }
        else if (enableMelee) {
            // The focus roll sends the AI into melee pursuit in this branch.
            if (isEnemyUsingFocus) {
                StartMeleePursuit();
                if (onAction != null) onAction("START MELEE PURSUIT");
                return true;
            }
            // Use melee attacks instead when dealing knockdowns
            else if (isEnemyChargingSkill && targetBC.isKnockdown) {
                // Against a charging enemy while knocked down, a jump is tried first, then a ready
                // heavy attack.
                if (UseJump()) return true;
                else
                if (targetBC.isHeavyAttackReady) {
                    UseHeavyAttack();
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Jumps by selecting slot 2 for a skill pursuit. This needs skill 3 enabled, no rage, a slot-2
    /// skill that carries its owner, off cooldown, mana above twice its cost, and the enemy farther
    /// than one dash.
    /// </summary>
    public bool UseJump() {
        if (canUseSkill3 && !targetBC.isRage) {
            SkillData sbSkill = targetBC.GetSkillDataAt(2);
            if (sbSkill.carryOwner && !targetBC.CheckSkillCoolingDown(sbSkill.id) && sbSkill.mana * 2 < targetBC.mana) {
                float distEnemy = Mathf.Abs(targetBC.transform.position.x - targetBC.bcEnemy.transform.position.x);
                if (distEnemy > ConfigManager.maxDashRange) {
                    targetBC.SelectedSkillSlot = 2;
                    StartSkillPursuit();
                    return true;
                }
            }
        }
        return false;
    }

    public void UseSkillSonicBlast() {
        // Skipped while blocked, charging or releasing, firing remaining ki blasts or
        // heavy-attacking; a charge time of 0 or more also blocks it.
        if (targetBC.isControllerBlocked || targetBC.isReleasingMedium || targetBC.currentMediumChargeTime >= 0 || targetBC.remainingKiblastShots > 0 || targetBC.isUsingHeavyAttack) {
            return;
        }
        targetBC.UseSkillSonicBlast();
        // Keen melee and rage follow the blast with a melee pursuit; the listed elemental modes
        // follow it with a skill pursuit.
        if (targetBC.isKeenMelee || targetBC.isRage) {
            currentSkillPursuitTime = -1;
            StartMeleePursuit();
        } else
        if (targetBC.isDragonborn || targetBC.isBiohazard || targetBC.isElectrified || targetBC.isSubZero || targetBC.isBloodLust) {
            currentMeleePursuitTime = -1;
            StartSkillPursuit();
        }
        // Reached only when the blast was attempted, so the unprompted transformation blast in
        // Update waits for a new delay.
        currentTimeTillOffTrans = timeTillOffTrans.GetRandomWithin();
    }

    /// <summary>
    /// Runs when the action timer expires in an idle state. It handles low mana first (landing,
    /// focusing), then rolls offensePrio between a defensive move (height change or random focus)
    /// and an offensive pursuit. Returns false when nothing was started; FixedUpdate requeues
    /// either way.
    /// </summary>
    public bool TakeAction() {
        var meleeChance = enemyMeleeChance > (aiOffMeleeChance + 0.19f) ? 0 : aiOffMeleeChance;
        // Keen melee and rage force melee; the elemental modes force skills.
        if (targetBC.isKeenMelee || targetBC.isRage) {
            meleeChance = 1;
        } else
        if (targetBC.isDragonborn || targetBC.isBiohazard || targetBC.isElectrified || targetBC.isSubZero || targetBC.isBloodLust) {
            meleeChance = 0;
        }

        // Flying below the mana floor sets a landing target once a dash is ready.
        if (targetBC.isFlying && targetBC.mana < safeFlyManaPerc * targetBC.maxMana) {
            if (isDashReady) {
                targetHeightLevel = GameManager.LOW_LEVEL;
                return true;
            }
        }
        // Focus begins when mana falls below the rolled threshold and the delay since the last
        // focus has passed.
        if (targetBC.mana < targetBC.maxMana * currentManaToStartFocus && currentFocusDelay <= 0) {
            UseFocus();
            if (onAction != null) onAction("START FOCUSING");
            return true;
        }

        // The defensive branch has probability 1 - offensePrio, for example 0.6 at a priority of
        // 0.4, and only acts with no pursuit running.
        if (offensePrio < Random.value) {
            if (currentSkillPursuitTime == -1 && currentMeleePursuitTime == -1) {
                if (currentChangeHeightTime <= 0) {
                    // Height changes are skipped while a debuff with hpPerUnit is active; the
                    // timer is then left expired.
                    if (targetBC.currentDebuffDur <= 0 || !targetBC.debuffData.ContainsKey("hpPerUnit")) {
                        ToRandomHeight();
                        currentChangeHeightTime = changeHeightTime.GetRandomWithin();
                        currentChangeHeightTimeR = currentChangeHeightTime;
                        return true;
                    }
                }
                if (currentTimeTillRandomFocus <= 0) {
                    UseFocus();
                    return true;
                }
            }
        } else {
            // Select random skill
            SelectRandomSkill();

            if (meleeChance >= Random.value && enableMelee) {
                StartMeleePursuit();
                if (onAction != null) onAction("START MELEE PURSUIT");
                return true;
            } else if (enableSkills) {
                float electChance = -1;
                if (targetBC.isElectrified) {
                    // No prior uses gives 1 (slot 1). After that it gives 2 (slot 2) when more
                    // than one use has been made or on a 40% roll, and 1 otherwise.
                    electChance = electrifiedSlot1Uses == 0 ? 1 : (Random.value > 0.6f || electrifiedSlot1Uses > 1 ? 2 : 1);
                }
                SkillData ultiData = targetBC.GetSkillDataAt(2);
                bool isSkillSelected = false;
                // Slot 2 at multiplier 3 is picked for biohazard, for electChance 2, or to chain a
                // knockdown on a downed enemy with a carrying ultimate, provided slot 2 is off
                // cooldown.
                if (targetBC.isBiohazard
                    || electChance == 2
                    || (targetBC.bcEnemy.isKnockdown && canKnockdown && canUseMultiKnockdown && canUseSkill3 && ultiData.carryOwner)) {
                    if (!targetBC.CheckSkillCoolingDown(ultiData.id)) {
                        targetBC.SelectedSkillSlot = 2;
                        targetMedMultOverride = 3;
                        isSkillSelected = true;
                    }
                }
                // Slot 1 at multiplier 3 follows for a multi-knockdown, dragonborn or electChance
                // 1, except under blood lust.
                if (!isSkillSelected && (targetBC.bcEnemy.isKnockdown && canKnockdown && canUseMultiKnockdown && canUseSkill2 || (targetBC.isDragonborn || electChance == 1))) {
                    if (!targetBC.isBloodLust) {
                        targetBC.SelectedSkillSlot = 1;
                        targetMedMultOverride = 3;
                        isSkillSelected = true;
                    }
                }
                // Blood lust falls back to slot 0 at multiplier 12, which is capped at maxMult
                // later in RangedPursuit.
                if (!isSkillSelected && (targetBC.isBloodLust || electChance == 0)) {
                    targetBC.SelectedSkillSlot = 0;
                    targetMedMultOverride = 12;
                }

                // Instant-max skills always charge to their maximum.
                if (targetBC.skillDataSmall.isInstantMax) targetMedMultOverride = targetBC.skillDataSmall.maxMult;
                if (!targetBC.CheckSkillCoolingDown(targetBC.skillDataSmall.id)) {
                    // Biohazard on a non-ultimate slot and sub-zero charge to a third of maxMult,
                    // for example 9 / 3 = 3. A selected skill still cooling down starts no
                    // pursuit.
                    if (targetBC.isBiohazard && targetBC.SelectedSkillSlot != 2 || targetBC.isSubZero) {
                        targetMedMultOverride = (float)targetBC.skillDataSmall.maxMult / 3;
                    }
                    StartSkillPursuit();
                    if (onAction != null) onAction("START SKILL PURSUIT");
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Sets the firing target. A bomb aims at the enemy's x when the enemy is knocked down or the
    /// skill teleports (the ternary covers the whole || condition); otherwise within ±2 of it, kept
    /// 1 unit inside the map, so a map width of 20 limits x to -9 through 9. Other skills aim at
    /// the enemy's hit box centre plus the vertical aim offset.
    /// </summary>
    public void TrackTarget() {
        if (targetBC.skillDataSmall.type == "bomb") {
            float x = targetBC.bcEnemy.isKnockdown 
                || targetBC.skillDataSmall.isTeleport ? targetBC.bcEnemy.transform.position.x 
                : Mathf.Clamp(UnityEngine.Random.Range(targetBC.bcEnemy.transform.position.x - 2, targetBC.bcEnemy.transform.position.x + 2), -GameManager.mapWidth / 2f + 1, GameManager.mapWidth / 2f - 1);
            targetBC.targetFirePos = new Vector3(x, targetBC.bcEnemy.transform.position.y, targetBC.bcEnemy.transform.position.z);
        } else {
            targetBC.targetFirePos = targetBC.bcEnemy.transform.position + (Vector3)targetBC.bcEnemy.hitBox.offset + (Vector3.up * currentAimOffsetY);
        }
    }

    /// <summary>
    /// Handles urgent per-step work in priority order: ending focus, releasing a charge, emergency
    /// focus, height moves, then the ranged and melee pursuits. A true result stops FixedUpdate
    /// from running TakeAction this step.
    /// </summary>
    public bool TakeInstantAction() {
        if (targetBC.isUsingFocus && currentTimeToStopFocus <= 0) {
            // After the minimum focus time, focus ends at the mana target or on any danger or
            // attack, followed by a cooldown of focusDelay.
            if (targetBC.mana >= (targetBC.maxMana * manaToStopFocus) || isIncomingRanged || isIncomingMelee || isBeingAttacked) {
                targetBC.StopUsingFocus();
                currentFocusDelay = focusDelay;
                if (onAction != null) onAction("STOP FOCUSING");
                return true;
            }
        }
        if (targetBC.currentMediumChargeTime > 0 && !targetBC.isReleasingMedium) {
            TrackTarget();
            // && binds tighter than ||: release on reaching the target multiplier or running out
            // of mana; danger triggers it only once the reaction delay has expired.
            if (targetBC.totalMedChargeMult >= targetMedMult || targetBC.isLackOfMana || (isIncomingRanged || isIncomingMelee) && currentTimeTillNextReaction <= 0) {
                targetBC.ReleaseMedium();
                if (onAction != null) onAction("RELEASE CHARGING");
                return true;
            }
        }

        // 50 is an absolute mana amount, not a fraction of maxMana.
        if (targetBC.mana < 50 && !targetBC.isUsingFocus) {
            UseFocus();
            return true;
        }

        // Flying levels need the mana floor; without it the target drops to the low level instead.
        // Either way, true is returned and the move is retried on later steps until the level
        // matches.
        if (targetBC.heightLevel != targetHeightLevel && isDashReady && sonicBlastWait <= 0 && !targetBC.isControllerBlocked) {
            switch (targetHeightLevel) {
                case GameManager.LOW_LEVEL:
                    targetBC.ToZone(GameManager.LOW_LEVEL);
                    break;
                case GameManager.MID_LEVEL:
                    if (targetBC.mana < safeFlyManaPerc * targetBC.maxMana) {
                        targetHeightLevel = GameManager.LOW_LEVEL;
                    } else {
                        targetBC.ToZone(GameManager.MID_LEVEL);
                    }
                    break;
                case GameManager.HIGH_LEVEL:
                    if (targetBC.mana < safeFlyManaPerc * targetBC.maxMana) {
                        targetHeightLevel = GameManager.LOW_LEVEL;
                    } else {
                        targetBC.ToZone(GameManager.HIGH_LEVEL);
                    }
                    break;
            }
            return true;
        }

        // Ranged pursuit is checked before melee, though both timers can run at once.
        if (RangedPursuit()) return true;
        if (MeleePursuit()) return true;

        return false;
    }

    /// <summary>
    /// While the timer runs it closes in on the enemy: switching to the enemy's level, or dashing
    /// sideways when the enemy is nearer than the approach point, then dashing in with a queued
    /// attack or a heavy attack. An expired timer sends one STOP event and resets it to -1. Returns
    /// false while waiting for a dash or attack rest.
    /// </summary>
    public bool MeleePursuit() {
        if (currentMeleePursuitTime > 0) {
            Vector3 meleePos;
            // Two level switches end the pursuit, so an enemy that keeps changing height is not
            // chased forever.
            if (pursuitHeightChanges >= maxPursuitHeightChanges) {
                currentMeleePursuitTime = -1;
                if (onAction != null) onAction("STOP MELEE PURSUIT");
                return true;
            }
            if (isDashReady) {

                meleePos = targetBC.GetMeleeApproachPos();
                if (targetBC.bcEnemy.heightLevel != targetBC.heightLevel) {
                    if (Mathf.Abs(targetBC.bcEnemy.transform.position.x - targetBC.transform.position.x) <
                        Mathf.Abs(meleePos.x - targetBC.transform.position.x)
                    ) {
                        var mp = new Vector3(meleePos.x, targetBC.transform.position.y, 0);
                        if (isDashReady) {
                            DashTo(mp);
                        }
                    } else {
                        // switch level to target's
                        if (!targetBC.bcEnemy.isChangingHeight) {
                            targetHeightLevel = targetBC.bcEnemy.heightLevel;
                        } else {
                            targetHeightLevel = targetBC.bcEnemy.queueHeightLevel;
                        }
                        pursuitHeightChanges++;
                    }
                    return true;
                }

                if (targetBC.currentAttackRestTime <= 0) {
                    // A heavy attack has a 10% chance when allowed; -1 never beats Random.value,
                    // so a disallowed heavy is never chosen by the roll.
                    var ch = canUseHeavy ? .1f : -1;
                    if (!targetBC.CheckSkillCoolingDown("Heavy Attack")) {
                        if (ch > Random.value || targetBC.isKeenMelee || targetBC.isRage || isQueuedForHeavyAttack) {
                            if (isQueuedForHeavyAttack) {
                                isQueuedForHeavyAttack = false;
                            }
                            if (targetBC.isHeavyAttackReady) {
                                UseHeavyAttack();
                                return true;
                            }
                        }
                    }

                    // The dash keeps the current y and only takes x from the approach position;
                    // the attack is queued on the dash.
                    Vector3 mp = new Vector3(targetBC.transform.position.x, targetBC.transform.position.y, 0);
                    mp.x = meleePos.x;
                    if (isDashReady) {
                        DashTo(mp, true);
                    }
                    if (onAction != null) onAction("ATTACK");
                    return true;
                }
            }
        } else if (currentMeleePursuitTime > -1) {
            // Fires once per pursuit, since the value becomes -1 and this branch then no longer
            // matches.
            currentMeleePursuitTime = -1;
            if (onAction != null) onAction("STOP MELEE PURSUIT");
            return true;
        }
        return false;
    }

    /// <summary>
    /// During a skill pursuit it first keeps distance: when closer than one dash plus
    /// safeCastOffset, it shields, changes level or dashes instead of charging. Once mana covers
    /// the upgraded cost, it fixes targetMedMult and flags the charge for Update to start. Returns
    /// false while mana is short, leaving the timer to run.
    /// </summary>
    public bool RangedPursuit() {
        if (currentSkillPursuitTime > 0) {
            // Cease fire when too close to the enemy
            if (!canShootAtAnyRange) {
                float currTargetDist = Mathf.Abs(targetBC.transform.position.x - targetBC.bcEnemy.transform.position.x);
                if (currTargetDist <= ConfigManager.maxDashRange + targetBC.skillDataSmall.safeCastOffset) {
                    bool dirToLeft = targetBC.bcEnemy.transform.position.x < targetBC.transform.position.x;
                    bool canKeepShield = Mathf.Abs(targetBC.bcEnemy.transform.position.x - targetBC.transform.position.x) <= ConfigManager.maxDashRange * sonicBlastRange;
                    // The retreat side is tested from the enemy's x: if the point one dash plus
                    // offset beyond the enemy on that side lies past the map half-width,
                    // retreating is ruled out.
                    if (
                        dirToLeft && (targetBC.bcEnemy.transform.position.x + ConfigManager.maxDashRange + targetBC.skillDataSmall.safeCastOffset) > GameManager.mapWidth / 2f
                        ||
                        !dirToLeft && (targetBC.bcEnemy.transform.position.x - ConfigManager.maxDashRange - targetBC.skillDataSmall.safeCastOffset) < -GameManager.mapWidth / 2f) { // edge case
                        if (canUseShield && aiOffRanShield >= Random.value && canKeepShield) {
                            UseSkillSonicBlast();
                            if (onAction != null) onAction("SHIELD");
                            return true;
                        }
                        // Approach laterally enemy to avoid staying perpendicular to the enemy
                        if (targetBC.bcEnemy.heightLevel == targetBC.heightLevel) {
                            // On the same level, the mid level goes randomly up or down and the
                            // outer levels go to mid, so the two characters no longer share a
                            // line.
                            if (isDashReady) {
                                // Dash to either height
                                switch (targetBC.heightLevel) {
                                    case GameManager.HIGH_LEVEL:
                                    case GameManager.LOW_LEVEL:
                                        targetHeightLevel = GameManager.MID_LEVEL;
                                        break;
                                    case GameManager.MID_LEVEL:
                                        if (Random.value > 0.5f) {
                                            targetHeightLevel = GameManager.LOW_LEVEL;
                                        } else {
                                            targetHeightLevel = GameManager.HIGH_LEVEL;
                                        }
                                        break;
                                }
                            }
                        } else {
                            // move towards enemy
                            Vector3 dp = targetBC.transform.position;
                            // The gap is at most this distance, so the dash aims at or beyond the
                            // enemy's x.
                            dp.x += (dirToLeft ? -1 : 1) * (ConfigManager.maxDashRange + targetBC.skillDataSmall.safeCastOffset);
                            if (isDashReady) {
                                DashTo(dp);
                            }
                        }
                        return true;
                    }

                    // In the second half of the pursuit (for example under 1.5 s left of 3 s), a
                    // shield may replace the retreat.
                    if (canUseShield && currentSkillPursuitTime / rndSkillPursuitTime < 0.5f && aiOffRanShield >= Random.value && canKeepShield) {
                        UseSkillSonicBlast();
                        if (onAction != null) onAction("SHIELD");
                        return true;
                    }
                    // Far dash movement for dodging enemy
                    Vector3 tp = targetBC.transform.position;
                    // Otherwise it dashes away from the enemy by one dash plus the cast offset.
                    tp.x += (dirToLeft ? 1 : -1) * (ConfigManager.maxDashRange + targetBC.skillDataSmall.safeCastOffset);
                    if (isDashReady) {
                        DashTo(tp);
                    }
                    return true;
                }
            }

            // Mana cost uses the same upgrade scaling as the sonic blast check in TakeReaction.
            if (targetBC.mana >= (targetBC.skillDataSmall.mana * (1 + (targetBC.upgradeSpell * ConfigManager.spellUpgradeManaRate)))) {
                currentSkillPursuitTime = -1;
                if (alwaysMaxCharge) {
                    targetMedMult = targetBC.skillDataSmall.maxMult;
                }
                else if (targetMedMultOverride > 0) {
                    targetMedMult = targetMedMultOverride;
                    targetMedMultOverride = 0;
                } else {
                    // A random multiplier between 2 and maxMult, rounded: 2.7 with max 4 gives 3.
                    // Without knockdown a non-throw skill is capped at 2, and without heavy range
                    // it becomes 1.
                    targetMedMult = Mathf.Round(Random.Range(2f, targetBC.skillDataSmall.maxMult));
                    if (!canKnockdown && targetMedMult > 2 && targetBC.skillDataSmall.type != "throw") {
                        targetMedMult = 2;
                    }
                    if (!canUseHeavyRange) {
                        targetMedMult = 1;
                    }
                }
                if (targetMedMult > targetBC.skillDataSmall.maxMult) targetMedMult = targetBC.skillDataSmall.maxMult;
                // Charging starts in the next Update rather than here.
                isChargingMediumStarted = true;

                return true;
            }
        } else if (currentSkillPursuitTime > -1) {
            // Fires STOP SKILL PURSUIT once for a timer that expired or was set to 0 by
            // OnKnockdownRecover.
            currentSkillPursuitTime = -1;
            if (onAction != null) onAction("STOP SKILL PURSUIT");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Refuses a target inside the enemy's active shield when that shield can knock this character
    /// down. Every dash restarts the AI's own dash delay.
    /// </summary>
    public void DashTo(Vector3 pos, bool queueAttack = false) {
        if (targetBC.isControllerBlocked) {
            return;
        }
        if (enemyHasShieldOn) {
            if (targetBC.bcEnemy.abShieldChar.bounds.Contains(pos) && canBeShieldKnockdown) {
                return;
            }
        }
        targetBC.DashTo(pos, false, queueAttack);
        currentTimeTillNextDash = timeTillNextDash.GetRandomWithin();
    }

    /// <summary>
    /// Stops entirely while carried, in multiplayer, before the game starts, or while dead,
    /// inactive or blocked. Otherwise it handles the unprompted transformation blast, advances
    /// every countdown, and starts any charge that RangedPursuit requested.
    /// </summary>
    private void Update() {
        if (targetBC.isCarried)
            return;

        if (GameManager.isUnityMP)
            return;

        if (!GameManager.isGameStarted || !targetBC.gameObject.activeSelf || targetBC.isDead || targetBC.isControllerBlocked)
            return;

        // Once the delay runs out, UseSkillSonicBlast is attempted every frame until it gets past
        // its own guards and redraws the delay.
        if (canUseShield && targetBC.isTransUnlocked && !targetBC.CheckSkillCoolingDown(targetBC.sonicId) && targetBC.mana / targetBC.maxMana > 0.2f && targetBC.ultiCharge >= 1f) {
            if (currentTimeTillOffTrans > 0) {
                currentTimeTillOffTrans -= Time.deltaTime;
            } else {
                UseSkillSonicBlast();
            }
        }

        if (currentTimeTillNextAction > 0) {
            // The action delay runs three times faster while transforming.
            currentTimeTillNextAction -= Time.deltaTime * (targetBC.isOnTrans ? 3 : 1);
        }
        if (currentTimeTillNextReaction > 0) {
            currentTimeTillNextReaction -= Time.deltaTime;
        }
        if (currentTimeTillNextDash > 0) {
            currentTimeTillNextDash -= Time.deltaTime;
        }
        if (currentSkillPursuitTime > 0) {
            currentSkillPursuitTime -= Time.deltaTime;
        }
        if (currentMeleePursuitTime > 0) {
            currentMeleePursuitTime -= Time.deltaTime;
        }
        if (sonicBlastWait > 0) {
            sonicBlastWait -= Time.deltaTime;
        }
        if (currentChangeHeightTime > 0) {
            currentChangeHeightTime -= Time.deltaTime;
        }
        if (currentFocusDelay > 0) {
            currentFocusDelay -= Time.deltaTime;
        }
        if (currentEvadeDelay > 0) {
            currentEvadeDelay -= Time.deltaTime;
        }
        if (currentTimeTillRandomFocus > 0) {
            currentTimeTillRandomFocus -= Time.deltaTime;
        }
        if (currentTimeTillRandomShield > 0) {
            currentTimeTillRandomShield -= Time.deltaTime;
        }
        if (currentTimeToStopFocus > 0) {
            currentTimeToStopFocus -= Time.deltaTime;
        }

        // Subscribes only when the event has no handler at all; OnDisable removes it, so
        // re-enabling resubscribes here.
        if (targetBC != null && targetBC.onKnockdownRecover == null)
            targetBC.onKnockdownRecover += OnKnockdownRecover;

        if (isChargingMediumStarted) {
            targetBC.StopAllMovements();
            targetBC.StartChargingMedium();
            // forceAimOffsetY is used once and reset to 99; otherwise the offset is drawn from
            // aimOffsetY with a random sign.
            if (forceAimOffsetY != 99) {
                currentAimOffsetY = forceAimOffsetY;
                forceAimOffsetY = 99;
            } else {
                currentAimOffsetY = aimOffsetY.GetRandomWithin() * (Random.value > 0.5f ? 1 : -1);
            }
            TrackTarget();
            if (onAction != null) onAction("START CHARGING");
            isChargingMediumStarted = false;
        }
    }

    /// <summary>
    /// Setting the pursuit timers to 0 rather than -1 lets MeleePursuit and RangedPursuit end them
    /// with their STOP events.
    /// </summary>
    private void OnKnockdownRecover() {
        // Reset height level
        targetHeightLevel = GameManager.LOW_LEVEL;
        currentMeleePursuitTime = 0;
        currentSkillPursuitTime = 0;
    }

    /// <summary>
    /// Runs the decision loop each physics step, except in multiplayer or when the character is
    /// inactive or dead.
    /// </summary>
    private void FixedUpdate() {
        if (GameManager.isUnityMP)
            return;

        if (!GameManager.isGameStarted || !targetBC.gameObject.activeSelf || targetBC.isDead)
            return;

        string clip = targetBC.currentClipName;

        // Keeps the level colliders under the character horizontally while their heights stay
        // fixed.
        tAiCol.position = new Vector3(targetBC.transform.position.x, 0, 0);
        // Danger checks pause while dashing or transforming, so the flags keep their last values
        // then.
        if (!targetBC.isDashing && !targetBC.isOnTrans) { 
            CheckIncomingDanger();
        }
        bool isInstantActionTaken = TakeInstantAction();
        if (!isInstantActionTaken) {
            if (clip.In(BaseCharacter.idleClipNames) || clip.In(BaseCharacter.lightHitClipNames)) {
                if (currentSkillPursuitTime == -1 && currentMeleePursuitTime == -1) {
                    // A -1 timer queues a new delay; an expired one is reset before TakeAction, so
                    // the next idle step queues again whatever TakeAction returns.
                    if (currentTimeTillNextAction == -1) {
                        QueueNextAction();
                    } else if (currentTimeTillNextAction <= 0) {
                        currentTimeTillNextAction = -1;
                        TakeAction();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ready only when the character's dash has finished, it is in an idle or light-hit clip, the
    /// AI's dash delay has passed and the dash effect has stopped.
    /// </summary>
    bool isDashReady {
        get {
            string clip = targetBC.currentClipName;
            return targetBC.currentFinishDashTime <= 0 &&
                (clip.In(BaseCharacter.idleClipNames) || clip.In(BaseCharacter.lightHitClipNames))
                && currentTimeTillNextDash <= 0 && !targetBC.effectDash.isPlaying;
        }
    }

    /// <summary>
    /// The start threshold is a random value in the allowed band scaled by 1 - offensePrio, then
    /// clamped back into the band: 0.6 × 0.5 gives 0.3. The stop target adds between
    /// minAddedManaToStopFocus and the missing fraction to current mana: 0.3 + 0.4 gives 0.7, kept
    /// within 0.2 to 1.
    /// </summary>
    public void CalcNextFocus() {
        float offensePrioInv = 1 - offensePrio;
        currentManaToStartFocus = Mathf.Clamp(Random.Range(minManaToStartFocus, 1f - minAddedManaToStopFocus) * offensePrioInv, minManaToStartFocus, 1f - minAddedManaToStopFocus);
        manaToStopFocus = Mathf.Clamp(Mathf.Clamp((targetBC.mana / targetBC.maxMana) + Random.Range(minAddedManaToStopFocus, 1 - targetBC.mana / targetBC.maxMana), 0, 1), minAddedManaToStopFocus, 1f);
    }

    /// <summary>
    /// Rerolls the thresholds, starts focusing, redraws the random-focus timer and sets the minimum
    /// focus duration.
    /// </summary>
    public void UseFocus() {
        if (targetBC.isControllerBlocked) return;
        CalcNextFocus();
        targetBC.UseSkillFocus();
        currentTimeTillRandomFocus = timeTillRandomFocus.GetRandomWithin();
        currentTimeToStopFocus = minFocusTime;
    }

    private void OnDisable() {
        if (targetBC != null)
            targetBC.onKnockdownRecover -= OnKnockdownRecover;
    }

    /// <summary>
    /// The ratio of the two health fractions, clamped to 0.15–0.85: half health against a
    /// full-health enemy gives about 0.5. It is 1 while this character transforms, divided by 4
    /// while the enemy transforms, and 0.1 below 5% mana, then scaled by maxOffensePrio: 0.5 × 0.8
    /// gives 0.4.
    /// </summary>
    public float offensePrio {
        get {
            float value = 0.5f;
            value = Mathf.Clamp((targetBC.health / targetBC.maxHealth) / ((targetBC.bcEnemy.health) / targetBC.bcEnemy.maxHealth + 0.001f), 0.15f, 0.85f);
            if (targetBC.isOnTrans) {
                value = 1;
            } else if (targetBC.bcEnemy.isOnTrans) {
                value /= 4;
            }
            if (targetBC.mana < 0.05f * targetBC.maxMana) {
                value = .1f;
            }

            return value * maxOffensePrio;
        }
    }

    /// <summary>
    /// Aligns the target with the actual level, so TakeInstantAction stops retrying a cancelled
    /// change.
    /// </summary>
    public void OnCancelChangeHeight() {
        targetHeightLevel = targetBC.heightLevel;
    }

    /// <summary>
    /// True when a shield can knock this character down: it is not knockdown-immune, and it is not
    /// ethereal unless the enemy is of the electric class.
    /// </summary>
    public bool canBeShieldKnockdown {
        get {
            return !targetBC.isKnockdownImmune && (!targetBC.isEthereal || targetBC.bcEnemy.heroClass == HeroClass.ELECTRIC);
        }
    }

    /// <summary>
    /// Skipped while blocked or when the enemy's shield could knock this character down.
    /// </summary>
    public void UseHeavyAttack() {
        if (targetBC.isControllerBlocked) {
            return;
        }
        if (enemyHasShieldOn && canBeShieldKnockdown) {
            return;
        }
        targetBC.UseHeavyAttack();
    }

}

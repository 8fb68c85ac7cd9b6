/*
 * Runs one fight between two pooled characters, from setup through a warm-up countdown, a timed
 * fight, round scoring and the settling of rewards. Start calls NewGame and arms a one-second
 * delay; Update then calls StartGame, which spawns char0 and char1, wires the player, AI or
 * multiplayer controllers, fills the object pools and begins DelayWarmUp. When the countdown
 * passes zero, the currentWarmUpTime setter starts DelayWarmUpFinish, which sets isGameStarted.
 * SetWin, reached from HandleTimeOut or other callers, scores the round and calls EndGame, which
 * arms currentGameEndDelay; Update then calls ValidateScore, which either replays the round or
 * writes results into ConfigManager.DATA_GAMESAVE and shows the scoreboard. Much of the state is
 * static and shared: game type, selected ids, hit zones, map size and the instance singleton.
 */
using UnityEngine;
using System.Collections;
using JsonFx.Json;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using LitJson;
using System;

/// <summary>
/// Scene singleton reached through the static instance; Awake lets only the first copy live. It
/// overrides BaseGameObject's Awake, Start, Update and ProcessKey to drive the match loop from its
/// own timers.
/// </summary>
public class GameManager : BaseGameObject
{
    [HideInInspector]
    public static int aiLevel = -1;
    public GameObject btnAuto2;

    public GameObject debugContainer;
    public static GameType gameType;
    [HideInInspector]
    public static int canKnockdown = -1;
    [HideInInspector]
    public static int canUseHeavy = -1;
    [HideInInspector]
    public static int canDefMultiKnockdown = -1;
    [HideInInspector]
    public static int canUseMultiKnockdown = -1;
    [HideInInspector]
    public static int canUseShield = -1;
    [HideInInspector]
    public static int canUseSkill1 = -1;
    [HideInInspector]
    public static int canUseSkill2 = -1;
    [HideInInspector]
    public static int canUseSkill3 = -1;
    /// <summary>
    /// Index into DATA_GAMESAVE["teamHealth"] in Galaxy mode. StartGame reads the player's starting
    /// health fraction from it, and ValidateScore and OnDisable write the remaining fraction back.
    /// </summary>
    public static int teamHeroIndex = -1;

    public static int systemBossStatus = 1;
    public AudioClip[] acTeleport;

    /// <summary>
    /// StartGame overwrites this with the player's own rating on the Training map. Outside Story
    /// mode it is divided by ConfigManager.maxAIPowerRating to derive stageLevel, and in
    /// ValidateScore it scales experience, tickets and gold.
    /// </summary>
    public static int aiPowerRating = -1;
    /// <summary>
    /// Incremented by ValidateScore after each Versus win. It raises versusReward up to
    /// maxVersusBonus and widens the random stage spread in DelayClickContinue.
    /// </summary>
    public static int versusGameIndex = 0;
    public static bool forceNoEmblem = false;
    [HideInInspector]
    public static bool isGalaxyAwaken;

    public Color colorDamageFull;
    public Color colorDamageBlock;
    public Transform floatingTextContainer;

    /// <summary>
    /// Set by NewGame from CONFIG_GALAXY for the selected system and planet in Galaxy mode, and set
    /// to null in every other mode.
    /// </summary>
    public static JsonData currentPlanetData;
    public static bool isPlanetBoss = false;
    public static bool isSystemBoss = false;
    public static int aiUpgradeLevel;
    public static int aiExpLevel;

    /// <summary>
    /// Key into both CONFIG_GALAXY and DATA_GAMESAVE["galaxy"]. The even or odd value of
    /// selectedStarSystemIndex decides whether a hero slot can be unlocked in ValidateScore.
    /// </summary>
    public static string selectedStarSystem;
    public static int selectedStarSystemIndex;
    public static string selectedPlanet;

    public Light frozenLight;
    public Material frozenMat;
    public Color colorDebuffBar;
    public Color colorFearBar;

    public TweenAlpha[] twnAlpha_skillSlot_Highlights;
    public GameObject btnAuto;
    /// <summary>
    /// Float, but used as a whole stage number. In Story it counts up to maxStageLevel, and map and
    /// hero ids are read from the end of their arrays (index maxStageLevel - stageLevel). In other
    /// modes StartGame derives it from aiPowerRating.
    /// </summary>
    public static float stageLevel = 0;
    /// <summary>
    /// Hits needed per combo level. comboLevel divides the hit count by this and clamps the result
    /// to maxComboLevel, so 23 hits give level 2 and 9 hits give level 0.
    /// </summary>
    public static int hitsPerComboLevel = 10;
    public static float meleeComboTime = 0.5f;
    /// <summary>
    /// Combo windows in seconds for ranged hits, indexed by the AttackBox.HitType value cast to
    /// int, so every hit type value that is passed needs an entry here.
    /// </summary>
    public static float[] rangedComboTime = { 1f, 1.75f, 2.5f };
    public static int maxComboLevel = 2;
    /// <summary>
    /// Rounds needed to win the match. Awake overwrites it with 2 for Story and 1 for every other
    /// mode.
    /// </summary>
    public static int winScore = 2;
    /// <summary>
    /// Seconds between EndGame and ValidateScore. SetWin holds slow motion for 70% of it, which is
    /// 1.75 s with the default value.
    /// </summary>
    public static float gameEndDelay = 2.5f;
    /// <summary>
    /// StartGame sets this from the active damage consumable in Galaxy mode. Otherwise it keeps its
    /// current value.
    /// </summary>
    public float dmgBooster = 1f; // 1.5 = 50%
    public float tfBooster = 1f;// 1.5 = 50%
    /// <summary>
    /// Multiplies rewardExp in ValidateScore. In Galaxy mode it is set from the experience
    /// consumable.
    /// </summary>
    public float expBooster = 1f;// 1.5 = 50% 
    /// <summary>
    /// Fraction of maximum health the local player starts with. DelayClickContinue sets it from the
    /// health left after a non-Story win, and StartGame multiplies the player's starting health by
    /// it.
    /// </summary>
    public float versusHealthPerc = 1f; // versus mode
    /// <summary>
    /// NewGame resets this to 0 and ValidateScore increments it once per finished round. The
    /// multiplayer ready handshake in StartGame runs only while it is 0.
    /// </summary>
    public int gameNumber = -1;
    /// <summary>
    /// Seconds left before the combo counter fades out. A value of -1 means idle; Update calls
    /// ShowCombo(0) once when the timer runs out.
    /// </summary>
    float comboTime = -1f;
    public float goldRewardOverride = -1f;
    /// <summary>
    /// Length of the countdown in seconds. DelayWarmUp shows it first, and the currentWarmUpTime
    /// setter shows each lower whole second.
    /// </summary>
    private static float warmUpTime = 3f;
    public static bool isTutorial = false;
    public AudioClip[] acGetHitLight_girl;
    public AudioClip[] acGetHitHeavy_girl;
    public AudioClip[] acDie_girl;
    /// <summary>
    /// Team index (0 or 1) of the match winner, or -1 while no side has reached winScore.
    /// </summary>
    public int gameWinner = -1;
    /// <summary>
    /// Counts down in scaled time after EndGame. Any value above -1 and at or below 0 makes Update
    /// set it to -1 and call ValidateScore exactly once.
    /// </summary>
    public float currentGameEndDelay = -1f;
    public float _currentWarmUpTime = -1f;
    /// <summary>
    /// When false, as on the Training map, the round clock in Update never runs down.
    /// </summary>
    public bool canTimeout = true;
    /// <summary>
    /// Height level indices into heights: 0 is ground (-1.2), 1 is middle (0.8), 2 is high (2.8).
    /// </summary>
    public const int LOW_LEVEL = 0;
    public const int MID_LEVEL = 1;
    public const int HIGH_LEVEL = 2;
    public static float height0 = -1.2f;
    public static float height1 = 0.8f;
    public static float height2 = 2.8f;
    public static float[] heights = { -1.2f, 0.8f, 2.8f };

    /// <summary>
    /// StartGame places the fighters at minus and plus half this value on x, which is -2.5 and 2.5
    /// by default.
    /// </summary>
    public static float startCharDistance = 5f;
    /// <summary>
    /// Starts at -1, which means not measured yet. StartGame computes it once from the world width
    /// at maxCamSize, and the static value keeps it for later rounds.
    /// </summary>
    public static float maxCharDistance = -1f;
    public static float medCamSize = 3f;
    public static float minCamSize = 3f;
    public static float maxCamSize = 3.6f;
    public static float charDistanceThreshold = 7f;

    public static float minCamHeight = 0f;
    public static float maxCamHeight = 0.9f;

    public static float mapWidth = 30;
    public static float mapHeight = 10;
    /// <summary>
    /// Percentage of world width kept as a side margin by hMarginAbs.
    /// </summary>
    public static float hMargin = 12f;
    public static float flyHeightLimit = 0.25f;
    public static float flyHeightPercentage = 0.15f;
    public static float groundHeightPercentage = -0.25f;

    /// <summary>
    /// Base hit-zone boundaries, 2.0 apart. The EnlargeZone methods always derive the public
    /// hitZoneLevel values from these, so repeated calls never add up.
    /// </summary>
    static float oriHitZoneLevel0 = -0.2f;
    public static float hitZoneLevel0 = oriHitZoneLevel0;
    static float oriHitZoneLevel1 = 1.8f;
    public static float hitZoneLevel1 = oriHitZoneLevel1;
    public static float flyZoneY = 0f;

    public AudioClip acVictory;
    public AudioClip acDefeated;
    public AudioClip[] acMiniShieldHit;
    public AudioClip[] acGetHitLight;
    public AudioClip[] acGetHitHeavy;
    public AudioClip[] acDie;

    public bool isDebug = false;

    public static bool isMultiplayer = false;
    bool _multiplayerReady = false;
    public static bool isUnityMP = false;
    public Text txtSendGotInfo;
    public Text mpTxtWaiting;
    public BaseCharacter mpEnemyChar;
    public MPCharController mpCharCtrl;

    public Text txtDebug;
    public string gameId;
    public Text txtWin;
    public TweenPosition twnPos_txtWin;
    public TweenScale twnScale_txtWin;
    public TweenAlpha twnAlpha_txtWin;
    public CanvasGroup cg_skillSlots;
    public GameObject pauseItem_restart;
    public TweenWidthU twnWU_resume;
    public TweenAlpha twnAlpha_resume;
    public DialogBox dialogBox;

    // Tutorial
    public static string tutId;
    /// <summary>
    /// NewGame resets this to false. While it is true, no interstitial ad is shown on continue or
    /// close.
    /// </summary>
    public bool isOnTutorialStage;
    /// <summary>
    /// Set by EndGame when the emblem capture roll succeeds. ValidateScore reads it once, awards
    /// emblemId1 and clears it.
    /// </summary>
    public bool isDroppingEmblem;
    public string emblemId0;
    public string emblemId1;
    /// <summary>
    /// Prefab ids under Prefabs/Characters. As statics they outlive a scene; a null value makes
    /// StartGame pick a fallback.
    /// </summary>
    public static string char0Id;
    public static string char1Id;

    public TargetLock targetLock;
    public PowerMult uiPowerMult;
    public Color cSkillReady;
    public Color cSkillNotReady;

    public BombTarget objBombTarget0;
    public BombTarget objBombTarget1;

    public SpriteRenderer playerMark;
    public TweenAlpha twnTight0;
    public TweenScale twnTight1;
    public TweenColor twnTight2;
    public Transform critContainer;
    
    /// <summary>
    /// True from StartGame until SetWin. The round clock only runs while it is true.
    /// </summary>
    public bool isBothAlive = false;
    public TutorialManager tutMan;

    public Text txtBtnEnv;
    public GameObject guiContainer;

    public Sprite sprite_melee_icon;
    public Sprite sprite_skill_icon;

    public Image rangeIndicator0;
    public Image rangeIndicator1;

    public AudioSource asBgm;

    public AudioClip[] acWarmUps;

    //Scoring & Rewards
    public float totalRemainingTime;
    /// <summary>
    /// Versus bonus shown to the player, as a percentage; a versusReward of 1.2 gives 20.
    /// </summary>
    public float versusBonusPercent = 0f;
    public bool isPlanetConquered = false;
    public bool isSystemConquered = false;
    public bool isAllBossesKilled = false;
    public float score;
    public int maxCombo;
    /// <summary>
    /// Reward parts computed by ValidateScore and cleared by NewGame.
    /// </summary>
    float rewardGold;
    int rewardTickets;
    float rewardRep;
    float rewardExp;
    float rewardGoldWin;
    float rewardGoldTime;
    float rewardGoldLastHit;
    public int emblemDupGold;
    public float lastHitDamage;
    public float totalLastHitDamage;
    /// <summary>
    /// Reputation staked by Bet, already taken from the player. It is refunded by a win and cleared
    /// after every validated match.
    /// </summary>
    public float betRep;



    /// <summary>
    /// Backing field for char0Score, counted in rounds won.
    /// </summary>
    int _char0Score = 0;
    int _char1Score = 0;
    public ScoreBoard scoreBoard;

    public bool isGameEnded = false;

    public Text txtCombo;
    public TweenScale twnScale_combo;
    public TweenAlpha twnAlpha_combo;
    /// <summary>
    /// Hits in the current combo chain. ShowCombo sets it and ShowCombo(0) resets it.
    /// </summary>
    public int comboHitCount = 0;

    public Canvas canvasGUI;
    public Canvas canvasHUD;

    /// <summary>
    /// startedWarmUp makes sure the countdown starts only once per StartGame; isReadyToWarmUp marks
    /// that StartGame has finished. In multiplayer, Update waits for both flags and for the
    /// opponent's ready signal.
    /// </summary>
    bool startedWarmUp;
    bool isReadyToWarmUp;
    public AIDebugger aiDebugger;
    public Text btnDebugText;

    public SunShafts ieSunshaft;

    public GameObject pauseMenu;
    public bool isPaused = false;

    public Text btnAuto2Text;

    public Text btnAutoText;

    /// <summary>
    /// While held down, the click marker animation restarts each time it finishes.
    /// </summary>
    bool isMouseDown;
    /// <summary>
    /// Stops Update from easing Time.timeScale back toward 1. DebugSlowMo sets it while the 0.1
    /// debug slow motion is on.
    /// </summary>
    public bool isSloMoRecoverPrevented = false;

    /// <summary>
    /// StartGame replaces this with a new empty list each round.
    /// </summary>
    public List<SkillProjectile> projectiles;
    public Toggle[] skillSlots;
    public Image[] skillSlotIcons;
    public Text[] skillSlotTexts;
    public Image[] skillSlotProgs;
    public Color[] teamColors;
    public float fps_average = 0f;
    public Transform floorDetails;

    // Warm up;
    public GameObject warmUpContainer;
    public Image imgFight;
    bool finishedWarmUp;
    public Text txtWarmUpTime;

    // AI Controller
    public CharController charCtrl;
    public AIController aiCtrl;
    public AIController aiCtrl2;
    public SpriteRenderer shadowPlayer;
    public SpriteRenderer shadowEnemy;
    public RectTransform rectClickTarget;
    public TweenAlpha twnAlpha_landingPlayer;
    public TweenAlpha twnAlpha_landingBoss;
    public Transform stageContainer;

    public Image imgClickTarget;
    TweenAlpha twnAlpha_imgClickTarget;
    TweenScale twnScale_imgClickTarget;

    public Text textTimer;

    public Transform projectileContainer;

    public GameObject effectUltiBG;

    public static GameManager instance;
    public RectTransform uiRoot;
    public BaseCharacter char0;
    public BaseCharacter char1;

    public UIRoot nguiRoot;


    // Attack zones
    public Image imgFlyHitZone;
    public Image imgGroundHitZone;

    public CharHud charHudLeft;
    public CharHud charHudRight;

    bool isAttachedAudio;
    public bool isWaitingSelectControl;

    #region SPEED RELATED PROPERTIES

    public bool isUsingUlti;
    public bool blockNextTouch;
    public TweenAlpha twnAlpha_Dim;
    public TweenOrthoSize twnOSize_MainCam;
    public bool isAuto = false;
    /// <summary>
    /// Frame-rate sampling state; Update folds a sample into fps_average every fps_updateInterval
    /// seconds.
    /// </summary>
    float fps_accum = 0.0f;
    float fps_frames = 0;
    float fps_timeleft = 0f;
    float fps_updateInterval = 0.5F;

    //Debug
    public static string mapId;

    public Dropdown ddMap;
    public Dropdown ddAI;
    public Dropdown ddEnemy;


    public bool isQueuedForDebugChange = false;

    /// <summary>
    /// Awake overwrites this with the main camera's starting orthographic size.
    /// </summary>
    public float oSize_ori = 300;
    public float oSize_ulti = 100;

    /// <summary>
    /// Round length in seconds, read from CONFIG_Game by StartGame. A value of -1 means no limit,
    /// and the timer then shows ∞.
    /// </summary>
    public static float gameTime = 120f;
    /// <summary>
    /// Static so that other classes can check it. StartGame clears it, and DelayWarmUpFinish sets
    /// it once the countdown ends.
    /// </summary>
    public static bool isGameStarted = false;
    public bool isAuto2 = true;

    public bool isTraining;

    public bool isTeamHealthReset = false;

    public FPS_CSharp fpsDisplay;
    /// <summary>
    /// Start arms currentDelayTimeStartGame with this value, and Update calls StartGame once it
    /// runs out. A value of -1 means idle.
    /// </summary>
    float delayTimeStartGame = 1f;
    float currentDelayTimeStartGame = -1f;
    /// <summary>
    /// Real-time seconds until the next DoMultiplayerUpdate, reset to 1 / updateTimesPerSec after
    /// each send.
    /// </summary>
    float timeTillNextMPUpdate = 1f / MultiplayerController.updateTimesPerSec;
    /// <summary>
    /// Real-time seconds during which slow motion is held before Update starts easing
    /// Time.timeScale back to 1.
    /// </summary>
    public float slomoDur = -1f;

    #endregion

    /// <summary>
    /// index must lie within twnAlpha_skillSlot_Highlights.
    /// </summary>
    public void FlashSkillSlotHighlight(int index, bool isOn)
    {
        twnAlpha_skillSlot_Highlights[index].gameObject.SetActive(isOn);
    }

    /// <summary>
    /// Debug environment display state, cycling 0, 1, 2 in OnEnvClicked. It starts at 2, which
    /// means fully on.
    /// </summary>
    int EnvStatus = 2;

    /// <summary>
    /// The local player's ConfigManager.charId goes into its own team's slot and the opponent's id
    /// goes into the other. For example, with myTeamId 1, char0Id becomes enemyHeroId and char1Id
    /// becomes charId.
    /// </summary>
    public void SetupMultiplayerGame()
    {
        char0Id =
            MultiplayerController.Instance.myTeamId == 0 ?
            ConfigManager.charId
            : MultiplayerController.Instance.enemyHeroId;

        char1Id =
            MultiplayerController.Instance.myTeamId == 1 ?
            ConfigManager.charId
            : MultiplayerController.Instance.enemyHeroId;

        _multiplayerReady = true;
    }

    /// <summary>
    /// Called from Update at MultiplayerController.updateTimesPerSec. It stops when the game is not
    /// running, has ended, or has no controlled character.
    /// </summary>
    public void DoMultiplayerUpdate()
    {
    
        if (!isGameStarted || isGameEnded || charCtrl.targetBC == null)
        {
            Debug.Log("stop sending myupdate " + isGameStarted + " " + isGameEnded + " " + (charCtrl.targetBC == null));
            return;
        }

        BaseCharacter c = charCtrl.targetBC;

        // A pending height level (queueHeightLevel >= 0) is sent in place of the current one, so
        // the opponent sees where the character is heading.
        MultiplayerController.Instance.SendMyUpdate
        (
            c.queueHeightLevel >= 0 ? c.queueHeightLevel : c.heightLevel,
            c.targetDashPos.x,
            c.oriFirePos.x,
            c.oriFirePos.y,
            c.isUsingHeavyAttack
        );
    }


    /// <summary>
    /// The outline color depends on the exact text "VICTORY"; any other text gets scoreBoard.cLose.
    /// </summary>
    public void ShowTxtWin(string content)
    {
        txtWin.gameObject.SetActive(true);
        txtWin.text = content;
        twnPos_txtWin.PlayFromStart();
        twnScale_txtWin.PlayFromStart();
        twnAlpha_txtWin.PlayFromStart();
        txtWin.GetComponent<Outline>().effectColor = content == "VICTORY" ? scoreBoard.cWin : scoreBoard.cLose;
    }

    public void OnShowTxtWinFinish()
    {
        // Hides the banner that ShowTxtWin shows.
        txtWin.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits 0.05 s in scaled time and then moves to the next fight. In Story it advances one
    /// stage; at the last stage the first call shows the credits and the second call quits.
    /// </summary>
    IEnumerator DelayClickContinue()
    {
        yield return new WaitForSeconds(0.05f);
        if (gameType == GameType.Story)
        {
            if (stageLevel >= ConfigManager.maxStageLevel)
            {
                if (!scoreBoard.containerCredit.activeSelf)
                {
                    scoreBoard.containerScore.SetActive(false);
                    scoreBoard.containerCredit.SetActive(true);
                    scoreBoard.btnUpgradeContainer.SetActive(false);
                }
                else
                {
                    CloseScoreBoard(true);
                }
            }
            else
            {
                if (!isOnTutorialStage)
                {
                    Singleton<AdmobManager>.Instance.ShowInterstitial();
                }
                scoreBoard.gameObject.SetActive(false);

                // The guard keeps stageLevel within range, so the array index maxStageLevel -
                // stageLevel never goes below 0. For example, with maxStageLevel 10 and a new
                // stageLevel 3, both ids are read from index 7.
                if (stageLevel < ConfigManager.maxStageLevel)
                {
                    stageLevel++;
                }
                mapId = ConfigManager.currentMapIds[(int)ConfigManager.maxStageLevel - (int)stageLevel];
                char1Id = ConfigManager.currentHeroIds[(int)ConfigManager.maxStageLevel - (int)stageLevel];
                // The environment is destroyed and the static reference cleared, so StartGame's
                // LoadMap(mapId) builds the new map.
                DestroyImmediate(EnvironmentManager.instance.gameObject);
                EnvironmentManager.instance = null;
                NewGame();
                StartGame();
            }
        }
        else
        {
            scoreBoard.gameObject.SetActive(false);
            // Every non-Story mode starts from the player's Story progress, then adds a random
            // shift. Random.Range on ints excludes the upper bound, so with versusGameIndex 4 the
            // shift is -1, 0, 1 or 2, and the result is clamped to 0..maxStageLevel.
            stageLevel =
                ConfigManager.maxStageLevel -
                ConfigManager.DATA_GAMESAVE[GameType.Story.ToString().ToLower()]["stage"].ToInt();
            
            stageLevel = Mathf.Clamp(stageLevel + UnityEngine.Random.Range(-1, (1 + versusGameIndex / 2)), 0, ConfigManager.maxStageLevel);
            // Picks a different random enemy by removing the current char1Id from the base hero
            // list before drawing.
            List<string> hIds = new List<string>(ConfigManager.baseHeroIds);
            hIds.Remove(char1Id);
            char1Id = hIds[UnityEngine.Random.Range(0, hIds.Count)];
            // Carries the player's remaining health fraction into the next fight through
            // StartGame.
            versusHealthPerc = charCtrl.targetBC.health / charCtrl.targetBC.maxHealth;
            NewGame();
            StartGame();
        }
    }

    /// <summary>
    /// The Training map skips the energy check. Without enough energy, the pause menu is opened
    /// under the popup and the coroutine is not started.
    /// </summary>
    public void OnClickContinue()
    {
        if (mapId != "Training")
        {
            if (ConfigManager.currentEnergy < ConfigManager.winCostEnergy)
            {
                ShowPauseMenu(true);
                IngameGUIManager.instance.popUpMisc.ShowPopUp("NOT ENOUGH ENERGY", "More energy is required to continue fighting. Please take a rest, or refill using diamonds.",
                    onEnergyAnswer
                    );
                return;
            }
        }
        StartCoroutine(DelayClickContinue());
    }



    /// <summary>
    /// Ignores the popup's answer. It stores "PopUpEnergy" in GUIManager.lastFormName and quits
    /// through CloseScoreBoard(true).
    /// </summary>
    private void onEnergyAnswer(bool obj)
    {
        GUIManager.lastFormName = "PopUpEnergy";
        instance.CloseScoreBoard(true);
    }

    /// <summary>
    /// comboHitCount / hitsPerComboLevel is integer division, so Floor has no further effect; 25
    /// hits give 2, which is then clamped to maxComboLevel.
    /// </summary>
    public float comboLevel
    {
        get
        {
            return Mathf.Clamp(Mathf.Floor(comboHitCount / hitsPerComboLevel), 0, maxComboLevel);
        }
    }

    public float comboBonusRate
    {
        get
        {
            return comboLevel;
        }
    }

    /// <summary>
    /// Needs an enemy emblem id and a non-Story mode. Then it succeeds when the emblem's configured
    /// dropChance roll passes, when no emblem has dropped before (so the first drop is certain), or
    /// on a Galaxy planet boss when the planetBossEmblemChance roll passes.
    /// </summary>
    public bool GetChanceDropEmblem()
    {
        return emblemId1 != null
            && gameType != GameType.Story
            && (ConfigManager.CONFIG_Equips[EquipType.emblem.ToString()][emblemId1]["dropChance"].ToFloat() >= UnityEngine.Random.value
                || !ConfigManager.DATA_GAMESAVE["droppedEmblem"].ToBool()
                || (gameType == GameType.Galaxy && isPlanetBoss && ConfigManager.CONFIG_Game["planetBossEmblemChance"].ToFloat() >= UnityEngine.Random.value));
    }

    /// <summary>
    /// Runs once per round after the end delay. If neither side has reached winScore, it starts the
    /// next round. Otherwise it records wins, streaks and achievements, computes experience, gold,
    /// tickets, reputation and item drops, saves the game and shows the scoreboard.
    /// </summary>
    public void ValidateScore()
    {
        // The analytics event is sent before gameNumber increments, so it carries the number of
        // the round that just ended.
        Singleton<GoogleAnalyticManager>.Instance.ReportEvent(
                    EventCategory.LevelEnds, "gameId: " + gameId + "; gameNumber: " + gameNumber +
                    "; stageLevel: " + stageLevel + "; Player: " + charCtrl.targetBC.name + "; useAnalog: " + charCtrl.isAnalog + "; STATS:: " +
                    charCtrl.targetBC.GenerateAnalyticString());

        gameNumber++;
        string rewardEmblemId = null;
        string rewardConsumableId = null;
        // Remaining time adds up over all rounds of the match and feeds rewardGoldTime on a win.
        totalRemainingTime += remainingGameTime;
        if (char0Score >= GameManager.winScore)
        {
            gameWinner = 0;
            if (!isMultiplayer)
            {
                // Achievement progress is a percentage of wins against thresholds of 20, 50 and
                // 100. For example, 10 wins give 50%, 20% and 10%.
                ConfigManager.DATA_GAMESAVE["wins"] = ConfigManager.DATA_GAMESAVE["wins"].ToInt() + 1;
                int wins = ConfigManager.DATA_GAMESAVE["wins"].ToInt();
                // A win with less than 5% of maximum health left unlocks its own achievement.
                if (char0.health/char0.maxHealth < 0.05f)
                {
                    GPSManager.Instance.UnLockAchievement(Achievement.achievementDeadOrAlive);
                }
                GPSManager.Instance.UnLockAchievement(Achievement.achievementFirstBlood);
                GPSManager.Instance.SetProgressAchievement(Achievement.achievementMercenary, Mathf.RoundToInt((100f * wins) / 20));
                GPSManager.Instance.SetProgressAchievement(Achievement.achievementBountyHunter, Mathf.RoundToInt((100f * wins) / 50));
                GPSManager.Instance.SetProgressAchievement(Achievement.achievementMeatGrinder, Mathf.RoundToInt((100f * wins) / 100));

                // Counts defeats per enemy id; the save must already have a bosses entry for
                // char1Id. In the switch, each listed id drives its own achievement, and three
                // defeats reach 100% (two give 67%).
                int defTime = ConfigManager.DATA_GAMESAVE["bosses"][char1Id]["defeatedTimes"].ToInt() + 1;
                ConfigManager.DATA_GAMESAVE["bosses"][char1Id]["defeatedTimes"] = defTime;
                switch (char1Id)
                {
                    case "Goku": GPSManager.Instance.SetProgressAchievement(Achievement.achievementDragonSlayer, Mathf.RoundToInt((float)(100f * defTime) / 3)); break;
                    case "Hulk": GPSManager.Instance.SetProgressAchievement(Achievement.achievementAngerControl, Mathf.RoundToInt((float)(100f * defTime) / 3)); break;
                    case "Ironman": GPSManager.Instance.SetProgressAchievement(Achievement.achievementMeltDown, Mathf.RoundToInt((float)(100f * defTime) / 3)); break;
                    case "Frieza": GPSManager.Instance.SetProgressAchievement(Achievement.achievementDefrost, Mathf.RoundToInt((float)(100f * defTime) / 3)); break;
                    case "GreenArrow": GPSManager.Instance.SetProgressAchievement(Achievement.achievementArrowDeflector, Mathf.RoundToInt((float)(100f * defTime) / 3)); break;
                }




                ConfigManager.DATA_GAMESAVE["loseStreak"] = 0;
                // The 7-win streak only counts wins at stageLevel 6 or higher, and only a loss
                // resets it.
                if (stageLevel >= 6)
                {
                    ConfigManager.DATA_GAMESAVE["winStreak7"] =
                    ConfigManager.DATA_GAMESAVE["winStreak7"].ToInt() + 1;
                    if (ConfigManager.DATA_GAMESAVE["winStreak7"].ToInt() >= 7)
                    {
                        GPSManager.Instance.UnLockAchievement(Achievement.achievement777);
                    }
                }
                if (gameType == GameType.Versus)
                {
                    ConfigManager.DATA_GAMESAVE["loseStreakVS"] = 0;
                    int winStreakVS = ConfigManager.DATA_GAMESAVE["winStreakVS"].ToInt();
                    ConfigManager.DATA_GAMESAVE["winStreakVS"] = winStreakVS + 1;

                    // winStreakVS holds the value before this win, so the + 1 counts it; the 5th
                    // and 10th straight Versus wins unlock the two achievements.
                    if (winStreakVS + 1 >= 5)
                    {
                        GPSManager.Instance.UnLockAchievement(Achievement.achievementWarrior);
                    }
                    if (winStreakVS + 1 >= 10)
                    {
                        GPSManager.Instance.UnLockAchievement(Achievement.achievementDuelist);
                    }
                }
            }
        }
        else if (char1Score >= GameManager.winScore)
        {
            gameWinner = 1;
            if (!isMultiplayer)
            {
                // On a loss, the overall win streak resets and the lose streak grows; six losses
                // in a row unlock an achievement, as do three Versus losses in a row.
                ConfigManager.DATA_GAMESAVE["winStreak7"] = 0;
                ConfigManager.DATA_GAMESAVE["loseStreak"] = ConfigManager.DATA_GAMESAVE["loseStreak"].ToInt() + 1;
                if (ConfigManager.DATA_GAMESAVE["loseStreak"].ToInt() >= 6)
                {
                    GPSManager.Instance.UnLockAchievement(Achievement.achievement666);
                }
                if (gameType == GameType.Versus)
                {
                    ConfigManager.DATA_GAMESAVE["winStreakVS"] = 0;
                    ConfigManager.DATA_GAMESAVE["loseStreakVS"] =
                        ConfigManager.DATA_GAMESAVE["loseStreakVS"].ToInt() + 1;
                    if (ConfigManager.DATA_GAMESAVE["loseStreakVS"].ToInt() >= 3)
                    {
                        GPSManager.Instance.UnLockAchievement(Achievement.achievementCarebear);
                    }
                }
            }
        }
        else
        {
            // A round with no match winner, such as a timeout tie, restarts through StartGame
            // without NewGame, so scores, combo and time totals carry over.
            gameWinner = -1;
            StartGame();
            return;
        }

        // charCtrl.targetBC is the locally controlled character, which can be team 1 in
        // multiplayer; it is compared rather than char0.
        if (charCtrl.targetBC.teamId == gameWinner)
        {
            score += ConfigManager.CONFIG_Game["reward"]["baseWin"].ToFloat();
        }

        // Score is multiplied by expBwA when the enemy has its transformation unlocked and the
        // player does not.
        if (!char0.isTransUnlocked && char1.isTransUnlocked)
        {
            score *= ConfigManager.expBwA;
        }

        // prdRate has the form x / (1 + |x|), so it stays between -1 and 1 and has the sign of the
        // power gap. For example, x = 2 gives 0.667. When the player is stronger the gap is
        // multiplied by 10, so the penalty nears -1 much faster than the bonus nears 1.
        float playerPowerRating = ConfigManager.GetPowerRating(char0.name);
        float prdRate = 0f;
        if (aiPowerRating >= playerPowerRating)
        {
            prdRate = (ConfigManager.expDifRate * (aiPowerRating - playerPowerRating)) /
                      (1 + ConfigManager.expDifRate * Mathf.Abs(aiPowerRating - playerPowerRating));
        }
        else
        {
            prdRate = (ConfigManager.expDifRate * 10 * (aiPowerRating - playerPowerRating)) /
                      (1 + ConfigManager.expDifRate * 10 * Mathf.Abs(aiPowerRating - playerPowerRating));
        }

        // Gold is later computed from this pre-adjustment score, and prdRate is applied to gold
        // once, after the branches.
        float beforeExpScore = score;
        score += score * prdRate;
        // Experience is granted on wins and losses alike, scaled by the enemy's share of the
        // maximum AI power rating.
        rewardExp = expBooster * score * ConfigManager.prExpBonusRate * ((float)aiPowerRating / ConfigManager.maxAIPowerRating);
        ConfigManager.AddExp(char0.name, rewardExp);
        Debug.Log("REWARD EXP " + rewardExp + " PRD " + prdRate + " dif " + (aiPowerRating - playerPowerRating));
        if (charCtrl.targetBC.teamId == gameWinner)
        {
            // The stored Story stage counts down the stages left. Winning the stage at
            // maxStageLevel - storyStage (the frontier) unlocks the next one; with max 10 and
            // storyStage 7, winning stage 3 stores 6. Replays of earlier stages give
            // fixedRepRewardMin + stageLevel * redoRepIncr.
            int storyStage = ConfigManager.DATA_GAMESAVE[GameType.Story.ToString().ToLower()]["stage"].ToInt();
            if (gameType == GameType.Story)
            {

                if (stageLevel == ConfigManager.maxStageLevel - storyStage)
                {
                    SingletonGame<GPSManager>.Instance.PutStoryLevel();

                    rewardRep = ConfigManager.fixedRepReward;

                    if (storyStage > 0)
                    {
                        if (stageLevel >= 5) { GPSManager.Instance.UnLockAchievement(Achievement.achievementShadowApprentice); }
                        if (stageLevel >= 10) { GPSManager.Instance.UnLockAchievement(Achievement.achievementShadowCaptain); }
                        ConfigManager.DATA_GAMESAVE[GameType.Story.ToString().ToLower()]["stage"] = storyStage - 1;
                    }
                    else
                    {
                        GPSManager.Instance.UnLockAchievement(Achievement.achievementShadowMaster);
                        Debug.Log("WON THE GAME");
                    }
                }
                else
                {
                    rewardRep = ConfigManager.fixedRepRewardMin +
                                (float)stageLevel * ConfigManager.redoRepIncr;
                }
            }

            // With versusGameIndex 2 and a versusBonusIncr of 0.1, versusReward is 1.2 and 20% is
            // displayed; maxVersusBonus caps it.
            float versusReward = 1;

            if (gameType == GameType.Versus)
            {
                versusReward = Mathf.Clamp(1 + (versusGameIndex * ConfigManager.versusBonusIncr), 1, ConfigManager.maxVersusBonus);
                versusBonusPercent = (versusReward - 1) * 100f;
                versusGameIndex++;
            }


            JsonData sysData = null;
            JsonData planetData = null;

            if (gameType == GameType.Galaxy)
            {

                //Save Galaxy Data
                ConfigManager.DATA_GAMESAVE["currentNodeDefeated"] = true;
                string pLocation = ConfigManager.DATA_GAMESAVE["playerLocation"].ToString();
                sysData = ConfigManager.DATA_GAMESAVE["galaxy"][selectedStarSystem];
                planetData = sysData["planets"][selectedPlanet];
                if (!planetData["defeatedEnemies"].ContainsString(pLocation))
                {
                    planetData["defeatedEnemies"].Add(pLocation);
                }
                planetData["currentDefeatedEnemies"].Add(pLocation);

                if (!planetData.ContainsKey("enemies"))
                {
                    planetData["enemies"] = new JsonData();
                }
                // Per-location record holding defeats and highscore, created at zero on the first
                // win there.
                JsonData enemySaveData = planetData["enemies"];

                if (!enemySaveData.ContainsKey(pLocation))
                {
                    enemySaveData[pLocation] = new JsonData();
                    enemySaveData[pLocation]["defeats"] = 0;
                    enemySaveData[pLocation]["highscore"] = 0;
                }


                enemySaveData[pLocation]["defeats"] = enemySaveData[pLocation]["defeats"].ToInt() + 1;
                // From the second defeat of the same location, the displayed experience is scaled
                // by expRewardReplayRate.
                if (enemySaveData[pLocation]["defeats"].ToInt() > 1)
                {
                    rewardExp *= ConfigManager.expRewardReplayRate;
                }
                if (enemySaveData[pLocation]["highscore"].ToFloat() < score)
                {
                    enemySaveData[pLocation]["highscore"] = Mathf.CeilToInt(score);
                }

                GUIManager.isJustDefeatedGalaxyNode = true;
                // Stores the player's remaining health fraction for this team slot for the next
                // Galaxy fight.
                ConfigManager.DATA_GAMESAVE["teamHealth"][teamHeroIndex] = char0.health / char0.maxHealth;
            }


            if (goldRewardOverride >= 0)
            {
                rewardGold = goldRewardOverride;
                goldRewardOverride = -1;
            }

            // These flags are cleared on every win and set again only by a Galaxy planet-boss win.
            isPlanetConquered = false;
            isSystemConquered = false;
            isAllBossesKilled = false;

            if (gameType == GameType.Galaxy)
            {
                // For example, with aiPower 0.5, the tickets are Random.Range(0, 6) +
                // Random.Range(1, 4), which is 1 to 8, and gold is ceil(50 + 0.5 *
                // maxGoldGalactic).
                float aiPower = (float)aiPowerRating / ConfigManager.maxAIPowerRating;
                Debug.Log("REWARD GALATIC level " + aiPower);
                rewardTickets = UnityEngine.Random.Range(0, (Mathf.RoundToInt(10 * aiPower)) + 1) +
                                UnityEngine.Random.Range(1, 4);
                rewardGold = Mathf.CeilToInt(50 + (ConfigManager.maxGoldGalactic * aiPower));
                rewardRep = ConfigManager.fixedRepRewardMin +
                                (float)aiPower *
                                 ConfigManager.CONFIG_Game["rewardRepGalaxyMax"].ToFloat();

                // The next Galaxy enemy starts at full health.
                ConfigManager.DATA_GAMESAVE["currentEnemyHealth"] = 1;

                JsonData planetCfgData = ConfigManager.CONFIG_GALAXY[selectedStarSystem]["planets"][selectedPlanet];
                // A planet conquest needs as many distinct defeated locations as the planet's
                // totalEnemies, and it happens once: the configured cubes replace the ticket roll
                // and every enemy entry's enemyId is blanked.
                if (isPlanetBoss)
                {
                    bool isFirstPlanBossKill = false;
                    if (planetData["bossKills"].ToInt() == 0)
                    {
                        isFirstPlanBossKill = true;
                    }
                    planetData["bossKills"] = planetData["bossKills"].ToInt() + 1;
                    int totalEnemies = planetCfgData["totalEnemies"].ToInt();
                    if (planetData["defeatedEnemies"].Count >= totalEnemies)
                    {
                        if (!planetData["isConquered"].ToBool())
                        {
                            isPlanetConquered = true;
                            rewardTickets = planetCfgData["cubes"].ToInt();
                            planetData["isConquered"] = true;

                            for (int i = 0; i < planetData["enemies"].Count; i++)
                            {
                                planetData["enemies"][i]["enemyId"] = string.Empty;
                            }
                        }
                    }

                    ConfigManager.ResetPlanetData(planetData);
                    ConfigManager.ResetPlanetCurrentProg();
                    isAllBossesKilled = ConfigManager.GetSystemAllBossesKilled(selectedStarSystem);
                    // The debuff is flagged only on the first boss kill of this planet that
                    // completes all bosses in the system. Weakening the system boss below replaces
                    // any debuff flag, and it happens once per system.
                    if (isAllBossesKilled && isFirstPlanBossKill)
                    {
                        GUIManager.systemBossDebuffed = selectedStarSystem;
                    }

                    if(!sysData["isBossWeakened"].ToBool() && ConfigManager.GetSystemAllPlanetsCompleted(selectedStarSystem))
                    {
                        GUIManager.systemBossDebuffed = null;
                        GUIManager.systemBossWeakened = selectedStarSystem;
                        sysData["isBossWeakened"] = true;
                    }

                    //Check system conquer.
                    isSystemConquered = true;
                    for (int i = 0; i < sysData["planets"].Count; i++)
                    {
                        if (!sysData["planets"][i].ContainsKey("isConquered") || !sysData["planets"][i]["isConquered"].ToBool())
                        {
                            isSystemConquered = false;
                            break;
                        }
                    }

                    // justConqueredState: 0 not conquered, 1 first conquest, 2 repeat.
                    // systemBossKilledState: 0 not killed, 1 killed now (which also unlocks the
                    // next star system), 2 killed earlier.
                    int justConqueredState = 0;
                    if (isSystemConquered)
                    {
                        if (sysData["conquers"].ToInt() == 0)
                        {
                            justConqueredState = 1;
                        }
                        else
                        {
                            justConqueredState = 2;
                        }
                        sysData["conquers"] = sysData["conquers"].ToInt() + 1;
                    }


                    int systemBossKilledState = sysData["finalBossKilled"].ToBool() ? 2 : 0;
                    if (isSystemBoss && systemBossKilledState == 0)
                    {
                        sysData["finalBossKilled"] = true;
                        ConfigManager.UnlockStarSystem();
                        systemBossKilledState = 1;
                    }

                    // A hero slot unlocks when one state is 1 and the sum is at least 2: a first
                    // conquest with the boss killed now or earlier, or a boss kill now on a system
                    // conquered before. It also needs an even system index and at least one boss
                    // kill on the first planet.
                    if (justConqueredState == 1 || systemBossKilledState == 1)
                    {
                        if ((justConqueredState + systemBossKilledState) >= 2)
                        {
                            if (selectedStarSystemIndex % 2 == 0)
                            {
                                if (sysData["planets"][0]["bossKills"].ToInt() > 0)
                                {
                                    ConfigManager.UnlockHeroSlot();
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Non-Galaxy gold is (baseWin + half the total remaining seconds + last-hit gold +
                // goldPerScore * score before adjustment), rounded up and multiplied by
                // versusReward in Versus. For example, 60 s left adds 30 gold.
                rewardGoldTime = totalRemainingTime / 2;
                rewardGoldWin = ConfigManager.CONFIG_Game["reward"]["baseWin"].ToFloat();
                rewardGold =
                Mathf.CeilToInt(
                (rewardGoldWin + rewardGoldTime + rewardGoldLastHit +
                 ConfigManager.CONFIG_Game["reward"]["goldPerScore"].ToFloat() * beforeExpScore)
                * (gameType != GameType.Versus ? 1f : versusReward));
                // Tickets grow with the stage: at stageLevel 14, Random.Range(2, 4) +
                // Random.Range(1, 4) gives 3 to 6.
                rewardTickets = UnityEngine.Random.Range((int)stageLevel / 7, ((int)stageLevel / 4) + 1) + UnityEngine.Random.Range(1, 4);

                if (gameType == GameType.Versus)
                {
                    ConfigManager.AddVersusCooldown(char0Id);
                }
            }


            // An emblem drop adds the emblem's price to the gold-gained total and marks that an
            // emblem has dropped, which ends the guaranteed first drop. AddEmblem returns gold for
            // a duplicate.
            if (isDroppingEmblem)
            {
                isDroppingEmblem = false;
                Debug.Log("EMBLEM DROPPED!! " + emblemId1);
                ConfigManager.AddGoldGained(ConfigManager.CONFIG_Equips[EquipType.emblem.ToString()][emblemId1]["price"].ToFloat());
                ConfigManager.DATA_GAMESAVE["droppedEmblem"] = true;
                emblemDupGold = ConfigManager.AddEmblem(emblemId1, char1.emblemLevel);
                rewardEmblemId = emblemId1;
            }
            else
            {
                // Utils.RollChance picks one consumable by its drop chances. A second roll then
                // keeps it with that chance doubled for a planet boss or halved otherwise; for
                // example, 0.3 becomes 0.6 or 0.15.
                string selType = null;
                float[] dropChances = new float[ConfigManager.CONFIG_Equips[EquipType.consumable.ToString()].Count];
                for (int i = 0; i < dropChances.Length; i++)
                {
                    dropChances[i] = ConfigManager.CONFIG_Equips[EquipType.consumable.ToString()][i]["dropChance"].ToFloat();
                }
                int index = Utils.RollChance(dropChances);

                if (dropChances[index] * (isPlanetBoss ? 2f : 0.5f) >= UnityEngine.Random.value)
                {
                    selType = ConfigManager.CONFIG_Equips[EquipType.consumable.ToString()].GetKeyByIndex(index);
                    Debug.Log("DROP " + selType);
                }

                if (!string.IsNullOrEmpty(selType))
                {
                    // The consumable key must contain "_"; the part before the first "_" names the
                    // save group, so "a_b" is stored under "a".
                    string parentJName = selType.Substring(0, selType.IndexOf("_"));
                    Debug.Log("ITEM DROPPED!! " + selType);
                    ConfigManager.DATA_GAMESAVE["consumable"][parentJName][selType] = ConfigManager.DATA_GAMESAVE["consumable"][parentJName][selType].ToInt() + 1;
                }
                rewardConsumableId = selType;
            }

            // A winning bet gets its staked reputation back; a loss leaves it spent.
            if (betRep > 0)
            {
                ConfigManager.AddRep(betRep);
                betRep = 0;
            }

            // Energy cost of a win: Story costs winCostEnergy, Galaxy costs winCostEnergyGalactic,
            // and the other modes cost nothing.
            switch (gameType)
            {
                case GameType.Training:
                    break;
                case GameType.Story:
                    ConfigManager.AddEnergy(-ConfigManager.winCostEnergy);
                    break;
                case GameType.Versus:
                    break;
                case GameType.Galaxy:
                    ConfigManager.AddEnergy(-ConfigManager.winCostEnergyGalactic);
                    break;
                case GameType.Multiplayer:
                    break;
            }
            ConfigManager.SaveEnergy();
        }
        else
        {
            // A loss gives no gold or tickets. Experience is already granted, and reputation keeps
            // its current value.
            rewardGold = 0;
            rewardTickets = 0;

            if (gameType == GameType.Galaxy)
            {
                // After a Galaxy loss, the enemy keeps its remaining health fraction for the
                // rematch, and a dead player's team slot is stored as 0.
                ConfigManager.DATA_GAMESAVE["currentEnemyHealth"] = char1.health / char1.maxHealth;
                ConfigManager.DATA_GAMESAVE["isEnemyHealed"] = false;

                if (char0.isDead)
                {
                    ConfigManager.DATA_GAMESAVE["teamHealth"][teamHeroIndex] = 0;
                }
                else
                {
                    ConfigManager.DATA_GAMESAVE["teamHealth"][teamHeroIndex] = char0.health / char0.maxHealth;
                }
            }
            switch (gameType)
            {
                case GameType.Training:
                    break;
                case GameType.Story:
                    ConfigManager.AddEnergy(-ConfigManager.loseCostEnergy);
                    break;
                case GameType.Versus:
                    break;
                case GameType.Galaxy:
                    ConfigManager.AddEnergy(-ConfigManager.loseCostEnergy);
                    break;
                case GameType.Multiplayer:
                    break;
            }
            ConfigManager.SaveEnergy();
        }

        // prdRate is applied once to tickets, reputation and gold, rounded. With a rate of 0.5, 4
        // tickets become 6; a negative rate lowers them.
        rewardTickets += Mathf.RoundToInt(rewardTickets * prdRate);
        rewardRep += Mathf.RoundToInt(rewardRep * prdRate);
        rewardGold += Mathf.RoundToInt(rewardGold * prdRate);

        // A winner always gets at least one ticket, even after a negative adjustment.
        if (charCtrl.targetBC.teamId == gameWinner && rewardTickets <= 0)
        {
            rewardTickets = 1;
        }

        ConfigManager.AddRep(rewardRep);
        ConfigManager.AddGold(rewardGold);
        int prevTickets = ConfigManager.DATA_GAMESAVE["lottery"]["tickets"].ToInt();
        ConfigManager.DATA_GAMESAVE["lottery"]["tickets"] = prevTickets + rewardTickets;
        ConfigManager.SaveGame();

        scoreBoard.Show(gameWinner == charCtrl.targetBC.teamId, score, maxCombo, rewardGold,
            rewardEmblemId, rewardRep - betRep,
            rewardGoldLastHit, rewardGoldTime, rewardGoldWin, rewardTickets, rewardConsumableId, rewardExp);
        betRep = 0;
    }

    /// <summary>
    /// With quit, it shows the pause menu and leaves through IngameGUIManager. Without it, it
    /// starts a fresh match with NewGame and StartGame.
    /// </summary>
    public void CloseScoreBoard(bool quit)
    {
        if (!isOnTutorialStage)
        {
            Singleton<AdmobManager>.Instance.ShowInterstitial();
        }
        if (quit)
        {
            ShowPauseMenu(true);
            IngameGUIManager.instance.Quit();
        }
        else
        {
            scoreBoard.gameObject.SetActive(false);
            NewGame();
            StartGame();
        }
    }

    /// <summary>
    /// The setter also updates the left HUD: mark i is active while i &lt; score, so a score of 1
    /// lights only the first mark.
    /// </summary>
    public int char0Score
    {
        get
        {
            return _char0Score;
        }
        set
        {
            _char0Score = value;
            for (int i = 0; i < charHudLeft.scoreMarks.Length; i++)
            {
                charHudLeft.scoreMarks[i].SetActive(i < _char0Score);
            }
        }
    }

    public int char1Score
    {
        get
        {
            return _char1Score;
        }
        set
        {
            _char1Score = value;
            for (int i = 0; i < charHudRight.scoreMarks.Length; i++)
            {
                charHudRight.scoreMarks[i].SetActive(i < _char1Score);
            }
        }
    }



    /// <summary>
    /// In a multiplayer game that has started, Time.timeScale is left alone so the two clients stay
    /// in step. A debug change queued from the dropdowns is applied on unpause.
    /// </summary>
    public void Pause(bool _isPaused = true)
    {
        isPaused = _isPaused;
        if (!isMultiplayer || !isGameStarted)
        {
            Time.timeScale = isPaused ? 0 : 1;
        }

        if (!_isPaused && isQueuedForDebugChange)
        {
            StartCoroutine(DebugChange());
        }

    }

    /// <summary>
    /// Both AI controllers are paused while the environment is destroyed and a new match is built,
    /// then restored to their earlier enabled state. A dropdown value of 0 keeps the current AI
    /// level.
    /// </summary>
    IEnumerator DebugChange()
    {
        bool ai1 = aiCtrl.enabled;
        bool ai2 = aiCtrl2.enabled;
        aiCtrl.enabled = false;
        aiCtrl2.enabled = false;
        DestroyImmediate(EnvironmentManager.instance.gameObject);
        EnvironmentManager.instance = null;
        isQueuedForDebugChange = false;
        yield return new WaitForSeconds(0.1f);
        NewGame();
        StartGame();
        if (ddAI.value > 0)
        {
            aiCtrl.ApplyDifLevel(ddAI.value);
            aiCtrl2.ApplyDifLevel(ddAI.value);
        }
        aiCtrl.enabled = ai1;
        aiCtrl2.enabled = ai2;
    }

    /// <summary>
    /// Showing the menu pauses time, makes the menu interactive and hides the HUD canvas; hiding it
    /// reverses each step.
    /// </summary>
    public void ShowPauseMenu(bool isShown = true)
    {
        Pause(isShown);
        IngameGUIManager.instance.cg_pauseMenu.interactable = isShown;
        IngameGUIManager.instance.cg_pauseMenu.blocksRaycasts = isShown;

        if (isShown)
        {
            IngameGUIManager.instance.twnAlpha_pauseMenu.PlayForward();
        }
        else
        {
            IngameGUIManager.instance.twnAlpha_pauseMenu.PlayReverse();
        }

        canvasHUD.gameObject.SetActive(!isShown);
        if (isShown)
        {
            IngameGUIManager.instance.ShowPauseMenu(false);
        }
        else
        {
            IngameGUIManager.instance.HidePauseMenu();
        }
    }

    #region Settings

    public void OnChange_SettingBackground(bool val)
    {
        EnvironmentManager.instance.backgroundContainer.gameObject.SetActive(val);
    }

    public void OnChange_SettingForeground(bool val)
    {
        EnvironmentManager.instance.foregroundContainer.gameObject.SetActive(val);
    }

    public void OnChange_SettingGrass(bool val)
    {
        ConfigManager.SETTING_Grass = val;
        EnvironmentManager.instance.grassContainer.gameObject.SetActive(val);
    }

    public void OnChange_SettingLeaf(bool val)
    {
        ConfigManager.SETTING_Leaf = val;
        EnvironmentManager.instance.effectLeaf.gameObject.SetActive(val);
    }

    public void OnChange_SettingDistortion(bool val)
    {
        ConfigManager.SETTING_Distortion = val;
    }

    /// <summary>
    /// The image-effect light shafts and the static shaft objects are mutually exclusive: enabling
    /// the setting disables the static ones.
    /// </summary>
    public void OnChange_SettingLightshaft(bool val)
    {
        ConfigManager.SETTING_Lightshaft = val;
        ieSunshaft.enabled = ConfigManager.SETTING_Lightshaft;
        foreach (GameObject go in EnvironmentManager.instance.staticLightShafts)
        {
            go.SetActive(!ConfigManager.SETTING_Lightshaft);
        }

    }

    public void OnChange_SettingLockfps(bool val)
    {
        ConfigManager.SETTING_Lockfps = val;
        // A locked frame rate targets 35 fps; otherwise the target is 50.
        Application.targetFrameRate = ConfigManager.SETTING_Lockfps ? 35 : 50;

    }

    #endregion

    /// <summary>
    /// The setter reacts only when the value drops below a whole second. For example, going from
    /// 2.001 to 1.99 shows "2". When the rounded-up value reaches 0 or less, DelayWarmUpFinish is
    /// started once; finishedWarmUp is cleared again each time a digit is shown.
    /// </summary>
    public float currentWarmUpTime
    {
        get
        {
            return _currentWarmUpTime;
        }
        set
        {
            if (Mathf.Ceil(_currentWarmUpTime) > Mathf.Ceil(value))
            {
                if (Mathf.Ceil(value) > 0)
                {
                    txtWarmUpTime.text = Mathf.Ceil(value).ToString();
                    PlayAnimWarmUpText();
                    finishedWarmUp = false;
                }
                else if (!finishedWarmUp)
                {
                    finishedWarmUp = true;
                    StartCoroutine(DelayWarmUpFinish()); // finished warmup
                }
            }
            _currentWarmUpTime = value;
        }
    }

    /// <summary>
    /// Runs 0.3 s after the countdown ends. It plays the fight image, starts the tutorial if one is
    /// selected, sets isGameStarted, enables manual control unless auto mode is on, and restarts
    /// the music.
    /// </summary>
    IEnumerator DelayWarmUpFinish()
    {
        yield return new WaitForSeconds(0.3f);
        TweenAlpha twnAlpha = imgFight.gameObject.GetComponent<TweenAlpha>();
        twnAlpha.ResetToBeginning();
        twnAlpha.PlayForward();
        TweenScale twnScale = imgFight.gameObject.GetComponent<TweenScale>();
        twnScale.ResetToBeginning();
        twnScale.PlayForward();

        if (isTutorial)
        {
            InitTut();
        }
        isGameStarted = true;
        charCtrl.enabled = !isAuto;
        asBgm.time = 0;
        asBgm.volume = 0.5f;
        asBgm.Play();
    }

    public void PlayAnimWarmUpText()
    {
        TweenAlpha twnAlpha = txtWarmUpTime.gameObject.GetComponent<TweenAlpha>();
        twnAlpha.ResetToBeginning();
        twnAlpha.PlayForward();
        TweenScale twnScale = txtWarmUpTime.gameObject.GetComponent<TweenScale>();
        twnScale.ResetToBeginning();
        twnScale.PlayForward();
    }

    public void OnWarmUpComplete()
    {
        warmUpContainer.SetActive(false);
    }

    /// <summary>
    /// A value of -1 means no limit. The setter shows the rounded-up seconds with a leading zero
    /// (7.2 shows "08") and shows ∞ for -1 or below.
    /// </summary>
    float _remainingGameTime = -1f;
    public float remainingGameTime
    {
        get
        {
            return _remainingGameTime;
        }
        set
        {
            _remainingGameTime = value;
            if (_remainingGameTime > -1)
            {
                textTimer.text = Mathf.Ceil(_remainingGameTime).ToString();
                if (textTimer.text.Length == 1)
                {
                    textTimer.text = "0" + textTimer.text;
                }
            }
            else
            {
                textTimer.text = "∞";
            }
        }
    }

    /// <summary>
    /// ScreenToWorldPoint of the top-right pixel gives the half-extent when the camera sits at the
    /// origin, so doubling gives the full view size. With orthographic size 3, y is 6.
    /// </summary>
    public Vector3 worldSize
    {
        get
        {
            return Camera.main.ScreenToWorldPoint(
                new Vector3(Camera.main.pixelWidth, Camera.main.pixelHeight)) * 2;

        }
    }

    /// <summary>
    /// Fixed share of the view height; with orthographic size 3 it is 6 * 0.15 = 0.9.
    /// </summary>
    public float flyHeight
    {
        get
        {
            return GameManager.instance.worldSize.y * GameManager.flyHeightPercentage;
        }
    }

    #region Utility Overrides

    /// <summary>
    /// If BufferManager has not loaded, it loads scene 0 with toGame set and stops. winScore and
    /// the HUD score backgrounds are set before the singleton check, and a second copy destroys
    /// itself.
    /// </summary>
    protected override void Awake()
    {

        if (!BufferManager.loaded)
        {
            BufferManager.toGame = true;
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            return;
        }

        isReadyToWarmUp = false;
        BaseCharacter.myLastSelectedSkillSlot = 0;
        GUIManager.instance = null;
        if (isMultiplayer)
        {
            MultiplayerController.Instance.txtSendGotInfo = txtSendGotInfo;
            MultiplayerController.Instance.ShowSendGotInfo(true);
            MultiplayerController.Instance.lobbyListener = null;
        }

        if (gameType == GameType.Story)
        {
            GameManager.winScore = 2;
            charHudLeft.scoreMarksBG[0].SetActive(true);
            charHudRight.scoreMarksBG[0].SetActive(true);
            charHudLeft.scoreMarksBG[1].SetActive(true);
            charHudRight.scoreMarksBG[1].SetActive(true);
        }
        else
        {
            GameManager.winScore = 1;
            charHudLeft.scoreMarksBG[0].SetActive(false);
            charHudRight.scoreMarksBG[0].SetActive(false);
            charHudLeft.scoreMarksBG[1].SetActive(false);
            charHudRight.scoreMarksBG[1].SetActive(false);
        }

        guiContainer.gameObject.SetActive(true);

        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;

        isGameStarted = false;
        isGameEnded = false;

        oSize_ori = Camera.main.orthographicSize;

        twnAlpha_imgClickTarget = imgClickTarget.GetComponent<TweenAlpha>();
        twnScale_imgClickTarget = imgClickTarget.GetComponent<TweenScale>();

        twnScale_combo = txtCombo.gameObject.GetComponent<TweenScale>();
        twnAlpha_combo = txtCombo.gameObject.GetComponent<TweenAlpha>();
        txtCombo.text = string.Empty;

        base.Awake();
    }

    /// <summary>
    /// The combo window keeps the longer of the time already left and this hit's window. For
    /// example, a ranged hit of type 2 extends it to 2.5 s.
    /// </summary>
    public void AddCombo(bool isMelee, AttackBox.HitType type)
    {
        float cTime = isMelee ? meleeComboTime : rangedComboTime[(int)type];
        if (cTime > comboTime) comboTime = cTime;
        ShowCombo(comboHitCount + 1);
    }

    /// <summary>
    /// Shows "N HIT(S)" and a multiplier of comboLevel + 1 once level 1 is reached, so 12 hits show
    /// "12 HITS x2". A count of 0 fades the text out from its current alpha.
    /// </summary>
    public void ShowCombo(int count)
    {
        comboHitCount = count;
        if (comboHitCount > 0)
        {
            if (maxCombo < comboHitCount)
            {
                maxCombo = comboHitCount;
            }
            float level = comboLevel;
            txtCombo.text = comboHitCount + " HIT" + (comboHitCount > 1 ? "S" : string.Empty) + (level > 0 ? " x" + (comboLevel + 1) : string.Empty);
            twnAlpha_combo.from = 1f;
            twnAlpha_combo.to = 1f;
            twnAlpha_combo.ResetToBeginning();
            twnAlpha_combo.PlayForward();
            twnScale_combo.ResetToBeginning();
            twnScale_combo.PlayForward();
        }
        else
        {
            twnAlpha_combo.from = txtCombo.color.a;
            twnAlpha_combo.to = 0f;
            twnAlpha_combo.ResetToBeginning();
            twnAlpha_combo.PlayForward();
        }
    }

    /// <summary>
    /// Debug preview: hides the scoreboard and shows it again after the delay with placeholder
    /// rewards.
    /// </summary>
    IEnumerator TestSB(float delay)
    {
        scoreBoard.gameObject.SetActive(false);
        yield return new WaitForSeconds(delay + 0.01f);
        scoreBoard.Show(gameWinner == 0, score, maxCombo, rewardGold, "0", 0, 0, 0, 0, 0, null, 0);
    }

    /// <summary>
    /// In debug mode it only schedules a scoreboard preview. Otherwise it attaches UI audio once,
    /// arms the one-second start delay and resets match state; StartGame then runs from Update.
    /// </summary>
    protected override void Start()
    {

        if (isDebug)
        {
            Time.timeScale = 1f;
            StartCoroutine(TestSB(1f));
            return;
        }

        fps_timeleft = fps_updateInterval;
        if (!isAttachedAudio)
        {
            GUIManager.AttachUIAudio(canvasGUI.gameObject);
            isAttachedAudio = true;
        }
        currentDelayTimeStartGame = delayTimeStartGame;

        NewGame();
        scoreBoard.gameObject.SetActive(false);

        base.Start();
    }

    /// <summary>
    /// For a world width of 20, this gives 10 - 2.4 = 7.6.
    /// </summary>
    public static float hMarginAbs
    {
        get
        {
            return instance.worldSize.x / 2 - (instance.worldSize.x * hMargin / 100f); // 12% horizontal margin
        }
    }

    #endregion

    /// <summary>
    /// Deactivates the previous fighters and every projectile before new ones are spawned.
    /// </summary>
    public void CleanScene()
    {
        if (char0 != null)
            char0.gameObject.SetActive(false);


        if (char1 != null)
            char1.gameObject.SetActive(false);

        foreach (Transform t in projectileContainer)
        {
            t.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Resets all totals for the match and creates a new gameId. It also requests an interstitial
    /// ad so one can be shown at the end of the match.
    /// </summary>
    public void NewGame()
    {
        gameId = System.Guid.NewGuid().ToString();
        isOnTutorialStage = false;
        score = 0f;
        maxCombo = 0;
        gameWinner = -1;
        char0Score = 0;
        char1Score = 0;
        gameNumber = 0;
        emblemId0 = null;
        emblemId1 = null;

        rewardGoldLastHit = 0;
        rewardGoldTime = 0;
        rewardGoldWin = 0;
        rewardGold = 0;
        rewardTickets = 0;
        rewardRep = 0;
        rewardExp = 0;
        totalRemainingTime = 0;
        totalLastHitDamage = 0;
        fps_average = 0;
        emblemDupGold = 0;

        if (gameType == GameType.Galaxy)
        {
            currentPlanetData = ConfigManager.CONFIG_GALAXY[selectedStarSystem]["planets"][selectedPlanet];
        }
        else
        {
            currentPlanetData = null;
        }

        Singleton<AdmobManager>.Instance.RequestInterstitial();
    }

    /// <summary>
    /// With no reputation, nothing is staked. Otherwise the stake is deducted at once and kept in
    /// betRep until ValidateScore refunds it on a win.
    /// </summary>
    public void Bet(float rep)
    {
        if (ConfigManager.DATA_GAMESAVE["rep"].ToFloat() <= 0)
            return;
        betRep = rep;
        ConfigManager.AddRep(-rep, true);
    }

    /// <summary>
    /// Sets up one round: map, tutorial, fighters, health, controllers, camera and pools. It then
    /// starts the warm-up, or in a first multiplayer round waits for the opponent.
    /// </summary>
    public void StartGame()
    {
        Debug.Log("START GAME");
        canTimeout = true;
        isGameStarted = false;
        isGameEnded = false;
        lastHitDamage = 0f;

        frozenLight.gameObject.SetActive(false);
        ResetHUD();
        // The camera is switched to maxCamSize only to measure worldSize for maxCharDistance,
        // which is computed once, then set back.
        float dumpOri = CameraFollow.instance.cam.orthographicSize;
        CameraFollow.instance.cam.orthographicSize = GameManager.maxCamSize;
        if (GameManager.maxCharDistance < 0)
        {
            GameManager.maxCharDistance = this.worldSize.x - (ConfigManager.screenWidthFingerPercent * this.worldSize.x * 4);
        }
        CameraFollow.instance.cam.orthographicSize = dumpOri;

        PoolManager.Clear();

        // Selects the first unfinished tutorial in config order, stopping at the "Combined" entry.
        // Skipped tutorials or the Training map select none.
        if (mapId != "Training"
            && !ConfigManager.DATA_GAMESAVE["skippedTutorial"].ToBool())
        {
            string selTutId = null;
            for (int i = 0; i < ConfigManager.CONFIG_Tutorials.Count; i++)
            {
                string key = ConfigManager.CONFIG_Tutorials.GetKeyByIndex(i);
                if (key == "Combined") break;
                if (!ConfigManager.DATA_GAMESAVE["tutorial"][key]["isDone"].ToBool())
                {
                    selTutId = key;
                    break;
                }
            }

            if (selTutId != null)
            {
                isTutorial = true;
                tutId = selTutId;
            }
        }

        if (EnvironmentManager.instance == null && string.IsNullOrEmpty(mapId))
        {
            LoadMap("Training");
        }

        // On the Training map the AI rating equals the player's, so the derived stage matches the
        // player.
        if (mapId == "Training")
        {
            aiPowerRating = ConfigManager.GetPowerRating(char0Id);
        }

        // For example, with maxStageLevel 14 and an AI at half the maximum rating, stageLevel is
        // 7.
        if (gameType != GameType.Story)
        {
            stageLevel = Mathf.FloorToInt((float)ConfigManager.maxStageLevel * ((float)aiPowerRating / ConfigManager.maxAIPowerRating));
        }


        if (EnvironmentManager.instance == null && !string.IsNullOrEmpty(mapId))
        {
            LoadMap(mapId);
        }

        if (mapId == null && string.IsNullOrEmpty(mapId))
        {
            LoadMap(EnvironmentManager.instance.name);
        }

        textTimer.color = Color.white;

        projectiles = new List<SkillProjectile>();

        Color c = imgFight.color;
        c.a = 0f;
        imgFight.color = c;
        CleanScene();

        if (mapId == "Training")
        {
            isTraining = true;
        }

        if (isMultiplayer)
        {
            SetupMultiplayerGame();
        }

        // The player id falls back to the saved character and then to a random base hero; the
        // enemy id falls back to a random base hero.
        if (char0Id == null)
        {
            char0Id = ConfigManager.DATA_GAMESAVE["character"].ToString();
        }
        if (char0Id == null || char0Id.Length == 0)
        {
            char0Id = ConfigManager.baseHeroIds[UnityEngine.Random.Range(0, ConfigManager.baseHeroIds.Length)];
        }
        // Fighters come from the pool, get separate physics layers, and get team-specific HUD,
        // landing tween and bomb target.
        char0 = (PoolManager.GetObject("Prefabs/Characters/" + char0Id, false).GetComponent<BaseCharacter>());
        char0.teamId = 0;
        char0.gameObject.layer = LayerMask.NameToLayer("Char0");
        char0.transform.parent = stageContainer;
        char0.twnAlpha_Landing = twnAlpha_landingPlayer;
        char0.hud = charHudLeft;
        charHudLeft.owner = char0;
        charHudLeft.imgAvatar.sprite = Resources.Load<Sprite>("Prefabs/GUI/Avatar/" + char0.name);
        char0.objBombTarget = objBombTarget0;
        char0.clickBox.size = new Vector2(2.2f, 2.8f);
        char0.clickBox.offset = new Vector2(0f, 0f);



        if (char1Id == null)
        {
            char1Id = ConfigManager.baseHeroIds[UnityEngine.Random.Range(0, ConfigManager.baseHeroIds.Length)];
        }
        char1 = (PoolManager.GetObject("Prefabs/Characters/" + char1Id, false).GetComponent<BaseCharacter>());
        char1.teamId = 1;
        char1.gameObject.layer = LayerMask.NameToLayer("Char1");
        char1.transform.parent = stageContainer;
        char1.twnAlpha_Landing = twnAlpha_landingBoss;
        char1.hud = charHudRight;
        charHudRight.owner = char1;
        charHudRight.imgAvatar.sprite = Resources.Load<Sprite>("Prefabs/GUI/Avatar/" + char1.name);
        char1.SetFacingDirection(true);
        char1.objBombTarget = objBombTarget1;
        char1.clickBox.size = new Vector2(2.8f, 2.8f);
        char1.clickBox.offset = new Vector2(0f, 0f);



        // Each non-empty Galaxy booster slot sets its multiplier from the consumable config and
        // adds an entry to the player's HUD booster list. OnDisable clears the slots.
        if (gameType == GameType.Galaxy)
        {
            string boost1 = ConfigManager.DATA_GAMESAVE["dmgBooster"].ToString();
            string boost2 = ConfigManager.DATA_GAMESAVE["tfBooster"].ToString();
            string boost3 = ConfigManager.DATA_GAMESAVE["expBooster"].ToString();
            JsonData data = JsonMapper.ToObject("[]");
            if (!string.IsNullOrEmpty(boost1))
            {
                dmgBooster = ConfigManager.CONFIG_Equips["consumable"][boost1]["damageMult"].ToFloat();
                JsonData tmpData = new JsonData();
                tmpData["id"] = boost1;
                tmpData["icon"] = boost1;
                data.Add(tmpData);
            }
            if (!string.IsNullOrEmpty(boost2))
            {
                tfBooster = ConfigManager.CONFIG_Equips["consumable"][boost2]["trueFormTimeMult"].ToFloat();
                JsonData tmpData = new JsonData();
                tmpData["id"] = boost2;
                tmpData["icon"] = boost2;
                data.Add(tmpData);
            }
            if (!string.IsNullOrEmpty(boost3))
            {
                expBooster = ConfigManager.CONFIG_Equips["consumable"][boost3]["expMult"].ToFloat();
                JsonData tmpData = new JsonData();
                tmpData["id"] = boost3;
                tmpData["icon"] = boost3;
                data.Add(tmpData);
            }
            char0.hud.listBoosters.RenderList(data);
        }

        char0.transform.position = new Vector3(-startCharDistance / 2f, height0, 0f);
        char1.transform.position = new Vector3(startCharDistance / 2f, height0, 0f);

        EnlargeZone0();

        // Galaxy rounds use gameTimeGalaxy and others use gameTimeNormal; system-boss and Training
        // rounds have no limit.
        gameTime = (gameType == GameType.Galaxy ?
            ConfigManager.CONFIG_Game["gameTimeGalaxy"].ToFloat() : ConfigManager.CONFIG_Game["gameTimeNormal"].ToFloat());

        if (isSystemBoss || isTraining)
        {
            gameTime = -1f;
        }
        remainingGameTime = gameTime;

        // In single player, aiCtrl drives the enemy and aiCtrl2 drives the player for auto mode.
        // In multiplayer, the local player controls its own team's fighter and MPCharController
        // drives the other.
        if (!isMultiplayer)
        {
            charCtrl.targetBC = char0;
            charCtrl.enabled = true;
            aiCtrl.targetBC = char1;
            aiCtrl2.targetBC = char0;
        }
        else
        {
            charCtrl.targetBC = MultiplayerController.Instance.myTeamId == 0 ?
                char0 : char1;
            charCtrl.enabled = true;
            mpEnemyChar = MultiplayerController.Instance.myTeamId == 1 ?
                char0 : char1;
            mpCharCtrl.targetBC = mpEnemyChar;
            mpEnemyChar.hasMultiExcuse = true;
        }

        char0.bcEnemy = char1;
        char1.bcEnemy = char0;


        char0.Spawn();
        char1.Spawn();

        char0.RefreshPRDiffBonus();
        char1.RefreshPRDiffBonus();

        if (!isMultiplayer)
        {
            aiCtrl.InitAI();
            aiCtrl.gameObject.SetActive(true);
            aiCtrl2.InitAI();
            aiCtrl2.gameObject.SetActive(isAuto);
            mpCharCtrl.enabled = false;
        }
        else
        {
            aiCtrl.gameObject.SetActive(false);
            aiCtrl2.gameObject.SetActive(false);
            mpCharCtrl.enabled = true;
        }

        // A negative result favors char1: char0 loses 10% maximum health and takes 10% more
        // damage, while char1 gains the reverse. A positive result mirrors this, and 0 changes
        // nothing.
        int compClass = ConfigManager.compareClasses(Utils.GetEnumIndexByValue(char0.heroClass), Utils.GetEnumIndexByValue(char1.heroClass));

        if (compClass < 0)
        {
            char0.maxHealth *= 0.9f;
            char1.maxHealth *= 1.1f;
            char1.damageTakenMult *= 0.9f;
            char0.damageTakenMult *= 1.1f;
        }
        else if (compClass > 0)
        {
            char1.maxHealth *= 0.9f;
            char0.maxHealth *= 1.1f;
            char0.damageTakenMult *= 0.9f;
            char1.damageTakenMult *= 1.1f;
        }

        // Health is set after the class scaling, so it uses the adjusted maximum. Manual control
        // then stays off until the warm-up ends.
        if (gameType == GameType.Galaxy)
        {
            char0.health = ConfigManager.DATA_GAMESAVE["teamHealth"][teamHeroIndex].ToFloat() * char0.maxHealth;
            char1.health = ConfigManager.DATA_GAMESAVE["currentEnemyHealth"].ToFloat() * char1.maxHealth;
        }
        else
        {
            char0.health = char0.maxHealth;
            char1.health = char1.maxHealth;
        }
        charCtrl.targetBC.health *= versusHealthPerc;
        charCtrl.enabled = false;


        // Training fighters regenerate 0.5 HP per second, cannot die and never time out.
        if (isTraining)
        {
            char0.genHPPerSec = .5f;
            char1.genHPPerSec = .5f;
            char0.canDie = false;
            char1.canDie = false;
            canTimeout = false;
            btnAuto.SetActive(true);
        }
        else
        {
            btnAuto.SetActive(false);
        }

        if (isTutorial)
        {
            btnAuto.SetActive(false);
        }

        // Debug controls appear in the Windows editor or for a debug login.
        if (ConfigManager.isLoggedInDebug || Application.platform == RuntimePlatform.WindowsEditor)
        {
            debugContainer.SetActive(true);
            btnAuto.SetActive(true);
            btnAuto2.SetActive(true);
            fpsDisplay.gameObject.SetActive(true);
        }
        else
        {
            debugContainer.SetActive(false);
            btnAuto2.SetActive(false);
            fpsDisplay.gameObject.SetActive(false);
        }

        CameraFollow.instance.zoomLevel = 1;
        CameraFollow.instance.targetPos = CameraFollow.instance.oriPos;
        CameraFollow.instance.transform.position = CameraFollow.instance.oriPos;
        CameraFollow.instance.cam.orthographicSize = medCamSize;
        CameraFollow.instance.twnOSize.enabled = false;
        isBothAlive = true;

        // Pools skill effects before the warm-up so no prefab has to be created during the fight.
        InitObjectPool();

        // Hiding the pause menu also unpauses time and shows the HUD for the new round.
        ShowPauseMenu(false);

        isReadyToWarmUp = true;
        startedWarmUp = false;

        // In the first multiplayer round, the ready signal is sent and Update starts the warm-up
        // once the opponent is ready as well.
        if (isMultiplayer && gameNumber == 0)
        {
            MultiplayerController.Instance.SendReady();
            if (!MultiplayerController.Instance.isEnemyReady)
            {
                mpTxtWaiting.text = "Waiting for opponent...";
                mpTxtWaiting.gameObject.SetActive(true);
            }
        }
        else
        {
            StartCoroutine(DelayWarmUp());
        }
    }

    public void InitTut()
    {
        if (tutId != null)
        {
            tutMan.gameObject.SetActive(true);
            tutMan.isOn = true;
            TutorialManager.ShowTutorial(tutId);
        }
        else
        {
            tutMan.isOn = false;
            tutMan.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Plays the first warm-up sound, then after 0.5 s shows the starting number and starts the
    /// countdown that Update decrements.
    /// </summary>
    IEnumerator DelayWarmUp()
    {
        startedWarmUp = true;
        AudioManager.instance.Play(acWarmUps[0]);
        yield return new WaitForSeconds(0.5f);
        txtWarmUpTime.text = warmUpTime.ToString();
        PlayAnimWarmUpText();
        Color c = txtWarmUpTime.color;
        c.a = 1f;
        txtWarmUpTime.color = c;
        warmUpContainer.SetActive(true);
        currentWarmUpTime = warmUpTime;
    }

    /// <summary>
    /// With the base zones -0.2 and 1.8 (span 2.0), this gives 0.0 and 1.9.
    /// </summary>
    public static void EnlargeZone0()
    {
        hitZoneLevel0 = oriHitZoneLevel0 + ((oriHitZoneLevel1 - oriHitZoneLevel0) * 0.1f);
        hitZoneLevel1 = oriHitZoneLevel1 + ((oriHitZoneLevel1 - oriHitZoneLevel0) * 0.05f);
    }

    /// <summary>
    /// Gives -0.4 and 2.0.
    /// </summary>
    public static void EnlargeZone1()
    {
        hitZoneLevel0 = oriHitZoneLevel0 - ((oriHitZoneLevel1 - oriHitZoneLevel0) * 0.1f);
        hitZoneLevel1 = oriHitZoneLevel1 + ((oriHitZoneLevel1 - oriHitZoneLevel0) * 0.1f);
    }

    /// <summary>
    /// Gives -0.3 and 1.6.
    /// </summary>
    public static void EnlargeZone2()
    {
        hitZoneLevel0 = oriHitZoneLevel0 - ((oriHitZoneLevel1 - oriHitZoneLevel0) * 0.05f);
        hitZoneLevel1 = oriHitZoneLevel1 - ((oriHitZoneLevel1 - oriHitZoneLevel0) * 0.1f);
    }

    /// <summary>
    /// Restarts the click marker while the button is still held.
    /// </summary>
    public void OnFinish_twnAlpha_imgClickTarget()
    {
        if (isMouseDown)
        {
            PlayClickEffect();
        }
    }

    void PlayClickEffect()
    {
        twnAlpha_imgClickTarget.ResetToBeginning();
        twnAlpha_imgClickTarget.PlayForward();
        twnScale_imgClickTarget.ResetToBeginning();
        twnScale_imgClickTarget.PlayForward();
    }

    /// <summary>
    /// Toggles between 0.1 and normal speed, and stops the automatic recovery while slow.
    /// </summary>
    public void DebugSlowMo()
    {
        Time.timeScale = Time.timeScale != 0.1f ? 0.1f : 1f;
        isSloMoRecoverPrevented = Time.timeScale == 0.1f;
    }

    public void OnPauseClicked()
    {
        if (!isGameStarted) return;

        ShowPauseMenu(!isPaused);
    }

    /// <summary>
    /// Escape counts as handled while the scoreboard is open, closes an open popup, or else toggles
    /// pause; other keys go to the base class.
    /// </summary>
    public override bool ProcessKey(KeyCode key)
    {
        if (key == KeyCode.Escape && isGameStarted)
        {
            if (scoreBoard.gameObject.activeSelf)
            {
                return true;
            }

            if (IngameGUIManager.instance.popUpMisc.isOpened)
            {
                IngameGUIManager.instance.popUpMisc.Close();
            }
            else
            {
                OnPauseClicked();
            }
            return true;
        }
        return base.ProcessKey(key);
    }

    /// <summary>
    /// Each frame: frame-rate sampling, multiplayer updates, slow-motion recovery, the end delay,
    /// the start delay, the warm-up countdown, input and round clock, the player marker, then combo
    /// expiry.
    /// </summary>
    protected override void Update()
    {

        if (isDebug)
        {
            if (Input.GetMouseButtonDown(0))
            {
                StartCoroutine(TestSB(0f));
            }
            return;
        }

        fps_timeleft -= Time.deltaTime;
        // Time.deltaTime is scaled, so Time.timeScale / Time.deltaTime gives unscaled frames per
        // second. Each interval is averaged with the running value, so older intervals lose half
        // their weight each time.
        fps_accum += Time.timeScale / Time.deltaTime;
        ++fps_frames;

        if (fps_timeleft <= 0.0)
        {
            if (fps_average > 0)
            {
                fps_average = (fps_average + fps_accum / fps_frames) / 2;
            }
            else
            {
                fps_average = fps_accum / fps_frames;
            }

            fps_timeleft = fps_updateInterval;
            fps_accum = 0.0f;
            fps_frames = 0;
        }



        if (isMultiplayer)
        {
            MultiplayerController.Instance.ShowSendGotInfo(false);
            if (timeTillNextMPUpdate > 0)
            {
                timeTillNextMPUpdate -= RealTime.deltaTime;
            }
            else
            {
                DoMultiplayerUpdate();
                timeTillNextMPUpdate = 1f / MultiplayerController.updateTimesPerSec;
            }

            // Starts the warm-up deferred by StartGame once the opponent is ready.
            if (isReadyToWarmUp && !startedWarmUp && MultiplayerController.Instance.isEnemyReady)
            {
                mpTxtWaiting.gameObject.SetActive(false);
                StartCoroutine(DelayWarmUp());
            }
        }

        // Slow motion is held for slomoDur real seconds. Time.timeScale then rises by 5 per real
        // second, from 0.1 to 1 in about 0.18 s, unless paused, blocked by the debug flag or held
        // by a tutorial slow motion.
        if (slomoDur > 0)
        {
            slomoDur -= RealTime.deltaTime;
        }
        else
        {
            if (!isPaused)
            {
                if (Time.timeScale < 1 && !isSloMoRecoverPrevented)
                {
                    if (!tutMan.isOn || tutMan.currentSlomoDuration == -1)
                    {
                        Time.timeScale += RealTime.deltaTime * 5f;
                    }
                    if (Time.timeScale > 1)
                    {
                        Time.timeScale = 1f;
                    }
                }
            }
        }

        // Uses scaled time, so the slow motion from SetWin stretches the wait before
        // ValidateScore.
        if (currentGameEndDelay > 0)
        {
            currentGameEndDelay -= Time.deltaTime;
        }
        else if (currentGameEndDelay > -1)
        {
            currentGameEndDelay = -1;
            isGameEnded = true;
            ValidateScore();
        }

        if (currentDelayTimeStartGame > 0)
        {
            currentDelayTimeStartGame -= Time.deltaTime;
        }
        else if (currentDelayTimeStartGame > -1)
        {
            currentDelayTimeStartGame = -1f;
            StartGame();
        }

        if (currentWarmUpTime > 0)
        {
            currentWarmUpTime -= Time.deltaTime;
        }
        else if (currentWarmUpTime > -1)
        {
            currentWarmUpTime = -1f;
        }

        if (isGameStarted)
        {
            if (InputManager.GetMouseButtonUp(0))
            {
                isMouseDown = false;
            }
            if (InputManager.GetMouseButtonDown(0))
            {
                isMouseDown = true;

                rectClickTarget.position = Input.mousePosition;
                PlayClickEffect();
            }

            // The round clock runs only while both fighters are alive, no tutorial is active and
            // timeouts are allowed. On expiry it runs HandleTimeOut once.
            if (isBothAlive)
            {
                if (TutorialManager.instance == null ||
                (TutorialManager.instance.currentTutId == null || !TutorialManager.instance.isOn))
                {
                    if (canTimeout)
                    {
                        if (remainingGameTime > 0)
                        {
                            remainingGameTime -= Time.deltaTime;
                        }
                        else if (remainingGameTime > -1)
                        {
                            remainingGameTime = -1;
                            HandleTimeOut();
                        }
                    }
                }
            }
        }

        // Slides the player marker toward the controlled fighter's x position; y and z stay fixed.
        if (charCtrl.targetBC != null)
        {
            playerMark.transform.position = Vector3.Lerp(playerMark.transform.position,
                new Vector3(charCtrl.targetBC.transform.position.x,
                    playerMark.transform.position.y, playerMark.transform.position.z), Time.deltaTime * 20f);
        }


        if (comboTime > 0) comboTime -= Time.deltaTime;
        else if (comboTime > -1)
        {
            comboTime = -1f;
            ShowCombo(0);
        }
        base.Update();
    }

    /// <summary>
    /// The higher health fraction wins. Equal fractions call SetWin(null), which scores nobody, so
    /// ValidateScore replays the round. The timer shows "00" here because setting remainingGameTime
    /// to -1 displays ∞.
    /// </summary>
    public void HandleTimeOut()
    {
        textTimer.text = "00";
        if (char0.health / char0.maxHealth > char1.health / char1.maxHealth)
        {
            SetWin(char0);
        }
        else if (char0.health / char0.maxHealth < char1.health / char1.maxHealth)
        {
            SetWin(char1);
        }
        else
        {
            SetWin(null);
        }


        twnTight0.GetComponent<UnityEngine.UI.Text>().SetAlpha(1f);
        twnTight0.ResetToBeginning();
        twnTight0.PlayForward();
        twnTight1.ResetToBeginning();
        twnTight1.PlayForward();
        twnTight2.ResetToBeginning();
        twnTight2.PlayForward();
    }

    /// <summary>
    /// For a winner, it makes both fighters immortal and unclickable and clears their cooldowns,
    /// then adds the round point. A null winner only ends the round.
    /// </summary>
    public void SetWin(BaseCharacter bc)
    {
        if (bc != null)
        {
            bc.isImmortal = true;
            bc.hitBox.enabled = false;
            bc.clickBox.enabled = false;
            bc.skillsCooldown = null;

            bc.bcEnemy.isImmortal = true;
            bc.bcEnemy.hitBox.enabled = false;
            bc.bcEnemy.clickBox.enabled = false;
            bc.bcEnemy.skillsCooldown = null;


            if (bc.teamId == 1)
            {
                char1Score++;
                AudioManager.instance.Play(acDefeated, false, default(Vector3), 0.6f, 0.25f,
                AudioManager.instance.mixerGroupSFX_Voice);

                // The banner appears only for rounds that do not end the match; the scoreboard
                // shows the final result.
                if (char1Score < GameManager.winScore)
                {
                    ShowTxtWin("DEFEATED");
                }

            }
            else
            {
                char0Score++;
                AudioManager.instance.Play(acVictory, false, default(Vector3), 0.6f, 0.25f,
                AudioManager.instance.mixerGroupSFX_Voice);

                if (char0Score < GameManager.winScore)
                {
                    ShowTxtWin("VICTORY");
                }
            }
            StartCoroutine(DelayShakeAddScore());
        }

        // Slows time to 0.1 for 70% of gameEndDelay, measured in real time.
        PlaySlowMotionEffect(0.1f, gameEndDelay * 0.7f);

        isBothAlive = false;
        EndGame();
    }

    IEnumerator DelayShakeAddScore()
    {
        yield return new WaitForSeconds(0.45f);

        CameraFollow.instance.ShakeCamera(0.35f, 0.15f);
    }

    public void onMouseDown_Ultimate()
    {
    }

    public void ShowUltiScreen(bool isLeft)
    {
    }

    /// <summary>
    /// Fades the dim overlay from its current alpha, so a call during a fade does not jump.
    /// </summary>
    public void DimScreen(bool isDimmed = true)
    {
        twnAlpha_Dim.from = twnAlpha_Dim.GetComponent<Image>().color.a;
        twnAlpha_Dim.to = isDimmed ? 1 : 0;
        twnAlpha_Dim.ResetToBeginning();
        twnAlpha_Dim.PlayForward();
    }

    /// <summary>
    /// Moves the main camera at once and only animates the orthographic size.
    /// </summary>
    public void ZoomTo(Vector3 pos, float zoomSize, float dur = 0.5f)
    {
        Camera.main.transform.position = new Vector3(pos.x, pos.y, Camera.main.transform.position.z);
        twnOSize_MainCam.from = Camera.main.orthographicSize;
        twnOSize_MainCam.to = zoomSize;
        twnOSize_MainCam.duration = dur;
        twnOSize_MainCam.ResetToBeginning();
        twnOSize_MainCam.PlayForward();
    }

    /// <summary>
    /// Arms the delay before ValidateScore, stops both controllers and fighters, and fades the
    /// music. An emblem is rolled only when the enemy actually died and the player reached
    /// winScore, so a timeout win never drops one.
    /// </summary>
    public void EndGame()
    {
        currentGameEndDelay = gameEndDelay;
        charCtrl.enabled = false;
        charCtrl.isAnalogOffBtnDown = false;
        charCtrl.isAutoTrack = false;
        aiCtrl.gameObject.SetActive(false);
        aiCtrl2.gameObject.SetActive(false);
        char0.StopAllActions();
        char1.StopAllActions();

        AudioManager.instance.FadeOut(asBgm, 0.5f);
        if (!isMultiplayer)
        {
            if (char1.objEmblem != null)
            {
                if (char1.isDead && char0Score >= GameManager.winScore)
                {
                    if (GetChanceDropEmblem())
                    {
                        isDroppingEmblem = true;
                        char1.objEmblem.Capture();
                    }
                    else
                    {
                        char1.objEmblem.Explode();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ignored while the game runs with manual control disabled; before the warm-up ends a slot can
    /// still be chosen.
    /// </summary>
    public void OnClickSkillSlot0()
    {
        if (!charCtrl.enabled && isGameStarted) return;
        charCtrl.targetBC.SelectedSkillSlot = 0;
        TutorialManager.OnFinishAction(TutorialAction.SelectSkill1);
    }

    public void OnClickSkillSlot1()
    {
        if (!charCtrl.enabled && isGameStarted) return;
        charCtrl.targetBC.SelectedSkillSlot = 1;
        TutorialManager.OnFinishAction(TutorialAction.SelectSkill2);
    }

    public void OnClickSkillSlot2()
    {
        if (!charCtrl.enabled && isGameStarted) return;
        charCtrl.targetBC.SelectedSkillSlot = 2;
        TutorialManager.OnFinishAction(TutorialAction.SelectSkill3);
    }

    /// <summary>
    /// Auto mode hands the player's fighter to aiCtrl2; the button text shows full alpha while on.
    /// </summary>
    public void OnAutoClicked(bool val)
    {
        isAuto = val;
        charCtrl.enabled = !isAuto;
        aiCtrl2.gameObject.SetActive(isAuto);
        btnAutoText.SetAlpha(isAuto ? 1f : 0.5f);
    }

    /// <summary>
    /// Turns the enemy AI on or off.
    /// </summary>
    public void OnAuto2Clicked(bool val)
    {
        isAuto2 = val;
        aiCtrl.gameObject.SetActive(isAuto2);
        btnAuto2Text.SetAlpha(isAuto2 ? 1f : 0.5f);
    }



    /// <summary>
    /// isDebug also switches Start and Update into the scoreboard-preview path.
    /// </summary>
    public void OnDebugClicked()
    {
        isDebug = !isDebug;
        btnDebugText.text = "DEBUG: " + (isDebug ? "ON" : "OFF");
        btnDebugText.color = isDebug ? Color.green : Color.grey;
        aiDebugger.gameObject.SetActive(isDebug);
    }

    /// <summary>
    /// Cycles 0 (environment hidden), 1 (shown but its script disabled), 2 (fully on).
    /// </summary>
    public void OnEnvClicked()
    {
        if (EnvStatus < 2)
        {
            EnvStatus++;
        }
        else
        {
            EnvStatus = 0;
        }


        txtBtnEnv.text = "ENV " + EnvStatus;
        switch (EnvStatus)
        {
            case 0:
                EnvironmentManager.instance.gameObject.SetActive(false);
                break;
            case 1:
                EnvironmentManager.instance.gameObject.SetActive(true);
                EnvironmentManager.instance.enabled = false;
                break;
            case 2:
                EnvironmentManager.instance.gameObject.SetActive(true);
                EnvironmentManager.instance.enabled = true;
                break;

        }
    }

    public void DebugToggleCharacters()
    {
        char0.gameObject.SetActive(!char0.gameObject.activeSelf);
        char1.gameObject.SetActive(!char1.gameObject.activeSelf);
    }

    /// <summary>
    /// Time.timeScale is set at once; Update holds it for the given real-time duration before
    /// easing it back.
    /// </summary>
    public void PlaySlowMotionEffect(float timeScale, float duration)
    {
        Time.timeScale = timeScale;
        slomoDur = duration;
    }

    /// <summary>
    /// Loads the map.
    /// </summary>
    /// <param name="mId">Identifier.</param>
    public void LoadMap(string mId)
    {
        // The Training map is 20 units wide and others 30. The walls sit half the width plus 0.5
        // from the center, so ±15.5 for 30.
        mapId = mId;
        List<string>baseIds = new List<string>(ConfigManager.baseMapIds);
        if (EnvironmentManager.instance != null)
        {
            DestroyImmediate(EnvironmentManager.instance.gameObject);
        }
        Debug.Log("mapid " + mId);
        GameObject goMap = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/Environment/Maps/" + mId));
        goMap.name = mapId;

        if (mId == "Training")
        {
            mapWidth = 20;
        }
        else
        {
            mapWidth = 30;
        }

        mapHeight = 10;
        EnvironmentManager.instance.wallLeft.transform.localPosition = Vector3.left * (mapWidth / 2 + 0.5f);
        EnvironmentManager.instance.wallRight.transform.localPosition = Vector3.right * (mapWidth / 2 + 0.5f);
    }

    /// <summary>
    /// Pooled floating effect at a world position under critContainer. It rises 0.5 units while
    /// fading and scaling, with a random integer tilt from -20 to 19 degrees.
    /// </summary>
    public void ShowFrozenEffectAt(Vector3 pos)
    {
        GameObject effect = PoolManager.GetObject("Prefabs/Effects/FrozenFloat", false);
        effect.transform.SetParent(critContainer);
        effect.transform.ZeroToParent();
        effect.transform.position = pos;
        effect.GetComponent<TweenAlpha>().ResetToBeginning();
        effect.GetComponent<TweenAlpha>().PlayForward();
        effect.GetComponent<TweenScale>().ResetToBeginning();
        effect.GetComponent<TweenScale>().PlayForward();
        TweenPosition twn = effect.GetComponent<TweenPosition>();
        twn.from = effect.transform.localPosition;
        twn.to = effect.transform.localPosition + Vector3.up * 0.5f;
        twn.ResetToBeginning();
        twn.PlayForward();
        effect.transform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-20, 20));
    }

    public void ShowFearEffectAt(Vector3 pos)
    {
        GameObject effect = PoolManager.GetObject("Prefabs/Effects/FearFloat", false);
        effect.transform.SetParent(critContainer);
        effect.transform.ZeroToParent();
        effect.transform.position = pos;
        effect.GetComponent<TweenAlpha>().ResetToBeginning();
        effect.GetComponent<TweenAlpha>().PlayForward();
        effect.GetComponent<TweenScale>().ResetToBeginning();
        effect.GetComponent<TweenScale>().PlayForward();
        TweenPosition twn = effect.GetComponent<TweenPosition>();
        twn.from = effect.transform.localPosition;
        twn.to = effect.transform.localPosition + Vector3.up * 0.5f;
        twn.ResetToBeginning();
        twn.PlayForward();
        effect.transform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-20, 20));
    }

    public void ShowCritEffectAt(Vector3 pos)
    {
        GameObject effect = PoolManager.GetObject("Prefabs/Effects/CritEffect", false);
        effect.transform.SetParent(critContainer);
        effect.transform.ZeroToParent();
        effect.transform.position = pos;
        effect.GetComponent<TweenAlpha>().ResetToBeginning();
        effect.GetComponent<TweenAlpha>().PlayForward();
        effect.GetComponent<TweenScale>().ResetToBeginning();
        effect.GetComponent<TweenScale>().PlayForward();
        TweenPosition twn = effect.GetComponent<TweenPosition>();
        twn.from = effect.transform.localPosition;
        twn.to = effect.transform.localPosition + Vector3.up * 0.5f;
        twn.ResetToBeginning();
        twn.PlayForward();
        effect.transform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-20, 20));
    }

    public void ShowMissEffectAt(Vector3 pos)
    {
        GameObject effect = PoolManager.GetObject("Prefabs/Effects/MissEffect", false);
        effect.transform.SetParent(critContainer);
        effect.transform.ZeroToParent();
        effect.transform.position = pos;
        effect.GetComponent<TweenAlpha>().ResetToBeginning();
        effect.GetComponent<TweenAlpha>().PlayForward();
        effect.GetComponent<TweenScale>().ResetToBeginning();
        effect.GetComponent<TweenScale>().PlayForward();
        TweenPosition twn = effect.GetComponent<TweenPosition>();
        twn.from = effect.transform.localPosition;
        twn.to = effect.transform.localPosition + Vector3.up * 0.5f;
        twn.ResetToBeginning();
        twn.PlayForward();
        effect.transform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-20, 20));
    }

    /// <summary>
    /// floatingTextContainer holds UI, so the world position is converted to screen space first.
    /// The number rises 50 units; blocked hits use colorDamageBlock.
    /// </summary>
    public void ShowDmgNumEffectAt(Vector3 pos, float dmg, bool isBlocked)
    {
        GameObject effect = PoolManager.GetObject("Prefabs/Effects/DmgNumEffectUI", false);
        effect.transform.SetParent(floatingTextContainer);
        effect.transform.ZeroToParent();

        pos = Camera.main.WorldToScreenPoint(pos);
        effect.transform.position = pos;
        effect.GetComponent<TweenAlpha>().ResetToBeginning();
        effect.GetComponent<TweenAlpha>().PlayForward();
        effect.GetComponent<TweenScale>().ResetToBeginning();
        effect.GetComponent<TweenScale>().PlayForward();
        TweenPosition twn = effect.GetComponent<TweenPosition>();
        twn.from = effect.transform.localPosition;
        twn.to = effect.transform.localPosition + Vector3.up * 50f;
        twn.ResetToBeginning();
        twn.PlayForward();
        effect.transform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-20, 20));
        Text txt = effect.GetComponent<Text>();
        txt.text = dmg.ToString();
        txt.color = isBlocked ? colorDamageBlock : colorDamageFull;
    }

    /// <summary>
    /// Shows "+hp" in UI space, rising 50 units, without a tilt.
    /// </summary>
    public void ShowHealingEffectAt(Vector3 pos, int hp)
    {
        GameObject effect = PoolManager.GetObject("Prefabs/Effects/HealingEffectUI", false);
        effect.transform.SetParent(floatingTextContainer);
        effect.transform.ZeroToParent();
        pos = Camera.main.WorldToScreenPoint(pos);
        effect.transform.position = pos;
        effect.GetComponent<TweenAlpha>().ResetToBeginning();
        effect.GetComponent<TweenAlpha>().PlayForward();
        effect.GetComponent<TweenScale>().ResetToBeginning();
        effect.GetComponent<TweenScale>().PlayForward();
        TweenPosition twn = effect.GetComponent<TweenPosition>();
        twn.from = effect.transform.localPosition;
        twn.to = effect.transform.localPosition + Vector3.up * 50f;
        twn.ResetToBeginning();
        twn.PlayForward();
        Text txt = effect.GetComponent<Text>();
        txt.text = "+" + hp.ToString();
    }

    public void ShowManaBurnEffectAt(Vector3 pos, int mp)
    {
        GameObject effect = PoolManager.GetObject("Prefabs/Effects/ManaBurnEffectUI", false);
        effect.transform.SetParent(floatingTextContainer);
        effect.transform.ZeroToParent();
        pos = Camera.main.WorldToScreenPoint(pos);
        effect.transform.position = pos;
        effect.GetComponent<TweenAlpha>().ResetToBeginning();
        effect.GetComponent<TweenAlpha>().PlayForward();
        effect.GetComponent<TweenScale>().ResetToBeginning();
        effect.GetComponent<TweenScale>().PlayForward();
        TweenPosition twn = effect.GetComponent<TweenPosition>();
        twn.from = effect.transform.localPosition;
        twn.to = effect.transform.localPosition + Vector3.up * 50f;
        twn.ResetToBeginning();
        twn.PlayForward();
        Text txt = effect.GetComponent<Text>();
        txt.text = mp.ToString();
    }

    public void ShowBacktrackEffectAt(Vector3 pos)
    {
        GameObject effect = PoolManager.GetObject("Prefabs/Effects/BacktrackEffectUI", false);
        effect.transform.SetParent(floatingTextContainer);
        effect.transform.ZeroToParent();
        pos = Camera.main.WorldToScreenPoint(pos);
        effect.transform.position = pos;
        effect.GetComponent<TweenAlpha>().ResetToBeginning();
        effect.GetComponent<TweenAlpha>().PlayForward();
        effect.GetComponent<TweenScale>().ResetToBeginning();
        effect.GetComponent<TweenScale>().PlayForward();
        TweenPosition twn = effect.GetComponent<TweenPosition>();
        twn.from = effect.transform.localPosition;
        twn.to = effect.transform.localPosition + Vector3.up * 50f;
        twn.ResetToBeginning();
        twn.PlayForward();
    }

    /// <summary>
    /// default(Color) is transparent black, so that value, passed or defaulted, becomes white text
    /// with a half-transparent black outline. Font size changes only for size &gt; 0; the outline
    /// is offset by (outlineSize, -outlineSize).
    /// </summary>
    public void ShowMessageEffectAt(Vector3 pos, string message, Color color = default(Color),
        int size = -1, Color outlineColor = default(Color),
        float outlineSize = 1)
    {
        if (color == default(Color))
        {
            color = Color.white;
        }
        if (outlineColor == default(Color))
        {
            outlineColor = new Color(0f, 0f, 0f, 0.5f);
        }
        GameObject effect = PoolManager.GetObject("Prefabs/Effects/MessageEffectUI", false);
        effect.transform.SetParent(floatingTextContainer);
        effect.transform.ZeroToParent();
        pos = Camera.main.WorldToScreenPoint(pos);
        effect.transform.position = pos;
        effect.GetComponent<TweenAlpha>().ResetToBeginning();
        effect.GetComponent<TweenAlpha>().PlayForward();
        effect.GetComponent<TweenScale>().ResetToBeginning();
        effect.GetComponent<TweenScale>().PlayForward();
        TweenPosition twn = effect.GetComponent<TweenPosition>();
        twn.from = effect.transform.localPosition;
        twn.to = effect.transform.localPosition + Vector3.up * 50f;
        twn.ResetToBeginning();
        twn.PlayForward();
        Text txt = effect.GetComponent<Text>();
        Outline d = effect.GetComponent<Outline>();
        txt.text = message;
        txt.color = color;
        if (size > 0)
        {
            txt.fontSize = size;
        }
        d.effectColor = outlineColor;
        d.effectDistance = new Vector2(outlineSize, - outlineSize);
    }

    /// <summary>
    /// Empties the skill cooldown fills, resets both HUDs, hides a visible target lock and
    /// refreshes the analog controls.
    /// </summary>
    public void ResetHUD()
    {
        for (int i = 0; i < skillSlotProgs.Length; i++)
        {           
            skillSlotProgs[i].fillAmount = 0;
        }


        charHudLeft.ResetAll();
        charHudRight.ResetAll();
        if (targetLock.cgrp.alpha > 0f)
        {
            targetLock.Hide();
        }

        charCtrl.actrlLeft.Refresh();
        charCtrl.actrlRight.Refresh();
    }


    /// <summary>
    /// Replays the resume overlay tween and then unpauses.
    /// </summary>
    public void OnFinishResume()
    {

        twnAlpha_resume.PlayFromStart();
        Pause(false);
    }

    public void OnFinishHideResume()
    {
        twnAlpha_resume.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the resume overlay at full opacity and starts its width tween.
    /// </summary>
    public void StartResuming()
    {
        twnAlpha_resume.gameObject.SetActive(true);
        twnAlpha_resume.gameObject.GetComponent<CanvasGroup>().alpha = 1f;
        twnWU_resume.PlayFromStart();
    }

    #region DEBUG

    /// <summary>
    /// Index 0 is the dropdown placeholder, so the rest map to baseMapIds shifted by one. A map
    /// change loads at once.
    /// </summary>
    public void OnDebugSelectMap(int index)
    {
        if (index == 0) return;
        index--;
        if (mapId != ConfigManager.baseMapIds[index])
        {
            mapId = ConfigManager.baseMapIds[index];
            LoadMap(mapId);
        }
    }

    public void OnDebugSelectAI(int index)
    {
        if (index == 0) return;
        index--;
        // Dropdown entry n maps to AI level n, applied to both AI controllers.
        if (aiCtrl.aiLevel != (index + 1))
        {
            aiCtrl.ApplyDifLevel(index + 1);
            aiCtrl2.ApplyDifLevel(index + 1);
        }
    }

    /// <summary>
    /// Enemy and hero changes are queued and applied by DebugChange when the game is unpaused.
    /// </summary>
    public void OnDebugSelectEnemy(int index)
    {
        if (index == 0) return;
        index--;

        if (char1Id != ConfigManager.baseHeroIds[index])
        {
            char1Id = ConfigManager.baseHeroIds[index];
            isQueuedForDebugChange = true;
        }
    }

    public void OnDebugSelectHero(int index)
    {
        if (index == 0) return;
        index--;
        if (char0Id != ConfigManager.baseHeroIds[index])
        {
            char0Id = ConfigManager.baseHeroIds[index];
            isQueuedForDebugChange = true;
        }
    }

    public void OnDebugUnlockAll()
    {
        ConfigManager.UnlockAll();
    }

    /// <summary>
    /// Galaxy boosters last one match, so their slots are cleared. The player's health fraction is
    /// saved unless isTeamHealthReset is set.
    /// </summary>
    private void OnDisable()
    {
        if (GameManager.gameType == GameType.Galaxy)
        {
            ConfigManager.DATA_GAMESAVE["dmgBooster"] = string.Empty;
            ConfigManager.DATA_GAMESAVE["tfBooster"] = string.Empty;
            ConfigManager.DATA_GAMESAVE["expBooster"] = string.Empty;

            if (!isTeamHealthReset)
            {
                ConfigManager.DATA_GAMESAVE["teamHealth"][teamHeroIndex] = char0.health / char0.maxHealth;
            }
        }
    }
    #endregion

    /// <summary>
    /// Creates one inactive pooled projectile owned by the character under projectileContainer,
    /// plus its hit effect, and its muzzle effect when it is not a clone. A slot 2 prefab must
    /// carry SkillBomb; its selfClones are pooled as clones whose own count is set to 0, so the
    /// recursion stops after one level.
    /// </summary>
    public void InitObjectPool_Skill(GameObject prefab, BaseCharacter owner, SkillData skd, int slotIndex, bool isClone = false)
    {
        GameObject fx = PoolManager.InitObject(prefab);
        SkillProjectile fxL = fx.GetComponent<SkillProjectile>();
        fxL.owner = owner;
        fxL.skillData = skd;
        fx.transform.SetParent(projectileContainer);
        fx.SetActive(false);

        if (fxL.prefabMuzzle != null
            && !isClone)
        {
            GameObject fx2 = PoolManager.InitObject(fxL.prefabMuzzle);
            fx2.transform.SetParent(projectileContainer);
            fx2.SetActive(false);
        }

        if (fxL.prefabHit != null)
        {
            GameObject fx3 = PoolManager.InitObject(fxL.prefabHit);
            fx3.transform.SetParent(projectileContainer);
            fx3.SetActive(false);
        }

        if (slotIndex == 2)
        {
            SkillBomb fxs = ((SkillBomb)fx.GetComponent<SkillBomb>());

            if (isClone)
            {
                fxs.selfClones = 0;
            }
            else if (fxs.selfClones > 0)
            {
                GameObject prefabToClone = fxs.prefabClone != null ? fxs.prefabClone : (fxs.gameObject);

                for (int i = 0; i < fxs.selfClones; i++)
                {
                    InitObjectPool_Skill(prefabToClone, owner, skd, slotIndex, true);
                }
            }
        }
    }

    /// <summary>
    /// Slot 0 pools 12 projectiles and other slots pool 1. The prefab is registered in POOLprefab
    /// under its resource path once.
    /// </summary>
    public void InitObjectPool_Skills(SkillData skd, BaseCharacter owner, int slotIndex)
    {
        int count = slotIndex == 0 ? 12 : 1;
        string path = "Prefabs/Effects/" + skd.id;
        GameObject fxPrefab = Resources.Load<GameObject>(path);

        if (!PoolManager.POOLprefab.ContainsKey(path))
        {
            PoolManager.POOLprefab.Add(path, fxPrefab);
        }

        for (int i = 0; i < count; i++)
        {
            InitObjectPool_Skill(fxPrefab, owner, skd, slotIndex);
        }
    }

    /// <summary>
    /// For both fighters it pools all three skill slots, the " T" variant of each slot marked in
    /// transSkillSlots, and one sonic effect. It then pools 12 ground dirt hits.
    /// </summary>
    public void InitObjectPool()
    {
        for (int e = 0; e < 2; e++)
        {
            BaseCharacter bc = e == 0 ? char0 : char1;

            for (int i = 0; i < 3; i++)
            {
                SkillData skd = bc.GetSkillDataAt(i);
                InitObjectPool_Skills(skd, bc, i);

                if (bc.transSkillSlots[i])
                {
                    SkillData skd2 = ConfigManager.CONFIG_SmallSkillData[skd.id + " T"];
                    InitObjectPool_Skills(skd2, bc, i);
                }
            }
            string pathSon = "Prefabs/Effects/" + bc.sonicId;
            GameObject fxPrefab2 = Resources.Load<GameObject>(pathSon);

            if (!PoolManager.POOLprefab.ContainsKey(pathSon))
            {
                PoolManager.POOLprefab.Add(pathSon, fxPrefab2);
            }

            GameObject fx2 = PoolManager.InitObject(fxPrefab2);
            fx2.transform.SetParent(projectileContainer);
            fx2.SetActive(false);
        }

        // hit dirt
        string pathDirt = "Prefabs/Effects/GroundDirtHit";
        GameObject fxDirt = Resources.Load<GameObject>(pathDirt);

        if (!PoolManager.POOLprefab.ContainsKey(pathDirt))
        {
            PoolManager.POOLprefab.Add(pathDirt, fxDirt);
        }

        for (int j = 0; j < 12; j++)
        {
            GameObject fx2 = PoolManager.InitObject(fxDirt);
            fx2.transform.SetParent(projectileContainer);
            fx2.SetActive(false);
        }
    }

    /// <summary>
    /// Turns 0.5 HP-per-second regeneration on or off for both fighters.
    /// </summary>
    public void OnClickDebugToggleRegen(bool isOn)
    {
        if (isOn)
        {
            char0.genHPPerSec = 0.5f;
            char1.genHPPerSec = 0.5f;
        }
        else
        {
            char0.genHPPerSec = 0f;
            char1.genHPPerSec = 0f;
        }
    }
}

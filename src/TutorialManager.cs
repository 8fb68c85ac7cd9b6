/*
 * Runs scripted tutorials as a chain of dialogs read from ConfigManager.CONFIG_Tutorials. ShowTut
 * snapshots the fighters' and AI's settings with SaveOriSettings, boosts regeneration, stops
 * deaths and opens dialog 0. ShowDialog then locks the player back to a baseline, unlocks only
 * what the dialog's action needs, places the focus box and hand hint, and hands the text to the
 * dialog box with OnDialogNext as its callback. Gameplay code reports finished actions through
 * OnFinishAction, which advances only when the action matches listeningTutAction. After the last
 * dialog, FinishTutorial restores the snapshot, marks the tutorial done in the save and turns isOn
 * off.
 */
using UnityEngine;
using System;
using LitJson;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Single scene instance reached through the static instance field set in Awake, so the static
/// entry points ShowTutorial, FinishTutorial and OnFinishAction do nothing until Awake has run.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    public static float slomoDuration = 5;
    public static float slomoTimeScale = .01f;
    public static float tutGap = 5;

    /// <summary>
    /// Panel for choosing analog or non-analog controls; shown by the SelectControl action and
    /// faded out again by OnSelectControl.
    /// </summary>
    public TweenAlpha twnControlSelector;
    public HandTarget hand;
    /// <summary>
    /// Highlight box moved onto whatever the current dialog wants the player to look at; hidden
    /// before each dialog and when a tutorial finishes.
    /// </summary>
    public BoxedMask focusBox;
    public GameObject rangeMeasurer;
    public GameObject heavyAttackHint;
    public Transform heavyAttackHintAnchor;

    public ListBase lstChecklist;

    /// <summary>
    /// Master switch checked by ShowTut and OnFinishAction. FinishTutorial sets it to false, so
    /// another tutorial can only start after something sets it back to true.
    /// </summary>
    public bool isOn = false;
    public Image imgMain;

    TweenAlpha twnAlpha_main;
    TweenScale twnScale_main;
    TweenAlpha twnAlpha_tut;
    public static TutorialManager instance;

    /// <summary>
    /// Slow-motion countdown in real seconds. -1 means idle; ShowTut refuses to start unless it is
    /// exactly -1, and Update resets it to -1 once it drops to zero or below.
    /// </summary>
    public float currentSlomoDuration = -1;
    /// <summary>
    /// Cool-down between tutorials, counted in scaled game time by Update; ShowTut will not start
    /// while it is above zero.
    /// </summary>
    float currentTutGap = -1;

    /// <summary>
    /// Id of the running tutorial, or null when none is running; used as the key into both the
    /// tutorial config and the tutorial save data.
    /// </summary>
    public string currentTutId = null;
    public bool usedSkill = false;
    /// <summary>
    /// Records whether the save already had this tutorial marked as done when it started.
    /// </summary>
    bool isRedo = false;

    /// <summary>
    /// JSON of the dialog currently on screen, taken from the "dialogs" array of the running
    /// tutorial.
    /// </summary>
    JsonData dialogData;
    /// <summary>
    /// The one action the current dialog is waiting for. OnFinishAction ignores every other action,
    /// and OnDialogNext clears it to None before moving on, so a late report for an old step cannot
    /// skip a dialog.
    /// </summary>
    public TutorialAction listeningTutAction = TutorialAction.None;
    /// <summary>
    /// Mana regeneration rate saved when a dialog focuses the mana bar; put back when the UseFocus
    /// action completes.
    /// </summary>
    float oriManaRegen;
    /// <summary>
    /// Reset to 0 when the Hit3Times step begins.
    /// </summary>
    public int kameHitTimes = 0;
    static Dictionary<string, int> ats;
    static Dictionary<string, int> att;

    /// <summary>
    /// Deactivates the control selector only when its alpha tween sits at 0, meaning the reverse
    /// fade has ended; at any other value the panel stays active.
    /// </summary>
    public void OnControlSelectorFadedOut()
    {
        if (twnControlSelector.value == 0)
            twnControlSelector.gameObject.SetActive(false);
    }

    /// <summary>
    /// Handles the player's control choice. It fades the panel out and makes it non-interactive so
    /// a second tap is ignored, writes the choice to settings.isAnalog in the save and stores it,
    /// applies it to the live controller and clears the game's wait flag. Finally it reports
    /// SelectControl, which moves the tutorial to its next dialog if that is the action being
    /// waited for.
    /// </summary>
    public void OnSelectControl(bool isAnalog)
    {
        twnControlSelector.PlayReverse();
        twnControlSelector.GetComponent<CanvasGroup>().interactable = false;
        ConfigManager.DATA_GAMESAVE["settings"]["isAnalog"] = isAnalog;
        ConfigManager.SaveGame();
        GameManager.instance.isWaitingSelectControl = false;
        GameManager.instance.charCtrl.isAnalog = isAnalog;
        OnFinishAction(TutorialAction.SelectControl);
    }

    /// <summary>
    /// Registers the singleton and caches the tweens that ShowTut replays on every tutorial start:
    /// alpha and scale on the main image, and alpha on this object.
    /// </summary>
    void Awake()
    {
        instance = this;
        twnAlpha_main = imgMain.GetComponent<TweenAlpha>();
        twnScale_main = imgMain.GetComponent<TweenScale>();
        twnAlpha_tut = GetComponent<TweenAlpha>();

    }

    /// <summary>
    /// Snapshot slots shared by SaveOriSettings and RestoreOriSettings; each index always stands
    /// for the same setting in both methods, so a new setting needs a slot in each and a larger
    /// array.
    /// </summary>
    bool[] oriSettings = new bool[21];
    float[] oriSettingsF = new float[7];
    /// <summary>
    /// Position in the current tutorial's "dialogs" array; OnDialogNext compares it against the
    /// array length to decide between the next dialog and finishing.
    /// </summary>
    int currentDialogIndex = -1;

    void Start()
    {
    }

    /// <summary>
    /// Runs each frame: counts down the tutorial gap in scaled time and the slow-motion timer in
    /// real time, so the timer keeps running even when the time scale is very low.
    /// </summary>
    void Update()
    {
        if (currentTutGap > 0)
        {
            currentTutGap -= Time.deltaTime;
        }
        if (currentSlomoDuration > 0)
        {
            currentSlomoDuration -= RealTime.deltaTime;
        }
        else if (currentSlomoDuration > -1)
        {
            currentSlomoDuration = -1;
            imgMain.transform.localScale = Vector3.zero;
            imgMain.SetAlpha(0);
            twnAlpha_tut.PlayReverse();
        }

        if (isOn)
        {
        }
        // The ultimate-charge step is checked here every frame instead of through a gameplay
        // report. Once the player's target has a full charge (1 or more) while the AI is still
        // active, the AI is switched off and the step is reported as finished. The activeSelf
        // check stops this from firing again on later frames.
        if (listeningTutAction == TutorialAction.ChargeUlti && GameManager.instance.aiCtrl.gameObject.activeSelf && GameManager.instance.charCtrl.targetBC.ultiCharge >= 1)
        {
            GameManager.instance.aiCtrl.gameObject.SetActive(false);
            OnFinishAction(TutorialAction.ChargeUlti);
        }
    }

    /// <summary>
    /// Snapshots the AI, both fighters and the player controller before a tutorial changes them.
    /// ShowTut calls this before it touches any setting, so the stored values are the pre-tutorial
    /// ones. Bool slots: 0-4 AI flags, 5-6 opponent, 7 controller, 8-17 player permissions, 18-20
    /// charge and transform flags. Float slots: 0-3 regeneration, 4 AI height chance, 5 analog dash
    /// range, 6 AI level.
    /// </summary>
    public void SaveOriSettings()
    {
        oriSettings[0] = GameManager.instance.aiCtrl.enableMelee;
        oriSettings[1] = GameManager.instance.aiCtrl.enableSkills;
        oriSettings[2] = GameManager.instance.aiCtrl.canUseHeavyRange;
        oriSettings[3] = GameManager.instance.aiCtrl.canKnockdown;
        oriSettings[4] = GameManager.instance.aiCtrl.canShootAtAnyRange;

        oriSettings[5] = GameManager.instance.char1.canSkill2;
        oriSettings[6] = GameManager.instance.char1.canMoveY;

        oriSettings[7] = GameManager.instance.charCtrl.enabled;

        oriSettings[8] = GameManager.instance.char0.canMoveX;
        oriSettings[9] = GameManager.instance.char0.canMoveY0;
        oriSettings[10] = GameManager.instance.char0.canMoveY1;
        oriSettings[11] = GameManager.instance.char0.canMoveY2;
        oriSettings[12] = GameManager.instance.char0.canFocus;
        oriSettings[13] = GameManager.instance.char0.canShield;
        oriSettings[14] = GameManager.instance.char0.canHeavy;
        oriSettings[15] = GameManager.instance.char0.canSkill0;
        oriSettings[16] = GameManager.instance.char0.canSkill1;
        oriSettings[17] = GameManager.instance.char0.canSkill2;

        oriSettings[18] = GameManager.instance.aiCtrl.alwaysMaxCharge;
        oriSettings[19] = GameManager.instance.char1.isTransUnlocked;
        oriSettings[20] = GameManager.instance.char0.isTransUnlocked;

        oriSettingsF[0] = GameManager.instance.char0.genHPPerSec;
        oriSettingsF[1] = GameManager.instance.char1.genHPPerSec;
        oriSettingsF[2] = GameManager.instance.char0.genManaPerSec;
        oriSettingsF[3] = GameManager.instance.char1.genManaPerSec;
        oriSettingsF[4] = GameManager.instance.aiCtrl.randomHeightChance;
        oriSettingsF[5] = CharController.minAnalogDashRange;
        oriSettingsF[6] = GameManager.instance.aiCtrl.aiLevel;
    }

    /// <summary>
    /// Undoes the tutorial's changes when it finishes. Apart from the snapshot values, it also sets
    /// fixed end states: health, mana and match time refilled, player immortal, opponent mortal,
    /// opponent dash clamped, timeout off, left control back in joystick mode, and the dash
    /// override and permanent transform cleared.
    /// </summary>
    public void RestoreOriSettings()
    {
        GameManager.instance.isOnTutorialStage = true;

        // The saved AI level is stored as a float and cast back to int. ApplyDifLevel runs first,
        // so the individual AI flags assigned after it end up with their saved values whatever the
        // level preset does.
        GameManager.instance.aiCtrl.ApplyDifLevel((int)oriSettingsF[6]);
        GameManager.instance.aiCtrl.enableMelee = oriSettings[0];
        GameManager.instance.aiCtrl.enableSkills = oriSettings[1];
        GameManager.instance.aiCtrl.canUseHeavyRange = oriSettings[2];
        GameManager.instance.aiCtrl.canKnockdown = oriSettings[3];
        GameManager.instance.aiCtrl.canShootAtAnyRange = oriSettings[4];

        GameManager.instance.char1.canSkill2 = oriSettings[5];
        GameManager.instance.char1.canMoveY = oriSettings[6];

        // The controller is always switched on and unblocked here, not set from its snapshot slot,
        // because a blocking dialog may have left isBlocked set.
        GameManager.instance.charCtrl.enabled = true;
        GameManager.instance.charCtrl.isBlocked = false;

        GameManager.instance.char0.canMoveX = oriSettings[8];
        GameManager.instance.char0.canMoveY0 = oriSettings[9];
        GameManager.instance.char0.canMoveY1 = oriSettings[10];
        GameManager.instance.char0.canMoveY2 = oriSettings[11];
        GameManager.instance.char0.canFocus = oriSettings[12];
        GameManager.instance.char0.canShield = oriSettings[13];
        GameManager.instance.char0.canHeavy = oriSettings[14];
        GameManager.instance.char0.canSkill0 = oriSettings[15];
        GameManager.instance.char0.canSkill1 = oriSettings[16];
        GameManager.instance.char0.canSkill2 = oriSettings[17];

        GameManager.instance.aiCtrl.alwaysMaxCharge = oriSettings[18];
        GameManager.instance.char1.isTransUnlocked = oriSettings[19];
        GameManager.instance.char0.isTransUnlocked = oriSettings[20];

        GameManager.instance.char0.health = GameManager.instance.char0.maxHealth;
        GameManager.instance.char1.health = GameManager.instance.char1.maxHealth;
        GameManager.instance.char0.mana = GameManager.instance.char0.maxMana;
        GameManager.instance.char1.mana = GameManager.instance.char1.maxMana;
        GameManager.instance.remainingGameTime = GameManager.gameTime;

        GameManager.instance.char0.genHPPerSec = oriSettingsF[0];
        GameManager.instance.char1.genHPPerSec = oriSettingsF[1];
        GameManager.instance.char0.genManaPerSec = oriSettingsF[2];
        GameManager.instance.char1.genManaPerSec = oriSettingsF[3];

        GameManager.instance.char0.canDie = false;
        GameManager.instance.char1.canDie = true;

        GameManager.instance.char1.isDashClamped = true;

        GameManager.instance.canTimeout = false;

        GameManager.instance.aiCtrl.randomHeightChance = oriSettingsF[4];
        // The AI is switched back on and re-initialised after its settings are restored, because
        // each dialog deactivates it.
        GameManager.instance.aiCtrl.gameObject.SetActive(true);
        GameManager.instance.aiCtrl.InitAI();

        CharController.minAnalogDashRange = oriSettingsF[5];

        GameManager.instance.charCtrl.actrlLeft.isJoystick = true;

        GameManager.instance.char0.dashXOverride = null;

        GameManager.instance.char0.isTransForever = false;
    }


    /// <summary>
    /// Ends the tutorial named by tutId, but only if it is the one running; any other id is
    /// ignored, so a stale or duplicate call does nothing. Progress rewards run only if the save is
    /// not flagged as skippedTutorial. "Level4" and "Combined" unlock the achievement and set
    /// doneTutorial; "Combined" also marks every tutorial entry in the save as done.
    /// </summary>
    public static void FinishTutorial(string tutId)
    {
        if (instance != null)
        {
            if (tutId != instance.currentTutId)
            {
                return;
            }
            if (!ConfigManager.DATA_GAMESAVE["skippedTutorial"].ToBool())
            {
                Singleton<GoogleAnalyticManager>.Instance.ReportEvent(EventCategory.TutorialFinished, "currentTut: " + instance.currentTutId);

                if (tutId.In("Level4", "Combined"))
                {
                    SingletonGame<GPSManager>.Instance.UnLockAchievement(Achievement.achievementReady, null);
                    ConfigManager.DATA_GAMESAVE["doneTutorial"] = true;
                }
                if (tutId == "Combined")
                {
                    for (int i = 0; i < ConfigManager.DATA_GAMESAVE["tutorial"].Count; i++)
                    {
                        ConfigManager.DATA_GAMESAVE["tutorial"][i]["isDone"] = true;
                    }
                }
            }

            // Shared clean-up that runs whether or not the tutorial was skipped: clear the running
            // id and the game's tutorial flags, restore the snapshot, mark this id done, save,
            // hide the highlight and switch the manager off.
            Debug.Log("FINISH TUT: " + tutId);
            instance.currentTutId = null;
            GameManager.isTutorial = false;
            GameManager.tutId = null;
            instance.RestoreOriSettings();

            ConfigManager.DATA_GAMESAVE["tutorial"][tutId]["isDone"] = true;
            ConfigManager.SaveGame();
            instance.focusBox.Hide();
            instance.isOn = false;
        }
    }

    /// <summary>
    /// Starts a tutorial. Unknown ids are logged and ignored, and asking for the tutorial already
    /// running does nothing. A start also requires isOn true, the slow-motion timer idle at -1, no
    /// tutorial gap left and no other tutorial running; otherwise the request is silently dropped.
    /// </summary>
    public void ShowTut(string tutId)
    {
        if (!ConfigManager.CONFIG_Tutorials.ContainsKey(tutId))
        {
            Debug.Log("TUTORIAL NOT EXIST: " + tutId);
            return;
        }
        if (currentTutId == tutId)
        {
            return;
        }

        if (instance != null)
        {
            if (!isOn || currentSlomoDuration != -1 || currentTutGap > 0 || !string.IsNullOrEmpty(currentTutId))
            {
                return;
            }

            // The snapshot must be taken before anything below changes a setting, or
            // RestoreOriSettings would bring back tutorial values instead of the originals.
            SaveOriSettings();

            currentTutId = tutId;
            isRedo = ConfigManager.DATA_GAMESAVE["tutorial"][tutId]["isDone"].ToBool();


            twnAlpha_main.PlayFromStart();
            twnScale_main.PlayFromStart();
            twnAlpha_tut.PlayFromStart();

            // Regeneration of 100 per second and no deaths on either side keep both fighters
            // topped up and alive for the whole tutorial; the originals come back from the
            // snapshot when it finishes.
            GameManager.instance.char0.genHPPerSec = 100;
            GameManager.instance.char1.genHPPerSec = 100;
            GameManager.instance.char0.genManaPerSec = 100;
            GameManager.instance.char1.genManaPerSec = 100;

            GameManager.instance.char0.canDie = false;
            GameManager.instance.char1.canDie = false;

            ShowDialog(0);

            // The first level expects skill slot 0, so the player is moved to it if another slot
            // is selected.
            if (tutId == "Level1" && GameManager.instance.char0.SelectedSkillSlot != 0)
            {
                GameManager.instance.char0.ForceEquipSkillSlot(0);
            }
        }
    }

    /// <summary>
    /// Shows one dialog and sets the scene up for it. Each call first resets the player to a locked
    /// baseline, then unlocks only what the dialog's "action" needs, places the focus box and hand
    /// hint, and passes the text to the dialog box with OnDialogNext as the callback for moving on.
    /// The tutorial flows through here with no index checks, so dialogIndex must fall within the
    /// tutorial's "dialogs" array.
    /// </summary>
    public void ShowDialog(int dialogIndex)
    {
        GameManager.instance.aiCtrl.tutAction = TutorialAction.None;

        currentDialogIndex = dialogIndex;
        dialogData = ConfigManager.CONFIG_Tutorials[currentTutId]["dialogs"][currentDialogIndex];

        bool isAnalog = GameManager.instance.charCtrl.isAnalog;

        // Dialogs flagged "excludedAlt" are skipped under analog controls by moving straight on.
        // Example: with dialogs 0, 1 and 2, where dialog 1 is excluded, ShowDialog(1) calls
        // OnDialogNext, which shows dialog 2. If the last dialog is excluded, the tutorial
        // finishes instead.
        if (isAnalog && dialogData.ContainsKey("excludedAlt") && dialogData["excludedAlt"].ToBool())
        {
            OnDialogNext();
            return;
        }
        // Screen position for the dialog box; it stays at (0, 0) unless the dialog gives a
        // two-number "pos" array.
        Vector2 pos = new Vector2();
        if (dialogData.ContainsKey("pos"))
        {
            pos = new Vector2(dialogData["pos"][0].ToFloat(), dialogData["pos"][1].ToFloat());
        }
        bool block = false;
        if (dialogData.ContainsKey("block") && dialogData["block"].ToBool())
        {
            block = true;
        }

        // Baseline applied at every dialog: hints hidden, AI switched off and set to level 1, and
        // all player permissions off except free movement, the dash override and transforms. This
        // keeps the permissions of one step from leaking into the next; each action case below
        // adds back only what it needs.
        if (GameManager.instance != null)
        {
            GameManager.instance.charCtrl.isBlocked = block;
            if (heavyAttackHint.activeSelf)
                heavyAttackHint.SetActive(false);
            if (rangeMeasurer.activeSelf)
                rangeMeasurer.SetActive(false);

            GameManager.instance.aiCtrl.gameObject.SetActive(false);

            GameManager.instance.aiCtrl.ApplyDifLevel(1);
            GameManager.instance.aiCtrl.canShootAtAnyRange = true;

            GameManager.instance.char0.canMoveX = false;
            GameManager.instance.char0.canMoveFree = true;
            GameManager.instance.char0.canMoveY0 = false;
            GameManager.instance.char0.canMoveY1 = false;
            GameManager.instance.char0.canMoveY2 = false;
            GameManager.instance.char0.canFocus = false;
            GameManager.instance.char0.canShield = false;
            GameManager.instance.char0.canHeavy = false;
            GameManager.instance.char0.canSkill0 = false;
            GameManager.instance.char0.canSkill1 = false;
            GameManager.instance.char0.canSkill2 = false;

            GameManager.instance.aiCtrl.alwaysMaxCharge = false;

            GameManager.instance.char0.dashXOverride = null;

            GameManager.instance.char1.isTransUnlocked = false;
            GameManager.instance.char0.isTransUnlocked = false;

        }
        focusBox.Hide();

        // Any dialog with a "focus" key turns off the dialog box's range adjustment, even if the
        // focus target is not one handled below.
        bool adjustRange = true;
        if (dialogData.ContainsKey("focus"))
        {
            adjustRange = false;
            string target = dialogData["focus"].ToString();
            switch (target)
            {
                // Focuses the mana bar with a fixed size and offset, drops mana to 20% of the
                // maximum (100 max gives 20) and stops mana regeneration. The current rate is kept
                // in oriManaRegen so the UseFocus completion can restart it.
                case "ManaBar":
                    focusBox.FocusOn(GameManager.instance.char0.hud.progMP.transform.position, new Vector2(500, 100), true, false, Vector3.right * 132 + Vector3.down * 6);
                    GameManager.instance.char0.mana = GameManager.instance.char0.maxMana * .2f;
                    oriManaRegen = GameManager.instance.char0.genManaPerSec;
                    GameManager.instance.char0.genManaPerSec = 0;
                    break;
            }
        }

        // The hand hint appears when the dialog has "hand", or "handAlt" under analog controls.
        // Under analog, "handAlt" wins when present, otherwise "hand" is used. A value other than
        // tap, hold or doubletap leaves the hand visible with no animation started here.
        if (dialogData.ContainsKey("hand") || (isAnalog && dialogData.ContainsKey("handAlt")))
        {
            hand.gameObject.SetActive(true);
            string target = isAnalog && dialogData.ContainsKey("handAlt") ? dialogData["handAlt"].ToString() : dialogData["hand"].ToString();
            switch (target)
            {
                case "tap":
                    hand.PlayAnimTap();
                    break;
                case "hold":
                    hand.PlayAnimHold();
                    break;
                case "doubletap":
                    hand.PlayAnimTap(true);
                    break;
            }
        }
        else
        {
            hand.gameObject.SetActive(false);
        }

        // Cleared only for the control selector step, so the dialog box can be shown without its
        // usual action.
        bool actionEnabled = true;
        AnalogControl actrlLeft = GameManager.instance.charCtrl.actrlLeft;
        AnalogControl actrlRight = GameManager.instance.charCtrl.actrlRight;

        if (dialogData.ContainsKey("action"))
        {
            // The action name must match a TutorialAction member exactly; Enum.Parse throws on any
            // other string.
            listeningTutAction = (TutorialAction)Enum.Parse(typeof(TutorialAction), dialogData["action"].ToString());

            // The special-ability step becomes FireSkill2Full for a dragonborn player or UseHeavy
            // for an ethereal one. Any other player gets the step reported as finished at once,
            // which advances to the next dialog; the return then keeps this dialog's text from
            // ever being shown.
            if (listeningTutAction == TutorialAction.UseSpecialAbility)
            {
                if (GameManager.instance.char0.isDragonborn)
                    listeningTutAction = TutorialAction.FireSkill2Full;
                else if (GameManager.instance.char0.isEthereal)
                    listeningTutAction = TutorialAction.UseHeavy;
                else
                {
                    OnFinishAction(TutorialAction.UseSpecialAbility);
                    return;
                }
            }
            // The AI is told which step is running only after the special-ability remap, so it
            // sees the concrete action.
            GameManager.instance.aiCtrl.tutAction = listeningTutAction;
            switch (listeningTutAction)
            {
                case TutorialAction.MoveBackward:
                    GameManager.instance.char0.canMoveX = true;
                    // The dash target is pinned 1.5 units below the spawn x in both override
                    // entries, and the analog minimum dash range matches that 1.5. Example: spawn
                    // x 0 gives targets -1.5 and -1.5. Joystick mode on the left control is turned
                    // off here and switched back on by RestoreOriSettings.
                    GameManager.instance.char0.dashXOverride = new float[] { GameManager.instance.char0.spawnX - 1.5f, GameManager.instance.char0.spawnX - 1.5f };
                    CharController.minAnalogDashRange = 1.5f;
                    GameManager.instance.charCtrl.actrlLeft.isJoystick = false;
                    // Without analog controls the highlight sits on the world spot to dash to;
                    // with analog it sits 100 units left of the left control's first highlight,
                    // which is the direction to push. The other move steps follow the same
                    // pattern.
                    if (!isAnalog)
                    {
                        focusBox.FocusOn(new Vector3(GameManager.instance.char0.spawnX - 1.5f, GameManager.instance.char0.transform.position.y, 0), new Vector2(200, 200), true, true);
                    }
                    else
                    {
                        focusBox.FocusOn(new Vector3(actrlLeft.imgHighlights[0].transform.position.x - 100, actrlLeft.imgHighlights[0].transform.position.y, 0), new Vector2(200, 200));
                    }
                    break;
                case TutorialAction.MoveForward:
                    GameManager.instance.char0.canMoveX = true;
                    // Moving forward pins the dash target back to the spawn x.
                    GameManager.instance.char0.dashXOverride = new float[] { GameManager.instance.char0.spawnX, GameManager.instance.char0.spawnX };
                    if (!isAnalog)
                    {
                        focusBox.FocusOn(new Vector3(GameManager.instance.char0.spawnX, GameManager.instance.char0.transform.position.y, 0), new Vector2(200, 200), true, true);
                    }
                    else
                    {
                        focusBox.FocusOn(new Vector3(actrlLeft.imgHighlights[0].transform.position.x + 100, actrlLeft.imgHighlights[0].transform.position.y, 0), new Vector2(200, 200));
                    }
                    break;
                case TutorialAction.MoveUp:
                    // Each vertical move unlocks only its own height band and highlights the
                    // matching height, height1 for up and height0 for down.
                    GameManager.instance.char0.canMoveY1 = true;
                    if (!isAnalog)
                    {
                        focusBox.FocusOn(new Vector3(GameManager.instance.char0.spawnX, GameManager.height1, 0), new Vector2(200, 200), true, true);
                    }
                    else
                    {
                        focusBox.FocusOn(new Vector3(actrlLeft.imgHighlights[0].transform.position.x, actrlLeft.imgHighlights[0].transform.position.y + 100, 0), new Vector2(200, 200));
                    }
                    break;
                case TutorialAction.MoveDown:
                    GameManager.instance.char0.canMoveY0 = true;
                    if (!isAnalog)
                    {
                        focusBox.FocusOn(new Vector3(GameManager.instance.char0.spawnX, GameManager.height0, 0), new Vector2(200, 200), true, true);
                    }
                    else
                    {
                        focusBox.FocusOn(new Vector3(actrlLeft.imgHighlights[0].transform.position.x, actrlLeft.imgHighlights[0].transform.position.y - 100, 0), new Vector2(200, 200));
                    }
                    break;
                case TutorialAction.SelectSkill1:
                    GameManager.instance.char0.canSkill0 = true;
                    break;
                // Quick and full fire of the first skill share one setup: unlock skill 0 and
                // highlight the opponent, or under analog the lower-left corner of the right
                // control.
                case TutorialAction.FireSkill1Quick:
                case TutorialAction.FireSkill1Full:
                    GameManager.instance.char0.canSkill0 = true;
                    if (!isAnalog)
                    {
                        focusBox.FocusOn(GameManager.instance.char1.transform, new Vector2(400, 500), true, true, Vector3.up * .2f);
                    }
                    else
                    {
                        focusBox.FocusOn(new Vector3(actrlRight.imgHighlights[0].transform.position.x - 80, actrlRight.imgHighlights[0].transform.position.y - 80, 0), new Vector2(200, 200));
                    }
                    break;
                case TutorialAction.SelectSkill2:
                    // Highlights the second skill slot icon, shifted down by 6.2 units, and
                    // unlocks skill 1.
                    focusBox.FocusOn(GameManager.instance.skillSlotIcons[1].transform.position + Vector3.down * 6.2f, new Vector2(250, 180), true);
                    GameManager.instance.char0.canSkill1 = true;
                    break;
                case TutorialAction.FireSkill2Full:
                    GameManager.instance.char0.canSkill1 = true;
                    if (!isAnalog)
                    {
                        focusBox.FocusOn(GameManager.instance.char1.transform, new Vector2(400, 500), true, true, Vector3.up * .2f);
                    }
                    else
                    {
                        focusBox.FocusOn(new Vector3(actrlRight.imgHighlights[0].transform.position.x - 80, actrlRight.imgHighlights[0].transform.position.y + 80, 0), new Vector2(200, 200));
                    }
                    break;
                // Three-hit step: unlock skill 1, reset the hit counter and bring in an AI that
                // neither melees nor uses skills, with a height-change chance of 1.
                case TutorialAction.Hit3Times:
                    GameManager.instance.char0.canSkill1 = true;
                    if (!isAnalog)
                    {
                        focusBox.FocusOn(GameManager.instance.char1.transform, new Vector2(400, 500), true, true, Vector3.up * .2f);
                    }
                    else
                    {
                        focusBox.FocusOn(new Vector3(actrlRight.imgHighlights[0].transform.position.x - 80, actrlRight.imgHighlights[0].transform.position.y + 80, 0), new Vector2(200, 200));
                    }
                    kameHitTimes = 0;
                    GameManager.instance.aiCtrl.enableMelee = false;
                    GameManager.instance.aiCtrl.enableSkills = false;
                    GameManager.instance.aiCtrl.randomHeightChance = 1;
                    GameManager.instance.aiCtrl.InitAI();
                    GameManager.instance.aiCtrl.gameObject.SetActive(true);
                    break;
                case TutorialAction.SelectSkill3:
                    GameManager.instance.char0.canSkill2 = true;
                    focusBox.FocusOn(GameManager.instance.skillSlotIcons[2].transform.position + Vector3.down * 6.2f + Vector3.left * 4.14f, new Vector2(250, 180), true);
                    break;
                case TutorialAction.FireSkill3Full:
                    GameManager.instance.char0.canSkill2 = true;
                    if (!isAnalog)
                    {
                        focusBox.FocusOn(GameManager.instance.char1.transform, new Vector2(400, 500), true, true, Vector3.up * .2f);
                    }
                    else
                    {
                        focusBox.FocusOn(new Vector3(actrlRight.imgHighlights[0].transform.position.x + 80, actrlRight.imgHighlights[0].transform.position.y + 80, 0), new Vector2(200, 200));
                    }
                    // The opponent is sent to height zone 0 if it is elsewhere, so it stands in a
                    // zone the full third skill is taught against; the melee and heavy steps below
                    // do the same.
                    if (GameManager.instance.char1.heightLevel != 0)
                    {
                        GameManager.instance.char1.ToZone(0);
                    }
                    break;
                // Ultimate-charge step: the player may shield and transform, and a level 3 AI with
                // only skill attacks and full charge is sent back to its spawn x and made to chase
                // with skill slot 0. Its other skills and vertical moves are locked. Completion is
                // detected in Update once the player's charge reaches full.
                case TutorialAction.ChargeUlti:
                    GameManager.instance.char0.canShield = true;
                    GameManager.instance.char0.isTransUnlocked = true;
                    GameManager.instance.aiCtrl.InitAI();
                    GameManager.instance.aiCtrl.ApplyDifLevel(3);
                    GameManager.instance.aiCtrl.enableMelee = false;
                    GameManager.instance.aiCtrl.enableSkills = true;
                    GameManager.instance.aiCtrl.canUseHeavyRange = false;
                    GameManager.instance.aiCtrl.randomHeightChance = 1;
                    GameManager.instance.aiCtrl.canKnockdown = false;
                    GameManager.instance.aiCtrl.gameObject.SetActive(true);
                    GameManager.instance.char1.isDashClamped = false;
                    GameManager.instance.char1.DashTo(new Vector3(GameManager.instance.char1.spawnX, GameManager.instance.char1.transform.position.y, GameManager.instance.char1.transform.position.z));
                    GameManager.instance.char1.SelectedSkillSlot = 0;
                    GameManager.instance.aiCtrl.StartSkillPursuit();
                    GameManager.instance.aiCtrl.alwaysMaxCharge = true;
                    GameManager.instance.char1.canSkill2 = false;
                    GameManager.instance.char1.canSkill1 = false;
                    GameManager.instance.char1.canMoveY = false;
                    GameManager.instance.aiCtrl.forceAimOffsetY = 0;
                    focusBox.FocusOn(GameManager.instance.char0.hud.progUltimate.fill.transform.position, new Vector2(300, 300), true);
                    break;
                case TutorialAction.UseShield:
                case TutorialAction.UseTrans:
                    // If the player's sonic skill is still cooling down, its cooldown is cut to
                    // 0.001 so it ends almost at once and the step can be done straight away.
                    if (GameManager.instance.char0.CheckSkillCoolingDown(GameManager.instance.char0.sonicId, false))
                    {
                        GameManager.instance.char0.skillsCooldown[GameManager.instance.char0.sonicId] = 0.001f;
                    }
                    GameManager.instance.char0.canShield = true;
                    // The transform step unlocks a permanent transform. isTransForever is not part
                    // of the per-dialog baseline, so it stays set until RestoreOriSettings clears
                    // it at the end of the tutorial. The shield step keeps transforming locked.
                    if (listeningTutAction == TutorialAction.UseTrans)
                    {
                        GameManager.instance.char0.isTransForever = true;
                        GameManager.instance.char0.isTransUnlocked = true;
                    }
                    else
                        GameManager.instance.char0.isTransUnlocked = false;
                    if (!isAnalog)
                    {
                        focusBox.FocusOn(GameManager.instance.char0.transform, new Vector2(350, 580), true, true, Vector3.up * 0.2f);
                    }
                    else
                    {
                        focusBox.FocusOn(new Vector3(actrlLeft.imgHighlights[0].transform.position.x, actrlLeft.imgHighlights[0].transform.position.y, 0), new Vector2(200, 200));
                    }
                    break;
                case TutorialAction.UseFocus:
                    GameManager.instance.char0.canFocus = true;
                    if (!isAnalog)
                    {
                        focusBox.FocusOn(GameManager.instance.char0.transform, new Vector2(350, 580), true, true, Vector3.up * 0.2f);
                    }
                    else
                    {
                        focusBox.FocusOn(new Vector3(actrlLeft.imgHighlights[0].transform.position.x, actrlLeft.imgHighlights[0].transform.position.y, 0), new Vector2(200, 200));
                    }
                    break;
                // Block step: the player gets no new permission. An AI limited to skill shots, no
                // heavy range, no knockdowns and a height-change chance of 1 returns to its spawn
                // x and chases with skill slot 0, with targetMedMultOverride set to 2.
                case TutorialAction.UseBlock:
                    GameManager.instance.aiCtrl.enableMelee = false;
                    GameManager.instance.aiCtrl.enableSkills = true;
                    GameManager.instance.aiCtrl.canUseHeavyRange = false;
                    GameManager.instance.aiCtrl.randomHeightChance = 1;
                    GameManager.instance.aiCtrl.InitAI();
                    GameManager.instance.aiCtrl.canKnockdown = false;
                    GameManager.instance.aiCtrl.gameObject.SetActive(true);
                    GameManager.instance.char1.isDashClamped = false;
                    GameManager.instance.char1.DashTo(new Vector3(GameManager.instance.char1.spawnX, GameManager.instance.char1.transform.position.y, GameManager.instance.char1.transform.position.z));
                    GameManager.instance.char1.SelectedSkillSlot = 0;
                    GameManager.instance.aiCtrl.targetMedMultOverride = 2;
                    GameManager.instance.aiCtrl.StartSkillPursuit();
                    GameManager.instance.char1.canSkill2 = false;
                    GameManager.instance.char1.canSkill1 = false;
                    GameManager.instance.char1.canMoveY = false;
                    GameManager.instance.aiCtrl.forceAimOffsetY = 0;
                    break;
                case TutorialAction.ApproachMelee:
                    GameManager.instance.char0.canMoveX = true;
                    // The minimum dash range is half the x gap between the fighters, and the dash
                    // target is the player's x plus that half. Example: player at -3 and opponent
                    // at 3 give a range of 3 and a target of 0. The non-analog highlight is
                    // measured from the spawn x, not the current x.
                    GameManager.instance.char0.minDashRangeOverride = Mathf.Abs(GameManager.instance.char0.transform.position.x - GameManager.instance.char1.transform.position.x) / 2;
                    GameManager.instance.char0.dashXOverride = new float[] { GameManager.instance.char0.transform.position.x + GameManager.instance.char0.minDashRangeOverride, GameManager.instance.char0.transform.position.x + GameManager.instance.char0.minDashRangeOverride };
                    if (GameManager.instance.char1.heightLevel != 0)
                    {
                        GameManager.instance.char1.ToZone(0);
                    }
                    if (!isAnalog)
                    {
                        focusBox.FocusOn(new Vector3(GameManager.instance.char0.spawnX + GameManager.instance.char0.minDashRangeOverride, GameManager.instance.char0.transform.position.y, 0), new Vector2(200, 200), true, true);
                    }
                    else
                    {
                        focusBox.FocusOn(new Vector3(actrlRight.imgHighlights[0].transform.position.x, actrlRight.imgHighlights[0].transform.position.y, 0), new Vector2(200, 200));
                    }
                    break;
                case TutorialAction.AttackMelee:
                    GameManager.instance.char0.canMoveX = true;
                    // The two override entries are the spawn x and the opponent's current x.
                    GameManager.instance.char0.dashXOverride = new float[] { GameManager.instance.char0.spawnX, GameManager.instance.char1.transform.position.x };
                    if (GameManager.instance.char1.heightLevel != 0)
                    {
                        GameManager.instance.char1.ToZone(0);
                    }
                    if (!isAnalog)
                    {
                        focusBox.FocusOn(GameManager.instance.char1.transform, new Vector2(400, 500), true, true, Vector3.up * .2f);
                    }
                    else
                    {
                        focusBox.FocusOn(new Vector3(actrlRight.imgHighlights[0].transform.position.x, actrlRight.imgHighlights[0].transform.position.y, 0), new Vector2(200, 200));
                    }
                    break;
                case TutorialAction.ApproachHeavy:
                    GameManager.instance.char0.canMoveX = true;
                    GameManager.instance.char0.dashXOverride = new float[] { GameManager.instance.char0.spawnX, GameManager.instance.char0.spawnX };
                    if (GameManager.instance.char1.heightLevel != 0)
                    {
                        GameManager.instance.char1.ToZone(0);
                    }
                    if (!isAnalog)
                    {
                        focusBox.FocusOn(new Vector3(GameManager.instance.char0.spawnX + 1, GameManager.instance.char0.transform.position.y, 0), new Vector2(200, 200), true, true);
                    }
                    else
                    {
                        // Under analog, the minimum dash range is the current distance back to the
                        // spawn x. Example: player at x 2 and spawn at 0 give 2.
                        CharController.minAnalogDashRange = Mathf.Abs(GameManager.instance.char0.transform.position.x - GameManager.instance.char0.spawnX);
                        focusBox.FocusOn(new Vector3(actrlLeft.imgHighlights[0].transform.position.x - 100, actrlLeft.imgHighlights[0].transform.position.y, 0), new Vector2(200, 200));
                    }
                    break;
                case TutorialAction.UseHeavy:
                    GameManager.instance.char0.canMoveX = true;
                    GameManager.instance.char0.canHeavy = true;
                    if (GameManager.instance.char1.heightLevel != 0)
                    {
                        GameManager.instance.char1.ToZone(0);
                    }
                    // The hand plays a horizontal swipe from -150 to 150. The heavy attack hint
                    // appears only without analog controls and is hidden again by the next
                    // ShowDialog.
                    hand.PlayAnimSwipe(new Vector2(-150, 0), new Vector2(150, 0));
                    if (!isAnalog)
                    {
                        heavyAttackHint.SetActive(true);
                        focusBox.FocusOn(heavyAttackHintAnchor, new Vector2(500, 200), true, true);
                    }
                    else
                    {
                        focusBox.FocusOn(new Vector3(actrlRight.imgHighlights[0].transform.position.x + 80, actrlRight.imgHighlights[0].transform.position.y - 80, 0), new Vector2(200, 200));
                    }
                    break;
                case TutorialAction.SelectControl:
                    twnControlSelector.gameObject.SetActive(true);
                    twnControlSelector.PlayForward();
                    actionEnabled = false;
                    break;

            }
        }

        // Analog players see the "alt" text when the dialog has one; otherwise "text" is used.
        string text = isAnalog && dialogData.ContainsKey("alt") ? dialogData["alt"].ToString() : dialogData["text"].ToString();
        GameManager.instance.dialogBox.ShowDialog(text, new Action(OnDialogNext), pos, block, adjustRange, actionEnabled);
    }

    /// <summary>
    /// Static entry that does nothing when no manager instance exists.
    /// </summary>
    public static void ShowTutorial(string tutId)
    {
        if (instance == null)
            return;

        instance.ShowTut(tutId);
    }
    

    /// <summary>
    /// Moves the tutorial along: clears the awaited action, then shows the next dialog if one
    /// remains, or finishes. Example: with 3 dialogs, index 1 gives 2 &gt; 1, so dialog 2 is shown;
    /// at index 2 the test fails and the tutorial finishes and the dialog box is hidden.
    /// </summary>
    public void OnDialogNext()
    {
        listeningTutAction = TutorialAction.None;
        if (ConfigManager.CONFIG_Tutorials[currentTutId]["dialogs"].Count - 1 > currentDialogIndex)
        {
            ShowDialog(currentDialogIndex + 1);
        }
        else
        {
            FinishTutorial(currentTutId);
            GameManager.instance.dialogBox.HideDialog();
        }
    }

    public static bool isTutDone(string tutId)
    {
        return false;
    }

    /// <summary>
    /// Called when the player completes an action. It only counts when the manager is on, a
    /// tutorial is running and the action equals the one being waited for; anything else is
    /// ignored. Completion advances through OnDialogNext.
    /// </summary>
    public static void OnFinishAction(TutorialAction tutAction)
    {
        if (instance != null && instance.isOn && instance.listeningTutAction == tutAction && instance.currentTutId != null)
        {
            switch (tutAction)
            {
                case TutorialAction.None:
                    break;
                case TutorialAction.MoveBackward:
                    break;
                case TutorialAction.MoveForward:
                    break;
                case TutorialAction.MoveUp:
                    break;
                case TutorialAction.MoveDown:
                    break;
                case TutorialAction.SelectSkill1:

                    break;
                case TutorialAction.FireSkill1Quick:

                    break;
                case TutorialAction.FireSkill1Full:

                    break;
                case TutorialAction.SelectSkill2:

                    break;
                case TutorialAction.FireSkill2Full:

                    break;
                case TutorialAction.Hit3Times:

                    break;
                case TutorialAction.SelectSkill3:

                    break;
                case TutorialAction.FireSkill3Full:

                    break;
                case TutorialAction.UseShield:
                    break;
                case TutorialAction.UseFocus:
                    // Brings mana regeneration back to the rate saved when a dialog focused the
                    // mana bar.
                    GameManager.instance.char0.genManaPerSec = instance.oriManaRegen;
                    break;
                case TutorialAction.UseBlock:
                    break;
                case TutorialAction.ApproachMelee:
                    break;
                case TutorialAction.AttackMelee:
                    break;
                case TutorialAction.ApproachHeavy:
                    break;
                case TutorialAction.UseHeavy:
                    break;
                case TutorialAction.SelectControl:
                    break;
                default:
                    break;
            }
            instance.OnDialogNext();
        }
    }
}

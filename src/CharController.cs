/*
 * Turns player input into actions on one character, targetBC. In tap mode, EasyTouch gestures
 * drive dashes, height changes, focus, sonic blasts and heavy attacks. In analog mode, two
 * AnalogControl pads raise button events instead. The isAnalog property picks the mode: it swaps
 * the UI containers, saves the choice and enables multitouch for analog. Update finishes what the
 * handlers start: it repeats held joystick buttons, closes the self double-tap window, aims a
 * charging skill, or starts charging while a skill press is held. Every dash and height change
 * goes through DashToClick, and every input handler returns early until GameManager.isGameStarted
 * is set.
 */
using UnityEngine;
using UnityEngine.UI;
using HedgehogTeam.EasyTouch;
using System.Collections.Generic;
using System;

public class CharController : MonoBehaviour {
    public bool isFreeTrackPressed;

    /// <summary>
    /// Screen-position distance the right-pad touch may drift from where a skill press began before
    /// Update stops auto-tracking the enemy.
    /// </summary>
    public float autoTrackDeadzone = 50f;
    public CanvasGroup cg_analogRanged;
    public CanvasGroup cg_analogHeavy;
    public GameObject tapContainer;
    public GameObject analogContainer;
    /// <summary>
    /// World units the analog left and right dash buttons move the character from its current
    /// position.
    /// </summary>
    public static float minAnalogDashRange = 2f;
    /// <summary>
    /// A click changes height zone in DashToClick only when its x lies within this distance of the
    /// character; otherwise it becomes a horizontal dash.
    /// </summary>
    public static float changeHeightXoffset = 99f;
    /// <summary>
    /// Fraction of screen width; on a 1080-pixel-wide screen, swipes under 108 pixels horizontally
    /// are ignored.
    /// </summary>
    private float minSwipe = 0.1f;
    private float analog_selfDoubleTapTime = 0.3f;
    /// <summary>
    /// Analog self double-tap timer: -1 means no window is open. Pressing left button 0 sets it to
    /// 0, Update advances it, and it resets to -1 after analog_selfDoubleTapTime.
    /// </summary>
    private float analog_timeSinceLastSelfTap = -1f;
    private float multiClickMaxOffset = 1f;

    public bool _isAnalog;
    /// <summary>
    /// Every assignment has side effects: it saves the game and changes Input.multiTouchEnabled,
    /// even if the value is unchanged.
    /// </summary>
    public bool isAnalog {
        get { 
            return _isAnalog;
        }
        set {
            _isAnalog = value;
            // The containers are left alone while the control-type selection is pending.
            if (!GameManager.instance.isWaitingSelectControl) {
                analogContainer.SetActive (_isAnalog);
                tapContainer.SetActive (!_isAnalog);
            }
            ConfigManager.DATA_GAMESAVE ["settings"] ["isAnalog"] = _isAnalog;
            ConfigManager.SaveGame ();
            // Multitouch is on only in analog mode, so both pads can be held at once; tap mode
            // works with a single touch.
            Input.multiTouchEnabled = _isAnalog;
        }
    }

    private bool _isBlocked;
    /// <summary>
    /// While targetBC has fear duration left, this reads true whatever the stored flag is; the
    /// setter cannot clear that.
    /// </summary>
    public bool isBlocked {
        get {
            if (targetBC.curFearDur > 0) {
                return true;
            }
            return _isBlocked;
        }
        set {
            _isBlocked = value;
        }
    }
    public bool isAutoTrack;
    public BaseCharacter targetBC;

    public AnalogControl actrlLeft;
    public AnalogControl actrlRight;
    //for analog item controls

    private List<int> leftButtonsDown;
    /// <summary>
    /// True while a right-pad skill button (1, 3 or 4) is held; together with isFreeTrackPressed it
    /// enables aiming and charging in Update.
    /// </summary>
    public bool isAnalogOffBtnDown;
    Vector2 lastClickPos;

    /// <summary>
    /// Right-pad touch position when a skill press began; Vector2.zero means unset and turns off
    /// the deadzone check.
    /// </summary>
    public Vector2 oriAutoTrackMousePos;
    /// <summary>
    /// Counted down in Update; DashToClick sets it only in analog mode and refuses to dash while it
    /// is positive.
    /// </summary>
    private float dashCooldown;
    /// <summary>
    /// Subscriptions made here are removed in UnsubscribeEvent. Assigning isAnalog runs its setter,
    /// which also saves the game again.
    /// </summary>
    void OnEnable() {
        EasyTouch.On_TouchStart += On_TouchStart;
        EasyTouch.On_TouchDown += On_TouchDown;
        EasyTouch.On_TouchUp += On_TouchUp;
        EasyTouch.On_DoubleTap += On_DoubleTap;
        EasyTouch.On_SwipeEnd += On_SwipeEnd;

        GameManager.instance.cg_skillSlots.interactable = true;
        //for analog item controls
        actrlLeft.EventOnButtonDown += aLeft_onButtonDown;
        actrlLeft.EventOnButtonUp += aLeft_onButtonUp;
        actrlRight.EventOnButtonDown += aRight_onButtonDown;
        actrlRight.EventOnButtonUp += aRight_onButtonUp;

        //analog device type selection
        isAnalog = ConfigManager.DATA_GAMESAVE ["settings"] ["isAnalog"].ToBool ();

        leftButtonsDown = new List<int>();
    }

    void aLeft_onButtonDown (int index, bool isOrganic) {
        if (isBlocked || !GameManager.isGameStarted)
            return;
        // Removing and re-adding moves a re-pressed index to the end, so it counts as the most
        // recent press.
        if (leftButtonsDown.Contains (index)) {
            leftButtonsDown.Remove (index);
        }
        leftButtonsDown.Add (index);
        string clipName = targetBC.currentClipName;
        switch (index) {
        case 0: //focus, kiblast
            // Only organic presses trigger focus or the sonic blast, but every press restarts the
            // double-tap window below.
            if (isOrganic) {
                // A second press while the window is open (timer above 0) fires the sonic blast.
                // Otherwise focus starts if the character is idle and not already focusing.
                if (analog_timeSinceLastSelfTap > 0) {
                    targetBC.UseSkillSonicBlast ();
                }
                else if (!targetBC.isUsingFocus && BaseCharacter.idleClipNames.In (clipName)) {
                    targetBC.UseSkillFocus ();
                }
            }
            analog_timeSinceLastSelfTap = 0;
            break;
        case 1: //dash right
            // Targets are relative to the current position, so repeated calls from Update keep
            // moving the character.
            DashToClick (false, targetBC.transform.position + Vector3.right * minAnalogDashRange);
            break;
        case 2: //change height
            // Button 2 steps down one level: from 2 to height1, from 0 or 1 to height0.
            // DashToClick then maps the y value to a zone.
            DashToClick (false, new Vector3(targetBC.transform.position.x, targetBC.heightLevel == 2 ? GameManager.height1 : GameManager.height0));
            break;
        case 3: //dash left
            DashToClick (false, targetBC.transform.position + Vector3.left * minAnalogDashRange);
            break;
        case 4: //change height
            // Button 4 steps up one level: from 0 to height1, from 1 or 2 to height2.
            DashToClick (false, new Vector2(targetBC.transform.position.x, targetBC.heightLevel == 0 ? GameManager.height1 : GameManager.height2));
            break;
        default:
            break;
        }
    }

    void aLeft_onButtonUp (int index) {
        if (!GameManager.isGameStarted)
            return;
        if (leftButtonsDown.Contains (index)) {
            leftButtonsDown.Remove (index);
        }
        switch (index) {
        case 0: //focus, kiblast
            // Releasing button 0 ends focus; the other left buttons need no release action.
            if (targetBC.isUsingFocus) {
                targetBC.StopUsingFocus ();
            }
            break;
        case 1: //dash right
            break;
        case 2: //change height
            break;
        case 3: //dash left
            break;
        case 4: //change height
            break;
        default:
            break;
        }
    }

    void aRight_onButtonDown (int index, bool isOrganic) {
        if (isBlocked || !GameManager.isGameStarted)
            return;
        
        string clipName = targetBC.currentClipName;
        bool cb_idle = BaseCharacter.idleClipNames.In (clipName);
        bool cb_lightHit = BaseCharacter.lightHitClipNames.In (clipName);
        bool cb_dash = BaseCharacter.dashClipNames.In (clipName);

        switch (index) {
        case 0: //free
            // Dashes at the enemy as an attack; DashToClick stops the dash at the edge of the
            // enemy's hitbox.
            DashToClick (true, targetBC.bcEnemy.transform.position);
            break;
        case 1: //medium
            // Each skill button sets the slot and its tmp copy to matching values, which Update
            // needs before it starts charging. Each also starts auto-track from the current touch.
            // Mapping: 1 sets slot 2 (MEDIUM), 3 sets slot 0 (SMALL), 4 sets slot 1 (BIG).
            targetBC.SelectedSkillSlot = 2;
            targetBC.tmpSelectedSkillSLot = (int)BaseCharacter.SuperBarSlotNames.MEDIUM;

            isAutoTrack = true;
            isAnalogOffBtnDown = true;
            oriAutoTrackMousePos = actrlRight.currentTouch.position;
            break;
        case 2: //heavy
            targetBC.UseHeavyAttack ();
            break;
        case 3: //small
            targetBC.SelectedSkillSlot = 0;
            targetBC.tmpSelectedSkillSLot = (int)BaseCharacter.SuperBarSlotNames.SMALL;

            isAutoTrack = true;
            isAnalogOffBtnDown = true;
            oriAutoTrackMousePos = actrlRight.currentTouch.position;
            break;
        case 4: //ultimate
            targetBC.SelectedSkillSlot = 1;
            targetBC.tmpSelectedSkillSLot = (int)BaseCharacter.SuperBarSlotNames.BIG;

            isAutoTrack = true;
            isAnalogOffBtnDown = true;
            oriAutoTrackMousePos = actrlRight.currentTouch.position;
            break;
        default:
            break;
        }
    }

    void aRight_onButtonUp (int index) {
        if (!GameManager.isGameStarted)
            return;
        switch (index) {
        case 0: //free
            break;
        case 1: //medium
        case 3: //small
        case 4: //ultimate
            // The charge is released only if charging has begun. The auto-track state is cleared
            // either way, so Update stops aiming.
            if (targetBC.currentMediumChargeTime >= 0) {
                targetBC.ReleaseMedium ();
            }
            isAutoTrack = false;
            isAnalogOffBtnDown = false;
            oriAutoTrackMousePos = Vector2.zero;
            break;
        case 2: //heavy
            break;
        default:
            break;
        }
    }

    void OnDisable() {
        UnsubscribeEvent ();

        // The null check guards against teardown order where the skill-slot group is already gone.
        if (GameManager.instance.cg_skillSlots != null && GameManager.isGameStarted)
            GameManager.instance.cg_skillSlots.interactable = false;
    }

    void OnDestroy() {
        // Also unsubscribes here, so teardown without a prior OnDisable still detaches the
        // handlers.
        UnsubscribeEvent ();
    }

    void UnsubscribeEvent () {
        //for analog item controls
        actrlLeft.EventOnButtonDown -= aLeft_onButtonDown;
        actrlLeft.EventOnButtonUp -= aLeft_onButtonUp;
        actrlRight.EventOnButtonDown -= aRight_onButtonDown;
        actrlRight.EventOnButtonUp -= aRight_onButtonUp;

        EasyTouch.On_TouchStart -= On_TouchStart;
        EasyTouch.On_TouchDown -= On_TouchDown;
        EasyTouch.On_TouchUp -= On_TouchUp;
        EasyTouch.On_DoubleTap -= On_DoubleTap;
        EasyTouch.On_SwipeEnd -= On_SwipeEnd;
    }

    void On_SwipeEnd (Gesture gesture) {
        if (isBlocked || !GameManager.isGameStarted || isAnalog)
            return;
        // The swipe is normalized by screen width. Example: a 1080-wide screen with an 80-pixel
        // swipe gives 0.074 < 0.1, so it is ignored.
        if (Mathf.Abs (gesture.swipeVector.x / Screen.width) < minSwipe)
            return;
        // A heavy attack fires only when the swipe points toward the enemy: right while left of
        // it, or left while right of it.
        if (gesture.swipeVector.x > 0) {
            if (targetBC.transform.position.x < targetBC.bcEnemy.transform.position.x) {
                targetBC.UseHeavyAttack ();
            }
        } else {
            if (targetBC.transform.position.x > targetBC.bcEnemy.transform.position.x) {
                targetBC.UseHeavyAttack ();
            }
        }
    }

    void On_DoubleTap (Gesture gesture) {
        // Double taps in the screen-edge bands are ignored. Only a double tap on the character's
        // own click box fires the sonic blast.
        if (isBlocked || !GameManager.isGameStarted || isMouseNearEdge() || isAnalog)
            return;
        
        Vector2 mousePos3D = Camera.main.ScreenToWorldPoint (Input.mousePosition);
        if (gesture.pickedObject == targetBC.clickBox.gameObject) {
            targetBC.UseSkillSonicBlast ();
        }
    }

    void On_TouchStart (Gesture gesture) {
        if (isBlocked || !GameManager.isGameStarted || isAnalog)
            return;
        // Tapping the enemy attacks only within maxDashRange horizontally. Tapping anywhere except
        // the own click box dashes to the touch point. Tapping the own box is handled as focus in
        // On_TouchDown.
        if (gesture.pickedObject == targetBC.bcEnemy.clickBox.gameObject) {
            if (Mathf.Abs (targetBC.transform.position.x - targetBC.bcEnemy.transform.position.x) <= ConfigManager.maxDashRange) {
                DashToClick (true);
            }
        } else if (gesture.pickedObject != targetBC.clickBox.gameObject) {
            DashToClick ();
        }
    }

    /// <summary>
    /// Seconds a touch must be held on the own click box before focus starts.
    /// </summary>
    protected float focusDelay = 0.1f;

    /// <summary>
    /// True inside either side band whose width is screenWidthFingerPercent of the screen. Example:
    /// with 0.1 on a 1000-pixel screen, x &lt; 100 or x &gt; 900.
    /// </summary>
    bool isMouseNearEdge () {
        return Input.mousePosition.x < Screen.width * ConfigManager.screenWidthFingerPercent ||
            Input.mousePosition.x > Screen.width - Screen.width * ConfigManager.screenWidthFingerPercent;
    }

    void On_TouchDown (Gesture gesture) {
        if (isBlocked || !GameManager.isGameStarted || isAnalog)
            return;
        string clipName = targetBC.currentClipName;
        bool cb_idle = BaseCharacter.idleClipNames.In (clipName);
        bool cb_lightHit = BaseCharacter.lightHitClipNames.In (clipName);
        bool cb_dash = BaseCharacter.dashClipNames.In (clipName);

        Vector2 mousePos3D = Camera.main.ScreenToWorldPoint (Input.mousePosition);

        // Holding on the enemy turns on free aim: Update then aims at the mouse world point
        // instead of auto-tracking.
        if (gesture.pickedObject == targetBC.bcEnemy.clickBox.gameObject) {
            isFreeTrackPressed = true;
            isAutoTrack = false;
        } else if (gesture.actionTime >= focusDelay && !isMouseNearEdge() && gesture.pickedObject == targetBC.clickBox.gameObject
            && !targetBC.isUsingFocus && BaseCharacter.idleClipNames.In(clipName)) {
            targetBC.UseSkillFocus ();
        }
    }

    void On_TouchUp (Gesture gesture) {
        if (!GameManager.isGameStarted || isAnalog)
            return;
        // Any touch end clears free tracking. Ending on the own box stops focus; ending on the
        // enemy releases a medium charge that has begun.
        isFreeTrackPressed = false;
        if (gesture.pickedObject == targetBC.clickBox.gameObject) {
            if (targetBC.isUsingFocus) {
                targetBC.StopUsingFocus ();
            }
        } else if (gesture.pickedObject == targetBC.bcEnemy.clickBox.gameObject) {
            if (targetBC.currentMediumChargeTime >= 0) {
                targetBC.ReleaseMedium ();
                isAutoTrack = false;
            }
        }
    }

    // Use this for initialization
    void Start() {
    }

    void Update() {
        if (dashCooldown > 0)
            dashCooldown -= Time.deltaTime;
        // The aim point is the mouse while free-tracking, otherwise the right-pad touch. It is
        // evaluated every frame, even when unused.
        Vector2 mousePos3D = (isFreeTrackPressed ? Camera.main.ScreenToWorldPoint(Input.mousePosition) : 
            Camera.main.ScreenToWorldPoint(actrlRight.currentTouch.position));

        if (!isBlocked && GameManager.isGameStarted) {
            if (leftButtonsDown.Count > 0) {
                if (actrlLeft.isJoystick) {
					// In joystick mode the most recently held left button is applied every frame;
					// in analog mode dashCooldown in DashToClick throttles the repeats.
					int button = leftButtonsDown [leftButtonsDown.Count - 1];
                    string clipName = targetBC.currentClipName;
                    switch (button) {
                        case 1: //dash right
                            DashToClick (false, targetBC.transform.position + Vector3.right * minAnalogDashRange);
                            break;
                        case 2: //change height
                            DashToClick (false, new Vector3(targetBC.transform.position.x, targetBC.heightLevel == 2 ? GameManager.height1 : GameManager.height0));
                            break;
                        case 3: //dash left
                            DashToClick (false, targetBC.transform.position + Vector3.left * minAnalogDashRange);
                            break;
                        case 4: //change height
                            DashToClick (false, new Vector2(targetBC.transform.position.x, targetBC.heightLevel == 0 ? GameManager.height1 : GameManager.height2));
                            break;
                        default:
                            break;
                    }
				}
            }
        }
        // Closes the self double-tap window once analog_selfDoubleTapTime has passed.
        if (analog_timeSinceLastSelfTap >= 0) {
            analog_timeSinceLastSelfTap += Time.deltaTime;
            if (analog_timeSinceLastSelfTap > analog_selfDoubleTapTime) {
                analog_timeSinceLastSelfTap = -1;
            }
        }
        if (isAnalogOffBtnDown || isFreeTrackPressed) {

            // While charging, auto-track aims at the enemy's hitbox centre until the touch drifts
            // past the deadzone. After that, aim follows mousePos3D until the next skill press
            // sets isAutoTrack again.
            if (targetBC.currentMediumChargeTime > 0) {
                if (isAutoTrack) {
                    if (oriAutoTrackMousePos != Vector2.zero &&
                        Vector2.Distance (actrlRight.currentTouch.position, oriAutoTrackMousePos) > autoTrackDeadzone) {
                        isAutoTrack = false;
                    } else {
                        targetBC.targetFirePos = targetBC.bcEnemy.transform.position + (Vector3)targetBC.bcEnemy.hitBox.offset;
                    }
                } else {
                    targetBC.targetFirePos = mousePos3D;
                }
            } else if (targetBC.currentMediumChargeTime <= 0) {
                string clipName = targetBC.currentClipName;
                bool cb_idle = BaseCharacter.idleClipNames.In (clipName);
                bool cb_lightHit = BaseCharacter.lightHitClipNames.In (clipName);
                bool cb_dash = BaseCharacter.dashClipNames.In (clipName);
                if (cb_idle || cb_lightHit || cb_dash) {
                    if (targetBC.tmpSelectedSkillSLot == targetBC.SelectedSkillSlot) { //tmp equals selected = press still on heavy slot
                        if (Mathf.Abs (targetBC.transform.position.x - targetBC.bcEnemy.transform.position.x) <= GameManager.maxCharDistance) {
                            targetBC.StopAllMovements ();
                            targetBC.StartChargingMedium ();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A clickedPos equal to the zero vector is treated as "not given" and replaced by the mouse
    /// world point.
    /// </summary>
    void DashToClick(bool isAttack = false, Vector3 clickedPos = default(Vector3)) {
        // No dash while a medium charge is building or releasing, or while kiblast shots remain.
        if (targetBC.currentMediumChargeTime > 0 || targetBC.isReleasingMedium || targetBC.remainingKiblastShots > 0)
            return;
        if (dashCooldown > 0)
            return;
        // The cooldown starts before the later early returns, so an analog call that then aborts
        // still uses up the cooldown.
        if (isAnalog)
            dashCooldown = ConfigManager.dashCooldown;
        string clipName = targetBC.currentClipName;
        if (clipName == "Attack")
            return;
        if (clickedPos == default(Vector3)) {
            clickedPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }
		// Zones by y: at or below hitZoneLevel0 is zone 0, up to hitZoneLevel1 is zone 1, above
		// that is zone 2. The zone changes only if it differs from the current level and the click
		// is within changeHeightXoffset horizontally. Example: at level 1, a click above
		// hitZoneLevel1 calls ToZone(2) and EnlargeZone2.
		float xOffset = Mathf.Abs (clickedPos.x-targetBC.transform.position.x);
		if (clickedPos.y <= GameManager.hitZoneLevel0 && targetBC.heightLevel != 0 && xOffset <= changeHeightXoffset) {
            targetBC.ToZone (0);
			GameManager.EnlargeZone0 ();
		} else if (clickedPos.y > GameManager.hitZoneLevel0 && clickedPos.y <= GameManager.hitZoneLevel1 && targetBC.heightLevel != 1 && xOffset <= changeHeightXoffset) {
            targetBC.ToZone (1);
            GameManager.EnlargeZone1 ();
		} else if (clickedPos.y > GameManager.hitZoneLevel1 && targetBC.heightLevel != 2 && xOffset <= changeHeightXoffset) {
            targetBC.ToZone (2);
            GameManager.EnlargeZone2 ();
		} else {
            // Tap mode and attacks always dash. An analog move is skipped when its target is
            // within 0.1 horizontally.
            if (!isAnalog || isAttack || Mathf.Abs (clickedPos.x - targetBC.transform.position.x) > 0.1f) { //dont run if target too close to goku             
                Vector3 phrasedClickPos = new Vector3 (clickedPos.x, targetBC.transform.position.y, 0); //y constrained to goku's own y level // default attack point
                bool randomAttackAnim = false;
                // An attack needs its rest time elapsed and an enemy that isn't changing height.
                // The target is clamped to the near hitbox edge. Example: with the character at
                // x=0, the enemy at x=5 and a hitbox width of 2, a click at 5 becomes 4.
                if (isAttack && targetBC.currentAttackRestTime <= 0 && !targetBC.bcEnemy.isChangingHeight) {
                    randomAttackAnim = true;
                    if (
                        targetBC.transform.position.x < phrasedClickPos.x &&
					    phrasedClickPos.x > targetBC.bcEnemy.transform.position.x - targetBC.bcEnemy.hitBox.size.x/2
                    ) { //stop at the near edge of the enemy's hitbox
                        phrasedClickPos.x = targetBC.bcEnemy.transform.position.x - targetBC.bcEnemy.hitBox.size.x/2;
                    } else if (targetBC.transform.position.x > phrasedClickPos.x &&
					           phrasedClickPos.x < targetBC.bcEnemy.transform.position.x + targetBC.bcEnemy.hitBox.size.x/2) { //stop at the near edge of the enemy's hitbox
                        phrasedClickPos.x = targetBC.bcEnemy.transform.position.x + targetBC.bcEnemy.hitBox.size.x/2;
                    }
                } else if (isAttack) { //cannot attack yet, do nothing
                    return;
                }
                targetBC.DashTo (phrasedClickPos, false, randomAttackAnim);
            }
        }
    }
}

/*
 * Runs a lottery reel that spends tickets for a prize and writes the prize to the save data.
 * OnClickType checks the chosen cube type's cost and calls StartRolling, which spends tickets,
 * lays the items out in a row and sets moveSpeed to maxSpeed; a tap calls StopRolling, after which
 * Update decays the speed, Snap picks an item and Update slides itemContainer until that item is
 * centred, then PreStop grants the reward and CompleteStop shows a popup. The flags isRolling,
 * isStopping and isRollingCompleted plus snapIndex gate each phase.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using LitJson;

public class FormLottery : FormBase {
    /// <summary>
    /// Passed to rSpin_cube.maxAVel when a roll starts (1.5 while idle), so it sets the cube's spin
    /// speed.
    /// </summary>
    public const float maxRollTime = 30f;
	public AudioClip acStartRolling;
	public AudioClip acFinishRolling;
	public AudioSource asStartRolling;
	public TweenPosition twnPos_btnCube;
	public Text txtCubes;
	public GameObject lens;
	public TweenScale twnScale_cube;
	public RandomSpin rSpin_cube;
	public TweenAlpha twnAlpha_flash;
	public AvatarHighlight highlight;
	public Transform itemContainer;
	public float itemWidth;
	/// <summary>
	/// Recomputed at every roll start as half of itemWidth.
	/// </summary>
	public float visibleDistance;
	public RectTransform maskRect;
	public Text txtPerDay;
	public Text txtGap;
	public Text txtDesc;
	public Text txtStart;
	/// <summary>
	/// Reel entries; snapIndex indexes this array, and each entry's itemId, heroId and heroLevel
	/// decide the reward in PreStop.
	/// </summary>
	public ListItemLottery[] items;
	/// <summary>
	/// Sprites keyed by reward id, loaded once in OnEnable.
	/// </summary>
	public Dictionary<string, Sprite> icons;
    /// <summary>
    /// Parallel to weights: keys[i] names the reward whose relative weight is weights[i], and the
    /// last slot is always "hero".
    /// </summary>
    public string[] keys;
    public float[] weights;
    /// <summary>
    /// Makes the table and icon setup in OnEnable run once; repeating it would call Dictionary.Add
    /// with keys already present, which throws.
    /// </summary>
    bool inited;
    public bool isRolling;

    // CANVAS GROUP
    public TweenAlpha twnAlpha_form;
    public CanvasGroup cgForm;

    /// <summary>
    /// Speed of the final centring move; reset to minSnapSpeed by Snap and raised by 1200 per
    /// second in Update until it reaches maxSnapSpeed.
    /// </summary>
    float currentSnapSpeed;

    // VAR
    public string heroId;
    /// <summary>
    /// Set to null at each roll start and refilled in StartRolling only for a first roll or cube
    /// type 2.
    /// </summary>
    public List<string> forceHeroPool;
    public string forceHeroId;
    /// <summary>
    /// Level implied by the largest exp among all saved bosses, recomputed at each roll start.
    /// </summary>
    public int highestHeroLevel;

    public bool isStopping;

    /// <summary>
    /// Overwritten at each roll start with half the width of the laid-out row.
    /// </summary>
    public float maxDistance = 500.0f;
    public float maxSpeed = 2000.0f;
    public float moveSpeed = 500.0f;

    /// <summary>
    /// Default only; OnEnable replaces it with the consumableLotteryRate config value before
    /// building weights.
    /// </summary>
    float consumableWeightFactor = 15f;
    const float maxSnapSpeed = 400f;
    public float minSnapSpeed = 200f;
    /// <summary>
    /// -1 means no item has been picked yet, which tells Update to call Snap; CompleteStop sets it
    /// back to -1.
    /// </summary>
    int snapIndex = -1;
    public const float itemGap = 70f;

    public CanvasGroup cgButtons;

    string rewardLabel = string.Empty;
    /// <summary>
    /// -1 when the last reward raised no hero level, otherwise the level granted in PreStop.
    /// </summary>
    public int leveledUp = -1;

    /// <summary>
    /// Starts true so RefreshTickets shows the cube-type buttons before any roll; false from
    /// StartRolling until CompleteStop.
    /// </summary>
    bool isRollingCompleted = true;

    public ListItemCubeType[] cubeTypeButtons;
    /// <summary>
    /// Index into medalsPerRoll and cubeTypeButtons; -1 until a type is clicked, and type 2 targets
    /// heroes not yet awakened.
    /// </summary>
    public int currentCubeType = -1;

    float warningTime = 2f;
    /// <summary>
    /// Seconds left to keep a warning in txtStart; while above zero RefreshTickets won't replace it
    /// with the select prompt.
    /// </summary>
    float currentWarningTime = -1f;

    public void OnFinishClosing() {
        if (cgForm.alpha <= 0) {
            gameObject.SetActive(false);
        }
    }

    protected override void Awake() {
        base.Awake();
        // Setup cube type buttons
        for (int i = 0; i < cubeTypeButtons.Length; i++) {
            // Each button takes its index and the cost at the same position in medalsPerRoll, so
            // button order must match the config array order.
            cubeTypeButtons[i].index = i;
            cubeTypeButtons[i].txtQuantity.text = ConfigManager.CONFIG_Game["lottery"]["medalsPerRoll"][i].ToInt().ToString();
        }
    }

	public override void Open () {
		base.Open ();
        // Fades in from alpha 0; resetting currentWarningTime below drops any held warning so the
        // next RefreshTickets restores the prompt.
        cgForm.alpha = 0f;
        twnAlpha_form.PlayForward();
        cgForm.interactable = true;

        GUIManager.instance.ShowChars(false);
        GUIManager.instance.DisableStartButton();

        lens.SetActive(true);

        twnPos_btnCube.PlayForward();

        currentWarningTime = 0f;
        
        RefreshTickets();

        // Idle cube: slow spin at a fifth of full scale, the same values RefreshTickets applies
        // when idle.
        rSpin_cube.maxAVel = 1.5f;
        twnScale_cube.transform.localScale = Vector3.one * 0.2f;
	}

    /// <summary>
    /// Called every frame from Update as well as after opening, starting and completing a roll. Its
    /// reset runs only when no roll is in progress, neither popup reports isOpened and txtStart
    /// differs from the select prompt, so it disables the start button and re-shows the type
    /// buttons once per change; while a warning is held the text stays, so the branch repeats each
    /// frame until the warning time runs out.
    /// </summary>
    public void RefreshTickets() {
        int currentGolds = ConfigManager.DATA_GAMESAVE["lottery"]["tickets"].ToInt();
        txtCubes.text = currentGolds.ToString();

        // Check game state
        if (isRollingCompleted && !GUIManager.instance.popUpMisc.isOpened && !GUIManager.instance.popUpUnlock.isOpened) {
            rSpin_cube.maxAVel = 1.5f;
            twnScale_cube.transform.localScale = Vector3.one * 0.2f;
            if (isRollingCompleted && txtStart.text != "SELECT CUBE TYPE") {
                if (currentWarningTime <= 0f) {
                    txtStart.text = "SELECT CUBE TYPE";
                }
                txtStart.transform.parent.GetComponent<Button>().interactable = false;
                cgButtons.blocksRaycasts = true;
                for (int i = 0; i < cubeTypeButtons.Length; i++) {
                    cubeTypeButtons[i].Show(true, true);
                }
            }
        }
    }

	public override void Close () {
		// Mirrors Open; OnFinishClosing deactivates the object only once alpha reaches zero.
		base.Close ();
        twnAlpha_form.PlayReverse();
        cgForm.interactable = false;
        twnPos_btnCube.PlayReverse();
        GUIManager.instance.ShowChars(true);
        GUIManager.instance.EnableStartButton();
	}

    void OnEnable() {
        // First enable builds the reward tables and icons; every enable hides all items and the
        // flash and shows the start text.
        if (!inited) {
            consumableWeightFactor = ConfigManager.CONFIG_Game["consumableLotteryRate"].ToFloat();
            
            inited = true;
            icons = new Dictionary<string, Sprite>();
            float totalWeight = 0f;
            // Get both rewards and consumables
            weights = new float[ConfigManager.CONFIG_Game["lottery"]["rewards"].Count + ConfigManager.CONFIG_Equips["consumable"].Count + 1];
            keys = new string[weights.Length];
            int count = 0;
            for (int i = 0; i < ConfigManager.CONFIG_Game["lottery"]["rewards"].Count; i++) {
                weights[i] = ConfigManager.CONFIG_Game["lottery"]["rewards"][i].ToFloat();
                totalWeight += weights[i];
                keys[i] = ConfigManager.CONFIG_Game["lottery"]["rewards"].GetKeyByIndex(i);

                count++;
            }
           
            for (int i = 0; i < ConfigManager.CONFIG_Equips["consumable"].Count; i++) {
                // A consumable's weight is its dropChance times the factor, e.g. dropChance 2 with
                // factor 15 gives 30.
                weights[count] = ConfigManager.CONFIG_Equips["consumable"][i]["dropChance"].ToFloat() * consumableWeightFactor;
                totalWeight += weights[count];
                keys[count] = ConfigManager.CONFIG_Equips["consumable"].GetKeyByIndex(i);
                
                count++;
            }

            // The hero entry weighs a quarter of all the others, making it 20% of the total: with
            // other weights summing to 400 it gets 100, and 100 of 500 is 20%.
            weights[count] = totalWeight * 0.25f;
            keys[count] = "hero";

            // Icon keys across rp, gold, characters and consumables must all differ, since
            // Dictionary.Add throws on a duplicate key.
            icons.Add("rp", Resources.Load<Sprite>("Prefabs/GUI/Shared/rep_icon"));
            icons.Add("gold", Resources.Load<Sprite>("Prefabs/GUI/Shared/GoldBundle"));

            for (int i = 0; i < ConfigManager.CONFIG_CHARACTERS.Count; i++) {
                string k = ConfigManager.CONFIG_CHARACTERS.GetKeyByIndex(i);
                icons.Add(k, Resources.Load<Sprite>("Prefabs/GUI/Avatar/Square/" + k));
            }
            
            for (int i = 0; i < ConfigManager.CONFIG_Equips["consumable"].Count; i++) {
                string k = ConfigManager.CONFIG_Equips["consumable"].GetKeyByIndex(i);
                icons.Add(k, Resources.Load<Sprite>("Prefabs/GUI/Equip/Consumable/" + k));
            }
        }

        // Items start invisible; PreStop later sets their alpha for the result.
        for (int i = 0; i < items.Length; i++) {
            items[i].cg.alpha = 0f;
        }
        twnAlpha_flash.GetComponent<Image>().SetAlpha(0f);

        txtStart.gameObject.SetActive(true);
    }

    protected override void Update() {
        base.Update();        
        // Stopping runs in three stages: decay moveSpeed while above minSnapSpeed, pick an item
        // once, then slide the container until that item is centred.
        if (isStopping) {
            if (moveSpeed > minSnapSpeed) {
                // Lerping toward zero by deltaTime*0.5 each frame is roughly exponential decay at
                // half per second: with the defaults 2000 and 200 it takes about ln(10)/0.5, near
                // 4.6 s, to reach the snap stage.
                moveSpeed = Mathf.Lerp(moveSpeed, 0f, Time.deltaTime * 0.5f);
                rSpin_cube.maxAVel = Mathf.Lerp(rSpin_cube.maxAVel, 0f, Time.deltaTime * 1.28f);
            }
            else {
                if (snapIndex < 0) {
                    Snap();
                }
                else {
                    // The container's target is the item's negated local position, which puts that
                    // item at the container parent's origin.
                    if (Vector3.Distance(-items[snapIndex].transform.localPosition, itemContainer.localPosition) > 1f) {
                        if (currentSnapSpeed < maxSnapSpeed) {
                            // From minSnapSpeed 200 this reaches 400 in about 0.17 s; the check
                            // comes before the add, so the last step may pass 400 slightly.
                            currentSnapSpeed += Time.deltaTime * 1200f;
                        }
                        itemContainer.localPosition = Vector3.MoveTowards(itemContainer.localPosition, -items[snapIndex].transform.localPosition, Time.deltaTime * currentSnapSpeed);
                    }
                    else {
                        // Within 1 unit it lands exactly on the target before the reward sequence
                        // starts.
                        itemContainer.localPosition = -items[snapIndex].transform.localPosition;
                        StartCoroutine(PreStop());
                    }
                }
            }
        }

        if (currentWarningTime > 0f) {
            currentWarningTime -= Time.deltaTime;
        }

        RefreshTickets();
    }

    public void Snap() {
        // Picks the item with the smallest absolute local x. If none lies within 9999 units,
        // snapIndex stays -1 and Update calls Snap again next frame; zeroing moveSpeed keeps
        // Update in the snap stage.
        currentSnapSpeed = minSnapSpeed;
        float min = 9999f;
        int select = -1;
        for (int i = 0; i < items.Length; i++) {
            if (Mathf.Abs(items[i].transform.localPosition.x) < min) {
                min = Mathf.Abs(items[i].transform.localPosition.x);
                select = i;
            }
        }

        snapIndex = select;
        moveSpeed = 0f;

    }

    IEnumerator PreStop() {
        // Enlarges the winner; detaching and reattaching makes it the last child of itemContainer,
        // so it draws above its neighbours.
        items[snapIndex].transform.localScale = Vector3.one * 1.3f;
        items[snapIndex].transform.SetParent(itemContainer.parent);
        items[snapIndex].transform.SetParent(itemContainer);

        leveledUp = -1;
        
        //Determine reward
        switch (items[snapIndex].itemId) {
            case "rp":
                rewardLabel = "50 RP";
                ConfigManager.AddRep(50f);
                break;
            case "gold500":
                rewardLabel = "500 GOLD";
                ConfigManager.AddGold(500f);
                break;
            case "gold1500":
                rewardLabel = "1500 GOLD";
                ConfigManager.AddGold(1500f);
                break;
            default:
                // consumable/hero
                if (ConfigManager.CONFIG_Equips["consumable"].ContainsKey(items[snapIndex].itemId)) {
                    rewardLabel = ConfigManager.CONFIG_Equips["consumable"][items[snapIndex].itemId]["name"].ToString().ToUpper();
                    // The category is the id text before the first underscore, e.g. abc_1 gives
                    // abc, so consumable ids must contain one for Substring to succeed.
                    string catId = items[snapIndex].itemId.Substring(0, items[snapIndex].itemId.IndexOf("_"));
                    ConfigManager.DATA_GAMESAVE["consumable"][catId][items[snapIndex].itemId] = ConfigManager.DATA_GAMESAVE["consumable"][catId][items[snapIndex].itemId].ToInt() + 1;

                    ConfigManager.SaveGame();
                }
                else {
                    // Already unlocked: a roll above the current level sets exp to that level's
                    // threshold from expLevels and records leveledUp; a roll at or below it marks
                    // isLower.
                    if (ConfigManager.DATA_GAMESAVE["bosses"][items[snapIndex].heroId]["unlocked"].ToBool()) {
                        // Hero is already unlocked
                        bool isLower = false;
                        if (items[snapIndex].heroLevel > (int)ConfigManager.GetHeroLevel(items[snapIndex].heroId)) {
                            // use the default exp value
                            ConfigManager.DATA_GAMESAVE["bosses"][items[snapIndex].heroId]["exp"] = (double)ConfigManager.CONFIG_Game["expLevels"][items[snapIndex].heroLevel].ToFloat();
                            ConfigManager.SaveGame();
                            isLower = false;
                            leveledUp = items[snapIndex].heroLevel;
                            heroId = items[snapIndex].heroId;
                            rewardLabel = ConfigManager.CONFIG_CHARACTERS[items[snapIndex].heroId]["name"].ToString().ToUpper();
                        }
                        else {
                            isLower = true;
                        }

                        // An awakened hero with a lower or equal roll gets duplicate exp of dup
                        // times (level + 1), e.g. dup 100 at level 2 gives 300 EXP. A hero not yet
                        // awakened is awakened whatever the level, and that label replaces any
                        // level-up label.
                        if (ConfigManager.DATA_GAMESAVE["bosses"][items[snapIndex].heroId]["isTransUnlocked"].ToBool()) {
                            // can no longer unlock, give exp
                            if (isLower) {
                                float dupExp = ConfigManager.CONFIG_Game["lottery"]["dup"].ToFloat() * (items[snapIndex].heroLevel + 1);
                                ConfigManager.AddExp(items[snapIndex].heroId, dupExp);
                                rewardLabel = (int)dupExp + " EXP\n(DUPLICATION)";
                                ConfigManager.SaveGame();
                            }
                        } else {                       
                            ConfigManager.DATA_GAMESAVE["bosses"][items[snapIndex].heroId]["isTransUnlocked"] = true;
                            ConfigManager.SaveGame();
                            rewardLabel = ConfigManager.CONFIG_CHARACTERS[items[snapIndex].heroId]["name"].ToString().ToUpper() + "\n<color=#00DDFF>>> AWAKEN <<</color>";

                            Singleton<GoogleAnalyticManager>.Instance.ReportEvent(EventCategory.HeroAwakened, "heroId: " + items[snapIndex].heroId);

                            heroId = items[snapIndex].heroId;
                        }
                        
                    }
                    else {
                        // Locked hero: unlocking it and setting heroId makes CompleteStop show the
                        // unlock popup.
                        UnlockHero(items[snapIndex].heroId);
                        heroId = items[snapIndex].heroId;
                        rewardLabel = ConfigManager.CONFIG_CHARACTERS[items[snapIndex].heroId]["name"].ToString().ToUpper();
                    }
                } 
                break;
		}

        // Only the winning item keeps a label.
        items[snapIndex].txtLabel.text = rewardLabel;
        for (int i = 0; i < items.Length; i++) {
            if (i != snapIndex) items[i].txtLabel.text = string.Empty;
        }

        highlight.transform.localScale = Vector3.one * 1.3f;
        highlight.Play();
        
        moveSpeed = 0f;
        // Clearing isStopping before the first yield keeps Update from starting this coroutine
        // again next frame.
        isStopping = false;
        isRolling = false;
        
        // Winner at full alpha, its neighbours at half and the rest hidden; the ends count as
        // neighbours, so with 5 items and snapIndex 0, items 1 and 4 get 0.5.
        for (int i = 0; i < items.Length; i++) {
            items[i].cg.alpha =
                (snapIndex == i)
                ? 1f
                : ((i == 0 && snapIndex == items.Length -1) || (snapIndex == 0 && i == items.Length -1) || (Mathf.Abs(snapIndex - i) == 1))
                ? 0.5f
                : 0f;
        }

        txtStart.gameObject.SetActive(false);

        // Plays the finish clip held by the gift form, then shrinks the cube toward zero between
        // the two 0.75 s waits.
        AudioManager.instance.Play(GUIManager.instance.formGift.acGiftOpenFinish);
        yield return new WaitForSeconds(0.75f);
        twnScale_cube.from = Vector3.zero;
        twnScale_cube.PlayReverse();
        yield return new WaitForSeconds(0.75f);

        CompleteStop();
        yield break;
    }

    public void CompleteStop() {
        // RefreshTickets still waits while either popup reports isOpened before bringing the type
        // buttons back.
        isRollingCompleted = true;
        // A non-empty heroId means this roll unlocked, awakened or levelled a hero, which gets the
        // unlock popup; other rewards get the misc popup.
        if (!string.IsNullOrEmpty(heroId)) {
            GUIManager.instance.popUpUnlock.ShowPopUp("CONGRATULATIONS!", "You have unlocked:\n<color=yellow>" + rewardLabel.ToUpper() + "</color>", OnClosePopUp, true);
            // Add to setup
            int index = new List<string>(ConfigManager.baseHeroIds).IndexOf(heroId);
            GUIManager.instance.popUpUnlock.heroId = heroId;
            GUIManager.instance.popUpUnlock.ShowStars(heroId);

            // Shows only the container at the hero's position in baseHeroIds; an id missing from
            // that list gives -1 and hides all of them.
            for (int i = 0; i < GUIManager.instance.popUpUnlock.heroContainers.Length; i++) {
                GUIManager.instance.popUpUnlock.heroContainers[i].SetActive(i == index);
                if (i == index) {
                    Utils.PlayTweens(GUIManager.instance.popUpUnlock.heroContainers[i].GetComponentsInChildren<UITweener>());
                }
            }
            // Cleared so a later non-hero reward isn't shown as a hero.
            heroId = null;
        }

        else {
            GUIManager.instance.popUpMisc.ShowPopUp("CONGRATULATIONS!", "You have been rewarded:\n<color=yellow>" + rewardLabel.ToUpper() + "</color>", OnClosePopUp, true);
        }

        // Lets the next stop call Snap again.
        snapIndex = -1;
        itemContainer.gameObject.SetActive(false);
        highlight.gameObject.SetActive(false);
        RefreshTickets();
    }

    void OnClosePopUp(bool result) {
        // Restores the start text that PreStop hid.
        txtStart.gameObject.SetActive(true);
    }


    public void UnlockHero(string heroId) {
        ConfigManager.DATA_GAMESAVE["bosses"][heroId]["unlocked"] = true;
        ConfigManager.SaveGame();
        Singleton<GoogleAnalyticManager>.Instance.ReportEvent(EventCategory.HeroUnlocked, "heroId: " + heroId);
    }

    public void StartRolling() {
        // Calls made while a roll is running are ignored.
        if (isRolling) return;

        leveledUp = -1;
        float highestExp = 0f;
        // The highest hero level comes from the exp of the hero with the most.
        for (int i = 0; i < ConfigManager.DATA_GAMESAVE["bosses"].Count; i++) {
            highestExp = Mathf.Max(highestExp, ConfigManager.DATA_GAMESAVE["bosses"][i]["exp"].ToFloat());
        } 
        // Level derived from the largest exp across all saved bosses.
        highestHeroLevel = (int)ConfigManager.GetLevelByExp(highestExp);

        for (int i = 0; i < cubeTypeButtons.Length; i++) {
            cubeTypeButtons[i].Show(false, (i != currentCubeType));
        }

        cgButtons.blocksRaycasts = false;

        asStartRolling = AudioManager.instance.Play(acStartRolling, false, Vector3.zero, 1f, 0f);
        asStartRolling.loop = true;
        int currentTickets = ConfigManager.DATA_GAMESAVE["lottery"]["tickets"].ToInt();
        int medalsNeeded = ConfigManager.CONFIG_Game["lottery"]["medalsPerRoll"][currentCubeType].ToInt();
        // Short on tickets: nothing is spent; OnClickType makes the same check before calling
        // this.
        if (currentTickets < medalsNeeded) {
            return;
        }
        else {
            // consume cube money
            itemContainer.gameObject.SetActive(true);
            itemContainer.localPosition = Vector3.zero;

            // Half the row span of n items with n-1 gaps, e.g. 5 items of width 100 give (5*170 -
            // 70)/2 = 390.
            maxDistance = (((items.Length * (itemWidth + itemGap)) - itemGap)) / 2f;
            visibleDistance = itemWidth / 2f;

            forceHeroPool = null;
            forceHeroId = null;
            int rollCount = ConfigManager.DATA_GAMESAVE["lottery"]["rollsMade"].ToInt();
            // First roll ever: the pool holds heroes still locked.
            if (rollCount == 0) {
                forceHeroPool = new List<string>();
                // Set force hero pool 
                for (int i = 0; i < ConfigManager.DATA_GAMESAVE["bosses"].Count; i++) {
                    if (!ConfigManager.DATA_GAMESAVE["bosses"][i]["unlocked"].ToBool()) {
                        forceHeroPool.Add(ConfigManager.DATA_GAMESAVE["bosses"].GetKeyByIndex(i));
                    }
                }
            }
            // Force awakened hero pool
            if (currentCubeType == 2 )  {
                forceHeroPool = new List<string>();
                // Set force hero pool 
                for (int i = 0; i < ConfigManager.DATA_GAMESAVE["bosses"].Count; i++) {
                    if (!ConfigManager.DATA_GAMESAVE["bosses"][i]["isTransUnlocked"].ToBool()) {
                        forceHeroPool.Add(ConfigManager.DATA_GAMESAVE["bosses"].GetKeyByIndex(i));
                    }
                }
            }
            else if (rollCount == 1) {
                forceHeroId = "Goku";
            }
            
            // Consume cube
            ConfigManager.DATA_GAMESAVE["lottery"]["rollsMade"] = rollCount + 1;
            ConfigManager.DATA_GAMESAVE["lottery"]["tickets"] = currentTickets - medalsNeeded;
            ConfigManager.SaveGame();

            for (int i = 0; i < items.Length; i++) {
                // Item i starts at i*(itemWidth+itemGap) plus maxDistance, so with the numbers
                // above items sit at 390, 560, 730 and so on.
                items[i].transform.localPosition = new Vector3(i * (itemWidth + itemGap) + maxDistance, 0f, 0f);
                items[i].index = i;
                items[i].SetRandomData();
                items[i].transform.localScale = Vector3.one;
            }

            moveSpeed = maxSpeed;
            isRolling = true;
            highlight.gameObject.SetActive(false);
            // The start button now acts as a stop button; OnClickButton then calls StopRolling.
            txtStart.text = "TAP TO STOP";
            txtStart.transform.parent.GetComponent<Button>().interactable = true;

            twnScale_cube.from = Vector3.one * 0.2f;
            twnScale_cube.PlayForward();
            rSpin_cube.maxAVel = maxRollTime;
            rSpin_cube.InitSpin();

            // Keeps RefreshTickets from resetting the UI mid-roll.
            isRollingCompleted = false;

            RefreshTickets();
        }
    }

    public void StopRolling() {
        // Hands control to the stop stages in Update, locks the button, flashes, and fades the
        // looping roll sound while the finish clip plays.
        isStopping = true;
        txtStart.text = "STOPPING...";
        txtStart.transform.parent.GetComponent<Button>().interactable = false;
        twnAlpha_flash.PlayFromStart();

        AudioManager.instance.FadeOut(asStartRolling, 0.1f);
        AudioManager.instance.Play(acFinishRolling);
    }

    public void OnClickButton() {
        // Ignores taps when idle or already stopping.
        if (!isStopping && isRolling) {
            StopRolling();
        }
    }

    public void OnClickType(int index) {
        // Stored before the cost check, so a failed attempt still changes currentCubeType.
        currentCubeType = index;

        int currentTickets = ConfigManager.DATA_GAMESAVE["lottery"]["tickets"].ToInt();
        int medalsNeeded = ConfigManager.CONFIG_Game["lottery"]["medalsPerRoll"][index].ToInt();
        if (currentTickets >= medalsNeeded) {
            if (currentCubeType == 2) {
                // Type 2 needs at least one hero not yet awakened.
                bool canLookForTrans = false;
                for (int i = 0; i < ConfigManager.DATA_GAMESAVE["bosses"].Count; i++) {
                    if (!ConfigManager.DATA_GAMESAVE["bosses"][i]["isTransUnlocked"].ToBool()) {
                        canLookForTrans = true;
                        break;
                    }
                }

                if (canLookForTrans) {
                    StartRolling();
                }
                else {
                    txtStart.text = "<color=#FF9999>ALL HEROES AWAKENED</color>";
                    // Holds the warning for warningTime seconds, 2 by default.
                    currentWarningTime = warningTime;
                }
            }
            else {
                StartRolling();
            }
        }
        else {
            // E.g. 3 tickets against a cost of 5 shows NOT ENOUGH CUBES (3/5).
            txtStart.text = "<color=#FF9999>NOT ENOUGH CUBES (" + currentTickets + "/" + medalsNeeded + ")</color>";
            currentWarningTime = warningTime;
        }
    }
}

/*
 * Drives the in-game menu: the top and bottom bars, the gate that slides over the screen, the
 * start button and the quit, exit and skip-tutorial prompts. Quitting closes the gate.
 * OnCloseGateComplete then starts loading scene 1 with activation held back. Update drains the
 * logo loader in step with load progress and, once it is empty, fades the emblem.
 * OnHideEmblemComplete finally lets the scene activate, so this order must hold. The static
 * instance is set in Awake, and the class works with GameManager, ConfigManager and
 * TutorialManager through their shared static state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DarkTonic.MasterAudio;
using TMPro;
using DG.Tweening;
using UnityEngine.SceneManagement;
using DigitalRuby.SoundManagerNamespace;

public class IngameGUIManager : MonoBehaviour
{
    public GameObject btnResume;
    public CanvasScaler csScreen;

    public GameObject btnAnalog;
    public Text txtBtnAnalog;
    public GameObject btnSkipTut;

    public PopUpMisc popUpMisc;

    public TweenAlpha twnAlpha_pauseMenu;
    public CanvasGroup cg_pauseMenu;
    public UITweener[] twnUIShowStage;
    public GameObject blocker;
    public TweenAlpha twnAlpha_emblem;
    public Image logoLoader;
    /// <summary>
    /// Speed at which the loader fill drains, in fill units per second.
    /// </summary>
    float maxLoadSpeed = 2;
    
    public static IngameGUIManager instance;

    public ParticleSystem[] particles_closeGateSmoke;

    public bool isGateClosed;
    public bool isMenuShown = true;

    public TweenPosition twnPos_TopBar;
    public TweenPosition twnPos_BottomBar;

    TweenPosition twnPos_OpenGate;
    public TweenPosition twnPos_CloseGate;

    public FormSettings formSettings;

    /// <summary>
    /// Set once the emblem fade has started, so Update stops driving the loader and does not replay
    /// the fade.
    /// </summary>
    bool isEmblemPlaying = false;

    AsyncOperation async = null;

    public TweenAlpha twnAlpha_btnStart;
    public TweenColor twnColor_btnStartText;
    public Image imgBtnStartText;
    public Button btnStart;

    public TweenAlpha twnAlpha_btnStartAdd;
    public TweenAlpha twnAlpha_btnStartRing;
    public TweenScale twnScale_btnStartRing;

    void Awake()
    {
        // Last created instance wins; nothing guards against duplicates.
        instance = this;

        ConfigManager.ApplyRefRes();

        // The open tween is built at runtime on the same object as the close tween, moving y from
        // 794 to 2500 in 0.4 s. It is disabled so it does not play on load.
        twnPos_OpenGate = twnPos_CloseGate.gameObject.AddComponent<TweenPosition>();
        twnPos_OpenGate.from = new Vector3(0, 794, 0);
        twnPos_OpenGate.to = new Vector3(0, 2500, 0);
        twnPos_OpenGate.duration = 0.4f;
        twnPos_OpenGate.animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        twnPos_OpenGate.enabled = false;

        for (int i = 0; i < twnUIShowStage.Length; i++)
            twnUIShowStage[i].delay = 0.1f;
    }

    void Start()
    {
        DisableStartButton();
    }

    void Update()
    {
        if (async != null && !isEmblemPlaying)
        {
            float value = async.progress;
            // With allowSceneActivation false, Unity stops reporting progress at 0.9, so anything
            // from 0.89 up counts as fully loaded.
            if (async.progress >= 0.89f)
                value = 1;

            // The fill drains only while the drained amount does not pass the load progress. At
            // progress 0.5, a fill of 0.6 keeps draining, but a fill of 0.49 waits because 0.51
            // exceeds 0.5.
            if (value >= 1 - logoLoader.fillAmount)
            {
                logoLoader.fillAmount -= RealTime.deltaTime * maxLoadSpeed;
            }
            if (logoLoader.fillAmount <= 0)
            {
                twnAlpha_emblem.PlayForward();
                isEmblemPlaying = true;
            }
        }
    }

    /// <summary>
    /// Each branch disables the other tween before playing its own, so two tweens never drive the
    /// gate position at once. Each also restarts from the current local position, so a
    /// half-finished move continues without a jump.
    /// </summary>
    public void ToggleGate(bool isOpened)
    {
        if (formSettings.isOpened)
            formSettings.Close();

        if (isOpened)
        {
            twnPos_CloseGate.enabled = false;
            // prevent jumping 45 offset to left when ingame -> galaxy -> ingame
            twnPos_OpenGate.from = twnPos_OpenGate.transform.localPosition;
            twnPos_OpenGate.ResetToBeginning();
            twnPos_OpenGate.PlayForward();
            isGateClosed = false;
        }
        else
        {
            twnPos_OpenGate.enabled = false;
            twnPos_CloseGate.from = twnPos_CloseGate.transform.localPosition;
            twnPos_CloseGate.ResetToBeginning();
            twnPos_CloseGate.PlayForward();
            isGateClosed = true;

            // Closing the gate also fades the pause menu and makes it ignore clicks and raycasts.
            twnAlpha_pauseMenu.PlayReverse();
            cg_pauseMenu.interactable = false;
            cg_pauseMenu.blocksRaycasts = false;
        }
    }

    /// <summary>
    /// Reversing the bar tweens brings the bars back in; HidePauseMenu plays them forward to move
    /// them out. The skip-tutorial button shows only while GameManager.tutId is set.
    /// </summary>
    public void ShowPauseMenu(bool closeGate = false)
    {
        GameManager.instance.guiContainer.gameObject.SetActive(true);
        isMenuShown = true;

        twnPos_TopBar.PlayReverse();
        twnPos_BottomBar.PlayReverse();
        
        if (closeGate) {
            ToggleGate(false);
        }

        btnSkipTut.SetActive(GameManager.tutId != null);
    }

    public void HidePauseMenu()
    {
        EnableStartButton();
        isMenuShown = false;

        float delay = 0;

        // If settings are open, the bars wait for the settings close animation to finish before
        // sliding out.
        if (formSettings.isOpened)
        {
            formSettings.Close();
            delay = formSettings.twnWidthU_inner.duration;
            StartCoroutine (HideMenu (delay));
        } else {
            ActuallyHideMenu ();
        }


        PlayAnimShowStage(true);
    }

    IEnumerator HideMenu(float delay){
        yield return new WaitForSeconds (delay);
        ActuallyHideMenu ();
    }

    void ActuallyHideMenu(){
        twnPos_TopBar.PlayForward();
        twnPos_BottomBar.PlayForward();

        if (isGateClosed)
            ToggleGate(true);
    }

    /// <summary>
    /// On the Training map, a plain main-menu prompt is shown. Elsewhere a surrender warning
    /// appears, and it names a lost RP amount only when betRep is above 0; for betRep 50 it reads
    /// "will lose 50 RP and".
    /// </summary>
    public void OnClickQuit()
    {
        if (GameManager.mapId == "Training")
            popUpMisc.ShowPopUp("MAIN MENU", "Do you want to go back to main menu?", OnQuitConfirm);
        else
            popUpMisc.ShowPopUp("SURRENDER", "If you leave now, you"
                + (GameManager.instance.betRep > 0 ? " will lose <color=yellow>" + GameManager.instance.betRep + " RP</color> and" : "")
                + " won't get any reward. Do you still want to quit?", OnQuitConfirm);

    }

    void OnQuitConfirm(bool answer)
    {
        if (answer)
        {
            // Only Story games reset winStreak7 on quitting; Quit itself resets winStreakVS for
            // every game type and saves.
            if(GameManager.gameType == GameType.Story){
                ConfigManager.DATA_GAMESAVE["winStreak7"] = 0;
            }
            Quit();
        }
    }
    /// <summary>
    /// A multiplayer room is left first. Closing the gate, showing the blocker and disabling Start
    /// keep further input out while the scene changes.
    /// </summary>
    public void Quit(){
        if (GameManager.isMultiplayer)
        {
            MultiplayerController.Instance.LeaveRoom();
        }
        ToggleGate(false);
        blocker.SetActive(true);
        DisableStartButton();

        ConfigManager.DATA_GAMESAVE["winStreakVS"] = 0;
        ConfigManager.SaveGame();
    }
    public void Exit(){
        Application.Quit();
    }
    public void OnClickExit()
    {
        if (GameManager.mapId == "Training")
            popUpMisc.ShowPopUp("EXIT GAME", "Do you want to exit game?", OnExitConfirm);
        else
            popUpMisc.ShowPopUp("SURRENDER", "If you leave now, you"
                + (GameManager.instance.betRep > 0 ? " will lose <color=yellow>" + GameManager.instance.betRep + " RP</color> and" : "")
                + " won't get any reward. Do you still want to quit?", OnExitConfirm);

    }

    void OnExitConfirm(bool answer)
    {
        if (answer)
            Exit();
    }

    public void OnSwitchCtrl()
    {
        GameManager.instance.charCtrl.isAnalog = !GameManager.instance.charCtrl.isAnalog;
    }

    public void OnCloseGateComplete()
    {
        StartCoroutine(LoadGame());
        GameManager.instance.char0.gameObject.SetActive(false);
        GameManager.instance.char1.gameObject.SetActive(false);
        // Time.timeScale is global and persists across scene loads, so it is reset to 1 here.
        Time.timeScale = 1;

        foreach (ParticleSystem ps in particles_closeGateSmoke)
            ps.Play();
    }

    /// <summary>
    /// The container is deactivated only if the menu is still hidden, so a ShowPauseMenu call made
    /// during the hide animation is not undone.
    /// </summary>
    public void OnHideMenuComplete()
    {
        if (!isMenuShown)
            GameManager.instance.guiContainer.gameObject.SetActive(false);
    }

    IEnumerator LoadGame(){
        // These static flags tell GUIManager in the next scene where the player came from.
        GUIManager.isReturningFromGalaxy = GameManager.gameType == GameType.Galaxy;
        GUIManager.isReturningFromIngame = true;
        async = SceneManager.LoadSceneAsync(1);
        // Holding activation lets the loader and emblem animations finish first;
        // OnHideEmblemComplete releases it.
        async.allowSceneActivation = false;
        yield return async;
    }

    public void OnHideEmblemComplete()
    {
        if (async != null)
        {
            async.allowSceneActivation = true;
        }
    }


    /// <summary>
    /// Showing restarts every tween from its beginning, each with the 0.1 s delay set in Awake.
    /// Hiding reverses each tween from wherever it currently is.
    /// </summary>
    public void PlayAnimShowStage(bool isShown = true)
    {
        for (int i = 0; i < twnUIShowStage.Length; i++)
        {
            if (isShown)
            {
                twnUIShowStage[i].ResetToBeginning();
                twnUIShowStage[i].PlayForward();
            } else
                twnUIShowStage[i].PlayReverse();
        }
    }

    public void EnableStartButton()
    {
        twnAlpha_btnStart.PlayForward();
        twnColor_btnStartText.PlayForward();
        btnStart.interactable = true;
    }

    public void DisableStartButton()
    {
        twnAlpha_btnStart.PlayReverse();
        twnColor_btnStartText.PlayReverse();
        btnStart.interactable = false;
    }

    public void PlayBtnStartRing()
    {
        twnAlpha_btnStartRing.PlayFromStart();
        twnAlpha_btnStartAdd.PlayFromStart();
    }

    public void OnClickButtonStart()
    {
        PlayBtnStartRing();

        GameManager.instance.ShowPauseMenu();
    }


    public void OnClickSkipTut()
    {

        popUpMisc.ShowPopUp("SKIP TUTORIAL", "It's <color=yellow>highly recommended</color> that you go through the whole tutorial if you have not already. Do you still want to skip?"
            , OnAnswerSkipTut);

    }

    /// <summary>
    /// On confirmation, the skip is reported to analytics, the skippedTutorial save flag is set and
    /// the current tutorial is finished. The control selector and dialog are then closed, the wait
    /// for a control choice is cleared, and the skip button is hidden. In training, the auto button
    /// is shown.
    /// </summary>
    void OnAnswerSkipTut(bool answer)
    {
        if (answer)
        {
            Singleton<GoogleAnalyticManager>.Instance.ReportEvent(EventCategory.TutorialSkipped, "currentTut: " + TutorialManager.instance.currentTutId);
            ConfigManager.DATA_GAMESAVE["skippedTutorial"] = true;

            TutorialManager.FinishTutorial(TutorialManager.instance.currentTutId);

            TutorialManager.instance.twnControlSelector.PlayReverse();
            GameManager.instance.isWaitingSelectControl = false;
            GameManager.instance.charCtrl.isAnalog = GameManager.instance.charCtrl.isAnalog;

            GameManager.instance.dialogBox.HideDialog();

            btnSkipTut.SetActive(false);

            if (GameManager.instance.isTraining)
                GameManager.instance.btnAuto.SetActive(true);
        }
    }

    /// <summary>
    /// The debug buttons hand straight off to the matching ConfigManager helpers.
    /// </summary>
    public void OnClickDebugUnlockHeroes()
    {
        ConfigManager.DebugUnlockHeroes();
    }
    public void OnClickDebugUnlockStarSystems()
    {
        ConfigManager.DebugUnlockStarSystems();
    }
    public void OnClickDebugUnlockHeroSlots()
    {
        ConfigManager.DebugUnlockHeroSlots();
    }
    public void OnClickDebugSetHeroesMaxLevel()
    {
        ConfigManager.DebugSetHeroesMaxLevel();
    }
    public void OnClickDebugAddHeroesExp()
    {
        ConfigManager.DebugAddHeroesExp();
    }
    public void OnClickDebugAddResources()
    {
        ConfigManager.DebugAddResources();
    }
    public void OnClickDebugResetAll()
    {
        ConfigManager.ResetAll();
    }
}

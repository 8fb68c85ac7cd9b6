/*
 * Builds the fight scene in code: a camera plus a GameManager whose named children stand in for
 * everything the fight's scripts reference. The static constructor registers per-field Wire rules
 * first. Build then creates the children, passes each main component to Wire.Fill, and only
 * afterwards reparents, positions and hides the pieces Fill produced. WireUi runs last and
 * attaches buttons, toggles, dropdowns and tween-finished callbacks to handlers on GameManager,
 * IngameGUIManager, ScoreBoard, PauseMenu and TutorialManager. Most objects start disabled, and
 * the game turns them on during play.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host {
	/// <summary>
	/// Scene 2, the fight: GameManager with every object it and the scene's other scripts reference,
	/// as blank placeholders (Wire fills the rest), and the buttons, toggles and tween callbacks
	/// wired to their handlers as the scene would be.
	/// </summary>
	public static class FightScene {
		/// <summary>
		/// Runs once, before Build is first called, so every rule is registered before any
		/// Wire.Fill in Build reads it. Each key is the component type and the field name, joined
		/// by a dot. The n= counts match the fixed indexes used later: skillSlots is indexed 0..2
		/// in WireUi, and the pads' imgHighlights 0..4 in Build.
		/// </summary>
		static FightScene() {
			// components the scripts look up beside a wired one
			foreach (string f in new[] { "imgFight", "txtWarmUpTime", "imgClickTarget", "txtCombo" })
				Wire.Rule("GameManager." + f, "+TweenAlpha,TweenScale");
			Wire.Rule("GameManager.txtWin", "+Outline");
			Wire.Rule("GameManager.twnPos_txtWin", "@txtWin");
			Wire.Rule("GameManager.twnScale_txtWin", "@txtWin");
			Wire.Rule("GameManager.twnAlpha_txtWin", "@txtWin");
			Wire.Rule("GameManager.twnScale_combo", "@txtCombo");
			Wire.Rule("GameManager.twnAlpha_combo", "@txtCombo");
			Wire.Rule("GameManager.twnAlpha_resume", "+CanvasGroup");
			Wire.Rule("GameManager.twnWU_resume", "@twnAlpha_resume");
			Wire.Rule("GameManager.twnAlpha_Dim", "+Image");
			Wire.Rule("GameManager.twnTight0", "+Text");
			Wire.Rule("GameManager.twnTight1", "@twnTight0");
			Wire.Rule("GameManager.twnTight2", "@twnTight0 +Text");
			Wire.Rule("GameManager.skillSlots", "n=3");
			Wire.Rule("GameManager.skillSlotIcons", "n=3");
			Wire.Rule("GameManager.skillSlotTexts", "n=3");
			Wire.Rule("GameManager.skillSlotProgs", "n=3");
			Wire.Rule("GameManager.twnAlpha_skillSlot_Highlights", "n=3");
			Wire.Rule("GameManager.projectiles", "-");
			Wire.Rule("GameManager.mpEnemyChar", "-");
			Wire.Rule("ScoreBoard.txtWin", "+Outline,TweenScale");
			Wire.Rule("ScoreBoard.bg", "+TweenAlpha");
			Wire.Rule("ScoreBoard.cg_emblem", "+AutoAudio,AudioSource");
			Wire.Rule("ScoreBoard.stars", "n=3");
			Wire.Rule("ListItemScoreboard.txtValue", "+Outline");
			Wire.Rule("ListItemScoreboard.txtAdd", "+TweenAlpha");
			Wire.Rule("TutorialManager.twnControlSelector", "+CanvasGroup");
			Wire.Rule("TutorialManager.imgMain", "+TweenAlpha,TweenScale");
			Wire.Rule("HandTarget.twnAlpha_text", "+Text");
			Wire.Rule("HandTarget.twnColor_target", "+Image");
			Wire.Rule("HandTarget.twnScale_target", "@twnColor_target");
			foreach (string f in new[] { "twnL1", "twnL2", "twnL3", "twnT1", "twnT2", "twnT3" })
				Wire.Rule("PowerMult." + f, "+Image");
			Wire.Rule("CharHud.scoreMarks", "n=2");
			Wire.Rule("CharHud.scoreMarksBG", "n=2");
			Wire.Rule("CharHud.effectUltiReady", "+TweenScale");
			Wire.Rule("CharHud.imgShieldCD", "+TweenScale");
			Wire.Rule("CharHud.imgDashCD", "+TweenScale");
			Wire.Rule("IngameGUIManager.particles_closeGateSmoke", "n=1");
			Wire.Rule("IngameGUIManager.twnUIShowStage", "n=1");
			Wire.Rule("AnalogControl.imgHighlights", "n=5");
			Wire.Rule("AnalogControl.imgGlows", "n=5");
			Wire.Rule("AnalogControl.cooldowns", "n=5");
			Wire.Rule("BombTarget.srs", "n=2");
			Wire.Rule("BombTarget.twnDropDelayAlpha", "n=2");
			Wire.Rule("BombTarget.twnDropDelayPos", "n=2");
		}

		public static void Build() {
			// TweenOrthoSize is disabled as soon as it exists. The camera's zoom tween stays idle
			// until GameManager, which holds it as twnOSize_MainCam, turns it on.
			GameObject camGo = new GameObject("Main Camera", typeof(Camera), typeof(TweenOrthoSize));
			camGo.tag = "MainCamera";
			camGo.transform.position = new Vector3(0, 0, -10);
			camGo.GetComponent<TweenOrthoSize>().enabled = false;

			GameManager gm = new GameObject("GameManager").AddComponent<GameManager>();
			Transform root = gm.transform;
			gm.twnOSize_MainCam = camGo.GetComponent<TweenOrthoSize>();
			gm.stageContainer = Wire.Child(root, "stageContainer").transform;
			gm.canvasGUI = Wire.Child<Canvas>(root, "canvasGUI");
			gm.canvasHUD = Wire.Child<Canvas>(root, "canvasHUD");
			gm.guiContainer = gm.canvasGUI.gameObject;
			gm.scoreBoard = Wire.Child<ScoreBoard>(root, "ScoreBoard");
			// Each scoreboard stat row is a ListItemScoreboard item, covered by the txtValue and
			// txtAdd rules registered above.
			gm.scoreBoard.listStats = Wire.List(gm.scoreBoard.transform, "listStats", "item", typeof(ListItemScoreboard));
			gm.charHudLeft = Wire.Child<CharHud>(root, "charHudLeft");
			gm.charHudRight = Wire.Child<CharHud>(root, "charHudRight");
			foreach (CharHud hud in new[] { gm.charHudLeft, gm.charHudRight }) {
				hud.listBoosters = Wire.List(hud.transform, "listBoosters", "item", typeof(ListItem));
				// a galaxy booster's row ({id, icon}) has no label or value to show
				ListItem row = hud.listBoosters.itemPrefab.GetComponent<ListItem>();
				row.txtLabel = row.txtValue = null;
			}
			gm.charCtrl = Wire.Child<CharController>(root, "CharController");
			gm.aiCtrl = Wire.Child<AIController>(root, "AIController");
			gm.aiCtrl2 = Wire.Child<AIController>(root, "AIController2");
			foreach (AIController ai in new[] { gm.aiCtrl, gm.aiCtrl2 }) {
				// the boxes the AI watches for incoming attacks, one per height level
				ai.tAiCol = Wire.Child(ai.transform, "tAiCol").transform;
				// Each AI gets one trigger collider per entry of GameManager.heights, placed at
				// that height inside tAiCol. With three heights {a, b, c}, the colliders are
				// aiCol0..aiCol2 at local y a, b and c.
				ai.aiCols = new BoxCollider2D[GameManager.heights.Length];
				for (int i = 0; i < ai.aiCols.Length; i++) {
					ai.aiCols[i] = Wire.Child<BoxCollider2D>(ai.tAiCol, "aiCol" + i);
					ai.aiCols[i].gameObject.layer = LayerMask.NameToLayer("AI Collider");
					ai.aiCols[i].isTrigger = true;
					ai.aiCols[i].transform.localPosition = new Vector3(0, GameManager.heights[i], 0);
				}
			}
			gm.tutMan = Wire.Child<TutorialManager>(root, "TutorialManager");
			// The TweenAlpha is added disabled, so the tutorial does not fade by itself. The
			// tutorial object is also deactivated near the end of Build.
			gm.tutMan.gameObject.AddComponent<TweenAlpha>().enabled = false;
			gm.tutMan.lstChecklist = Wire.List(gm.tutMan.transform, "lstChecklist", "item", typeof(ListItem_Check));
			// camDim is a child of the GameManager root, not of the camera. CameraFollow only
			// holds a reference to its TweenAlpha, which is disabled on the next line.
			camGo.AddComponent<CameraFollow>().twnAlpha_camDim = Wire.Child<TweenAlpha>(root, "camDim");
			camGo.GetComponent<CameraFollow>().twnAlpha_camDim.enabled = false;

			IngameGUIManager igm = Wire.Child<IngameGUIManager>(root, "IngameGUIManager");
			igm.popUpMisc = PopUp(igm.transform);
			igm.formSettings = Wire.Child<FormSettings>(igm.transform, "formSettings");
			igm.formSettings.gameObject.SetActive(false);
			// The pause menu fades in over the fight; its settings form holds the settings toggles.
			gm.pauseMenu = Wire.Child(igm.transform, "pauseMenu", typeof(CanvasGroup), typeof(TweenAlpha));
			igm.cg_pauseMenu = gm.pauseMenu.GetComponent<CanvasGroup>();
			igm.twnAlpha_pauseMenu = gm.pauseMenu.GetComponent<TweenAlpha>();
			// PauseMenu sits on the settings form, so the settings toggles that WireUi attaches
			// are PauseMenu fields.
			PauseMenu pm = igm.formSettings.gameObject.AddComponent<PauseMenu>();
			igm.twnAlpha_pauseMenu.enabled = false;
			igm.cg_pauseMenu.alpha = 0; // hidden until the fight is paused
			// With interactable and blocksRaycasts off, the invisible menu cannot catch clicks
			// meant for the fight underneath.
			igm.cg_pauseMenu.interactable = igm.cg_pauseMenu.blocksRaycasts = false;
			Wire.Fill(new GameObject("AudioManager").AddComponent<AudioManager>());

			// This Fill must come before everything below. btnResume, btnSkipTut, txtEmblemLevel,
			// actrlLeft/Right, blocker, aiDebugger, mpCharCtrl and dialogBox are not assigned by
			// Build itself, so they only exist once these calls have run.
			foreach (Component c in new Component[] { gm, igm, pm, igm.formSettings, camGo.GetComponent<CameraFollow>(), gm.scoreBoard,
				gm.charHudLeft, gm.charHudRight, gm.charCtrl, gm.aiCtrl, gm.aiCtrl2, gm.tutMan })
				Wire.Fill(c);

			// The pause menu holds resume and skip; the scoreboard's emblem level sits on its own badge; the
			// pads are in the analog controls; the blocker covers the fight's menus (drawn last), off until quitting.
			igm.btnResume.transform.SetParent(gm.pauseMenu.transform, false);
			igm.btnSkipTut.transform.SetParent(gm.pauseMenu.transform, false);
			// The emblem level text moves under a new emblemLevel child of cg_emblem.
			gm.scoreBoard.txtEmblemLevel.transform.SetParent(Wire.Child(gm.scoreBoard.cg_emblem.transform, "emblemLevel").transform, false);
			gm.charCtrl.actrlLeft.transform.SetParent(gm.charCtrl.analogContainer.transform, false);
			gm.charCtrl.actrlRight.transform.SetParent(gm.charCtrl.analogContainer.transform, false);
			RectTransform blocker = (RectTransform)igm.blocker.transform;
			blocker.gameObject.AddComponent<Image>();
			// Anchors 0 and 1 stretch the blocker over the whole IngameGUIManager rect. Its
			// sibling index of childCount places it after every sibling.
			blocker.anchorMin = Vector2.zero;
			blocker.anchorMax = Vector2.one;
			blocker.SetSiblingIndex(igm.transform.childCount);
			blocker.gameObject.SetActive(false);
			gm.aiDebugger.gameObject.SetActive(false);

			// The pads' buttons: 0 at the centre, 1 right, 2 down, 3 left, 4 up (screen pixels).
			Vector2[] offsets = { Vector2.zero, Vector2.right, Vector2.down, Vector2.left, Vector2.up };
			// Worked example: the left pad's centre is at (200, 150) and its up button at (200,
			// 250). On a screen 1920 pixels wide, the right pad's centre is at (1720, 150) and its
			// right button at (1820, 150). Screen.width is read once, at build time.
			for (int i = 0; i < 5; i++) {
				gm.charCtrl.actrlLeft.imgHighlights[i].transform.position = new Vector2(200, 150) + offsets[i] * 100;
				gm.charCtrl.actrlRight.imgHighlights[i].transform.position = new Vector2(Screen.width - 200, 150) + offsets[i] * 100;
			}

			// Off until StartGame hands them their fighters.
			gm.charCtrl.enabled = false;
			// The AI controllers are deactivated as whole objects, which also deactivates their
			// aiCol triggers. For charCtrl and mpCharCtrl, only the component is disabled.
			gm.aiCtrl.gameObject.SetActive(false);
			gm.aiCtrl2.gameObject.SetActive(false);
			gm.mpCharCtrl.enabled = false;

			// The dialog box and the tutorial's pieces.
			Button dialogButton = gm.dialogBox.gameObject.AddComponent<Button>();
			dialogButton.onClick.AddListener(gm.dialogBox.OnClick);
			gm.scoreBoard.gameObject.SetActive(true);
			gm.tutMan.gameObject.SetActive(false);

			// WireUi uses fields that Fill created, so it comes last.
			WireUi(gm, igm, pm);
		}

		/// <summary>
		/// Creates the misc yes/no message under parent and fills it, so btnYes and btnNo exist
		/// before their listeners are added. Returns it deactivated.
		/// </summary>
		static PopUpMisc PopUp(Transform parent) {
			PopUpMisc p = Wire.Message<PopUpMisc>(parent, "popUpMisc");
			Wire.Fill(p);
			p.btnYes.onClick.AddListener(p.OnClickYes);
			p.btnNo.onClick.AddListener(p.OnClickNo);
			p.gameObject.SetActive(false);
			return p;
		}



		/// <summary>
		/// Attaches UI events to their handlers. The only objects it creates are the controls made
		/// by its own Wire.Child calls, and it depends on Build having filled every field it reads.
		/// </summary>
		static void WireUi(GameManager gm, IngameGUIManager igm, PauseMenu pm) {
			ScoreBoard sb = gm.scoreBoard;
			Transform root = gm.transform;
			// These listeners ignore the off event. When the toggle group below switches one slot
			// off as another turns on, only the newly chosen slot's handler runs.
			gm.skillSlots[0].onValueChanged.AddListener(on => { if (on) gm.OnClickSkillSlot0(); });
			gm.skillSlots[1].onValueChanged.AddListener(on => { if (on) gm.OnClickSkillSlot1(); });
			gm.skillSlots[2].onValueChanged.AddListener(on => { if (on) gm.OnClickSkillSlot2(); });
			ToggleGroup slots = gm.cg_skillSlots.gameObject.AddComponent<ToggleGroup>();
			// All three slot toggles move under cg_skillSlots and join one ToggleGroup, so only
			// one can be on at a time.
			foreach (Toggle t in gm.skillSlots) { t.transform.SetParent(gm.cg_skillSlots.transform, false); t.group = slots; }
			Wire.ToggleOn(gm.btnAuto, gm.OnAutoClicked);
			// isOn is copied from isAuto2 before ToggleOn attaches OnAuto2Clicked, so the starting
			// state is shown without calling the handler.
			gm.btnAuto2.AddComponent<Toggle>().isOn = gm.isAuto2;
			Wire.ToggleOn(gm.btnAuto2, gm.OnAuto2Clicked);
			Wire.ButtonOn(Wire.Child(root, "btnPause"), gm.OnPauseClicked);
			// Resume hides the pause menu and holds the fight for the resume countdown, which ends the pause.
			Wire.ButtonOn(igm.btnResume, () => { gm.ShowPauseMenu(false); gm.Pause(true); gm.StartResuming(); });
			Wire.ButtonOn(igm.btnStart.gameObject, igm.OnClickButtonStart);
			Wire.ButtonOn(igm.btnAnalog, igm.OnSwitchCtrl);
			Wire.ButtonOn(igm.btnSkipTut, igm.OnClickSkipTut);
			Transform pause = gm.pauseMenu.transform;
			// Quit, exit and settings are created inside pauseMenu, so its CanvasGroup's alpha and
			// raycast settings apply to them too.
			Wire.ButtonOn(Wire.Child(pause, "btnQuit"), igm.OnClickQuit);
			Wire.ButtonOn(Wire.Child(pause, "btnExit"), igm.OnClickExit);
			Wire.ButtonOn(Wire.Child(pause, "btnSettings"), igm.formSettings.Open);
			Wire.ButtonOn(Wire.Child(igm.formSettings.transform, "btnClose"), igm.formSettings.Close);
			Wire.ButtonOn(sb.btnContinue.gameObject, gm.OnClickContinue);
			// Restart and quit share CloseScoreBoard and differ only in its flag: false for
			// restart, true for quit.
			Wire.ButtonOn(sb.btnRestart.gameObject, () => gm.CloseScoreBoard(false));
			Wire.ButtonOn(sb.btnQuit.gameObject, () => gm.CloseScoreBoard(true));
			Wire.ButtonOn(sb.btnUpgradeContainer, sb.OnClickUpgrade);
			Wire.ToggleOn(pm.tLightshaft.gameObject, gm.OnChange_SettingLightshaft);
			Wire.ToggleOn(pm.tDistortion.gameObject, gm.OnChange_SettingDistortion);
			Wire.ToggleOn(pm.tLockfps.gameObject, gm.OnChange_SettingLockfps);
			Wire.ToggleOn(pm.tGrass.gameObject, gm.OnChange_SettingGrass);
			Wire.ToggleOn(pm.tLeaf.gameObject, gm.OnChange_SettingLeaf);
			Toggle background = Wire.Child<Toggle>(pm.transform, "tBackground"), foreground = Wire.Child<Toggle>(pm.transform, "tForeground");
			background.isOn = foreground.isOn = true; // the map's background and foreground start shown
			// The listeners are added after isOn is set, so the starting true values call neither
			// handler.
			background.onValueChanged.AddListener(gm.OnChange_SettingBackground);
			foreground.onValueChanged.AddListener(gm.OnChange_SettingForeground);

			// the tutorial's control selector
			GameObject selector = gm.tutMan.twnControlSelector.gameObject;
			// Tap passes false and analog passes true to OnSelectControl.
			Wire.ButtonOn(Wire.Child(selector.transform, "btnTap"), () => gm.tutMan.OnSelectControl(false));
			Wire.ButtonOn(Wire.Child(selector.transform, "btnAnalog"), () => gm.tutMan.OnSelectControl(true));
			Wire.OnFinished(gm.tutMan.twnControlSelector, gm.tutMan.OnControlSelectorFadedOut);

			// debug tools
			Transform dbg = gm.debugContainer.transform;
			Wire.ButtonOn(Wire.Child(dbg, "btnDebug"), gm.OnDebugClicked);
			Wire.ButtonOn(Wire.Child(dbg, "btnEnv"), gm.OnEnvClicked);
			Wire.ButtonOn(Wire.Child(dbg, "btnChars"), gm.DebugToggleCharacters);
			Wire.ButtonOn(Wire.Child(dbg, "btnSlowMo"), gm.DebugSlowMo);
			Wire.ButtonOn(Wire.Child(dbg, "btnUnlockAll"), gm.OnDebugUnlockAll);
			Wire.ToggleOn(Wire.Child(dbg, "tRegen"), gm.OnClickDebugToggleRegen);
			Wire.ButtonOn(Wire.Child(dbg, "btnUnlockHeroes"), igm.OnClickDebugUnlockHeroes);
			Wire.ButtonOn(Wire.Child(dbg, "btnUnlockStarSystems"), igm.OnClickDebugUnlockStarSystems);
			Wire.ButtonOn(Wire.Child(dbg, "btnUnlockHeroSlots"), igm.OnClickDebugUnlockHeroSlots);
			Wire.ButtonOn(Wire.Child(dbg, "btnHeroesMaxLevel"), igm.OnClickDebugSetHeroesMaxLevel);
			Wire.ButtonOn(Wire.Child(dbg, "btnAddHeroesExp"), igm.OnClickDebugAddHeroesExp);
			Wire.ButtonOn(Wire.Child(dbg, "btnAddResources"), igm.OnClickDebugAddResources);
			Wire.ButtonOn(Wire.Child(dbg, "btnResetAll"), igm.OnClickDebugResetAll);
			// Each dropdown handler receives the chosen option's index. ddMap, ddAI and ddEnemy
			// come from Fill, while ddHero is created here under debugContainer.
			gm.ddMap.onValueChanged.AddListener(gm.OnDebugSelectMap);
			gm.ddAI.onValueChanged.AddListener(gm.OnDebugSelectAI);
			gm.ddEnemy.onValueChanged.AddListener(gm.OnDebugSelectEnemy);
			Wire.Child<Dropdown>(dbg, "ddHero").onValueChanged.AddListener(gm.OnDebugSelectHero);

			// tween callbacks
			Wire.OnFinished(gm.twnAlpha_txtWin, gm.OnShowTxtWinFinish);
			Wire.OnFinished(gm.imgClickTarget.GetComponent<TweenAlpha>(), gm.OnFinish_twnAlpha_imgClickTarget);
			Wire.OnFinished(gm.imgFight.GetComponent<TweenAlpha>(), gm.OnWarmUpComplete);
			Wire.OnFinished(gm.twnWU_resume, gm.OnFinishResume);
			Wire.OnFinished(gm.twnAlpha_resume, gm.OnFinishHideResume);
			Wire.OnFinished(sb.twnWU_container, sb.OnTwnWUFinished);
			Wire.OnFinished(sb.twnScale_showEmblem, sb.OnShowEmblem);
			Wire.OnFinished(igm.twnPos_CloseGate, igm.OnCloseGateComplete);
			Wire.OnFinished(igm.twnPos_TopBar, igm.OnHideMenuComplete);
			Wire.OnFinished(igm.twnAlpha_emblem, igm.OnHideEmblemComplete);
		}
	}
}

/*
 * Builds the menu scene in code: a camera, an AudioManager and a GUIManager whose children stand
 * in for every form, pop-up and button the menu's scripts use. Helper methods each create one form
 * from a named child, set its tweens and lists, and attach its buttons. Galaxy also lays out every
 * planet's node map from the galaxy config and sizes the team and equip slots from the save data.
 * Build then fills GUIManager and every form through Wire.Fill, wires the buttons that only exist
 * after filling, and deactivates all forms and pop-ups. Config and save data must be loaded before
 * the class is first touched.
 */
using System;
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host {
	/// <summary>
	/// Scene 1, the menu: GUIManager with its forms and pop-ups as blank placeholders (Wire fills the
	/// rest), the menu's buttons opening them, and each form's and pop-up's buttons and tween
	/// callbacks wired to their handlers as the scene would be. Forms and pop-ups start hidden.
	/// </summary>
	public static class MenuScene {
		/// <summary>
		/// Runs before Build or RegisterPrefabs first executes. The PopUpUnlock.heroContainers
		/// count is read from ConfigManager.baseHeroIds at that moment, so the hero ids must
		/// already be loaded.
		/// </summary>
		static MenuScene() {
			Wire.Rule("AudioManager.acUpgrades", "n=3");
			Wire.Rule("GUIManager.txtLevelUp", "+TweenAlpha");
			Wire.Rule("FormLottery.asStartRolling", "-");
			Wire.Rule("FormLottery.twnAlpha_flash", "+Image");
			Wire.Rule("FormGold.lastForm", "-");
			Wire.Rule("PopUpGold.item", "-");
			Wire.Rule("PopUpDiamond.item", "-");
			Wire.Rule("ListItemGold.txtLabel", "-");
			Wire.Rule("ListItemGold.txtValue", "-");
			Wire.Rule("ListItemUpgrade.twnAlpha_levels", "n=10 +Image");
			Wire.Rule("ListItemUpgrade.btnUpgrade", "+Image");
			Wire.Rule("PopUpEquip.twnColor_gold", "@txtGold");
			Wire.Rule("PopUpEnergy.twnColor_gold", "@txtDiamond");
			Wire.Rule("PopUpUpgrade.twnColor_gold", "+Text");
			Wire.Rule("PopUpUnlock.heroContainers", "n=" + ConfigManager.baseHeroIds.Length + " +TweenScale");
			Wire.Rule("PopUpUnlock.stars", "n=6");
			// the galaxy: its map nodes, the pre-fight pop-up, the team screen
			foreach (string f in new[] { "xMark", "starList", "currentPathLink", "imgCore", "imgAvatar", "imgAvatarBorder" })
				Wire.Rule("GalaxyEnemyNode." + f, "-");
			Wire.Rule("FormGalaxy.planetData", "-");
			Wire.Rule("PopUpPreFight.heroButtons", "n=3 +Image,Button");
			Wire.Rule("PreFightHeroButton.iconGlow", "+TweenScale");
			Wire.Rule("PopUpTeam.tabs", "n=2");
			Wire.Rule("StarList.stars", "n=5");
		}

		/// <summary>The gift box's clips: idle, and charging, whose end pops the lid (OnOpenTop).</summary>
		static RuntimeAnimatorController giftBox;

		/// <summary>
		/// Built on the first call and cached in giftBox, so all eight gift boxes share one
		/// controller.
		/// </summary>
		static RuntimeAnimatorController GiftBoxController() {
			if (giftBox != null) return giftBox;
			giftBox = new RuntimeAnimatorController { name = "GiftBox", defaultState = "Idle" };
			giftBox.AddState("Idle", 1f, true);
			giftBox.AddState("StartCharging", 1f).AddEvent(1f, "OnOpenTop");
			return giftBox;
		}

		public static void Build() {
			// The hero the menu shows and upgrades. The missing hero picker would set it; until one
			// is chosen, it is the team's first hero.
			if (string.IsNullOrEmpty(ConfigManager.charId)) ConfigManager.charId = ConfigManager.DATA_GAMESAVE["teamHeroes"][0].ToString();

			GameObject camGo = new GameObject("Main Camera", typeof(Camera), typeof(TweenPosition), typeof(TweenOrthoSize));
			camGo.tag = "MainCamera";
			camGo.transform.position = new Vector3(0, 0, -10);
			// Both camera tweens are disabled, so they stay idle until GUIManager, which holds
			// them as twnPos_cam and twnOSize_cam, turns them on.
			camGo.GetComponent<TweenPosition>().enabled = false;
			camGo.GetComponent<TweenOrthoSize>().enabled = false;
			Wire.Fill(new GameObject("AudioManager").AddComponent<AudioManager>());

			GUIManager gm = new GameObject("GUIManager").AddComponent<GUIManager>();
			Transform root = gm.transform;
			gm.twnPos_cam = camGo.GetComponent<TweenPosition>();
			gm.twnOSize_cam = camGo.GetComponent<TweenOrthoSize>();
			// The four gold labels are created in the name list's order: txtGold at 0 through
			// txtGoldShop at 3. txtGold is then the same Text as txtGolds[0], not a fifth label.
			gm.txtGolds = new Text[4];
			for (int i = 0; i < gm.txtGolds.Length; i++) gm.txtGolds[i] = Wire.Child<Text>(root, new[] { "txtGold", "txtGoldStats", "txtGoldEquip", "txtGoldShop" }[i]);
			gm.txtGold = gm.txtGolds[0];
			gm.btnStart = Wire.Child<Button>(root, "btnStart");
			gm.imgBtnStartText = Wire.Child<Image>(gm.btnStart.transform, "imgBtnStartText");
			gm.colorMaxStat = Color.yellow;
			gm.colorUpgradeMax = new Color(1f, 0.8f, 0f);
			gm.colorUpgradeNormal = new Color(0f, 0.87f, 1f);
			gm.sTooltip = Wire.Child<SimpleTooltip>(root, "sTooltip");

			// Each helper returns a form that is built and has its own buttons wired, but is not
			// yet filled. Filling and hiding happen together further down. formGold and
			// formDiamond come from the same Shop helper under different child names.
			gm.formLottery = Lottery(root);
			gm.formGift = Gift(root);
			gm.formGold = Shop(root, "formGold");
			gm.formDiamond = Shop(root, "formDiamond");
			gm.formStats = Stats(root);
			gm.formEquip = Equip(root);
			gm.formGalaxy = Galaxy(root);
			gm.formSettings = Wire.Child<FormSettings>(root, "formSettings");
			// ToggleOn's result is kept, so GUIManager holds the BGM, SFX and HD toggles it
			// drives.
			gm.tBGM = Wire.ToggleOn(Wire.Child(gm.formSettings.transform, "tBGM"), gm.OnToggleBGM);
			gm.tSFX = Wire.ToggleOn(Wire.Child(gm.formSettings.transform, "tSFX"), gm.OnToggleSFX);
			gm.tHD = Wire.ToggleOn(Wire.Child(gm.formSettings.transform, "tHD"), gm.OnToggleHD);
			Wire.ButtonOn(Wire.Child(gm.formSettings.transform, "btnClose"), gm.formSettings.Close);
			gm.formVersus = Wire.Child<FormVersus>(root, "formVersus");
			// The lambda maps each row component to that row's own OnClick, so every hero row
			// handles its own click.
			gm.formVersus.listHeroes = Wire.List(gm.formVersus.transform, "listHeroes", "hero", typeof(ListItemHero), c => ((ListItemHero)c).OnClick);
			Wire.ButtonOn(Wire.Child(gm.formVersus.transform, "btnClose"), gm.formVersus.Close);

			PopUpEnergy popUpEnergy = gm.popUpEnergy = Wire.PopUp<PopUpEnergy>(root, "popUpEnergy");
			PopUpHelp popUpHelp = Wire.PopUp<PopUpHelp>(root, "popUpHelp");
			Wire.ButtonOn(Wire.Child(popUpHelp.transform, "btnNext"), popUpHelp.OnClickNext);
			Wire.ButtonOn(Wire.Child(popUpHelp.transform, "btnBack"), popUpHelp.OnClickBack);
			PopUpVersus popUpVersus = Wire.PopUp<PopUpVersus>(root, "popUpVersus");
			gm.popUpGold = Wire.PopUp<PopUpGold>(root, "popUpGold");
			gm.popUpDiamond = Wire.PopUp<PopUpDiamond>(root, "popUpDiamond");
			gm.popUpEquip = Wire.PopUp<PopUpEquip>(root, "popUpEquip");
			// A null callback leaves the equip pop-up's stat rows without a click handler.
			gm.popUpEquip.listStats = Wire.List(gm.popUpEquip.transform, "listStats", "stat", typeof(ListItem), null);
			// singleButtonObj is assigned inside the call, so the field and the wired button are
			// the same object. Its click closes the pop-up.
			Wire.ButtonOn(gm.popUpEquip.singleButtonObj = Wire.Child(gm.popUpEquip.transform, "singleButtonObj"), gm.popUpEquip.Close);
			gm.popUpUpgrade = Wire.PopUp<PopUpUpgrade>(root, "popUpUpgrade");
			Wire.ButtonOn(gm.popUpUpgrade.singleButtonObj = Wire.Child(gm.popUpUpgrade.transform, "singleButtonObj"), gm.popUpUpgrade.Close);
			gm.popUpGift = Wire.PopUp<PopUpGift>(root, "popUpGift");
			gm.popUpUnlock = Wire.Message<PopUpUnlock>(root, "popUpUnlock");
			gm.popUpMisc = Wire.Message<PopUpMisc>(root, "popUpMisc");

			// the menu's own buttons: each opens its form or pop-up
			Wire.ButtonOn(Wire.Child(root, "btnLottery"), gm.formLottery.Open);
			gm.btnGift = Wire.Child<ButtonGift>(root, "btnGift");
			Wire.ButtonOn(gm.btnGift.gameObject, gm.formGift.Open);
			gm.btnGold = Wire.Child(root, "btnGold");
			Wire.ButtonOn(gm.btnGold, gm.formGold.Open);
			Wire.ButtonOn(Wire.Child(root, "btnDiamond"), gm.formDiamond.Open);
			Wire.ButtonOn(Wire.Child(root, "btnEnergy"), popUpEnergy.Open);
			Wire.ButtonOn(Wire.Child(root, "btnStats"), gm.formStats.Open);
			Wire.ButtonOn(Wire.Child(root, "btnEquip"), gm.formEquip.Open);
			// Help opens at page 0 through Show rather than Open.
			Wire.ButtonOn(Wire.Child(root, "btnHelp"), () => popUpHelp.Show(0));
			Wire.ButtonOn(Wire.Child(root, "btnVersus"), popUpVersus.Open);
			Wire.ButtonOn(Wire.Child(root, "btnSettings"), gm.OpenFormSettings);
			// Start opens no form here. Its click goes to the galaxy form's OnClickStart.
			gm.btnStart.onClick.AddListener(gm.formGalaxy.OnClickStart);

			// The list is walked twice. The first pass fills every form. After GalaxyWiring, the
			// second pass attaches yes/no handlers and deactivates each form. Filling must come
			// first because btnYes, btnNo and the pre-fight heroButtons are not created by this
			// method.
			FormBase[] forms = { gm.formLottery, gm.formGift, gm.formGold, gm.formDiamond, gm.formStats, gm.formEquip, gm.formGalaxy,
				gm.formSettings, gm.formVersus, popUpEnergy, popUpHelp, popUpVersus, gm.popUpGold, gm.popUpDiamond, gm.popUpEquip, gm.popUpUpgrade,
				gm.popUpGift, gm.popUpUnlock, gm.popUpMisc, gm.formGalaxy.popUpPreFight, gm.formGalaxy.popUpTeam };
			Wire.Fill(gm);
			Wire.Fill(gm.sTooltip);
			Wire.Fill(gm.btnGift);
			foreach (FormBase f in forms) Wire.Fill(f);
			// The replace pop-up is not in the forms list, so it is filled, wired and hidden here.
			// Its buttons go to OnClickAccept and OnClickCancel instead of the yes/no handlers.
			PopUpReplaceItem replace = gm.formGalaxy.popUpTeam.popUpReplaceItem;
			Wire.Fill(replace);
			Wire.ButtonOn(replace.btnYes.gameObject, replace.OnClickAccept);
			Wire.ButtonOn(replace.btnNo.gameObject, replace.OnClickCancel);
			replace.gameObject.SetActive(false);
			// GalaxyWiring walks popUpPreFight.heroButtons, which only exist after the Fill loop
			// above.
			GalaxyWiring(gm.formGalaxy);

			foreach (FormBase f in forms) {
				// Only forms deriving from PopUpBase get yes/no wiring, but every form ends
				// inactive.
				if (f is PopUpBase p) {
					Wire.ButtonOn(p.btnYes.gameObject, p.OnClickYes);
					Wire.ButtonOn(p.btnNo.gameObject, p.OnClickNo);
				}
				f.gameObject.SetActive(false);
			}
			// one-button pop-ups: OK closes them
			gm.popUpGift.btnNo.gameObject.SetActive(false);
			popUpHelp.btnNo.gameObject.SetActive(false);
			// the price flashes red when there is not enough
			foreach (TweenColor t in new[] { gm.popUpEquip.twnColor_gold, popUpEnergy.twnColor_gold, gm.popUpUpgrade.twnColor_gold }) {
				t.from = Color.red;
				t.to = Color.white;
				t.duration = 0.5f;
			}
			gm.sTooltip.gameObject.SetActive(false);
			gm.txtLevelUp.gameObject.SetActive(false);
		}

		/// <summary>The cube lottery: its strip of five items, the three cube-type buttons, the roll/stop button.</summary>
		static FormLottery Lottery(Transform root) {
			FormLottery f = Wire.Child<FormLottery>(root, "formLottery");
			f.cgForm = f.gameObject.AddComponent<CanvasGroup>();
			f.twnAlpha_form = Fade(f.gameObject);
			// Closing completes through this callback: when the form's fade ends, OnFinishClosing
			// runs.
			Wire.OnFinished(f.twnAlpha_form, f.OnFinishClosing);
			f.itemWidth = 150;
			f.itemContainer = Wire.Child(f.transform, "strip").transform;
			f.items = new ListItemLottery[5];
			// The strip holds five items, item0 to item4, each with its own CanvasGroup. Each item
			// is filled here.
			for (int i = 0; i < f.items.Length; i++) {
				f.items[i] = Wire.Child<ListItemLottery>(f.itemContainer, "item" + i);
				f.items[i].cg = f.items[i].gameObject.AddComponent<CanvasGroup>();
				Wire.Fill(f.items[i]);
			}
			f.cgButtons = Wire.Child<CanvasGroup>(f.transform, "cubeTypes");
			f.cubeTypeButtons = new ListItemCubeType[3];
			// Each of the three cube-type buttons, type0 to type2 under cubeTypes, gets its own
			// CanvasGroup and 0.2 s fade, and its click goes to its own OnClick.
			for (int i = 0; i < f.cubeTypeButtons.Length; i++) {
				ListItemCubeType type = Wire.Child<ListItemCubeType>(f.cgButtons.transform, "type" + i);
				type.cg = type.gameObject.AddComponent<CanvasGroup>();
				type.twnAlpha = Fade(type.gameObject);
				Wire.Fill(type);
				Wire.ButtonOn(type.gameObject, type.OnClick);
				f.cubeTypeButtons[i] = type;
			}
			Button roll = Wire.Child<Button>(f.transform, "btnRoll");
			roll.onClick.AddListener(f.OnClickButton);
			f.txtStart = Wire.Child<Text>(roll.transform, "txtStart");
			Wire.ButtonOn(Wire.Child(f.transform, "btnClose"), f.Close);
			return f;
		}

		/// <summary>The daily gift: eight boxes, each a button holding the animated box.</summary>
		static FormGift Gift(Transform root) {
			FormGift f = Wire.Child<FormGift>(root, "formGift");
			f.cgForm = f.gameObject.AddComponent<CanvasGroup>();
			f.twnAlpha_form = Fade(f.gameObject);
			Wire.OnFinished(f.twnAlpha_form, f.OnFinishClosing);
			// The flare is an Image under flareHolder, and its fade is kept as twnAlpha_flare.
			f.twnAlpha_flare = Fade(Wire.Child(Wire.Child(f.transform, "flareHolder").transform, "flare", typeof(Image)));
			f.giftBoxes = new GiftBoxAnimEvent[8];
			// Boxes box0 to box7 are Buttons, each holding a giftBox child with an Animator driven
			// by the shared controller. A click calls StartCharging on that box.
			for (int i = 0; i < f.giftBoxes.Length; i++) {
				Button b = Wire.Child<Button>(f.transform, "box" + i);
				GiftBoxAnimEvent box = Wire.Child<GiftBoxAnimEvent>(b.transform, "giftBox");
				box.anim = box.gameObject.AddComponent<Animator>();
				box.anim.runtimeAnimatorController = GiftBoxController();
				Wire.Fill(box);
				b.onClick.AddListener(box.StartCharging);
				f.giftBoxes[i] = box;
			}
			Wire.ButtonOn(Wire.Child(f.transform, "btnClose"), f.Close);
			return f;
		}

		/// <summary>A shop listing IAP.json's packs (the gold shop, and the diamond shop built the same way).</summary>
		static FormGold Shop(Transform root, string name) {
			FormGold f = Wire.Child<FormGold>(root, name);
			// Both shops close through the width tween: it lasts 0.2 s and is idle until enabled,
			// and when it finishes, OnTwnCloseComplete runs.
			f.twnWidthU = f.gameObject.AddComponent<TweenWidthU>();
			f.twnWidthU.enabled = false;
			f.twnWidthU.duration = 0.2f;
			Wire.OnFinished(f.twnWidthU, f.OnTwnCloseComplete);
			f.listGold = Wire.List(f.transform, "listGold", "pack", typeof(ListItemGold), c => ((ListItemGold)c).OnClick);
			Wire.ButtonOn(Wire.Child(f.transform, "btnClose"), f.Close);
			return f;
		}

		/// <summary>The hero's stat upgrades: a row per upgrade, the row's click opens the upgrade pop-up.</summary>
		static FormStats Stats(Transform root) {
			FormStats f = Wire.Child<FormStats>(root, "formStats");
			f.list = Wire.List(f.transform, "list", "row", typeof(ListItemUpgrade), c => ((ListItemUpgrade)c).OnClick);
			Wire.ButtonOn(Wire.Child(f.transform, "btnClose"), f.Close);
			return f;
		}

		/// <summary>The emblems: a button per emblem of the Equips config chooses it; Buy opens the equip pop-up.</summary>
		static FormEquip Equip(Transform root) {
			FormEquip f = Wire.Child<FormEquip>(root, "formEquip");
			Transform emblems = Wire.Child(f.transform, "emblems").transform;
			// One button per key of the Equips config's emblem section, each named after its
			// emblem id. The lambda captures emblemId, so each button reports its own id.
			foreach (string id in ConfigManager.CONFIG_Equips["emblem"].Keys) {
				string emblemId = id;
				Wire.ButtonOn(Wire.Child(emblems, emblemId), () => f.OnItemClicked(emblemId));
			}
			f.btnBuy = Wire.Child<Button>(f.transform, "btnBuy");
			f.btnBuy.onClick.AddListener(f.OnClickBuy);
			Wire.ButtonOn(Wire.Child(f.transform, "btnClose"), f.Close);
			return f;
		}

		/// <summary>
		/// The galaxy: a button per planet of Galaxy.json (planets/SYSTEM/PLANET) opening its map, the
		/// maps (maps/PLANET, see Planet), the team's three slots (each opens its hero's team screen),
		/// the pre-fight pop-up and the team screen with its replace pop-up.
		/// </summary>
		static FormGalaxy Galaxy(Transform root) {
			FormGalaxy f = Wire.Child<FormGalaxy>(root, "formGalaxy");
			Transform planets = Wire.Child(f.transform, "planets").transform;
			f.maps = Wire.Child(f.transform, "maps").transform;
			// Systems and planets are walked by index. GetKeyByIndex gives the child name, while
			// the indexes s and p go to OpenPlanet and Planet.
			for (int s = 0; s < ConfigManager.CONFIG_GALAXY.Count; s++) {
				string sys = ConfigManager.CONFIG_GALAXY.GetKeyByIndex(s);
				Transform system = Wire.Child(planets, sys).transform;
				for (int p = 0; p < ConfigManager.CONFIG_GALAXY[sys]["planets"].Count; p++) {
					string planet = ConfigManager.CONFIG_GALAXY[sys]["planets"].GetKeyByIndex(p);
					// si and pi are fresh copies for each iteration. A lambda capturing the
					// for-loop variables s or p would see their final values when clicked. slot in
					// the loops below is copied for the same reason.
					int si = s, pi = p;
					Wire.ButtonOn(Wire.Child(system, planet), () => f.OpenPlanet(si, pi));
					Planet(f, s, p, planet);
				}
			}
			// The number of hero slots follows the save's teamHeroes count, and the three arrays
			// share that length. With three team heroes, the children are heroSlot0 to heroSlot2,
			// each holding txtName, prog and emblem.
			int slots = ConfigManager.DATA_GAMESAVE["teamHeroes"].Count;
			f.txtHeroSlots = new Text[slots];
			f.progHeroSlots = new ProgressBar[slots];
			f.imgHeroEmblems = new Image[slots];
			for (int i = 0; i < slots; i++) {
				int slot = i;
				Transform t = Wire.ButtonOn(Wire.Child(f.transform, "heroSlot" + i), () => f.OnClickHeroSlot(slot)).transform;
				f.txtHeroSlots[i] = Wire.Child<Text>(t, "txtName");
				f.progHeroSlots[i] = Wire.Child<ProgressBar>(t, "prog");
				f.imgHeroEmblems[i] = Wire.Child<Image>(t, "emblem");
				Wire.Fill(f.progHeroSlots[i]);
			}
			// Engine.BuildAsset receives a factory that makes an "arrow" object whose "img" child
			// carries an Image and an Animator.
			f.prefabArrow = Engine.BuildAsset(() => {
				GameObject arrow = new GameObject("arrow");
				Wire.Child(arrow.transform, "img", typeof(Image), typeof(Animator));
				return arrow;
			});
			f.listTeamHeroes = Wire.List(f.transform, "listTeamHeroes", "hero", typeof(ListItemHero), c => ((ListItemHero)c).OnClick);
			f.listTeamHeroes.gameObject.SetActive(false);
			Wire.ButtonOn(Wire.Child(f.transform, "btnClose"), f.Close);

			PopUpPreFight pre = f.popUpPreFight = Wire.PopUp<PopUpPreFight>(f.transform, "popUpPreFight");
			pre.listItems = Wire.Child<ListBase>(pre.transform, "listItems");
			// A row gets as many item buttons as the largest entry of the save's consumable array.
			// Worked example: entries of 2, 3 and 1 elements give 3 buttons, item0 to item2, each
			// with a txtCount. An empty consumable array gives rows with no buttons.
			pre.listItems.itemPrefab = Engine.BuildAsset(() => {
				ListItemConsumable row = new GameObject("consumable").AddComponent<ListItemConsumable>();
				int items = 0;
				JsonData consumables = ConfigManager.DATA_GAMESAVE["consumable"];
				for (int i = 0; i < consumables.Count; i++) items = Math.Max(items, consumables[i].Count);
				row.btnItems = new Button[items];
				row.txtCounts = new Text[items];
				for (int i = 0; i < items; i++) {
					row.btnItems[i] = Wire.Child(row.transform, "item" + i, typeof(Image), typeof(Button)).GetComponent<Button>();
					row.txtCounts[i] = Wire.Child<Text>(row.btnItems[i].transform, "txtCount");
				}
				return row.gameObject;
			});
			pre.cUp = Color.green;
			pre.cDown = Color.red;
			pre.colorBtnAlive = Color.white;
			pre.colorBtnWounded = Color.yellow;
			pre.colorBtnDead = Color.grey;

			PopUpTeam team = f.popUpTeam = Wire.PopUp<PopUpTeam>(f.transform, "popUpTeam");
			// Tab 0 holds emblems and tab 1 stats, matching the indexes passed to
			// OnClickTeamEquip.
			team.tabs = new[] { Wire.Child(team.transform, "tabEmblems"), Wire.Child(team.transform, "tabStats") };
			Wire.ButtonOn(Wire.Child(team.transform, "btnEmblems"), () => team.OnClickTeamEquip(0));
			Wire.ButtonOn(Wire.Child(team.transform, "btnStats"), () => team.OnClickTeamEquip(1));
			// Equip slots follow the save's equipped.equipSlots count. Each slot image sits under
			// the emblems tab, passes its own index to OnClickSlot, and has a selectBG child.
			int equipSlots = ConfigManager.DATA_GAMESAVE["equipped"]["equipSlots"].Count;
			team.imgSlots = new Image[equipSlots];
			team.itemSelectBGs = new GameObject[equipSlots];
			for (int i = 0; i < equipSlots; i++) {
				int slot = i;
				team.imgSlots[i] = Wire.Child<Image>(team.tabs[0].transform, "slot" + i);
				Wire.ButtonOn(team.imgSlots[i].gameObject, () => team.OnClickSlot(slot));
				team.itemSelectBGs[i] = Wire.Child(team.imgSlots[i].transform, "selectBG");
			}
			team.listUpgrades = Wire.List(team.tabs[1].transform, "listUpgrades", "row", typeof(ListItemUpgrade), c => ((ListItemUpgrade)c).OnClick);
			team.tabs[0].SetActive(false);
			// The replace pop-up is created under formGalaxy, not under popUpTeam, even though
			// popUpTeam holds the reference.
			team.popUpReplaceItem = Wire.PopUp<PopUpReplaceItem>(f.transform, "popUpReplaceItem");
			return f;
		}

		/// <summary>
		/// A planet's map, its enemies as the editor leaves them (heroes, levels, upgrades and power
		/// ratings set): Node0 where a run starts, two lanes A1.. and B1.. and the Boss where they meet,
		/// Galaxy.json's totalEnemies nodes in all, and beside the lanes, after Node0, an item node (two
		/// small potions). Each node is a button; the maps start hidden.
		/// </summary>
		static void Planet(FormGalaxy f, int system, int planet, string planetId) {
			GameObject map = Wire.Child(f.maps, planetId);
			int total = ConfigManager.CONFIG_GALAXY[system]["planets"][planet]["totalEnemies"].ToInt();
			// Worked example: totalEnemies 8 gives laneA (8-1)/2 = 3 and laneB (8-2)/2 = 3, so
			// Node0, A1..A3, B1..B3 and Boss make 8 nodes. A total of 7 gives 3 and 2, again 7
			// nodes in all. Start links to a[0] and b[0], so both lanes need a node, which takes a
			// total of at least 4.
			int laneA = (total - 1) / 2, laneB = (total - 2) / 2;
			var nodes = new System.Collections.Generic.List<GalaxyEnemyNode>();
			// The index passed is nodes.Count before each add. Node0 gets 0, A nodes 1..laneA, B
			// nodes the next laneB values, and the boss 1 + laneA + laneB. The item node passes 0
			// and is never added to nodes.
			GalaxyEnemyNode start = Node(f, map.transform, "Node0", 0, 0, system, planet, nodes.Count);
			nodes.Add(start);
			GalaxyEnemyNode[] a = new GalaxyEnemyNode[laneA], b = new GalaxyEnemyNode[laneB];
			for (int i = 0; i < laneA; i++) nodes.Add(a[i] = Node(f, map.transform, "A" + (i + 1), i + 1, 1, system, planet, nodes.Count));
			for (int i = 0; i < laneB; i++) nodes.Add(b[i] = Node(f, map.transform, "B" + (i + 1), i + 1, -1, system, planet, nodes.Count));
			// The boss sits one column past the last A node, on the centre line. Lane A runs at y
			// 150 and lane B at y -150. The item node is at column 1, y 300.
			GalaxyEnemyNode boss = Node(f, map.transform, "Boss", laneA + 1, 0, system, planet, nodes.Count, true);
			GalaxyEnemyNode item = Node(f, map.transform, "Item", 1, 2, system, planet, 0, false, NodeItem.heal_1);
			item.itemQuantity = 2;
			item.nextNodes = new GalaxyEnemyNode[0];
			start.nextNodes = new[] { a[0], b[0], item };
			// Each lane node links to the next node in its lane, and the last one to the boss. The
			// boss and the item node end their paths with empty arrays.
			for (int i = 0; i < laneA; i++) a[i].nextNodes = new[] { i + 1 < laneA ? a[i + 1] : boss };
			for (int i = 0; i < laneB; i++) b[i].nextNodes = new[] { i + 1 < laneB ? b[i + 1] : boss };
			boss.nextNodes = new GalaxyEnemyNode[0];
			map.SetActive(false);
		}

		static GalaxyEnemyNode Node(FormGalaxy f, Transform map, string name, int column, int lane, int system, int planet, int index, bool isBoss = false, NodeItem item = NodeItem.NONE) {
			GalaxyEnemyNode n = Wire.Child<GalaxyEnemyNode>(map, name);
			// Positions are 200 units per column and 150 per lane, relative to the map.
			n.transform.localPosition = new Vector3(column * 200, lane * 150, 0);
			Wire.Child<Image>(n.transform, "Core");
			n.imgAvatarBorder = Wire.Child<Image>(n.transform, "imgAvatarBorder");
			n.imgAvatar = Wire.Child<Image>(n.imgAvatarBorder.transform, "imgAvatar");
			// A boss node starts awaken; other nodes start not awaken.
			n.isBoss = n.isAwaken = isBoss;
			n.itemId = item;
			// Item nodes get the consumable sprite named after the item value, such as heal_1.
			// They get no hero, level or upgrade.
			if (item != NodeItem.NONE) n.imgAvatar.sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Consumable/" + item);
			else {
				// The hero cycles through baseHeroIds. Worked example: system 1, planet 2, index 3
				// gives 4 + 6 + 3 = 13, so with five hero ids the node gets 13 % 5 = 3.
				n.heroId = ConfigManager.baseHeroIds[(system * 4 + planet * 3 + index) % ConfigManager.baseHeroIds.Length];
				// Worked example: a normal node in system 1, column 3, gets 2 + 1 = 3 and upgrade
				// 35. A boss in system 2, column 4, gets 4 + 2 + 1 = 7, capped to 5, with upgrade
				// 55.
				n.level = Mathf.Min(5, system * 2 + column / 2 + (isBoss ? 1 : 0));
				n.upgrade = n.level * 10 + 5;
				n.imgAvatar.sprite = Resources.Load<Sprite>("Prefabs/GUI/Avatar/Square/" + n.heroId);
				// The power rating is computed only after heroId, level and upgrade are set.
				n.RefreshPowerRating();
			}
			Wire.Fill(n);
			// The click passes the node itself to OnClickNode.
			Wire.ButtonOn(n.gameObject, () => f.OnClickNode(n));
			return n;
		}

		/// <summary>The pre-fight hero buttons: a click chooses the hero, the top button (in its fading group) uses the item it shows.</summary>
		static void GalaxyWiring(FormGalaxy f) {
			// Each hero button's btnTop moves under its cgTop. The hero button's own Button goes
			// to OnClick and btnTop goes to OnClickTop.
			foreach (PreFightHeroButton hb in f.popUpPreFight.heroButtons) {
				hb.btnTop.transform.SetParent(hb.cgTop.transform, false);
				hb.GetComponent<Button>().onClick.AddListener(hb.OnClick);
				hb.btnTop.onClick.AddListener(hb.OnClickTop);
			}
		}

		/// <summary>The galaxy's art: the X mark on a beaten node, a boss's wings, a node's row of stars.</summary>
		public static void RegisterPrefabs() {
			// Each path is registered with a factory that builds its object. XMark's scale and
			// alpha tweens are disabled, so it stays still until one is turned on.
			Resources.RegisterPrefab("Prefabs/GUI/Galaxy/XMark", () => {
				GameObject g = new GameObject("XMark", typeof(Image), typeof(TweenScale), typeof(TweenAlpha));
				foreach (UITweener t in g.GetComponents<UITweener>()) t.enabled = false;
				return g;
			});
			Resources.RegisterPrefab("Prefabs/GUI/Galaxy/Wings", () => new GameObject("Wings", typeof(Image)));
			// StarList is filled inside the factory, so the object it returns already has its
			// fields set.
			Resources.RegisterPrefab("Prefabs/GUI/StarList", () => {
				GameObject g = new GameObject("StarList", typeof(StarList));
				Wire.Fill(g.GetComponent<StarList>());
				return g;
			});
		}

		/// <summary>A 0.2 s fade in, off until played.</summary>
		static TweenAlpha Fade(GameObject g) {
			TweenAlpha t = g.AddComponent<TweenAlpha>();
			t.enabled = false;
			t.from = 0f;
			t.to = 1f;
			t.duration = 0.2f;
			return t;
		}

	}
}

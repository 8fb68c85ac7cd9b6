using System;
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
		}

		/// <summary>The gift box's clips: idle, and charging, whose end pops the lid (OnOpenTop).</summary>
		static RuntimeAnimatorController giftBox;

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
			camGo.GetComponent<TweenPosition>().enabled = false;
			camGo.GetComponent<TweenOrthoSize>().enabled = false;
			Wire.Fill(new GameObject("AudioManager").AddComponent<AudioManager>());

			GUIManager gm = new GameObject("GUIManager").AddComponent<GUIManager>();
			Transform root = gm.transform;
			gm.twnPos_cam = camGo.GetComponent<TweenPosition>();
			gm.twnOSize_cam = camGo.GetComponent<TweenOrthoSize>();
			gm.txtGolds = new Text[4];
			for (int i = 0; i < gm.txtGolds.Length; i++) gm.txtGolds[i] = Wire.Child<Text>(root, new[] { "txtGold", "txtGoldStats", "txtGoldEquip", "txtGoldShop" }[i]);
			gm.txtGold = gm.txtGolds[0];
			gm.btnStart = Wire.Child<Button>(root, "btnStart");
			gm.imgBtnStartText = Wire.Child<Image>(gm.btnStart.transform, "imgBtnStartText");
			gm.colorMaxStat = Color.yellow;
			gm.colorUpgradeMax = new Color(1f, 0.8f, 0f);
			gm.colorUpgradeNormal = new Color(0f, 0.87f, 1f);
			gm.sTooltip = Wire.Child<SimpleTooltip>(root, "sTooltip");

			gm.formLottery = Lottery(root);
			gm.formGift = Gift(root);
			gm.formGold = Shop(root, "formGold");
			gm.formDiamond = Shop(root, "formDiamond");
			gm.formStats = Stats(root);
			gm.formEquip = Equip(root);
			gm.formGalaxy = Wire.Child<FormGalaxy>(root, "formGalaxy");
			gm.formVersus = Wire.Child<FormBase>(root, "formVersus");
			ButtonOn(Wire.Child(gm.formVersus.transform, "btnClose"), gm.formVersus.Close);

			PopUpEnergy popUpEnergy = PopUp<PopUpEnergy>(root, "popUpEnergy");
			PopUpHelp popUpHelp = PopUp<PopUpHelp>(root, "popUpHelp");
			ButtonOn(Wire.Child(popUpHelp.transform, "btnNext"), popUpHelp.OnClickNext);
			ButtonOn(Wire.Child(popUpHelp.transform, "btnBack"), popUpHelp.OnClickBack);
			PopUpVersus popUpVersus = PopUp<PopUpVersus>(root, "popUpVersus");
			gm.popUpGold = PopUp<PopUpGold>(root, "popUpGold");
			gm.popUpDiamond = PopUp<PopUpDiamond>(root, "popUpDiamond");
			gm.popUpEquip = PopUp<PopUpEquip>(root, "popUpEquip");
			gm.popUpEquip.listStats = List(gm.popUpEquip.transform, "listStats", "stat", typeof(ListItem), null);
			ButtonOn(gm.popUpEquip.singleButtonObj = Wire.Child(gm.popUpEquip.transform, "singleButtonObj"), gm.popUpEquip.Close);
			gm.popUpUpgrade = PopUp<PopUpUpgrade>(root, "popUpUpgrade");
			ButtonOn(gm.popUpUpgrade.singleButtonObj = Wire.Child(gm.popUpUpgrade.transform, "singleButtonObj"), gm.popUpUpgrade.Close);
			gm.popUpGift = PopUp<PopUpGift>(root, "popUpGift");
			gm.popUpUnlock = Message<PopUpUnlock>(root, "popUpUnlock");
			gm.popUpMisc = Message<PopUpMisc>(root, "popUpMisc");

			// the menu's own buttons: each opens its form or pop-up
			ButtonOn(Wire.Child(root, "btnLottery"), gm.formLottery.Open);
			gm.btnGift = Wire.Child<ButtonGift>(root, "btnGift");
			ButtonOn(gm.btnGift.gameObject, gm.formGift.Open);
			gm.btnGold = Wire.Child(root, "btnGold");
			ButtonOn(gm.btnGold, gm.formGold.Open);
			ButtonOn(Wire.Child(root, "btnDiamond"), gm.formDiamond.Open);
			ButtonOn(Wire.Child(root, "btnEnergy"), popUpEnergy.Open);
			ButtonOn(Wire.Child(root, "btnStats"), gm.formStats.Open);
			ButtonOn(Wire.Child(root, "btnEquip"), gm.formEquip.Open);
			ButtonOn(Wire.Child(root, "btnHelp"), () => popUpHelp.Show(0));
			ButtonOn(Wire.Child(root, "btnVersus"), popUpVersus.Open);

			FormBase[] forms = { gm.formLottery, gm.formGift, gm.formGold, gm.formDiamond, gm.formStats, gm.formEquip, gm.formGalaxy,
				gm.formVersus, popUpEnergy, popUpHelp, popUpVersus, gm.popUpGold, gm.popUpDiamond, gm.popUpEquip, gm.popUpUpgrade,
				gm.popUpGift, gm.popUpUnlock, gm.popUpMisc };
			Wire.Fill(gm);
			Wire.Fill(gm.sTooltip);
			Wire.Fill(gm.btnGift);
			foreach (FormBase f in forms) Wire.Fill(f);

			foreach (FormBase f in forms) {
				if (f is PopUpBase p) {
					ButtonOn(p.btnYes.gameObject, p.OnClickYes);
					ButtonOn(p.btnNo.gameObject, p.OnClickNo);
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
			OnFinished(f.twnAlpha_form, f.OnFinishClosing);
			f.itemWidth = 150;
			f.itemContainer = Wire.Child(f.transform, "strip").transform;
			f.items = new ListItemLottery[5];
			for (int i = 0; i < f.items.Length; i++) {
				f.items[i] = Wire.Child<ListItemLottery>(f.itemContainer, "item" + i);
				f.items[i].cg = f.items[i].gameObject.AddComponent<CanvasGroup>();
				Wire.Fill(f.items[i]);
			}
			f.cgButtons = Wire.Child<CanvasGroup>(f.transform, "cubeTypes");
			f.cubeTypeButtons = new ListItemCubeType[3];
			for (int i = 0; i < f.cubeTypeButtons.Length; i++) {
				ListItemCubeType type = Wire.Child<ListItemCubeType>(f.cgButtons.transform, "type" + i);
				type.cg = type.gameObject.AddComponent<CanvasGroup>();
				type.twnAlpha = Fade(type.gameObject);
				Wire.Fill(type);
				ButtonOn(type.gameObject, type.OnClick);
				f.cubeTypeButtons[i] = type;
			}
			Button roll = Wire.Child<Button>(f.transform, "btnRoll");
			roll.onClick.AddListener(f.OnClickButton);
			f.txtStart = Wire.Child<Text>(roll.transform, "txtStart");
			ButtonOn(Wire.Child(f.transform, "btnClose"), f.Close);
			return f;
		}

		/// <summary>The daily gift: eight boxes, each a button holding the animated box.</summary>
		static FormGift Gift(Transform root) {
			FormGift f = Wire.Child<FormGift>(root, "formGift");
			f.cgForm = f.gameObject.AddComponent<CanvasGroup>();
			f.twnAlpha_form = Fade(f.gameObject);
			OnFinished(f.twnAlpha_form, f.OnFinishClosing);
			f.twnAlpha_flare = Fade(Wire.Child(Wire.Child(f.transform, "flareHolder").transform, "flare", typeof(Image)));
			f.giftBoxes = new GiftBoxAnimEvent[8];
			for (int i = 0; i < f.giftBoxes.Length; i++) {
				Button b = Wire.Child<Button>(f.transform, "box" + i);
				GiftBoxAnimEvent box = Wire.Child<GiftBoxAnimEvent>(b.transform, "giftBox");
				box.anim = box.gameObject.AddComponent<Animator>();
				box.anim.runtimeAnimatorController = GiftBoxController();
				Wire.Fill(box);
				b.onClick.AddListener(box.StartCharging);
				f.giftBoxes[i] = box;
			}
			ButtonOn(Wire.Child(f.transform, "btnClose"), f.Close);
			return f;
		}

		/// <summary>A shop listing IAP.json's packs (the gold shop, and the diamond shop built the same way).</summary>
		static FormGold Shop(Transform root, string name) {
			FormGold f = Wire.Child<FormGold>(root, name);
			f.twnWidthU = f.gameObject.AddComponent<TweenWidthU>();
			f.twnWidthU.enabled = false;
			f.twnWidthU.duration = 0.2f;
			OnFinished(f.twnWidthU, f.OnTwnCloseComplete);
			f.listGold = List(f.transform, "listGold", "pack", typeof(ListItemGold), c => ((ListItemGold)c).OnClick);
			ButtonOn(Wire.Child(f.transform, "btnClose"), f.Close);
			return f;
		}

		/// <summary>The hero's stat upgrades: a row per upgrade, the row's click opens the upgrade pop-up.</summary>
		static FormStats Stats(Transform root) {
			FormStats f = Wire.Child<FormStats>(root, "formStats");
			f.list = List(f.transform, "list", "row", typeof(ListItemUpgrade), c => ((ListItemUpgrade)c).OnClick);
			ButtonOn(Wire.Child(f.transform, "btnClose"), f.Close);
			return f;
		}

		/// <summary>The emblems: a button per emblem of the Equips config chooses it; Buy opens the equip pop-up.</summary>
		static FormEquip Equip(Transform root) {
			FormEquip f = Wire.Child<FormEquip>(root, "formEquip");
			Transform emblems = Wire.Child(f.transform, "emblems").transform;
			foreach (string id in ConfigManager.CONFIG_Equips["emblem"].Keys) {
				string emblemId = id;
				ButtonOn(Wire.Child(emblems, emblemId), () => f.OnItemClicked(emblemId));
			}
			f.btnBuy = Wire.Child<Button>(f.transform, "btnBuy");
			f.btnBuy.onClick.AddListener(f.OnClickBuy);
			ButtonOn(Wire.Child(f.transform, "btnClose"), f.Close);
			return f;
		}

		/// <summary>A pop-up whose fade (PopUpBase's own tween) drives its own canvas group.</summary>
		static P PopUp<P>(Transform parent, string name) where P : PopUpBase {
			P p = Wire.Child<P>(parent, name);
			p._twnAlpha_cg = p.GetComponent<TweenAlpha>();
			p._cnvGrp = p.GetComponent<CanvasGroup>();
			return p;
		}

		/// <summary>A message box: Yes and No, or the single button, which closes it.</summary>
		static P Message<P>(Transform parent, string name) where P : PopUpMisc {
			P p = PopUp<P>(parent, name);
			ButtonOn(p.singleButtonObj = Wire.Child(p.transform, "singleButtonObj"), p.Close);
			return p;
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

		/// <summary>
		/// A list whose items are copies of a blank prefab holding the item script; with a click, the
		/// prefab's root is a button calling it on the item (each copy calls its own).
		/// </summary>
		static ListBase List(Transform parent, string name, string itemName, Type itemScript, Func<Component, UnityAction> click) {
			ListBase list = Wire.Child<ListBase>(parent, name);
			list.itemPrefab = Engine.BuildAsset(() => {
				GameObject item = new GameObject(itemName, itemScript);
				Component script = item.GetComponent(itemScript);
				Wire.Fill(script);
				if (click != null) ButtonOn(item, click(script));
				return item;
			});
			return list;
		}

		static Button ButtonOn(GameObject g, UnityAction call) {
			Button b = g.GetComponent<Button>() ?? g.AddComponent<Button>();
			b.onClick.AddListener(call);
			return b;
		}

		static void OnFinished(UITweener t, EventDelegate.Callback call) { t.onFinished.Add(new EventDelegate(call)); }
	}
}

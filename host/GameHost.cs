using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host {
	/// <summary>
	/// Unity's part: a new start of the player (scene 0), frames of simulated time, and the player's
	/// input, one line at a time.
	/// </summary>
	public class GameHost {
		public const float FrameTime = 0.02f;

		/// <summary>A new start: engine, statics and saved game as a fresh launch finds them.</summary>
		public GameHost(string prefsFile) {
			Engine.Reset();
			Statics.Reset();
			PlayerPrefs.filePath = prefsFile;
			Scenes.Register();
		}

		public int Scene { get { return SceneManager.GetActiveScene().buildIndex; } }

		/// <summary>Opens the loader scene; toGame asks it to go on to the fight, as the menu would.</summary>
		public void Start(bool toGame) {
			BufferManager.toGame = toGame;
			SceneManager.Open(Scenes.Loader);
		}

		/// <summary>
		/// Opens the loader, which goes on to the fight with the menu's choices; a Galaxy or Versus
		/// fight goes on to the menu, where they are clicked.
		/// </summary>
		public void StartFight(Fight fight) {
			if (fight.mode == GameType.Galaxy || fight.mode == GameType.Versus) {
				Start(false);
				Frames(1);
				fight.ChooseInMenu(this);
				return;
			}
			Start(true);
			fight.Apply();
		}

		/// <summary>Prints each text the UI shows when it changes (the player's view of the game).</summary>
		public void WatchUi() {
			var shown = new System.Collections.Generic.Dictionary<Text, string>();
			Engine.endOfFrame += () => {
				foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>()) {
					string old;
					if (shown.TryGetValue(t, out old) && old == t.text) continue;
					shown[t] = t.text;
					if (!string.IsNullOrEmpty(t.text)) Console.WriteLine("[UI] " + Path(t.transform) + ": " + t.text.Replace("\n", " / "));
				}
			};
		}

		/// <summary>The saved game's resources and the heroes' exp, as the save now holds them.</summary>
		public void PrintSave() {
			if (ConfigManager.DATA_GAMESAVE == null) return;
			LitJson.JsonData s = ConfigManager.DATA_GAMESAVE;
			Console.WriteLine("[Save] gold " + s["gold"] + ", rep " + s["rep"] + ", diamond " + s["diamond"] + ", cubes " + s["lottery"]["tickets"]
				+ ", energy " + Mathf.FloorToInt(ConfigManager.currentEnergy) + "/" + ConfigManager.maxEnergy + ", wins " + s["wins"]);
			foreach (string id in s["bosses"].Keys)
				if (s["bosses"][id]["exp"].ToFloat() > 0) Console.WriteLine("[Save] " + id + " exp " + s["bosses"][id]["exp"]);
		}

		static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

		/// <summary>Frames of simulated time; none once the game has asked to quit (Application.Quit).</summary>
		public void Frames(int n) {
			for (int i = 0; i < n && !Application.quitRequested; i++) Engine.Step(FrameTime);
		}

		/// <summary>The end of a run: the player quits as Unity's does (see Engine.Quit).</summary>
		public void Quit() {
			Engine.Quit();
		}

		public void Seconds(float s) {
			Frames(Mathf.CeilToInt(s / FrameTime - 0.001f));
		}

		/// <summary>
		/// One input line: "wait SECONDS", "key KEYCODE", "click PATH" (a button or toggle by its path in
		/// the scene); in the fight "tap T", "hold T SECONDS", "doubletap T" (T: enemy, self, or a world
		/// point "x y"), "swipe right|left", "slot N" (a skill slot), "pad left|right BUTTON [SECONDS]".
		/// </summary>
		public void Execute(string line) {
			string[] w = line.Trim().Split(new[] { ' ' }, 2);
			if (w[0] == "" || w[0].StartsWith("#")) return;
			Engine.RunStarts(); // input reaches the scene's scripts after their Start
			string arg = w.Length > 1 ? w[1].Trim() : "";
			switch (w[0]) {
			case "wait":
				Seconds(float.Parse(arg, CultureInfo.InvariantCulture));
				break;
			case "key":
				Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
				Frames(1);
				Input.Release((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
				Frames(1);
				break;
			case "click":
				GameObject g = FindPath(arg);
				Button b = g == null ? null : g.GetComponent<Button>();
				Toggle t = g == null ? null : g.GetComponent<Toggle>();
				if (b == null && t == null) Console.WriteLine("[Input] no button at " + arg);
				else if (!(b != null ? b.Click() : t.Click())) Console.WriteLine("[Input] " + arg + " can't be clicked");
				Frames(1);
				break;
			case "tap":
				Touches.Tap(this, arg);
				break;
			case "hold": {
				int cut = arg.LastIndexOf(' ');
				Touches.Hold(this, arg.Substring(0, cut), float.Parse(arg.Substring(cut + 1), CultureInfo.InvariantCulture));
				break;
			}
			case "doubletap":
				Touches.DoubleTap(this, arg);
				break;
			case "swipe":
				Touches.Swipe(this, arg);
				break;
			case "slot":
				Execute("click GameManager/cg_skillSlots/skillSlots" + arg);
				break;
			case "pad": {
				string[] p = arg.Split(' ');
				Touches.Pad(this, p[0], int.Parse(p[1]), p.Length > 2 ? float.Parse(p[2], CultureInfo.InvariantCulture) : 0.1f);
				break;
			}
			default:
				Console.WriteLine("[Input] unknown command: " + line);
				break;
			}
		}

		/// <summary>
		/// A scene object by its path of names from a root ("Canvas/Menu/Button"), active or not. A
		/// name ending in [N] is the Nth (from 0) of the children with that name, as in a list of
		/// copies ("listGold/pack(Clone)[1]").
		/// </summary>
		public static GameObject FindPath(string path) {
			string[] parts = path.Split('/');
			foreach (GameObject g in Engine.LiveObjects()) {
				if (g.transform.parent != null || g.name != parts[0]) continue;
				Transform t = g.transform;
				for (int i = 1; i < parts.Length && t != null; i++) t = Child(t, parts[i]);
				if (t != null) return t.gameObject;
			}
			return null;
		}

		static Transform Child(Transform t, string name) {
			int n = 0;
			if (name.EndsWith("]") && name.Contains("[")) {
				int open = name.LastIndexOf('[');
				n = int.Parse(name.Substring(open + 1, name.Length - open - 2));
				name = name.Substring(0, open);
			}
			for (int i = 0; i < t.childCount; i++)
				if (t.GetChild(i).name == name && n-- == 0) return t.GetChild(i);
			return null;
		}
	}
}

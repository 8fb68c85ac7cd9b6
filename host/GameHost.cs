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

		public void Frames(int n) {
			for (int i = 0; i < n; i++) Engine.Step(FrameTime);
		}

		public void Seconds(float s) {
			Frames(Mathf.CeilToInt(s / FrameTime - 0.001f));
		}

		/// <summary>
		/// One input line: "wait SECONDS", "key KEYCODE", "click PATH" (a button by its path in the scene).
		/// </summary>
		public void Execute(string line) {
			string[] w = line.Trim().Split(new[] { ' ' }, 2);
			if (w[0] == "" || w[0].StartsWith("#")) return;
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
				if (b == null) Console.WriteLine("[Input] no button at " + arg);
				else if (!b.Click()) Console.WriteLine("[Input] button " + arg + " can't be clicked");
				Frames(1);
				break;
			default:
				Console.WriteLine("[Input] unknown command: " + line);
				break;
			}
		}

		/// <summary>A scene object by its path of names from a root ("Canvas/Menu/Button"), active or not.</summary>
		public static GameObject FindPath(string path) {
			string[] parts = path.Split('/');
			foreach (GameObject g in Engine.LiveObjects()) {
				if (g.transform.parent != null || g.name != parts[0]) continue;
				Transform t = parts.Length == 1 ? g.transform : g.transform.Find(string.Join("/", parts.Skip(1)));
				if (t != null) return t.gameObject;
			}
			return null;
		}
	}
}

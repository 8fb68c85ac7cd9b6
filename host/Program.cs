using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Host {
	/// <summary>
	/// dotnet run --project host -- [fight [--mode M] [--map ID] [--hero ID] [--enemy ID] [--auto]
	///                                      [--planet SYSTEM/PLANET] [--node NAME]]
	///                               [--seconds N] [--save FILE]
	/// Starts the game at the loader scene and reads the player's input from standard input, one line each.
	/// </summary>
	public static class Program {
		public static int Main(string[] args) {
			Fight fight = null;
			float seconds = 3;
			string save = Path.Combine(Directory.GetCurrentDirectory(), "game.playerprefs.json");
			for (int i = 0; i < args.Length; i++) {
				switch (args[i]) {
				case "fight": fight = new Fight(); seconds = 400; break;
				case "--mode": fight.mode = (GameType)Enum.Parse(typeof(GameType), args[++i], true); break;
				case "--map": fight.map = args[++i]; break;
				case "--hero": fight.hero = args[++i]; break;
				case "--enemy": fight.enemy = args[++i]; break;
				case "--planet": fight.planet = args[++i]; break;
				case "--node": fight.node = args[++i]; break;
				case "--auto": fight.auto = true; break;
				case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
				case "--save": save = args[++i]; break;
				default: Console.Error.WriteLine("unknown argument: " + args[i]); return 2;
				}
			}
			var host = new GameHost(save);
			host.WatchUi();
			if (fight != null) host.StartFight(fight);
			else {
				host.Start(false);
				host.Frames(1); // the loader goes on to the menu, so the first line finds it
			}
			if (Console.IsInputRedirected) {
				string line;
				while (!Application.quitRequested && (line = Console.ReadLine()) != null) host.Execute(line);
			}
			host.Seconds(seconds);
			host.Quit();
			host.PrintSave();
			return 0;
		}
	}
}

using System;
using System.Globalization;
using System.IO;

namespace Host {
	/// <summary>
	/// dotnet run --project host -- [fight] [--seconds N] [--save FILE]
	/// Starts the game at the loader scene and reads the player's input from standard input, one line each.
	/// </summary>
	public static class Program {
		public static int Main(string[] args) {
			bool toGame = false;
			float seconds = 3;
			string save = Path.Combine(Directory.GetCurrentDirectory(), "game.playerprefs.json");
			for (int i = 0; i < args.Length; i++) {
				switch (args[i]) {
				case "fight": toGame = true; break;
				case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
				case "--save": save = args[++i]; break;
				default: Console.Error.WriteLine("unknown argument: " + args[i]); return 2;
				}
			}
			var host = new GameHost(save);
			host.Start(toGame);
			if (Console.IsInputRedirected) {
				string line;
				while ((line = Console.ReadLine()) != null) host.Execute(line);
			}
			host.Seconds(seconds);
			return 0;
		}
	}
}

using System;
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game anew: engine and statics reset, PlayerPrefs cleared (kept in memory
/// only), and the game's log captured.
/// </summary>
public abstract class TestBase {
	protected readonly GameHost host;
	protected readonly List<string> log = new List<string>();

	protected TestBase() {
		host = new GameHost(null);
		PlayerPrefs.DeleteAll();
		Debug.output = s => log.Add(s);
	}

	protected T Find<T>(string path) where T : Component {
		GameObject g = GameHost.FindPath(path);
		Assert.NotNull(g);
		return g.GetComponent<T>();
	}

	protected void Play(params string[] lines) {
		foreach (string l in lines) host.Execute(l);
	}

	/// <summary>Runs frames until the condition holds; fails after the simulated seconds given.</summary>
	protected void RunUntil(Func<bool> done, float maxSeconds) {
		for (float t = 0; t < maxSeconds; t += GameHost.FrameTime) {
			if (done()) return;
			host.Frames(1);
		}
		Assert.True(done(), "not reached in " + maxSeconds + " s");
	}
}

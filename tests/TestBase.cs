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
}

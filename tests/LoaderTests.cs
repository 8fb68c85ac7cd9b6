/*
 * Checks, through the host's start and frame stepping, that the loader opens the menu or the fight
 * scene depending on the flag passed to Start. It also checks that AutoDisable hides its object on
 * a timer that restarts each time the object is enabled.
 */
using Host;
using UnityEngine;
using Xunit;

public class LoaderTests : TestBase {
	[Fact]
	public void LoaderOpensTheMenuOrTheAskedFightAndClearsTheRequest() {
		host.Start(false);
		host.Frames(1);
		Assert.Equal(Scenes.Menu, host.Scene);
		Assert.True(BufferManager.loaded);
		Assert.Equal(50, Application.targetFrameRate);

		host.Start(true);
		host.Frames(1);
		Assert.Equal(Scenes.Fight, host.Scene);
		Assert.False(BufferManager.toGame);
	}
}

public class SmallScriptTests : TestBase {
	[Fact]
	public void AutoDisableHidesAfterItsLifetimeAndRearmsOnEnable() {
		var g = new GameObject("fx");
		var ad = g.AddComponent<AutoDisable>();
		ad.SetLifeTime(0.1f);
		host.Seconds(0.08f);
		Assert.True(g.activeSelf);
		host.Seconds(0.06f);
		Assert.False(g.activeSelf);

		g.SetActive(true);
		host.Seconds(0.06f);
		Assert.True(g.activeSelf);
		host.Seconds(0.1f);
		Assert.False(g.activeSelf);

		// A negative lifetime keeps the object shown for good.
		ad.lifeTime = -1;
		g.SetActive(true);
		host.Seconds(1);
		Assert.True(g.activeSelf);
	}

}

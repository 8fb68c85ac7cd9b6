// Stand-in for the Google Play games services client (sign-in, achievements, leaderboards). There is no
// network: it is never signed in, logs what it is asked and answers as offline (callbacks get false).
using System;
using UnityEngine;

public class GPSManager : SingletonGame<GPSManager> {

	public void UnLockAchievement(string achievementId, Action<bool> callback = null) {
		Debug.Log("[GPS] UnLockAchievement " + achievementId + " (offline)");
		if (callback != null) callback(false);
	}

	/// <summary>Progress in percent, kept within 0..100.</summary>
	public void SetProgressAchievement(string achievementId, int percent) {
		Debug.Log("[GPS] SetProgressAchievement " + achievementId + " " + Mathf.Clamp(percent, 0, 100) + "% (offline)");
	}

	/// <summary>Reads the unlocked achievements from the service: offline, so the callback gets false.</summary>
	public void SyncAchievements(Action<bool> callback) {
		Debug.Log("[GPS] SyncAchievements (offline)");
		if (callback != null) callback(false);
	}

	public void PutStoryLevel() { Debug.Log("[GPS] PutStoryLevel (offline)"); }
	public void PutStoryScore() { Debug.Log("[GPS] PutStoryScore (offline)"); }
	public void PutNetWorth() { Debug.Log("[GPS] PutNetWorth (offline)"); }
	public void PutPowerRating() { Debug.Log("[GPS] PutPowerRating (offline)"); }
}

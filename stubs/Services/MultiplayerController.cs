// Stand-in for the multiplayer server client (the real-time room the game joins for a Multiplayer match).
// There is no network: the opponent is one that is ready at once and sends no moves. Every message the
// game sends is logged and counted.
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerController {
	static MultiplayerController instance;
	/// <summary>The one client; set it to null to start afresh.</summary>
	public static MultiplayerController Instance {
		get { return instance ?? (instance = new MultiplayerController()); }
		set { instance = value; }
	}

	/// <summary>Outgoing state updates per second (GameManager sends one every 1/updateTimesPerSec real seconds).</summary>
	public static float updateTimesPerSec = 10;
	/// <summary>How many more times (one per frame) a one-off action message is sent again after the first.</summary>
	public static int messageRepeat = 3;

	/// <summary>The local player's team (0 or 1); the opponent has the other.</summary>
	public int myTeamId = 0;
	public string enemyHeroId = "Goku";
	public string enemyEmblemId = "";
	public int enemyEmblemLevel = 0;
	/// <summary>The opponent's upgrade levels: Health, Mana, Armor, Resist, Melee, Spell.</summary>
	public int[] enemyStats = new int[6];
	public bool isEnemyReady = true;
	/// <summary>The lobby screen listening for room events (none here).</summary>
	public object lobbyListener;
	/// <summary>Where the count of messages sent and received is shown.</summary>
	public Text txtSendGotInfo;
	public int sentCount, gotCount;

	void Sent(string what) {
		sentCount++;
		Debug.Log("[Multiplayer] " + what);
	}

	/// <summary>Shows the counts of messages sent and received; true starts the count afresh.</summary>
	public void ShowSendGotInfo(bool restart) {
		if (restart) sentCount = gotCount = 0;
		if (txtSendGotInfo != null) txtSendGotInfo.text = "Sent: " + sentCount + " Got: " + gotCount;
	}

	public void SendReady() { Sent("SendReady"); }
	public void SendMyUpdate(int heightLevel, float dashX, float fireX, float fireY, bool isHeavy) {
		Sent("SendMyUpdate height " + heightLevel + " dashX " + dashX + " fire (" + fireX + ", " + fireY + ") heavy " + isHeavy);
	}
	public void SendChangeHeight(int heightLevel) { Sent("SendChangeHeight " + heightLevel); }
	public void SendMelee() { Sent("SendMelee"); }
	public void SendFocus(bool isOn) { Sent("SendFocus " + isOn); }
	public void SendShield() { Sent("SendShield"); }
	public void SendStartMedium(int skillSlot, int forceCrit) { Sent("SendStartMedium slot " + skillSlot + " forceCrit " + forceCrit); }
	public void SendReleaseMedium(int totalMult, Vector2 firePos) { Sent("SendReleaseMedium mult " + totalMult + " at " + firePos); }
	public void SendCancelMedium() { Sent("SendCancelMedium"); }
	public void LeaveRoom() { Debug.Log("[Multiplayer] LeaveRoom"); }
}

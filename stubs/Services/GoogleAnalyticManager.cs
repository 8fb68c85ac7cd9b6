// Stand-in for the analytics service client: no network, each event is only logged.
using UnityEngine;

public class GoogleAnalyticManager : MonoBehaviour {
	public void ReportEvent(EventCategory category, string label) {
		Debug.Log("[Analytics] " + category + ": " + label);
	}
}

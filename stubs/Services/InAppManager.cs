// Stand-in for the in-app billing client: no store and no network. A purchase answers unpaid
// (success false) unless a test's own call sets answerPaid. (PurchaseCallBack is the game's, src/Rooster.)
using System;
using UnityEngine;

namespace Rooster {
	public class InAppManager : MonoBehaviour {
		/// <summary>Only a test sets this: purchases then answer paid.</summary>
		public bool answerPaid;

		public void PurchaseProduct(string sku, Action<PurchaseCallBack> callback) {
			Debug.Log("[Billing] PurchaseProduct " + sku + (answerPaid ? " (paid: set by a test)" : " (no store: unpaid)"));
			if (callback != null) callback(new PurchaseCallBack { success = answerPaid });
		}
	}
}

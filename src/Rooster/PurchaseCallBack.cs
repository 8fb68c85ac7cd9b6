/*
 * Holds whether a purchase succeeded.
 */
namespace Rooster {
	public class PurchaseCallBack {
		public bool success;
	}
}

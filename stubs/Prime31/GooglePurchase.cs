// Stand-in for Prime31's GooglePurchase: a purchase made through the GoogleIAB stand-in (it carries no signature).
namespace Prime31
{
	public class GooglePurchase
	{
		static int nextOrder = 1;

		public GooglePurchase(string sku, string developerPayload)
		{
			productId = sku;
			this.developerPayload = developerPayload ?? string.Empty;
			// Order IDs come from a static counter shared by every purchase in the process,
			// counting up from TEST.1, where Google Play would issue them.
			orderId = "TEST." + nextOrder++;
			purchaseToken = System.Guid.NewGuid().ToString("N");
			purchaseTime = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			originalJson = "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + productId + "\",\"purchaseTime\":" + purchaseTime
				+ ",\"purchaseState\":0,\"developerPayload\":\"" + this.developerPayload + "\",\"purchaseToken\":\"" + purchaseToken + "\"}";
			signature = string.Empty;
		}

		public string productId { get; private set; }
		public string orderId { get; private set; }
		public string purchaseToken { get; private set; }
		public string developerPayload { get; private set; }
		public long purchaseTime { get; private set; }
		public string originalJson { get; private set; }
		public string signature { get; private set; }
	}
}

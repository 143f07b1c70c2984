// Stand-in for Prime31's Android in-app billing plug-in (GoogleIAB): it answers unpaid; a purchase succeeds only after a test's own call to SetNextPurchaseSucceeds(true).
using System.Collections.Generic;

namespace Prime31
{
	public static class GoogleIAB
	{
		static bool nextPurchaseSucceeds;
		static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

		public static bool LoggingEnabled { get; private set; }
		public static bool AutoVerifySignatures { get; private set; } = true;
		public static bool Initialized { get; private set; }

		// Test entry only: the next purchaseProduct call succeeds instead of being cancelled. Defaults to false; the game and the host never set it.
		public static void SetNextPurchaseSucceeds(bool succeeds)
		{
			nextPurchaseSucceeds = succeeds;
		}

		// Purchases made and not yet consumed.
		public static IList<GooglePurchase> OwnedPurchases
		{
			get { return owned.AsReadOnly(); }
		}

		public static void enableLogging(bool shouldEnable)
		{
			LoggingEnabled = shouldEnable;
		}

		public static void setAutoVerifySignatures(bool shouldVerify)
		{
			AutoVerifySignatures = shouldVerify;
		}

		public static void init(string publicKey)
		{
			Initialized = true;
			GoogleIABManager.RaiseBillingSupported();
		}

		// Answers every asked SKU with product data and the purchases still owned for them.
		public static void queryInventory(string[] skus)
		{
			if (!Initialized)
			{
				GoogleIABManager.RaiseQueryInventoryFailed("Billing service is not set up");
				return;
			}
			List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
			List<GooglePurchase> purchases = new List<GooglePurchase>();
			foreach (string sku in skus)
			{
				infos.Add(new GoogleSkuInfo(sku));
				purchases.AddRange(owned.FindAll(p => p.productId == sku));
			}
			GoogleIABManager.RaiseQueryInventorySucceeded(purchases, infos);
		}

		public static void purchaseProduct(string sku)
		{
			purchaseProduct(sku, string.Empty);
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			if (!nextPurchaseSucceeds)
			{
				GoogleIABManager.RaisePurchaseFailed("User canceled", -1005);
				return;
			}
			nextPurchaseSucceeds = false;
			GooglePurchase purchase = new GooglePurchase(sku, developerPayload);
			owned.Add(purchase);
			GoogleIABManager.RaisePurchaseSucceeded(purchase);
		}

		public static void consumeProduct(string sku)
		{
			GooglePurchase purchase = owned.Find(p => p.productId == sku);
			if (purchase == null)
			{
				GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku);
				return;
			}
			owned.Remove(purchase);
			GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase);
		}
	}
}

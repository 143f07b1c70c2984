using System;
using System.Collections.Generic;
using NORBERIO;
using UnityEngine;

/// <summary>
/// List of objects in the "shop"
/// </summary>
public class ProductAsset : ScriptableObject
{
	/// <summary>
	/// Setting this to true stops it being initialised again
	/// </summary>
	static bool init = false;

	/// <summary>
	/// The unparsed database csv
	/// </summary>
	public TextAsset csv;

	/// <summary>
	/// The public key generated when setting up this app's google play store
	/// </summary>
	public string publicAndroidStoreKey;

	/// <summary>
	/// Shop item data
	/// </summary>
	[Serializable]
	public class Data
	{
		/// <summary>
		/// A title/description of the item
		/// </summary>
		public string title;

		/// <summary>
		/// An icon describing what the item is
		/// </summary>
		public string icon;

		/// <summary>
		/// Key denoting what currency buys this item
		/// </summary>
		public string currency;

		/// <summary>
		/// How many items
		/// </summary>
		public int amount;

		/// <summary>
		/// Cost of the item as listed in the product data
		/// </summary>
		public string cost;

		/// <summary>
		/// Monetary cost of the item in real money
		/// </summary>
		public string Cost
		{
			// Creates the store product lazily when the price is first shown, so items not set up
			// at Init still register.
			get
			{
				// Even though product is validated as available at game load
				// if iap isn't set up with the app store it'll still show as unavailable
				// so at the last minute I have to set the product up
				if (product == null)
				{
					// Also covers items that were marked unavailable and so were skipped by Init.
					var prod = new MonstersProduct(this);
					LGSingleton<PurchaseManager>.Instance.AddProduct(prod);
					product = prod;
				}
				return product.ProductPrice;
			}
		}

		/// <summary>
		/// Unique ID in the store used to get the object
		/// </summary>
		public string storeKey;

		/// <summary>
		/// Is the in-app purchase unit available?
		/// </summary>
		public bool available;

		public MonstersProduct product;
		public int originalAmount;

		/// <summary>
		/// A longer description, used for displaying purchase confirmation
		/// </summary>
		public string description;
		public string bonusValue;

		public void SuccessfulPurchase()
		{
			// Currency keys must be exactly "soft", "hard" or "third"; any other key grants
			// nothing but still saves.
			if (currency == "soft")
			{
				Messenger.Broadcast<int>("Mod_SoftCurrency", amount);
			}
			else
			if (currency == "hard")
			{
				Messenger.Broadcast<int>("Mod_HardCurrency", amount);
			}
			else
			if (currency == "third")
			{
				Messenger.Broadcast<int>("Mod_ThirdCurrency", amount);
			}

			// Save monies
			Messenger.Broadcast("SaveData");
		}
	}

	/// <summary>
	/// List of items to buy
	/// </summary>
	public List<Data> items;

	public Data Get(string key)
	{
		// Looks up by store key, while ParseServer matches existing rows by title.
		return items.Find(delegate(Data d) { return d.storeKey == key; });
	}

	/// <summary>
	/// Parses server data. The data format is defined in comments for the class
	/// </summary>
	/// <param name="serverData">Server data.</param>
	public void ParseServer (string serverData)
	{
		List<List<string>> lines = CSVParser.Parse(serverData);

		// start at 1 to skip for csv header
		for (int i = 1; i < lines.Count && lines[i].Count > 0; ++i)
		{
			List<string> bits = lines[i];

			string key = bits[0]; // 0 - row id
			// The row id is compared with title, not storeKey; a row whose title changes adds a
			// new item instead of updating.
			Data data = items.Find(delegate(Data d) { return d.title == key; }); // Find existing

			if (data == null)
			{
				// Not existing? Make a new one
				data = new Data();
				items.Add(data);
			}

			data.title = bits[1];
			data.currency = bits[2];
			data.amount = int.Parse(bits[3]);
			// Keeps the sheet amount so later changes to amount can be compared with or reset to
			// it.
			data.originalAmount = data.amount;
			data.cost = bits[4];
			data.storeKey = bits[5];
			data.available = bits[6] == "Y";
			data.description = bits[7];
			data.bonusValue = bits[8];
			data.icon = bits[9];
		}

		// Init does nothing after the first call, so products for items added by a later parse are
		// made only when Cost is read.
		Init();
	}

	public void Init()
	{
		// Guards against registering the same products with PurchaseManager twice.
		if (init == true) return;
		init = true;
		// This fetches the store price done in app so it can be displayed in shop
		foreach (Data item in items)
		{
			// Unavailable items get no product here; Cost will create one if it is ever read.
			if (item.available == true)
			{
				// Create from store key and amount of currency
				MonstersProduct monstersProduct = new MonstersProduct(item);
				LGSingleton<PurchaseManager>.Instance.AddProduct(monstersProduct);

				// Copy all the details below to a new object
				item.product = monstersProduct;
			}
		}
	}

	public class MonstersProduct : PurchaseManager.InAppProduct
	{
		Data Data;

		public MonstersProduct (Data data) : base()
		{
			// Monetary cost
			this.Product = data.storeKey;

			this.Data = data;
		}

		/// <summary>
		/// Left empty because currency is granted in HandlePurchaseValidationSuccess instead.
		/// </summary>
		public override void DeliverContent ()
		{
		}

		public override void HandlePurchaseValidationSuccess (string transactionIdentifier)
		{
			// Currency is only granted after the purchase is validated, not when it merely
			// completes.
			this.Data.SuccessfulPurchase();

			// Analytics
			var data = new Dictionary<string, string>
			{
				{ "Type", this.Data.currency.ToString().ToUpper() },
				{ "Amount", this.Data.amount.ToString() },
				{ "Key", this.Data.storeKey },
				{ "ID", transactionIdentifier }
			};
			Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "PURCHASE_IAP", data, false);
		}

		public override void HandlePurchaseCancelled (string message)
		{
			Messenger.Broadcast<string, string, string>("AlertPopup", "Purchase Cancelled", message, "Icon_dollar");
		}

		public override void HandlePurchaseError (string message)
		{
			Messenger.Broadcast<string, string, string>("AlertPopup", "Purchase Error", message, "Icon_dollar");
		}

		public override void HandlePurchaseFailed (string message)
		{
			Messenger.Broadcast<string, string, string>("AlertPopup", "Purchase Failed", message, "Icon_dollar");
		}

		public override void HandlePurchaseValidationError (string transactionIdentifier)
		{
			Messenger.Broadcast<string, string, string>("AlertPopup", "Purchase Validation Error", string.Format("Transaction ID: {0}", transactionIdentifier), "Icon_dollar");
		}

		public override void HandlePurchaseValidationFailed (string transactionIdentifier)
		{
			Messenger.Broadcast<string, string, string>("AlertPopup", "Purchase Validation Failed", string.Format("Transaction ID: {0}", transactionIdentifier), "Icon_dollar");
		}

		public override void StartPurchase(string contextOfOffer)
		{
			base.StartPurchase(contextOfOffer);
		}
	}
}

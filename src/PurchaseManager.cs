/*
 * Drives Google Play in-app billing through the Prime31 GoogleIAB plugin and a game server: it
 * initializes billing, loads store data for registered products, buys, verifies receipts on the
 * server, consumes the purchase and then redeems server-side items to deliver content. Every step
 * is asynchronous, and each callback writes its result into the shared currentPurchase and calls
 * ProcessPendingPurchases, which picks the next piece of work by priority. Setup must run first,
 * then RequestProducts once products are added, and purchases are only accepted in the Ready
 * state. InAppProduct subclasses receive the outcome hooks, while PendingPurchase carries each
 * purchase's step and caller callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using NORBERIO;
using NORBERIO.Network;
using Logger = DisableLogging.Logger;

public class PurchaseManager : LGSingleton<PurchaseManager> 
{
	/// <summary>
	/// Declaration order matters: AttemptProductRequest compares with &lt;, so every value declared
	/// before Initialized counts as not yet initialized.
	/// </summary>
	public enum State 
	{
		Unsupported,
		Uninitialized,
		Initializing,
		Initialized,
		RequestingProducts,
		MissingProducts,
		Ready,
		ProcessingPurchases
	}
	
	public State CurrentState { get; private set; }
	/// <summary>
	/// Products registered by the game; every step looks up its product here by store ID through
	/// FindProduct.
	/// </summary>
	private List<InAppProduct> availableProducts = new List<InAppProduct>();
	
	/// <summary>
	/// Work queue for ProcessPendingPurchases: new purchases go to the front, owned store purchases
	/// replace its contents after each inventory query, and CompletePurchase removes finished
	/// entries but keeps FailedToVerify and FailedToUse ones for a later retry.
	/// </summary>
	private List<PendingPurchase> pendingPurchases = new List<PendingPurchase>();
	
	/// <summary>
	/// Request body reused for every receipt check; cleared before each request and again in
	/// CompletePurchase.
	/// </summary>
	private Hashtable postData = new Hashtable();
	private const int MAX_QUERY_ATTEMPTS = 5;
	/// <summary>
	/// Counts failed inventory queries; nothing shown here resets it, so the limit spans the life
	/// of this instance.
	/// </summary>
	private int queryAttempts;
	
	/// <summary>
	/// The entry the current asynchronous step works on; store, consume and server callbacks all
	/// write their result to it, so the flow relies on one step being in flight at a time.
	/// </summary>
	private PendingPurchase currentPurchase;
	/// <summary>
	/// Server items still to redeem; UseNextItem takes the first element each round and removes it
	/// once the server answers.
	/// </summary>
	private ArrayList verifiedItems;
	
	#region Setup
	/// <summary>
	/// Subscribes the purchase and consume handlers for the life of the singleton; billing support
	/// handlers are added in Setup and inventory handlers per request. Debug builds also turn on
	/// plugin logging.
	/// </summary>
	protected override void Init()
	{
		base.Init();
		
		CurrentState = State.Uninitialized;
				
		GoogleIABManager.consumePurchaseFailedEvent += HandleConsumePurchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += HandleConsumePurchaseSucceededEvent;
		GoogleIABManager.purchaseSucceededEvent += HandlePurchaseSucceededEvent;						
		GoogleIABManager.purchaseFailedEvent += HandlePurchaseFailed;						
		
		if(Debug.isDebugBuild)
			GoogleIAB.enableLogging(true);
	}
	
	/// <summary>
	/// Removes the handlers added in Init so a destroyed instance gets no more purchase or consume
	/// events.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		GoogleIABManager.consumePurchaseFailedEvent -= HandleConsumePurchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent -= HandleConsumePurchaseSucceededEvent;
		GoogleIABManager.purchaseSucceededEvent -= HandlePurchaseSucceededEvent;						
		GoogleIABManager.purchaseFailedEvent -= HandlePurchaseFailed;						
	}
	
	/// <summary>
	/// Only the first call does anything; HandleBillingSupported or HandleBillingNotSupported then
	/// moves the state to Initialized or Unsupported, which decides whether a waiting product
	/// request goes on.
	/// </summary>
	public void Setup()
	{		
		if(CurrentState == State.Uninitialized)
		{
			CurrentState = State.Initializing;
	
			GoogleIABManager.billingSupportedEvent += HandleBillingSupported;
			GoogleIABManager.billingNotSupportedEvent += HandleBillingNotSupported;
		
			GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
		}
	}
	#endregion
	#region Products
	/// <summary>
	/// Only IDs in this list are sent to the store, so products must be added before
	/// RequestProducts sends its query.
	/// </summary>
	public void AddProduct(InAppProduct newProduct)
	{
		availableProducts.Add(newProduct);
	}

	public void ClearProducts()
	{
		availableProducts.Clear();
	}
	
	/// <summary>
	/// Also called by name through Invoke for delayed retries, so renaming it would break the
	/// retry.
	/// </summary>
	public void RequestProducts()
	{
		StartCoroutine(AttemptProductRequest());
	}
	
	IEnumerator AttemptProductRequest()
	{
		Logger.Log("PURCHASE MANAGER: Waiting for initialization");
		// Polls once per frame; by declaration order Unsupported, Uninitialized and Initializing
		// keep it waiting, and any state from Initialized onward lets it go on.
		while(CurrentState < State.Initialized)
			yield return null;			
		
		Logger.Log("PURCHASE MANAGER: Completed initialization");

		CurrentState = State.RequestingProducts;
		// Every registered product ID is queried; the answer arrives in
		// HandleProductRequestComplete or HandleProductRequestFailed.
		List<string> pendingProductRequests = new List<string>();
		for(int i = 0; i < availableProducts.Count; i++)
		{			
			Logger.Log("PURCHASE MANAGER: Pending " + i + availableProducts[i].ProductName);
			pendingProductRequests.Add(availableProducts[i].Product);
		}
		
		// Whichever handler runs removes both subscriptions, so each retry subscribes afresh
		// without stacking handlers.
		GoogleIABManager.queryInventorySucceededEvent += HandleProductRequestComplete;
		GoogleIABManager.queryInventoryFailedEvent += HandleProductRequestFailed;
				
		GoogleIAB.queryInventory(pendingProductRequests.ToArray());
	}
	
	void HandleProductRequestFailed (string message)
	{
		queryAttempts++;
		Logger.LogWarning("PurchaseManager::HandleProductRequestFailed(string): Product request failed [" + message + "]. Attempt " + queryAttempts);
		
		GoogleIABManager.queryInventorySucceededEvent -= HandleProductRequestComplete;
		GoogleIABManager.queryInventoryFailedEvent -= HandleProductRequestFailed;
		
		CurrentState = State.MissingProducts;
		
		// With the limit of 5: failures 1 to 4 retry after 2 seconds, the 5th turns off automatic
		// signature checking and retries at once, and a 6th marks billing Unsupported.
		if(queryAttempts < MAX_QUERY_ATTEMPTS)
			Invoke("RequestProducts", 2f);
		else if(queryAttempts == MAX_QUERY_ATTEMPTS)
		{
			Logger.LogError("PurchaseManager Max query attempts - trying once more without verifying signatures to purge corrupted purchases");
			GoogleIAB.setAutoVerifySignatures(false);
			RequestProducts();
		}
		else
		{
			Logger.LogError("PurchaseManager Max query attempts exceeded. Disbaled IAPs");
			CurrentState = State.Unsupported;
		}
	}
	#endregion
	#region Purchasing
	/// <summary>
	/// Acts only when Ready; in any other state the request is dropped without calling
	/// onPurchaseComplete.
	/// </summary>
	public void AttemptPurchaseProduct(string productID, string contextOfOffer, PendingPurchase.PendingPurchaseDelegate onPurchaseComplete)
	{
		Logger.Log("PurchaseManager::PurchaseProduct(string, string): Current state is [" + CurrentState + "]." );

		if(CurrentState == State.Ready)
		{
			// A new entry starts in Nothing, the enum default, so the next pass starts its store
			// purchase.
			PendingPurchase pendingPurchase = new PendingPurchase(productID, contextOfOffer, onPurchaseComplete);
			
			// Front insertion makes it the first Nothing entry that ProcessPendingPurchases finds.
			pendingPurchases.Insert(0, pendingPurchase);
			
			// Older entries that failed verification or item use go back into their step, so each
			// new purchase also retries them.
			for(int i = 0; i < pendingPurchases.Count; i++)
			{
				PendingPurchase pp = pendingPurchases[i];
				
				switch(pp.State)
				{
				case PendingPurchase.PurchaseState.FailedToVerify:
					pp.State = PendingPurchase.PurchaseState.Verification;
					break;
				case PendingPurchase.PurchaseState.FailedToUse:
					pp.State = PendingPurchase.PurchaseState.Use;
					break;
				}
			}
			
			ProcessPendingPurchases();
		}
		
	}
	
	/// <summary>
	/// Runs the queue only when Ready, so no pass starts while another step is still waiting for a
	/// callback.
	/// </summary>
	public void AttemptProcessPendingPurchases()
	{
		if(CurrentState == State.Ready)
		{	
			ProcessPendingPurchases();	
		}
	}
	
	/// <summary>
	/// Starts the store purchase for an entry in Nothing; the result returns through
	/// HandlePurchaseSucceededEvent or HandlePurchaseFailed, which both act on currentPurchase.
	/// </summary>
	void ProcessPurchase(PendingPurchase pendingPurchase)
	{
		if(pendingPurchase.State == PendingPurchase.PurchaseState.Nothing)
		{
			InAppProduct product = FindProduct(pendingPurchase.ProductID);
			
			if(product == null)
			{
				Logger.LogError("PurchaseManager::AttemptProductPurchase(PendingPurchase): Couldn't find InAppProduct for productID [" + pendingPurchase.ProductID + "].");
				// Failed entries are skipped by later passes and removed by CompletePurchase.
				pendingPurchase.State = PendingPurchase.PurchaseState.Failed;
				ProcessPendingPurchases();
			}
			else
			{
				product.StartPurchase(pendingPurchase.ContextOfOffer);
				GoogleIAB.purchaseProduct (pendingPurchase.ProductID);
			}
		}
		else
		{
			Logger.LogError("PurchaseManager::AttemptProductPurchase(PendingPurchase): Purchase state for PendingPurchase was invalid. Should never get here.");
			ProcessPendingPurchases();
		}
	}
	
	/// <summary>
	/// Scheduler for all purchase work, re-entered after every step and idle until the server
	/// connection is initialized. Priority: the first entry in Nothing is bought, else the first in
	/// Verification has its receipt checked, else any entry in Use triggers redeeming server items,
	/// else the pass ends in CompletePurchase. Example: with a new entry in Nothing and an old one
	/// in Verification, the new one is bought first and the old one verified on a later pass.
	/// </summary>
	void ProcessPendingPurchases()
	{
		if(LGServerCommunication.Initialized)
		{
		
			// Leaving Ready blocks AttemptPurchaseProduct and AttemptProcessPendingPurchases until
			// CompletePurchase sets Ready again.
			CurrentState = State.ProcessingPurchases;
			
			Logger.Log("HEREIAM: Processing your purchases.");

			currentPurchase = pendingPurchases.Find(x => x.State == PendingPurchase.PurchaseState.Nothing);
			
			if(currentPurchase != null)
			{
				ProcessPurchase(currentPurchase);
				return;
			}
			
			Logger.Log("HEREIAM: Passed nothing.");
			
			currentPurchase = pendingPurchases.Find(x => x.State == PendingPurchase.PurchaseState.Verification);
			
			if(currentPurchase != null)
			{
				Logger.Log("HEREIAM: In ur verification.");
				
					Logger.Log("HEREIAM: In ur performing verification.");
					
					PerformReceiptVerification(currentPurchase.Data);
					
					return;
				
			}

			Logger.Log("HEREIAM: Passed ur verification.");

			currentPurchase = pendingPurchases.Find(x => x.State == PendingPurchase.PurchaseState.Use);
			
			if(currentPurchase != null)
			{
				Logger.Log("HEREIAM: Using ur items.");
					
					UseAllItems();
					return;
			}
		
			CompletePurchase();
		}
	}
	#endregion
	#region Item Usage
	/// <summary>
	/// Redeems every item the server holds for the user, not only the one for currentPurchase; if
	/// the fetch fails, all Use entries become FailedToUse.
	/// </summary>
	void UseAllItems()
	{
		LGServerCommunication.Instance.GetUserItems(delegate(LGServerCommunication.LGResponse userItemsResponse)
		{
			if(userItemsResponse.Success)
			{
				verifiedItems = userItemsResponse.Object["items"] as ArrayList;
				UseNextItem();
			}
			else
				UseItemError();
		});
	}
	
	/// <summary>
	/// Handles one item per server round trip and calls itself from the callback until the list is
	/// empty, then marks the remaining Use entries Success and goes back to the scheduler.
	/// </summary>
	void UseNextItem()
	{
		if(verifiedItems.Count > 0)
		{			
			Hashtable userItem = verifiedItems[0] as Hashtable;
			
			LGServerCommunication.Instance.UseItem((int)(userItem["order_id"]), delegate(LGServerCommunication.LGResponse useItemResponse)
			{
				// Removed before the result is checked, so a failed item is not sent again in this
				// run.
				verifiedItems.Remove(userItem);
				
				if(useItemResponse.Success)
				{
					// The item's order_info holds the store product ID that decides which product
					// delivers content.
					string orderID = userItem["order_info"] as string;
					InAppProduct product = FindProduct(orderID);
					
					if(product == null)
					{
						Logger.LogError("PurchaseManager::UseNextItem(void): Couldn't find InAppProduct for productID [" + orderID + "].");
					}
					else
					{
						product.DeliverContent();
					}
				}
				else
				{
					Logger.LogError("PurchaseManager::UseNextItem(void): Error using item [" + useItemResponse.Error + "].");
					UseItemError();
				}
				
				// Runs after success and failure alike; entries already turned into FailedToUse
				// stay that way when the list runs out.
				UseNextItem();
					
			});
		}
		else
		{
			for(int i = 0; i < pendingPurchases.Count; i++)
			{
				PendingPurchase pp = pendingPurchases[i];
				
				if(pp.State == PendingPurchase.PurchaseState.Use)
					pp.State = PendingPurchase.PurchaseState.Success;
			}
			
			ProcessPendingPurchases();
		}
	}
	
	/// <summary>
	/// FailedToUse entries survive CompletePurchase and are put back to Use by the next
	/// AttemptPurchaseProduct.
	/// </summary>
	void UseItemError()
	{
		for(int i = 0; i < pendingPurchases.Count; i++)
		{
			PendingPurchase pp = pendingPurchases[i];
			
			if(pp.State == PendingPurchase.PurchaseState.Use)
				pp.State = PendingPurchase.PurchaseState.FailedToUse;
		}
		
		ProcessPendingPurchases();
	}
	#endregion
	#region Consumption
	/// <summary>
	/// Consuming ends ownership at the store, so later inventory queries stop returning this
	/// purchase; the outcome arrives in the consume handlers.
	/// </summary>
	public void ConsumeProduct(GooglePurchase googlePurchase)
	{
		GoogleIAB.consumeProduct(googlePurchase.productId);
	}
	
	void HandleBillingSupported()
	{
		CurrentState = State.Initialized;
	}
	
	void HandleBillingNotSupported(string message)
	{
		CurrentState = State.Unsupported;
		Logger.LogWarning("PurchaseManager::HandleBillingNotSupported(string): Billing is not supported on this device [" + message + "].");
	}
	
	/// <summary>
	/// Fills store data into matching products, becomes Ready only if this request was the one in
	/// progress, then rebuilds the queue from purchases the store still reports as owned, so
	/// unconsumed purchases from earlier runs are verified and consumed.
	/// </summary>
	void HandleProductRequestComplete (List<GooglePurchase> googlePurchases, List<GoogleSkuInfo> googleSkus)
	{
		GoogleIABManager.queryInventorySucceededEvent -= HandleProductRequestComplete;
		GoogleIABManager.queryInventoryFailedEvent -= HandleProductRequestFailed;
			
		for(int i = 0; i < googleSkus.Count; i++)
		{
			GoogleSkuInfo sku = googleSkus[i];
			InAppProduct product = FindProduct(sku.productId);
			if(product == null)
			{
				Logger.LogError("PurchaseManager::HandleProductRequestComplete(List<GooglePurchase>, List<GoogleSkuInfo>): Couldn't find InAppProduct for productID [" + sku.productId + "].");
			}
			else
			{
				product.SetProductData(sku.title, sku.description, sku.price, sku.priceCurrencyCode, sku.type);
			}
		}
					
		if(CurrentState == State.RequestingProducts)
			CurrentState = State.Ready;
		

		// Clearing also drops any retained FailedToVerify and FailedToUse entries; only what the
		// store still reports comes back.
		pendingPurchases.Clear();
		for(int k = 0; k < googlePurchases.Count; k++)
		{
			PendingPurchase pp = new PendingPurchase(googlePurchases[k].productId , "Previous Session", null);
			pp.Data = googlePurchases[k];
			// Restored entries carry no callback and the context "Previous Session", and skip
			// buying since the receipt is already known.
			pp.State = PendingPurchase.PurchaseState.Verification;
			pendingPurchases.Add(pp);
		}
		
		
		AttemptProcessPendingPurchases();
	}
	#endregion
	#region Event Handling
	/// <summary>
	/// Verified, set only by a valid server answer, decides between Use, which leads to item
	/// redemption, and FailedToVerify with the validation-failed hook.
	/// </summary>
	void HandleConsumePurchaseSucceededEvent (GooglePurchase googlePurchase)
	{
		InAppProduct product = FindProduct(currentPurchase.ProductID);
		
		if(product == null)
		{
			Logger.LogError("PurchaseManager::HandleConsumePurchaseSucceededEvent(GooglePurchase): Could not find product with matching ID [" + currentPurchase.ProductID + "].");
			
			currentPurchase.State = PendingPurchase.PurchaseState.FailedToVerify;			
		}
		else
		{				
			if(currentPurchase.Verified)
			{
				currentPurchase.State = PendingPurchase.PurchaseState.Use;
				product.HandlePurchaseValidationSuccess(googlePurchase.originalJson);
			}
			else
			{
				currentPurchase.State = PendingPurchase.PurchaseState.FailedToVerify;	
				product.HandlePurchaseValidationFailed(googlePurchase.originalJson);
			}
		}
														
		ProcessPendingPurchases();		
	}
	
	/// <summary>
	/// Consuming failed, so the entry returns to FailedToVerify and is verified and consumed again
	/// on the next retry.
	/// </summary>
	void HandleConsumePurchaseFailedEvent (string message)
	{
		
		currentPurchase.State = PendingPurchase.PurchaseState.FailedToVerify;	

		InAppProduct product = FindProduct(currentPurchase.ProductID);
		
		if(product == null)
		{
			Logger.LogError("PurchaseManager::HandleConsumePurchaseFailedEvent(string): Could not find product with matching ID [" + currentPurchase.ProductID + "].");
		}
		else
		{				
			product.HandlePurchaseError(message);
		}
		
								
		ProcessPendingPurchases();
	}
	
	void HandlePurchaseSucceededEvent (GooglePurchase googlePurchase)
	{
		EtceteraAndroid.hideProgressDialog();
		
		Logger.Log("PurchaseManager::HandlePurchaseSucceededEvent(GooglePurchase): Successfull google purchase for ID [" + googlePurchase.productId + "].");
		
		// The receipt is kept for the server check, and the Verification state makes the next pass
		// send it.
		currentPurchase.Data = googlePurchase;
		currentPurchase.State = PendingPurchase.PurchaseState.Verification;
		
		ProcessPendingPurchases();
	}
	
	/// <summary>
	/// The error code picks which product hook runs and whether the entry ends Cancelled or Failed;
	/// CompletePurchase removes both after their callback.
	/// </summary>
	void HandlePurchaseFailed (string message, int response)
	{
		EtceteraAndroid.hideProgressDialog();
						
		Logger.LogError("PurchaseManager::HandlePurchaseFailed(string, int): Purchase failed with message [" + message + "] and response [" + response +"].");
		
		InAppProduct product = FindProduct(currentPurchase.ProductID);

		if(response == -1005) // User Cancelled
		{
			if(product == null)
			{
				Logger.Log("PurchaseManager::HandlePurchaseFailed(string, int): Could not find product with matching ID [" + currentPurchase.ProductID + "].");
			}
			else
			{				
				product.HandlePurchaseCancelled (message);
			}
			
			currentPurchase.State = PendingPurchase.PurchaseState.Cancelled;	
		}
		else
		{
			if(product == null)
			{
				Logger.Log("PurchaseManager::HandlePurchaseFailed(string, int): Could not find product with matching ID [" + currentPurchase.ProductID + "].");
			}
			else
			{				
				product.HandlePurchaseFailed (message);
			}
			
			currentPurchase.State = PendingPurchase.PurchaseState.Failed;	
		}
		
		
		ProcessPendingPurchases();
		
	}
	#endregion
	#region Receipt Validation	
	
	/// <summary>
	/// Sends the original purchase JSON and its signature to the game server; the answer goes to
	/// HandleReceiptVerificationResult.
	/// </summary>
	void PerformReceiptVerification(GooglePurchase googlePurchase)
	{
		postData.Clear();
		
		postData["data"] = googlePurchase.originalJson;
		postData["signature"] = googlePurchase.signature;

		Logger.Log("PurchaseManager::HandlePurchaseAwaitingVerification(GooglePurchase): Starting receipt verification.");
					
		LGServerCommunication.Instance.VerifyReceipt(postData, delegate(LGServerCommunication.LGResponse serverResponse) {
			
			HandleReceiptVerificationResult(serverResponse);
					
			});			
	}
	
	/// <summary>
	/// Any server reply leads to consuming the purchase, with only the status "valid" setting
	/// Verified; a server error leaves it unconsumed in FailedToVerify so it can be checked again.
	/// </summary>
	void HandleReceiptVerificationResult(LGServerCommunication.LGResponse serverResponse)
	{		
		InAppProduct product = FindProduct(currentPurchase.ProductID);
		
		if(product == null)
		{
			Logger.Log("PurchaseManager::HandleReceiptVerificationResult(LGServerCommunication.LGResponse): Could not find product with matching ID [" + currentPurchase.ProductID + "].");
			
			currentPurchase.State = PendingPurchase.PurchaseState.FailedToVerify;	
			ProcessPendingPurchases();
		}
		else if(serverResponse.Success)
		{			
			string status = serverResponse.Object["status"] as string;
			
			if(status.Equals("valid"))
			{					
				Logger.Log("PurchaseManager::HandleReceiptVerificationResult(LGServerCommunication.LGResponse): Receipt validation successful.");				
				
				currentPurchase.Verified = true;
				
				ConsumeProduct(currentPurchase.Data);
			}
			else
			{
				Logger.Log("PurchaseManager::HandleReceiptVerificationResult(LGServerCommunication.LGResponse): Receipt validation failed.");

				ConsumeProduct(currentPurchase.Data);
			}
		}
		else
		{						
			Logger.Log("PurchaseManager::HandleReceiptVerificationResult(LGServerCommunication.LGResponse): Error in receipt validation: " + serverResponse.Error.Error);
		
			currentPurchase.State = PendingPurchase.PurchaseState.FailedToVerify;	
			product.HandlePurchaseValidationError(currentPurchase.Data.originalJson);	
	
			ProcessPendingPurchases();
		}
	}
	
	#endregion
	#region Utility functions
	/// <summary>
	/// Returns the first product whose store ID matches exactly, or null when none does.
	/// </summary>
	InAppProduct FindProduct(string productID)
	{
		return availableProducts.Find(x => x.Product.Equals(productID));
	}
	
	/// <summary>
	/// Ends a pass: fires each entry's callback with its current state, then removes every entry
	/// except FailedToVerify and FailedToUse ones. Because PendingPurchase clears its callback
	/// after firing, retained entries never report again.
	/// </summary>
	void CompletePurchase()
	{
		postData.Clear();
		CurrentState = State.Ready;
		
		for(int i = 0; i < pendingPurchases.Count; i++)
		{
			PendingPurchase pp = pendingPurchases[i];
			
			pp.CompletePurchase();
			
			switch(pp.State)
			{
			case PendingPurchase.PurchaseState.Nothing:
			case PendingPurchase.PurchaseState.Verification:
			case PendingPurchase.PurchaseState.Use:
				Logger.LogError("PurchaseManager::CompletePurchase(void): Invalid purchase state found for pending purchase [" + pp.State + "].");
				pendingPurchases.Remove(pp);
				// Steps back after removal so the entry that moved into this index is not skipped.
				i--;
				break;
			case PendingPurchase.PurchaseState.Cancelled:
			case PendingPurchase.PurchaseState.Failed:
			case PendingPurchase.PurchaseState.Success:
				pendingPurchases.Remove(pp);
				i--;
				break;
			}
		}				
	
	}
	#endregion
	
	#region Helper classes
	/// <summary>
	/// Base for a sellable item: the game sets its name and store ID, the inventory query fills
	/// store data through SetProductData, and PurchaseManager calls the hooks as a purchase moves
	/// on; DeliverContent runs when a redeemed server item names this product.
	/// </summary>
	public abstract class InAppProduct
	{
		public string Name { get; private set; }
		public string Product { get; protected set; }
		public bool Loaded { get; set; }
		
		public string ProductName { get; private set; }
		public string ProductPrice { get; private set; }
		public string ProductDescription { get; private set; }
		public string ProductCurrencyCode { get; private set; }
		public string ProductType { get; private set; }	
	
		protected string contextOfOffer;
		
		public abstract void DeliverContent();
		
		public InAppProduct() {}
				
		public InAppProduct(string name, string product)
		{
			Name = name;
			Product = product;
		}

		public void SetProductData(string name, string description, string price, string currencyCode, string type)
		{
			ProductName = name;
			ProductDescription = description;
			ProductPrice = price;
			ProductCurrencyCode = currencyCode;
			ProductType = type;	
			
			// Loaded shows that the store answered for this product.
			Loaded = true;
		}
		
		public virtual void StartPurchase(string contextOfOffer)
		{
			// Kept for subclasses, since the later hooks receive no context.
			this.contextOfOffer = contextOfOffer;
		}
		
		public virtual void HandlePurchaseCancelled(string message) {}
		
		public virtual void HandlePurchaseFailed(string message) {}
		
		public virtual void HandlePurchaseError(string message) {}
		
		public virtual void HandlePurchaseValidationSuccess(string transactionIdentifier) {}
		
		public virtual void HandlePurchaseValidationFailed(string transactionIdentifier) {}
		
		public virtual void HandlePurchaseValidationError(string transactionIdentifier) {}
	}
	
	/// <summary>
	/// One queued purchase: its store ID, where it was offered, its step in the flow, whether the
	/// server found it valid, and the store receipt.
	/// </summary>
	public class PendingPurchase
	{
		public enum PurchaseState
		{
			Nothing,
			Verification,
			Use,
			Cancelled,
			Failed,
			FailedToVerify,
			FailedToUse,
			Success
		}
		
		public delegate void PendingPurchaseDelegate(PurchaseState purchaseState);
		private event PendingPurchaseDelegate onPurchaseComplete;
		
		public string ProductID { get; private set; }
		public string ContextOfOffer { get; private set; }
		public PurchaseState State { get; set; }
		public bool Verified { get; set; }
		public GooglePurchase Data { get; set; }
		
		public PendingPurchase(string productID, string contextOfOffer, PendingPurchaseDelegate onPurchaseComplete)
		{
			this.ProductID = productID;
			this.ContextOfOffer = contextOfOffer;
			this.onPurchaseComplete = onPurchaseComplete;
		}
		
		/// <summary>
		/// Reports the state once and then drops the callback, so later passes over a retained
		/// entry stay silent.
		/// </summary>
		public void CompletePurchase()
		{
			if(onPurchaseComplete != null)
				onPurchaseComplete(this.State);
				
			onPurchaseComplete = null;
		}
	}
	
	#endregion
}

/*
 * One store grid entry that shows either a consumable or furniture item, which can be bought or
 * sold, or a real-money product. Set fills the card, and Refresh recomputes stock, lock state,
 * cost text and colours from the player's balances; every entry refreshes on each "BoughtItem"
 * broadcast. A tap without dragging selects the entry and shows the confirm buttons. Confirm then
 * routes to a purchase confirmation that calls Buy, to Sell, or to the purchase manager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NORBERIO;

public class StoreItem : MonoBehaviour 
{
	const float BUY_TWEEN_DURATION = 0.5f;
	const Ease BUY_TWEEN_EASE = Ease.InQuad;

	public string selectMessage;
	public string deselectMessage;
	public RewardCard cardPrefab;
	public UILabel cost;
	public UISprite currencyIcon;
	public UIPlayTween tween;
	public UIPanel panel;
	public UIWidget widget;
	public GameObject confirmButtons;
	public UIDragScrollView dragScroll;
	public UILabel quantity;
	public UILabel lockedLabel;
	public UIButton costButton;
	public UILabel currencySymbol;
	public GameObject deluxeCost;
	public UILabel deluxeThird;
	public UILabel deluxeSoft;
	
	/// <summary>
	/// Extra units added to the displayed stock count alongside the item's own quantity.
	/// </summary>
	public int inRoomQuantity;
	
	RewardCard card;
	ConsumableData itemData;
	RarityData rarity;
	string itemType;
	/// <summary>
	/// Set when a drag begins, so the next release scrolls instead of selecting.
	/// </summary>
	bool dragged;
	bool selected;
	Vector3 origPos;
	bool selling;
	ProductAsset.Data moneyData;
	BoxCollider collider;

	void Start()
	{
		// Every entry refreshes after any purchase, so its affordability colours stay current.
		Messenger.AddListener("BoughtItem", Refresh);
		Messenger.AddListener<bool>("ToggleStoreCardColliders", EnableCollider);
	}

	void EnableCollider(bool value)
	{
		if(collider == null)
			collider = GetComponent<BoxCollider>();
		collider.enabled = value;
	}

	void CheckCard()
	{
		// The card is instantiated once and reused across Set calls, and its panel is moved onto
		// the parent's layer.
		if(card == null)
		{
			card = Instantiate(cardPrefab) as RewardCard;
			card.transform.parent = tween.transform;
			card.transform.localPosition = Vector3.zero;
			NGUITools.SetLayer(panel.gameObject, transform.parent.gameObject.layer);
		}
	}

	public void Set(ConsumableData data, string type, bool sell, bool show)
	{
		itemType = type;
		itemData = data;
		selling = sell;
		// For a currency type of "soft" this gives the sprite "Icon_soft_currency".
		currencyIcon.spriteName = string.Format("Icon_{0}_currency", itemData.CurrencyType);
		currencyIcon.MakePixelPerfect();
		currencyIcon.gameObject.SetActive(true);
		currencySymbol.gameObject.SetActive(false);

		CheckCard();

		// Initial pos and size
		card.transform.localScale = Vector3.one;
		card.furniture.gameObject.SetActive(true);
		// Quantity starts at zero scale so Refresh can bounce it in when stock exists.
		quantity.transform.localScale = Vector3.zero;

		if(show)
			Show();
	}

	public void CheckVisibility()
	{
		StartCoroutine(RefreshVisibility());
	}
	
	IEnumerator RefreshVisibility()
	{
		// Polls once per frame until the card's furniture renders or this entry is deactivated,
		// and shows the item only in the first case.
		while(!card.furniture.isVisible && gameObject.activeSelf)
		{
			yield return null;
		}
		
		if(card.furniture.isVisible)
			Show();
	}

	public void Show()
	{
		card.Set(itemData, itemData.packSize);
	
		Refresh();
	}

	public void Set(ProductAsset.Data data)
	{
		if(collider == null)
			collider = GetComponent<BoxCollider>();
		moneyData = data;
		itemType = "money";
		itemData = null;
		selling = false;
		
		// Money products have no ConsumableData, so the card is built from a reward keyed by the
		// store key.
		Reward reward = new Reward(itemType, data.storeKey);
		
		CheckCard();
		card.Set(reward, 1);
		card.transform.localScale = Vector3.one;

		quantity.gameObject.SetActive(false);
		lockedLabel.gameObject.SetActive(false);

		string costStr = data.Cost;
		if(string.IsNullOrEmpty(costStr))
			costStr = "$0.00";
		// The cost string splits at its first digit: "$4.99" gives the symbol "$" and the cost
		// "4.99". With no digit the index becomes 0, so the symbol is empty and the whole string
		// is the cost.
		int costNumsStart = costStr.IndexOfAny("0123456789".ToCharArray());
		if(costNumsStart < 0)
			costNumsStart = 0;
		
		cost.gameObject.SetActive(true);
		deluxeCost.SetActive(false);

		cost.color = new Color32(249, 246, 226, 255);
		cost.text = costStr.Substring(costNumsStart);
		
		currencyIcon.gameObject.SetActive(false);
		currencySymbol.gameObject.SetActive(true);
		currencySymbol.text = costStr.Substring(0,costNumsStart);

		selected = false;

		lockedLabel.gameObject.SetActive(false);
		cost.gameObject.SetActive(true);
		costButton.normalSprite = "rec_btn";
	}

	void Refresh()
	{
		if(itemData == null)
			return;
		
		if(collider == null)
			collider = GetComponent<BoxCollider>();
		// Update quantity
		quantity.text = string.Format(Utils.Localize("StoreStock"), itemData.Quantity + inRoomQuantity);
		quantity.gameObject.SetActive(itemData.Quantity + inRoomQuantity > 0);
		if(itemData.Quantity + inRoomQuantity > 0)
			DOTween.To(()=> quantity.transform.localScale, s => quantity.transform.localScale = s, 
			           Vector3.one, 0.25f).SetEase(Ease.OutBounce);
		else
			quantity.transform.localScale = Vector3.zero;
		
		cost.gameObject.SetActive(false);
		deluxeCost.gameObject.SetActive(false);
		
		//variables we need later
		FurnitureData data = null;
		int currPlayerLevel = Messenger.Request<int>("Get_Level");
		bool mythicalFurnitureUnlocked = false;

		//make sure furniture hasn't been unlocked mythically
		data = DatabaseAsset<FurnitureData>.Get(itemData.key);
		// Legendary furniture counts as unlocked when any set case has a mythical theme equal to
		// the furniture's theme, which bypasses the level check.
		if(data != null && data.rarity == "legendary")
		{
			foreach(var caseData in DatabaseAsset<CaseData>.Where(c => c.IsSet))
			{
				if(caseData.mythicalTheme == data.theme)
				{
					mythicalFurnitureUnlocked = true;
				}
			}
		}
		//if mythical reward hasn't been picked check level
		if(!mythicalFurnitureUnlocked && currPlayerLevel < itemData.LevelUnlocked && !selling)
		{
			// Locked entries, which occur only when not selling, show the unlock level, disable
			// the collider so taps are ignored and use the disabled button sprite; legendary ones
			// replace the level with a placeholder.
			lockedLabel.gameObject.SetActive(true);
			lockedLabel.text = string.Format(Utils.Localize("UnlocksAtText"), itemData.LevelUnlocked);
			card.Locked();
			costButton.normalSprite = "rec_btn_disable";
			collider.enabled = false;
			//if it's legendary furniture that hasn't been unlocked yet, set text to something to tease the player
			if(data != null && data.rarity == "legendary")
				lockedLabel.text = "??????????";
		}
		else
		{
			collider.enabled = true;
			lockedLabel.gameObject.SetActive(false);
			costButton.normalSprite = "rec_btn";
			
			//figure out if this is a deluxe item
			if(itemType == "furniture")
				data = itemData as FurnitureData;
			
			// Furniture with a third-currency cost is deluxe and shows both prices instead of the
			// single cost label.
			if(itemType == "furniture" && data.ThirdCost > 0)
			{
				deluxeCost.SetActive(true);
				
				if(!selling)
				{
					deluxeSoft.text = data.Cost.ToString();
					deluxeThird.text = data.ThirdCost.ToString();
					
					//soft currency
					int softCurrency = Messenger.Request<int>("Get_SoftCurrency");
					// A price above the player's balance of that currency turns red.
					if(itemData.Cost > softCurrency)
					{
						deluxeSoft.color = ColourPalette.invalidRed;
					}
					else
					{
						deluxeSoft.color = ColourPalette.lightBiege;
					}
					
					//third currency
					int thirdCurrency = Messenger.Request<int>("Get_ThirdCurrency");
					if(data.ThirdCost > thirdCurrency)
					{
						deluxeThird.color = ColourPalette.invalidRed;
					}
					else
					{
						deluxeThird.color = ColourPalette.lightBiege;
					}
				}
				else
				{
					// Sell prices are half the buy price using integer division, so 75 shows 37.
					deluxeSoft.text = (data.Cost / 2).ToString();
					deluxeThird.text = (data.ThirdCost / 2).ToString();
					deluxeSoft.color = ColourPalette.greenHeader;
					deluxeThird.color = ColourPalette.greenHeader;
				}
			}
			else //this stuff gets set if we aren't Deluxe
			{
				cost.gameObject.SetActive(true);
				
				//figure out what currency we are using
				int currencyAmount;
				// Any currency type other than "soft" is checked against the hard currency
				// balance.
				if(itemData.CurrencyType == "soft")
					currencyAmount = Messenger.Request<int>("Get_SoftCurrency");
				else
					currencyAmount = Messenger.Request<int>("Get_HardCurrency");
				
				if(selling)
				{
					cost.color = new Color32(130, 188, 0, 255);
					cost.text = (itemData.Cost / 2).ToString();
				}
				else
				{
					if(itemData.Cost > currencyAmount)
						cost.color = new Color32(171, 22, 43, 255);
					else
						cost.color = new Color32(249, 246, 226, 255);
					
					cost.text = itemData.Cost.ToString();
				}	
			}
		}
		
		selected = false;
	}
	
	void OnPress(bool isDown)
	{
		if(!isDown)
		{
			// Only a release that was not part of a drag, on an unlocked entry, toggles selection;
			// a dragged release just clears the drag flag.
			if(!dragged && !lockedLabel.gameObject.activeSelf)
			{
				if(!selected)
					Select();
				else 
					Messenger.Broadcast(deselectMessage);
			}
			else
			{
				dragged = false;
			}
		}
	}

	void Select()
	{
		// Ignored while more than one finger is down.
		if(Input.touchCount > 1)
			return;
		if(!selected)
		{
			selected = true;
			tween.Play(true);
			confirmButtons.SetActive(true);
			// Raising the panel and widget depth draws the selected card above its neighbours;
			// Deselect restores 2 and 0.
			panel.depth = 4;
			widget.depth = 51;
			dragScroll.enabled = false;

			Messenger.Broadcast("StoreItemSelected");
			Messenger.Broadcast(selectMessage, this);
		}
	}

	public void Deselect()
	{
		selected = false;
		panel.depth = 2;
		widget.depth = 0;
		tween.Play(false);
		confirmButtons.SetActive(false);
	}

	public void OnTweenComplete()
	{
	}

	public void Confirm()
	{
		if(selling)
		{
			// Selling goes ahead only for soft or third currency items; any other type does
			// nothing.
			if(itemData.CurrencyType == "soft" ||
			   itemData.CurrencyType == "third")
			{
				Sell();
			}
		}
		else
		{
			if(itemType == "money")
			{
				Messenger.Broadcast("BoughtItem");

				Messenger.Broadcast("ConfirmedPurchase");
				Messenger.Broadcast(deselectMessage);
				// The purchase request passes an empty callback, so this entry does not react to
				// its outcome here.
				PurchaseManager.Instance.AttemptPurchaseProduct(moneyData.storeKey, "StoreFront",state=>{});
				Messenger.Broadcast<int>("Mod_TotalPurchases", 1);
			}
			else
			{
				FurnitureData data = itemData as FurnitureData;
				// Deluxe furniture asks for both soft and third currency in one confirmation, with
				// Buy as its callback.
				if(itemType == "furniture" && data != null && data.ThirdCost > 0)
				{
					ConfirmInfo ci = new ConfirmInfo();
					ci.soft = data.Cost;
					ci.third = data.ThirdCost;
					ci.callback = Buy;
					Messenger.Broadcast<ConfirmInfo>("MakePurchase", ci);
				}
				else
				{
					// Single-currency items fill only the matching cost field; a type other than
					// soft or hard sends no confirmation.
					if(itemData.CurrencyType == "soft")
					{
						ConfirmInfo ci = new ConfirmInfo();
						ci.soft = itemData.Cost;
						ci.callback = Buy;
						Messenger.Broadcast<ConfirmInfo>("MakePurchase", ci);
					}
					else if(itemData.CurrencyType == "hard")
					{
						ConfirmInfo ci = new ConfirmInfo();
						ci.hard = itemData.Cost;
						ci.callback = Buy;
						Messenger.Broadcast<ConfirmInfo>("MakePurchase", ci);
					}
				}
			}
		}
	}

	public void Deny()
	{
		Messenger.Broadcast(deselectMessage);
	}

	void Sell()
	{
		Messenger.Broadcast("SoldItem");
		
		Messenger.Broadcast(deselectMessage);
		// Give currency for refund
		FurnitureData data = itemData as FurnitureData;
		// Refunds half of both the soft and third costs, rounded down by integer division.
		Messenger.Broadcast<int>("Mod_SoftCurrency", data.Cost / 2);
		Messenger.Broadcast<int>("Mod_ThirdCurrency", data.ThirdCost / 2);
		itemData.ModifyQuantity(-1);
		
		// At zero stock the entry is hidden and the grid is asked to reposition; otherwise the
		// counts are refreshed.
		if(itemData.Quantity <= 0)
		{
			gameObject.SetActive(false);
			Messenger.Broadcast("RepositionStoreGrid");
		}
		else
		{
			Refresh();
		}
		
		Dictionary<string, string> parameters = new Dictionary<string, string>{{"Type", itemType}, {"Key", itemData.key}};
		
		//Add category info to parameters.
		if(itemType == "furniture")
		{
			FurnitureData furnitureData = DatabaseAsset<FurnitureData>.Get(itemData.key);
			parameters.Add("Category", furnitureData.tag);
		}
		
		Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "SELL_STORE", parameters, false);
	}

	void Buy()
	{
		Reward.AddToInventory(itemType, itemData.key);
		Messenger.Broadcast<string>("ItemBought", itemData.key);
		Messenger.Broadcast(deselectMessage);
		Messenger.Broadcast("SaveData");
		Messenger.Broadcast("ConfirmedPurchase");
		
		Dictionary<string, string> parameters = new Dictionary<string, string>{{"Type", itemType}, {"Key", itemData.key}};
		
		//Add category info to parameters.
		if(itemType == "furniture")
		{
			FurnitureData furnitureData = DatabaseAsset<FurnitureData>.Get(itemData.key);
			parameters.Add("Category", furnitureData.tag);
			
			// Store analytics
			Messenger.Broadcast<string>("Bought_{0}_Furniture", furnitureData.tag);
			
			// The tabs are shown before the GameObject.Find call below, which finds only active
			// objects and looks up the tab named after the furniture tag.
			Messenger.Broadcast("ShowStoreFurnitureTabs");
			
			GameObject tab = GameObject.Find(string.Format("FurnitureTabs/Grid/{0}", furnitureData.tag));
			// Local position is saved so the card can snap back after flying to the tab.
			Vector3 startLocalPos = card.furniture.transform.localPosition;
			
			// Move card up to furniture tabs
			DOTween.To(()=> card.furniture.transform.position, p => card.furniture.transform.position = p, 
			           tab.transform.position, BUY_TWEEN_DURATION)
				.SetDelay(0.15f)
				.SetEase(BUY_TWEEN_EASE)
					.OnUpdate(
					delegate
					{
						// Depth is reapplied on every tween update, which keeps the flying card
						// above the other entries.
						panel.depth = 4;
						widget.depth = 51;
					})
					.OnComplete(
					delegate
						{
							panel.depth = 2;
							widget.depth = 0;
							card.furniture.transform.localPosition = startLocalPos;

							tab.transform.DOPunchScale(Vector3.one/1f, BUY_TWEEN_DURATION/2f, 10, 1f)
								.OnComplete(()=>
							{
								// The store refresh is broadcast only after the tab punch ends,
								// unlike the immediate broadcast for other item types.
								Messenger.Broadcast("BoughtItem");

								DOTween.To(()=> tab.transform.localScale, s => tab.transform.localScale = s, 
								           Vector3.one, BUY_TWEEN_DURATION)
									.OnComplete(
										delegate
										{
											Messenger.Broadcast("HideStoreFurnitureTabs");
										});
							});
						});
			
			// In parallel, the card shrinks to half size over the same delay and duration, then
			// reappears from zero with a bounce.
			DOTween.To(()=> card.furniture.transform.localScale, p => card.furniture.transform.localScale = p, 
			           new Vector3(.5f, .5f, 0f), BUY_TWEEN_DURATION)
				.SetDelay(0.15f)
				.SetEase(BUY_TWEEN_EASE)
					.OnComplete(
					delegate
					{
						card.furniture.transform.localScale = Vector3.zero;
						DOTween.To(()=> (Vector2)card.furniture.transform.localScale, p => card.furniture.transform.localScale = (Vector3)p, 
						           Vector2.one, 0.25f).SetEase(Ease.OutBounce);
					});
		}
		else
		{
			// Update store immediately
			Messenger.Broadcast("BoughtItem");
		}
		
		Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "PURCHASE_STORE", parameters, false);
	}

	/// <summary>
	/// Marks the press as a drag so OnPress skips selection on release.
	/// </summary>
	void OnDragStart()
	{
		dragged = true;
	}

	public void UnloadFurnitureTexture()
	{
		card.UnloadFurnitureTexture();
	}
}

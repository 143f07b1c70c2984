/*
 * Hosts a lazily created GuestbookCard in a list item and chooses between an info button and a
 * level-up button with its cost. Set creates the card on first use, fills it and configures the
 * buttons from the Guestbook. Releasing a press that was not a drag broadcasts ShowVipInfo with
 * the progress, card and item.
 */
using UnityEngine;
using DG.Tweening;

public class GuestbookItem : MonoBehaviour
{
	public GameObject alert;

	public GuestbookCard cardPrefab;
	public Transform cardParent;

	public GameObject infoButton;
	public GameObject levelUpButton;
	public UISprite currencyIcon;
	public UILabel amountLabel;

	GuestbookCard card;
	Guestbook.Progress progress;

	BoxCollider collider;

	void Start()
	{
		Messenger.AddListener<bool>("ToggleStoreCardColliders", EnableCollider);
	}

	void EnableCollider(bool value)
	{
		// The collider is looked up on the first toggle and cached.
		if (collider == null)
			collider = GetComponent<BoxCollider>();

		collider.enabled = value;
	}

	void CheckCard()
	{
		// The card is created once and reused by later Set calls.
		if (card == null)
		{
			card = Instantiate(cardPrefab) as GuestbookCard;
			card.transform.parent = cardParent;
			card.transform.localPosition = Vector3.zero;
		}
	}

	public void Set(string monsterName, Guestbook.Progress _progress, Guestbook _guestbook)
	{
		CheckCard();
		progress = _progress;
		card.transform.localScale = Vector3.one;
		card.Set(monsterName, _progress);

		if (_guestbook.CanLevelUp(_progress.monster.key))
		{
			infoButton.SetActive(false);
			levelUpButton.SetActive(true);
			GetComponent<BloopOnPress>().target = levelUpButton.transform;
			var nextLevel = _guestbook.GetVipLevel(_progress.monster.key).nextLevel;
			// The icon follows the next level's cost currency: third currency or soft.
			currencyIcon.spriteName = (nextLevel.levelUpCostType == CurrencyType.THIRD) ? "Icon_third_currency" : "Icon_soft_currency";
			currencyIcon.MakePixelPerfect();
			amountLabel.text = nextLevel.levelUpCost.ToString();
		}
		else
		{
			infoButton.SetActive(true);
			levelUpButton.SetActive(false);
			GetComponent<BloopOnPress>().target = infoButton.transform;
		}
	}

	public void ClickInfo()
	{
		Messenger.Broadcast("ShowVipInfo", progress, card, this);
	}

	/// <summary>
	/// Set when a drag starts and cleared on the next release, so a release that ends a drag does
	/// not open the info view.
	/// </summary>
	bool dragged;

	void OnDragStart()
	{
		dragged = true;
	}

	void OnPress(bool isDown)
	{
		if (!isDown)
		{
			if (dragged)
				dragged = false;
			else
				ClickInfo();
		}
	}
}

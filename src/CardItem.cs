/*
 * Draggable card entry: Initialize fills it from a CardData; a drop far enough right calls the
 * card's Use, then waits for a success message to hide it, spend one card and broadcast rewards
 * and a save.
 */
using UnityEngine;

public class CardItem : UIDragDropItem
{

	public CardData card;
	public UILabel nameLabel;
	public UILabel descriptionLabel;
	public UISprite icon;
	public UILabel quantityLabel;

	private Transform oldRoot;

	public void Initialize(CardData data)
	{
		card = data;
		nameLabel.text = card.Title.Localize();
		descriptionLabel.text = card.description.Localize(); 
		icon.spriteName = card.icon;
		icon.MakePixelPerfect();
		quantityLabel.text = card.Quantity.ToString();
	}

	protected override void OnDragDropStart()
	{
		oldRoot = UIDragDropRoot.root;
		UIDragDropRoot.root = CardMenu.dragDropRoot;
		base.OnDragDropStart();
	}

	protected override void OnDragDropRelease(GameObject surface)
	{
		// Compares the item's screen x with its own widget width: a width of 200 dropped at x 350
		// counts as a use.
		if (UICamera.currentCamera.WorldToScreenPoint(transform.position).x > GetComponent<UIWidget>().width){
			print("Drop good");
            // Listeners are added before Use so a result broadcast during Use is still heard;
            // either outcome removes both listeners.
            Messenger.AddListener("CardSucceeded", OnCardSucceeded);
            Messenger.AddListener("CardFailed",StopListening);
			card.Use();
		}
		else{
			print("No good");
		}
		base.OnDragDropRelease(surface);
		UIDragDropRoot.root = oldRoot;
	}

	void OnCardSucceeded()
	{
		gameObject.SetActive(false);
		card.Quantity--;
		Messenger.Broadcast("CardUsed");
		Messenger.Broadcast("XpBurst");
		Messenger.Broadcast("CoinBurstCenter");
        Messenger.Broadcast("SaveData");
		StopListening();
	}

	void StopListening()
	{
        Messenger.RemoveListener("CardSucceeded", OnCardSucceeded);
        Messenger.RemoveListener("CardFailed", StopListening);
	}

}

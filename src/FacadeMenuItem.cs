/*
 * One draggable facade entry. A press released without dragging selects it. Selecting unselects
 * the previous static currentItem, then broadcasts the facade if any are left, or an out-of-stock
 * alert and a null facade otherwise. A static menuShrunk flag, set by shrink and expand messages,
 * makes a selection request the menu to expand.
 */
using UnityEngine;

public class FacadeMenuItem : UIDragDropItem {
	public UISprite thumbnail;
	public UILabel title;
	public UILabel desc;
	public UILabel countLabel;
	public UISprite fill;
	public GameObject lockIcon;
	public GameObject indicator;

	/// <summary>
	/// Shared by all items so only one keeps the selected fill.
	/// </summary>
	static private FacadeMenuItem currentItem = null;
	private FacadeData data;
	private Color ogColor;
	private Color ogEffectColor;
	private bool colorSet;
	private bool dragged;

	/// <summary>
	/// Static, so every item's listener writes the same flag.
	/// </summary>
	static private bool menuShrunk;

	public string Key {
		get {
			if (data != null) {
				return data.key;
			}

			return string.Empty;
		}
	}

	protected override void OnDragDropStart() {

	}

	void Start() {
		Messenger.AddListener("ShrinkFacadeMenu", ActivateExpand);
		Messenger.AddListener("ExpandFacadeMenu", DeactivateExpand);
	}

	/// <summary>
	/// Marks the press as a drag so its release does not select the item.
	/// </summary>
	void OnDrag(Vector2 delta) {
		dragged = true;
		Unselect();
	}

	void OnPress(bool isDown) {
		if (isDown) {
			fill.color = new Color32(130, 188, 0, 255);
			dragged = false;
		} else if (!dragged) {
			Select();
		}
	}

	public void Select() {
		if (currentItem) {
			currentItem.Unselect();
		}

		// Needs Set to have been called first, because it reads data. A quantity of 0 or less goes
		// to the out-of-stock branch.
		if (data.Quantity > 0) {
			currentItem = this;
			Messenger.Broadcast("SetCurrentFacade", data);
			fill.color = new Color32(130, 188, 0, 255);
			// Clears the new flag. The indicator updates on the next Refresh.
			data.IsNew = false;
		} else {
			Unselect();
			Messenger.Broadcast("AlertPopup", "Out of Facade", "You don't have any more of that facade! Travel to find more.", "Icon_facade");
			Messenger.Broadcast<FacadeData>("SetCurrentFacade", null);
		}

		if (menuShrunk) {
			Messenger.Broadcast("ExpandFacadeMenu");
		}
	}

	public void Unselect() {
		fill.color = new Color32(248, 246, 226, 255);
	}

	public void Set(FacadeData d) {
		data = d;
		Refresh();
	}

	public void Refresh() {
		thumbnail.spriteName = data.thumbnail;
		title.text = Utils.Localize(data.title);
		int required = data.levelUnlocked;

		// The original title colours are captured once, so each refresh restores them.
		if(!colorSet) {
			ogColor = title.color;
			ogEffectColor = title.effectColor;
			colorSet = true;
		}

		title.color = ogColor;
		title.effectColor = ogEffectColor;

		desc.text = Localization.Get(data.description);
		countLabel.text = data.Quantity.ToString();
		if (data.IsNew) {
			indicator.SetActive(true);
		} else {
			indicator.SetActive(false);
		}
	}

	private void ActivateExpand() {
		menuShrunk = true;
	}

	private void DeactivateExpand() {
		menuShrunk = false;
	}
}

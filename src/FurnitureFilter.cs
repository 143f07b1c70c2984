/*
 * A menu tab that filters the shared furniture menu by type and value. When activated with a
 * current room, it sets the filter, repopulates and rescrolls the menu, and highlights the
 * matching slots for a tag filter or all slots otherwise. Deselecting while the count badge is
 * shown clears the new flag on unlocked furniture with that tag. An "OpenFurnitureTab" message
 * with a matching type and value clicks the tab.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;

public class FurnitureFilter : MenuTab {
	/// <summary>
	/// Static and looked up by name once, then shared by every filter.
	/// </summary>
	static private FurnitureMenu furnitureMenu;

	public Texture2D disabledSprite;
	public string type;
	public string value;
	public UILabel numberLabel;
	public bool showNoFurniture;
	public bool hasSlot;

	void Awake() {
		if (!furnitureMenu) {
			furnitureMenu = GameObject.Find("FurnitureMenu").GetComponent<FurnitureMenu>();
		}

		Messenger.AddListener<string, string>("OpenFurnitureTab", OpenFurnitureTab);
	}

	public override void Deselect() {
		base.Deselect();
		if (numberLabel.gameObject.activeInHierarchy) {
			// Matches furniture by tag against value whatever the filter type.
			var furniture = DatabaseAsset<FurnitureData>.Where(e => e.tag == value && e.unlocked);
			foreach (var f in furniture) {
				f.IsNew = false;
			}
			numberLabel.gameObject.SetActive(false);
		}
	}

	protected override void OnActivate() {
		base.OnActivate();
		var room = Messenger.Request<GridObject>("GetCurrentRoom");

		if (room) {
			furnitureMenu.filterType = type;
			furnitureMenu.filterValue = value;
			furnitureMenu.PopulateMenu();
			furnitureMenu.SendMessage("ResetScroll");

			if (type == "tag") {
				room.SendMessage("HighlightSlots", value);
			} else {
				room.SendMessage("HighlightSlots", "all");
			}
		}
	}

	private void OpenFurnitureTab(string t, string v) {
		if (t == type && v == value) {
			OnClick();
		}
	}
}

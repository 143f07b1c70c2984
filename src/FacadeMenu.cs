/*
 * Fills a fixed pool of menu items with facade data and can select one by key. PopulateMenu pairs
 * facades, sorted by unlock level, with pool items in order. Unlocked facades show and bind their
 * item, locked ones hide it, and leftover items are hidden. RefreshMenu requests the current level
 * before populating, while level-ups pass the new level directly.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class FacadeMenu : MonoBehaviour {
	public List<FacadeMenuItem> menuItems;
	public UIGrid grid;
	public UIScrollView scrollView;

	void Start() {
		Messenger.AddListener<int>("LevelUp", PopulateMenu);
		Messenger.AddListener("RefreshFacadeMenu", RefreshMenu);
		Messenger.AddListener("OpenFacade", OnOpen);
		Messenger.AddListener("CloseFacades", OnClose);
		Messenger.AddListener<string>("SetSelectedFacade", SetCurrent);
		RefreshMenu();
	}

	public void RefreshMenu() {
		PopulateMenu(Messenger.Request<int, string>("GetInt", "Level"));
	}

	public void PopulateMenu(int level) {
		// Includes facades unlocking up to one level ahead; for example, level 4 admits
		// levelUnlocked up to 5.
		var levelSorted = DatabaseAsset<FacadeData>
			.Where(f => level + 1 >= f.levelUnlocked)
			.OrderBy(f => f.levelUnlocked);

		var menuIter = menuItems.GetEnumerator();

		foreach (var data in levelSorted) {
			// When there are more facades than pool items, the extra facades are dropped.
			if (!menuIter.MoveNext()) {
				break;
			}

			// check if entry is unlocked
			if (data.unlocked) {
                // enable the menu item
                var item = menuIter.Current;
				item.gameObject.SetActive(true);
				item.Set(data);
				item.name = data.key;
			} else {
				// disable the menu item
				menuIter.Current.gameObject.SetActive(false);
            }
		}

		// Hides pool items left unpaired with any facade.
		while (menuIter.MoveNext()) {
			menuIter.Current.gameObject.SetActive(false);
		}

		gameObject.SetActive(true);
		grid.Reposition();
	}

	public void OnClose() {
		Messenger.Broadcast("PopUIBase");
		Messenger.Broadcast("SetCurrentState", HotelState.Idle);
	}

	public void OnOpen() {

	}

	/// <summary>
	/// Selects and centres the first item whose key matches, and does nothing when none matches.
	/// </summary>
	public void SetCurrent(string key) {
		foreach (FacadeMenuItem item in menuItems) {
			if(item.Key == key) {
				item.Select();
				scrollView.centerOnChild.CenterOn(item.transform);
				break;
			}
		}
	}
}

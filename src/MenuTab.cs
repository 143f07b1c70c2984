/*
 * Acts as one tab in a group of sibling tabs. Clicking it deselects the tab last selected under
 * the same parent and marks itself selected. It then shows its own item grid while hiding the
 * listed others, and updates the shared header text and icon. It also clicks itself once, the
 * first time its selectOnMessage is broadcast.
 */
using UnityEngine;
using System.Collections.Generic;


public class MenuTab : MonoBehaviour {

	public UISprite 					sprite;
	public Texture2D					selectedSprite;
	public Texture2D					deselectedSprite;
	
	public UIGrid 						itemGrid;
	public GameObject[]					otherGrids;
	
	public UILabel						HeaderLabel;
	public UISprite						HeaderIcon;
	
	public string						icon;
	public string						title;
	public string						selectOnMessage;
	
	bool								opened;
	
	/// <summary>
	/// Shared by all tabs, this holds the selected tab per parent transform, so each parent forms
	/// its own group.
	/// </summary>
	private static Dictionary<Transform, MenuTab> 	selected = new Dictionary<Transform, MenuTab>();
	
	// Use this for initialization
	protected virtual void Start () {
		sprite = GetComponent<UISprite>();
		Messenger.AddListener(selectOnMessage, OpenFirstTime);
	}
	
	void OpenFirstTime () {
		if ( !opened ) {
			OnClick();
			opened = true;
		}
	}

	protected virtual void OnClick () {
		// A parent seen for the first time starts with no selection, so there is nothing to
		// deselect.
		if ( !selected.ContainsKey(transform.parent) ) {
			selected.Add(transform.parent, null);
		}
		
		MenuTab last = selected[transform.parent];
		if ( last != null && last != this ) {
			last.Deselect();
		}
		
		selected[transform.parent] = this;
		Select();
		OnActivate();
		SendMessageUpwards("SelectTab", this, SendMessageOptions.DontRequireReceiver);
		Messenger.Broadcast("SelectedTab");
		Messenger.Broadcast("TabSelected", gameObject.name);
	}
	
	void OnPress (bool isDown) {
		if ( sprite ) {
			if ( isDown ) {
				// On release, the tab keeps the selected look if it is still hovered or is its
				// group's selection.
				sprite.spriteName = selectedSprite.name;
			}
			else if ( UICamera.hoveredObject != gameObject &&
					  (!selected.ContainsKey(transform.parent) || selected[transform.parent] != this)) {
				sprite.spriteName = deselectedSprite.name;
			}
		}
	}
	
	public virtual void Deselect () {
		if ( GetComponent<Collider>().enabled && sprite) {
			sprite.spriteName = deselectedSprite.name;
		}
	}
	
	public void Select () {
		if ( sprite) {
			sprite.spriteName = selectedSprite.name;
		}
	}
	
	protected virtual void OnActivate () {
		foreach ( GameObject g in otherGrids ) {
			g.SetActive(false);
		}
		
		if ( itemGrid != null ) {
			itemGrid.gameObject.SetActive(true);
			itemGrid.Reposition();
		}
		
		HeaderLabel.text = title;
		HeaderIcon.spriteName = icon;
		HeaderIcon.MakePixelPerfect();

		UIAnchor anchor = HeaderIcon.GetComponent<UIAnchor>();
		if ( anchor ) {
			// Offsets the header icon's anchor by minus half the icon's width, for example -32 for
			// a 64-pixel icon.
			anchor.pixelOffset.x = HeaderIcon.width / -2;
		}
	}
}

/*
 * Radio-style store tabs. A static field remembers the selected tab, and clicking a tab deselects
 * that one and selects itself. Selection swaps the button's normal sprite for the pressed sprite
 * captured in Start.
 */
using UnityEngine;

public class StoreTab : MonoBehaviour 
{
	static private StoreTab current;
	public StoreCategory category;
	public UIButton button;
	public UISprite sprite;
	public bool startSelected;

	private string selectedSprite;
	private string deselectedSprite;

	void Start () 
	{
		// Both sprites are captured before any Select, so Deselect can restore the original normal
		// sprite.
		selectedSprite = button.pressedSprite;
		deselectedSprite = button.normalSprite;

		if (startSelected) Select();
	}

	void OnClick()
	{
		if (current) current.Deselect();
		Select();
	}

	void Select()
	{
		button.normalSprite = selectedSprite;
		current = this;
	}

	void Deselect()
	{
		button.normalSprite = deselectedSprite;
	}
}

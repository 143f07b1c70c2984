/*
 * One cell in the furniture grid. SetKey stores the key and writes the owned count; Refresh then
 * fills the labels and sprites from the furniture, theme and rarity records. SetKey must come
 * before Refresh, because Refresh looks the data up by the stored key. Dragging the cell spawns a
 * HotelFurniture under the current room's "Furniture" child, passes the ongoing touch to it, and
 * clears the item's new flag.
 */
using UnityEngine;

/// <summary>
/// A UI Menu item that represents one type of furniture and info regarding the current player's stock
/// </summary>
public class FurnitureMenuItem : DragMenuItem
{
	public UILabel title;
	public UILabel description;
	public UILabel rate;
	public UILabel stock;
	public UILabel rarity;
    public UISprite themeIcon;
    public UISprite border;
    public UISprite indicator;

	private string furnitureKey;
    private string theme;
	private FurnitureData data;

	// Runs when this item is dragged and creates furniture that follows the player's finger
    HotelFurniture spawnedFurniture;
    /// <summary>
    /// No furniture is spawned while the level-up window is popping up, but the base drag handling
    /// still runs.
    /// </summary>
    protected override void Dragged()
    {
		base.Dragged();

        if (LevelUpWindow.IsPoppingUp)
            return;
		GameObject obj = Messenger.Request<GridObject>("GetCurrentRoom").transform.FindChild("Furniture").gameObject;
		GameObject fObj = Resources.Load<GameObject>("HotelFurniture");
		spawnedFurniture = NGUITools.AddChild(obj, fObj).GetComponent<HotelFurniture>();
		spawnedFurniture.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,Input.mousePosition.y,Input.mousePosition.z));
		spawnedFurniture.locked = false;
		spawnedFurniture.key = furnitureKey;
		spawnedFurniture.Refresh();
        // The spawned furniture is sent a press straight away, so it behaves as if the finger went
        // down on it.
        spawnedFurniture.SendMessage("OnPress", true);
		
		spawnedFurniture.gameObject.layer = 8;
		// Points NGUI's current touch at the spawned furniture, so the rest of this drag and its
		// release go to that furniture instead of this menu item.
		UICamera.currentTouch.dragged = spawnedFurniture.gameObject;
		UICamera.currentTouch.pressed = spawnedFurniture.gameObject;
        if (data.IsNew)
        {
            data.IsNew = false;
        }
	}

	// Refresh title, description, rate, rarity and images from furniture data
	public void Refresh()
	{
        ResetThumbnailPos();
		// Lookups are chained: the furniture's theme gives the theme record, and its rarity gives
		// the border colour and rarity label.
		data = DatabaseAsset<FurnitureData>.Get(furnitureKey);
        ThemeData themeData = DatabaseAsset<ThemeData>.Get(data.theme);
        RarityData rarityData = DatabaseAsset<RarityData>.Get(themeData.rarity);
		theme = data.theme;


		title.text = Localization.Get(data.title);
		description.text = Localization.Get(data.description);
		rate.text = data.Rate.ToString();
		thumbnail.spriteName = data.icon;
		thumbnail.MakePixelPerfect();
        thumbnail.transform.localPosition = new Vector3(-68f, 28.2f, 0f);

        themeIcon.spriteName = themeData.icon;
        themeIcon.MakePixelPerfect();
        themeIcon.transform.localScale = new Vector3(0.7f, 0.7f, 1f);

        border.color = rarityData.Colour;
		rarity.text = Localization.Get(rarityData.title);

        indicator.gameObject.SetActive(data.IsNew);
	}

	// Sets the key and quantity label
	public void SetKey(string key)
	{
		name = key;
		furnitureKey = key;
		data = DatabaseAsset<FurnitureData>.Get(furnitureKey);
		// A quantity of 2 shows "2 owned".
		stock.text = string.Format("{0} owned", data.Quantity);
	}

    protected override void OnPress(bool isDown)
    {
        base.OnPress(isDown);
        if (isDown)
        {
            Messenger.Broadcast("BackToCurrentRoom");
        }
    }
}

/*
 * Lets the player drag a furniture piece with the pointer and drop it into a matching
 * FurnitureSlot. A press starts the Dragging coroutine, which follows the pointer, while trigger
 * enter and exit with slots set hoverSlot or boxUp. On release, OnPress reads those to box the
 * piece up, return it to its slot, snap it into the hovered slot or destroy it. SnapToSlot records
 * the slot, notifies the slot and the room, and saves. Refresh loads the tag, theme, rate, rarity
 * and icon from the data tables by key.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DG.Tweening;

public class HotelFurniture : MonoBehaviour
{
    public bool locked = true;
    /// <summary>
    /// currentSlot is the slot the piece sits in; hoverSlot is a matching slot the piece is over
    /// while being dragged.
    /// </summary>
    public FurnitureSlot currentSlot;
    public FurnitureSlot hoverSlot;
    public string furnitureTag;
    public string key;
    public HotelRoom hotelRoom;
    public ParticleSystem legendaryGlow;

    private tk2dSprite sprite;
    private bool draggable;
    private int rate;
    private string theme;
    private string rarity;
    private Color colour;

    /// <summary>
    /// Set when the piece is dragged out of its own slot, and cleared on press or on entering a
    /// matching slot; on release it boxes the piece up.
    /// </summary>
    private bool boxUp;
    private ThemeData themeData;

    public ThemeData ThemeData { get { return themeData; } }
    public string Theme { get { return theme; } }
    public int Rate { get { return rate; } }
    public string Rarity { get { return rarity; } }
    public Color Colour { get { return colour; } }

    void Awake()
    {
        sprite = GetComponent<tk2dSprite>();
    }

    IEnumerator Dragging()
    {
        hotelRoom = Messenger.Request<HotelRoom>("GetCurrentHotelRoom");

        draggable = true;
        while (draggable)
        {
            // Follows the pointer each frame at z = -5 until draggable is cleared by release or
            // snapping.
            Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            pos.z = -5f;
            transform.position = pos;

            // A level-up popup cancels the drag. A piece with no slot is destroyed, a piece with a
            // slot returns to it, and both room selection and the box-up icon are cleared.
            if (LevelUpWindow.IsPoppingUp)
            {
                draggable = false;

                if (currentSlot == null)
                {
                    Destroy(gameObject);
                    Messenger.Broadcast("FurnitureDestroyed");
                }
                else
                {
                    pos = currentSlot.transform.position;
                    pos.z--;
                    transform.position = pos;
                    currentSlot.Hide();
                }

                if (legendaryGlow)
                    legendaryGlow.gameObject.SetActive(true);

                Messenger.Broadcast("HideBoxUpIcon");
                if (hotelRoom)
                {
                    hotelRoom.HideSlots();
                    hotelRoom.DeselectRoom();
                }

                gameObject.layer = 0;

                yield break;
            }

            yield return null;
        }
    }

    void OnPress(bool isDown)
    {
        if (isDown)
        {
            StartCoroutine(Dragging());

            boxUp = false;

            Messenger.Broadcast("DisableDrag");
            Messenger.Broadcast("SetCurrentFurniture", this);
            Messenger.Broadcast("FurnitureGrabbed");

            // The piece sits on layer 8 while held and goes back to layer 0 on release or cancel.
            gameObject.layer = 8;

            if (legendaryGlow)
                legendaryGlow.gameObject.SetActive(false);

            Messenger.Broadcast("DisableDone");
        }
        else
        {
            // The release order decides the outcome: boxing up comes first, then returning to the
            // piece's own slot, then filling the hovered slot; a piece that fits none of these is
            // destroyed.
            if (boxUp)
                Messenger.Broadcast("BoxUpFurniture");
            else if (currentSlot)
            {
                draggable = false;
                // Returns the piece to its own slot, one unit lower in z than the slot.
                Vector3 pos = currentSlot.transform.position;
                pos.z--;
                transform.position = pos;

                if (legendaryGlow)
                    legendaryGlow.gameObject.SetActive(true);
            }
            else if (hoverSlot)
            {
                SnapToSlot(hoverSlot, true);
                Messenger.Broadcast("FurnitureSlotFilled");
                Messenger.Broadcast("AnyFurniturePlaced");
            }
            else
            {
                Destroy(gameObject);
                Messenger.Broadcast("FurnitureDestroyed");
            }

            Messenger.Broadcast("EnableDone");
            Messenger.Broadcast("FurnitureReleased");

            Messenger.Broadcast("HideBoxUpIcon");
            gameObject.layer = 0;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        FurnitureSlot slot = other.GetComponent<FurnitureSlot>();

        // Only slots with the same furnitureTag count as hover targets; entering one also cancels
        // a pending box-up.
        if (slot && slot.furnitureTag == furnitureTag)
        {
            hoverSlot = slot;
            boxUp = false;
            Messenger.Broadcast("HideBoxUpIcon");
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        FurnitureSlot slot = other.GetComponent<FurnitureSlot>();

        // Leaving its own slot arms box-up; leaving the hovered slot clears it and resets the
        // sprite to opaque white.
        if (slot == currentSlot && slot != null)
        {
            boxUp = true;
            Messenger.Broadcast("ShowBoxUpIcon");
        }
        else if (slot == hoverSlot)
        {
            hoverSlot = null;
            sprite.color = new Color(1f, 1f, 1f, 1f);
        }
    }

    /// <summary>
    /// With a matching tag, it takes one from stock when modifyQuantity is true, then parents the
    /// piece to the slot 0.1 lower in z. It also registers the piece with the slot and the current
    /// room. A mismatched tag destroys the piece.
    /// </summary>
    public void SnapToSlot(FurnitureSlot slot, bool modifyQuantity)
    {
        if (slot.furnitureTag == furnitureTag)
        {
            FurnitureData data = DatabaseAsset<FurnitureData>.Get(key);
            if (modifyQuantity)
                data.Quantity--;

            if (slot.isFilled)
            {
                // An occupied slot has its existing piece made current and boxed up before this
                // piece takes its place.
                Messenger.Broadcast("SetCurrentFurniture", slot.furniture);
                Messenger.Broadcast("BoxUpFurniture");
            }

            currentSlot = slot;

            draggable = false;
            Vector3 pos = currentSlot.transform.position;
            pos.z -= 0.1f;
            transform.position = pos;
            transform.parent = slot.transform;

            gameObject.layer = 0;

            hotelRoom = Messenger.Request<HotelRoom>("GetCurrentHotelRoom");
            slot.OnFill(this);
            hotelRoom.AddFurniture(this, slot, modifyQuantity);

            // A legendary piece gets a glow loaded from Resources the first time it is placed
            // without one.
            if (rarity == "legendary" && !legendaryGlow)
            {
                var glowPrefab = Resources.Load("LegendaryGlow") as GameObject;
                legendaryGlow = (Instantiate(glowPrefab) as GameObject).GetComponent<ParticleSystem>();
                legendaryGlow.transform.parent = transform;
                legendaryGlow.transform.localPosition = Vector3.zero;
            }

            slot.RefreshSortingOrder();

            // Only placements that consume stock raise FurnitureSlotPlaced;
            // SpecificFurniturePlaced and the save happen on every placement.
            if (modifyQuantity)
                Messenger.Broadcast("FurnitureSlotPlaced", slot.furnitureTag);

            Messenger.Broadcast("SpecificFurniturePlaced", key);
            Messenger.Broadcast("SaveData");
            Messenger.Broadcast("EnableDone");
        }
        else
        {
            Destroy(gameObject);
        }
    }

	public void Refresh()
	{
        var data = DatabaseAsset<FurnitureData>.Get(key);
        themeData = DatabaseAsset<ThemeData>.Get(data.theme);
        var rarityData = DatabaseAsset<RarityData>.Get(themeData.rarity);

        name = key;
        furnitureTag = data.tag;
        theme = data.theme;
        // Rate adds the theme's offset to its rarity's base; for example, a rarity rate of 10 and
        // an offset of 2 give 12.
        rate = rarityData.rate + themeData.rateOffset;
        rarity = themeData.rarity;
        colour = rarityData.Colour;
        sprite.SetSprite(data.icon);
	}

    /// <summary>
    /// Fades the sprite to transparent, linearly over d seconds. When the fade starts, a floater
    /// shows the icon for the piece's tag; any tag not listed uses the bed icon.
    /// </summary>
    public void FadeOut(float d)
    {
        var tweener = DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0f, d);
        tweener.SetEase(Ease.Linear);

        string iconTag = "Icon_bed";
        if (furnitureTag == "chair")
            iconTag = "Icon_chair";
        else if (furnitureTag == "lamp")
            iconTag = "Icon_decoration";
        else if (furnitureTag == "wall")
            iconTag = "Icon_wall_decor";

        tweener.OnStart(() =>
        {
            Messenger.Broadcast("SpawnFloatFadeAway", FloatToUI.Type.Other, 1, iconTag, gameObject);
        });
    }
}

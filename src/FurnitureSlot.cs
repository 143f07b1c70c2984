using UnityEngine;

/// <summary>
/// Attached to build mode prefabs, visually represents the area a piece of furniture goes to
/// </summary>
public class FurnitureSlot : MonoBehaviour
{
    #region Params + Properties

    public tk2dSprite theme;
    public tk2dSprite icon;
    public string furnitureTag;
    public int sortOffset;
    public bool ignoreOffset;
    public bool isFilled;
    public HotelFurniture furniture;
    public Transform bottomLeft;
    #endregion

    #region Members
    // Cached References.
    tk2dSprite slotSprite;
    tk2dSprite furnitureSprite;
    tk2dSprite[] sprites;

    /// <summary>
    /// Shared across all slots: records the tag of the last highlighted slot, so a click on any
    /// slot with that same tag does not reopen the furniture tab.
    /// </summary>
    static string currentTag;

    #endregion

    #region Unity Methods
    /// <summary>
    /// When created, grab references and configure assets for subsequent use.
    /// </summary>
    void Awake()
    {
        slotSprite = GetComponent<tk2dSprite>();
        // Order matters to Highlight, which whitens all three; Dim sets only the slot and icon, so
        // the theme sprite keeps its previous colour.
        sprites = new tk2dSprite[] { slotSprite, theme, icon };
    }

    #endregion

    #region Actions
    void OnClick()
    {
        if (currentTag != furnitureTag)
        {
            Messenger.Broadcast("OpenFurnitureTab", "tag", furnitureTag);
        }

    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Sets the sortings order of this slot, as well as the furniture object.
    /// </summary>
    public void RefreshSortingOrder()
    {
        if (furniture != null)
        {
            Vector3 position = transform.localPosition + bottomLeft.localPosition;
            if (ignoreOffset)
            {
                sortOffset = 0;
            }
            else
            {
                // Lower and further-right positions sort in front. Example: position (2, 0.5)
                // gives 12 - 10 + 2 = 4.
                sortOffset = Mathf.RoundToInt(12f - position.y * 20f + position.x);
            }

            // Furniture at or left of the room's inner wall edge sorts from the room's base order;
            // otherwise it sorts from this slot's own renderer order.
            if (position.x <= furniture.hotelRoom.innerWallEdge)
            {
                furniture.GetComponent<Renderer>().sortingOrder = furniture.hotelRoom.BaseSortingOrder + sortOffset;

                if (furniture.legendaryGlow)
                {
                    // The glow sits one order above the furniture so it draws on top of it.
                    furniture.legendaryGlow.GetComponent<Renderer>().sortingOrder = furniture.hotelRoom.BaseSortingOrder + sortOffset + 1;
                }

            }
            else
            {
                furniture.GetComponent<Renderer>().sortingOrder = GetComponent<Renderer>().sortingOrder + sortOffset;

                if (furniture.legendaryGlow)
                {
                    furniture.legendaryGlow.GetComponent<Renderer>().sortingOrder = GetComponent<Renderer>().sortingOrder + sortOffset + 1;
                }
            }
            furniture.GetComponent<Renderer>().sortingLayerName = "Default";
        }
    }

    /// <summary>
    /// Fills this slot with the given furniture.
    /// </summary>
    /// <param name="f"></param>
    public void OnFill(HotelFurniture f)
    {
        // Assumes the theme and its rarity are both present in the database; the rarity is looked
        // up but not used further here.
        ThemeData data = DatabaseAsset<ThemeData>.Get(f.Theme);
        RarityData rarity = DatabaseAsset<RarityData>.Get(data.rarity);

        furniture = f;
        furnitureSprite = furniture.GetComponent<tk2dSprite>();
        isFilled = true;

        theme.SetSprite(data.icon);
        Highlight();

        // Called after the slot is marked filled, so the room sees this slot as already occupied.
        f.hotelRoom.SwapSlot();
    }

    public void OnEmpty()
    {
        if (isFilled && furniture)
        {
            // Only the parent link is cut; the furniture object itself is not destroyed here.
            furniture.transform.parent = null;
            furniture = null;

            isFilled = false;
        }
    }

    /// <summary>
    /// Pops all hidden-by-default renderers to make the slot represent itself as such.
    /// </summary>
    public void Highlight()
    {
        Messenger.Broadcast("SelectedFurniture");
        Show();
        foreach (tk2dSprite s in sprites) s.color = Color.white;

        if (furniture)
        {
            furnitureSprite.color = Color.white;
            furniture.GetComponent<Collider2D>().enabled = true;
            slotSprite.color = furniture.Colour;

        }

        // Recorded last, so a click on this slot after highlighting will not broadcast
        // OpenFurnitureTab again.
        currentTag = furnitureTag;
    }
    /// <summary>
    /// Dims this slot and any furnitures within.
    /// </summary>
    public void Dim()
    {
        Show();
        Color dimmer = new Color(1f, 1f, 1f, 0.5f);
        slotSprite.color = dimmer;
        icon.color       = dimmer;

        if (furniture)
        {
            furnitureSprite.color = dimmer;
            furniture.GetComponent<Collider2D>().enabled = false;
            Color c = furniture.Colour;
            c.a = 0.5f;

            // Overrides the plain dim colour set above with the furniture's colour at half alpha.
            slotSprite.color = c;
        }

    }

    /// <summary>
    /// Hides all atlas visuals, meaning the given slot becomes less obvious visually.
    /// </summary>
    public void Hide()
    {
        foreach (tk2dSprite s in sprites) s.GetComponent<Renderer>().enabled = false;
        GetComponent<Collider2D>().enabled = false;

        if (furniture)
        {
            furniture.GetComponent<Collider2D>().enabled = false;

            if (furnitureSprite)
            {
                // Restores full colour so a dimmed furniture does not stay faded while hidden.
                furnitureSprite.color = Color.white;
            }
        }
    }

    void Show()
    {
        // An empty slot shows its icon and a filled slot shows its theme, never both.
        icon.GetComponent<Renderer>().enabled  = !isFilled;
        theme.GetComponent<Renderer>().enabled = isFilled;
        slotSprite.GetComponent<Renderer>().enabled = true;
        GetComponent<Collider2D>().enabled = true;
    }
    #endregion

}

/*
 * Fills one reward card's widgets for a reward type string and key. Set(Reward), Set(BaseData) and
 * SetLimit store key, type and quantity, then call Refresh. Refresh restores a default layout,
 * then switches on the type, looking the key up in the matching database to set texts, sprites,
 * textures and a rarity. After the switch it fixes sprite sizes and passes the rarity key to
 * CardColorizer, using "basic" when the case set none. Locked hides the tab, description and
 * number until the next Refresh, and UnloadFurnitureTexture releases the loaded card texture.
 */
using UnityEngine;
using System;
using System.Text;

public class RewardCard : MonoBehaviour
{
    public GameObject gradient;
    public UISprite thumbnail;
    public UISprite paintColour;
    public UILabel tab;
    public UILabel title;
    public UILabel description;
    public UILabel number;
    public SkeletonAnimation monster;
    public UISprite icon;
    public UISprite rateIcon;
    public UISprite badge;
    public UITexture furniture;
    public GameObject currencyTable;
    public UISprite titleIcon;
    public UILabel bonusLabel;
    public UILabel currencyTitle;

    /// <summary>
    /// Cached in Awake; Refresh fetches it again if still null, which covers a Set call before
    /// Awake has run.
    /// </summary>
    CardColorizer colorizer;

    /// <summary>
    /// Key into the database chosen by type; for some types it is shown as text instead, such as a
    /// currency amount or a lobby level.
    /// </summary>
    string key;
    /// <summary>
    /// Selects the Refresh case; a type with no case keeps only the defaults and the basic colour.
    /// </summary>
    string type;
    /// <summary>
    /// Only set by the Set(BaseData) fallback; Set(Reward) clears it.
    /// </summary>
    UnlockableData uData;

    /// <summary>
    /// Shown for paint and meal, and multiplied by pack size for facades.
    /// </summary>
    int quantity;

    /// <summary>
    /// Reused buffer for the menu description, cleared before each use.
    /// </summary>
    StringBuilder sb = new StringBuilder();
    public string Key { get { return key; } }
    public string Type { get { return type; } }
    void Awake()
    {
        colorizer = GetComponent<CardColorizer>();
    }

    void Refresh()
    {
        ThemeData theme = null;
        RarityData rarity = null;

        // Long descriptions shrink to fit the label instead of overflowing.
        description.overflowMethod = UILabel.Overflow.ShrinkContent;

        ////defaults
        number.text = string.Empty;
        // Every widget a case may toggle is reset here, because a card can be refreshed again with
        // a different type and each case only turns on what it uses.
        monster.gameObject.SetActive(false);
        thumbnail.gameObject.SetActive(false);
        badge.gameObject.SetActive(false);
        description.gameObject.SetActive(true);

        if (colorizer == null)
        {
            colorizer = GetComponent<CardColorizer>();
        }

        // Also undoes Locked, which hides the tab fill, tab and number.
        colorizer.tabFill.gameObject.SetActive(true);
        tab.transform.parent.gameObject.SetActive(true);

        number.gameObject.SetActive(true);
        rateIcon.gameObject.SetActive(false);

        // Because of this null check, a card without this widget can still refresh for types other
        // than paint.
        if (paintColour != null)
        {
            paintColour.gameObject.SetActive(false);
        }

        furniture.gameObject.SetActive(false);

        colorizer.stars[0].transform.parent.gameObject.SetActive(true);

        icon.gameObject.SetActive(true);
        titleIcon.gameObject.SetActive(false);
        title.gameObject.SetActive(true);
        bonusLabel.gameObject.SetActive(false);
        currencyTable.SetActive(false);

        switch (type)
        {
            case "furniture":
            {
                // Furniture rarity comes from its theme, not from the furniture itself.
                FurnitureData furnData = DatabaseAsset<FurnitureData>.Get(key);
                theme = DatabaseAsset<ThemeData>.Get(furnData.theme);
                rarity = DatabaseAsset<RarityData>.Get(theme.rarity);

                furniture.gameObject.SetActive(true);
                badge.gameObject.SetActive(true);
                rateIcon.gameObject.SetActive(true);

                // Loads from Resources under CardFurniture; the cast gives null if no texture is
                // found there. UnloadFurnitureTexture releases it later.
                Texture tex = Resources.Load(string.Format("CardFurniture/{0}", furnData.Thumbnail), typeof(Texture)) as Texture;

                // Three tags are remapped before the icon name is built, e.g. "wall" gives
                // "Icon_wall_decor"; any other tag is used as is.
                string iconTag = furnData.tag;
                if (iconTag == "lamp")
                {
                    iconTag = "decoration";
                }
                else if (iconTag == "wall")
                {
                    iconTag = "wall_decor";
                }
                else if (iconTag == "misc")
                {
                    iconTag = "misc_decor";
                }

                furniture.mainTexture = tex;
                icon.spriteName = string.Format("Icon_{0}", iconTag);
                badge.spriteName = theme.icon;
                rateIcon.spriteName = "Icon_soft_currency_plus";

                tab.text = Localization.Get(theme.title);
                title.text = Localization.Get(furnData.title);
                description.text = Localization.Get(furnData.description);
                number.text = furnData.Rate.ToString();
                furniture.MakePixelPerfect();
            }
            break;

            case "paint":
            {
                PaintColourData paint = DatabaseAsset<PaintColourData>.Get(key);
                // Paint always uses the basic rarity.
                rarity = DatabaseAsset<RarityData>.Get("basic");

                thumbnail.gameObject.SetActive(true);
                paintColour.gameObject.SetActive(true);
                rateIcon.gameObject.SetActive(true);

                thumbnail.spriteName = "Icon_paint_bucket";
                icon.spriteName = paint.RewardTypeIcon;
                paintColour.color = paint.colour;
                tab.text = Localization.Get("BucketOfPaint");
                title.text = Localization.Get(paint.title);
                description.text = Utils.Localize("PaintCardDesc");
                // Quantity followed by seven spaces, e.g. 3 gives "3       ".
                number.text = string.Format("{0}       ", quantity);

                rateIcon.spriteName = "Large_plus";
            }
            break;

            case "meal":
            {
                MealData meal = DatabaseAsset<MealData>.Get(key);
                rarity = DatabaseAsset<RarityData>.Get(meal.rarity);

                thumbnail.gameObject.SetActive(true);

                thumbnail.spriteName = meal.icon;
                icon.spriteName = meal.RewardTypeIcon;
                tab.text = Localization.Get("Recipe");
                title.text = Utils.Localize(meal.title);
                description.text = Utils.Localize(meal.description);
                number.text = quantity.ToString();
            }
            break;

            case "vip":
            {
                MonsterData vip = DatabaseAsset<MonsterData>.Get(key);
                rarity = DatabaseAsset<RarityData>.Get(vip.rarity);

                monster.gameObject.SetActive(true);
                badge.gameObject.SetActive(true);

                // The skeleton asset is swapped and Reset before the animation name is set, so the
                // name refers to the new skeleton; key "x" plays "x_idle".
                monster.skeletonDataAsset = vip.skeleton;
                monster.Reset();
                monster.AnimationName = string.Format("{0}_idle", vip.key);

                icon.spriteName = "vip";
                // Badge sprite name is "Badge_" plus the monster's series.
                badge.spriteName = string.Format("Badge_{0}", vip.series);
                badge.transform.GetChild(0).gameObject.SetActive(true);
                tab.text = Localization.Get("MonsterNamed");
                title.text = vip.name; //Already localized
                description.text = Localization.Get(vip.bio);
            }
            break;

            case "clue":
            {
                // Clues set no rarity, so the card takes the basic colour.
                ClueData clue = DatabaseAsset<ClueData>.Get(key);

                thumbnail.gameObject.SetActive(true);

                thumbnail.spriteName = clue.icon;
                icon.spriteName = "Icon_detective";
                title.text = Localization.Get(clue.title);
                description.text = Utils.Localize(clue.description);
                tab.text = Localization.Get("Clue");
            }
            break;

            case "noclue":
            {
                icon.spriteName = "Icon_detective";
                // These two texts are literal and not localized.
                title.text = "No clue found";
                description.text = "Better luck next time";
                tab.text = Localization.Get("Clue");
            }
            break;

            case "burnCard":
            {
                CardData card = DatabaseAsset<CardData>.Get(key);

                thumbnail.gameObject.SetActive(true);

                icon.spriteName = "Icon_coupons";
                thumbnail.spriteName = card.Thumbnail;
                title.text = Utils.Localize(card.Title);
                description.text = Utils.Localize(card.description);
                tab.text = Localization.Get("BurnCard");
            }
            break;

            case "facade":
            {
                FacadeData facade = DatabaseAsset<FacadeData>.Get(key);
                rarity = DatabaseAsset<RarityData>.Get(facade.rarity);

                thumbnail.gameObject.SetActive(true);

                thumbnail.spriteName = facade.Thumbnail;
                icon.spriteName = facade.RewardTypeIcon; 
                title.text = Utils.Localize(facade.title);
                description.text = Utils.Localize(facade.description);
                tab.text = Localization.Get("Facade");
                // Shows the total item count, e.g. quantity 2 with pack size 5 gives 10.
                number.text = (quantity * facade.packSize).ToString();
            }
            break;

            // uData is only set by Set(BaseData); if this type comes in through a Reward, uData
            // is null and only the room data, if any, is shown.
            case "unlockable":

                if (uData != null)
                {
                    thumbnail.gameObject.SetActive(true);
                    thumbnail.spriteName = uData.Thumbnail;
                    icon.spriteName = uData.RewardTypeIcon;
                    title.text = Localization.Get(uData.Title);
                }
                else
                {
                    icon.gameObject.SetActive(false);
                    title.text = string.Empty;
                }

                // A room with the same key takes over the picture: the thumbnail is hidden, the
                // room card texture is loaded into the furniture widget, and the icon is shown
                // again even if it was hidden above.
                RoomData room = DatabaseAsset<RoomData>.Get(key);
                if (room != null)
                {
                    thumbnail.gameObject.SetActive(false);
                    furniture.gameObject.SetActive(true);
                    Texture tex = Resources.Load(string.Format("CardRooms/{0}", room.Thumbnail), typeof(Texture)) as Texture;
                    furniture.mainTexture = tex;
                    furniture.MakePixelPerfect();

                    icon.gameObject.SetActive(true);
                    icon.spriteName = room.icon;
                    // The unlockable's own title wins when present.
                    if (uData == null)
                        title.text = Localization.Get(room.Title);
                    description.text = Utils.Localize(room.description);
                    tab.text = Localization.Get("Room");
                }
                else
                {
                    // No room leaves the description empty.
                    description.text = string.Empty;
                }
                break;

            // The three currency cases share one layout: stars, title and icon are hidden, the
            // currency table is shown, and they differ only in description, thumbnail and title
            // icon.
            case "hardCurrency":
                description.text = Utils.Localize("HardCurrencyDesc");
                tab.text = Localization.Get("Currency");

                colorizer.stars[0].transform.parent.gameObject.SetActive(false);
                thumbnail.gameObject.SetActive(true);
                title.gameObject.SetActive(false);
                icon.gameObject.SetActive(false);
                // The key is the text shown here, not a database lookup.
                currencyTitle.text = key;

                thumbnail.spriteName = "bucks1";

                number.text = string.Empty;
                titleIcon.gameObject.SetActive(true);
                currencyTable.SetActive(true);
                // Reposition runs after the table is activated so it lays out its children while
                // active.
                currencyTable.GetComponent<UITable>().Reposition();
                titleIcon.spriteName = "Icon_hard_currency_plus";
                titleIcon.MakePixelPerfect();
                break;

            case "softCurrency":
                description.text = Utils.Localize("CoinDrop1");
                tab.text = Localization.Get("Currency");

                colorizer.stars[0].transform.parent.gameObject.SetActive(false);
                thumbnail.gameObject.SetActive(true);
                title.gameObject.SetActive(false);
                icon.gameObject.SetActive(false);
                currencyTitle.text = key;

                thumbnail.spriteName = "coins2";

                number.text = string.Empty;
                titleIcon.gameObject.SetActive(true);
                currencyTable.SetActive(true);
                currencyTable.GetComponent<UITable>().Reposition();
                titleIcon.spriteName = "Icon_soft_currency_plus";
                titleIcon.MakePixelPerfect();
                break;

            case "thirdCurrency":
                description.text = Utils.Localize("ThirdCurrencyDesc");
                tab.text = Localization.Get("Currency");

                colorizer.stars[0].transform.parent.gameObject.SetActive(false);
                thumbnail.gameObject.SetActive(true);
                title.gameObject.SetActive(false);
                icon.gameObject.SetActive(false);
                currencyTitle.text = key;

                thumbnail.spriteName = "doonies1";

                number.text = string.Empty;
                titleIcon.gameObject.SetActive(true);
                currencyTable.SetActive(true);
                currencyTable.GetComponent<UITable>().Reposition();
                titleIcon.spriteName = "Icon_third_currency_plus";
                titleIcon.MakePixelPerfect();
                break;

            case "roomCap":
                icon.spriteName = "Icon_basic_room";
                thumbnail.gameObject.SetActive(true);
                thumbnail.spriteName = "Icon_build_permit";
                title.text = Utils.Localize("RoomCapacityTitle");
                description.text = Utils.Localize("RoomCapacityDesc");
                tab.text = Utils.Localize("RoomCapacityCard");
                break;


            case "gift":
                thumbnail.gameObject.SetActive(true);
                thumbnail.spriteName = "thumb_gift";
                icon.spriteName = "Icon_question_mark";
                tab.text = Localization.Get("Gift");
                title.text = Utils.Localize("Gift");
                // The key itself is shown as the gift description.
                description.text = key;
                break;

            case "soap":
                {
                    thumbnail.gameObject.SetActive(true);
                    title.text = Utils.Localize("SoapTitle");
                    thumbnail.spriteName = "Icon_soap";
                    icon.spriteName = "Icon_clean";
                    tab.text = Utils.Localize("CleaningSupply");
                    // The key is shown directly as the count.
                    number.text = key;
                    description.text = Utils.Localize("SoapDesc");
                    break;
                }
            case "menu":
                {
                    thumbnail.gameObject.SetActive(true);
                    KitchenMenuData kitchenMenu = DatabaseAsset<KitchenMenuData>.Get(key);
                    title.text = Utils.Localize(kitchenMenu.title);
                    thumbnail.spriteName = "Icon_menus";
                    icon.spriteName = "Icon_kitchen";
                    tab.text = Utils.Localize("RoomKitchen");

                    // Clears text left from an earlier menu card.
                    sb.Length = 0;

                    foreach (string meal in kitchenMenu.meals)
                    {
                        MealData mealData = DatabaseAsset<MealData>.Get(meal);
                        sb.AppendFormat("{0}, ", Utils.Localize(mealData.title));
                    }

                    // Drops the trailing ", ": meals A and B build "A, B, " and end as "A, B"; an
                    // empty meal list leaves an empty string.
                    if (sb.Length >= 2)
                        sb.Length = sb.Length - 2;

                    description.text = sb.ToString();

                    break;
                }
            case "money":
                {
                    colorizer.stars[0].transform.parent.gameObject.SetActive(false);
                    thumbnail.gameObject.SetActive(true);
                    title.gameObject.SetActive(false);
                    icon.gameObject.SetActive(false);


                    // Without the store's money database the method returns here, skipping the
                    // sprite sizing and colouring that follow the switch.
                    if (StoreWindow.MoneyDb == null)
                        return;

                    ProductAsset.Data data = StoreWindow.MoneyDb.Get(key);

                    // Amount with group separators, e.g. 12500 shows as "12,500" in a culture that
                    // uses commas.
                    currencyTitle.text = data.amount.ToString("N0");
                    description.text = Utils.Localize(data.description);
                    tab.text = Utils.Localize(data.title);
                    thumbnail.spriteName = data.icon;
                    number.text = string.Empty;

                    // The bonus label, hidden by the defaults, is shown only for a bonus other
                    // than empty or "0".
                    if (!string.IsNullOrEmpty(data.bonusValue) && data.bonusValue != "0")
                    {
                        bonusLabel.text = string.Format(Utils.Localize("CurrencyUpsell"), data.bonusValue);
                        bonusLabel.gameObject.SetActive(true);
                    }

                    titleIcon.gameObject.SetActive(true);
                    currencyTable.SetActive(true);
                    currencyTable.GetComponent<UITable>().Reposition();
                    // e.g. currency "hard" gives "Icon_hard_currency_plus".
                    titleIcon.spriteName = string.Format("Icon_{0}_currency_plus", data.currency);
                    titleIcon.MakePixelPerfect();
                }
                break;

            case "LobbyLevel":
                {
                    furniture.gameObject.SetActive(true);
                    icon.gameObject.SetActive(false);
					colorizer.stars[0].transform.parent.gameObject.SetActive(false);
                    // The key is the level: key "3" fills the title format and reads description
                    // key "LobbyLevel3Desc".
                    title.text = string.Format(Utils.Localize("RewardCardLobbyLevelTitle"), key);
                    description.text = Utils.Localize(string.Format("LobbyLevel{0}Desc", key));
                    tab.text = Utils.Localize("Hotel");

                    // One fixed texture from Resources is used for every lobby level.
                    Texture tex = Resources.Load("lobby_upgrade", typeof(Texture)) as Texture;

                    furniture.mainTexture = tex;
                    furniture.MakePixelPerfect();
                }
                break;

            case "limitIncrease":

                // Reached through SetLimit; the key is a room key, and the room supplies icon,
                // title and texture.
                RoomData limitRoom = DatabaseAsset<RoomData>.Get(key);

                badge.gameObject.SetActive(true);

                icon.spriteName = limitRoom.icon;
                badge.spriteName = "Large_plus";
                title.text = Localization.Get(limitRoom.Title);

                furniture.gameObject.SetActive(true);
                Texture limitTexture = Resources.Load(string.Format("CardRooms/{0}", limitRoom.Thumbnail), typeof(Texture)) as Texture;
                furniture.mainTexture = limitTexture;
                furniture.MakePixelPerfect();
                // The localized room title is inserted into the limit-increase description format.
                description.text = string.Format(Utils.Localize("LimitIncreaseDesc"), Utils.Localize(limitRoom.title));
                tab.text = Utils.Localize("Room");
                break;
        }

        // Sprites get their native size after the switch; the thumbnail then gets a fixed 1.6
        // scale, so a 100-pixel sprite shows at 160.
        thumbnail.MakePixelPerfect();
        thumbnail.transform.localScale = new Vector3(1.6f, 1.6f, 1f);
        icon.MakePixelPerfect();
        badge.MakePixelPerfect();

        if (rateIcon != null)
        {
            rateIcon.MakePixelPerfect();
            // Rate icon shows at 0.65 of its native size.
            rateIcon.transform.localScale = new Vector3(0.65f, 0.65f, 1f);
        }


        // Cases that set no rarity, such as clues, currencies and gifts, colour the card as basic.
        if (rarity == null)
        {
            colorizer.Set("basic");
        }
        else
        {
            colorizer.Set(rarity.key);
        }
    }

    public void Set(Reward r, int q = 1)
    {
        // A null reward is ignored and the card keeps its previous content.
        if (r == null)
            return;

        key = r.key;
        type = r.type;
        quantity = q;
        // Cleared so unlockable data from an earlier Set(BaseData) call is not shown for this
        // reward.
        uData = null;

        Refresh();
    }

    /// <summary>
    /// This method is used to determine the type of the reward.
    /// The RewardCardDeck class uses Set(Reward) instead so modification
    /// here may need to accompany a modifications there.
    /// </summary>
    public void Set(BaseData data, int q = 1)
    {
        key = data.key;
        quantity = q;

        // Databases are probed in this fixed order and the first hit wins, so a key present in
        // both the furniture and meal databases becomes furniture.
        if (DatabaseAsset<FurnitureData>.Get(key) != null)
        {
            type = "furniture";
        }
        else if (DatabaseAsset<PaintColourData>.Get(key) != null)
        {
            type = "paint";
        }
        else if (DatabaseAsset<MealData>.Get(key) != null)
        {
            type = "meal";
        }
        else if (DatabaseAsset<MonsterData>.Get(key) != null)
        {
            type = "vip";
        }
        else if (DatabaseAsset<ClueData>.Get(key) != null)
        {
            type = "clue";
        }
        else if (DatabaseAsset<CardData>.Get(key) != null)
        {
            type = "burnCard";
        }
        else if (DatabaseAsset<FacadeData>.Get(key) != null)
        {
            type = "facade";
        }
		else if (DatabaseAsset<KitchenMenuData>.Get(key) != null)
		{
			type = "menu";
		}
        else
        {
            // Anything not found falls back to unlockable; if the data is not an UnlockableData,
            // uData is null and only the room data, if any, is shown.
            uData = data as UnlockableData;
            type = "unlockable";
        }


        Refresh();
    }


    public void SetLimit(string roomKey)
    {
        // Quantity and uData are left as they were; the limitIncrease case reads neither.
        key = roomKey;
        type = "limitIncrease";
        Refresh();
    }


    public void UnloadFurnitureTexture()
    {
        // Releases the texture that Refresh loaded from Resources and drops the widget's reference
        // to it.
        Resources.UnloadAsset(furniture.mainTexture);
        furniture.mainTexture = null;
    }

    public void Locked()
    {
        // Hides parts that the next Refresh turns back on through its defaults.
        description.gameObject.SetActive(false);
        colorizer.tabFill.gameObject.SetActive(false);
        tab.transform.parent.gameObject.SetActive(false);
        number.gameObject.SetActive(false);
    }
}

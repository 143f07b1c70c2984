/*
 * Fills one meal card in the feed menu from a MealData, showing its reward, stock and rarity
 * colour. It locks the card when the meal is out of stock and above the kitchen's level. A locked
 * card has its collider off and ignores drags, while an unlocked one broadcasts DragMeal, which
 * MealMenu.OnStartDrag handles.
 */
using UnityEngine;

public class MealItem : DragMenuItem
{
    private const int BASIC_MEAL_COST = 2;
    private const int DELUXE_MEAL_COST = 4;
    private const int RARE_MEAL_COST = 7;
    private const int LEGENDARY_MEAL_COST = 14;

    public MealData meal;
    public UILabel nameLabel;
    public UILabel descriptionLabel;
    public UISprite icon;
    public UILabel ingredientsLabel;
    public UISprite rewardIcon;
    public UILabel stockLabel;
    public UISprite happinessIcon;
    public UISprite border;
    public UILabel rarity;
    public UILabel unlocksAt;
    public UISprite stockBG;
    public GameObject criticIcon;

    private bool locked;
    private CookSlot slot;
    private bool colorSet;
    private Color ogColor;

    /// <summary>
    /// Turns all optional labels back on first, so a card last shown locked gets the normal layout
    /// again when reinitialized.
    /// </summary>
    public void Initialize(MealData data, int kitchenLevel, int happiness, string face)
    {
        descriptionLabel.gameObject.SetActive(true);
        ingredientsLabel.gameObject.SetActive(true);
        stockLabel.gameObject.SetActive(true);
        rarity.gameObject.SetActive(true);
        unlocksAt.gameObject.SetActive(false);
        meal = data;
        nameLabel.text = Utils.Localize(meal.title);
        icon.spriteName = meal.icon;
        // Sizes the icon to its sprite's native size with a free aspect, then fixes it to width 80
        // with height following the width, keeping the sprite's proportions.
        icon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        icon.MakePixelPerfect();
        icon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
        icon.width = 80;
        rarity.text = Utils.Localize(meal.rarity);
        stockLabel.text = string.Format("{0} owned", meal.Quantity);
        happinessIcon.spriteName = face;
        // A meal with a third-currency reward shows that reward; otherwise its soft-currency
        // reward is shown.
        if (meal.ThirdReward > 0)
        {
            rewardIcon.spriteName = "icon_third_currency_plus";
            ingredientsLabel.text = meal.ThirdReward.ToString();
        }
        else
        {
            rewardIcon.spriteName = "Icon_soft_currency_plus";
            ingredientsLabel.text = meal.softCurrency.ToString();
        }
        rewardIcon.MakePixelPerfect();
        border.color = DatabaseAsset<RarityData>.Get(meal.rarity).Colour;

        // Captures the label's first colour once, before any later change.
        if (!colorSet)
        {
            ogColor = ingredientsLabel.color;
            colorSet = true;
        }

        descriptionLabel.text = Utils.Localize(meal.description);

        // Owned meals are never locked. With none owned, the meal locks only when its rarity rank
        // exceeds kitchenLevel: rank 3 at level 2 locks and shows unlock level 3, while rank 2 at
        // level 2 stays open.
        if (meal.Quantity > 0)
        {
            SetLocked(false);
            stockBG.color = new Color32(251, 116, 151, 255);
        }
        else
        {
            stockBG.color = new Color32(171, 22, 43, 255);
            int rarityRank = DatabaseAsset<RarityData>.Get(meal.rarity).rank;
            if (rarityRank > kitchenLevel)
            {
                SetLocked(true);
                icon.spriteName = "Icon_lock";
                icon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
                icon.MakePixelPerfect();
                unlocksAt.text = string.Format(Utils.Localize("IngredientsUnlocked"), rarityRank);
                unlocksAt.gameObject.SetActive(true);
                descriptionLabel.gameObject.SetActive(false);
                ingredientsLabel.gameObject.SetActive(false);
                rarity.gameObject.SetActive(false);
                stockLabel.gameObject.SetActive(false);
                border.color = new Color32(226, 207, 169, 255);
            }
            else
            {
                SetLocked(false);
            }
        }
    }

    /// <summary>
    /// Turning the collider off keeps a locked card from receiving touches.
    /// </summary>
    public void SetLocked(bool _lock)
    {
        float alpha = _lock ? 0.5f : 1f;

        locked = _lock;
        GetComponent<Collider>().enabled = !locked;
    }

    protected override void Dragged()
    {
        if (locked)
        {
            return;
        }

        base.Dragged();
        Messenger.Broadcast<MealData>("DragMeal", meal);
    }

    /// <summary>
    /// Asks the current hotel room to serve this meal by its index, then re-enables input and drops
    /// focus.
    /// </summary>
    void AcceptPayment()
    {
        HotelRoom room = Messenger.Request<HotelRoom>("GetCurrentHotelRoom");
        room.SendMessage("Serve", meal.index);
        Messenger.Broadcast("EnableInput");
        Messenger.Broadcast("Unfocus");
    }
}

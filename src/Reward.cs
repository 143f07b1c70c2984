/*
 * Holds a reward as a type string and a key, and applies rewards to player data through Messenger
 * broadcasts and database lookups. SendRewards queues a bundle by appending type and key pairs to
 * the saved Delivery string as one flat comma-separated list. AddToInventory grants a single
 * reward by dispatching on the type string. GetIcon maps a RewardType to an icon sprite name.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

[System.Serializable]
public class Reward
{
    public string type;
    public string key;

    public Reward() { }

    public Reward(string t, string k)
    {
        type = t;
        key = k;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        // Uses the same type,key layout that SendRewards writes into Delivery.
        sb.AppendFormat("{0},{1}", type, key);
        return sb.ToString();
    }

    /// <summary>
    /// Save a bundle of rewards
    /// </summary>
    public static void SendRewards(IList<Reward> rewards)
    {
        // We read the existing rewards and add these rewards to the list
        var getData = Messenger.Request<string, string>("GetString", "Delivery");

        StringBuilder sb = new StringBuilder();

        // If there is something in the save file, put it first in the list
        if (!String.IsNullOrEmpty(getData))
        {
            // Existing pairs stay in front: saved paint,blue plus a furniture reward keyed chair
            // becomes paint,blue,furniture,chair.
            sb.AppendFormat("{0},", getData);
        }

        // An empty list writes and saves nothing; null entries are skipped.
        if (rewards.Count > 0)
        {
            foreach (Reward reward in rewards)
            {
                if (reward != null)
                {
                    sb.AppendFormat("{0},{1},", reward.type, reward.key);
                }
            }

            // Remove the last ','
            sb.Remove(sb.Length - 1, 1);

            // SetString replaces the whole Delivery value, and SaveData then asks the save manager
            // to store it.
            Messenger.Broadcast<string, string>("SetString", "Delivery", sb.ToString());
            Messenger.Broadcast("SaveData");
        }
    }

    public static void AddToInventory(Reward reward)
    {
        AddToInventory(reward.type, reward.key);
    }

    /// <summary>
    /// Give this reward to the player
    /// </summary>
    public static void AddToInventory(string type, string key)
    {
        // A type string that matches none of the branches below has no effect.
        if (type == "furniture")
        {
            FurnitureData data = DatabaseAsset<FurnitureData>.Get(key);
            FurnitureAsset.AddFurniture(data, true);
            Messenger.Broadcast<string>("ItemBought", key);
            data.IsNew = true;
        }
        else if (type == "paint")
        {
            PaintColourData paintColour = DatabaseAsset<PaintColourData>.Get(key);
            // Paint and facade rewards add a full pack of packSize units, not one.
            paintColour.ModifyQuantity(paintColour.packSize);
            Messenger.Broadcast("PaintAdded");
        }
        else if (type == "meal")
        {
            MealData meal = DatabaseAsset<MealData>.Get(key);
            meal.Quantity = 1; // Set it to 1 instead of increasing the quantity (we don't want multiple copies)
        }
        else if (type == "burnCard")
        {
            CardData burnCard = DatabaseAsset<CardData>.Get(key);
            // Burn cards stack, unlike meals.
            burnCard.Quantity += 1;
            Messenger.Broadcast("RewardBurnCard");
        }
        else if (type == "facade")
        {
            FacadeData facade = DatabaseAsset<FacadeData>.Get(key);
            facade.ModifyQuantity(facade.packSize);
            facade.IsNew = true;
            Messenger.Broadcast("NewFacade");
        }
        else if (type == "hardCurrency")
        {
            // For currency and soap rewards the key is the amount, so key 50 adds 50; int.Parse
            // throws a FormatException if the key is not an integer.
            int amount = int.Parse(key);
            // When an int entry named HardCurrency exists, SaveManager's Mod_ handler adds this
            // amount to the stored value.
            Messenger.Broadcast<int>("Mod_HardCurrency", amount);
        }
        else if (type == "soap")
        {
            int amount = int.Parse(key);
            var soap = DatabaseAsset<AmenityResourceData>.Get("soap");
            soap.ModifyQuantity(amount);
        }
        else if (type == "softCurrency")
        {
            int amount = int.Parse(key);
            Messenger.Broadcast<int>("Mod_SoftCurrency", amount);
        }
        else if (type == "thirdCurrency")
        {
            int amount = int.Parse(key);
            Messenger.Broadcast<int>("Mod_ThirdCurrency", amount);
        }
    }

    public static string GetIcon(RewardType type)
    {
        switch (type)
        {
            // Several types share Icon_xp, and any unlisted value falls back to Icon_x.
            case RewardType.Furniture: return "Icon_furniture";
            case RewardType.Premium: return "Icon_hard_currency";
            case RewardType.Paint: return "Icon_paint";
            case RewardType.Facade: return "Icon_facade";
            case RewardType.Artifact: return "Icon_xp";
            case RewardType.BurnCard: return "Icon_xp";
            case RewardType.Vip: return "icon_VIP_token";
            case RewardType.Meal: return "Icon_dinner";
            case RewardType.Clue: return "Icon_xp";
            case RewardType.Permit: return "Icon_xp";
            case RewardType.Resource: return "Icon_xp";
            case RewardType.SoftCurrency: return "Icon_soft_currency";
            case RewardType.ThirdCurrency: return "Icon_third_currency";
            case RewardType.Xp: return "level_star";
            case RewardType.Checkin: return "Checkin_bell";
            default: return "Icon_x";
        }
    }
}

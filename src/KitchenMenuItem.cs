/*
 * Fills one kitchen menu row for a rarity and category from a MakeCost entry. Set sums the stock
 * over every included meal that matches both. It then shows the cost, time and description when
 * kitchenLevel reaches mc.unlockLevel, or a lock icon and unlock text otherwise. The cost is
 * coloured by comparing it with sc, and a critic icon marks the row that holds the meal a running
 * critic has asked for.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class KitchenMenuItem : MonoBehaviour {

	public UILabel rarityLabel;
	public UILabel costLabel;
	public UILabel timeLabel;
	public UILabel titleLabel;
	public UILabel descLabel;
	public UILabel stockLabel;
	public UILabel unlocksAtLabel;
	public UIButton button;
	public UISprite stockSprite;
	public UISprite iconSprite;
	public GameObject costsRoot;
	public GameObject criticIcon;
	public KitchenWindow.MakeCost makeCost;
	
	public void Set (KitchenWindow.MakeCost mc, int kitchenLevel, string category, int sc) {
		int total = 0;
        MealData md = null;

        // md ends as the last matching meal and supplies the title and icon; with no match it
        // stays null and the title is left blank.
        foreach (MealData m in DatabaseAsset<MealData>.Where(m => m.include && m.rarity == mc.rarity && m.category == category))
        {
            md = m;
			total += m.Quantity;
        }

		makeCost = mc;
		
		rarityLabel.text = Utils.Localize(mc.rarity);
		titleLabel.text = md != null ? Utils.Localize(md.Title) : string.Empty;
		rarityLabel.color = DatabaseAsset<RarityData>.Get(mc.rarity).Colour;
		if (kitchenLevel >= mc.unlockLevel) {
			unlocksAtLabel.gameObject.SetActive(false);
            costsRoot.SetActive(true);
            stockLabel.gameObject.SetActive(total > 0);
            descLabel.gameObject.SetActive(true);
            if(md != null)
            {
                iconSprite.spriteName = md.icon;
            }
			iconSprite.MakePixelPerfect();
			
			// The key capitalises only the first letter of the category: category "soup" with
			// rarity "Rare" gives KitchenSoupDesc_Rare, which is then formatted with mc.amount.
			// The category must be non-empty for the [0] index.
			char cat = category.ToUpper()[0];
			descLabel.text = string.Format(Utils.Localize(string.Format("Kitchen{0}{1}Desc_{2}", cat, category.Remove(0, 1), mc.rarity)), mc.amount);
			stockLabel.text = total.ToString();
			costLabel.text =  mc.cost.ToString();
			// mc.time is in seconds. Above 60 it shows whole minutes by integer division, so 150
			// gives "2m", while exactly 60 gives "60s".
			if (mc.time > 60) {
				timeLabel.text = string.Format("{0}m", mc.time / 60);
			} else {
				timeLabel.text = string.Format("{0}s", mc.time);
			}
			
			costLabel.color =  sc >= mc.cost ? ColourPalette.lightBlueTitleFill : ColourPalette.invalidRed;
			button.GetComponent<BoxCollider>().enabled = button.isEnabled = true;
		} else {
			unlocksAtLabel.gameObject.SetActive(true);
			costsRoot.SetActive(false);
			stockLabel.gameObject.SetActive(false);
			descLabel.gameObject.SetActive(false);
			iconSprite.spriteName = "Icon_lock";
			button.GetComponent<BoxCollider>().enabled = button.isEnabled = false;
			unlocksAtLabel.text = string.Format(Utils.Localize("UnlocksAtRoomLevel"), Utils.Localize("Kitchen"), mc.unlockLevel);
		}

		if (HotelCritic.InProgress) {
			MealData requestedMeal = Messenger.Request<MealData>("GetCriticRequestedMeal");

			// The comparison is by reference, so only the same MealData instance as md turns the
			// icon on.
			if (requestedMeal != null && requestedMeal == md) {
				criticIcon.SetActive(true);
			} else {
				criticIcon.SetActive(false);
			}
		} else {
			criticIcon.SetActive(false);
		}
		
		iconSprite.MakePixelPerfect();
		iconSprite.transform.localScale = Vector3.one*0.8f;
		
	}

}

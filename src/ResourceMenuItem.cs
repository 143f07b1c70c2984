/*
 * Sets up one resource bundle button. An unlocked bundle shows its cost, time and description; a
 * locked one shows a lock icon and the room level that unlocks it.
 */
using UnityEngine;

public class ResourceMenuItem : MonoBehaviour
{
    public UILabel costLabel;
    public UILabel timeLabel;
    public UILabel titleLabel;
    public UILabel descLabel;
    public UILabel unlocksAtLabel;
    public UIButton button;
    public UISprite iconSprite;
    public GameObject costsRoot;

    public AmenityResourceData.Bundle bundle;

    public void Set(AmenityResourceData.Bundle _bundle, int sc, bool locked, string icon, BuildableServiceRoom room)
    {
        bundle = _bundle;
        titleLabel.text = bundle.LocalizedTitle;

        if(!locked)
        {
            unlocksAtLabel.gameObject.SetActive(false);
            costsRoot.SetActive(true);
            descLabel.gameObject.SetActive(true);
            iconSprite.spriteName = icon;
            descLabel.text = Utils.Localize(string.Format("{0}Desc", bundle.title));
            costLabel.text = bundle.cost.ToString();
            timeLabel.text = Utils.SecondsToFormattedTime(bundle.seconds);
            // The cost shows red when the soft currency sc is below the bundle cost. For example,
            // sc 50 against cost 60 turns red, yet the button stays enabled while unlocked.
            costLabel.color = (sc >= bundle.cost ? ColourPalette.lightBlueTitleFill : ColourPalette.invalidRed);
            bool enable = true;
            button.isEnabled = enable;
            button.GetComponent<BoxCollider>().enabled = enable;
        }
        else
        {
            unlocksAtLabel.gameObject.SetActive(true);
            costsRoot.SetActive(false);
            descLabel.gameObject.SetActive(false);
            unlocksAtLabel.text = string.Format(Utils.Localize("UnlocksAtRoomLevel"), Utils.Localize(room.roomData.Title), bundle.unlockLevel);
            iconSprite.spriteName = "Icon_lock";
            // Locked bundles disable both the button state and its collider, so taps do nothing.
            bool enable = false;
            button.isEnabled = enable;
            button.GetComponent<BoxCollider>().enabled = enable;
        }
        // Runs in both branches, so the icon takes the native size of whichever sprite was set.
        iconSprite.MakePixelPerfect();
    }
}

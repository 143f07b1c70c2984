/*
 * Builds tooltip text for a reward icon. With a rarity set, it tints the background in that
 * rarity's main color and colors the title to match. Otherwise it uses the localized description.
 * A click broadcasts the tooltip through Messenger.
 */
using UnityEngine;

public class RewardIcon : MonoBehaviour
{
    public string rarity;
    public UISprite background;
    public string description;

    public string Description
    {
        set
        {
            description = value;
            // The tooltip is rewritten only after Start has created it and only when no rarity is
            // set. Before that, Start reads the stored description.
            if (info != null && string.IsNullOrEmpty(rarity))
            {
                info.title = string.Format("Chance for {0}", value.Localize());
                info.desc = string.Empty;
            }
        }
    }

    // tooltip info
    private ToolTipInfo info;

    private string ColorToHex(Color32 color)
    {
        // For example, color (255, 128, 0) gives "FF8000", which goes into the [FF8000]...[-]
        // color tag built in Start.
        return string.Format("{0}{1}{2}", color.r.ToString("X2"), color.g.ToString("X2"), color.b.ToString("X2"));
    }

    public void Start()
    {
        info = new ToolTipInfo();
        info.side = ToolTipInfo.Side.Top;
        info.target = transform;

        if (!string.IsNullOrEmpty(rarity))
        {
            var data = DatabaseAsset<RarityData>.Get(rarity);
            // mainColour is an index into the rarity's colour list.
            Color col = data.colour[data.mainColour];
            background.color = col;
            string title = data.title.Localize();
            info.title = string.Format("[{0}]{1}[-]", ColorToHex(col), title);

            info.desc = string.Format("Chance for {0} furniture", title);
        }
        else
        {
            info.title = string.Format("Chance for {0}", description.Localize());
            info.desc = string.Empty;
        }
    }

    private void OnClick()
    {
        Messenger.Broadcast("SetToolTip", info);
    }
}

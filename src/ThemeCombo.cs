/*
 * Displays one theme's combo number next to the theme's icon. The circle and background are tinted
 * with the color of the rarity named in the theme's entry, so the theme key must resolve to a
 * ThemeData whose rarity key resolves to a RarityData.
 */
using UnityEngine;

public class ThemeCombo : MonoBehaviour
{
    private string theme;
    private int value;

    public UISprite circle;
    public UILabel num;
    public UISprite comboBG;
    public UISprite icon;
  
    public void Refresh(string t, int v)
    {
        theme = t;
        value = v;

        ThemeData data = DatabaseAsset<ThemeData>.Get(theme);
        RarityData rarityData = DatabaseAsset<RarityData>.Get(data.rarity);

        num.text = value.ToString();

        circle.color = rarityData.Colour;

        comboBG.color = rarityData.Colour;

        icon.spriteName = data.icon;
        icon.MakePixelPerfect();
    }
}

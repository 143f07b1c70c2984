using UnityEngine;

/// <summary>
/// UI representation of a reasoning for a facet of happiness.
/// </summary>
public class HappinessItem : MonoBehaviour 
{
    public UISprite face;
    public UISprite icon;
    public UILabel title;
    public UILabel description;
    public UILabel amount;

    /// <summary>
    /// Sets this item to match the given review.
    /// </summary>
    /// <param name="rev"></param>
    public void Set(HappinessTracker.Review rev)
    {
        title.text= rev.title;
        description.text = rev.comment;
        amount.text = string.Format("+{0}", rev.numerator);

        MonsterData monster = DatabaseAsset<MonsterData>.Get(rev.monsterIndex);

        icon.spriteName = monster.portrait;
        icon.MakePixelPerfect();

        // Throws no error when denominator is 0; the float division gives infinity or NaN.
        float percent = (float)rev.numerator / (float)rev.denominator;

        face.spriteName = HappinessTracker.GetFace(percent);
    }
}

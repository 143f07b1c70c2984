using UnityEngine;

public class CardAsset : ConsumableAsset<CardData>
{
    public override CardData DefaultEntry()
    {
        return new CardData();
    }

    /// <summary>
    /// Marked permanent so the listener stays registered across scene changes.
    /// </summary>
    protected override void Init()
    {
        base.Init();

        // if we unlock a burn card
        // unlock all items in the burn list
        Messenger.AddListener("RewardBurnCard", OnBurnCardAwarded);
        Messenger.MarkAsPermanent("RewardBurnCard");
    }

    void OnBurnCardAwarded()
    {
        // Burn cards are unlocked only when the player holds no cards.
        if (!HasAny())
        {
            Messenger.Broadcast("UnlockBurnCards");
        }
    }
}

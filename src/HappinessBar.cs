/*
 * Extends BarFill so that the base bar setup runs 0.1 s after the object is enabled, and only once
 * the player is level 3 or higher, or 1 s after Activate whatever the level. Each level-up queues
 * one gift and broadcasts HappinessFilled, and tapping a gift stops the bar sliding.
 */
using UnityEngine;

/// <summary>
/// Status bar that builds up with guest happiness, filling it queues a gift to open.
/// </summary>
public class HappinessBar : BarFill 
{

    public int baseValue = 70;
    public float baseMultiplier = 1.2f;

    // Use this for initialization
    void Start ()
    {
        Messenger.permanentMessages.Remove("Set_" + saveKey);
        Messenger.permanentMessages.Remove("Set_" + levelKey);
        Messenger.AddListener("TappedGift", OnTappedGift);
    }

    void OnEnable()
    {
        OnLevelWasLoaded();
    }

    protected override void OnLevelWasLoaded()
    {
        Invoke("Init", 0.1f);
    }

    void Init()
    {
        if (Messenger.Request<int>("Get_Level") >= 3)
        {
            base.OnLevelWasLoaded();
        }
    }

    public void Activate()
    {
        Invoke("BaseLoad", 1f);
    }

    void BaseLoad()
    {
        base.OnLevelWasLoaded();
    }

    protected override int AmountToNextLevel(int level)
    {
        // The threshold is rounded down to a multiple of ten: level 2 gives 70 × 1.44 = 100.8, so
        // 100, and level 3 gives 120.96, so 120.
        int value = (int)(baseValue * Mathf.Pow(baseMultiplier, level) / 10) * 10;
        return value;
    }

    protected override void OnLevelUp()
    {
        Messenger.Broadcast<int>("Mod_QueuedGifts", 1);
        Messenger.Broadcast("HappinessFilled");
    }

    void OnTappedGift()
    {
        sliding = false;
    }

}

/*
 * On click, broadcasts Messenger requests chosen by type to spawn floaters, guestbook tokens or a
 * VIP check-in from this object, using quantity, vip and sideCard as inputs.
 */
using UnityEngine;

// This is a test only class to set quantities
public class TestShrub : MonoBehaviour {

    public int quantity;
    public TestShrub.TestType type;
    public string vip = string.Empty;
    public CriticGiftCard sideCard;

    public enum TestType
    {
        ToUI, FlopCollect, FadeAway, CriticStar, VipCheckin
    }

    void OnClick()
    {
        // A zero quantity does nothing for every type, including those that do not use the
        // quantity.
        if (quantity == 0)
        {
            return;
        }

        switch (type)
        {
        case TestType.ToUI:
            // ToUI spawns two floaters with the same quantity, one for soft currency and one for
            // XP.
            Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.SoftCurrency, quantity, "Icon_soft_currency", gameObject);
            Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.XP, quantity, "level_star", gameObject);
            break;

        case TestType.FlopCollect:
            // With vip empty a random guestbook token spawns; otherwise a token for the named
            // monster spawns.
            if (string.IsNullOrEmpty(vip))
            {
                Messenger.Broadcast("SpawnRandomGuestbookToken", gameObject);
            }
            else
            {
                Messenger.Broadcast("SpawnGuestbookTokenForMonster", vip, gameObject);
            }
            break;

        case TestType.FadeAway:
            Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatFadeAway", FloatToUI.Type.Other, quantity, "Icon_decoration", gameObject);
            break;

        case TestType.CriticStar:
            // The floater flies to sideCard, offset so it lands on the card's progress bar rather
            // than the card's origin; sideCard must be set for this type.
            FloaterInfo info = (new FloaterInfo
            {
                floaterType = FloaterType.UI,
                floatToUiType = FloatToUI.Type.CriticStar,
                quantity = quantity,
                icon = "Icon_star_piece",
                origin = gameObject,
                target = sideCard.transform,
                callback = null,
                offset = sideCard.progressBar.transform.position - sideCard.transform.position
            });
            Messenger.Broadcast("SpawnFloat", info);
            // The camera is aimed at this object and the side critic card is shown so the floater
            // has a visible target.
            Messenger.Broadcast("SetCameraTarget", gameObject, Vector3.zero, 0.15f, false);
            Messenger.Broadcast("ShowSideCriticCard");
            break;

        case TestType.VipCheckin:
            Messenger.Broadcast("ForceVipCheckin", gameObject, vip);
            break;
        }


    }
}

/*
 * Shows this tab's alert when any complete progress of its rarity belongs to a monster that the
 * guestbook says can level up, and recomputes this on "OpenGuestbook" and "VipLevelledUp".
 */
using UnityEngine;

public class GuestbookTab : MonoBehaviour
{
    public GameObject alert;
    public string rarity;
    public GuestbookWindow guestbookWindow;

    void OnLevelWasLoaded()
    {
        Messenger.AddListener("OpenGuestbook", Refresh);
        Messenger.AddListener("VipLevelledUp", Refresh);
    }

    void Refresh()
    {
        alert.SetActive(false);

        foreach (Guestbook.Progress prog in guestbookWindow.guestbook.GetProgressByRarity(rarity))
        {
            if (prog.IsComplete && guestbookWindow.guestbook.CanLevelUp(prog.monster.key))
            {
                alert.SetActive(true);
                break;
            }
        }
    }
}

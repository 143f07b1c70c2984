/*
 * Runs the expandable scene menu. Shortly after each level load it prepares the child
 * SceneChangeButtons, subscribes to unlock and notification messages, and shows either the travel
 * button or the home button depending on HotelManager.isHome. A counter of unseen notifications
 * feeds a badge, and the menu's expand width follows the number of active grid children.
 */
using UnityEngine;

public class ExpandMenu : MonoBehaviour {

    public GameObject menu, button, homeButton, social, cards;
    public SceneChangeButton encyclopedia;
    public UILabel globalBadge;
    public TweenScale travelTween;
    public UIGrid grid;
    public TweenWidth expandTween;

    private SceneChangeButton[] buttons;

    /// <summary>
    /// Static so it survives the scene switch that GoHome triggers. The next Load in the hotel uses
    /// it to show the travel button once, then clears it.
    /// </summary>
    static bool returningFromOther = false;

    int notifications;
    
    void OnLevelWasLoaded () {

        Invoke("Load", 0.1f);
    }

    void Load()
    {
        if (buttons == null)
        {
            // Found once, including inactive children, and reused on later loads.
            buttons = GetComponentsInChildren<SceneChangeButton>(true);
        }

        foreach (var button in buttons)
        {
            button.LevelLoad();
            // Only unlocked buttons for another scene that name a notification message count
            // toward the badge.
            if (button.scene != Application.loadedLevelName && button.unlocked && !string.IsNullOrEmpty(button.notification))
            {
                Messenger.AddListener(button.notification, OnNotification);
            }
        }

        Messenger.AddListener<int>("SeenShit", OnNotificationsSeen);

        Messenger.AddListener("FirstTravel", PulseTravel);
        Messenger.AddListener("UnlockSocial", UnlockSocial);
        Messenger.AddListener("UnlockBurnCards", UnlockCards);
        Messenger.AddListener("UnlockEncyclopedia", UnlockEncyclopedia);

        travelTween.gameObject.SetActive(false);


        // Burn cards unlocked?
        if (Messenger.Request<bool>("HasBurnCards"))
        {
            cards.SetActive(true);
        }

        //Hide travel button if we're in the hotel
        if (HotelManager.isHome)
        {
            homeButton.SetActive(false);
            if (returningFromOther)
            {
                button.SetActive(true);
                returningFromOther = false;
            }
        }
        else
        {
            homeButton.SetActive(true);
            button.SetActive(false);
        }

        // The count restarts from zero on every load.
        notifications = 0;
        RefreshNotifications();
        grid.repositionNow = true;
        RefreshButtons();
    }

    public void GoHome()
    {
        HotelManager.isHome = true;
        returningFromOther = true;
        Messenger.Broadcast("SwitchScene", "Hotel");
    }

    void PulseTravel()
    {
        travelTween.gameObject.SetActive(true);
        grid.repositionNow = true;
        button.SetActive(false);
        menu.SetActive(true);
        menu.GetComponent<TweenWidth>().PlayForward();
        travelTween.PlayForward();
        RefreshButtons();
    }

    void OnNotification()
    {
        notifications++;
        RefreshNotifications();
    }

    void OnNotificationsSeen(int count)
    {
        notifications -= count;
        RefreshNotifications();
    }

    void RefreshNotifications()
    {
        // The badge shows only for a positive count, and zero or a negative count hides it.
        if (notifications > 0)
        {
            globalBadge.gameObject.SetActive(true);
            globalBadge.text = notifications.ToString();
        }
        else
        {
            globalBadge.gameObject.SetActive(false);
        }
    }

    public void UnlockSocial()
    {
        social.SetActive(true);
        RefreshButtons();
    }

    public void UnlockCards()
    {
        cards.SetActive(true);
        RefreshButtons();
    }

    public void UnlockEncyclopedia()
    {
        encyclopedia.gameObject.SetActive(true);
        encyclopedia.unlocked = true;
        RefreshButtons();
    }

    public void RefreshButtons()
    {
        int i = 0;
        for (int t = 0; t < grid.transform.childCount; t++)
        {
            if (grid.transform.GetChild(t).gameObject.activeSelf)
            {
                i++;
            }
        }
        // Each visible grid child adds 100 to the expanded width, so four active children give
        // 400. activeSelf counts a child by its own flag alone.
        expandTween.to = i * 100;
    }
}

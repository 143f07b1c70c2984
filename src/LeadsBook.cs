/*
 * Shows the current clue's three leads in fixed slots and slides the book in and out through its
 * UIElement. Set, driven by SetLeadsBook, fills slots 0, 1 and 2 with the magnify, clueometer and
 * robot found text, or an empty string for a lead not yet found. Hide also runs on
 * OpenCountryWindow and LevelledUp.
 */
using UnityEngine;

public class LeadsBook : MonoBehaviour
{
    //Suppose to be grid. Not enough lead slots, as I thought.
    public UIGrid grid;

    public UISprite toggleIcon;
   
    ClueStatus clueStatus;
    bool visible;
    
    UIElement uiEle;

    void Awake()
    {
        uiEle = GetComponent<UIElement>();

        Messenger.AddListener<ClueStatus>("SetLeadsBook", Set);
        Messenger.AddListener("OpenCountryWindow", Hide);
        Messenger.AddListener("LevelledUp", Hide);
    }

    //Set lead data for current clue
    void Set(ClueStatus data)
    {
        clueStatus = data;

        // Set Magnify Lead
        Lead lead = grid.transform.GetChild(0).GetComponent<Lead>();
        lead.Set(clueStatus.magnifyLead ? clueStatus.clue.magnifyFound : string.Empty, "Icon_magnify");

        // Set Wingman Lead
        lead = grid.transform.GetChild(1).GetComponent<Lead>();
        lead.Set(clueStatus.clueometerLead ? clueStatus.clue.clueometerFound : string.Empty, "Icon_clueometer");


        // Set Question Lead
        lead = grid.transform.GetChild(2).GetComponent<Lead>();
        lead.Set(clueStatus.robotLead ? clueStatus.clue.robotFound : string.Empty, "Icon_scanner");
    }

    public void Toggle()
    {
        // The book counts as open only when it sits exactly at the tween end, so a toggle during
        // the tween shows it.
        if (transform.localPosition == uiEle.tweenEnd)
        {
            Hide();
            return;
        }

        Show();
    }

    public void Show()
    {
        uiEle.Show();

        toggleIcon.spriteName = "icon_bookClose";
        toggleIcon.MakePixelPerfect();

        Messenger.Broadcast("LeadsBookOpened");
        Messenger.Broadcast("LeadsBookOpenedSfx");
    }

    public void Hide()
    {
        uiEle.Hide();

        toggleIcon.spriteName = "icon_book";
        toggleIcon.MakePixelPerfect();

        Messenger.Broadcast("LeadsBookClosed");
        Messenger.Broadcast("LeadsBookClosedSfx");
    }
}

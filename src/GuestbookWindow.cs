/*
 * Lists guestbook progress as cards, one rarity tab at a time. OpenHome picks the first of basic,
 * deluxe or rare that has a level-up ready, defaulting to basic, and opens it after 0.25 seconds,
 * or on the next OnEnable if the window is inactive. OpenTab sorts the entries, fills the grid and
 * centres on the first card that can level up. ShowInfo fills the info panel and records a seen
 * level-up. OnDisable unloads the cards and clears lastTab, so the next open rebuilds the grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;

public class GuestbookWindow : MonoBehaviour
{
    public Transform guestbookItemPrefab;
    public UIScrollView scrollView;
    public UIGrid itemGrid;
    public Guestbook guestbook;
    public VipInfo vipInfo;
    public RadioButton[] tabs;
    string currentTab;
    string lastTab;
    bool startOnEnable;

    void Awake()
    {
        guestbook = FindObjectOfType<Guestbook>();
        Messenger.AddListener("OpenGuestbook", OpenHome);
        Messenger.AddListener<string>("OpenGuestbookTab", OpenTab);
        Messenger.AddListener<Guestbook.Progress, GuestbookCard, GuestbookItem>("ShowVipInfo", ShowInfo);
    }

    void Start()
    {
        // The info panel is hidden after 1 second, and the last argument makes the delay ignore
        // time scale.
        DOVirtual.DelayedCall(1f, () => vipInfo.gameObject.SetActive(false), true);
    }

    public void OpenHome()
    {
        currentTab = "basic";

        // Example: if basic cannot level up but both deluxe and rare can, deluxe is chosen.
        if (!guestbook.CanRarityLevelUp("basic"))
        {
            if (guestbook.CanRarityLevelUp("deluxe"))
            {
                currentTab = "deluxe";
            }
            else if (guestbook.CanRarityLevelUp("rare"))
            {
                currentTab = "rare";
            }
        }
        
        // The list is hidden until OpenTab shows it again, so the stale grid is not seen during
        // the delay.
        scrollView.gameObject.SetActive(false);

        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(DelayOpen(currentTab, 0.25f));
        }
        else
        {
            startOnEnable = true;
        }
    }

    void OnEnable()
    {
        if (startOnEnable)
        {
            StartCoroutine(DelayOpen(currentTab, 0.25f));
            startOnEnable = false;
        }
    }

    IEnumerator DelayOpen(string str, float delay)
    {
        yield return new WaitForSeconds(delay);
        OpenTab(str);
    }

    void OpenTab(string tab)
    {
        // Reopening the same tab is skipped until OnDisable clears lastTab.
        if (tab == lastTab)
        {
            return;
        }

        currentTab = tab;
        lastTab = tab;
        
        foreach (var item in tabs)
        {
            // A tab button is matched by its GameObject name equalling the rarity string.
            if (item.name == tab)
            {
                item.OnClick();
                break;
            }
        }

        scrollView.gameObject.SetActive(true);
        scrollView.ResetPosition();
        IEnumerable<Guestbook.Progress> colItems = guestbook.GetProgressByRarity(tab);
        IEnumerable<Guestbook.Progress> sortedCollection = Enumerable.Empty<Guestbook.Progress>();
        IEnumerable<Guestbook.Progress> completeCollections = colItems.Where(p => p.IsComplete);

        // Ordering, grouping and then sorting each group by name amounts to sorting by total
        // tokens and then by name. For example, totals 5, 3 and 3 with names B and A give 3:A,
        // 3:B, 5.
        var completeGroups = completeCollections.OrderBy(p => p.TotalTokens).GroupBy(p => p.TotalTokens);
        foreach (IGrouping<int, Guestbook.Progress> g in completeGroups)
        {
            sortedCollection = sortedCollection.Concat(g.OrderBy(p => p.monster.name));
        }
        
        // Incomplete entries come after complete ones, sorted by tokens still missing: 10 total
        // with 7 collected (3 left) comes before 5 left.
        var inCompleteGroups = colItems.Except(completeCollections).OrderBy(p => p.TotalTokens - p.TokensCollected).GroupBy(p => p.TotalTokens - p.TokensCollected);
        foreach (IGrouping<int, Guestbook.Progress> g in inCompleteGroups)
        {
            sortedCollection = sortedCollection.Concat(g.OrderBy(p => p.monster.name));
        }

        // This holds the first card in sorted order whose monster can level up; the view stays at
        // the start if there is none.
        Transform centerOn = null;

        Utils.PopulateGrid(sortedCollection, itemGrid, (p, t) =>
        {
            GuestbookItem guestbookItem = t.GetComponent<GuestbookItem>();
            guestbookItem.Set(p.monster.name, p, guestbook);

            if (centerOn == null)
            {
                if (guestbook.CanLevelUp(p.monster.key))
                {
                    centerOn = t;
                }
            }
        }, guestbookItemPrefab);

        // The grid is repositioned and the scroll reset before centring, so the target card's
        // position is current.
        itemGrid.repositionNow = true;
        scrollView.ResetPosition();

        if (centerOn != null)
        {
            UICenterOnChild centerOnChild = itemGrid.GetComponent<UICenterOnChild>();
            // The callback is replaced on each open and announces "CenteredOnCard" once centring
            // ends.
            centerOnChild.onFinished = delegate ()
            {
                Messenger.Broadcast("CenteredOnCard");
            };
            centerOnChild.CenterOn(centerOn);
        }
    }



    void ShowInfo(Guestbook.Progress progress, GuestbookCard card, GuestbookItem guestbookItem)
    {
        vipInfo.Set(guestbook, progress, card, guestbookItem, false);

        // The upgrade-arrow icon marks an unseen level-up, which is recorded on the progress and
        // saved by both the guestbook and the broadcast save.
        if (card.barIcon.spriteName == "Icon_upgrade_arrow")
        {
            progress.seenLevelUp = true;
            guestbook.Save();
            Messenger.Broadcast("SaveData");
        }

        Messenger.Broadcast("OpenVIPInfo");
    }

    void OnDisable()
    {
        // Each card is unloaded before unused assets are released, so their resources can be
        // freed.
        foreach (GuestbookCard card in itemGrid.GetComponentsInChildren<GuestbookCard>())
        {
            card.Unload();
        }
        lastTab = null;
        Resources.UnloadUnusedAssets();
    }

    public void OpenFacebook()
    {
        Application.OpenURL("http://www.facebook.com/ExampleGameStudio");
    }

    public void OpenInstagram()
    {
        Application.OpenURL("https://www.instagram.com/example_game_studio/");
    }

    public void OpenDraneLin()
    {
        Application.OpenURL("http://www.studio.example");
    }
}

/*
 * Shows the level-up window. At start it gathers furniture and facades that unlock above level 1.
 * On a LevelUp message it pays that level's soft and hard currency and runs a timed popup: reward
 * cards for items unlocking at that level, a pause for each open goal, then rooms unlocking at
 * that level flagged as new. A cheated flag raised by CheatLevel stops the room step and saves and
 * broadcasts the next level instead, which starts another popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class LevelUpWindow : MonoBehaviour
{
    private static bool isPoppingUp;
    public static bool IsPoppingUp
    {
        get { return isPoppingUp; }
    }

    public UILabel header;

    public UILabel softCurrencyLabel;
    public UILabel hardCurrencyLabel;
    public UIGrid unlockGrid;
    public UIScrollView scrollView;

    public LobbyLevelAsset lobbyLevelAsset;
    public LevelUpAsset levelUpAsset;
    public Transform newRewardPrefab;
    public RewardCard rewardCardPrefab;
    public int[] travelMonsterUnlockLevels;

    const float POPUP_TIME = 1.5f;

    List<IUnlockable> unlockables;

    bool cheated = false;
    int currentLevel;

    int startCheatLevel;

    void Start()
    {
        unlockables = new List<IUnlockable>();

        // Furniture whose theme is marked temp is left out, as is anything unlocking at level 1.
        var furnitureUnlocks = DatabaseAsset<FurnitureData>.Where(f => f.LevelUnlocked > 1 && !DatabaseAsset<ThemeData>.Get(f.theme).temp);
        foreach (FurnitureData f in furnitureUnlocks)
        {
            unlockables.Add(f);
        }

        var facadeUnlocks = DatabaseAsset<FacadeData>.Where(f => f.LevelUnlocked > 1);
        foreach (FacadeData f in facadeUnlocks)
        {
            unlockables.Add(f);
        }

        // Read only here, so the cheat branch in Popup always writes this start value plus one.
        currentLevel = SaveManager.Instance.Get<int>("Level");

        Messenger.AddListener<int>("CheatLevel", CheatLevel);
        Messenger.AddListener("SceneFadedIn", OnFadeIn);

        Messenger.MarkAsPermanent("SceneFadedIn");
        Messenger.MarkAsPermanent("CheatLevel");
    }

    void OnFadeIn()
    {
        Messenger.AddListener("ClosedLevelUpWindow", OnClose);
        Messenger.AddListener<int>("LevelUp", OnLevelUp);

        // The start cheat replays only in the Hotel scene. The object is activated first because a
        // coroutine can't start on an inactive GameObject.
        if(startCheatLevel > 1 && Application.loadedLevelName == "Hotel")
        {
            gameObject.SetActive(true);
            StartCoroutine(CheatOnStart());
        }
    }

    public void StartCheatLevel(int l)
    {
        startCheatLevel = l;
    }

    IEnumerator CheatOnStart()
    {
        yield return null;
        Messenger.Broadcast<int>("CheatLevel", startCheatLevel);
    }

    void CheatLevel(int lvl)
    {
        cheated = true;
    }

    void OnLevelUp(int level)
    {
        // The UI layer is popped except in the Detective scene. Focus, dimmed service rooms and
        // hotel state are then reset so the window opens over an idle hotel.
        if (Application.loadedLevelName != "Detective")
        {
            Messenger.Broadcast("PopUILayer");
        }
        Messenger.Broadcast("OnUnfocus");
        Messenger.Broadcast("Unfocus");

        Messenger.Broadcast("UndimServiceRooms");

        Messenger.Broadcast<HotelState>("SetCurrentState", HotelState.Idle);

        gameObject.SetActive(true);

        // The table's row for the level reached (row key = level) holds its soft and hard reward.
        LevelUpData reward = levelUpAsset.list[level - 1];
        softCurrencyLabel.text = reward.softCurrency.ToString();
        hardCurrencyLabel.text = reward.hardCurrency.ToString();
        Messenger.Broadcast<int>("Mod_SoftCurrency", reward.softCurrency);
        Messenger.Broadcast<int>("Mod_HardCurrency", reward.hardCurrency);

        StartCoroutine(Popup(level));
    }

    IEnumerator Popup(int level)
    {
        var uls = unlockables.Where(u => u.LevelUnlocked == level);
        var rooms = DatabaseAsset<RoomData>.Where(r => r.levelUnlocked == level && r.key != "concert");

        int i = 0;
        var goals = DatabaseAsset<GoalData>.Where(g => g.levelstart <= level && !g.completed);

        //build reward text
        StringBuilder sb = new StringBuilder("REWARD UNLOCKS");
        if (uls.Count() > 0) sb.Append(": ");
        foreach (IUnlockable u in uls)
        {
            UnlockableData data = unlockables.OfType<UnlockableData>().Where(d => d.LevelUnlocked == u.LevelUnlocked).First();
            if (data != null)
            {
                string name = data.Title;
                sb.Append("<b>" + name + "</b>,");
            }
        }
        if (sb.Length > 0)
            sb.Remove(sb.Length - 1, 1);
        if (uls.Count() == 0) sb.Append("     ");

        // Unlock things
        foreach (IUnlockable u in uls)
        {
            BaseData data = u as BaseData;
            // Cards go into grid children from index 1 on, so a grid with 4 children holds 3
            // cards. Later unlockables get no card but still take a popup delay.
            if (i < unlockGrid.transform.childCount - 1)
            {
                Transform rewardParent = unlockGrid.transform.GetChild(i + 1);

                //flatten hierarchy of NEW!
                if (rewardParent.childCount > 0)
                {
                    // A card left inside an extra frame by an earlier popup is moved up into the
                    // slot, and the frame is destroyed. Destroy takes effect at the end of the
                    // frame, so the loop can still empty the frame first.
                    Transform rewardChild = rewardParent.GetChild(0);
                    while (rewardChild.childCount > 0)
                    {
                        // If an item has a child in a reward frame, bring it to the parent's parent
                        // and delete the frame.
                        Transform child = rewardChild.GetChild(0);
                        child.parent = rewardParent;
                        child.transform.localScale = Vector3.one;
                        Destroy(rewardChild.gameObject);
                    }
                }

                // Instantiate and arrange position
                RewardCard card = null;

                // An existing card in the slot is reused. Otherwise a new one is made, placed
                // 33.86 above the slot's origin and given the grid's layer.
                if (rewardParent.childCount > 0)
                {
                    card = rewardParent.GetChild(0).GetComponent<RewardCard>();
                }
                else
                {
                    card = Instantiate(rewardCardPrefab) as RewardCard;
                    card.transform.parent = rewardParent;
                    card.transform.localScale = Vector3.one;
                    card.transform.localPosition = Vector3.up * 33.86f;
                    NGUITools.SetLayer(rewardParent.gameObject, rewardParent.parent.gameObject.layer);
                }

                rewardParent.gameObject.SetActive(true);

                Vector3 originalPosition = rewardParent.localPosition;
                rewardParent.localPosition = new Vector3(originalPosition.x, originalPosition.y, 0);

                // The number of unlockables sharing this key goes to both the card and Unlock.
                int count = unlockables.Count(ul => (ul as BaseData).key == data.key);
                rewardParent.GetComponent<UILabel>().text = Utils.Localize("New!");

                // Keeping the card as the first child is what the next popup's GetChild(0) reuse
                // check relies on.
                card.transform.SetAsFirstSibling();

                card.Set(data, count);
                Unlock(u, level, count);
            }
            i++;
            // The delay loses a tenth of POPUP_TIME per item: 1.35 s after the first, 1.2 s after
            // the second, zero at the tenth.
            yield return new WaitForSeconds(POPUP_TIME * (1f - i * 0.1f));
        }
        // The extra step pushes the goal delays one notch shorter. After two unlockables the first
        // goal waits 1.05 s.
        i++;

        foreach (GoalData g in goals)
        {
            yield return new WaitForSeconds(POPUP_TIME * (1f - i * 0.1f));
            i++;
        }

        // Each room waits 0.1 s, and a cheat raised meanwhile ends the loop before or after the
        // current room.
        foreach (RoomData r in rooms)
        {
            yield return new WaitForSeconds(0.1f);
            // Wait for cheat or not
            if (cheated) break;

            r.IsNew = true;

            SoundManager.Instance.PlayFX("BuyRoom");

            Messenger.Broadcast("NewRoom");

            // Wait for cheat or not
            if (cheated) break;
        }

        if (cheated)
        {
            // Writes that level with XP 0. The LevelUp broadcast reaches OnLevelUp here again and
            // starts another popup.
            int iCheat = currentLevel + 1;

            SaveManager.Instance.Set<int>("Level", iCheat);
            SaveManager.Instance.Set<int>("XP", 0);
            Messenger.Broadcast<int>("LevelUp", iCheat);
            Messenger.Broadcast("SaveData");

            cheated = false;
        }
    }

    void Unlock(IUnlockable unlockable, int level, int quantity = 1)
    {
        var consumable = unlockable as ConsumableData;
        if (consumable != null)
        {
            if (!consumable.unlocked)
            {
            }
        }
        else
        {
            var room = unlockable as RoomData;
            // Rooms tied to this level are flagged new, except the terminal and detective keys.
            if (room != null && room.levelUnlocked == level && room.key != "terminal" && room.key != "detective")
            {
                room.IsNew = true;
                Messenger.Broadcast("NewRoom");
            }
            else
            {
                var slot = unlockable as TravelSlotData;
                if (slot != null)
                {
                    string value = Messenger.Request<string, string>("GetString", slot.key);

                    // A travel slot stored as "locked" is cleared to an empty string. The save is
                    // broadcast in either case.
                    if (value == "locked")
                    {
                        Messenger.Broadcast<string, string>("SetString", slot.key, string.Empty);
                    }

                    Messenger.Broadcast("SaveData");
                }
            }
        }
    }

    public void OnClose()
    {
    }

    void OnDisable()
    {
        // Disabling the window is what sends LevelUpClosed.
        Messenger.Broadcast("LevelUpClosed");
    }
}

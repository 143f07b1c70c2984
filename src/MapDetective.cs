/*
 * Runs a map investigation for the current case and clue. Awake loads the clue and case by the
 * keys the Messenger returns and finds the clue's status; if either is missing, it hides the
 * detective and its extra objects. Init splits the clue's candidate countries into visited
 * locations and remaining targets, and tells the map which to show. Travel uses the MapMonster
 * timer, and after arrival a click calls Collect, which checks the location against the clue's
 * LeadsToLocation to unlock the next clue, award the case monster, or give ordinary rewards. The
 * two location lists are state shared by all the Messenger handlers.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class MapDetective : MapMonster {
    private CaseData currentCase;
    private ClueStatus currentClueStatus;
    private ClueData currentClue;
    /// <summary>
    /// Candidate country keys of the current clue that are not yet visited. Init builds this list
    /// and RemovePossibleCountry shrinks it.
    /// </summary>
    private List<string> targetLocations;
    /// <summary>
    /// Keys of locations already tried for this clue. Init rebuilds it from the base visited list,
    /// and FinishCollect adds the current location after a wrong guess.
    /// </summary>
    private List<string> visitedLocations;

    /// <summary>
    /// Extra scene objects tied to the investigation. DeactivateObjects sets all of them inactive,
    /// and EndTravel destroys them after the first clue of a case.
    /// </summary>
    public GameObject[] deactivateObjects;

    public override int TargetTravelTime
    {
        get
        {
            // The travel duration comes from the current clue, so each clue sets its own
            // investigation time.
            return currentClue.travelTime;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        Messenger.AddListener("OnBaseLayer", OpenTravelBase);
        Messenger.AddListener("BuyHint", BuyHint);
        Messenger.AddListener("TargetDetective", CenterCam);
        Messenger.AddListener("AcceptInvestigate", FinishCollect);
        Messenger.AddListener("CancelInvestigate", CancelInvestigate);
        Messenger.AddListener("FailedClue", FinishCollect);
        Messenger.AddListener("MonsterFoundRewardOpened", OnMonsterFound);
        Messenger.AddListener<LocationData>("BeginInvestigate", BeginInvestigate);
        // "GetCurrentClueData" is registered as a function that returns a ClueData, so other code
        // can request the current clue.
        Messenger.AddListener<ClueData>("GetCurrentClueData", GetClueData);

        // Both keys are requested by message name and resolved through the database.
        currentClue = DatabaseAsset<ClueData>.Get(Messenger.Request<string>("Get_CurrentClue"));
        currentCase = DatabaseAsset<CaseData>.Get(Messenger.Request<string>("Get_CurrentCase"));
        if (currentClue != null && currentCase != null)
        {
            // The status is matched by index: GetStatus is read at the position where the clue key
            // sits in case.clues, so the two lists must be in the same order. If the key is
            // absent, currentClueStatus stays null.
            for (int i = 0; i < currentCase.clues.Count; ++i)
            {
                if (currentCase.clues[i] == currentClue.key)
                {
                    currentClueStatus = currentCase.GetStatus()[i];
                    break;
                }
            }
        }
        else // No valid data so must be start of training, deactivate objects and effects until case is unlocked
            DeactivateObjects(true);
    }

    /// <summary>
    /// Passing true hides the detective as well. Passing false makes the detective active and hides
    /// only the listed objects.
    /// </summary>
    private void DeactivateObjects(bool self)
    {
        gameObject.SetActive(!self);
        foreach (var item in deactivateObjects)
            item.SetActive(false);
    }

    protected override void Init()
    {
        // The leads book is updated only when Awake found a status for the clue.
        if (currentClueStatus != null)
            Messenger.Broadcast<ClueStatus>("SetLeadsBook", currentClueStatus);

        targetLocations = new List<string>();
        visitedLocations = new List<string>();

        if (currentClue != null)
        {
            foreach (var item in visited)
            {
                LocationData data = DatabaseAsset<LocationData>.Get(item);
                // When not travelling, every visited entry counts. While travelling, only entries
                // other than the current destination count, and none count if currentLocation is
                // null.
                if ((currentLocation != null && data.key != currentLocation.key) || !travelling)
                    visitedLocations.Add(data.key);
            }

            // Targets keep the clue's country order minus the visited ones. For example, countries
            // [A,B,C] with B visited give targets [A,C].
            for (int i = 0; i < currentClue.countries.Count; i++)
                if (!visitedLocations.Contains(currentClue.countries[i]))
                    targetLocations.Add(currentClue.countries[i]);

            // During travel the map shows only visited countries and opens the accelerate UI.
            // Otherwise it shows targets plus visited countries so all candidates can be picked.
            if (travelling)
            {
                Messenger.Broadcast("OpenAccelerate");
                Messenger.Broadcast<List<string>>("ActivateCountries", visitedLocations);
            }
            else
            {
                List<string> populate = new List<string>();
                populate.AddRange(targetLocations);
                populate.AddRange(visitedLocations);
                Messenger.Broadcast<List<string>>("ActivateCountries", populate);
            }

            Messenger.Broadcast<List<string>>("MarkVisitedCountries", visitedLocations);
        }

        // The camera centres on the detective if it is active. Otherwise it centres on the object
        // named after the clue key, falling back to the marker of the clue's first country.
        if (gameObject.activeSelf)
            Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", gameObject, Vector3.zero, 1, false);
        else if (currentClue != null)
        {
            GameObject go = GameObject.Find(currentClue.key);
            if (go == null)
                go = MapLocation.Get(currentClue.countries[0]).gameObject;
            Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", go, Vector3.zero, 1, false);
        }
        Messenger.Broadcast<float, float>("SetCameraZoom", currentClue.mapZoom, 1);
    }

    protected override void StartTimer(TimeSpan duration, string timeStamp = null)
    {
        // Extends the base timer by pushing it to the progress UI, labelling the bar, and
        // registering this as the current monster.
        base.StartTimer(duration, timeStamp);
        Messenger.Broadcast("SetProgressTime", realTimer);
        Messenger.Broadcast<string, Color>("SetAccelProgressBarTextColour", Utils.Localize("Investigating"), ColourPalette.yellowTextFill);
        Messenger.Broadcast<MapMonster>("SetCurrentMonster", this);
    }

    protected override void ScheduleLocalNotification()
    {
        // NotifKey is static on MapMonster, so only one notification is kept. Any earlier one (key
        // 0 or above) is unscheduled before a new one is set for the remaining seconds.
        if (MapMonster.NotifKey >= 0)
            Messenger.Broadcast<int>("UnscheduleLocalNotification", MapMonster.NotifKey);
        MapMonster.NotifKey = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", Utils.Localize("NotificationInvestigationComplete"), (float)realTimer.Remaining.TotalSeconds, true);
    }

    protected override void EndTravel(RealTimer rt)
    {
        base.EndTravel(rt);
        // If the accelerate or confirm layer is open, the UI pops back to base, and the progress
        // widget is hidden 0.25 seconds later through a call by method name.
        if (UIElement.CurrentLayer == "Accelerate" || UIElement.CurrentLayer == "Confirm")
        {
            UIElement.PopToBase();
            Invoke("PleaseGoAway", 0.25f);
        }        
        Messenger.Broadcast("InvestigationFinished");
        this.SetAnimation("wave", true);
        // Enabling the collider and setting Finished lets OnClick start the collection.
        collider.enabled = true;
        travelState = TravelState.Finished;
        this.ShowCallout();

        // If the level is not first, DEActivate effects (sparkles). If first, deactivate background elements (eg. case book)
        if (currentClue != null && currentCase != null)
        {
            // On a case's first clue the extra objects are destroyed for good. On later clues they
            // are only deactivated, and the detective stays active.
            if (currentClue.key == currentCase.firstClueKey)
                foreach (var item in deactivateObjects)
                    Destroy(item);
            else
                DeactivateObjects(false);
        }
        else // No valid data for case/clue so deactivate effects
            DeactivateObjects(false);

        // Saves the finished state so the arrival persists.
        Save();
    }

    private void PleaseGoAway()
    {
        // Looks the widget up by hierarchy path and does nothing if it is absent.
        GameObject go = GameObject.Find("BottomLeft/Progress");
        if (go)
            go.SetActive(false);
    }

    private void OnClick()
    {
        // Works only after arrival. Disabling the collider and returning to Idle make the
        // collection run once per trip.
        if (travelState == TravelState.Finished)
        {
            Collect();
            collider.enabled = false;
            travelState = TravelState.Idle;
        }
    }

    /// <summary>
    /// Builds a reward list that always starts with one random recent furniture piece, whose
    /// Quantity is raised directly. Integer Random.Range(1, 3) excludes the upper bound, so it adds
    /// 1 or 2 table rolls.
    /// </summary>
    public static List<Reward> DetermineRewards()
    {
        int playerLevel = Messenger.Request<int>("Get_Level");
        List<Reward> rewards = new List<Reward>();

        List<FurnitureData> recentFurniture = Utils.GetRecentFurniture();
        
        DropTable traveltable = Resources.Load<DropTable>("DropTables/Travel");
        
        // Always one furniture
        FurnitureData first = Utils.GetRandom(recentFurniture);
        ++first.Quantity;
        rewards.Add(new Reward("furniture", first.key));

        int rolls = UnityEngine.Random.Range(1, 3);
        for (int i = 0; i < rolls; ++i)
        {
            Drop.Item drop = traveltable.Drop();
            switch (drop.type)
            {
                case RewardType.Furniture:
                    // Furniture drops are awarded through AwardFurnitureFromList from the same
                    // recent list.
                    FurnitureData data = Utils.AwardFurnitureFromList(recentFurniture, drop.parameters[0]);
                    rewards.Add(new Reward("furniture", data.key));
                    break;
                case RewardType.SoftCurrency:
                    // Currency rewards are added to the inventory here, as they are listed.
                    Reward reward = new Reward("softCurrency", drop.parameters[0]);
                    rewards.Add(reward);
                    Reward.AddToInventory(reward);
                    break;
                case RewardType.Premium:
                    Reward reward2 = new Reward("hardCurrency", drop.parameters[0]);
                    rewards.Add(reward2);
                    Reward.AddToInventory(reward2);
                    break;
                // Other drop types add nothing.
                default:
                    break;
            }
        }

        return rewards;
    }

    /// <summary>
    /// Returns true only when the location is the clue's target and the case has a status for the
    /// next clue. A wrong location broadcasts ordinary rewards and returns false.
    /// </summary>
    public static bool CollectRewards(string location)
    {
        ClueData targetClue = DatabaseAsset<ClueData>.Get(Messenger.Request<string>("Get_CurrentClue"));
        if (location == targetClue.LeadsToLocation)
        {
            CaseData targetCase = DatabaseAsset<CaseData>.Get(Messenger.Request<string>("Get_CurrentCase"));
            ClueData nextClue = DatabaseAsset<ClueData>.Get(targetClue.leadsToClue);
            // The next clue is marked set before the case statuses are updated.
            nextClue.Set(true);
            ClueStatus newClueStatus = null;

            for (int i = 0; i < targetCase.clues.Count; ++i)
            {
                if (targetCase.clues[i] == targetClue.key)
                {
                    newClueStatus = targetCase.GetStatus()[i];
                    break;
                }
            }
            // Flags the current clue as solved only if its status exists in this case.
            if (newClueStatus != null)
            {
                newClueStatus.foundNextClue = true;
                targetCase.SaveStatus();
            }

            List<ClueStatus> clues = targetCase.GetStatus();
            // Finds the status that points at the next clue by comparing the clue objects with ==.
            clues = clues.Where(s => s.clue == nextClue).ToList();

            if (clues.Any())
            {                
                ClueStatus clue = clues.FirstOrDefault();
                clue.unlocked = true;
                clue.isNew = true;
                targetCase.SaveStatus();

                Messenger.Broadcast<ClueStatus, CaseData>("SetDetectiveScene", clue, targetCase);

                // A solved current status leads to the clue reward screen with fresh rewards.
                // Otherwise only a confirm keyed by the next clue is shown.
                if (newClueStatus != null)
                    Messenger.Broadcast<string, CaseData, string, List<Reward>>("SetClueReward", nextClue.Thumbnail, targetCase, location, DetermineRewards());
                else
                    Messenger.Broadcast<string>("SetClueRewardWithConfirm", nextClue.key);
            }            
            else
            {
                // When the case has no status for the next clue, the whole case is marked set and
                // the case monster is offered with an empty reward list.
                targetCase.Set(true);
                Messenger.Broadcast<MonsterData, string, List<Reward>>("SetMonsterReward", DatabaseAsset<MonsterData>.Get(targetCase.monsterKey), location, new List<Reward>());
                Messenger.Broadcast("OpenClueReward");
                return false; // no more clues to give
            }
            
            targetCase.SaveStatus();
            UIElement.PopToBase();
            return true;
        }
        else
        {
            Messenger.Broadcast<string, List<Reward>>("SetRewards", location, DetermineRewards());
            return false;
        }
    }

    // Add extra rewards because the monster was found
    private void OnMonsterFound()
    {
        // Runs the clue-found sequence in final mode, which adds the mythical furniture reward.
        StartCoroutine(ShowClue(currentClue.clueFoundFsm, true));
    }

    protected override void Collect()
    {
        base.Collect();
        // True plays the found sequence, which later opens the reward window. False opens the
        // window at once.
        if (CollectRewards(currentLocation.key))
        {
            StartCoroutine(ShowClue(currentClue.clueFoundFsm));
        }
        else
            Messenger.Broadcast("OpenClueReward");
        Messenger.Broadcast("VisitedLocation");

        this.HideCallout();

        this.SetAnimation("idle", true);

        // Saves after every collection, whatever the outcome.
        Messenger.Broadcast("SaveData");
    }

    private void CancelInvestigate()
    {
        // Clears both the current clue and this monster's saved travel state before leaving for
        // the hotel.
        Messenger.Broadcast("SetString", "CurrentClue", string.Empty);
        Messenger.Broadcast("SetString", saveKey, string.Empty);
        Messenger.Broadcast("SaveData");
        Messenger.Broadcast("SwitchToHotel");
    }

    private void FinishCollect()
    {
        // Handles both "AcceptInvestigate" and "FailedClue". At the right location the clue and
        // saved travel are cleared and play switches to the detective scene. At a wrong one the
        // location is recorded as visited, the detective returns to idle and not travelling, and a
        // dialogue names the location.
        if (currentLocation.key == currentClue.LeadsToLocation)
        {
            Messenger.Broadcast("SetString", "CurrentClue", string.Empty);
            Messenger.Broadcast("SetString", saveKey, string.Empty);
            Messenger.Broadcast("SaveData");
            Messenger.Broadcast("SwitchToDetective");
        }
        else
        {
            visitedLocations.Add(currentLocation.key);
            Messenger.Broadcast<List<string>>("ActivateCountries", targetLocations);
            Messenger.Broadcast<List<string>>("MarkVisitedCountries", visitedLocations);

            this.SetAnimation("idle", true);

            collider.enabled = false;
            travelState = TravelState.Idle;
            travelling = false;

            UIElement.PopToBase();
            Save();
            string message = String.Format(Utils.Localize("YetiClueNotFound"), Utils.Localize(currentLocation.Data.title));
            Messenger.Broadcast<string, string>("Dialogue", "douglas", message);
        }
        this.HideCallout();
    }

    private IEnumerator ShowClue(FsmTemplate foundFsm, bool final=false)
    {
        if (final)
            yield return new WaitForSeconds(1f);
        PlayMakerFSM fsm = gameObject.AddComponent<PlayMakerFSM>();
        fsm.SetFsmTemplate(foundFsm);
        fsm.Fsm.Start();
        while (!fsm.Fsm.Finished)
            yield return null;
        Destroy(fsm);
        if (!final)
        {
            // Outside final mode the reward window opens one second after "FoundClue".
            Messenger.Broadcast("FoundClue");
            yield return new WaitForSeconds(1f);
            Messenger.Broadcast("OpenClueReward");
        }
        else
        {
            // All people rescued, all clues found
            List<Reward> rewards = DetermineRewards();
            // Final mode adds a random furniture item of the case's mythical theme and raises its
            // Quantity.
            Reward mythicalFurniture = new Reward("furniture",GetMythicalFurniture(currentCase));
            DatabaseAsset<FurnitureData>.Get(mythicalFurniture.key).Quantity += 1;
            rewards.Add(mythicalFurniture);
            // The string "empty" marks a clue with no follow-up. Otherwise the case holding the
            // next clue is unlocked and the clue reward is shown.
            if (currentClue.leadsToClue != "empty")
            {
                ClueData nextClue = DatabaseAsset<ClueData>.Get(currentClue.leadsToClue);
                UnlockNextCase(nextClue);
                Messenger.Broadcast<string, CaseData, string, List<Reward>>("SetClueReward", nextClue.Thumbnail, currentCase, currentLocation.key, rewards);
            }
            else
                Messenger.Broadcast<string, List<Reward>>("SetRewards", currentLocation.key, rewards);
        }
    }

    /// <summary>
    /// Searches all cases in turn, and the first case whose clue list holds the key wins. It then
    /// unlocks that case's first status at index 0, not the status for nextClue itself. If no case
    /// matches, it logs an error.
    /// </summary>
    public static void UnlockNextCase(ClueData nextClue)
    {
        CaseData nextCase = null;

        foreach (CaseData data in DatabaseAsset<CaseData>.All)
        {
            foreach (var name in data.clues)
            {
                if (name == nextClue.key)
                {
                    nextCase = data;
                    break;
                }
            }
            if (nextCase != null)
                break;
        }
        if (nextCase != null)
        {
            ClueStatus firstClue = nextCase.GetStatus()[0];
            firstClue.isNew = true;
            firstClue.unlocked = true;
            nextCase.SaveStatus();

            Messenger.Broadcast<string>("AddGoal", firstClue.clue.investigateGoal);
            Messenger.Broadcast("SaveData");
        }
        else
            DisableLogging.Logger.LogError(string.Format("MapDetective::UnlockNextCase Case for clue {0} not found", nextClue.key));
    }

    public static string GetMythicalFurniture(CaseData data)
    {
        // Picks a random furniture item whose theme equals the case's mythicalTheme.
        FurnitureData furniture = Utils.GetRandom(DatabaseAsset<FurnitureData>.Where(f => f.theme == data.mythicalTheme).ToList());

        return furniture.key;
    }

    private ClueData GetClueData()
    {
        return currentClue;
    }

    private void BeginInvestigate(LocationData country)
    {
        TravelTo(country.key);

        // Analytics
        Dictionary<string, string> custom = new Dictionary<string, string>
        {
            { "Location", country.key },
            { "Case", currentCase.key },
            { "Clue", currentClue.key },
            { "Tries", visited.Count.ToString() },
            { "Correct", currentClue.LeadsToLocation == country.key ? "TRUE" : "FALSE" }
        };
        Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "INVESTIGATE", custom, false);
    }

    public override void TravelTo(string _target)
    {
        // Before the base trip starts, the map is limited to visited countries, so remaining
        // targets are hidden while travelling.
        Messenger.Broadcast<List<string>>("ActivateCountries", visitedLocations);
        Messenger.Broadcast<List<string>>("MarkVisitedCountries", visitedLocations);
        base.TravelTo(_target);
    }

    private void OpenTravelBase()
    {
        Messenger.Broadcast("OpenTravelBase");
    }

    public override void TryAccelerate()
    {
        // The confirm popup is priced at the timer's SpeedUpCost and calls Accelerate if
        // confirmed.
        Messenger.Broadcast<ConfirmInfo>("ConfirmPopup",
            new ConfirmInfo
            {
                hard = realTimer.SpeedUpCost,
                title = Utils.Localize("ConfirmAccelInvestigate"),
                desc =Utils.Localize("ConfirmAccelInvestigateDesc"),
                icon = "Icon_magnifying_glass",
                callback = new EventDelegate.Callback(Accelerate)
            });
    }

    private void BuyHint()
    {
        // Hints are refused while travelling or awaiting collection.
        if (travelState == TravelState.Finished || travelState == TravelState.Travelling)
        {
            Messenger.Broadcast<DialogueCharacter.Options>("Dialogue+", new DialogueCharacter.Options { character = "douglas", messages = new string[] { Utils.Localize("CantGiveHint") }, skeletonData=null, allowOverUI=true });
            return;
        }

        // A hint is offered only when more than one target remains and the clue's country count
        // minus visited count exceeds one. For example, 4 countries with 2 visited and 2 targets
        // gives 4-2=2, so a hint is offered for 50 premium currency.
        if (targetLocations.Count > 1 && currentClue.countries.Count - visited.Count > 1)
        {
            Messenger.Broadcast<ConfirmInfo>("ConfirmPopup",
                new ConfirmInfo
                {
                    hard = 50,
                    title = Utils.Localize("ConfirmBuyHint"),
                    desc = Utils.Localize("ConfirmBuyHintDesc"),
                    icon = "Icon_magnifying_glass",
                    callback = new EventDelegate.Callback(RemovePossibleCountry)
                });
        }
        else
            Messenger.Broadcast<DialogueCharacter.Options>("Dialogue+", new DialogueCharacter.Options { character = "douglas", messages = new string[] { Utils.Localize("OnlyOneTarget") }, skeletonData = null, allowOverUI = true });
    }

    private void RemovePossibleCountry()
    {
        string current = (currentLocation != null ? currentLocation.Data.key : string.Empty);
        // Picks a random target that is neither the correct location nor the current one.
        string location = Utils.GetRandom(targetLocations.Where(c => c != currentClue.LeadsToLocation && c != current).ToList());
        if (!string.IsNullOrEmpty(location))
        {
            LocationData data = DatabaseAsset<LocationData>.Get(location);
            // The removed country is added to the base visited list by its index, then dropped
            // from the targets. The map is refreshed and the state is saved.
            visited.Add(data.index);
            targetLocations.Remove(location);
            List<string> countries = new List<string>();
            countries.AddRange(targetLocations);
            countries.AddRange(visitedLocations);
            Messenger.Broadcast<List<string>>("ActivateCountries", countries);
            Messenger.Broadcast<List<string>>("MarkVisitedCountries", visitedLocations);
            Messenger.Broadcast<DialogueCharacter.Options>("Dialogue+", new DialogueCharacter.Options { character = "douglas", messages = new string[] { String.Format(Utils.Localize("ClueNotFound"), Utils.Localize(data.title)) }, skeletonData = null, allowOverUI = true});
            Save();
        }
    }

    private void CenterCam()
    {
        // With a destination set, the camera centres on the detective. Otherwise it centres on the
        // first remaining target country.
        if (currentLocation != null)
            Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", gameObject, Vector3.zero, 0.5f, false);
        else
        {
            MapLocation location = MapLocation.Get(targetLocations[0]);
            Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", location.gameObject, Vector3.zero, 0.5f, false);
        }
    }

    private void OnBoxClick()
    {
    }
}

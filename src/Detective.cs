/*
 * Runs the detective room: a case list, a clue view loaded from an asset bundle, and the magnify,
 * clueometer and robot tools that reveal a clue's leads. Awake wires the handlers to Messenger
 * events, so other code reaches this class mostly by broadcasting names such as OpenDetectiveCase,
 * OpenClue or FoundLeadWithTool. currentCase and currentClue hold the selection that later
 * handlers read, so a case or clue must be opened before lead, solve or investigate messages
 * arrive. Changes are saved with SaveStatus and a SaveData broadcast. The clue instance and its
 * bundle are released when replaced or on destroy.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using Random = UnityEngine.Random;

public class Detective : MonoBehaviour
{
    public UILabel headerLabel;
    
    public UIGrid caseGrid;

    public Transform clueRoot;
    public Transform clueView;

    public ClueInfo clueInfoPrefab;

    public GameObject solveButton;

    public UISprite magnifyCheckmark;
    public UISprite clueometerCheckmark;
    public UISprite robotCheckmark;

    bool mainTutorial = false;

    /// <summary>
    /// Serializable so Unity shows and stores it in the inspector as a named list of transforms.
    /// </summary>
    [Serializable]
    public class LayerObject
    {
        public string layerName;
        public List<Transform> layerObjectsList;
    }

    public List<GameObject> toolList = new List<GameObject>();
    /// <summary>
    /// Display order of the case keys; OnOpenCases looks each one up in the database in this order
    /// to fill the case grid.
    /// </summary>
    string[] order = new string[]{"Yeti", "Unicorn", "Cthulu", "SeaMonster", "Pegasus", "Dragon"};
    /// <summary>
    /// Case whose clues are on show; set by the OpenCase branches and by SceneStart, then read by
    /// the clue, save and investigate code.
    /// </summary>
    CaseData currentCase;
    /// <summary>
    /// Clue status under inspection, set by OpenClue; its lead flags are what the tools flip and
    /// what FoundRequiredLeads checks.
    /// </summary>
    ClueStatus currentClue;
    ClueStatus nextClue;
    int overallProgress = 0;

    List<GameObject> toDisable;
    bool toolsActive = false;
    bool cluePresented = false;
    bool conclude = false;
    bool detectiveTravelOver = false;
    bool isFirstCase = false;

    /// <summary>
    /// Base XP for one lead; AwardXp multiplies it by the number of completed cases plus one.
    /// </summary>
    const int LEAD_FOUND_XP = 5;

    /// <summary>
    /// Stored under the TravelMonster4 key by SetTravelString and passed on as it stands.
    /// </summary>
    public const string TRAVEL_SAVE_DATA = "douglas,canada,canadawest,IDLE,01/01/0001 00:00:00 +00:00,00:00:00,0,01/01/0001 00:00:00 +00:00,detective,1,\u000F,,15";

    /// <summary>
    /// Bundle that supplied the current clue instance, kept so DestroyClue can unload it together
    /// with the clue.
    /// </summary>
    AssetBundle clueAssetBundle;
    /// <summary>
    /// Live instance of the clue prefab under clueView, reused while the same clue stays open.
    /// </summary>
    Clue clue;

    void Awake()
    {
        Messenger.AddListener<bool>("SolveClue", SolveClue);
        Messenger.AddListener<Clue.Lead>("FoundLeadWithTool", OnFoundLeadWithTool);

        Messenger.AddListener("ShowPoster", ShowPoster);
        Messenger.AddListener("OpenCases", OnOpenCases);

        Messenger.AddListener("ClosedClues", OnOpenCases);
        Messenger.AddListener("ClosedInspectClue", OnOpenClue);

        Messenger.AddListener<string>("SwitchScene", SwitchingScene);
        Messenger.AddListener("ClosedLevelUpWindow", LevelUpClosed);
        Messenger.AddListener("SceneFadedIn", SceneStart);

        Messenger.AddListener<CaseData>("OpenDetectiveCase", OpenCase);
        Messenger.AddListener<ClueStatus>("OpenClue", OpenClue);

        Messenger.AddListener<ClueData>("GetCurrentClueData", GetCurrentClueData);
        Messenger.AddListener<Clue>("GetCurrentClue", GetCurrentClue);

        Messenger.AddListener("DiscoveredLead", DiscoveredLead);

        Messenger.AddListener<int>("GetCaseFirstClueCost", GetCaseFirstClueCost);

        Messenger.Broadcast("UnloadUnusedAssets");
    }

    void Start()
    {
        // Start keeps the solve button off until a clue's required leads are found. Multi-touch is
        // turned off here and turned back on in OnDestroy.
        Messenger.Broadcast("DetectiveSceneStart");
        SolveClue(false);
        Input.multiTouchEnabled = false;
    }

    public void LoadHotel()
    {
        UIElement.PopToBase();
        Messenger.Broadcast("DetectiveSceneEnd");
        Messenger.Broadcast("SwitchScene", "Hotel");
    }

    void SolveClue(bool active)
    {
        // Both the collider and the UIButton are toggled so a disabled button neither takes
        // touches nor looks pressable; off dims the sprite to 0.35 alpha and the label outline to
        // alpha 50 of 255.
        solveButton.GetComponent<BoxCollider>().enabled = solveButton.GetComponent<UIButton>().isEnabled = active;
        solveButton.transform.FindChild("Sprite").GetComponent<UISprite>().alpha = active ?  1f : 0.35f;
        solveButton.transform.FindChild("Label").GetComponent<UILabel>().effectColor = active ? ColourPalette.navyBlue : new Color32(ColourPalette.navyBlue.r, ColourPalette.navyBlue.g, ColourPalette.navyBlue.b, 50);
    }

    void DiscoveredLead()
    {
        // Refreshes the book for every new lead; once the last required lead is in, the solve
        // button is enabled and the view swaps to the solved clue. The book is shown in either
        // case.
        Messenger.Broadcast("SetLeadsBook", currentClue);
        if (currentClue.FoundRequiredLeads)
        {
            SolveClue(true);

            Messenger.Broadcast("PopUILayer");
            Messenger.Broadcast("OpenSolvedClue");
        }

        Messenger.Broadcast("ShowLeadsBook");
    }

    // When gaining levels you should get rewards
    void AwardXp(GameObject go)
    {
        // No XP is given until the detective intro tutorial is complete.
        if (Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialDetectiveIntro"))
        {
            // Stop you from over levelling
            int casesComplete = DatabaseAsset<CaseData>.All.Count(m => m.IsSet);
            // Counts cases whose IsSet is true. With two such cases the award is 5 × 3 = 15 XP;
            // with none it is 5.
            int xpToAward = LEAD_FOUND_XP * (casesComplete + 1);

            Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.XP, xpToAward, "level_star", go);
        }
    }

    void OnOpenClue()
    {
        // Runs when the inspect view closes: the header goes back to the case title unless the
        // clue is already solved.
        if (!currentClue.FoundRequiredLeads)
        {
            headerLabel.text = string.Format("{0} {1}", Utils.Localize(currentCase.title), Utils.Localize("Clues"));
        }
    }

    public void OpenClue(ClueStatus status)
    {
        // Stored first, because OnClueLoaded reads currentClue when the bundle arrives; the bundle
        // name is the clue's prefab name in lower case.
        currentClue = status;

        string clueBundleName = currentClue.clue.prefabName.ToLower();
        MonoSingleton<AssetBundleManager>.Instance.LoadBundle(clueBundleName, OnClueLoaded);
    }

    void OnClueLoaded(string bundleName, AssetBundle assetBundle)
    {
        // Reaches this class's own SolveClue listener, so the solve button stays off while the new
        // clue sets up.
        Messenger.Broadcast("SolveClue", false);

        // There's only 1 per bundle.
        GameObject cluePrefab = null;
        // Takes the first GameObject in the bundle that has a Clue component. If none has one,
        // cluePrefab stays null and InitializeClue falls back to the empty clue.
        GameObject[] prefabs = assetBundle.LoadAllAssets<GameObject>();
        foreach (var prefab in prefabs)
        {
            Clue clue = prefab.GetComponent<Clue>();
            if (clue != null)
            {
                cluePrefab = prefab;
                break;
            }
        }

        InitializeClue(cluePrefab);

        // Assigned after InitializeClue, so a DestroyClue inside it unloads the previous clue's
        // bundle and not this one.
        clueAssetBundle = assetBundle;
    }

    void DestroyClue()
    {
        if (clue == null)
        {
            return;
        }

        var spriteCollections = clue.GetComponentsInChildren<tk2dSpriteCollectionData>();
        foreach (var spriteCollection in spriteCollections)
        {
            // Frees the textures of every tk2d sprite collection inside the clue before the bundle
            // is unloaded.
            spriteCollection.UnloadTextures();
        }

        if (clueAssetBundle != null)
        {
            // Unload(true) also unloads the objects that were loaded from the bundle.
            clueAssetBundle.Unload(true);
        }
        Destroy(clue.gameObject);
        // Lets Unity free the assets nothing references once the clue is gone.
        Resources.UnloadUnusedAssets();
    }

    void InitializeClue(GameObject cluePrefab)
    {
        bool shouldInstansiateClueObject = false;
        if (cluePrefab == null)
        {
            // Fallback used when the bundle held no prefab with a Clue component.
            cluePrefab = Resources.Load<GameObject>("Clues/empty");
        }

        if (clue == null)
        {
            shouldInstansiateClueObject = true;
        }
        else if (!clue.name.Equals(cluePrefab.name))
        {
            // A different clue is on screen, so it is released before the new one is instantiated.
            DestroyClue();
            shouldInstansiateClueObject = true;
        }

        if (shouldInstansiateClueObject)
        {
            GameObject clueObject = NGUITools.AddChild(clueView.gameObject, cluePrefab);
            clue = clueObject.GetComponent<Clue>();
            // NGUITools.AddChild gives the instance a "(Clone)" suffix; stripping it lets the name
            // check above match the prefab on the next open.
            clue.name = clue.name.Replace("(Clone)", string.Empty);
        }

        bool savingData = false;
        // We now have a valid clue
        foreach (var lead in clue.leadsList)
        {
            // Pins are placed only for leads that this clue uses and that are already found, so
            // reopening a clue shows the earlier finds.
            switch (lead.type)
            {
                case Clue.LeadType.Clueometer:
                    if (currentClue.clue.clueometer && currentClue.clueometerLead)
                    {
                        SetPin("Icon_clueometer", lead);
                    }
                    break;
                case Clue.LeadType.Magnify:
                    if (currentClue.clue.magnify && currentClue.magnifyLead)
                    {
                        SetPin("Icon_magnify", lead);
                    }
                    break;
                case Clue.LeadType.Robot:
                    if (currentClue.clue.robot && currentClue.robotLead)
                    {
                        SetPin("Icon_scanner", lead);
                    }
                    break;
            }
        }

        // Set ticks for found clues
        if(!currentClue.clue.magnify || currentClue.magnifyLead)
        {
            // A tool that this clue doesn't use also shows a check, so only the unfound tools show
            // their own icon.
            magnifyCheckmark.spriteName = "Icon_check";
        }
        else
        {
            magnifyCheckmark.spriteName = "Icon_magnifying_glass";
        }

        if (!currentClue.clue.clueometer || currentClue.clueometerLead)
        {
            clueometerCheckmark.spriteName = "Icon_check";
        }
        else
        {
            clueometerCheckmark.spriteName = "Icon_clue_reveal";
        }

        if (!currentClue.clue.robot || currentClue.robotLead)
        {
            robotCheckmark.spriteName = "Icon_check";
        }
        else
        {
            robotCheckmark.spriteName = "Icon_clue_locate";
        }
        
        // Resizes each sprite to its new image after the sprite names change.
        robotCheckmark.MakePixelPerfect();
        clueometerCheckmark.MakePixelPerfect();
        magnifyCheckmark.MakePixelPerfect();
        

        if (savingData)
        {
            currentCase.SaveStatus();
            Messenger.Broadcast("SaveData");
        }
        Debug.LogWarningFormat("Title for clue {0}", currentClue.clue.title);
        headerLabel.text = Utils.Localize(currentClue.clue.Title);
        if (currentClue.isNew)
        {
            // Play intro FSM
            string introFSM = currentClue.clue.clueIntroFsm;
            if (!string.IsNullOrEmpty(introFSM))
            {
                // Only a new clue with an intro template gets a PlayMakerFSM running that
                // template.
                PlayMakerFSM fsm = gameObject.AddComponent<PlayMakerFSM>();
                FsmTemplate template = Resources.Load<FsmTemplate>(introFSM);
                fsm.SetFsmTemplate(template);
            }
        }
        // isNew is cleared and saved straight away, so the intro plays only on the first open.
        currentClue.isNew = false;
        currentCase.SaveStatus();
        Messenger.Broadcast("SaveData");

        Messenger.Broadcast("OpenInspectClue");
        Messenger.Broadcast("SetLeadsBook", currentClue);

        //if found all their leads, set the lead checkmark is already checked
        if (currentClue.FoundRequiredLeads)
        {
            // An already solved clue goes straight to the solved view; the solve button is then
            // enabled only while the next clue isn't found yet.
            Messenger.Broadcast("PopUILayer");
            Messenger.Broadcast("OpenSolvedClue");

            //If this is the last case, check if the player is solving it for the first time
            SolveClue(!currentClue.foundNextClue);
        }
    }

    /// <summary>
    /// Branches are checked in order: a case with progress shows its clue list; otherwise a seen
    /// first lead offers the investigation; an unlocked one plays dialogue first; Pegasus has a
    /// story case; anything else gets the locked message.
    /// </summary>
    public void OpenCase(CaseData data)
    {
        // FSM handles the animation.
        if (data.Progress > 0)
        {
            currentCase = data;
            if (data.IsSet)
            {
                headerLabel.text = string.Format("{0} {1}", Utils.Localize(data.title), Utils.Localize("Clues"));
            }
            else
            {
                headerLabel.text = string.Format("{0} {1}", Utils.Localize("Mysterious"), Utils.Localize("Clues"));
            }
            List<ClueStatus> clues = data.GetStatus();

            // Five slots under clueRoot are filled. Positions past the clue count get a blank
            // status, and each filled slot also gets the status of the clue after it.
            for (int i = 0; i < 5; i++)
            {
                if (i >= clues.Count)
                {
                    // empty slot?
                    ClueStatus cs = new ClueStatus();
                    cs.unlocked = false;
                    cs.clue = DatabaseAsset<ClueData>.Get("empty");
                    clueRoot.GetChild(i).GetComponent<ClueButton>().Set(new ClueStatus(), null);
                }
                else
                {
                    // With three clues, slot 0 gets clues[1], slot 2 gets null, and slots 3 and 4
                    // are blank.
                    ClueStatus next = i + 1 < clues.Count ? clues[i + 1] : null;
                    clueRoot.GetChild(i).GetComponent<ClueButton>().Set(clues[i], next);
                }
            }
        }
        else if (data.SeenFirstLead)
        {
            currentCase = data;

            FirstInvestigate();
        }
        else if (data.UnlockedFirstLead)
        {
            currentCase = data;

            // Play the dialogue the clue giver has to say
            PlayFsm(string.Format("ClueFoundDialogue/{0}", data.firstClueOpenFSM), () =>
            {
                // Set and saved once the dialogue has finished, so the next open skips straight to
                // the offer.
                currentCase.SeenFirstLead = true;
                currentCase.Save();

                FirstInvestigate();
            });
        }
        else if (data.key == "Pegasus" &&
            Messenger.Request<bool, string>("IsTutorialNameComplete", "StoryCreepsTakeover") &&
            !Messenger.Request<bool, string>("IsTutorialNameComplete", "StoryJeffClueUnlocked"))
        {
            // Plays only for Pegasus, between the creeps takeover story and the unlocking of
            // Jeff's clue.
            PlayFsm("Playmaker Templates/StoryWhereIsJeff", null);
        }
        else
        {
            // Case is locked and has no story step to play.
            Messenger.Broadcast("Dialogue", "douglas", Utils.Localize("CaseLocked"));
        }
    }

    void PlayFsm(string fsm, System.Action callback)
    {
        // Each call adds another PlayMakerFSM to this object, and the coroutine then waits for it.
        PlayMakerFSM play = gameObject.AddComponent<PlayMakerFSM>();
        FsmTemplate template = Resources.Load<FsmTemplate>(fsm);
        play.SetFsmTemplate(template);
        StartCoroutine(ThrowAwayDialogue(play, callback));
    }

    IEnumerator ThrowAwayDialogue(PlayMakerFSM fsm, System.Action callback)
    {
        // Polls once a frame until the FSM reports it has finished; a null callback is allowed.
        while (!fsm.Fsm.Finished)
        {
            yield return null;
        }

        if (callback != null)
        {
            callback();
        }
    }

    int GetCaseFirstClueCost()
    {
        // Answers requests for the travel cost of the current case's first clue, so currentCase
        // must already be set.
        ClueData clueData = DatabaseAsset<ClueData>.Get(currentCase.firstClueKey);

        return clueData.travelCost;
    }

    void FirstInvestigate()
    {
        // Get the first clue on this one's data
        ClueData clueData = DatabaseAsset<ClueData>.Get(currentCase.firstClueKey);

        // Get their location data
        LocationData locationData = DatabaseAsset<LocationData>.Get(clueData.LeadsToLocation);

        // Localized format that takes the destination's localized title.
        string message = string.Format(Utils.Localize("InvestigateFirstDesc"), Utils.Localize(locationData.title));

        // Offer player
        Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo()
        {
            soft = clueData.travelCost,
            title = Utils.Localize("RoomDetective"),
            desc = message,
            icon = "Icon_detective",
            callback = AcceptFirstInvestigate
        });
    }

    void AcceptFirstInvestigate()
    {
        // Set the travel data for the first clue of this case
        StringBuilder str = new StringBuilder();

        //such a stupid setup. there needs to be a better way to do this that isn't string tracking. TranferWingman.cs should die.
        ClueData clueData = DatabaseAsset<ClueData>.Get(currentCase.firstClueKey);
        LocationData locationData = DatabaseAsset<LocationData>.Get(clueData.LeadsToLocation);
        // Record is the location index, the current time and the travel time, joined by commas; a
        // travelTime of 90 s becomes "00:01:30".
        str.Append(locationData.index.ToString());
        str.Append(',');
        str.Append(DateTimeOffset.Now.ToString());
        str.Append(',');
        str.Append(TimeSpan.FromSeconds(clueData.travelTime).ToString());
        str.Append(',');

        // Drops the trailing comma.
        str.Length--;

        // Send it
        Messenger.Broadcast("SetString", "MapDetective", str.ToString());
        Messenger.Broadcast("SetString", "CurrentCase", currentCase.key);
        Messenger.Broadcast("SetString", "CurrentClue", clueData.key);
        Messenger.Broadcast("SaveData");

        // Say goodbye
        Messenger.Broadcast("Dialogue", "douglas", Utils.Localize("AcceptCaseBye"));
        // The scene switch waits until the goodbye dialogue is left, through OnGoodbye.
        Messenger.AddListener("LeftDialogue", OnGoodbye);
    }

    void OnGoodbye()
    {
        Messenger.Broadcast("DetectiveSceneEnd");
        Messenger.Broadcast("SwitchScene", "Hotel");
    }

    void OnOpenCases()
    {
        headerLabel.text = Utils.Localize("DetectiveFiles");

        // Sorted Collection
        List<CaseData> allCases = new List<CaseData>();
        for (int i = 0; i < order.Length; i++)
        {
            allCases.Add(DatabaseAsset<CaseData>.Get(order[i]));
        }

        // One CaseButton per case, in the order array's order.
        Utils.PopulateGrid(allCases, caseGrid, (CaseData d, Transform t) =>
        {
            t.GetComponent<CaseButton>().Set(d);
        });
    }

    void OnShowClues()
    {
        // Closes the tool and shows the current case's clue list again.
        Messenger.Broadcast("CloseTool");
        OpenCase(currentCase);
    }

    void OnFoundLeadWithTool(Clue.Lead lead)
    {
        // A branch takes the lead only if the clue uses that tool, the lead isn't found yet and
        // the type matches, so a repeated report gives no second pin or XP.
        if (currentClue.clue.magnify && !currentClue.magnifyLead && lead.type == global::Clue.LeadType.Magnify)
        {
            currentClue.magnifyLead = true;
            magnifyCheckmark.spriteName = "Icon_check";
            magnifyCheckmark.MakePixelPerfect();

            SetPin("Icon_magnify", lead);
            AwardXp(lead.obj);
        }
        else if (currentClue.clue.clueometer && !currentClue.clueometerLead && lead.type == Clue.LeadType.Clueometer)
        {
            currentClue.clueometerLead = true;
            clueometerCheckmark.spriteName = "Icon_check";
            clueometerCheckmark.MakePixelPerfect();

            SetPin("Icon_clueometer", lead);
            AwardXp(lead.obj);
        }
        else if (currentClue.clue.robot && !currentClue.robotLead && lead.type == Clue.LeadType.Robot)
        {
            currentClue.robotLead = true;
            robotCheckmark.spriteName = "Icon_check";
            robotCheckmark.MakePixelPerfect();

            SetPin("Icon_scanner", lead);
            AwardXp(lead.obj);
        }

        if (currentClue.FoundRequiredLeads)
        {
            SolveClue(true);
        }

        // Saves and closes the tool even when no branch matched.
        currentCase.SaveStatus();

        Messenger.Broadcast("RefreshPossibleCountries");
        Messenger.Broadcast("SaveData");
        Messenger.Broadcast("CloseTool");
    }

    void SetPin(string icon, Clue.Lead lead)
    {
        // The pin is parented to the clue, so it goes when the clue is destroyed; it copies the
        // lead object's local position.
        ClueInfo info = GameObject.Instantiate(clueInfoPrefab) as ClueInfo;
        info.SetClueData(currentClue.clue, icon, lead);
        info.transform.parent = clue.gameObject.transform;
        info.transform.localPosition = lead.obj.transform.localPosition;
        // Scale is reset so the pin isn't scaled by its new parent.
        info.transform.localScale = Vector3.one;
    }

    void OpenCurrentCase()
    {
        OpenCase(currentCase);
    }

    void ShowPoster()
    {
        // Shows the case stored under the "Poster" key through OpenCase, whose branches decide
        // what appears.
        OpenCase(DatabaseAsset<CaseData>.Get("Poster"));

        Messenger.Broadcast("ShowClues");
    }

    Transform ActivateClueObject(string clueName)
    {
        // Enables the children named clueName and disables the rest. Returns the last match, or
        // null if none matches.
        Transform foundTransform = null;
        foreach (Transform child in clueView)
        {
            if (child.name == clueName)
            {
                child.gameObject.SetActive(true);
                foundTransform = child;
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }
        return foundTransform;
    }

    public void SetTravelString()
    {
        UIElement.PopToBase();

        // Set the string to get the player back to the Detective Room in one click
        Messenger.Broadcast("SetString", "TravelMonster4", TRAVEL_SAVE_DATA);
        Messenger.Broadcast("GoToTravel");
        Messenger.Broadcast("SaveData");

        Messenger.Broadcast("SwitchScene", "Travel");
    }

    void SwitchingScene(string sceneName)
    {
        // On any scene switch the UI stack drops back to its base.
        UIElement.PopToBase();
    }

    void CleanUpClueView()
    {
        foreach (Transform child  in clueView)
        {
            // Destroy takes effect at the end of the frame, so looping over the children while
            // destroying them is fine.
            GameObject.Destroy(child.gameObject);
        }
    }

    void LevelUpClosed()
    {
        Messenger.Broadcast("PopUILayer");
    }

    void SceneStart()
    {
        // Runs after the scene fade-in finishes: the base UI and the case list open and the music
        // changes.
        Messenger.Broadcast("OpenDetectiveBase");
        Messenger.Broadcast("OpenCases");
        Messenger.Broadcast("DGMChangeSong", DynamicMusicController.DEFAULT_PLAYLIST, DynamicMusicController.DETECTIVE_MUSIC, this.gameObject.transform, 5f);

        // During the intro tutorial the first Yeti clue is the target. If its leads are already
        // found, the tutorial is marked complete; if not, that clue opens directly.
        if (!Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialDetectiveIntro"))
        {
            CaseData data = DatabaseAsset<CaseData>.Get("Yeti");
            List<ClueStatus> yetiClues = data.GetStatus();

            if (yetiClues[0].FoundRequiredLeads)
            {
                Messenger.Broadcast("CompleteTutorialName", "TutorialDetectiveIntro");
            }
            else
            {
                // Set before OpenClue, because InitializeClue saves through currentCase.
                currentCase = data;

                OpenClue(yetiClues[0]);

                Messenger.Broadcast("Set_CurrentCase", "Yeti");
                Messenger.Broadcast("Set_CurrentClue", "YetiClue1");
            }
        }

        if (Messenger.Request<bool, string>("IsTutorialNameComplete", "StoryAllMythicals"))
        {
            // Shown on every visit once all the mythical stories are complete.
            Messenger.Broadcast("Dialogue", "douglas", Utils.Localize("AllCasesComplete"));
        }
    }

    ClueData GetCurrentClueData()
    {
        // Answers GetCurrentClueData requests with the open clue's data; it needs OpenClue to have
        // run first.
        return currentClue.clue;
    }

    Clue GetCurrentClue()
    {
        // Answers GetCurrentClue requests with the live instance, or null before any clue has
        // loaded.
        return clue;
    }

    void ClearNewIndicators()
    {
    }

    void OnDestroy()
    {
        // Frees the loaded clue, its textures and its bundle when the scene object goes away.
        DestroyClue();

        Messenger.RemoveListener("SceneFadedIn", SceneStart);
        Input.multiTouchEnabled = true;
    }
}

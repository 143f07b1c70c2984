/*
 * Opens a window for a service room that produces amenity resource bundles. A "SetResourceWindow"
 * message loads the room's resource data, shows its icon and stored quantity, and subscribes to
 * that room's footer-refresh message. It then fills the grid with one item per bundle, marking
 * bundles above the room's level as locked. The upgrade properties read the upgrade table at index
 * Level - 1. Selecting a bundle either accelerates the order already running or starts a new one.
 */
using UnityEngine;

public class ResourceWindow : UpgradableRoomWindow
{
    public UISprite resourceSprite;
    public UILabel quantityLabel;
    public UIGrid grid;

    protected override int UpgradeCost
    {
        get
        {
            // Level is treated as 1-based: level 1 reads upgradeInfo[0], and level 0 would index
            // -1 and throw.
            return amenityResource.upgradeInfo[serviceRoom.Level - 1].cost;
        }
    }
    protected override int UpgradeSec
    {
        get
        {
            return amenityResource.upgradeInfo[serviceRoom.Level - 1].seconds;
        }
    }

    protected override string UpgradeDesc
    {
        get
        {
            // The key is the room key, "UpgradeDesc" and the next level; a level-2 room yields
            // "<key>UpgradeDesc3".
            return Utils.Localize(string.Format("{0}UpgradeDesc{1}", room.roomData.key, serviceRoom.Level + 1));
        }
    }

    protected override int BuildingLevel
    {
        get
        {
            return serviceRoom.Level;
        }
    }

    protected override int MaxBuildingLevel
    {
        get
        {
            // The maximum level equals the number of upgrade entries.
            return amenityResource.upgradeInfo.Count;
        }
    }

    protected override int UpgradePlayerLvReq
    {
        get
        {
            return amenityResource.upgradeInfo[serviceRoom.Level - 1].playerLvReq;
        }
    }

    private AmenityResourceData amenityResource;
    private int buildingLevel;
    private AmenityResourceData.Bundle currentBundle;
    private Color ogColor = new Color32(21, 58, 115, 255);

    /// <summary>
    /// Base Awake is not called; the only setup here is the open listener.
    /// </summary>
    protected override void Awake()
    {
        Messenger.AddListener<BuildableServiceRoom>("SetResourceWindow", OpenRoom);
    }

    void OpenRoom(BuildableServiceRoom _serviceRoom)
    {
        room = _serviceRoom;
        serviceRoom = _serviceRoom;
        amenityResource = DatabaseAsset<AmenityResourceData>.Get(room.roomData.amenityResourceKey);
        buildingLevel = serviceRoom.Level;

        resourceSprite.spriteName = amenityResource.icon;
        resourceSprite.MakePixelPerfect();

        // The message name is built from the room's save key, so each room has its own
        // footer-refresh channel.
        Messenger.AddListener(string.Format("Refresh{0}Footer", serviceRoom.saveKey), SetFooter);
        Messenger.Broadcast("OpenResource");
        gameObject.SetActive(true);
        // Invoke calls UnlockButtons by name after 0.1 seconds.
        Invoke("UnlockButtons", 0.1f);

        RefreshQuantity();

        // The soft currency balance is read once and passed to every bundle item.
        int soft = Messenger.Request<int>("Get_SoftCurrency");

        Utils.PopulateGrid(amenityResource.bundles, grid, (b, t) =>
        {
            ResourceMenuItem item = t.GetComponent<ResourceMenuItem>();
            // Locked when the bundle's unlockLevel exceeds the room level; unlockLevel 3 at level
            // 2 is locked.
            item.Set(b, soft, b.unlockLevel > serviceRoom.Level,  amenityResource.icon, serviceRoom);
        }, null);

        OnOpen();
    }

    protected override void OnOpen()
    {
        base.OnOpen();
        SetFooter();
    }

    protected override void SetFooter()
    {
        base.SetFooter();

        // currentBundle and the label are updated only while a resource is building; otherwise the
        // base footer stays.
        if (serviceRoom.IsBuildingResource())
        {
            currentBundle = serviceRoom.buildingBundle;
            resLabel.text = currentBundle.LocalizedTitle;
        }
    }

    void RefreshQuantity()
    {
        int quantity = amenityResource.Quantity;
        quantityLabel.text = quantity.ToString();
    }

    public override void Close()
    {
        Messenger.Broadcast("CloseHouseKeeping");
        Messenger.Broadcast("DeselectCurrentRoom");
    }

    public void SelectSoap(AmenityResourceData.Bundle bundle)
    {
        bool isBuildingResource = serviceRoom.IsBuildingResource();

        if(isBuildingResource)
        {
            serviceRoom.AccelerateNewOrder(bundle);
        }
        else
        {
            // Both fields are set so the room and this window refer to the same chosen bundle.
            serviceRoom.buildingBundle = currentBundle = bundle;
            serviceRoom.DoMake();
        }
    }

    void BuildResource()
    {
        // Values above 60 are passed as minutes and values up to 60 as seconds: 90 becomes 90
        // minutes, 45 becomes 45 seconds.
        if (currentBundle.seconds > 60)
        {
            serviceRoom.BuildResource(currentBundle, System.TimeSpan.FromMinutes((double)currentBundle.seconds));
        }
        else
        {
            serviceRoom.BuildResource(currentBundle, System.TimeSpan.FromSeconds((double)currentBundle.seconds));
        }

        // Announces the build under "Built" plus the resource key, then closes the window.
        Messenger.Broadcast(string.Format("Built{0}", amenityResource.key));
        Close();
    }
}

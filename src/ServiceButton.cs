/*
 * Sets up the service-room button when a room is selected: Open stores the room, shows its amenity
 * icon and, for the arcade, a "1" badge until Plinko has been played today. Clicking either opens
 * the housekeeping resource window or broadcasts an Open event named from the room's save key.
 * Refresh reruns Open for the stored room.
 */
using UnityEngine;

public class ServiceButton : MonoBehaviour
{
    public UISprite buttonIcon;
    private int level;
    private bool confirming;

    private BuildableServiceRoom serviceRoom;
    private AmenityResourceData resourceData;

    public GameObject notification;
    public UILabel notificationLabel;

    void Start()
    {
        Messenger.AddListener<BuildableServiceRoom>("SelectServiceRoom", Open);
    }

    private void Open(BuildableServiceRoom room)
    {
        serviceRoom = room;
        resourceData = DatabaseAsset<AmenityResourceData>.Get(serviceRoom.roomData.amenityResourceKey);
        level = room.Level;

        // Unbuilt rooms that are not amenities return early, leaving the icon and badge as they
        // were.
        if (level == 0 && !serviceRoom.roomData.isamenity)
            return;

        buttonIcon.spriteName = resourceData.icon;
        buttonIcon.MakePixelPerfect();

        if (level < resourceData.upgradeInfo.Count)
        {
            int cost = resourceData.upgradeInfo[level].cost;
            bool freeUpgrade = serviceRoom.IsBuildingResource();
        }

        if (room.roomKey == "arcade")
        {
            if (Messenger.Request<bool>("HasPlayedPlinkoToday"))
            {
                notification.SetActive(false);
            }
            else
            {
                notification.SetActive(true);
                notificationLabel.text = "1";
            }
        }
        else
            notification.SetActive(false);
    }

    void OnClick() 
    {
        if (serviceRoom.roomKey == "houseKeeping")
            Messenger.Broadcast("SetResourceWindow", serviceRoom);
        else
    	   Messenger.Broadcast(string.Format("Open{0}", serviceRoom.saveKey));
    }

    public void Refresh()
    {
        if (serviceRoom != null)
            Open(serviceRoom);
    }
}

/*
 * Provides a maintenance window for an amenity room by filling in the upgradable-room window's
 * cost, time, level and requirement values from the amenity's next-level info. A
 * SetMaintenanceWindow message supplies the room. OpenRoom stores it, opens the window, and fills
 * the header, level and player-level requirement labels. It then sets the tap instructions by room
 * key. Upgrade closes the window, upgrades the amenity and requests a save.
 */
using UnityEngine;

public class AmenityMaintenaceWindow : UpgradableRoomWindow
{
	private AmenityRoom amenity;
	public UILabel levelRequired;
	public UILabel instructions;
	public UISprite instructionIcon;

	protected override int UpgradeCost
	{
		get
		{
			return amenity.NextLevelInfo.cost;
		}
	}

	protected override int UpgradeSec
	{
		get
		{
			return amenity.NextLevelInfo.time;
		}
	}

	protected override int BuildingLevel
	{
		get
		{
			return amenity.Level;
		}
	}

	protected override int MaxBuildingLevel
	{
		get
		{
			// The maximum level equals the number of upgradeInfo entries. At that level OpenRoom
			// skips reading NextLevelInfo.
			return amenity.upgradeInfo.Length;
		}
	}

	protected override string UpgradeDesc
	{
		get { 
			return string.Empty;
		}
	}

	protected override int UpgradePlayerLvReq
	{
		get
		{
			return amenity.NextLevelInfo.playerLvReq;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		Messenger.AddListener<BuildableServiceRoom>("SetMaintenanceWindow", OpenRoom);
	}

	void OpenRoom(BuildableServiceRoom _room)
	{ 
		amenity = _room.GetComponent<AmenityRoom>();
		room = _room;
		Messenger.Broadcast("OpenMaintenanceWindow");

		Messenger.Broadcast<string>("OpenRepair", room.roomData.key);

		headerLabel.text = Utils.Localize(room.roomData.Title);
		levelLabel.text = string.Format("Level {0}", BuildingLevel);

		if (BuildingLevel < MaxBuildingLevel)
		{
			levelRequired.text = string.Format("{0} {1}", Utils.Localize("Level"), UpgradePlayerLvReq);
			// The requirement label is shown only while the player's level is below the one the
			// next upgrade needs.
			levelRequired.gameObject.SetActive(Messenger.Request<int>("Get_Level") < UpgradePlayerLvReq);
		}
		else
		{
			levelRequired.gameObject.SetActive(false);
		}

		// Room keys other than gym and aquarium leave whatever instruction text and icon were set
		// before.
		if (amenity.roomKey == "gym")
		{ 
			instructions.text = string.Format(Utils.Localize("TapInstruction"), Utils.Localize("repair"));
			instructionIcon.spriteName = "Icon_repair";
		}
		else if (amenity.roomKey == "aquarium")
		{ 
			instructions.text = string.Format(Utils.Localize("TapInstruction"), Utils.Localize("feed"));
			instructionIcon.spriteName = "Icon_fish";
		}

		instructionIcon.MakePixelPerfect();
	}

	protected override void Upgrade()
	{
		Close();
		amenity.Upgrade();
		Messenger.Broadcast("SaveData");
	}
}

/*
 * Base window for upgrading a room; subclasses supply the cost, time, description, player level
 * requirement, and the current and maximum building level. Awake listens for "Open" plus the
 * UIElement's main layer. OnOpen fills the labels and enables the upgrade button only below the
 * maximum level and at the required player level. TryUpgrade confirms the price in soft or hard
 * currency, as chosen by usesHardCurrency, and its callback Upgrade closes the UI, starts the
 * room's upgrade and saves. SetFooter switches between the time panel and the upgrade panel
 * depending on whether the service room is building a resource.
 */
using UnityEngine;
using System.Collections;

public abstract class UpgradableRoomWindow : MonoBehaviour {
	
	public bool usesHardCurrency;

	public UIButton upgradeButton;
	public GameObject maxLevel;
	public UILabel upgradeCost;
	public UILabel upgradeTime;
	public UILabel upgradeDesc;
	public UILabel levelLabel;
	public UILabel headerLabel;

	/// <summary>
	/// These are read but not assigned in this class, so a subclass must set room before OnOpen or
	/// TryUpgrade, and serviceRoom before SetFooter or Accelerate.
	/// </summary>
	protected BuildableRoom room;
	protected BuildableServiceRoom serviceRoom;

	private UIElement uiElement;

	public GameObject footer;
	public GameObject timePanel;
	public GameObject upgradePanel;
	public UISlider progressBar;
	public UILabel timeLabel;
	public UILabel resLabel;
	
	protected abstract int UpgradeCost { get;}
	protected abstract int UpgradeSec { get;}
	protected abstract string UpgradeDesc { get;}
	protected abstract int UpgradePlayerLvReq { get;}
	protected abstract int BuildingLevel { get;}
	protected abstract int MaxBuildingLevel { get;}

	protected virtual void Awake()
	{
		uiElement = GetComponent<UIElement>();
		// A main layer named Gym would make the window listen for OpenGym.
		Messenger.AddListener(string.Format("Open{0}", uiElement.mainLayer), OnOpen);
	}

	protected virtual void OnOpen()
	{
		// Cost colour compares against whichever currency usesHardCurrency selects, as the
		// confirm popup in TryUpgrade charges it.
		int resource = Messenger.Request<int>(usesHardCurrency ? "Get_HardCurrency" : "Get_SoftCurrency");
		
		headerLabel.text = Utils.Localize(room.roomData.Title);
		levelLabel.text = string.Format("Level {0}", BuildingLevel);

		if (BuildingLevel < MaxBuildingLevel) {
			upgradeCost.text = UpgradeCost.ToString("n0");
			upgradeTime.text = Utils.SecondsToFormattedTime(UpgradeSec);
			upgradeCost.color = resource < UpgradeCost ? ColourPalette.invalidRed : ColourPalette.lightBlueTitleFill;
			
			upgradeCost.transform.parent.gameObject.SetActive(true);
			upgradeDesc.gameObject.SetActive(true);
			maxLevel.SetActive(false);
			
			upgradeButton.GetComponent<BoxCollider>().enabled = upgradeButton.isEnabled = true;
			
			// At the maximum level the button stays disabled whatever the player's level; below
			// it, this check decides.
			if (Messenger.Request<int>("Get_Level") >= UpgradePlayerLvReq) {
				upgradeDesc.text = UpgradeDesc;
				upgradeDesc.color = ColourPalette.navyBlue;
				upgradeButton.GetComponent<BoxCollider>().enabled = upgradeButton.isEnabled = true;
			} else {
				upgradeDesc.text = string.Format(Utils.Localize("UnlocksAtText"), UpgradePlayerLvReq);
				upgradeDesc.color = ColourPalette.invalidRed;
				upgradeButton.GetComponent<BoxCollider>().enabled = upgradeButton.isEnabled = false;
			}
		} else {
			upgradeCost.transform.parent.gameObject.SetActive(false);
			upgradeDesc.gameObject.SetActive(false);
			maxLevel.SetActive(true);
			upgradeButton.GetComponent<BoxCollider>().enabled = upgradeButton.isEnabled = false;
		}
	}

	public void Accelerate()
	{
		serviceRoom.AccelerateOccupant();
	}

    protected virtual void SetFooter()
    {
		timePanel.SetActive(serviceRoom.IsBuildingResource());
		upgradePanel.SetActive(!serviceRoom.IsBuildingResource());

		// The coroutine is started only on an active object, because Unity cannot run coroutines
		// on an inactive one.
		if (serviceRoom.IsBuildingResource() && gameObject.activeSelf) {
			StartCoroutine(UpdateProgressBar());
		}
    }

	protected IEnumerator UpdateProgressBar()
    {
		progressBar.gameObject.SetActive(true);
		
		// The bar updates once per frame, and the loop ends by itself once the window is
		// deactivated.
		while (gameObject.activeSelf) {
			progressBar.value = serviceRoom.realTimer.PercentElapsed;
			timeLabel.text = serviceRoom.realTimer.TimeRemainingString;
			yield return null;
		}
    }
	
	public virtual void TryUpgrade()
	{
		// Below the required level, an alert is shown instead of the confirm popup.
		if (Messenger.Request<int>("Get_Level") >= UpgradePlayerLvReq) {
			Messenger.Broadcast("ConfirmPopup", new ConfirmInfo {
				buildTime = UpgradeSec,
				soft = usesHardCurrency ? 0 : UpgradeCost,
				hard = usesHardCurrency ? UpgradeCost : 0,
				title = Utils.Localize("StartConstructionHard"),
				desc = string.Format(Utils.Localize("StartConstructionHardDesc"), Utils.Localize(room.roomData.Title)),
				checkConstruction = true,
                callback = new EventDelegate.Callback(Upgrade)
			});
		} else {
			Messenger.Broadcast("AlertPopup", Utils.Localize("LevelNotMet"), string.Format(Utils.Localize("LevelNotMetDesc"), UpgradePlayerLvReq), string.Empty);
		}
	}

	protected virtual void Upgrade()
	{
		// Close pops the UI back to its base before the room starts its UpgradeSec-second upgrade
		// and the data is saved.
		Close();
		room.OnUpgrade(UpgradeSec);
        Messenger.Broadcast("SaveData");
        Messenger.Broadcast("SetConstructingRoom", room);
	}
	
	public virtual void Close()
	{
		UIElement.PopToBase();
	}
}

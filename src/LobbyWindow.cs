/*
 * Drives the lobby upgrade window. It feeds the base upgradable-room window the next level's cost,
 * duration and description, fills the queue counter and unlock icons on open, and gates the
 * upgrade button on the player's level. The hotel-name input is filtered character by character
 * against the sign font. The name is sent back on close only if it changed. Awake must find a
 * LobbyRoom in the scene, since every override property reads it.
 */
using UnityEngine;
using TMPro;

public class LobbyWindow : UpgradableRoomWindow {
	public UIInput						name;
	public UIGrid						iconGrid;
	public GameObject					costRoot;
	public UILabel						queueLabel;
	LobbyRoom							lobby;

	public UILabel						unlockLabel;
	public GameObject					levelStar;
	public LobbyUnlockIcon[]			unlockIcons;
	public TextMeshProFont				signFont;

	protected override int UpgradeCost {
		// At the top level NextLevelInfo is null, so the cost and duration fall back to 0.
		get {return lobby.NextLevelInfo != null ? lobby.NextLevelInfo.cost : 0;}
	}
	protected override int UpgradeSec {
		get {return lobby.NextLevelInfo != null ? lobby.NextLevelInfo.seconds : 0;}
	}
	protected override string UpgradeDesc {
		// Describes the level being reached, for example level 2 builds the key LobbyLevel3Desc.
		get {return Utils.Localize(string.Format("LobbyLevel{0}Desc", lobby.Level + 1)); }
	}
	protected override int BuildingLevel {
		get {return lobby.Level;}
	}
	protected override int MaxBuildingLevel {
		get {return lobby.levelAsset.levels.Count;}
	}
	protected override int UpgradePlayerLvReq {
		get {return 0;}
	}

	protected override void Awake () {
		lobby = GameObject.FindObjectOfType<LobbyRoom>();
		// Both lobby and the inherited room field point at the same LobbyRoom, and Upgrade calls
		// room.OnUpgrade.
		room = lobby;
		name.onValidate = ValidateName;
		name.value = Messenger.Request<string, string>("GetString", "HotelName") ;
		
		Messenger.AddListener("ClosedLobby", OnClose);
		base.Awake();
	}
	
	protected override void OnOpen () {
		base.OnOpen ();
		Messenger.Broadcast("UnloadUnusedAssets");
		headerLabel.text = Utils.Localize("Lobby");
		queueLabel.text = string.Format("{0}/{1}", Messenger.Request<int>("Get_LobbyQueueCount"),
											  Messenger.Request<int>("Get_LobbyQueueSize"));
	
		if (lobby.NextLevelInfo != null) {
			unlockIcons[0].Set("Checkin_bell", Utils.Localize("UnlockQueueUpgrade"), 
											   string.Format(Utils.Localize("UnlockQueueUpgradeDesc"),
																 			 lobby.NextLevelInfo.queueSize));
			unlockIcons[1].Set("Icon_vip", Utils.Localize("UnlockVIPTitle"), 
										   string.Format(Utils.Localize("UnlockVIPTitleDesc"),
																 		 lobby.NextLevelInfo.vipQueueSize));
			// The VIP unlock is shown only when the next level's VIP queue is larger than the
			// current one.
			unlockIcons[1].gameObject.SetActive(lobby.NextLevelInfo.vipQueueSize > Messenger.Request<int>("Get_LobbyVipQueueSize"));
			
			// When the player level is met, the cost is shown and both the button and its collider
			// are enabled so taps register; a zero cost reads FREE.
			if ( Messenger.Request<int>("Get_Level") >= lobby.NextLevelInfo.requiredPlayerLevel ) {
				upgradeDesc.text = string.Empty;
				upgradeDesc.color = ColourPalette.navyBlue;
				unlockLabel.width = 220;
				levelStar.SetActive(false);
				costRoot.SetActive(true);
				var upgradeButtonCollider = upgradeButton.GetComponent<BoxCollider>();
				upgradeButton.isEnabled = true;
				upgradeButtonCollider.enabled = true;
				
				if ( UpgradeCost == 0 ) {
					upgradeCost.text = "FREE";
				}
			}
			else {
				// Below the required level, the cost is hidden and the star badge shows the
				// required level instead, with the button and its collider both disabled.
				upgradeDesc.text = string.Format(Utils.Localize("UnlocksAtText"), lobby.NextLevelInfo.requiredPlayerLevel);
				upgradeDesc.color = ColourPalette.invalidRed;
				costRoot.SetActive(false);
				levelStar.SetActive(true);
				unlockLabel.width = 200;
				unlockLabel.text = lobby.NextLevelInfo.requiredPlayerLevel.ToString();
				var upgradeButtonCollider = upgradeButton.GetComponent<BoxCollider>();
				upgradeButton.isEnabled = false;
				upgradeButtonCollider.enabled = false;
			}
			
		}
		else { // max level
			Utils.PopulateGrid<LobbyLevelData.Unlockable>(new System.Collections.Generic.List<LobbyLevelData.Unlockable>(), 
										  				  iconGrid, (u, t) => {
											 t.GetComponent<LobbyUnlockIcon>().Set(u.sprite, u.title, u.desc);
											 },
											 null);
			// At max level the cost, description and upgrade button are hidden or disabled, and
			// the max-level marker is shown.
			upgradeCost.transform.parent.gameObject.SetActive(false);
			upgradeDesc.gameObject.SetActive(false);
			
			var upgradeButtonCollider = upgradeButton.GetComponent<BoxCollider>();
			upgradeButton.isEnabled = false;
			upgradeButtonCollider.enabled = false;
			maxLevel.SetActive(true);
		}
	}
	
	void OnClose () {
		// Only a changed name is sent, but data is saved on every close.
		if ( name.value != Messenger.Request<string>("Get_HotelName") ) {
			Messenger.Broadcast("Set_HotelName", name.value);
		}

		Messenger.Broadcast("SaveData");
	}
	
	public override void TryUpgrade () {
		// NextLevelInfo is read directly, so this requires a next level to exist. If the player
		// level is met, the cost is asked as hard currency through a confirm popup whose accept
		// runs Upgrade; otherwise an alert shows the required level.
		if ( Messenger.Request<int>("Get_Level") >= lobby.NextLevelInfo.requiredPlayerLevel ) {
			Messenger.Broadcast("ConfirmPopup", new ConfirmInfo() { 
	                      hard = (int)UpgradeCost,
	                      title = Utils.Localize("StartConstructionHard"), 
	                      desc = string.Format(Utils.Localize("StartConstructionHardDesc"), Utils.Localize(lobby.roomData.Title)),
	                      callback = Upgrade });
		}
		else {
			Messenger.Broadcast("AlertPopup", Utils.Localize("PlayerLevelNotMet"), 
											  string.Format(Utils.Localize("PlayerLevelNotMetDesc"), 
															               lobby.NextLevelInfo.requiredPlayerLevel), "Icon_xp");
		}
	}
	
	protected override void Upgrade () {
		// Closes the window before starting the timed upgrade of UpgradeSec seconds and saving.
		Close();
		room.OnUpgrade(UpgradeSec);
		Messenger.Broadcast("SaveData");
	}
	
	public void OnNameHotel () {
		Messenger.Broadcast("NameHotel");
	}
	
	/// Validates the name and only allows characters found in the font's dictionary.
	char ValidateName (string text, int charIndex, char ch) {
		// Listed characters are refused even if the font has glyphs for them; returning (char)0
		// tells the input to drop the keystroke.
		string unsupportedChars = "¥£æåãçß‰±½¹¼²³¾†‡¶©®″′\"ÆÅÃÇ";
		
		if (unsupportedChars.IndexOf(ch) >= 0) {
			return (char)0;
		}
		
		if (signFont.characterDictionary.ContainsKey(ch)) {
			return ch;
		}
		return (char)0;
	}
}

/*
 * Drives the options panel. When OpenOptions arrives, it loads the volume sliders, the account
 * labels and the selected notification toggle. While the panel is open, slider changes are written
 * to persistent audio settings, and player prefs are saved when it closes. A low-power flag sets
 * the frame rate and parallax; it is read from saved data on SceneStart, flipped by
 * TogglePowerMode, and stored and logged on each flip.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class OptionsMenu : MonoBehaviour
{
	public UISlider musicSlider;
	public UISlider sfxSlider;
	public UIToggle[] notificationToggles;
	public UILabel[] notificationLabels;
	public UILabel accountID;
	public UILabel username;
	public UILabel version;
	public UILabel lowPowerLabel;
	public UISprite lowPowerStatus;

	/// <summary>
	/// Stays false until the first OpenOptions, so slider callbacks fired before then do not
	/// overwrite saved volumes. Nothing sets it back to false.
	/// </summary>
	bool isOpen = false;

	private Color ogColor;

	private bool lowPower;

	void Awake()
	{
		Messenger.AddListener("OpenOptions",OnOpen);
		Messenger.MarkAsPermanent("OpenOptions");

		Messenger.AddListener("ClosedOptions",OnClose);
		Messenger.MarkAsPermanent("ClosedOptions");
		
		Messenger.AddListener("SceneStart",SceneStart);
		Messenger.MarkAsPermanent("SceneStart");
	}

	void Start()
	{
		// The first label's colour is kept as the unselected colour; selected labels are set to
		// white.
		ogColor = notificationLabels[0].color;
		version.text = string.Format("Version {0} (Build {1})",Game.ClientVersionString,Game.BuildNumber);
	}

	void SceneStart()
	{
		lowPower = Messenger.Request<int>("Get_LowPowerMode") > 0;
		RefreshLowPower();
	}

	void OnOpen()
	{
		isOpen = true;
		musicSlider.value = MasterAudio.PlaylistMasterVolume;
		sfxSlider.value = MasterAudio.MasterVolumeLevel;
		accountID.text = string.Format("Account ID: {0}", NORBERIO.LGSingleton<NORBERIO.Network.LGServerCommunication>.Instance.AccountID.ToString());
		username.text = string.Format("Username: {0}", NORBERIO.LGSingleton<NORBERIO.Network.LGServerCommunication>.Instance.Username);
		// Notification Toggles
		string setting = Messenger.Request<string>("Get_NotificationSetting");
		for (int i = 0; i < notificationToggles.Length; i++) {
			// Toggles are matched to the stored setting by GameObject name, which is also the
			// value OnToggle saves.
			if (notificationToggles[i].name == setting) {
				notificationToggles[i].Set(true);
				notificationLabels[i].color = Color.white;
			} else {
				notificationLabels[i].color = ogColor;
			}
		}
	}

	void OnClose()
	{
		//Save any audio settings to disk
		PlayerPrefs.Save();
	}

	public void OnMusic()
	{
		if(isOpen)
			PersistentAudioSettings.MusicVolume = musicSlider.value;
	}
	
	public void OnSfx()
	{
		if(isOpen)
			PersistentAudioSettings.MixerVolume = sfxSlider.value;

	}
	
	public void OnSfxPressed()
	{
		MasterAudio.PlaySound("sfx_test");
	}
	
	public void OnSfxReleased()
	{
		MasterAudio.StopAllOfSound("sfx_test");
	}
	
	public void OnToggle(UIToggle toggle)
	{
		for (int i = 0; i < notificationToggles.Length; i++) {
			if (notificationToggles[i] == toggle) {
				Messenger.Broadcast<string>("Set_NotificationSetting", toggle.name);
				notificationLabels[i].color = Color.white;
			} else {
				notificationLabels[i].color = ogColor;
			}
		}
	}

	public void TogglePowerMode()
	{
		lowPower = !lowPower;
		// Stored as 1 or 0, the same form SceneStart reads back with > 0.
		Messenger.Broadcast<int>("Set_LowPowerMode",lowPower ? 1 : 0);
		Messenger.Broadcast("SaveData");

		RefreshLowPower();

		//Log analytics
		var dict = new System.Collections.Generic.Dictionary<string, string>() { { "On", lowPower.ToString() } };
		Messenger.Broadcast<string, System.Collections.Generic.Dictionary<string, string>, bool>("LogAnalyticEvent", "TOGGLE_LOW_POWER", dict, false);
	}

	private void RefreshLowPower()
	{
		lowPowerLabel.text = (lowPower ? Utils.Localize("On") : Utils.Localize("Off"));
		lowPowerStatus.spriteName = (lowPower ? "room_rate" : "room_rate_red");

		// Low power caps the frame rate at 30 instead of 60.
		Application.targetFrameRate = (lowPower ? 30 : 60);
		Messenger.Broadcast(lowPower ? "DisableParallax" : "EnableParallax");

	}
}

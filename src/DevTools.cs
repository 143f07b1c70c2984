/*
 * A developer panel of test actions for currency, time, music, photos, room rates and critics. It
 * also keeps a running total of hard currency spent. The total is kept by listening to
 * Set_HardCurrency and adding only drops below the last balance it saw. In the Hotel scene,
 * enabling the panel adds two toggle prefabs to its grid. They are destroyed when the scene fades
 * out and created again on the next enable.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.IO;
using NORBERIO;

public class DevTools : MonoBehaviour
{
    GameObject lightingToggle;
	GameObject adsWindow;
    public UIGrid grid;
    public UITexture photo;
    public UILabel hardCurrencyLabel;
    public UIInput stateInput;

    int hardCurrencySpent;
    int previousHardCurrency;

    void Start() {
        previousHardCurrency = MonoSingleton<SaveManager>.Instance.Get<int>("HardCurrency");
        Messenger.AddListener<int>("Set_HardCurrency", OnHardCurrencySpent);
    }

    void OnEnable()
    {
        // Passing the stored balance adds nothing to the total; it only refreshes the label.
        OnHardCurrencySpent(previousHardCurrency);
        if (lightingToggle == null
			&& Application.loadedLevelName == "Hotel") {
            lightingToggle = Instantiate(Resources.Load("ToggleLighting")) as GameObject;
            lightingToggle.transform.parent = grid.transform;
            lightingToggle.transform.localScale = Vector3.one;
            grid.repositionNow = true;

            // OnFadingOut destroys and clears this toggle, so the next OnEnable in Hotel creates
            // it again.
            Messenger.AddListener("SceneFadingOut", OnFadingOut);
        }

		if(adsWindow == null && Application.loadedLevelName == "Hotel")
		{
			adsWindow = Instantiate(Resources.Load("ToggleShowXPButton")) as GameObject;
			adsWindow.transform.parent = grid.transform;
			adsWindow.transform.localScale = Vector3.one;
			grid.repositionNow = true;

			Messenger.AddListener("SceneFadingOut", OnFadingOut);
		}
    }

    void OnFadingOut()
    {
        if (lightingToggle)
        {
            Destroy(lightingToggle);
            lightingToggle = null;
        }
		if(adsWindow)
		{
			Destroy(adsWindow);
			adsWindow = null;
		}
    }

    void OnDestroy() {
        if (lightingToggle)
        {
            lightingToggle.GetComponent<LightingToggle>().Die();
        }
    }

    public void Disable() {
        gameObject.SetActive(false);
    }

    public void SkipToEnd()
    {
        var p = PlaylistController.Instances[0];
        var s = p.ActiveAudioSource;
        var c = p.CurrentPlaylistClip;
        // Moves playback of the first playlist controller to 10 seconds before the current clip
        // ends.
        s.time = c.length - 10f;
    }

    public void ToggleRoomRates()
    {
        // The assignment flips the static flag, and the branch then tests its new value.
        if(HotelManager.persistentRoomRates = !HotelManager.persistentRoomRates)
        {
            Messenger.Broadcast("ShowRoomRates");
        }
        else
        {
            Messenger.Broadcast("HideRoomRates");
        }
    }
	public void UnlockTravelWithMonster()
	{
	}

    public void LoadPhoto()
    {
		string filename = Path.Combine(Application.persistentDataPath, "bullshot.png");
        byte[] fileData = File.ReadAllBytes(filename);
        Texture2D tex = new Texture2D((int)Screen.width, (int)Screen.height);
        tex.LoadImage(fileData); //..this will auto-resize the texture dimensions.

        photo.mainTexture = tex;
        photo.width = tex.width;
        photo.height = tex.height;

        photo.gameObject.SetActive(true);
    }

    public void DestroyPhoto()
    {
        // Destroys the texture that LoadPhoto created.
        Destroy(photo.mainTexture);
        photo.mainTexture = null;
    }

    public void SkipHour()
    {
        RealTimer.skippedHours++;
        Messenger.Broadcast("SkipAhead", 3600);
    }

    public void Bankrupt() {
        // These broadcasts also reach OnHardCurrencySpent. With a last balance of 150, dropping to
        // 0 adds 150 to the spent total.
        Messenger.Broadcast("Set_SoftCurrency", 0);
        Messenger.Broadcast("Set_HardCurrency", 0);
        Messenger.Broadcast("Set_ThirdCurrency", 0);
    }

    void OnHardCurrencySpent(int amount)
    {
        // Only decreases are counted. Going from 100 to 80 adds 20; going from 80 to 120 adds
        // nothing but makes 120 the new baseline.
        if (amount < previousHardCurrency)
        {
            hardCurrencySpent += (previousHardCurrency - amount); 
        }
        
        hardCurrencyLabel.text = hardCurrencySpent.ToString();
        previousHardCurrency = amount;
    }

    public void LoadState() {
        StartCoroutine(Game.DoLoadState(stateInput.value));
    }

    public void Reconnect() {
        MonoSingleton<SceneManager>.Instance.LogoutWithoutError();
    }

	public void StartCritic()
	{
		Messenger.Broadcast("StartDevCritic");
	}

	public void EndCritic()
	{
		Messenger.Broadcast("ForceEndCritic");
	}
}

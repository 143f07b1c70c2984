/*
 * Shows Chartboost interstitial ads when asked over Messenger and reacts to the ad's display,
 * close and load-failure callbacks. Other code broadcasts SetAdType first to say which window the
 * ad belongs to, then PlayInterstitialAd, and the stored adType decides what follows. While an ad
 * is displayed, music and mixer are muted, screen sleep is disabled and saving is turned off.
 * Closing the ad undoes these and sends the follow-up for that window. A failed load reaches the
 * same follow-up only through the alert's callback, and only when that alert was turned on.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using ChartboostSDK;

public class AdsManager : MonoBehaviour
{
	public enum AdType
	{
		AdsWindow,
		ArcadeWindow,
		PlinkoRewardsWindow
	}

	bool ageGate;
	bool showFailedToPlayAlert;
	/// <summary>
	/// Read by the display, close and failure handlers. It stays at its default, AdsWindow, until
	/// SetAdType is first broadcast.
	/// </summary>
	AdType adType;
	bool autocache = true;

	void Start()
	{
		Chartboost.setShouldPauseClickForConfirmation(ageGate);

		Chartboost.didDisplayInterstitial += didDisplayInterstitial;
		Chartboost.didCloseInterstitial += didCloseInterstitial;
		Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitial;

		Messenger.AddListener<AdType>("SetAdType", SetAdType);
		Messenger.AddListener("PlayInterstitialAd", PlayInterstitialAd);
		Messenger.AddListener ("SetAutoRotation", SetAutoRotation);
		Messenger.AddListener<bool>("SetFailedToPlayAdAlert", SetFailedToPlayAlert);

		Messenger.MarkAsPermanent("SetAdType");
		Messenger.MarkAsPermanent("PlayInterstitialAd");
		Messenger.MarkAsPermanent("SetAutoRotation");
		Messenger.MarkAsPermanent("SetFailedToPlayAdAlert");
	}

	void SetAdType(AdType _adType)
	{
		adType = _adType;
	}

	void SetFailedToPlayAlert(bool value)
	{
		showFailedToPlayAlert = value;
	}

	void PlayInterstitialAd()
	{

		// When portrait is allowed, the screen is forced to LandscapeLeft with only landscape
		// rotation enabled. The ad is then shown a frame later by SetAutoRotationPlayAd rather
		// than right away.
		if (Screen.autorotateToPortrait || Screen.autorotateToPortraitUpsideDown)
		{
			Screen.autorotateToLandscapeRight = true;
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToPortraitUpsideDown = false;
			Screen.autorotateToPortrait = false;
			Screen.orientation = ScreenOrientation.LandscapeLeft;
			StartCoroutine(SetAutoRotationPlayAd());
		}
		else
		{
			Chartboost.showInterstitial(CBLocation.HomeScreen);
		}
	}

	void didDisplayInterstitial(CBLocation location){
		PersistentAudioSettings.MusicMuted = true;
		PersistentAudioSettings.MixerMuted = true;
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Messenger.Broadcast("DisableSaving");



		// Only the ads window reacts when the ad is displayed, by hiding its close button until
		// didCloseInterstitial shows it again.
		switch(adType){
		case AdType.AdsWindow:
			Messenger.Broadcast("AdsWindowSetCloseButton", false);
			break;
		case AdType.ArcadeWindow:
			break;
		case AdType.PlinkoRewardsWindow:
			break;
		}
	}

	void didCloseInterstitial(CBLocation location){
		PersistentAudioSettings.MusicMuted = false;
		PersistentAudioSettings.MixerMuted = false;
		
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		Messenger.Broadcast("EnableSaving");

		switch(adType){
		case AdType.AdsWindow:
			Messenger.Broadcast("AdsWindowSetCloseButton", true);
			Messenger.Broadcast("AdsWindowGiveReward");
			break;
		case AdType.ArcadeWindow:
			Messenger.Broadcast("EnterPlinkoFromArcadeAd");
			break;
		// Plinko rewards go back to portrait. The SetAutoRotation broadcast reaches this class's
		// own SetAutoRotation listener, which a frame later turns the fixed Portrait into
		// auto-rotation between the two portrait orientations just enabled.
		case AdType.PlinkoRewardsWindow:
			Screen.autorotateToLandscapeRight = false;
			Screen.autorotateToLandscapeLeft = false;
			Screen.autorotateToPortraitUpsideDown = true;
			Screen.autorotateToPortrait = true;
			Screen.orientation = ScreenOrientation.Portrait;
			Messenger.Broadcast("SetAutoRotation");
			Messenger.Broadcast("ResetPlinkoFromAd");
			break;
		}

	}

	void didFailToLoadInterstitial(CBLocation location, CBImpressionError error){
		// When the flag is off, a failed load does nothing here, so no reward or follow-up message
		// is sent.
		if(showFailedToPlayAlert){
			Messenger.Broadcast<string, string, string, EventDelegate.Callback>("AlertPopupCB", Utils.Localize("AdsFailedToLoadTitle"), Utils.Localize("AdsFailedToLoadDesc"), "Icon_na", AdFailedToPlay);
		}
	}

	void SetAutoRotation()
	{
		StartCoroutine(WaitSetAutoRotation());
	}

	IEnumerator WaitSetAutoRotation()
	{
		yield return null;
		
		Screen.orientation = ScreenOrientation.AutoRotation;
	}

	IEnumerator SetAutoRotationPlayAd()
	{
		// The one-frame wait gives the forced LandscapeLeft a frame to take effect before
		// auto-rotation is restored and the ad is shown.
		yield return null;
		
		Screen.orientation = ScreenOrientation.AutoRotation;
		Chartboost.showInterstitial(CBLocation.HomeScreen);
	}

	/// <summary>
	/// Runs the same per-type follow-up as didCloseInterstitial but does not broadcast
	/// AdsWindowSetCloseButton.
	/// </summary>
	void AdFailedToPlay(){
		switch(adType){
		case AdType.AdsWindow:
			Messenger.Broadcast("AdsWindowGiveReward");
			break;
		case AdType.ArcadeWindow:
			Messenger.Broadcast("EnterPlinkoFromArcadeAd");
			break;
		case AdType.PlinkoRewardsWindow:
			Screen.autorotateToLandscapeRight = false;
			Screen.autorotateToLandscapeLeft = false;
			Screen.autorotateToPortraitUpsideDown = true;
			Screen.autorotateToPortrait = true;
			Screen.orientation = ScreenOrientation.Portrait;
			Messenger.Broadcast("SetAutoRotation");
			Messenger.Broadcast("ResetPlinkoFromAd");
			break;
		}
	}
}

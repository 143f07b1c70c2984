/*
 * Registers Messenger handlers in Awake for photo sharing and Instagram sign-in. "SetArriveWindow"
 * stores the country. "ShareScreenshot" starts a coroutine that grabs the screen through the
 * ScreenCapture component on this object. "Instagram_AuthenticatePlayer" opens the Instagram OAuth
 * authorize page in the browser.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InstagramConnector : MonoBehaviour
{
	private string country;

	private ScreenCapture screenCapture;

	private string instagramRedirectURL;

	private string instagramClientID = "YOUR_INSTAGRAM_CLIENT_ID";

	private List<PhotoData> photoData = new List<PhotoData>();

	private void Awake()
	{
		Messenger.AddListener("OpenPhotos", OnPhotoButton);
		Messenger.AddListener<string, string, List<Reward>>("SetArriveWindow", Open);
		Messenger.AddListener("ShareScreenshot", PostPhoto);
		Messenger.AddListener("Instagram_AuthenticatePlayer", Instagram_AuthenticatePlayer);
		this.screenCapture = base.gameObject.GetComponent<ScreenCapture>();
	}

	public void PostPhoto()
	{
		StartCoroutine(TakeScreenshot());
	}

	private void Open(string _country, string monsters, List<Reward> r)
	{
		this.country = _country;
	}

	private void OnPostPhoto()
	{
		DisableLogging.Logger.Log("Photo posted to Instagram.");
	}

	private void OnPhotoButton() { }

	private void Instagram_AuthenticatePlayer()
	{
		print("Authenticate : Instagram_AuthenticatePlayer");
		// The saved accountID is passed as the OAuth state parameter, which the authorization
		// server returns unchanged to the redirect URI.
		Application.OpenURL("https://api.instagram.com/oauth/authorize/?client_id=" + instagramClientID + "&redirect_uri=" + instagramRedirectURL + "&response_type=code" + "&state=" + MonoSingleton<SaveManager>.Instance.Get<int>("accountID"));
	}

	private IEnumerator TakeScreenshot()
	{
		// Waiting for the end of the frame lets rendering complete before the capture is taken.
		yield return new WaitForEndOfFrame();
		Texture2D screenshot = this.screenCapture.GetScreenshot(CaptureMethod.RenderToTex_Synch);
	}
}

/*
 * Builds a newspaper page from a NewspaperData entry, and can screenshot part of the hotel for its
 * photo. CaptureHotel points a shared capture camera at a named object or the last built room, and
 * saves the render to newspaper.png in persistent data. SetNewspaper fills the texts, inserting
 * the hotel name where flagged, and loads either a resource image or that saved file. Each enable
 * after Start hides the close control for a configured delay.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using TMPro;
using DG.Tweening;

public class Newspaper : MonoBehaviour {

	public TextMeshPro						headline;
	public TextMeshPro						subheadline;
	public TextMeshPro						mainTitle;
	public TextMeshPro						mainArticle;
	public TextMeshPro						caption;
	public UITexture 						image;
	public GameObject						close;
	
	ScreenCapture							screenCapture;
	/// <summary>
	/// Static so that all instances share one capture camera, found by tag once and kept inactive
	/// except while capturing.
	/// </summary>
	static Camera							camera;
	string									filePath;
	Coroutine								delayClose;
	bool									init;
	float									closeDelay;
	
	void Awake () {
		Messenger.AddListener<string>("CaptureHotel", Capture);
		screenCapture = GetComponent<ScreenCapture>();
		filePath = string.Format("{0}/newspaper.png", Application.persistentDataPath);
		
		if ( camera == null ) {
			var temp = GameObject.FindGameObjectWithTag("CaptureCamera");
			camera = temp.GetComponent<Camera>();
			temp.SetActive(false);
		}
	}
	
	// Use this for initialization
	void Start () {
		Messenger.AddListener<string>("SetNewspaper", Set);
		Messenger.AddListener("OpenNewspaper", OnEnable);
		closeDelay = Messenger.Request<float, string>("GetFloatProperty", "NewspaperCloseDelay");
		
		init = true;
	}
	
	void Capture (string target) {
		gameObject.SetActive(true);
		// The camera is switched on just around the screenshot request and off again right after
		// it.
		camera.gameObject.SetActive(true);
		
		GameObject obj = null;
		// Any target containing lastRoom uses the most recently built room, and a missing object
		// falls back to the world origin.
		if ( target.Contains("lastRoom") ) {
			obj = Messenger.Request<GameObject>("GetLastRoomBuilt");
		}
		else {
			obj = GameObject.Find(target);
		}
		
		if ( obj ) {
			camera.transform.position = obj.transform.position;
		}
		else {
			camera.transform.position = Vector3.zero;
		}
		
		if ( camera != null ) {
			screenCapture.SaveScreenshot(CaptureMethod.RenderToTex_Asynch, filePath, new Camera[] { camera });
		}
		
		camera.gameObject.SetActive(false);
	}
	
	protected virtual void Set (string key) {
		ShowText();
		NewspaperData data = DatabaseAsset<NewspaperData>.Get(key);
		string hotelName = Messenger.Request<string, string>("GetString", "HotelName");
		
		headline.fontSize 		= data.headlineSize;
		subheadline.fontSize	= data.subheadlineSize;
		mainTitle.fontSize		= data.mainTitleSize;
		mainArticle.fontSize	= data.mainArticleSize;
		caption.fontSize		= data.captionSize;	
		
		headline.text			= Utils.Localize(data.headline);
		subheadline.text		= Utils.Localize(data.subheadline);
		mainTitle.text			= string.Format("<b>{0}</b>", Utils.Localize(data.mainTitle));
		mainArticle.text		= Utils.Localize(data.mainArticle);
		caption.text			= string.Format("<b>{0}</b>", Utils.Localize(data.caption));
		
		if ( data.headlineUsesName ) {
			// Flagged texts use the localized string as a format, with the hotel name as {0}.
			headline.text		= string.Format(headline.text, hotelName);
		}
		if ( data.subheadlineUsesName ) {
			subheadline.text	= string.Format(subheadline.text, hotelName);
		}
		if ( data.mainTitleUsesName ) {
			mainTitle.text		= string.Format(mainTitle.text, hotelName);
		}
		if ( data.mainArticleUsesName ) {
			mainArticle.text	= string.Format(mainArticle.text, hotelName);
		}
		if ( data.captionUsesName ) {
			caption.text		= string.Format(caption.text, hotelName);
		}
		
		headline.text = headline.text.ToUpper();
		subheadline.text = subheadline.text.ToUpper();
		
		// Without a captured image, the whole resource texture is shown; with one, the saved file
		// is used only if it exists, otherwise the previous image stays.
		if ( !data.captureImage ) {
			Texture2D tex	= Resources.Load(data.image) as Texture2D;
			image.uvRect 	= new Rect(0, 0, 1, 1);
			image.mainTexture = tex;
			image.MakePixelPerfect();
		}
		else if ( File.Exists(filePath) ) {
			byte[] fileData	= File.ReadAllBytes(filePath);
			Texture2D tex	= new Texture2D(2, 2);
			tex.LoadImage(fileData);
			
			image.mainTexture = tex;
			image.mainTexture.anisoLevel = 2;
			
			image.MakePixelPerfect();

			// ratio crops the screenshot to a 4:3 slice centred horizontally. On a 1920 by 1080
			// screen ratio is 0.75, so the width shrinks to 0.75 of its pixel-perfect size and the
			// UV rectangle spans x 0.125 to 0.875.
			float ratio = (1.3333333f * ((float)Screen.height / (float)Screen.width));	
			image.width = (int)(image.width * ratio);
			image.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			image.height = 272;
			image.uvRect = new Rect((1-ratio) / 2f, 0, ratio, 1);
		}
	}
	
	void HideText () {
		foreach ( TextMeshPro t in GetComponentsInChildren<TextMeshPro>() ) {
			t.gameObject.SetActive(false);
		}
	}
	
	void ShowText () {
		foreach ( TextMeshPro t in GetComponentsInChildren<TextMeshPro>(true) ) {
			t.gameObject.SetActive(true);
		}
	}
	
	void OnClose () {
		if (  Messenger.Request<bool, string>("IsTutorialNameComplete", "IntroNewspapers") ) {
			Messenger.Broadcast("PopUILayer");
		}
	}
	
	void OnDestroy () {
		if ( !SceneManager.ClearedMessenger ) {
			Messenger.RemoveListener<string>("CaptureHotel", Capture);
			Messenger.RemoveListener<string>("SetNewspaper", Set);
		}
	}
	
	void OnEnable () {
		if ( delayClose != null ) {
			StopCoroutine(delayClose);
		}
		// init keeps the first enable, which runs before Start has read closeDelay, from starting
		// the delay.
		if ( init ) {
			delayClose = StartCoroutine(DelayTapToClose());
		}
	}
	
	IEnumerator DelayTapToClose () {
		close.SetActive(false);
		yield return new WaitForSeconds(closeDelay);
		close.SetActive(true);
	}
	
	public void Tapped () {
		close.SetActive(false);
	}
}

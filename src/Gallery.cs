/*
 * Manages a photo gallery stored as photo{N}.png files, with _orig.png and _thumb.png companions,
 * in the persistent data path. Message listeners registered in Start drive it. Opening the gallery
 * fills the grid's thumbnail slots. TakePhoto shows a native alert, whose answer leads to the
 * camera preview or the album picker. A file returned by the Android plugin is copied into the
 * first free slot, thumbnailed and announced through broadcasts that open the photo editor.
 * Clearing asks for confirmation, then deletes the matching files and reloads.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using Prime31;
using System.Collections.Generic;

public class Gallery : MonoBehaviour
{
    private const float CAM_TIMEOUT = 5f;

	public UIGrid grid;
	public UITexture webcamUITexture;
	public GameObject webcamConfirmDeny;
    public GameObject takephotoButton;
    public GameObject switchCameraButton;
	public UISprite viewfinderSquare;

    private WebCamDevice[] webcams;
	private int currentWebcam;
	private Texture2D webcamPic;
    private int photoCount = 0;
    private string currentMonster;
    private DeviceOrientation captureOrientation;

    void Awake()
    {
        webcams = WebCamTexture.devices;
    }

    void Start()
    {
        EtceteraAndroidManager.photoChooserSucceededEvent += OnPhotoTakenDevice;
        EtceteraAndroidManager.albumChooserSucceededEvent += OnPhotoTakenDevice;

        Messenger.AddListener("OpenGallery", OnOpen);
		Messenger.AddListener("LoadGalleryPhotos", LoadPhotos);
        Messenger.AddListener("ClearGallery", TryClear);
        Messenger.AddListener<string>("TakeSelfie", TakePhotoWithMonster);
        Messenger.AddListener("TakePhoto", TakePhoto);
        Messenger.AddListener<GameObject>("GetEmptyPhotoSlot", GetEmptySlot);
		Messenger.AddListener("ClosedGallery", OnClose);
		
		// This puts the buttons in the same state that OnClose restores: the take and switch
		// buttons are visible and confirm/deny is hidden.
		webcamConfirmDeny.SetActive(false);
		takephotoButton.SetActive(true);
		switchCameraButton.SetActive(true);
    }

    public void OnOpen()
    {
		webcamUITexture.gameObject.SetActive(false);
        LoadPhotos();
        currentMonster = string.Empty;
    }

	void OnClose()
	{
		webcamConfirmDeny.SetActive(false);
		takephotoButton.SetActive(true);
		switchCameraButton.SetActive(true);

		Handheld.StopActivityIndicator();

		// Thumbnails and their textures are released half a second after closing. Because Invoke
		// finds the method by name, renaming RemovePhotos breaks this call.
		Invoke("RemovePhotos", 0.5f);
    }

    private void LoadPhotos()
    {
        // Every slot is emptied first, so only slots whose file exists get filled, and photoCount
        // is recounted from zero.
        RemovePhotos();

        photoCount = 0;
		// Unity cannot start a coroutine on an inactive object, so loading is skipped while the
		// gallery is hidden.
		if (gameObject.activeInHierarchy)
            StartCoroutine(grid.transform.childCount.PopulateGridAsync(grid, (i, t) =>
            {
                GalleryThumbnail thumb = t.GetComponent<GalleryThumbnail>();
                // Slot index i maps directly to photo{i}.png, so a gap in the numbering leaves
                // that slot empty.
                var path = GetPhotoPath(i);

                if (File.Exists(path)) {
                    thumb.Set(i);

    				photoCount++;
    			}
            },
            () =>
            {
            }));
    }

    public void RemovePhotos()
    {
        foreach (GalleryThumbnail thumb in grid.transform.GetComponentsInChildren<GalleryThumbnail>())
        {
            if (thumb != null)
            {
                // RemovePhoto hides the image, drops its path and destroys its texture before the
                // unload broadcast below.
                thumb.RemovePhoto();
            }
        }
        Messenger.Broadcast("UnloadUnusedAssets");
    }

    private void OnPhotoTakenDevice(string photoPath)
    {
        if (File.Exists(photoPath))
        {
            // The loop finds the first slot without a photo; for example, with photo0 and photo1
            // present it picks slot 2.
            int slot = 0;
            while (File.Exists(GetPhotoPath(slot))) slot++;

            // File.Delete does nothing when the file is missing, and File.Copy throws if the
            // destination exists, so deleting a leftover _orig file keeps the copy from failing.
            File.Delete(GetPhotoPath(slot));
            File.Delete(GetPhotoPath(slot, "_orig.png"));
            // Two copies are made: a working photo and an _orig.png copy of the same picked image.
            File.Copy(photoPath, GetPhotoPath(slot));
            File.Copy(photoPath, GetPhotoPath(slot, "_orig.png"));
            CreateThumb(slot);
            // The chooser's file is removed only after both copies and the thumbnail exist.
            File.Delete(photoPath);

            Messenger.Broadcast<string>("SetPhoto", GetPhotoPath(slot));
            OnPhotoTaken();
            Messenger.Broadcast("ChoseExistingPhoto");
            Messenger.Broadcast("TookPhoto");
        }
        else
        {
            // A missing file is reported as missing gallery permission: a broadcast, a log entry
            // and a localized alert.
            Messenger.Broadcast("NoGalleryPermission");
            DisableLogging.Logger.LogError(string.Format("Gallery::OnPhotoTakenDevice file not found {0}", photoPath));
            Messenger.Broadcast<string,string,string>("AlertPopup", Utils.Localize("NoGallery"), Utils.Localize("NoGalleryDesc"), "camera");
        }
    }

    private void OnPhotoTaken()
    {
        Messenger.Broadcast("UnloadUnusedAssets");
        Messenger.Broadcast("TookPhoto");
        Messenger.Broadcast("OpenPhoto");
        // The monster is forwarded only when non-empty; OnOpen resets it to empty.
        if (!string.IsNullOrEmpty(currentMonster))
            Messenger.Broadcast<string>("SetPhotoMonster", currentMonster);
        Messenger.Broadcast("EditPhotoMonster");
    }

    public void TakePhoto()
    {
        Messenger.Broadcast("UnloadUnusedAssets");
        
        // One handler is added for each alert; OpenPhotoPrompt removes it after the answer, so
        // each alert handles a single click.
        EtceteraAndroidManager.alertButtonClickedEvent += OnAlertClicked;
        // OpenPhotoPrompt compares these button labels literally, so changing one means changing
        // the check there too.
        EtceteraAndroid.showAlert("New Photo", null, "Take New", "Use Existing");
    }

    void FlipVertical(ref Texture2D texture)
	{
		Texture2D tempTex = new Texture2D(texture.width, texture.height);
		for (int x = 0; x < texture.width; x++ )
		{
			for (int y = 0; y < texture.height; y++ )
			{
				// Row y takes source row height-1-y; for example, with height 4, row 0 gets row 3.
				// The old texture is destroyed and the ref is repointed to the copy.
				tempTex.SetPixel(x, y, texture.GetPixel(x, texture.height-(y+1)));
			}
		}
		
		Destroy(texture);
		texture = tempTex;
	}
	
	void FlipHorizontal(ref Texture2D texture)
	{
		Texture2D tempTex = new Texture2D(texture.width, texture.height);
		for (int x = 0; x < texture.width; x++ )
		{
			for (int y = 0; y < texture.height; y++ )
			{
				tempTex.SetPixel(x, y, texture.GetPixel(texture.width-(x+1), y));
			}
		}
		
		Destroy(texture);
		texture = tempTex;
	}

    public void TakePhotoWithMonster(string monster)
    {
        Messenger.Broadcast("OpenGallery");
        Messenger.Broadcast<string>("SetPhotoMonster", monster);
    }

    private void OnAlertClicked(string button)
    {
        StartCoroutine(OpenPhotoPrompt(button));
    }

    IEnumerator OpenPhotoPrompt(string button)
    {
        // The handler waits one frame, empties the thumbnails, and waits another frame before
        // acting on the answer.
        yield return null;
        RemovePhotos();
        yield return null;
        EtceteraAndroidManager.alertButtonClickedEvent -= OnAlertClicked;
        // Any answer other than "Take New" opens the album picker.
        if (button == "Take New")
        {
            Messenger.Broadcast("ShowCameraPreview");
        }
        else
        {
            EtceteraAndroid.promptForPictureFromAlbum("photo");
        }
    }

    public void TryClear()
    {
        Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo()
        {
            title = Utils.Localize("ConfirmClearGallery"),
            desc = Utils.Localize("ConfirmClearGalleryDesc"),
            callback = Clear,
        });
    }

    /// <summary>
    /// Deletes the photo files (photoN.png and its _orig and _thumb copies) in persistentDataPath.
    /// </summary>
    private void Clear()
    {
        DirectoryInfo directoryInfo = new DirectoryInfo(Application.persistentDataPath);
        // The pattern matches every photoN.png together with its _orig and _thumb files, and any
        // other PNG whose name starts with photo.
        foreach (FileInfo file in directoryInfo.GetFiles("photo*.png"))
        {
            file.Delete();
        }
        photoCount = 0;
        LoadPhotos();
    }

    public static string GetPhotoPath(int num, string ext = ".png")
    {
        // For example, GetPhotoPath(3, "_thumb.png") gives persistentDataPath +
        // "/photo3_thumb.png".
        return string.Format("{0}/photo{1}{2}", Application.persistentDataPath, num, ext);
    }

    void OnDestroy()
    {
		EtceteraAndroidManager.photoChooserSucceededEvent -= OnPhotoTakenDevice;
		EtceteraAndroidManager.albumChooserSucceededEvent -= OnPhotoTakenDevice;
	}

    /// <summary>
    /// Returns the first thumbnail whose path is unset, or null when every slot is filled.
    /// </summary>
    private GameObject GetEmptySlot()
    {
        foreach (GalleryThumbnail t in grid.GetComponentsInChildren<GalleryThumbnail>())
        {
            if (t.IsEmpty)
                return t.gameObject;
        }
        return null;
    }

    public static void CreateThumb(int slot) {
        // LoadImage replaces the 2x2 placeholder with the decoded image size; the image is
        // re-encoded to _thumb.png and then shrunk in place.
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(File.ReadAllBytes(GetPhotoPath(slot)));
        
        var png = tex.EncodeToPNG();
        var thumbPath = GetPhotoPath(slot, "_thumb.png");
        File.Delete(thumbPath);
        File.WriteAllBytes(thumbPath, png);

        ResizeImage(thumbPath, 256, 256);
        Messenger.Broadcast("UnloadUnusedAssets");
    }

    public static void ResizeImage(string filePath, int width, int height)
    {        
        var texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(filePath));
        
        // The requested size gives the shorter side the target size and keeps the aspect ratio.
        // For 1024x768 with a target of 256, width is larger, widthRatio is 1.333, and the request
        // is 341x256; 768x1024 gives 256x341; a square image gives 256x256.
        float heightRatio = (float) texture.height / (float) texture.width;
        float widthRatio = (float) texture.width / (float) texture.height;
        if (texture.width > texture.height) TextureScale.Bilinear(texture, (int) (width * widthRatio), height);
        else TextureScale.Bilinear(texture, width, (int) (height * heightRatio));
        File.Delete(filePath);
        File.WriteAllBytes(filePath, texture.EncodeToPNG());
    }

    /// <summary>
    /// Each frame while the webcam preview is visible, this checks the device orientation and
    /// reacts to a change into either landscape orientation. It records the orientation as
    /// captureOrientation and sets the preview flip: LandscapeLeft gives Horizontally for a front
    /// camera and Nothing otherwise; LandscapeRight gives Vertically for a front camera and Both
    /// otherwise. Other orientations leave the flip unchanged.
    /// </summary>
    IEnumerator Flippendo() {
        DeviceOrientation heldOrientation = DeviceOrientation.Unknown;
        while (webcamUITexture.gameObject.activeInHierarchy)
        {
            if (heldOrientation != Input.deviceOrientation)
            {
                heldOrientation = Input.deviceOrientation;
                if (heldOrientation == DeviceOrientation.LandscapeLeft) {
                    captureOrientation = DeviceOrientation.LandscapeLeft;
                    if (webcams[currentWebcam].isFrontFacing) {
                        webcamUITexture.flip = UIBasicSprite.Flip.Horizontally;
                    }
                    else {
                        webcamUITexture.flip = UIBasicSprite.Flip.Nothing;
                    }
                }
                else if (heldOrientation == DeviceOrientation.LandscapeRight) {
                    captureOrientation = DeviceOrientation.LandscapeRight;
                    if (webcams[currentWebcam].isFrontFacing) {
                        webcamUITexture.flip = UIBasicSprite.Flip.Vertically;
                    }
                    else {
                        webcamUITexture.flip = UIBasicSprite.Flip.Both;
                    }
                }
            }
            yield return null;
        }
    }
}

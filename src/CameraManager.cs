/*
 * Drives the device camera through NatCam to take gallery photos. ShowCamera checks permissions
 * and starts the first device camera; once NatCam reports a preview, the preview texture is sized
 * and the capture buttons are shown. PausePreview freezes a frame into captured, and CapturePhoto
 * writes it to the first free gallery slot as a PNG, plus an _orig copy and a thumbnail. It then
 * hides the camera and broadcasts the photo-edit messages. Each slow step disables input and shows
 * the activity indicator until it finishes.
 */
using System;
using System.Collections;
using System.IO;
using NatCamU;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
	public CameraManager()
	{
	}

	private void Start()
	{
		// Devices reporting 2048 MB or less use the HD preset instead of FullHD.
		if (SystemInfo.systemMemorySize <= 2048)
		{
			this.resolution = ResolutionPreset.HD;
		}
		this.uiCam = UICamera.mainCamera;
		// The static flag lets only the first instance initialize NatCam. Later instances, or any
		// without permission, disable themselves but still subscribe below.
		if (NatCam.HasPermissions && !CameraManager.initialized)
		{
			NatCam.Initialize(NatCamInterface.NativeInterface, PreviewType.Readable, Switch.Off, Switch.Off);
			CameraManager.initialized = true;
		}
		else
		{
			base.enabled = false;
		}
		NatCam.OnPreviewStart += this.ShowPreview;
		NatCam.PhotoSaveMode = PhotoSaveMode.DoNotSave;
		Messenger.AddListener("ShowCameraPreview", new Callback(this.ShowCamera));
	}

	public void ShowCamera()
	{
		if (!NatCam.HasPermissions)
		{
			this.NoCameraDetected();
			return;
		}
		if (NatCam.ActiveCamera == null)
		{
			NatCam.Initialize(NatCamInterface.NativeInterface, PreviewType.Readable, Switch.Off, Switch.Off);
		}
		if (DeviceCamera.Cameras.Count > 0)
		{
			this.cameraRoot.SetActive(true);
			this.SetCamera(DeviceCamera.Cameras[0]);
		}
		else
		{
			this.NoCameraDetected();
		}
	}

	public void ShowPreview()
	{
		base.StartCoroutine(this.ShowPreviewRoutine());
	}

	private IEnumerator ShowPreviewRoutine()
	{
		// Polls each frame until NatCam exposes a preview texture.
		while (NatCam.Preview == null)
		{
			yield return null;
		}
		this.previewTexture.mainTexture = NatCam.Preview;
		this.previewTexture.enabled = true;
		this.ActivateCaptureButtons();
		this.SizePreview();
		this.SizeCropSquare();
		Messenger.Broadcast("CameraPreviewLoaded");
		DisableLogging.Logger.Log("CameraManager::ShowPreview Device camera preview started.");
		while (!base.gameObject.activeInHierarchy)
		{
			yield return null;
		}
		// Tap focus is enabled 3 seconds later, and only once the object is active.
		base.Invoke("ActivateTapFocus", 3f);
		yield break;
	}

	private void ActivateTapFocus()
	{
		this.canFocus = true;
	}

	private void ActivateCaptureButtons()
	{
		this.confirmDeny.SetActive(false);
		this.takephotoButton.SetActive(true);
		this.switchCameraButton.SetActive(true);
	}

	private void SizePreview()
	{
		// Free aspect lets MakePixelPerfect set the native texture size. Switching to height-based
		// aspect with zero top and bottom anchor offsets then fits the height and derives the
		// width.
		this.previewTexture.keepAspectRatio = UIWidget.AspectRatioSource.Free;
		this.previewTexture.MakePixelPerfect();
		this.previewTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
		this.previewTexture.bottomAnchor.absolute = 0;
		this.previewTexture.topAnchor.absolute = 0;
		this.previewTexture.UpdateAnchors();
	}

	private void SizeCropSquare()
	{
		// The square takes the smaller side: a 1080x1920 preview gives a 1080x1080 crop square.
		if (this.previewTexture.height < this.previewTexture.width)
		{
			this.cropSquare.width = this.previewTexture.height;
			this.cropSquare.height = this.previewTexture.height;
		}
		else
		{
			this.cropSquare.width = this.previewTexture.width;
			this.cropSquare.height = this.previewTexture.width;
		}
	}

	public void ResumePreview()
	{
		NatCam.Play(null);
		this.ShowPreview();
	}

	public void PausePreview()
	{
		base.StartCoroutine(this.PauseRoutine());
	}

	private IEnumerator PauseRoutine()
	{
		this.canFocus = false;
		Game.DisableInput(this, true);
		Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
		Handheld.StartActivityIndicator();
		// Yielding a frame lets the indicator and the disabled input take effect before the heavy
		// work starts.
		yield return null;
		GC.Collect();
		// The current preview frame becomes the photo that CaptureRoutine later saves.
		this.captured = NatCam.PreviewFrame;
		NatCam.Pause();
		this.confirmDeny.SetActive(false);
		this.takephotoButton.SetActive(false);
		this.switchCameraButton.SetActive(false);
		yield return null;
		Handheld.StopActivityIndicator();
		// The confirm and deny buttons appear only after the frame is grabbed.
		Game.EnableUIInputOnly(this);
		this.confirmDeny.SetActive(true);
		yield break;
	}

	public void Back()
	{
		this.HideCamera();
		Messenger.Broadcast("LoadGalleryPhotos");
	}

	public void HideCamera()
	{
		Game.ForceEnableInput();
		this.canFocus = false;
		this.cameraRoot.SetActive(false);
		if (NatCam.ActiveCamera != null)
		{
			NatCam.Release();
		}
	}

	public void CapturePhoto()
	{
		base.StartCoroutine(this.CaptureRoutine());
	}

	private IEnumerator CaptureRoutine()
	{
		// Without a paused frame there is nothing to save, so the no-camera popup is shown
		// instead.
		if (this.captured == null)
		{
			this.NoCameraDetected();
			yield break;
		}
		Game.DisableInput(this, true);
		Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
		Handheld.StartActivityIndicator();
		this.previewTexture.enabled = false;
		yield return null;
		NatCam.Release();
		GC.Collect();
		int photoSlot = 0;
		// Probes slots from 0 upward; with photos in slots 0 and 1, slot 2 is used.
		while (File.Exists(Gallery.GetPhotoPath(photoSlot, ".png")))
		{
			photoSlot++;
		}
		string path = Gallery.GetPhotoPath(photoSlot, ".png");
		string origPath = Gallery.GetPhotoPath(photoSlot, "_orig.png");
		// Any leftover _orig file for the slot is deleted first, since File.Copy without overwrite
		// throws when the target exists.
		File.Delete(path);
		File.Delete(origPath);
		File.WriteAllBytes(path, this.captured.EncodeToPNG());
		// The texture is released as soon as it has been encoded.
		UnityEngine.Object.Destroy(this.captured);
		File.Copy(path, origPath);
		Gallery.CreateThumb(photoSlot);
		Messenger.Broadcast<string>("SetPhoto", Gallery.GetPhotoPath(photoSlot, ".png"));
		yield return null;
		GC.Collect();
		Handheld.StopActivityIndicator();
		Game.EnableUIInputOnly(this);
		this.HideCamera();
		yield return null;
		// These messages go out one frame after the camera is hidden.
		Messenger.Broadcast("EditPhotoMonster");
		Messenger.Broadcast("OpenPhoto");
		Messenger.Broadcast("TookPhoto");
		yield break;
	}

	public void SwitchCameras()
	{
		base.StartCoroutine(this.SwitchCameraRoutine());
	}

	private IEnumerator SwitchCameraRoutine()
	{
		this.canFocus = false;
		this.previewTexture.mainTexture = null;
		yield return null;
		// Toggle rule: from any non-rear camera, switch to rear; from rear, switch to front if one
		// exists, otherwise stay; with no active camera, nothing changes.
		NatCam.ActiveCamera = ((NatCam.ActiveCamera == null) ? NatCam.ActiveCamera : ((NatCam.ActiveCamera != DeviceCamera.RearCamera) ? DeviceCamera.RearCamera : ((DeviceCamera.FrontCamera == null) ? NatCam.ActiveCamera : DeviceCamera.FrontCamera)));
		while (!NatCam.IsPlaying)
		{
			yield return null;
		}
		this.ShowPreview();
		yield break;
	}

	private void SetCamera(DeviceCamera cam)
	{
		if (cam == null)
		{
			this.HideCamera();
			this.NoCameraDetected();
		}
		else
		{
			base.StartCoroutine(this.SetCameraRoutine(cam));
		}
	}

	private IEnumerator SetCameraRoutine(DeviceCamera cam)
	{
		Game.DisableInput(this, true);
		Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
		Handheld.StartActivityIndicator();
		yield return null;
		NatCam.ActiveCamera = cam;
		// Resolution, frame rate and focus mode are applied before Play.
		NatCam.ActiveCamera.SetResolution(this.resolution);
		NatCam.ActiveCamera.SetFramerate(this.frameRate);
		NatCam.ActiveCamera.FocusMode = this.focus;
		NatCam.Play(null);
		while (!NatCam.IsPlaying)
		{
			yield return null;
		}
		yield return null;
		Handheld.StopActivityIndicator();
		Game.EnableUIInputOnly(this);
		yield break;
	}

	public void TapToFocus()
	{
		// Focusing needs a playing camera, exactly one touch, and the 3-second delay after preview
		// start to have passed.
		if (NatCam.ActiveCamera != null && NatCam.IsPlaying && Input.touchCount == 1 && this.canFocus)
		{
			Touch touch = Input.GetTouch(0);
			// The touch position is converted to viewport coordinates of the UI camera.
			NatCam.ActiveCamera.SetFocus(this.uiCam.ScreenToViewportPoint(touch.position));
		}
	}

	private void OnDestroy()
	{
		NatCam.OnPreviewStart -= this.ShowPreview;
	}

	private void NoCameraDetected()
	{
		UIElement.PopToBase();
		// The description key gets a platform suffix appended before localization.
		string text = "NoWebcamDesc";
		text += "Android";
		Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo
		{
			title = Utils.Localize("NoWebcam"),
			desc = Utils.Localize(text),
			icon = "camera",
			callback = new EventDelegate.Callback(Utils.OpenAppSettings)
		});
	}

	public GameObject cameraRoot;

	public GameObject confirmDeny;

	public GameObject takephotoButton;

	public GameObject switchCameraButton;

	public UITexture previewTexture;

	public UISprite cropSquare;

	private Texture2D captured;

	private ResolutionPreset resolution = ResolutionPreset.FullHD;

	private float frameRate = 30f;

	private FocusMode focus = FocusMode.HybridFocus;

	private static bool initialized = false;

	private bool canFocus;

	private Camera uiCam;
}

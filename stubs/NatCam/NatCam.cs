// Stand-in for NatCam's NatCam: drives the virtual DeviceCamera stand-ins; the preview and its frames are blank textures of the camera's resolution.
using System;
using UnityEngine;

namespace NatCamU
{
	public static class NatCam
	{
		static DeviceCamera activeCamera;
		static Texture2D preview;

		public static event Action OnPreviewStart;

		public static bool HasPermissions
		{
			get { return true; }
		}

		public static NatCamInterface Interface { get; private set; }
		public static PreviewType PreviewType { get; private set; }
		public static PhotoSaveMode PhotoSaveMode { get; set; }
		public static bool IsPlaying { get; private set; }

		public static Texture Preview
		{
			get { return preview; }
		}

		// A blank copy of the current preview frame; null while no preview runs.
		public static Texture2D PreviewFrame
		{
			get { return preview == null ? null : new Texture2D(preview.width, preview.height); }
		}

		// Setting another camera while the preview runs restarts it with that camera.
		public static DeviceCamera ActiveCamera
		{
			get { return activeCamera; }
			set
			{
				activeCamera = value;
				if (preview == null)
					return;
				if (activeCamera == null)
				{
					Stop();
					return;
				}
				preview = NewPreview();
			}
		}

		public static void Initialize(NatCamInterface natCamInterface, PreviewType previewType, Switch playOnInitialize, Switch logVerbose)
		{
			Interface = natCamInterface;
			PreviewType = previewType;
			if (activeCamera == null)
				activeCamera = DeviceCamera.RearCamera;
			if (playOnInitialize == Switch.On)
				Play(null);
		}

		// Starts the preview (raising OnPreviewStart) or resumes a paused one; a null camera means the active one.
		public static void Play(DeviceCamera camera)
		{
			if (camera != null)
				ActiveCamera = camera;
			if (activeCamera == null)
				return;
			IsPlaying = true;
			if (preview != null)
				return;
			preview = NewPreview();
			if (OnPreviewStart != null)
				OnPreviewStart();
		}

		public static void Pause()
		{
			IsPlaying = false;
		}

		public static void Release()
		{
			Stop();
			activeCamera = null;
		}

		static void Stop()
		{
			IsPlaying = false;
			preview = null;
		}

		static Texture2D NewPreview()
		{
			return new Texture2D(activeCamera.Width, activeCamera.Height);
		}
	}
}

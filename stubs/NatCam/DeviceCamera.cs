// Stand-in for NatCam's DeviceCamera: a virtual rear and front camera that keep the resolution, frame rate and focus set on them.
using System.Collections.Generic;
using UnityEngine;

namespace NatCamU
{
	public class DeviceCamera
	{
		public static readonly DeviceCamera RearCamera = new DeviceCamera(false);
		public static readonly DeviceCamera FrontCamera = new DeviceCamera(true);
		public static readonly List<DeviceCamera> Cameras = new List<DeviceCamera> { RearCamera, FrontCamera };

		DeviceCamera(bool frontFacing)
		{
			IsFrontFacing = frontFacing;
			SetResolution(ResolutionPreset.HD);
		}

		public bool IsFrontFacing { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public float Framerate { get; private set; }
		public FocusMode FocusMode { get; set; }
		public Vector2 FocusPoint { get; private set; }

		public void SetResolution(ResolutionPreset preset)
		{
			if (preset == ResolutionPreset.FullHD)
			{
				Width = 1920;
				Height = 1080;
			}
			else
			{
				Width = 1280;
				Height = 720;
			}
		}

		public void SetFramerate(float framerate)
		{
			Framerate = framerate;
		}

		public void SetFocus(Vector2 viewportPoint)
		{
			FocusPoint = viewportPoint;
		}
	}
}

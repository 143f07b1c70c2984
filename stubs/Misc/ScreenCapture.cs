// Stand-in for a third-party screenshot component (ScreenCapture with CaptureMethod): nothing is rendered, so captures are blank images of the screen's size.
using System.IO;
using UnityEngine;

public enum CaptureMethod
{
	RenderToTex_Synch,
	RenderToTex_Asynch
}

public class ScreenCapture : MonoBehaviour
{
	public Texture2D GetScreenshot(CaptureMethod method)
	{
		return new Texture2D(Screen.width, Screen.height);
	}

	public void SaveScreenshot(CaptureMethod method, string filePath, Camera[] cameras)
	{
		File.WriteAllBytes(filePath, GetScreenshot(method).EncodeToPNG());
	}
}

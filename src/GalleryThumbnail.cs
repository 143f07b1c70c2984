/*
 * Represents one gallery grid slot. Set loads the slot's _thumb.png, or the full photo when no
 * thumbnail exists, and shows it cropped to a centred square at 200x200. A non-empty path marks
 * the slot as filled. Clicking a filled slot opens its photo; clicking an empty slot starts the
 * camera or photo flow. RemovePhoto empties the slot and frees its texture.
 */
using UnityEngine;
using System.IO;

public class GalleryThumbnail : MonoBehaviour
{
	public UITexture image;
	private string path;

	public bool IsEmpty { get { return string.IsNullOrEmpty(path); }}

	public void Set(int slot) {
		var pngPath = Gallery.GetPhotoPath(slot, "_thumb.png");
		path = Gallery.GetPhotoPath(slot, ".png");
		if (!File.Exists(pngPath)) pngPath = path;

		if(File.Exists(pngPath)) {
			var bytes = File.ReadAllBytes(pngPath);
			var tex = new Texture2D(2, 2);
			tex.LoadImage(bytes);
			tex.Compress(true);
			image.mainTexture = tex;
			image.mainTexture.anisoLevel = 2;
			image.MakePixelPerfect();
			// The crop is centred on the longer axis. For a 341x256 texture, heightRatio is 0.75
			// and uvXStart is (85/2)/341 ≈ 0.125, giving the rect (0.125, 0, 0.75, 1).
			if (tex.width != tex.height) {
				if (tex.width > tex.height) {
					float heightRatio = (float) tex.height / (float) tex.width;
					float uvXStart = ((float) (tex.width - tex.height) / 2f ) / (float) tex.width;
					image.uvRect = new Rect(uvXStart, 0f, heightRatio, 1f);
				} else {
					float widthRatio = (float) tex.width / (float) tex.height;
					float uvYStart = ((float) (tex.height - tex.width) / 2f ) / (float) tex.height;
					image.uvRect = new Rect(0f, uvYStart, 1f, widthRatio);
				}
			}
			else {
				image.uvRect = new Rect(0f, 0f, 1f, 1f);
			}
			// These fixed sizes override the size that MakePixelPerfect set from the texture.
			image.width = 200;
			image.height = 200;
			image.gameObject.SetActive(true);
		}
	}

	void LoadTextureError(string e)
	{
		DisableLogging.Logger.Log(e + path);
	}

    void OnClick()
    {
        if (!string.IsNullOrEmpty(path))
        {
            Messenger.Broadcast<string>("SetPhoto", path);
            Messenger.Broadcast("OpenPhoto");
        }
        else if (!Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialSelfie"))
            Messenger.Broadcast("ShowCameraPreview");
        else
            Messenger.Broadcast("TakePhoto");
    }

    public void RemovePhoto()
    {
        image.gameObject.SetActive(false);
        path = null;
        // This frees the texture created in Set.
        Destroy(image.mainTexture);
    }
}

/*
 * Shows a grid of downloaded photos, each with a frozen monster pose, plus a zoomed view of one
 * photo. Messenger events drive it: the arrive-window event stores the header text and the idle
 * animation name. The photos event stores the list and restarts a coroutine that downloads each
 * image into the frame at the same index. The zoom panel copies a thumbnail's texture, and the
 * link handler finds that texture among the frames to choose the page address, so frames and photo
 * data must stay index-aligned.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PhotoViewer : MonoBehaviour
{
    /// <summary>
    /// Scale for thumbnails and their frame backgrounds; SelectedPhoto divides by it to undo the
    /// shrink for the zoomed monster.
    /// </summary>
    const float photoThumbnailScale = 0.3f;

    [System.Serializable]
    public class PhotoFrame
    {
        public GameObject photoNode; //whole node of the photoframe
        public UITexture photo;
        public GameObject loadingIcon;
        public SkeletonAnimation monsterAnimation;
        public UISprite frameBackground;
    }

    public List<PhotoFrame> photoFrames;
    public GameObject zoomPanel;
    public UITexture zoomPhoto;
    public SkeletonAnimation zoomedMonster;
    public UILabel header;
    public Transform grid;

    List<PhotoData> photoData;

    string currentMonsterAnimation;

    /// <summary>
    /// Local scale of the last frame's monster set by FetchPhotos; it stays zero until a photo has
    /// loaded, which gives a zero-size zoomed monster.
    /// </summary>
    Vector3 monstersLocalScale = Vector3.zero;

    private void Awake()
    {
        Messenger.AddListener<string, string, List<Reward>>("SetArriveWindow", Open);
        Messenger.AddListener<List<PhotoData>>("SetPhotos", SetPhotos);
        Messenger.AddListener("ViewOnInstagram", OnClickInstagramLink);
    }

    void Open(string country, string monsters, List<Reward> r)
    {
        header.text = "#" + country;

        // A value "x" becomes "x_idle", later given to every frame's monster and to the zoomed
        // one.
        string animation = monsters + "_idle";

        currentMonsterAnimation = animation;
    }

    IEnumerator FetchPhotos()
    {
        //disable the whole photo frame before show
        int i = 0;
        foreach (PhotoFrame frame in photoFrames)
        {
            frame.photoNode.SetActive(false);
        }

        // Downloads run one after another; frame i is only shown once photo i has arrived, so
        // frames appear in list order.
        foreach (PhotoData data in photoData)
        {
            WWW www = new WWW(data.standardImageURL);
            yield return www;

            PhotoFrame currentFrame = photoFrames[i];
            currentFrame.photoNode.SetActive(true);
            currentFrame.photo.gameObject.SetActive(true);
            currentFrame.photo.mainTexture = www.texture;
            currentFrame.photo.MakePixelPerfect();
            currentFrame.photo.transform.localScale = Vector3.one * photoThumbnailScale;

            currentFrame.monsterAnimation.AnimationName = currentMonsterAnimation;
            monstersLocalScale = currentFrame.monsterAnimation.transform.localScale;
            // Zero time scale keeps the idle pose frozen.
            currentFrame.monsterAnimation.timeScale = 0f;
            
            // Worked size: a 600x400 photo plus 12 padding is 612x412, times 0.3 gives
            // 183.6x123.6, truncated to 183x123.
            Vector2 frameSize = photoFrames[i].photo.localSize + Vector2.one * 12f; //12f is just bg frame padding
            frameSize *= photoThumbnailScale;
            currentFrame.frameBackground.width = (int)frameSize.x;
            currentFrame.frameBackground.height = (int)frameSize.y;
            
            currentFrame.loadingIcon.SetActive(false);
            i++;
        }
    }

    public void SetPhotos(List<PhotoData> data)
    {
        foreach (PhotoFrame frame in photoFrames)
        {
            frame.photo.mainTexture = null;
        }


        photoData = data;
        Messenger.Broadcast("ViewPhoto");

        // Stops any fetch still running for an earlier list, so its downloads cannot fill frames
        // after the new list replaced it.
        StopAllCoroutines();
        StartCoroutine(FetchPhotos());
    }

    private void OnDisable()
    {
        Messenger.Broadcast("ClosePhoto");
    }


    public void SetTextures(IEnumerable<Texture> textures)
    {
        int i = 0;
        foreach (Texture tex in textures)
        {
            photoFrames[i++].photo.mainTexture = tex;
        }
    }

    public void SelectedPhoto(UITexture tex)
    {
        zoomPhoto.mainTexture = tex.mainTexture;
        zoomPhoto.MakePixelPerfect();
        zoomPanel.SetActive(true);

        // Dividing by the thumbnail scale turns, for example, 0.3 into 1.0, so the zoomed monster
        // matches the full-size photo.
        Vector3 zoomedMonstersScale = new Vector3(monstersLocalScale.x / photoThumbnailScale,
                                                    monstersLocalScale.y / photoThumbnailScale, 1f);

        print("The zoomed gameObjects : " + zoomedMonster + " currentAnimation" + currentMonsterAnimation);
        zoomedMonster.AnimationName = currentMonsterAnimation;
        zoomedMonster.transform.localScale = zoomedMonstersScale;
        zoomedMonster.timeScale = 0f;
    }


    public void BackOut()
    {
        zoomPanel.SetActive(false);
    }

    public void OnClickInstagramLink()
    {
        for (int i = 0; i < photoFrames.Count; i++)
        {
            // Matching is by texture reference, relying on SelectedPhoto having copied a frame's
            // texture; i also indexes the photo data because FetchPhotos fills frame i from entry
            // i. With no match nothing opens.
            if (zoomPhoto.mainTexture == photoFrames[i].photo.mainTexture)
            {
                Application.OpenURL(photoData[i].photoPageURL);
                break;
            }
        }
    }
}

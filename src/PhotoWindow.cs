using UnityEngine;
using System.Collections;
using System.IO;
using NORBERIO.Network;
using NORBERIO;

public class PhotoWindow : MonoBehaviour
{

    public UITexture photo;
    public GameObject[] buttons;
    public Camera captureCam;
    public Transform photoRightEdge;
    public PhotoMonster monster;

    private string photoPath;
    TweenPosition tween;
    EventDelegate cropDelegate;

    AndroidJavaClass androidClass;

    void Start()
    {
        AndroidJNI.AttachCurrentThread();
        androidClass = new AndroidJavaClass("com.seltarix.MonstersAndroid.MonstersAndroid");

        Messenger.AddListener("EditPhotoMonster", EditMonster);
        Messenger.AddListener<string>("SetPhoto", Set);
        Messenger.AddListener("ClosedPhoto", OnClose);

        tween = GetComponent<TweenPosition>();

        cropDelegate = new EventDelegate(CropToSquare);
        monster.gameObject.SetActive(false);
    }

    void Set(string path)
    {
        photoPath = path;
        photo.gameObject.SetActive(false);
        photo.transform.localScale = Vector3.one;
        photo.transform.localEulerAngles = Vector3.zero;
        if(File.Exists(path))
        {
            byte[] bytes = File.ReadAllBytes(path);
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(bytes);
            photo.mainTexture = tex;
            photo.mainTexture.anisoLevel = 2;
            photo.MakePixelPerfect();

            if (tex.width != tex.height)
            {
                if (tex.width > tex.height)
                {
                    float p = (float)tex.height / (float)tex.width;
                    float n = ((float)(tex.width - tex.height) / 2.0f) / (float)tex.width;
                    photo.uvRect = new Rect(n, 0.0f, p, 1.0f);
                }
                else
                {
                    float p = (float)tex.width / (float)tex.height;
                    float n = ((float)(tex.height - tex.width) / 2.0f) / (float)tex.height;
                    photo.uvRect = new Rect(0.0f, n, 1.0f, p);
                }
            }
            else
            {
                photo.uvRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
            }

            photo.width = 512;
            photo.height = 512;
            photo.gameObject.SetActive(true);
        }
        ShowButtons(0);
        monster.gameObject.SetActive(false);
    }

    public void TryDelete()
    {
        Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo()
        {
            title = Utils.Localize("ConfirmDeletePhoto"),
            desc = Utils.Localize("ConfirmDeletePhotoDesc"),
            callback = Delete,
            icon = "Icon_alert"
        });
    }

    void Delete()
    {
        int no = GetPhotoNum();
        File.Delete(photoPath);
        File.Delete(Gallery.GetPhotoPath(no, "_orig.png"));
        File.Delete(Gallery.GetPhotoPath(no, "_thumb.png"));

        // Move higher ones down
        for (int i = no + 1; File.Exists(Gallery.GetPhotoPath(i, ".png")); i++)
        {
            File.Copy(Gallery.GetPhotoPath(i, ".png"), Gallery.GetPhotoPath(i - 1, ".png"));
            File.Copy(Gallery.GetPhotoPath(i, "_orig.png"), Gallery.GetPhotoPath(i - 1, "_orig.png"));
            File.Copy(Gallery.GetPhotoPath(i, "_thumb.png"), Gallery.GetPhotoPath(i - 1, "_thumb.png"));
            File.Delete(Gallery.GetPhotoPath(i, ".png"));
            File.Delete(Gallery.GetPhotoPath(i, "_orig.png"));
            File.Delete(Gallery.GetPhotoPath(i, "_thumb.png"));
        }

        Messenger.Broadcast("PopUILayer");
        Messenger.Broadcast("PopUILayer");
        Messenger.Broadcast("LoadGalleryPhotos");
    }

    public void Save()
    {
        Prime31.EtceteraAndroid.showProgressDialog("Saving", "Hang on a sec...");
        if (Prime31.EtceteraAndroid.saveImageToGallery(photoPath, "Monsters Everywhere"))
        {
            OnSaveSuccess();
        }
        else
        {
            OnSaveFail("Unknown");
        }
    }

    void OnSaveFail(string e)
    {
        Utils.ShowAlert("Save Failed", string.Format("Your photo could not be saved. Error: {0}", e), "Close", null);
        Prime31.EtceteraAndroid.hideProgressDialog();
    }

    void OnSaveSuccess()
    {
        Utils.ShowAlert("Save Successful", "Your photo has been saved.", "Close", null);
        Prime31.EtceteraAndroid.hideProgressDialog();
    }

    int GetPhotoNum()
    {
        return int.Parse(photoPath[photoPath.Length - 5].ToString());
    }

    public void SharePhoto()
    {
        Texture2D tex = new Texture2D(1, 1);
        tex.LoadImage(System.IO.File.ReadAllBytes(photoPath));
        byte[] jpg = tex.EncodeToJPG();
        string b64jpg = System.Convert.ToBase64String(jpg);
        LGServerCommunication.Instance.SavePhoto(b64jpg, (LGServerCommunication.LGResponse savePhotoResponse) =>
        {
            System.GC.Collect();
        });
    }

    // MSP-3150: Instagram Hooks
    public void OpenInstagram()
    {
        Messenger.Broadcast("OpenInstagram");
        ConfirmInfo info = new ConfirmInfo();
        info.title = Utils.Localize("ConfirmOpenInstagram");
        info.desc = Utils.Localize("ConfirmOpenInstagramDesc");
        info.callback = GoToInstagram;
        Messenger.Broadcast("ConfirmPopup", info);
        Messenger.AddListener("ClosedConfirm", ConfirmSharePhoto);
    }

    void ConfirmSharePhoto()
    {
        Messenger.RemoveListener("ClosedConfirm", ConfirmSharePhoto);
        ConfirmInfo info = new ConfirmInfo();
        info.title = Utils.Localize("SharePhotoTitle");
        info.desc = Utils.Localize("SharePhotoDesc");
        info.callback = CheckLocationIsEnabled;
        Messenger.Broadcast("ConfirmPopup", info);
    }

    void CheckLocationIsEnabled()
    {
        StartCoroutine(DelayedCheckLocationIsEnabled());
    }

    IEnumerator DelayedCheckLocationIsEnabled()
    {
        if (Input.location.isEnabledByUser == true)
        {
            Input.location.Start();

            while (Input.location.status != LocationServiceStatus.Running)
            {
                if (Input.location.status == LocationServiceStatus.Failed)
                {
                    string descKey = "NoLocationDesc";
#if UNITY_IPHONE
            descKey += "IOS";
#elif UNITY_ANDROID
                    descKey += "Android";
#endif

                    ConfirmInfo info = new ConfirmInfo();
                    info.title = Utils.Localize("NoLocationTitle");
                    info.desc = Utils.Localize(descKey);
                    info.callback = new EventDelegate.Callback(Utils.OpenAppSettings);
                    Messenger.Broadcast("ConfirmPopup", info);
                    break;
                }
                else
                {
                    yield return null;
                }
            }

            if (Input.location.status == LocationServiceStatus.Running)
            {
                // Access granted and location value could be retrieved.
                Input.location.Stop();

                SharePhoto();
            }
        }
    }

    void GoToInstagram()
    {
        string[] PARAMS = {
            this.photoPath,
            "Testing instagram sharing #MonstersEverywhereGame @example_studio",

        };

        if (androidClass.CallStatic<int>("hasInstagramApp") == 1)
        {
            androidClass.CallStatic("SharePhotoInstagram", PARAMS);
        }
        else
        {
            Utils.ShowAlert("Instagram Not Found", "Please download Instagram from the app store.", "Close", null);
        }
    }

    public void StartEdit()
    {
        ShowButtons(1);
        monster.gameObject.SetActive(false);
    }

    public void EditMonster()
    {
        ApplyRotate();
        ApplyFlip();

        Set(photoPath);
        ShowButtons(2);
        monster.gameObject.SetActive(true);
    }

    public void DeleteMonster()
    {
        StartEdit();
    }

    public void SaveChanges()
    {
        Vector3 edge = captureCam.WorldToScreenPoint(photoRightEdge.position);
        Vector3 nW = captureCam.WorldToScreenPoint(photo.transform.position);
        int sizePerDir = (int)(edge.x - nW.x);

        RenderTexture tex = new RenderTexture(Screen.width, Screen.height, 24);

        Texture2D newTex = new Texture2D(sizePerDir * 2, sizePerDir * 2, TextureFormat.RGB24, false);

        captureCam.targetTexture = tex;
        captureCam.Render();
        captureCam.targetTexture = null;
        RenderTexture.active = tex;
        newTex.ReadPixels(new Rect(Screen.width / 2 - sizePerDir, Screen.height / 2 - sizePerDir, sizePerDir * 2, sizePerDir * 2), 0, 0);

        RenderTexture.active = null;
        Destroy(tex);

        if (monster.gameObject.activeInHierarchy)
        {
            Messenger.Broadcast("FlattenedMonsterIntoPhoto");
        }

        if (!string.IsNullOrEmpty(photoPath))
        {
            File.Delete(photoPath);
            File.WriteAllBytes(photoPath, newTex.EncodeToPNG());
            Gallery.CreateThumb(GetPhotoNum());
            Set(photoPath);
        }

        Messenger.Broadcast("SavedPhoto");

        Set(photoPath);

        Destroy(newTex);

        Messenger.Broadcast("UnloadUnusedAssets");
        System.GC.Collect();
    }

    void ShowButtons(int n)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].SetActive(i == n);
        }
    }

    public void Revert()
    {
        int no = GetPhotoNum();
        File.Delete(photoPath);
        File.Copy(Gallery.GetPhotoPath(no, "_orig.png"), photoPath);
        Gallery.CreateThumb(no);
        Set(photoPath);
    }

    public void RotateCCW()
    {
        photo.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.RoundToInt(photo.transform.localEulerAngles.z) - 90);
    }

    public void RotateCW()
    {
        photo.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.RoundToInt(photo.transform.localEulerAngles.z) + 90);
    }

    void Rotate(bool cw)
    {
        Texture2D mainTexture = (Texture2D)photo.mainTexture;
        Texture2D newTex = new Texture2D(mainTexture.height, mainTexture.width);

        for (int i = 0; i < mainTexture.width; i++)
        {
            for (int j = 0; j < mainTexture.height; j++)
            {
                if (cw)
                {
                    newTex.SetPixel(j, newTex.height - (i + 1), mainTexture.GetPixel(i, j));
                }
                else
                {
                    newTex.SetPixel(newTex.width - (j + 1), i, mainTexture.GetPixel(i, j));
                }
            }
        }

        File.Delete(photoPath);
        File.WriteAllBytes(photoPath, newTex.EncodeToPNG());

        photo.mainTexture = newTex;
        Destroy(mainTexture);
    }

    public void CropToSquare()
    {
        StartCoroutine(DoCropToSquare());
    }

    IEnumerator DoCropToSquare()
    {
        yield return new WaitForSeconds(0.1f);
        yield return new WaitForEndOfFrame();
        SaveChanges();
    }

    public void Flip()
    {
        if (Mathf.RoundToInt(photo.transform.localEulerAngles.z) == 90 ||
            Mathf.RoundToInt(photo.transform.localEulerAngles.z) == 270)
        {
            photo.transform.localScale = new Vector3(photo.transform.localScale.x * -1f, 1f, 1f);
            photo.transform.localEulerAngles = new Vector3(1f, 1f, photo.transform.localEulerAngles.z * -1f);
        }
        else
        {
            photo.transform.localScale = new Vector3(photo.transform.localScale.x * -1f, 1f, 1f);
        }
    }

    void FlipTexture(bool horizontal)
    {
        Texture2D mainTexture = (Texture2D)photo.mainTexture;
        Texture2D newTex = new Texture2D(mainTexture.width, mainTexture.height);

        if (horizontal)
        {
            for (int i = 0; i < mainTexture.width; i++)
            {
                for (int j = 0; j < mainTexture.height; j++)
                {
                    newTex.SetPixel(i, j, mainTexture.GetPixel(mainTexture.width - (i + 1), j));
                }
            }
        }
        else
        {
            for (int i = 0; i < mainTexture.width; i++)
            {
                for (int j = 0; j < mainTexture.height; j++)
                {
                    newTex.SetPixel(i, j, mainTexture.GetPixel(i, mainTexture.height - (j + 1)));
                }
            }
        }

        File.Delete(photoPath);
        File.WriteAllBytes(photoPath, newTex.EncodeToPNG());

        photo.mainTexture = newTex;
        Destroy(mainTexture);
    }

    void ApplyRotate()
    {
        if (Mathf.RoundToInt(photo.transform.localEulerAngles.z) == 90)
        {
            Rotate(false);
        }
        else if (Mathf.RoundToInt(photo.transform.localEulerAngles.z) == 270)
        {
            Rotate(true);
        }
        else if (Mathf.RoundToInt(photo.transform.localEulerAngles.z) == 180)
        {
            Rotate(false);
            Rotate(false);
        }
    }

    void ApplyFlip()
    {
        if (photo.transform.localScale.x < 0)
        {
            if (Mathf.RoundToInt(photo.transform.localEulerAngles.z) == 270 ||
            Mathf.RoundToInt(photo.transform.localEulerAngles.z) == 90)
            {
                FlipTexture(false);
            }
            else
            {
                FlipTexture(true);
            }
        }

        photo.transform.localScale = Vector3.one;
        photo.transform.eulerAngles = Vector3.zero;
    }

    void OnClose()
    {
        if (File.Exists(photoPath))
        {
            ApplyRotate();
            ApplyFlip();
            ShowButtons(1);
            Gallery.CreateThumb(GetPhotoNum());
            Messenger.Broadcast("UnloadUnusedAssets");
            System.GC.Collect();
            Messenger.Broadcast("LoadGalleryPhotos");
        }
    }
}

/*
 * Delivers a daily photo through the newspaper bike, at most once per saved day.
 * CheckPhotoOfTheDay gates on player level, on a delivery flag and on the saved last-viewed date.
 * DeliverPhotoOfTheDay asks the server for today's photo, fills the newspaper image and texts, and
 * sends the bike. Closing the photo saves today's date, so later checks that day return early.
 * Each time the object is re-enabled after Start, the close control stays hidden for a configured
 * delay.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using NORBERIO;
using NORBERIO.Network;

public class PhotoOfTheDay : MonoBehaviour
{
    public TextMeshPro headline;
    public TextMeshPro subheadline1;
    public TextMeshPro subheadline2;
    public TextMeshPro caption;
    public UITexture image;
    public GameObject close;
    /// <summary>
    /// Cleared by "SendTruckToHotel" or "SendBike" and never set back to true in this class.
    /// DeliverPhotoOfTheDay itself broadcasts "SendBike", so after one delivery, checks in this
    /// instance stop.
    /// </summary>
    bool shouldDeliver = true;
    /// <summary>
    /// OnEnable runs before Start on the first activation, so this flag keeps the close delay from
    /// running until Start has finished.
    /// </summary>
    bool init = false;
    float closeDelay = 0.0f;
    string potdLastViewed = null;
    int potdLevelReq;
    string todaysDate = null;

    void Awake()
    {
        closeDelay = Messenger.Request<float, string>("GetFloatProperty", "NewspaperCloseDelay");
        potdLevelReq = Messenger.Request<int, string>("GetIntProperty", "PhotoOfTheDayLevel");
    }

    // Use this for initialization
    void Start()
    {
        Messenger.AddListener("SendTruckToHotel", DisableDelivery);
        Messenger.AddListener("SendBike", DisableDelivery);
        Messenger.AddListener("CheckPhotoOfTheDay", CheckPhotoOfTheDay);
        Messenger.AddListener("DeliverPhotoOfTheDay", DeliverPhotoOfTheDay);
        Messenger.AddListener("EnlargePhotoOfTheDay", Enlarge);
        Messenger.AddListener("ClosedPhotoOfTheDay", MarkAsComplete);

        potdLastViewed = SaveManager.Instance.Get<string>("PotDLastViewed");
        
        // Local date as year-month-day; the same string goes to the server and to the save, and
        // the comparison is exact string equality.
        todaysDate = System.DateTimeOffset.Now.ToString("yyyy-MM-dd");

        init = true;
    }

    void CheckPhotoOfTheDay()
    {
        // Stops if the level is below the requirement, if delivery is disabled, or if the saved
        // date equals today. A missing or empty saved date counts as not yet viewed.
        if(Messenger.Request<int>("Get_Level") < potdLevelReq || !shouldDeliver || (!string.IsNullOrEmpty(potdLastViewed) && potdLastViewed.Equals(todaysDate)))
        {
            return;
        }

        this.DeliverPhotoOfTheDay();
    }

    void DeliverPhotoOfTheDay()
    {
        LGServerCommunication.Instance.GetDailyPhoto(todaysDate, (LGServerCommunication.LGResponse getDailyPhotoResponse) =>
        {
            if(getDailyPhotoResponse.Success)
            {
                // A result count of zero means there is no photo for that date; then nothing is
                // changed and no bike is sent.
                int results = (int)getDailyPhotoResponse.Object["results"];
                if(results != 0)
                {
                    var b64 = (string)getDailyPhotoResponse.Object["data"];
                    byte[] imageBytes = System.Convert.FromBase64String(b64);

                    // A 1x1 placeholder; LoadImage resizes it to the decoded image's dimensions.
                    Texture2D dailyImage = new Texture2D(1, 1);
                    dailyImage.LoadImage(imageBytes);

                    image.mainTexture = dailyImage;
                    headline.text = Utils.Localize("PhotoOfTheDayHeadline");
                    subheadline1.text = Utils.Localize("PhotoOfTheDaySubHeadline1");
                    subheadline2.text = (string) getDailyPhotoResponse.Object["user_name"];
                    caption.text = Utils.Localize("PhotoOfTheDayCaption");
                    // The mail type is set before "SendBike" so the dispatched bike carries the
                    // photo item.
                    Messenger.Broadcast<string, Bicycle.ItemType>("SetMailType", "newspaper", Bicycle.ItemType.Photo);
                    Messenger.Broadcast("SendBike");
                }
            }
        });
    }

    void DisableDelivery()
    {
        shouldDeliver = false;
    }

    void MarkAsComplete()
    {
        SaveManager.Instance.Set("PotDLastViewed", todaysDate);
        SaveManager.Instance.Save();
    }

    void Enlarge()
    {
        Messenger.Broadcast<UITexture>("SetDailyPhotoInfo", image);
    }

    void OnClose()
    {
        Messenger.Broadcast("PopUILayer");
    }

    void OnEnable()
    {
        if(init)
        {
            StartCoroutine(DelayTapToClose());
        }
    }

    IEnumerator DelayTapToClose()
    {
        close.SetActive(false);
        yield return new WaitForSeconds(closeDelay);
        close.SetActive(true);
    }

    public void Tapped()
    {
        // Tapping hides the close control straight away, until the next re-enable runs the delay
        // again.
        close.SetActive(false);
    }
}

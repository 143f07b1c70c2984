/*
 * Runs the housekeeping soap window. Awake fills each SoapData row's labels from its inspector
 * values, subscribes to messenger events and hides the window. OnOpen slides it in and, after 0.1
 * s, locks rows above the housekeeping level. Pressing a row either speeds up a batch already in
 * progress or pays for a new one and broadcasts BuildSoap with the row index and minutes;
 * CollectSoap later adds that row's quantity to the soap total. soapBuildingIndex carries the
 * chosen row from SelectSoap to BuildSoap, including across a confirm popup.
 */
using UnityEngine;

public class SoapWindow : MonoBehaviour
{
    /// <summary>
    /// One soap option with what it costs, yields and takes, plus the labels and icon that display
    /// those values.
    /// </summary>
    [System.Serializable]
    public struct SoapData
    {
        [HideInInspector]
        public int index;
        public string title;
        public int quantity;
        public int cost;
        public int minutes;
        public string buttonSpriteName;

        public UILabel titleLabel;
        public UISprite buttonIcon;
        public UILabel quantityLabel;
        public UILabel costLabel;
        public UILabel timeLabel;
    }

    public UILabel soapLabel;
    public SoapData[] soapData;

    private TweenPosition tween;
    private int soapBuildingIndex = -1;
    private Color ogColor = new Color32(21, 58, 115, 255);

    void Awake()
    {
        tween = GetComponent<TweenPosition>();
        // Reverse play is the closing slide, so the window deactivates only once it has finished
        // sliding out.
        tween.AddOnFinished(() =>
            {
                if (tween.direction == AnimationOrTween.Direction.Reverse)
                    gameObject.SetActive(false);
            });

        Messenger.AddListener("OpenSoapWindow", OnOpen);

        Messenger.AddListener<int>("CollectSoap", CollectSoap);
        Messenger.AddListener<int, int>("GetSoapMinutes", GetSoapMinutes);

        // SoapData is a struct, so data is a copy, but its label and sprite fields still refer to
        // the real components, so the text and sprite changes below show on screen.
        for (int i = 0; i < soapData.Length; i++)
        {
            SoapData data = soapData[i];
            data.index = i;
            data.titleLabel.text = Utils.Localize(data.title);
            data.buttonIcon.spriteName = data.buttonSpriteName;
            data.buttonIcon.MakePixelPerfect();
            data.quantityLabel.text = data.quantity.ToString();
            data.costLabel.text = data.cost.ToString();
            // Under an hour shows minutes, otherwise whole hours: 45 gives "45m", 90 gives "1h".
            data.timeLabel.text = data.minutes < 60 ? string.Format("{0}m", data.minutes) : string.Format("{0}h", data.minutes / 60);
        }

        gameObject.SetActive(false);
    }

    private int GetSoapMinutes(int index)
    {
        // An index outside soapData throws.
        SoapData data = soapData[index];
        return data.minutes;
    }

    private void OnOpen()
    {
        gameObject.SetActive(true);
        // Row locking runs 0.1 s after the window activates, reading the housekeeping level at
        // that time.
        Invoke("UnlockButtons", 0.1f);
        tween.PlayForward();
        RefreshQuantity();

        Messenger.Broadcast("OpenHouseKeeping");
    }

    private void UnlockButtons()
    {
        int level = Messenger.Request<int>("Get_HouseKeepingLevel");

        for (int i = 0; i < soapData.Length; i++)
        {
            SoapData data = soapData[i];
            // Row i needs housekeeping level i + 1: at level 2, rows 0 and 1 are open and later
            // rows show the lock icon.
            int soapLevel = i + 1;
            UIButton btn = data.buttonIcon.transform.parent.GetComponent<UIButton>();
            if (level < soapLevel)
            {
                data.buttonIcon.spriteName = "Icon_lock";
                btn.isEnabled = false;
                // Locked rows replace the title with a localized format string that receives the
                // required level.
                data.titleLabel.text = string.Format(Utils.Localize("SoapUnlocked"), soapLevel);
                data.titleLabel.effectStyle = UILabel.Effect.Outline;
                data.titleLabel.color = new Color32(249, 246, 226, 255);
                data.titleLabel.effectColor = new Color32(223, 208, 166, 255);
            }
            else
            {
                data.buttonIcon.spriteName = data.buttonSpriteName;
                btn.isEnabled = true;
                data.titleLabel.text = Utils.Localize(data.title);
                data.titleLabel.effectStyle = UILabel.Effect.None;
                // ogColor restores the title color that the locked style overrides.
                data.titleLabel.color = ogColor;
                data.titleLabel.effectColor = ogColor;
            }
            data.buttonIcon.MakePixelPerfect();
        }
    }

    private void RefreshQuantity()
    {
        int soap = Messenger.Request<int>("Get_Soap");
        soapLabel.text = soap.ToString();
    }

    public void Close()
    {
        // Returns to the housekeeping selection; PopupClose instead deselects the room and
        // housekeeping, and both slide out and restore drag and input.
        tween.PlayReverse();
        Messenger.Broadcast("EnableDrag");
        Messenger.Broadcast("EnableInput");

        Messenger.Broadcast("CloseHouseKeeping");
        Messenger.Broadcast("SelectHouseKeeping");
    }

    private void PopupClose()
    {
        Messenger.Broadcast("DeselectCurrentRoom");
        Messenger.Broadcast("DeselectHouseKeeping");
        Messenger.Broadcast("CloseHouseKeeping");

        tween.PlayReverse();
        Messenger.Broadcast("EnableDrag");
        Messenger.Broadcast("EnableInput");
    }

    public void SelectSoap(UILabel label)
    {
        bool building = Messenger.Request<bool>("IsBuildingSoap");

        // While a batch is in progress, pressing any row closes the window and speeds up that
        // batch instead of starting another.
        if (building)
        {
            PopupClose();
            Messenger.Broadcast("AccelerateSoap");
        }
        else
        {   
            for (int i = 0; i < soapData.Length; i++)
            {
                SoapData data = soapData[i];
                // The pressed row is found by the title label its button passes in.
                if (label == data.titleLabel)
                {
                    soapBuildingIndex = i;

                    PopupClose();

                    int softCurrency = Messenger.Request<int>("Get_SoftCurrency");
                    // Without enough soft currency, building goes through a confirm popup whose
                    // callback is BuildSoap; otherwise the cost is taken here and building starts
                    // immediately.
                    if (data.cost > softCurrency)
                    {
                        Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo
                            {
                                soft = data.cost,
                                title = "ConfirmBuySoap",
                                desc = Utils.Localize("ConfirmBuySoapDesc"),
                                icon = "Icon_soap",
                                callback = BuildSoap
                            });
                    }
                    else
                    {
                        Messenger.Broadcast("Mod_SoftCurrency", -data.cost);
                        BuildSoap();
                    }
                    break;
                }
            }
        }
    }

    private void BuildSoap()
    {
        // Relies on SelectSoap having set the row; at its initial -1 the array access throws.
        SoapData data = soapData[soapBuildingIndex];
        Messenger.Broadcast("BuildSoap", soapBuildingIndex, data.minutes);
        Messenger.Broadcast("PopUI");
    }

    private void CollectSoap(int index)
    {
        SoapData data = soapData[index];
        // Adds the row's yield, saves, then updates the displayed soap total.
        Messenger.Broadcast("Mod_Soap", data.quantity);
        Messenger.Broadcast("SaveData");
        RefreshQuantity();
    }
}

/*
 * A paint colour button that loads its colour data by key, tints its sprites and shows the stock
 * count. Selecting it sets the paint colour only while the Paint UI layer is current. When enabled
 * during a critic visit, it marks the colour the critic asked for.
 */
using UnityEngine;
using System.Text;

public class ColourButton : RadioButton
{
    PaintColourData data;
    UISprite sprite;
    public PaintingUI paintingUI;
    public IntPropLabel qty;
    public UISprite colourSprite;
    public UISprite colourIcon;
    public string key;
    public GameObject criticIcon;

    public UISprite Sprite
    {
        get { return sprite; }
    }

    void Start()
    {
        StringBuilder sb = new StringBuilder();
        // Names the object after its key followed by "Button".
        sb.AppendFormat("{0}Button", key);
        name = sb.ToString();
        sprite = GetComponent<UISprite>();
        Refresh();
    }

    public override void Select()
    {
        if (UIElement.CurrentLayer == "Paint")
        {
            Messenger.Broadcast("SetPaintColour", data.key);
            paintingUI.SetPaintColour(data.key);
            Messenger.Broadcast(data.key + "Selected");
            Messenger.Broadcast("UISelect");

            base.Select();
        }
    }

    void OpenStore()
    {
        Messenger.Broadcast("OpenStoreToTab", "paint");
    }

    void Refresh()
    {
        data = DatabaseAsset<PaintColourData>.Get(key);
        colourSprite.color = data.colour;
        colourIcon.color = data.colour;
        qty.SetConsumable(data);
    }

    void OnEnable()
    {
        PaintColourData cdata = Messenger.Request<PaintColourData>("GetCriticRequestedPaintColour");

        // The critic icon shows only during a critic visit, for the requested colour, when the
        // current room's occupant has the key "ella". With a current room, any other occupant
        // hides it; outside a visit or for another colour it is hidden.
        if (HotelCritic.InProgress && cdata == data)
        {
            HotelRoom r = Messenger.Request<HotelRoom>("GetCurrentHotelRoom");

            if (r != null)
            {
                HotelMonster m = r.Occupant;

                if (m != null && m.data.key == "ella")
                {
                    criticIcon.SetActive(true);
                }
                else
                {
                    criticIcon.SetActive(false);
                }
            }
        }
        else
        {
            criticIcon.SetActive(false);
        }
    }
}

/*
 * A consumable card that can be used only in the scenes its hotel, travel and detective flags
 * allow. Using it broadcasts its configured message with whichever parameters are present.
 */
using UnityEngine;

[System.Serializable]
public class CardData : ConsumableData
{
    public string name;
    public string description;
    public string icon;
    public int intParam;
    public string stringParam;
    public string message;
    public bool hasInt;
    public bool hasString;

    public bool hotel;
    public bool travel;
    public bool detective;

    public bool IsUseable
    {
        get
        {
            // The scene is read on every access, so usability follows the currently loaded scene.
            string scene = Application.loadedLevelName;
            return (hotel && scene == "Hotel")
                || (travel && scene == "Travel")
                || (detective && scene == "Detective");
        }
    }

    public override string Title { get { return name; } }

    public override string Thumbnail { get { return icon; } }

    public void Use()
    {
        // The hasInt and hasString flags choose the Broadcast overload. Listeners must be
        // registered for that exact parameter signature: (int, string), int, string, or none.
        if (hasInt && hasString)
        {
            Messenger.Broadcast(message, intParam, stringParam);
        }
        else if (hasInt)
        {
            Messenger.Broadcast(message, intParam);
        }
        else if (hasString)
        {
            Messenger.Broadcast(message, stringParam);
        }
        else
        {
            Messenger.Broadcast(message);
        }
    }
}

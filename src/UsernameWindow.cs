/*
 * Lets the player submit a new username. The send button and its collider are enabled only while
 * the input holds text other than the placeholder, and Send passes that text to the server. A
 * successful response broadcasts a success message and pops the UI to the base layer; a failure
 * shows a localized alert.
 */
using UnityEngine;

using NORBERIO.Network;
using DisableLogging;
using Logger = DisableLogging.Logger;
using DarkTonic.MasterAudio;

public class UsernameWindow : MonoBehaviour
{
    public UIInput username;
    public UIButton sendButton;

    BoxCollider buttonCollier;

    void Awake()
    {
        buttonCollier = sendButton.GetComponent<BoxCollider>();
        username.defaultText = Utils.Localize("StartTyping");
        username.selectAllTextOnFocus = true;
        // Sets the button state before any typing, so it starts disabled on an empty input.
        InputChange();
    }

    public void InputChange()
    {
        buttonCollier.enabled = sendButton.isEnabled = !string.IsNullOrEmpty(username.value) && username.value != username.defaultText;
    }

    public void Send()
    {
        LGServerCommunication.Instance.ChangeUsername(username.value, OnResponse);
    }

    void OnResponse(LGServerCommunication.LGResponse serverResponse)
    {
        Logger.Log("Change username response: " + serverResponse.Success);

        if (serverResponse.Success)
        {
            Messenger.Broadcast("UsernameChangeSuccess");
            UIElement.PopToBase();
        }
        else
        {
            Messenger.Broadcast<string, string, string>("AlertPopup", Utils.Localize("Failed"), Utils.Localize("UsernameFailed"), "Icon_alert");
        }
    }

    void OnPlayerAuthenticated()
    {

    }
}

/*
 * Drives mail delivery from an FSMActivator queue: CollectMail advances to the next entry, and
 * each activation, only at home, broadcasts the mail type from its first parameter. Newspapers
 * either wait for a hotel screen capture before being set and sent by bike, or go at once;
 * postcards send localized text.
 */
using UnityEngine;
using HutongGames.PlayMaker;


public class MailActivator : FSMActivator
{
	protected override void Awake()
	{
		base.Awake();
		Messenger.AddListener("CollectMail", DoNext);
	}

	/// <summary>
	/// Left empty so the base start runs from LateStart, one second after a level load.
	/// </summary>
	protected override void Start()
	{
	}

	void OnLevelWasLoaded()
	{
		base.Invoke("LateStart", 1f);
	}

	void LateStart()
	{
		base.Start();
	}

	protected override void ActivateFSM()
	{
		if (!HotelManager.isHome)
			return;

		Messenger.Broadcast<string, Bicycle.ItemType>("SetMailType", next.parameters[0], Bicycle.ItemType.Mail);
		if(next.parameters[0] == "newspaper")
		{
			NewspaperData data = DatabaseAsset<NewspaperData>.Get(next.parameters[1]);
			if(data.captureImage)
			{
				Messenger.Broadcast<string>("CaptureHotel", data.captureTarget);
				// Added per capture and removed in OnScreenCaptured, so each capture triggers one
				// send.
				Messenger.AddListener("ScreenCaptured", OnScreenCaptured);
			}
			else
			{
				Messenger.Broadcast<string>("SetNewspaper", next.parameters[1]);
				Messenger.Broadcast("SendBike");
			}
		}
		else if(next.parameters[0] == "postcard")
		{
			Messenger.Broadcast<string>("SetLetterText", Utils.Localize(next.parameters[1]));
			Messenger.Broadcast("SendBike");
		}
	}

	void OnScreenCaptured()
	{
		Messenger.Broadcast<string>("SetNewspaper", next.parameters[1]);
		Messenger.Broadcast("SendBike");
		Messenger.RemoveListener("ScreenCaptured", OnScreenCaptured);
	}
}

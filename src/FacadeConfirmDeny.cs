/*
 * Facade version of the room confirm/deny buttons. Start registers listeners for showing them,
 * with or without an offset, and for punching them, and sets the confirm/deny message name.
 */
using DG.Tweening;
using UnityEngine;

public class FacadeConfirmDeny : RoomConfirmDeny {
	private Tween tween;

	protected override void Start()
	{
		Messenger.AddListener<Transform>("ShowFacadeButtons", Activate);
		Messenger.AddListener<Transform, Vector3>("ShowFacadeButtonsOffset", Activate);
		Messenger.AddListener<bool>("PunchFacadeHandles", PunchButtons);
		confirmDenyMsg = "OpenFacadeConfirmDeny";
	}

	private void PunchButtons(bool notUsed) {
		tween.Kill();
		// Scale is reset after killing the tween so a punch cut short does not leave the buttons
		// at a distorted size.
		transform.localScale = new Vector3(1f, 1f, 1f);
		tween = transform.DOPunchScale(new Vector3(0.25f, 0.25f, 0f), 0.25f, 1, 1f);
	}
}

/*
 * Shows a text bubble that follows a world object across the screen and can offer a paid lure
 * button. Activate fills the label and cost from an Info, fades and scales the bubble in, and
 * schedules Dismiss after info.time plus the scale-up time. It also listens for UI taps, so a tap
 * outside the bubble dismisses it. LateUpdate maps the target's world position through the main
 * camera into UI space each frame. Lure sends the lure message at once when the lobby is built;
 * otherwise it offers a confirm popup to speed up the lobby first. Dismissal fades the panel out,
 * sends the tap message and then deactivates the bubble.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class SpeechBubble : MonoBehaviour 
{
	private const float FADE_IN_TIME = 0.15f;
	private const float SCALE_UP_TIME = 0.15f;
	private const float FADE_OUT_TIME = 0.15f;

	public UIPanel panel;
	public GameObject lureButton;
	public ColorizedLabel label;
	public SpeechBubbleDelegate callback;
	public UILabel cost;

	private Transform _transform;
	private Camera uiCam;
	private Camera mainCam;

	private Info info;

	private float time;
	private LobbyRoom lobby;
	private Vector3 ogPos;

	void Start()
	{
		uiCam = UICamera.FindCameraForLayer(LayerMask.NameToLayer("UI")).cachedCamera;
		mainCam = Camera.main;
		
		_transform = transform;
		// Keeps the lure button's authored position, so each Activate can reset it before any
		// mirroring.
		ogPos = lureButton.transform.localPosition;

		gameObject.SetActive(false);

		Messenger.AddListener<Transform> ("CloseSpeech", CloseSpeech);
	}

	public void Activate(Info _info)
	{
		// Copy info;
		info = _info;

		label.Set(info.text);
		cost.text = info.cost.ToString();

		// When the queue is full, the lure button stays visible but is greyed out and cannot be
		// clicked.
		bool lobbyIsComplete = Messenger.Request<bool> ("IsQueueFull");

		lureButton.SetActive(info.lure);
		lureButton.transform.localPosition = ogPos;
		lureButton.GetComponent<BoxCollider> ().enabled = !lobbyIsComplete;
		if(lobbyIsComplete)
			lureButton.GetComponent<UISprite> ().spriteName = "Blank_button_grey";
		else
			lureButton.GetComponent<UISprite> ().spriteName = "Blank_button";
		// The target must have a HotelMonster above it. A flipped monster right of x = 0 gets the
		// button mirrored, e.g. ogPos.x 40 becomes -40.
		HotelMonster hotelMonster = info.transform.GetComponentInParent<HotelMonster> ();
		if(hotelMonster.anim.skeleton.FlipX)
		{
			if(info.transform.position.x > 0)
			{
				lureButton.transform.localPosition = new Vector3 (ogPos.x * -1, ogPos.y, ogPos.z);
			}
		}

		gameObject.SetActive(true);

		panel.alpha = 0.0f;
		transform.localScale = Vector3.zero;

		// Killing this bubble's tweens stops a running fade-out, so its OnComplete cannot hide a
		// bubble that was just reactivated.
		DG.Tweening.DOTween.Kill ((System.Object)this);
		DG.Tweening.DOTween.To ( () => panel.alpha, a => panel.alpha = a, 1.0f, FADE_IN_TIME).SetEase(Ease.Linear).SetId((System.Object)this);
		transform.DOScale(1.0f, SCALE_UP_TIME);

		// For example, info.time 3 dismisses the bubble after 3.15s.
		Invoke("Dismiss", info.time + SCALE_UP_TIME);
		UICamera.onClick += TapOutsideDismiss;
	}

	private void TapOutsideDismiss(GameObject go)
	{
		// Taps on the bubble or its children, such as the lure button, do not dismiss it.
		if(transform != null && !go.transform.IsChildOf(transform)) 
		{
			Dismiss();

			// Will remove the price off the indicator.
			Messenger.Broadcast("MonsterNotLured");
		}
	}

	void LateUpdate () 
	{
		// World to screen through the main camera, then screen to world through the UI camera,
		// keeps the bubble over its target; this needs info set by Activate.
		Vector3 tmpPos = mainCam.WorldToScreenPoint(info.transform.position);
		tmpPos = uiCam.ScreenToWorldPoint(tmpPos);
		transform.position = tmpPos;
	}

	public void Click()
	{
		if(info.canDismiss)
		{
			Dismiss();
		}
	}

	public void Lure () 
	{
		// Both branches cancel the timed Dismiss. In the unbuilt case the bubble stays open while
		// the popup asks for the lobby speed-up cost.
		if (Messenger.Request<BuildState> ("Get_LobbyBuildState") == BuildState.COMPLETE) 
		{
			info.transform.SendMessageUpwards(info.lureMessage, SendMessageOptions.DontRequireReceiver);
			Dismiss();
			CancelInvoke();
		} 
		else
		{ 
			lobby = FindObjectOfType<LobbyRoom>();

			Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo() { 
				hard = lobby.realTimer.SpeedUpCost,
				title = Utils.Localize("ConfirmLobbyLure"),
				desc = Utils.Localize("ConfirmLobbyLureDesc"),
				icon = "Icon_build",
				callback = AccelerateLobbyAndLure
			});

			CancelInvoke();
		}
	}

	/// <summary>
	/// Confirm callback: uses the lobby found in Lure, fades the bubble, finishes the build, then
	/// lures.
	/// </summary>
	private void AccelerateLobbyAndLure()
	{
		Close ();
		lobby.AccelerateBuild ();

		info.transform.SendMessageUpwards(info.lureMessage, SendMessageOptions.DontRequireReceiver);
		Messenger.Broadcast ("MonsterLured");
	}

	private void CloseSpeech(Transform t)
	{
		if (info.transform == t) 
		{
			Dismiss ();
		}
	}

	private void Close()
	{
		FadeOut();
	}

	public void Dismiss()
	{
		// An inactive bubble only unsubscribes from taps.
		if(gameObject.activeInHierarchy)
		{
			CancelInvoke();
			FadeOut();
		}

		UICamera.onClick -= TapOutsideDismiss;
	}

	void OnDestroy()
	{
		UICamera.onClick -= TapOutsideDismiss;
	}

	public void FadeOut()
	{
		// The tap message goes up the target's hierarchy every time a fade-out starts.
		info.transform.SendMessageUpwards(info.tapMessage, SendMessageOptions.DontRequireReceiver);
		DG.Tweening.DOTween.To ( () => panel.alpha, a => panel.alpha = a, 0f, FADE_OUT_TIME).SetEase(Ease.Linear).OnComplete(FadedOut).SetId((System.Object)this);
	}

	private void FadedOut()
	{
		gameObject.SetActive(false);
	}

	// Keeps track of the speech bubble information.
	public struct Info
	{
		public Transform transform;
		public string text;
		public bool lure;
		public float time;
		public string tapMessage;
		public string lureMessage;
		public bool canDismiss;
		public int cost;
	};
}

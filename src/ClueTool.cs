/*
 * A draggable tool for searching a clue photo. Activate needs a pressed pointer and an empty
 * currentTool slot; it claims the slot, broadcasts ToolActivated so that other tools close, shows
 * the tool camera and takes control. While the tool is controlled, Update moves it to the pointer,
 * LateUpdate fits and crops the tool camera's viewport, and the trigger callbacks record whether
 * it is over a collider tagged clueTag. LeaveControl, reached through Deactivate or the
 * LeaveControl broadcast, either drops the lead and queues its dialogue or shows a miss line, then
 * hides the tool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClueTool : MonoBehaviour
{
	/// <summary>
	/// Shared by all tools so that only one can be active. Activate fills it, and Deactivate clears
	/// it after LeaveControl has run.
	/// </summary>
	private static ClueTool currentTool = null;

	public string clueTag;

	public string character;

	public SkeletonDataAsset skeletonData;

	public Clue.LeadType leadType;

	public SkeletonAnimation highlight;

	private Camera cam;

	private Collider2D leadCollider;

	public float hoverTimeRequired = 0.5f;

	public Camera toolCamera;

	public Vector2 cameraSize;

	public float cameraScale;

	private Vector3 currentPhotoMin = Vector3.zero;

	private Vector3 currentPhotoMax = Vector3.zero;

	private Rect rect;

	private bool isTutorial;

	private float contactTime;

	private bool tookControl;

	private bool withinBounds;

	private bool discovered;

	private Clue currentClue;

	private Collider cachedCollider;

	private float scale;

	private Transform _cachedTransform;

	protected bool isActive;

	private Transform cachedTransform
	{
		get
		{
			if (this._cachedTransform == null)
			{
				this._cachedTransform = base.transform;
			}
			return this._cachedTransform;
		}
	}

	protected virtual void Start()
	{
		this.cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		Messenger.AddListener("CloseTool", new Callback(this.OnClose));
		Messenger.AddListener("LeftDialogue", new Callback(this.OnLeftDialogue));
		Messenger.AddListener<ClueTool>("ToolActivated", new Callback<ClueTool>(this.ToolActivated));
		Messenger.AddListener("TutorialTool", new Callback(this.OnTutorial));
		Messenger.AddListener("LeaveControl", new Callback(this.LeaveControl));
		Messenger.AddListener("OpenLevelUpWindow", new Callback(this.OnLevelUp));
		this.cachedCollider = base.GetComponent<Collider>();
		// Hidden right after subscribing; the listeners stay registered, so broadcasts still reach
		// the hidden tool.
		base.gameObject.SetActive(false);
		if (this.highlight != null)
		{
			this.highlight.gameObject.SetActive(false);
		}
		UIRoot uiroot = UnityEngine.Object.FindObjectOfType<UIRoot>();
		// Screen height over the UI root's active height. A 1080-pixel screen with activeHeight
		// 720 gives 1.5, which turns a cameraSize of 200 by 150 into a 300 by 225 pixel viewport.
		this.scale = (float)Screen.height / (float)uiroot.activeHeight;
		this.rect = new Rect(0f, 0f, this.cameraSize.x * this.scale, this.cameraSize.y * this.scale);
		this.toolCamera.pixelRect = this.rect;
		float zoom = UICamera.mainCamera.aspect * this.toolCamera.aspect;
		// The orthographic size is the UI camera's aspect times the tool camera's aspect, divided
		// by ten and scaled by cameraScale.
		this.toolCamera.orthographicSize = zoom / 10f * this.cameraScale;
	}

	public virtual void Activate()
	{
		// Only a held touch or left mouse button can activate a tool, and only when no other tool
		// holds currentTool.
		if (Input.touchCount > 0 || Input.GetMouseButton(0))
		{
			if (ClueTool.currentTool == null)
			{
				// Fetches the current Clue first, because DropLead needs it later.
				this.ConstrainsForTool();
				this.isActive = true;
				// Broadcast before currentTool is set; every other tool closes itself in
				// ToolActivated.
				Messenger.Broadcast<ClueTool>("ToolActivated", this);
				this.contactTime = 0f;
				this.tookControl = false;
				this.discovered = false;
				ClueTool.currentTool = this;
				this.withinBounds = false;
				this.toolCamera.gameObject.SetActive(true);
				if (this.highlight != null)
				{
					this.highlight.gameObject.SetActive(false);
				}
				this.TakeControl();
				Messenger.Broadcast("ActivatedTool");
			}
		}
	}

	private void OnLevelUp()
	{
		this.tookControl = false;
		base.gameObject.SetActive(false);
	}

	private void ToolActivated(ClueTool tool)
	{
		if (tool != this)
		{
			this.OnClose();
		}
	}

	private void OnTutorial()
	{
		this.isTutorial = true;
	}

	private void OnClose()
	{
		base.gameObject.SetActive(false);
	}

	private void Update()
	{
		if (this.tookControl)
		{
			Vector3 position = this.cam.ScreenToWorldPoint(Input.mousePosition);
			base.transform.position = position;
		}
	}

	private void LateUpdate()
	{
		// The full viewport size is restored every frame before cropping, even when the tool is
		// inactive.
		float scaledSize = this.cameraSize.x * this.scale;
		this.rect.width = scaledSize;
		float width = scaledSize;
		scaledSize = this.cameraSize.y * this.scale;
		this.rect.height = scaledSize;
		float height = scaledSize;
		if (!this.isActive)
		{
			return;
		}
		Vector3 vector = UICamera.currentCamera.WorldToScreenPoint(this.toolCamera.transform.position);
		this.rect.x = vector.x - this.rect.width * 0.5f;
		this.rect.y = vector.y - this.rect.height * 0.5f;
		// Crops the viewport where it would leave the screen. With width 300 on a 1920 screen, a
		// centre of 100 gives x -50 and width 250, then x clamps to 0. A centre of 1850 gives x
		// 1700 and width 300 - (1700 + 300 - 1920) = 220.
		if (this.rect.x < 0f)
		{
			this.rect.width = width + this.rect.x;
		}
		else if (this.rect.x > (float)Screen.width - width)
		{
			this.rect.width = width - (this.rect.x + width - (float)Screen.width);
		}
		if (this.rect.y < 0f)
		{
			this.rect.height = height + this.rect.y;
		}
		else if (this.rect.y > (float)Screen.height - height)
		{
			this.rect.height = height - (this.rect.y + height - (float)Screen.height);
		}
		this.rect.x = Mathf.Clamp(this.rect.x, 0f, (float)Screen.width);
		this.rect.y = Mathf.Clamp(this.rect.y, 0f, (float)Screen.height);
		this.toolCamera.pixelRect = this.rect;
	}

	private void DropLead()
	{
		// Needs leadCollider from the trigger callbacks and currentClue from ConstrainsForTool.
		// The lead's excludeCountries go out with CrossOut.
		Clue.Lead lead = this.currentClue.GetLead(this.leadCollider);
		Messenger.Broadcast<Vector3>("LeadEffect", UICamera.currentCamera.WorldToScreenPoint(this.leadCollider.transform.position));
		Messenger.Broadcast<Clue.Lead>("FoundLeadWithTool", lead);
		Messenger.Broadcast("DiscoveredLead");
		this.discovered = true;
		Messenger.Broadcast<IEnumerable<string>>("CrossOut", lead.excludeCountries);
		// The dialogue is invoked by name after 0.1 seconds. The component stays disabled until
		// LeftDialogue turns it back on.
		base.Invoke("ShowDialogue", 0.1f);
		base.enabled = false;
	}

	private void ShowDialogue()
	{
		Messenger.Broadcast<DialogueCharacter.Options>("Dialogue+", new DialogueCharacter.Options
		{
			character = this.character,
			messages = new string[]
			{
				Utils.Localize(this.leadCollider.name)
			},
			skeletonData = this.skeletonData,
			allowOverUI = true
		});
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		// Only colliders tagged clueTag count. The latest one entered becomes the lead to drop,
		// and the highlight restarts its looping animation from the setup pose.
		if (other.CompareTag(this.clueTag))
		{
			this.withinBounds = true;
			this.leadCollider = other;
			if (this.highlight != null)
			{
				this.highlight.state.SetAnimation(0, "animation", true);
				this.highlight.skeleton.SetToSetupPose();
				this.highlight.gameObject.SetActive(true);
			}
		}
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		if (other.CompareTag(this.clueTag))
		{
			this.leadCollider = null;
			this.withinBounds = false;
			if (this.highlight != null)
			{
				this.highlight.gameObject.SetActive(false);
			}
		}
	}

	private void OnLeftDialogue()
	{
		base.enabled = true;
	}

	public void TakeControl()
	{
		this.tookControl = true;
		// Snaps to the pointer at once so the tool does not appear at its old position for a
		// frame.
		Vector3 position = this.cam.ScreenToWorldPoint(Input.mousePosition);
		base.transform.position = position;
		base.gameObject.SetActive(true);
	}

	public virtual void Deactivate()
	{
		// CloseTool goes out first. LeaveControl must run while currentTool is still this tool, so
		// the slot is cleared last.
		Messenger.Broadcast("CloseTool");
		this.LeaveControl();
		ClueTool.currentTool = null;
	}

	private void LeaveControl()
	{
		// Also runs from the LeaveControl broadcast; tools without control, or not current, only
		// hide themselves.
		if (this.tookControl && ClueTool.currentTool == this)
		{
			if (this.withinBounds)
			{
				this.DropLead();
			}
			else
			{
				// Falls back to ClueMiss0 unless the current clue data has a non-empty fail key
				// for this tool's lead type.
				string message = Utils.Localize("ClueMiss0");
				ClueData clueData = Messenger.Request<ClueData>("GetCurrentClueData");
				switch (this.leadType)
				{
				case Clue.LeadType.Magnify:
					if (!string.IsNullOrEmpty(clueData.magnifyFail))
					{
						message = Utils.Localize(clueData.magnifyFail);
					}
					break;
				case Clue.LeadType.Clueometer:
					if (!string.IsNullOrEmpty(clueData.clueometerFail))
					{
						message = Utils.Localize(clueData.clueometerFail);
					}
					break;
				case Clue.LeadType.Robot:
					if (!string.IsNullOrEmpty(clueData.robotFail))
					{
						message = Utils.Localize(clueData.robotFail);
					}
					break;
				}
				Messenger.Broadcast<DialogueCharacter.Options>("Dialogue+", new DialogueCharacter.Options
				{
					character = this.character,
					messages = new string[]
					{
						message
					},
					skeletonData = this.skeletonData,
					allowOverUI = true
				});
				Messenger.Broadcast("FailedLead");
			}
		}
		this.tookControl = false;
		base.gameObject.SetActive(false);
	}

	public void ConstrainsForTool()
	{
		// With no main texture, the bounds stay the default zero-size box at the origin.
		Bounds bounds = new Bounds();
		this.currentClue = Messenger.Request<Clue>("GetCurrentClue");
		if (this.currentClue.clueMainTexture)
		{
			bounds = this.currentClue.clueMainTexture.GetComponent<Renderer>().bounds;
		}
		this.currentPhotoMin = bounds.min;
		this.currentPhotoMax = bounds.max;
	}
}

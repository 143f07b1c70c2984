/*
 * A marker for a found lead that shows an icon, hides whenever any tool activates and reappears on
 * CloseTool. Clicking it replays the lead's dialogue. Awake subscribes and then hides the object;
 * SetClueData shows it, and it must run before a click because OnClick reads the lead it stores.
 */
using UnityEngine;

public class ClueInfo : MonoBehaviour
{
	public UISprite monster;

	public SkeletonDataAsset detectSkeleton;

	public SkeletonDataAsset dialogSkeleton;

	public static ClueInfo currentSelectedClue = null;

	protected ClueData data;

	private Clue.Lead lead;

	private void Awake()
	{
		Messenger.AddListener("CloseTool", new Callback(this.Show));
		Messenger.AddListener<ClueTool>("ToolActivated", new Callback<ClueTool>(this.Hide));
		base.gameObject.SetActive(false);
	}

	public void SetClueData(ClueData clueinfo, string icon, Clue.Lead _lead)
	{
		this.data = clueinfo;
		this.monster.spriteName = icon;
		this.monster.MakePixelPerfect();
		// MakePixelPerfect sets the sprite to its native size first, so the icon ends up at 60% of
		// that size.
		this.monster.transform.localScale = Vector3.one * 0.6f;
		this.lead = _lead;
		base.gameObject.SetActive(true);
	}

	private void Show()
	{
		base.gameObject.SetActive(true);
	}

	private void Hide(ClueTool tool)
	{
		base.gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		// Listeners are removed only while the Messenger has not already been cleared.
		if (!SceneManager.ClearedMessenger)
		{
			Messenger.RemoveListener("CloseTool", new Callback(this.Show));
			Messenger.RemoveListener<ClueTool>("ToolActivated", new Callback<ClueTool>(this.Hide));
		}
	}

	private void OnClick()
	{
		string character;
		SkeletonDataAsset skeletonData;
		// Clueometer speaks as pax with the detect skeleton, Magnify as douglas with the dialog
		// skeleton, and any other type as kyle with the detect skeleton. The message is the
		// localized name of the lead's object.
		if (this.lead.type == Clue.LeadType.Clueometer)
		{
			character = "pax";
			skeletonData = this.detectSkeleton;
		}
		else if (this.lead.type == Clue.LeadType.Magnify)
		{
			character = "douglas";
			skeletonData = this.dialogSkeleton;
		}
		else
		{
			character = "kyle";
			skeletonData = this.detectSkeleton;
		}
		Messenger.Broadcast<DialogueCharacter.Options>("Dialogue+", new DialogueCharacter.Options
		{
			character = character,
			messages = new string[]
			{
				Utils.Localize(this.lead.obj.name)
			},
			skeletonData = skeletonData,
			allowOverUI = true
		});
	}
}

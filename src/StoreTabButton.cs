/*
 * A store tab button that stays dimmed until the player reaches lowestLevel. Start reads the
 * current level, subscribes to level-ups and applies the dimming; OnDestroy unsubscribes. Clicking
 * below the required level shows a localized dialogue with that level filled in; otherwise it
 * broadcasts the tag to open its tab.
 */
using UnityEngine;

public class StoreTabButton : MonoBehaviour
{
	public string tag;

	protected int currentLevel;
	public int lowestLevel;
	private string goName;

	public UISprite icon;

	public string donnyLockedMessage;

	/// <summary>
	/// Subclasses set lowestLevel before calling base Start, so the first OnLevelUp uses their
	/// value.
	/// </summary>
	protected virtual void Start ()
	{
		Messenger.AddListener<int>("LevelUp", OnLevelUp);
		currentLevel = Messenger.Request<int>("Get_Level");
		
		string cap = char.ToUpper(tag[0]) + tag.Substring(1) + "s";
		
		OnLevelUp(currentLevel);
	}
	
	private void OnDestroy ()
	{
		Messenger.RemoveListener<int>("LevelUp", OnLevelUp);
	}
	
	private void OnLevelUp(int level)
	{
		currentLevel = level;
		
		// The icon drops to 0.2 alpha while locked, e.g. lowestLevel 6 at player level 5.
		if(lowestLevel > level)
		{
			icon.color = new Color(1f,1f,1f,0.2f);
		}
		else
		{
			icon.color = new Color(1f,1f,1f,1f);
		}
	}
	
	public void OnClick()
	{
		if(lowestLevel > currentLevel)
		{
			if(!string.IsNullOrEmpty(donnyLockedMessage))
			{
				// The localized text takes lowestLevel in place of {0}.
				string msg = string.Format(Utils.Localize(donnyLockedMessage), lowestLevel);
				DialogueCharacter.Options opt = new DialogueCharacter.Options 
				{
					character = "donny",
					skin = "donny_happy",
					allowOverUI = true,
					messages = new string[]{ msg },
					resetOnExit = false
				};
				
				Messenger.Broadcast("DialogueLeft+", opt);
			}
		}
		else
		{
			Messenger.Broadcast("OpenStoreTab", tag);
		}
	}
}
